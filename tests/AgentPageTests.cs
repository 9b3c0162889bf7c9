/*
 * Tests the agent page class uservg and the queues page against a shared database that Site.Sql
 * and Site.Id fill. Each test creates its own queues and agents, with names made distinct by
 * Unique. The U1, U8 and U9 tests go over HTTP through Site.Get, Site.PostBack, Site.Send and
 * Site.PageMethod, keeping the session in a CookieContainer. The other tests build a uservg
 * instance with Agent (or Preference), call one screen method, read the drawn controls through
 * Shown, Ticks or FindControl, and fire clicks with Click. Each test then reads the rows back to
 * see what a click or call stored.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.Win32;
using Xunit;

namespace VisualGroups.Tests
{
    /// <summary>
    /// The agent page (U1-U8) and the queues page (U9). U1, U8 and U9 go through nginx as the PBX
    /// client does; the screens behind the licence gate (U2-U7) are built on a page instance the
    /// way Page_Load calls them once the gate has let the agent through, and their controls are
    /// clicked as a postback raises them.
    /// </summary>
    public class AgentPageTests
    {
        /// <summary>
        /// Appends the first eight hex digits of a new GUID, for example "agent 3f2a9c1b", so rows
        /// left by earlier runs or by other tests in the shared database do not collide with this
        /// test's names.
        /// </summary>
        static string Unique(string name)
        {
            return name + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        static int CallId()
        {
            // Each call seeds a new Random from a GUID hash, so two ids drawn in quick succession
            // do not come from the same time seed. The result lies in [300000000, 400000000), and
            // tests add offsets of up to +3 to it without nearing int overflow.
            return new Random(Guid.NewGuid().GetHashCode()).Next(300000000, 400000000);
        }

        /// <summary>An agent (PBX user name) in the given queues, with the mode of each membership.</summary>
        static int AgentIn(string name, params int[] queuesandmodes)
        {
            // Site.Id returns the id of the new user row. The remaining arguments are read in
            // pairs of (queue id, mode): AgentIn(name, 5, 0, 6, 1) adds membership of queue 5 with
            // mode 0 and of queue 6 with mode 1, and with no pairs the agent belongs to no queue.
            int user = Site.Id("INSERT INTO svg_ta_users (name) VALUES (@p0)", name);
            for (int i = 0; i < queuesandmodes.Length; i += 2)
                Site.Sql("INSERT INTO svg_ta_queuemembers (userid, queuenameid, mode) VALUES (@p0, @p1, @p2)", user, queuesandmodes[i], queuesandmodes[i + 1]);
            return user;
        }

        static int Queue(string name)
        {
            // The queue is created active (active = 1), and the id Site.Id returns becomes the
            // queuenameid used by the membership and call rows.
            return Site.Id("INSERT INTO svg_ta_queuenames (queuename, active) VALUES (@p0, 1)", name);
        }

        /// <summary>
        /// The agent page with the controls of its markup, as Page_Load hands it to a screen past
        /// the licence gate: the client's PBX user name in HiddenField0A, the resolved id in HiddenField0D.
        /// </summary>
        static uservg Agent(int user, string name)
        {
            uservg page = new uservg();
            // Button and ImageButton check their postback against the page's event validation when
            // RaisePostBackEvent runs; these controls are never rendered, so with validation on,
            // the clicks fired by Click would be refused.
            page.EnableEventValidation = false;
            // Reflection stands in for the compiled markup. Every protected (IsFamily) instance
            // field whose type derives from Control gets a fresh instance whose ID is the field's
            // name. The instance is added to the page so that FindControl and Harness.Get can
            // reach it. Private and public fields are left alone.
            foreach (FieldInfo field in typeof(uservg).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (field.IsFamily && typeof(Control).IsAssignableFrom(field.FieldType))
                {
                    Control control = (Control)Activator.CreateInstance(field.FieldType);
                    control.ID = field.Name;
                    if (control is UpdatePanel)
                        ((UpdatePanel)control).UpdateMode = UpdatePanelUpdateMode.Conditional;
                    page.Controls.Add(control);
                    field.SetValue(page, control);
                }
            // Box casts to TextBox, so these hidden fields must be declared as TextBox on uservg.
            // Otherwise the cast throws InvalidCastException.
            Box(page, "HiddenField0A").Text = name;
            Box(page, "HiddenField0D").Text = user.ToString();
            // Function "0" is the main screen. Preference overwrites it with 1000 to 5000 for the
            // preference sub-screens.
            Box(page, "HiddenFieldfunction").Text = "0";
            return page;
        }

        static TextBox Box(uservg page, string name)
        {
            return (TextBox)Harness.Get(page, name);
        }

        /// <summary>The texts of the screen in UpdatePanel1, in order, each followed by '|'.</summary>
        static string Shown(uservg page)
        {
            StringBuilder shown = new StringBuilder();
            foreach (Control control in ((UpdatePanel)Harness.Get(page, "UpdatePanel1")).ContentTemplateContainer.Controls)
                if (control is ITextControl)
                    shown.Append(((ITextControl)control).Text).Append('|');
                else if (control is Button)
                    shown.Append(((Button)control).Text).Append('|');
            return shown.ToString();
        }

        /// <summary>A click on a control of the screen, raised as the postback raises it.</summary>
        static void Click(uservg page, string id)
        {
            ((IPostBackEventHandler)page.FindControl(id)).RaisePostBackEvent("");
        }

        /// <summary>The fields a browser posts for the page's form, with the given fields ("name", "value", ...) changed (ends in '&amp;' as Site.PostBack does).</summary>
        static string Form(string html, params string[] changed)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            // The regex reads every input tag, whatever form it sits in, and expects its
            // attributes in double quotes.
            foreach (Match input in Regex.Matches(html, "<input ([^>]*)>"))
            {
                string a = input.Groups[1].Value;
                string type = Regex.Match(a, "type=\"(\\w+)\"").Groups[1].Value;
                string name = Regex.Match(a, "name=\"([^\"]*)\"").Groups[1].Value;
                // Buttons, and checkboxes or radios without a checked attribute, are left out, as
                // a browser leaves them out unless it is the button that submits.
                if (type == "submit" || type == "image" || type == "button" || ((type == "checkbox" || type == "radio") && !a.Contains("checked=")))
                    continue;
                Match value = Regex.Match(a, "value=\"([^\"]*)\"");
                // HTML entities in value attributes are decoded before posting. A checked checkbox
                // without a value posts "on", and any other input without a value posts an empty
                // string.
                fields[name] = value.Success ? WebUtility.HtmlDecode(value.Groups[1].Value) : type == "checkbox" ? "on" : "";
            }
            foreach (Match select in Regex.Matches(html, "<select name=\"([^\"]*)\".*?</select>", RegexOptions.Singleline))
                fields[select.Groups[1].Value] = Regex.Match(select.Value, "selected=\"selected\" value=\"([^\"]*)\"").Groups[1].Value;
            // The changed arguments are name/value pairs that overwrite a parsed field or add a
            // new one, such as "__EVENTTARGET", which is not necessarily among the inputs.
            for (int i = 0; i < changed.Length; i += 2)
                fields[changed[i]] = changed[i + 1];
            StringBuilder body = new StringBuilder();
            foreach (KeyValuePair<string, string> field in fields)
                body.AppendFormat("{0}={1}&", Uri.EscapeDataString(field.Key), Uri.EscapeDataString(field.Value));
            return body.ToString();
        }

        // ---- U1: the agent page as the PBX client loads it ----

        [Fact]
        public void U1_posted_agent_is_resolved_and_its_login_registered_then_the_licence_gate_turns_it_away()
        {
            string name = Unique("agent");
            int queue = Queue(Unique("login queue"));
            int user = AgentIn(name, queue, 0);
            CookieContainer cookies = new CookieContainer();

            string page = Site.Get("uservg.aspx", cookies);
            // The first GET must serve the page before the client's fields are posted; the script
            // text marks that initial page.
            Assert.Contains("return func(5);", page);
            // The fields are posted as the PBX client posts them: the agent's user name in 0A, the
            // registered server from the harness settings in 0B, and "1" in 0C.
            page = Site.PostBack("uservg.aspx", page, cookies, "HiddenField0A", name, "HiddenField0B", Harness.Setting("swyxserver"), "HiddenField0C", "1");

            // The resolved user id is written back into HiddenField0D, with value before name in
            // the rendered tag.
            Assert.Contains("value=\"" + user + "\" name=\"HiddenField0D\"", page);
            // A successful login is expected to leave one open log row (no logout) with
            // queuenameid 0, plus one row for each queue the agent belongs to (591).
            Assert.Equal(1, Site.Sql("SELECT count(*) FROM svg_ta_userslog WHERE userid = @p0 AND queuenameid = 0 AND logout IS NULL", user));
            Assert.Equal(1, Site.Sql("SELECT count(*) FROM svg_ta_userslog WHERE userid = @p0 AND queuenameid = @p1", user, queue));
            // refused licence: the licence screen, and the agent waits for no calls
            Assert.Contains("images\\VG1000.png", page);
            Assert.Contains(uservg.english[90], page);
            Assert.Equal(0, Site.Sql("SELECT count(*) FROM svg_ta_queuewaitingusers WHERE userid = @p0", user));
        }

        [Fact]
        public void U1_another_pbx_server_is_not_registered_unless_the_query_names_the_registered_one()
        {
            string name = Unique("agent");
            int user = AgentIn(name);
            CookieContainer cookies = new CookieContainer();
            string page = Site.Get("uservg.aspx", cookies);

            // A server name that differs from the "swyxserver" setting is refused with the message
            // below, and no log row may be written for the agent.
            string refused = Site.PostBack("uservg.aspx", page, cookies, "HiddenField0A", name, "HiddenField0B", "otherpbx", "HiddenField0C", "1");
            Assert.Contains("Velvodex server otherpbx not registered in visible queue environment or invalid session reason -1.", refused);
            Assert.Equal(0, Site.Sql("SELECT count(*) FROM svg_ta_userslog WHERE userid = @p0", user));

            // Naming the registered server in the auto1server2 query string makes the same post
            // with "otherpbx" resolve the agent.
            string query = "uservg.aspx?auto1server2=" + Uri.EscapeDataString(Harness.Setting("swyxserver"));
            string resolved = Site.PostBack(query, Site.Get(query, cookies), cookies, "HiddenField0A", name, "HiddenField0B", "otherpbx", "HiddenField0C", "1");
            Assert.Contains("value=\"" + user + "\" name=\"HiddenField0D\"", resolved);
            Assert.DoesNotContain("not registered", resolved);

            // The server name is valid here, but the user name matches no row, which gives the "No
            // visible queue agent." text.
            string unknown = Site.PostBack("uservg.aspx", page, cookies, "HiddenField0A", Unique("nobody"), "HiddenField0B", Harness.Setting("swyxserver"), "HiddenField0C", "1");
            Assert.Contains("No visible queue agent.", unknown);
        }

        // ---- U2: visible queue ----

        [Fact]
        public void U2_visible_queue_shows_the_waiting_callers_of_the_shown_queues_and_a_click_takes_the_call()
        {
            int shown = Queue(Unique("shown")), hidden = Queue(Unique("hidden")), other = Queue(Unique("other"));
            string name = Unique("agent");
            // The agent sees queue "shown" (mode 0) and has "hidden" with mode 1, the odd units
            // digit that hides a queue. The agent is not a member of "other", so callers of
            // "hidden" and "other" must get no control at all.
            int user = AgentIn(name, shown, 0, hidden, 1);
            // Four consecutive call ids from one random base keep this test's rows apart from
            // those of other tests.
            int waiting = CallId(), callback = waiting + 1, inhidden = waiting + 2, inother = waiting + 3;
            string call = "INSERT INTO svg_ta_queue (queuenameid, callid, result, calling, callingname, phone, starttime) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, dateadd(second, -30, getdate()))";
            Site.Sql(call, shown, waiting, 0, "0301", "Jansen", "");
            // Result 1 with a phone number is drawn by number only, "0302|", while the result 0
            // row with a calling name is drawn as "Jansen - 0301|".
            Site.Sql(call, shown, callback, 1, "0302", "", "0302");
            Site.Sql(call, hidden, inhidden, 0, "0303", "", "");
            Site.Sql(call, other, inother, 0, "0304", "", "");

            uservg page = Agent(user, name);
            page.get_visible_queue();

            Assert.Contains("Jansen - 0301|", Shown(page));
            Assert.Contains("0302|", Shown(page));
            Assert.Null(page.FindControl("trij" + inhidden));
            Assert.Null(page.FindControl("trij" + inother));

            // A click on "cont" plus a call id is expected to file a client request for that call
            // under this agent. A click on "trij" plus the call id of the callback row instead
            // marks it answered (result 20) by this agent.
            Click(page, "cont" + waiting);
            Assert.Equal(user, Site.Sql("SELECT userid FROM svg_ta_queueclientrequest WHERE callid = @p0", waiting));
            Click(page, "trij" + callback);
            Assert.Equal(20, Site.Sql("SELECT result FROM svg_ta_queue WHERE callid = @p0", callback));
            Assert.Equal(user, Site.Sql("SELECT userid FROM svg_ta_queue WHERE callid = @p0", callback));
        }

        [Fact]
        public void U2_callers_past_the_notification_count_turn_red_then_orange()
        {
            int busy = Queue(Unique("busy")), calm = Queue(Unique("calm"));
            string name = Unique("agent");
            int user = AgentIn(name, busy, 0, calm, 0);
            // The count is set on both memberships, so the busy and the calm queue share the same
            // threshold of 2.
            Site.Sql("UPDATE svg_ta_queuemembers SET notifynrcrit = 2 WHERE userid = @p0", user);
            int first = CallId();
            string call = "INSERT INTO svg_ta_queue (queuenameid, callid, result, starttime) VALUES (@p0, @p1, 0, dateadd(second, @p2, getdate()))";
            // Start times of 50, 40 and 30 seconds ago make the first id the longest waiting
            // caller in "busy", and its one caller is all "calm" gets.
            Site.Sql(call, busy, first, -50);
            Site.Sql(call, busy, first + 1, -40);
            Site.Sql(call, busy, first + 2, -30);
            Site.Sql(call, calm, first + 3, -20);

            uservg page = Agent(user, name);
            page.get_visible_queue();

            // three waiting with a count of 2: the first caller red, the next orange, the third as usual
            Assert.Contains("backcolorred", ((Button)page.FindControl("trij" + first)).CssClass);
            Assert.Contains("backcolororange", ((Button)page.FindControl("trij" + (first + 1))).CssClass);
            // and one waiting in a queue with the same count stays as usual
            foreach (int usual in new[] { first + 2, first + 3 })
            {
                Assert.DoesNotContain("red", ((Button)page.FindControl("trij" + usual)).CssClass);
                Assert.DoesNotContain("orange", ((Button)page.FindControl("trij" + usual)).CssClass);
            }
        }

        [Fact]
        public void U2_a_page_index_just_past_the_last_caller_shows_the_last_page()
        {
            int queue = Queue(Unique("long"));
            string name = Unique("agent");
            int user = AgentIn(name, queue, 0);
            int first = CallId();
            // Start times run from 100 to 87 seconds ago, so the callers are ordered from first +
            // 0 to first + 13, oldest first.
            for (int i = 0; i < 14; i++)
                Site.Sql("INSERT INTO svg_ta_queue (queuenameid, callid, result, starttime) VALUES (@p0, @p1, 0, dateadd(second, @p2, getdate()))", queue, first + i, i - 100);

            // 14 callers at 7 rows a page: index 2 starts just past the last caller
            uservg page = Agent(user, name);
            // The page index lives in wheelsum, counted from 0.
            Box(page, "wheelsum").Text = "2";
            page.get_visible_queue();

            int shown = 0;
            for (int i = 0; i < 14; i++)
                if (page.FindControl("trij" + (first + i)) != null)
                    shown++;
            // Index 2 is clamped back to 1, the second page, so callers 8 to 14 are drawn: exactly
            // 7 controls, and wheelsum shows the corrected index.
            Assert.Equal(7, shown);
            Assert.Equal("1", Box(page, "wheelsum").Text);
        }

        // ---- U3: queue filter ----

        [Fact]
        public void U3_queue_filter_ticks_save_shown_and_hidden()
        {
            int one = Queue(Unique("one")), two = Queue(Unique("two"));
            string name = Unique("agent");
            // Mode's units digit is the hidden flag: queue one starts hidden (1) and queue two
            // shown (0).
            int user = AgentIn(name, one, 1, two, 0);

            uservg page = Agent(user, name);
            page.get_queue_details();
            // The expected values show that the "totqueue_" tick turns a queue shown (1 becomes 0)
            // and the "potqueue_" tick hides it (0 becomes 1).
            Click(page, "totqueue_" + one);
            Click(page, "potqueue_" + two);

            Assert.Equal(0, Site.Sql("SELECT mode FROM svg_ta_queuemembers WHERE userid = @p0 AND queuenameid = @p1", user, one));
            Assert.Equal(1, Site.Sql("SELECT mode FROM svg_ta_queuemembers WHERE userid = @p0 AND queuenameid = @p1", user, two));
        }

        [Fact]
        public void U3_all_queues_tick_shows_every_queue_and_keeps_their_criteria()
        {
            int one = Queue(Unique("one")), two = Queue(Unique("two"));
            string name = Unique("agent");
            // Mode 305 reads as time row 3 in the hundreds, waiting count 2 as 4 in the tens and
            // units, and the hidden flag 1, so the all-queues tick should only clear the flag,
            // giving 304.
            int user = AgentIn(name, one, 305, two, 0);

            uservg page = Agent(user, name);
            page.get_queue_details();
            // The all-queues tick "totqueue_0" is drawn unticked because one queue is hidden.
            Assert.Equal("images\\Vink_UIT_500.png", ((ImageButton)page.FindControl("totqueue_0")).ImageUrl);
            Click(page, "totqueue_0");

            Assert.Equal(304, Site.Sql("SELECT mode FROM svg_ta_queuemembers WHERE userid = @p0 AND queuenameid = @p1", user, one));
            Assert.Equal(0, Site.Sql("SELECT mode FROM svg_ta_queuemembers WHERE userid = @p0 AND queuenameid = @p1", user, two));
        }

        // ---- U4: dashboard ----

        [Fact]
        public void U4_dashboard_tiles_count_todays_calls_of_the_ticked_queues_and_the_filter_saves_the_ticks()
        {
            string queuename = Unique("dashboard");
            int queue = Queue(queuename), untouched = Queue(Unique("not on dashboard"));
            string name = Unique("agent");
            int user = AgentIn(name, queue, 0, untouched, 0);
            // Queue untouched is taken off the dashboard, so its answered call at 751 must not
            // count in any tile.
            Site.Sql("UPDATE svg_ta_queuemembers SET dashboard = 0 WHERE userid = @p0 AND queuenameid = @p1", user, untouched);
            int colleague = AgentIn(Unique("colleague"), queue, 0);
            // The colleague's waiting row with status 3 is what the tile counts as logged in.
            Site.Sql("INSERT INTO svg_ta_queuewaitingusers (userid, status) VALUES (@p0, 3)", colleague);
            string call = "INSERT INTO svg_ta_queue (queuenameid, callid, result, userid, starttime, connectiontime, disconnectiontime) " +
                          "VALUES (@p0, 0, @p1, @p2, dateadd(second, -100, getdate()), dateadd(second, @p3, getdate()), dateadd(second, @p4, getdate()))";
            Site.Sql(call, queue, 20, user, -90, -30);
            Site.Sql(call, queue, 20, colleague, -80, -20);
            // A call with result 11 and a disconnection is the one missed call, and the row at 752
            // with result 0 is the one caller still waiting.
            Site.Sql("INSERT INTO svg_ta_queue (queuenameid, callid, result, starttime, disconnectiontime) VALUES (@p0, 0, 11, dateadd(second, -50, getdate()), getdate())", queue);
            Site.Sql(call, untouched, 20, user, -90, -30);
            Site.Sql("INSERT INTO svg_ta_queue (queuenameid, callid, result) VALUES (@p0, 0, 0)", queue);

            uservg page = Agent(user, name);
            page.get_statistics();
            // answered, missed (hung up), average talk time, waiting, logged in
            Assert.Contains(queuename + "|2|1|1:00|1|1|", Shown(page));
            // answered by me, missed by me, my average talk time, average waiting time, service level
            Assert.Contains("|1|0|1:00|0:15|66%|", Shown(page));

            page = Agent(user, name);
            page.get_statistics_details();
            // Unticking the last dashboard queue stores dashboard 0 for it. A redrawn statistics
            // screen then begins with english[50] instead of a tile.
            Click(page, "totstati_" + queue);
            Assert.Equal(0, Site.Sql("SELECT dashboard FROM svg_ta_queuemembers WHERE userid = @p0 AND queuenameid = @p1", user, queue));
            page = Agent(user, name);
            page.get_statistics();
            Assert.StartsWith(uservg.english[50] + "|", Shown(page));

            page = Agent(user, name);
            page.get_statistics_details();
            // "potstati_0" ticks every queue: the sum over the two memberships must be 2, and the
            // screen then begins with english[52].
            Click(page, "potstati_0");
            Assert.Equal(2, Site.Sql("SELECT sum(dashboard) FROM svg_ta_queuemembers WHERE userid = @p0", user));
            page = Agent(user, name);
            page.get_statistics();
            Assert.StartsWith(uservg.english[52] + "|", Shown(page));
        }

        // ---- U5: missed calls ----

        [Fact]
        public void U5_missed_calls_are_listed_by_queue_marked_reset_and_filtered()
        {
            string queuename = Unique("missed");
            int queue = Queue(queuename), filtered = Queue(Unique("filtered"));
            // A missed call must last at least 5 seconds to count in this queue.
            Site.Sql("UPDATE svg_ta_queuenames SET callvalidminseconds = 5 WHERE queuenameid = @p0", queue);
            string name = Unique("agent");
            int user = AgentIn(name, queue, 0, filtered, 0);
            Site.Sql("UPDATE svg_ta_queuemembers SET missedcalls = 0 WHERE userid = @p0 AND queuenameid = @p1", user, filtered);
            string call = "INSERT INTO svg_ta_queue (queuenameid, callid, result, calling, starttime, disconnectiontime) " +
                          "VALUES (@p0, 0, @p1, @p2, dateadd(second, @p3, getdate()), dateadd(second, @p4, getdate())) SELECT CAST(SCOPE_IDENTITY() AS int)";
            // Calls 0401 and 0402 last 10 s and show. Call 0403 lasts 2 s, under the minimum of 5,
            // and call 0404 is in a queue with missedcalls 0, so neither may appear.
            int hungup = Convert.ToInt32(Site.Sql(call, queue, 11, "0401", -300, -290));
            int handled = Convert.ToInt32(Site.Sql(call, queue, 13, "0402", -200, -190));
            Site.Sql(call, queue, 11, "0403", -100, -98);
            Site.Sql(call, filtered, 11, "0404", -100, -50);

            uservg page = Agent(user, name);
            page.get_gemist();
            string shown = Shown(page);
            Assert.Contains(queuename + "|", shown);
            Assert.Contains("0401|", shown);
            Assert.Contains("0402|", shown);
            // too short for the queue's minimum, or a queue unticked in the filter
            Assert.DoesNotContain("0403", shown);
            Assert.DoesNotContain("0404", shown);

            // "mis1" on a missed call (result 11) marks it handled as 13. "pijlr" on a handled
            // call turns it back to 11.
            Click(page, "mis1" + hungup);
            Assert.Equal(13, Site.Sql("SELECT result FROM svg_ta_queue WHERE queueid = @p0", hungup));
            Click(page, "pijlr" + handled);
            Assert.Equal(11, Site.Sql("SELECT result FROM svg_ta_queue WHERE queueid = @p0", handled));

            page = Agent(user, name);
            page.get_gemist_details();
            // The missed-calls filter reuses the totstati_/potstati_ ids of the dashboard filter:
            // totstati_ clears missedcalls for a queue, and potstati_ sets it.
            Click(page, "totstati_" + queue);
            Click(page, "potstati_" + filtered);
            Assert.Equal(0, Site.Sql("SELECT missedcalls FROM svg_ta_queuemembers WHERE userid = @p0 AND queuenameid = @p1", user, queue));
            Assert.Equal(1, Site.Sql("SELECT missedcalls FROM svg_ta_queuemembers WHERE userid = @p0 AND queuenameid = @p1", user, filtered));
        }

        // ---- U6: preferences ----

        /// <summary>A sub-screen of the preferences (function 1000-5000) for one queue, as Page_Load draws it.</summary>
        static uservg Preference(int user, string name, int function, int queue)
        {
            uservg page = Agent(user, name);
            // Function picks the sub-screen (1000 waiting count, 2000 time, 3000 notification,
            // 5000 visual priority), and subfuncinfo names the queue it edits.
            Box(page, "HiddenFieldfunction").Text = function.ToString();
            Box(page, "subfuncinfo").Text = queue.ToString();
            return page;
        }

        static object Member(string column, int user, int queue)
        {
            // The column name is pasted into the SQL text; only the literal names in these tests
            // are passed, and the ids go in as parameters.
            return Site.Sql("SELECT " + column + " FROM svg_ta_queuemembers WHERE userid = @p0 AND queuenameid = @p1", user, queue);
        }

        [Fact]
        public void U6_preference_screens_save_each_choice()
        {
            string queuename = Unique("preferences");
            int queue = Queue(queuename);
            string name = Unique("agent");
            int user = AgentIn(name, queue, 0);

            uservg page = Agent(user, name);
            page.get_voorkeur_details();
            // The tick "tpuqueue_1" is expected to select choice 1 and set the view index to 1
            // before create_coupled_campaigns draws the queue list.
            Click(page, "tpuqueue_1");
            Assert.Equal("1", Box(page, "Voorkeurchoice").Text);
            Assert.Equal("1", Box(page, "wheelsum").Text);
            page.create_coupled_campaigns();
            Assert.Contains(queuename, Shown(page));
            // A view index past the last queue shows the last queue.
            page = Agent(user, name);
            // With a single queue, index 2 lies past it, and the expected result is the queue
            // drawn with wheelsum corrected to 1.
            Box(page, "Voorkeurchoice").Text = "1";
            Box(page, "wheelsum").Text = "2";
            page.create_coupled_campaigns();
            Assert.Contains(queuename, Shown(page));
            Assert.Equal("1", Box(page, "wheelsum").Text);

            page = Preference(user, name, 1000, queue);
            // Harness.Call calls the uservg method named by the string with the given arguments; 1
            // and 3 pick the waiting-count and notification variants of create_wachtenden.
            Harness.Call(page, "create_wachtenden", 1);
            Click(page, "gedr_3");
            // Mode % 100 / 2 is the waiting count, so "gedr_3" should store 6, or 7 if hidden.
            // Afterwards the function must be back at "0", the main screen.
            Assert.Equal(3, (int)Member("mode", user, queue) % 100 / 2);
            Assert.Equal("0", Box(page, "HiddenFieldfunction").Text);

            page = Preference(user, name, 2000, queue);
            Harness.Call(page, "create_tijd");
            Click(page, "tijd_3");
            // "tijd_3" sets the hundreds to 3 and keeps the count 3 stored at 860, which gives
            // 306.
            Assert.Equal(306, Member("mode", user, queue));

            page = Preference(user, name, 3000, queue);
            Harness.Call(page, "create_wachtenden", 3);
            Click(page, "icod_4");
            Assert.Equal(4, Member("notifynrcrit", user, queue));

            page = Preference(user, name, 5000, queue);
            Harness.Call(page, "create_visualpriority");
            Click(page, "vpri_2");
            Assert.Equal(2, Member("visualpriority", user, queue));

            // a page asked for 12 rows draws the 10 waiting counts and the 10 priorities, no more
            foreach (int function in new[] { 1000, 5000 })
            {
                page = Preference(user, name, function, queue);
                // Page's private _request field is set through reflection, so the page's Request
                // reads the query rows=12 without a live HTTP context.
                typeof(Page).GetField("_request", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, new HttpRequest("uservg.aspx", "http://127.0.0.1/uservg.aspx?rows=12", "rows=12"));
                if (function == 1000)
                    Harness.Call(page, "create_wachtenden", 1);
                else
                    Harness.Call(page, "create_visualpriority");
                // Only rows 1 to 10 may be drawn despite rows=12. The waiting-count rows are
                // "bedr_" controls here, although the click at 860 used "gedr_3".
                Assert.NotNull(page.FindControl(function == 1000 ? "bedr_10" : "vpri_10"));
                Assert.Null(page.FindControl(function == 1000 ? "bedr_11" : "vpri_11"));
            }
        }

        [Fact]
        public void U6_each_time_criterion_tick_is_saved_as_the_row_it_stands_in()
        {
            int queue = Queue(Unique("time"));
            string name = Unique("agent");
            int user = AgentIn(name, queue, 0);

            // Each of the seven ticks is clicked in turn, and a fresh page per click means nothing
            // carries over between rows except the stored mode.
            for (int row = 0; row < 7; row++)
            {
                uservg page = Preference(user, name, 2000, queue);
                Harness.Call(page, "create_tijd");
                ImageButton[] ticks = Ticks(page, "tijd_");
                ((IPostBackEventHandler)ticks[row]).RaisePostBackEvent("");
                // redrawn, the tick clicked is the one shown
                page = Preference(user, name, 2000, queue);
                Harness.Call(page, "create_tijd");
                // The redrawn screen must light the tick ("Vink_AAN") at the same position that
                // was clicked, whatever mode value that row stores.
                Assert.Equal(row, Array.FindIndex(Ticks(page, "tijd_"), t => t.ImageUrl == "images\\Vink_AAN_500.png"));
            }
        }

        static ImageButton[] Ticks(uservg page, string prefix)
        {
            List<ImageButton> ticks = new List<ImageButton>();
            // Only direct children whose ID starts with the prefix are kept, in the order the
            // screen added them, so the index matches the drawn row.
            foreach (Control control in ((UpdatePanel)Harness.Get(page, "UpdatePanel1")).ContentTemplateContainer.Controls)
                if (control is ImageButton && control.ID != null && control.ID.StartsWith(prefix))
                    ticks.Add((ImageButton)control);
            return ticks.ToArray();
        }

        // ---- U7: users in queue ----

        [Fact]
        public void U7_users_in_queue_shows_each_member_with_its_state()
        {
            string queuename = Unique("team");
            int queue = Queue(queuename);
            // One shared random prefix with letters a to e keeps these five agents together and in
            // a fixed order by name.
            string prefix = Guid.NewGuid().ToString("N").Substring(0, 8);
            int agent = AgentIn(prefix + " a agent", queue, 0);
            // Each agent's expected state text follows from its row. Status 3 with busystate 0
            // gives english[53], status 4 gives [54], and no waiting row gives [56]. Priority 0 on
            // the membership gives [58], and status 3 with busystate 1 gives [83].
            Site.Sql("INSERT INTO svg_ta_queuewaitingusers (userid, status, busystate) VALUES (@p0, 3, 0)", agent);
            Site.Sql("INSERT INTO svg_ta_queuewaitingusers (userid, status, busystate) VALUES (@p0, 4, 0)", AgentIn(prefix + " b away", queue, 0));
            AgentIn(prefix + " c gone", queue, 0);
            int inactive = AgentIn(prefix + " d inactive", queue, 0);
            Site.Sql("UPDATE svg_ta_queuemembers SET priority = 0 WHERE userid = @p0", inactive);
            Site.Sql("INSERT INTO svg_ta_queuewaitingusers (userid, status, busystate) VALUES (@p0, 3, 1)", AgentIn(prefix + " e busy", queue, 0));

            uservg page = Agent(agent, prefix + " a agent");
            page.show_agents_in_queue();

            string shown = Shown(page);
            Assert.Contains(prefix + " a agent|" + uservg.english[53] + "|" + queuename + "|", shown);
            Assert.Contains(prefix + " b away|" + uservg.english[54] + "|" + queuename + "|", shown);
            Assert.Contains(prefix + " c gone|" + uservg.english[56] + "|" + queuename + "|", shown);
            Assert.Contains(prefix + " d inactive|" + uservg.english[58] + "|" + queuename + "|", shown);
            Assert.Contains(prefix + " e busy|" + uservg.english[83] + "|" + queuename + "|", shown);
        }

        // ---- U8: the client's page methods ----

        /// <summary>A record of the PBX client: its fields after '[', each closed by "]!-![".</summary>
        static string Ana(params object[] fields)
        {
            return "client[" + string.Join("]!-![", fields) + "]!-![";
        }

        static string Method(string name, string json)
        {
            // Site.PageMethod posts the JSON body to the page method named after the slash, and
            // the test compares the text it returns.
            return Site.PageMethod("uservg.aspx/" + name, json);
        }

        static object Waiting(string column, int user)
        {
            // As in Member, the column is pasted into the SQL text, and the user id goes in as a
            // parameter.
            return Site.Sql("SELECT " + column + " FROM svg_ta_queuewaitingusers WHERE userid = @p0", user);
        }

        [Fact]
        public void U8_line_state_away_client_gone_and_wrap_up_change_the_agent_rows()
        {
            int user = AgentIn(Unique("agent"), Queue(Unique("methods")), 0);
            Site.Sql("INSERT INTO svg_ta_queuewaitingusers (userid, status, busystate) VALUES (@p0, 3, 0)", user);
            string id = "\"useridstring\":\"" + user + "\"";

            // Line state "1" is expected to store busystate 1, and line state "3" busystate 2.
            Method("updatebusystatus", "{\"ana\":\"" + Ana("line 1", "1") + "\"," + id + "}");
            Assert.Equal(1, Waiting("busystate", user));
            Method("updatebusystatus", "{\"ana\":\"" + Ana("line 1", "3") + "\"," + id + "}");
            Assert.Equal(2, Waiting("busystate", user));

            // A user-data change of "1", "0" sets status 4. A lost environment then sets status 6
            // and opens a log row with queuenameid -1.
            Method("userdatachanged", "{\"ana\":\"" + Ana("1", "0") + "\"," + id + "}");
            Assert.Equal(4, Waiting("status", user));
            Method("environnotavail", "{" + id + "}");
            Assert.Equal(6, Waiting("status", user));
            Assert.Equal(1, Site.Sql("SELECT count(*) FROM svg_ta_userslog WHERE userid = @p0 AND queuenameid = -1 AND logout IS NULL", user));

            // With an increment of 1, the answer must start with "1:" and be followed by a number
            // from 25 to 31. It is parsed with the invariant culture so a decimal point reads the
            // same under any current culture. The call also logs one wrap-up row with action 1.
            string left = Method("updateaftercalltime", "{\"incrementplus\":1," + id + ",\"categoryscreen\":true}");
            Assert.StartsWith("1:", left);
            Assert.InRange(double.Parse(left.Substring(2), System.Globalization.CultureInfo.InvariantCulture), 25, 31);
            Assert.Equal(1, Site.Sql("SELECT action FROM svg_ta_wrapuplogs WHERE userid = @p0", user));
        }

        [Fact]
        public void U8_a_stale_busy_report_is_ignored_unless_the_counter_wrapped()
        {
            int user = AgentIn(Unique("agent"), Queue(Unique("follow")), 0);
            Site.Sql("INSERT INTO svg_ta_queuewaitingusers (userid, status, busystate) VALUES (@p0, 3, 0)", user);
            // The follow counter is appended to the record after "<follow>", and the JSON also
            // carries the user id.
            Func<string, int, string> busy = (state, follow) => "{\"ana\":\"" + Ana("line 1", state) + "<follow>" + follow + "\",\"useridstring\":\"" + user + "\"}";

            Method("updatebusystatus", busy("1", 50));
            // 9990 is newer than 50, so busystate stays 1. At 1001, 9985 is older than 9990 and
            // must be ignored. At 1003, 3 is taken as the counter having wrapped past 9990, so
            // busystate becomes 0 and follow stores 3.
            Method("updatebusystatus", busy("1", 9990));
            Assert.Equal(1, Waiting("busystate", user));
            Method("updatebusystatus", busy("0", 9985));
            Assert.Equal(1, Waiting("busystate", user));
            Method("updatebusystatus", busy("0", 3));
            Assert.Equal(0, Waiting("busystate", user));
            Assert.Equal(3, Site.Sql("SELECT follow FROM svg_ta_queuemembers WHERE userid = @p0", user));
        }

        static void ClientCallLogging(bool on)
        {
            // The value is written under HKEY_LOCAL_MACHINE, so the tests need write access to
            // that key. DeleteValue with false does not throw when the value is already absent.
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Velvodex\\VisualGroups", true))
                if (on)
                    rk.SetValue("clientusercalllogging", "1");
                else
                    rk.DeleteValue("clientusercalllogging", false);
        }

        [Fact]
        public void U8_an_answered_queue_call_asks_for_its_category_until_one_is_saved()
        {
            int queue = Queue(Unique("categories"));
            int sales = Site.Id("INSERT INTO svg_ta_callcategories (name) VALUES ('Sales')");
            int support = Site.Id("INSERT INTO svg_ta_callcategories (name) VALUES ('Support')");
            // Support has sequence 1 and Sales sequence 2, so Support is listed first in the
            // expected question, and it is also the default category.
            Site.Sql("INSERT INTO svg_ta_queuecallcategories (queuenameid, callcategoryid, sequence) VALUES (@p0, @p1, 2), (@p0, @p2, 1)", queue, sales, support);
            Site.Sql("UPDATE svg_ta_queuenames SET categorizemode = 1, defaultcategory = @p1 WHERE queuenameid = @p0", queue, support);
            string name = Unique("agent");
            int user = AgentIn(name, queue, 0);
            Site.Sql("INSERT INTO svg_ta_queuewaitingusers (userid, status) VALUES (@p0, 3)", user);
            int callid = CallId();
            Site.Sql("INSERT INTO svg_ta_queue (queuenameid, callid, result, calling, callingname) VALUES (@p0, @p1, 20, '0301', 'Jansen')", queue, callid);
            string id = "\"useridstring\":\"" + user + "\"";
            // The record holds the call id, three numeric fields, the start and end times, the
            // caller's number, two extensions, the agent's name, two empty fields and the caller's
            // name.
            string record = Ana(callid, 0, 0, 1, "2026-03-04 10:11:12", "2026-03-04 10:15:00", "0301", "201", "202", name, "", "", "jansen");

            string question;
            ClientCallLogging(true);
            // The finally block clears the registry value even when the page method throws, so
            // later tests run with client call logging off.
            try
            {
                question = Method("insertcalldetails", "{\"ana\":\"" + record + "\"," + id + "}");
            }
            finally
            {
                ClientCallLogging(false);
            }

            int usercall = Convert.ToInt32(Site.Sql("SELECT id FROM svg_ta_usercalls WHERE userid = @p0 AND callid = @p1 AND wasconnected = 1 AND peersnumber = '0301'", user, callid));
            // The end time 2026-03-04 10:15:00 appears as "4-3-2026 10:15", day before month.
            string text = "Categorize your call (Jansen 0301, 4-3-2026 10:15)";
            // Each part is a letter, an id, the length of the text and the text itself: "I" +
            // support + " 7 Support" has 7 for the length of "Support", and the "T" part gives the
            // length of "<support id> 0".
            string expected = "H" + usercall + " " + text.Length + " " + text + "I" + support + " 7 SupportI" + sales + " 5 SalesF0 4 Save" +
                              "T0 " + (support + " 0").Length + " " + support + " 0N0 ";
            Assert.StartsWith(expected, question);
            Assert.StartsWith(expected, Method("checkcategory", "{" + id + "}"));

            // After a category is saved, both the answer and the next checkcategory call say there
            // is no question left.
            Assert.Equal("0 no categoryquestion", Method("insertcategory", "{\"agrecid\":" + usercall + ",\"categoryid\":" + sales + "," + id + "}"));
            Assert.Equal(sales, Site.Sql("SELECT category FROM svg_ta_usercalls WHERE id = @p0", usercall));
            Assert.Equal("0 no categoryquestion", Method("checkcategory", "{" + id + "}"));
        }

        [Fact]
        public void U8_without_client_call_logging_the_calls_are_left_to_the_server()
        {
            int user = AgentIn(Unique("agent"));
            int callid = CallId();

            // The same kind of record is sent, but the registry value is unset, so no usercalls
            // row may appear for this call id.
            string answer = Method("insertcalldetails", "{\"ana\":\"" + Ana(callid, 0, 0, 1, "2026-03-04 10:11:12", "2026-03-04 10:15:00") + "\",\"useridstring\":\"" + user + "\"}");

            Assert.Equal("0 no categoryquestion", answer);
            Assert.Equal(0, Site.Sql("SELECT count(*) FROM svg_ta_usercalls WHERE callid = @p0", callid));
        }

        // ---- U9: queues page ----

        [Fact]
        public void U9_queues_grid_lists_the_agents_queues_and_a_changed_control_saves_its_value()
        {
            string queuename = Unique("grid");
            int queue = Queue(queuename);
            int nocriterion = Queue(Unique("grid"));
            string name = Unique("agent");
            // Mode 304 is a waiting count of 2 at time row 3. Queue nocriterion has mode 0, which
            // has no time criterion in the hundreds.
            int user = AgentIn(name, queue, 304, nocriterion, 0);
            CookieContainer cookies = new CookieContainer();
            // The queues page sits in a master page, so every posted field name carries this
            // naming-container prefix.
            string prefix = "ctl00$contentformaincenter$";

            string page = Site.Get("queues.aspx", cookies);
            // The login fields are posted as a plain form instead of a postback helper, with every
            // other input of the page taken from the HTML the first GET returned.
            page = Site.Send("queues.aspx", "application/x-www-form-urlencoded",
                             Form(page, prefix + "HiddenField0A", name, prefix + "HiddenField0B", Harness.Setting("swyxserver"), prefix + "HiddenField0C", "1"), cookies);
            Assert.Contains(queuename, page);
            // The full control name, prefix included, is taken from the HTML, since the grid row
            // adds its own naming container before "$Dropp" and the queue id.
            string dropp = Regex.Match(page, "name=\"([^\"]*\\$Dropp" + queue + ")\"").Groups[1].Value;
            // Option 2 is selected because 304 % 100 / 2 = 2.
            Assert.Contains("<option selected=\"selected\" value=\"2\">", Regex.Match(page, "<select name=\"" + Regex.Escape(dropp) + "\".*?</select>", RegexOptions.Singleline).Value);
            // Every per-queue control carries the queue id directly after its short name, followed
            // by the closing quote of the name attribute.
            foreach (string control in new[] { "Check", "Drppp", "Radio", "Notdr", "icont", "neuir", "redtb" })
                Assert.Contains("$" + control + queue + "\"", page);
            // Hundreds 0 is "no active time criterion", the last time row, as the preferences screen shows it.
            string drppp = Regex.Match(page, "name=\"([^\"]*\\$Drppp" + nocriterion + ")\"").Groups[1].Value;
            Assert.Contains("<option selected=\"selected\" value=\"6\">", Regex.Match(page, "<select name=\"" + Regex.Escape(drppp) + "\".*?</select>", RegexOptions.Singleline).Value);

            string icon = dropp.Replace("$Dropp", "$icont");
            // The first queue's count is set to 5 and its icon to 7, and nocriterion's count also
            // becomes 5. "__EVENTTARGET" names only the first queue's Dropp, and nocriterion's
            // Drppp is posted as its selected 6.
            Site.Send("queues.aspx", "application/x-www-form-urlencoded", Form(page, dropp, "5", icon, "7", drppp.Replace("$Drppp", "$Dropp"), "5", "__EVENTTARGET", dropp), cookies);

            // 310 is time 3 in the hundreds plus 5 × 2. Queue nocriterion is expected at 710: 5 ×
            // 2 plus 7 in the hundreds for its posted time row 6, so its change is saved as well.
            Assert.Equal(310, Member("mode", user, queue));
            Assert.Equal(7, Member("notifyicon", user, queue));
            Assert.Equal(710, Member("mode", user, nocriterion));
        }
    }
}
