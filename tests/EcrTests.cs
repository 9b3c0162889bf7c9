/*
 * These xUnit tests drive the ecrvg.aspx routing endpoint the way the PBX scripts call it. Most
 * tests send a query through Site.Get, seed rows with Site.Id and Site.Sql, and then check the
 * reply body and the rows the page wrote. One test instead builds the page object in this process,
 * wires a context into it by reflection, puts a licence entry in application state and calls
 * Page_Load directly. Random ids and GUID-based names keep each run's rows apart from rows left in
 * the same database by earlier runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.UI;
using Xunit;

namespace VisualGroups.Tests
{
    /// <summary>The call-routing endpoint ecrvg.aspx as the PBX routing scripts call it.</summary>
    public class EcrTests
    {
        /// <summary>
        /// System.Random is not thread-safe, so NewId takes a lock on this shared instance before
        /// each draw.
        /// </summary>
        static readonly Random random = new Random();

        /// <summary>
        /// Prefixes every query with the escaped rid, so a request gets past the rid check and
        /// reaches its function. The query passed in must not begin with "&amp;".
        /// </summary>
        static string Ecr(string query)
        {
            return Site.Get("ecrvg.aspx?rid=" + Uri.EscapeDataString("<rid-secret>") + "&" + query);
        }

        /// <summary>
        /// Next excludes its upper bound, so ids fall between 100000 and int.MaxValue minus one.
        /// This makes a clash with call or user ids from earlier runs unlikely, but does not rule
        /// it out.
        /// </summary>
        static int NewId()
        {
            lock (random)
                return random.Next(100000, int.MaxValue);
        }

        /// <summary>A free agent of the queue with dispatch priority and extension; returns its PBX user id.</summary>
        static int Agent(int queue, string name, int priority, string extension)
        {
            int swyxuserid = NewId();
            // Site.Id returns the users row's own id, which differs from the PBX id. The
            // membership and waiting rows key on the row id, while the caller gets back
            // swyxuserid.
            int user = Site.Id("INSERT INTO svg_ta_users (name, swyxuserid) VALUES (@p0, @p1)", name, swyxuserid);
            Site.Sql("INSERT INTO svg_ta_queuemembers (userid, queuenameid, [priority]) VALUES (@p0, @p1, @p2)", user, queue, priority);
            // The extension stored here is what function 4 returns in its extension element, for
            // example 201 for the first agent in the routing test.
            Site.Sql("INSERT INTO svg_ta_queuewaitingusers (userid, status, busystate, extension, logintime) VALUES (@p0, 3, 0, @p1, getdate())", user, extension);
            return swyxuserid;
        }

        [Fact]
        public void E1_wrong_rid_and_the_licence_checks_refuse()
        {
            // A wrong rid is refused before any function runs, even one the right rid would
            // accept.
            Assert.Contains("geen juiste rid", Site.Get("ecrvg.aspx?rid=wrong&function=6"));
            Assert.Contains("<body>Noenhancedlicense</body>", Ecr("function=100"));

            int queue = Site.Id("INSERT INTO svg_ta_queuenames (queuename, active) VALUES (@p0, 1)", "ecr " + Guid.NewGuid());
            int callid = NewId();
            // Without a licence, function 0 answers NoLicense, and the next assertion shows that
            // no queue row is written for the call.
            Assert.Contains("<body><reason>NoLicense</reason></body>", Ecr("function=0&queuenameid=" + queue + "&callid=" + callid + "&calling=0201234567"));
            Assert.Equal(0, Convert.ToInt32(Site.Sql("SELECT count(*) FROM svg_ta_queue WHERE callid = @p0", callid)));
        }

        /// <summary>
        /// Function 0 from behind its gate: the page runs in this process with the day's licence entry
        /// in application state, as a granted check leaves it (no check runs then).
        /// </summary>
        [Fact]
        public void E1_function_0_past_the_licence_gate_queues_the_call()
        {
            // Language 1 and ringtime 30 are what the OK reply is expected to echo back as en-GB
            // and 30.
            int queue = Site.Id("INSERT INTO svg_ta_queuenames (queuename, active, language, ringtime) VALUES (@p0, 1, 1, 30)", "ecr " + Guid.NewGuid());
            int callid = NewId();
            string query = "rid=" + Uri.EscapeDataString("<rid-secret>") + "&function=0&queuenameid=" + queue + "&callid=" + callid + "&calling=0201234567";
            ASP.ecrvg_aspx page = new ASP.ecrvg_aspx();
            StringWriter output = new StringWriter();
            HttpContext context = new HttpContext(new HttpRequest("ecrvg.aspx", "http://127.0.0.1/ecrvg.aspx?" + query, query), new HttpResponse(output));
            // what the host's ProcessRequest gives the page; web.config lets this page's query through unvalidated
            foreach (var field in new[] { Tuple.Create("_context", (object)context), Tuple.Create("_request", (object)context.Request), Tuple.Create("_response", (object)context.Response), Tuple.Create("_application", (object)context.Application) })
                typeof(Page).GetField(field.Item1, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, field.Item2);
            Harness.Set(context.Request, "checked_query_string", true);
            // the entry is not trusted at seconds 15, 21 and 45 of a minute
            while (new[] { 14, 15, 20, 21, 44, 45 }.Contains(DateTime.Now.Second))
                Thread.Sleep(500);
            // Reading the clock once means month, year and day all come from the same instant. The
            // entry only matches if the day has not changed by the time Page_Load runs.
            DateTime now = DateTime.Now;
            // The value is month, year and day joined by hyphens with no zero padding, under a key
            // built from the queue id.
            context.Application["License_" + queue] = String.Format("{0}-{1}-{2}", now.Month, now.Year, now.Day);

            // Calls the page's load handler directly with a null sender. The response is written
            // to the StringWriter only after the Flush that follows.
            Harness.Call(page, "Page_Load", null, EventArgs.Empty);
            context.Response.Flush();

            Assert.Contains("<body>OK<language>en-GB</language><ringtime>30</ringtime>", output.ToString());
            Assert.Equal(1, Convert.ToInt32(Site.Sql("SELECT count(*) FROM svg_ta_queue WHERE callid = @p0 AND queuenameid = @p1 AND calling = '0201234567'", callid, queue)));
        }

        [Fact]
        public void E1_a_queued_call_is_offered_named_from_the_directory_rejected_connected_and_ended()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            int queue = Site.Id("INSERT INTO svg_ta_queuenames (queuename, active) VALUES (@p0, 1)", "ecr " + tag);
            // Both agents are free. The first offer goes to priority 3 and, after the rejection,
            // the next goes to priority 5.
            int first = Agent(queue, "first" + tag, 3, "201");
            int second = Agent(queue, "second" + tag, 5, "202");
            int callid = NewId();
            // the call as function 0 queues it past its licence check
            Site.Sql("INSERT INTO svg_ta_queue (queuenameid, callid, calling, result) VALUES (@p0, @p1, '0201234567', 0)", queue, callid);
            Site.Sql("INSERT INTO svg_ta_queueactual (queuenameid, callid, calling) VALUES (@p0, @p1, '0201234567')", queue, callid);
            string call = "callid=" + callid + "&queuenameid=" + queue;

            // With ldap=1, the offer carries a calling name from the directory, and the next
            // assertion shows it is also stored on the live queue row.
            Assert.Contains("<body><phone>first" + tag + "</phone><waiting>1</waiting><callingname>Bakkerij Jansen - Anna Jansen</callingname><extension>201</extension></body>",
                            Ecr("function=4&ldap=1&" + call));
            Assert.Equal("Bakkerij Jansen - Anna Jansen", Site.Sql("SELECT callingname FROM svg_ta_queueactual WHERE callid = @p0", callid));

            // The rejection, with start 100 and end 115, is logged in usercalls with discreason
            // 13. That logged rejection is why the next offer goes to the second agent.
            Assert.Contains("<body>OK</body>", Ecr("function=3&rejected=true&usercallstarttime=100&usercallendtime=115&phone=0201234567&" + call));
            Assert.Equal(13, Convert.ToInt32(Site.Sql("SELECT discreason FROM svg_ta_usercalls WHERE callid = @p0", callid)));
            Assert.Contains("<phone>second" + tag + "</phone>", Ecr("function=4&" + call));
            // a reactivation the PBX sends without its "rejected" flag
            Assert.Contains("<body>OK</body>", Ecr("function=3&" + call));

            // Connecting sets the queue result to 20 and stores the connected name on the live
            // row.
            Assert.Contains("<body>OK</body>", Ecr("function=2&connecteduserid=" + second + "&connectedusername=second" + tag + "&" + call));
            Assert.Equal(20, Convert.ToInt32(Site.Sql("SELECT result FROM svg_ta_queue WHERE callid = @p0", callid)));
            Assert.Equal("second" + tag, Site.Sql("SELECT connectedusername FROM svg_ta_queueactual WHERE callid = @p0", callid));

            // After the transfer, the queue row points to the first agent. The usercalls row, with
            // discreason 12 and wasconnected 1, is recorded for the second agent passed as
            // usercalluserid.
            Assert.Contains("<body>OK</body>", Ecr("function=12&connecteduserid=" + first + "&connectedusername=first" + tag + "&usercallstarttime=200&usercallendtime=260&usercallwasconnected=1&usercalluserid=" + second + "&disconnectedusername=0201234567&" + call));
            Assert.Equal(first, Convert.ToInt32(Site.Sql("SELECT connecteduserid FROM svg_ta_queue WHERE callid = @p0", callid)));
            Assert.Equal("second" + tag, Site.Sql("SELECT u.name FROM svg_ta_usercalls c INNER JOIN svg_ta_users u ON u.userid = c.userid WHERE c.callid = @p0 AND c.discreason = 12 AND c.wasconnected = 1", callid));

            // Ending the call removes its live row but keeps the queue row, with result 20 and an
            // end time set.
            Assert.Contains("<body>OK</body>", Ecr("function=1&" + call));
            Assert.Equal(0, Convert.ToInt32(Site.Sql("SELECT count(*) FROM svg_ta_queueactual WHERE callid = @p0", callid)));
            Assert.Equal(1, Convert.ToInt32(Site.Sql("SELECT count(*) FROM svg_ta_queue WHERE callid = @p0 AND result = 20 AND endtime IS NOT NULL", callid)));
        }

        [Fact]
        public void E1_fake_queue_client_request_and_outgoing_calls()
        {
            int callid = NewId();
            string number = "0800" + callid;
            // With no queue id given, function 10 creates an inactive queue named after the called
            // number.
            Assert.Contains("<body>OK</body>", Ecr("function=10&callid=" + callid + "&called=" + number + "&calling=0307654321&callingpartyname=Vos"));
            Assert.Equal(number, Site.Sql("SELECT n.queuename FROM svg_ta_queue q INNER JOIN svg_ta_queuenames n ON n.queuenameid = q.queuenameid WHERE q.callid = @p0 AND n.active = 0", callid));

            // The phone element stays empty until a client request row exists for the call.
            Assert.Contains("<body><phone></phone></body>", Ecr("function=11&callid=" + callid));
            Site.Sql("INSERT INTO svg_ta_queueclientrequest (callid, swyxname) VALUES (@p0, 'agent1')", callid);
            Assert.Contains("<body><phone>agent1</phone></body>", Ecr("function=11&callid=" + callid));

            // The calling extension is stored as callextension on an outgoing usercalls row and
            // echoed back as the phone.
            Assert.Contains("<body><phone>201</phone></body>", Ecr("function=5&callid=" + callid + "&called=0307654321&calling=201&wantedphone=" + number));
            Assert.Equal(1, Convert.ToInt32(Site.Sql("SELECT count(*) FROM svg_ta_usercalls WHERE callid = @p0 AND isoutgoingcall = 1 AND callextension = '201'", callid)));
            Assert.Contains("<body>OK</body>", Ecr("function=6&callid=" + callid));
        }
    }
}
