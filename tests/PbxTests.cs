/*
 * Tests the jobs that meet the PBX from outside: HTTP requests to apirest.aspx with PBX
 * credentials, wallboard and agent page methods called through Harness reflection, and checks of
 * database rows and of the PBX's pbx.xml. Each test first inserts its own rows through Site, then
 * reads the export body, the page's controls or the tables the code under test changes. The
 * wallboard login tests put a context and session of their own on HttpContext.Current and clear it
 * at the end, so no later test runs inside that session.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Xunit;

namespace VisualGroups.Tests
{
    /// <summary>
    /// The jobs that meet the PBX: the export API with PBX logins and roles (P1), the wallboard's
    /// login (W2) and avatar copy (W1), and the PBX group change of the agent's call dispatch (U6).
    /// The PBX users are those of config/pbx/pbx.xml.
    /// </summary>
    public class PbxTests
    {
        /// <summary>
        /// The window is the whole test day in UTC. The P1 export tests store their rows on this
        /// day and expect the export to show them with a .000Z suffix.
        /// </summary>
        const string From = "2001-02-03T00:00:00.000Z";
        const string To = "2001-02-03T23:59:59.000Z";

        /// <summary>An apirest.aspx request as its clients send it: status code and body.</summary>
        static int Api(string query, string username, string password, out string body)
        {
            // The port comes from the WEBPORT environment variable and defaults to 8080.
            // Credentials travel in Username and Password headers rather than in the query.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + (Environment.GetEnvironmentVariable("WEBPORT") ?? "8080") + "/apirest.aspx?" + query);
            request.Headers.Add("Username", username);
            request.Headers.Add("Password", password);
            request.Timeout = 60000;
            HttpWebResponse response;
            // GetResponse throws WebException for any non-2xx status. The filter keeps that
            // response so 401, 403, 404 and 400 come back as codes, while a failure with no
            // response at all still propagates.
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                // The body is read before the status code is returned because the disposing using
                // block closes the stream.
                body = reader.ReadToEnd();
                return (int)response.StatusCode;
            }
        }

        /// <summary>As a user with the PBX role BVGP_MonitoringUsers; the body when the answer is 200.</summary>
        static string Export(string query)
        {
            string body;
            // Export fails the test on any status but 200, so each caller only has to check the
            // body.
            Assert.Equal(200, Api(query, "agent2", "agent2", out body));
            return body;
        }

        [Fact]
        public void P1_queues_and_users_export_their_rows()
        {
            // A Guid in the name keeps it unique across runs, so the Contains check can only match
            // the row this test inserted.
            string queuename = "api queue " + Guid.NewGuid();
            string username = "api user " + Guid.NewGuid();
            int queue = Site.Id("INSERT INTO svg_ta_queuenames (queuename, callstrategy, queuecolorbg, active) VALUES (@p0, 3, 16744448, 1)", queuename);
            int user = Site.Id("INSERT INTO svg_ta_users (name, swyxuserid) VALUES (@p0, 4)", username);

            // The list export holds every queue, so the test looks only for its own name.
            Assert.Contains("\"name\": \"" + queuename + "\"", Export("Vgfunction=queues"));
            // With queuenameid the export returns a single object, which is why the body must
            // start with a brace.
            string one = Export("Vgfunction=queues&queuenameid=" + queue);
            Assert.StartsWith("{", one);
            // The stored colour 16744448 is 0xFF8000. The export is expected to list its bytes
            // from the high one down: 255, 128, 0.
            foreach (string value in new[] { "\"queueNameId\": " + queue, "\"color\": [\n255,\n128,\n0]", "\"callStrategy\": 3", "\"active\": true" })
                Assert.Contains(value, one);
            Assert.Contains("\"name\": \"" + username + "\"", Export("Vgfunction=users"));
            // The expected text fixes both the field order and the newline between fields. A
            // reordered serializer fails this check even when every value is right.
            Assert.Contains("\"userId\": " + user + ",\n\"name\": \"" + username + "\",\n\"active\": true,\n\"velvodexUserId\": 4", Export("Vgfunction=users&userid=" + user));
        }

        [Fact]
        public void P1_calls_and_userattempts_export_the_window_by_filter()
        {
            // The queue's callvalidminseconds of 10 is more than the 4 seconds of the result-12
            // call below, and that call's export is expected to show callvalid 0.
            int queue = Site.Id("INSERT INTO svg_ta_queuenames (queuename, callvalidminseconds) VALUES ('api calls', 10)");
            int user = Site.Id("INSERT INTO svg_ta_users (name) VALUES ('api agent')");
            // Random call ids in a wide range keep other rows from matching the DoesNotContain
            // checks, and connected is always the next id. The trailing comma in each check stops
            // a prefix match, so 150000000 cannot match 1500000001.
            int missed = new Random().Next(100000000, 200000000), connected = missed + 1;
            string call = "INSERT INTO svg_ta_queue (queuenameid, callid, starttime, disconnectiontime, result) VALUES (@p0, @p1, @p2, @p3, @p4)";
            // The result-12 call is the one the missed filter must return. The result-20 call, two
            // minutes long, is the one the connected filter must return.
            Site.Sql(call, queue, missed, new DateTime(2001, 2, 3, 10, 0, 0), new DateTime(2001, 2, 3, 10, 0, 4), 12);
            Site.Sql(call, queue, connected, new DateTime(2001, 2, 3, 11, 0, 0), new DateTime(2001, 2, 3, 11, 2, 0), 20);
            string attempt = "INSERT INTO svg_ta_usercalls (userid, callid, wasconnected, calledname) VALUES (@p0, @p1, @p2, 'api agent')";
            // One attempt per call: the missed call's has wasconnected 0 and the connected call's
            // has 1. The connected filter is expected to keep only the latter, reported with its
            // queue id.
            Site.Sql(attempt, user, missed, 0);
            Site.Sql(attempt, user, connected, 1);
            string window = "&datetimefrom=" + From + "&datetimeto=" + To;

            string calls = Export("Vgfunction=calls&filter=missed&queuenameid=" + queue + window);
            Assert.Contains("\"callid\": " + missed + ",", calls);
            Assert.Contains("\"disconnectiontime\": \"2001-02-03T10:00:04.000Z\"", calls);
            Assert.Contains("\"callvalid\": 0", calls);
            Assert.DoesNotContain("\"callid\": " + connected + ",", calls);
            calls = Export("Vgfunction=calls&filter=connected&queuenameid=" + queue + window);
            Assert.Contains("\"callid\": " + connected + ",", calls);
            Assert.DoesNotContain("\"callid\": " + missed + ",", calls);

            string attempts = Export("Vgfunction=userattempts&filter=connected&userid=" + user + window);
            Assert.Contains("\"callId\": " + connected + ",\n\"queueNameId\": " + queue, attempts);
            Assert.Contains("\"wasConnected\": true", attempts);
            Assert.DoesNotContain("\"callId\": " + missed + ",", attempts);
        }

        [Fact]
        public void P1_userslog_categories_wallboards_wrapuplogs_and_firstcall_export_their_rows()
        {
            int user = Site.Id("INSERT INTO svg_ta_users (name) VALUES ('api log user')");
            // The row has a heartbeat but no logout. The expected export shows the 9:30 heartbeat
            // as logout and the action as vgLogin.
            Site.Sql("INSERT INTO svg_ta_userslog (userid, queuenameid, login, heartbeat) VALUES (@p0, 0, @p1, @p2)", user, new DateTime(2001, 2, 3, 9, 0, 0), new DateTime(2001, 2, 3, 9, 30, 0));
            Site.Sql("INSERT INTO svg_ta_queuewaitingusers (userid) VALUES (@p0)", user);
            string category = "api category " + Guid.NewGuid();
            int categoryid = Site.Id("INSERT INTO svg_ta_callcategories (name) VALUES (@p0)", category);
            string wallboardname = "api wallboard " + Guid.NewGuid();
            int wallboard = Site.Id("INSERT INTO svg_ta_wallboardconfigurations (wallboardname, displayname, authorisation) VALUES (@p0, 'Export', 2)", wallboardname);
            // Queue 77 is never created. The wallboard export is expected to echo the stored queue
            // id as it stands.
            Site.Sql("INSERT INTO svg_ta_wallboardqueues (wallboardid, queuenameid, waiting_parameter, sequence) VALUES (@p0, 77, 3, 1)", wallboard);
            Site.Sql("INSERT INTO svg_ta_wallboardusers (wallboardid, userid, sequence) VALUES (@p0, @p1, 2)", wallboard, user);
            Site.Sql("INSERT INTO svg_ta_wrapuplogs (userid, action, callid, duration, logtime) VALUES (@p0, 1, 4711, 33, @p1)", user, new DateTime(2001, 2, 3, 12, 0, 0));
            string window = "&datetimefrom=" + From + "&datetimeto=" + To + "&userid=" + user;

            Assert.Contains("\"userId\": " + user + ",\n\"action\": \"vgLogin\",\n\"queueNameId\": 0,\n\"login\": \"2001-02-03T09:00:00.000Z\",\n\"logout\": \"2001-02-03T09:30:00.000Z\"", Export("Vgfunction=userslog" + window));
            Assert.Contains("\"categoryId\": " + categoryid + ",\n\"name\": \"" + category + "\"", Export("Vgfunction=categories"));
            string wallboards = Export("Vgfunction=wallboards");
            Assert.Contains("\"wallboardname\": \"" + wallboardname + "\"", wallboards);
            // The body is cut at this wallboard's entry so the regex, anchored with ^, checks that
            // entry. Its [^}]* parts keep each match inside a single object.
            string mine = wallboards.Substring(wallboards.IndexOf("\"wallboardId\": " + wallboard + ","));
            Assert.Matches("^[^}]*\"authorisation\": 2,\\s*\"queues\":\\[\\{\\s*\"queuenameId\": 77,\\s*\"waiting_parameter\": 3,[^}]*\"sequence\": 1\\s*\\}\\s*\\],\"users\":\\[\\{\\s*\"userId\": " + user + ",\\s*\"sequence\": 2", mine);
            string wrapups = Export("Vgfunction=wrapuplogs" + window);
            foreach (string value in new[] { "\"userid\": " + user, "\"callid\": 4711", "\"duration\": 33", "\"logtime\": \"2001-02-03T12:00:00.000Z\"" })
                Assert.Contains(value, wrapups);
            // This insert makes sure the table has at least one row. The expected value is the
            // start time of the lowest queueid, which can belong to an older row.
            Site.Sql("INSERT INTO svg_ta_queue (callid, starttime) VALUES (4711, @p0)", new DateTime(2001, 2, 3, 8, 0, 0));
            DateTime first = (DateTime)Site.Sql("SELECT starttime FROM svg_ta_queue WHERE queueid = (SELECT min(queueid) FROM svg_ta_queue)");
            Assert.Contains(first.ToString("yyyy-MM-ddTHH:mm:ss") + ".000Z", Export("Vgfunction=firstcall"));
        }

        [Fact]
        public void P1_refuses_a_user_without_role_or_with_a_wrong_password()
        {
            string body;
            // A user without the export role and a wrong password both get 401, and the refusal
            // carries an empty body.
            Assert.Equal(401, Api("Vgfunction=queues", "agent1", "agent1", out body));
            Assert.Equal(401, Api("Vgfunction=queues", "agent2", "wrong", out body));
            Assert.Equal("", body);
        }

        [Fact]
        public void P1_rejects_an_unknown_function_a_bad_date_and_an_unknown_id()
        {
            string body;
            // An unknown function gives 403. A date without a time part gives 400, a well-formed
            // id with no row gives 404, and a negative id gives 400.
            Assert.Equal(403, Api("Vgfunction=agents", "supervisor", "super1", out body));
            Assert.Equal(400, Api("Vgfunction=calls&datetimefrom=2001-02-03&datetimeto=" + To, "supervisor", "super1", out body));
            Assert.Equal(404, Api("Vgfunction=users&userid=2000000000", "supervisor", "super1", out body));
            Assert.Equal(400, Api("Vgfunction=queues&queuenameid=-1", "supervisor", "super1", out body));
            Assert.Equal(400, Api("Vgfunction=users&userid=-1", "supervisor", "super1", out body));
        }

        /// <summary>
        /// The wallboard's login as its button runs it: the page's own login panel (built as for a
        /// licensed wallboard, past the licence gate of Page_Load), the typed credentials, a click.
        /// Returns the error text shown, else "admitted" when the panel is hidden. The login runs in a
        /// session of its own, which stays the current one for the page methods called after it.
        /// </summary>
        static string WallboardLogin(int authorisation, string username, string password)
        {
            // The page is constructed while no context is current, so nothing left by an earlier
            // test reaches its constructor.
            HttpContext.Current = null;
            wallboardvg page = new wallboardvg();
            HttpContext.Current = new HttpContext(new HttpRequest("wallboardvg.aspx", "http://127.0.0.1/wallboardvg.aspx", ""), new HttpResponse(new StringWriter()));
            // The session is writable and new, so what the login stores there can be read by
            // getwallboarddata once this method has returned.
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("wallboard", new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            UpdatePanel panel = new UpdatePanel { ID = "UpdatePanel1", UpdateMode = UpdatePanelUpdateMode.Conditional };
            page.Controls.Add(panel);
            // The field and the control tree hold the same panel, so controls the login panel adds
            // are found through page.FindControl.
            Harness.Set(page, "UpdatePanel1", panel);
            Harness.Call(page, "create_login_panel", 1, authorisation, 0, true);
            ((TextBox)page.FindControl("username")).Text = username;
            ((TextBox)page.FindControl("password")).Text = password;
            // Harness.Call invokes the button's non-public OnClick, which raises its Click handler
            // as a postback would.
            Harness.Call(page.FindControl("but0"), "OnClick", EventArgs.Empty);
            string error = ((Label)page.FindControl("laberror")).Text;
            // An error text wins. With no error, a hidden login30 panel means admitted. An empty
            // string means neither happened.
            return error != "" ? error : ((Panel)page.FindControl("login30")).Style["display"] == "none" ? "admitted" : "";
        }

        [Fact]
        public void W2_authorisation_2_admits_only_service_and_user_admins()
        {
            Assert.Equal("admitted", WallboardLogin(2, "supervisor", "super1"));
            // For authorisation 2 a valid user without admin rights is expected to get text 14 of
            // the page's english table, the same text as a wrong password.
            Assert.Equal(wallboardvg.english[14], WallboardLogin(2, "agent2", "agent2"));
            // The context is cleared so the session of this login does not stay current for later
            // tests.
            HttpContext.Current = null;
        }

        [Fact]
        public void W2_authorisation_1_admits_any_valid_pbx_login()
        {
            // The row's display name lets the test see whether getwallboarddata returns the
            // wallboard's data or withholds it.
            int wallboard = Site.Id("INSERT INTO svg_ta_wallboardconfigurations (displayname, authorisation) VALUES ('Locked', 1)");
            try
            {
                Assert.Equal(wallboardvg.english[14], WallboardLogin(1, "agent1", "wrong"));
                // Before a successful login the session holds no admission, so the locked
                // wallboard's data must not include its name.
                Assert.DoesNotContain("Locked", wallboardvg.getwallboarddata(wallboard));
                Assert.Equal("admitted", WallboardLogin(1, "agent1", "agent1"));
                // The data call reads the session that WallboardLogin left current, which is why
                // the login must come first.
                Assert.Contains("\"displayname\":\"Locked\"", wallboardvg.getwallboarddata(wallboard));
            }
            finally
            {
                // The context is cleared in finally, so a failed assertion still does not leave
                // this session current.
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void W1_page_load_shows_the_unlicensed_panel_and_copies_the_pbx_avatars_to_the_web_folder_and_the_users()
        {
            // The user with PBX id 3 is expected to receive avatar_3.png. The test expects the
            // other user's stored old.png to be cleared to null.
            int withavatar = Site.Id("INSERT INTO svg_ta_users (name, swyxuserid) VALUES ('agent1', 3)");
            int without = Site.Id("INSERT INTO svg_ta_users (name, swyxuserid, avatar) VALUES ('supervisor', 2, 'old.png')");
            string copy = Path.Combine(Harness.Setting("installationpath"), "iisfiles", "avatars", "avatar_3.png");
            // The old copy is removed first, so the byte comparison proves this page load made the
            // copy.
            File.Delete(copy);

            string page = Site.Get("wallboardvg.aspx");

            // the licence server refuses: only the "not licensed" panel shows
            Assert.Contains(wallboardvg.english[15], page);
            // The copy must equal the file of the same name in the folder the swyxserver setting
            // names.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Harness.Setting("swyxserver"), "avatar_3.png")), File.ReadAllBytes(copy));
            Assert.Equal("avatar_3.png", Site.Sql("SELECT avatar FROM svg_ta_users WHERE userid = @p0", withavatar));
            Assert.Equal(DBNull.Value, Site.Sql("SELECT avatar FROM svg_ta_users WHERE userid = @p0", without));
        }

        /// <summary>A click on a call-dispatch tick of the agent's preferences (past the page's licence gate).</summary>
        static void Dispatch(int user, int queue, string tick)
        {
            // The page is constructed but not run, so update_prio finds its inputs in fields set
            // here: the queue id, the user id and a function code.
            uservg page = new uservg();
            Harness.Set(page, "subfuncinfo", new TextBox { Text = queue.ToString() });
            Harness.Set(page, "HiddenField0D", new TextBox { Text = user.ToString() });
            Harness.Set(page, "HiddenFieldfunction", new TextBox { Text = "4000" });
            Harness.Set(page, "UpdatePanel4", new UpdatePanel { UpdateMode = UpdatePanelUpdateMode.Conditional });
            Harness.Set(page, "Timer1", new System.Web.UI.Timer());
            // The ImageButton's ID carries the tick name, and update_prio receives the button as
            // its sender.
            Harness.Call(page, "update_prio", new ImageButton { ID = tick }, EventArgs.Empty);
        }

        static bool Member(string group, int swyxuserid)
        {
            // Single throws when no group, or more than one, has the name, so a missing group
            // fails the test rather than reading as "not a member".
            return XDocument.Load(Path.Combine(Harness.Setting("swyxserver"), "pbx.xml")).Root.Elements("group")
                .Single(g => (string)g.Attribute("name") == group).Elements("member").Any(m => (int)m.Attribute("id") == swyxuserid);
        }

        [Fact]
        public void U6_call_dispatch_of_a_callstrategy_5_queue_changes_the_pbx_group()
        {
            // The queue's name is the PBX group that Member looks up after each click.
            int queue = Site.Id("INSERT INTO svg_ta_queuenames (queuename, callstrategy, active) VALUES ('Support', 5, 1)");
            int user = Site.Id("INSERT INTO svg_ta_users (name, swyxuserid) VALUES ('agent2', 4)");
            Site.Sql("INSERT INTO svg_ta_queuemembers (userid, queuenameid, priority) VALUES (@p0, @p1, 0)", user, queue);

            // Tick prio_0 on the queue is expected to store priority 5 and add PBX id 4 to the
            // Support group.
            Dispatch(user, queue, "prio_0");
            Assert.True(Member("Support", 4));
            Assert.Equal(5, Site.Sql("SELECT priority FROM svg_ta_queuemembers WHERE userid = @p0", user));

            // "not active" for all queues reaches every active callstrategy-5 queue
            Dispatch(user, 0, "prio_3");
            // Tick prio_3 with queue 0 is expected to set priority 0 and take the user out of the
            // group again.
            Assert.False(Member("Support", 4));
            Assert.Equal(0, Site.Sql("SELECT priority FROM svg_ta_queuemembers WHERE userid = @p0", user));
        }
    }
}
