/*
 * Checks the client's environment, reports once per call when the agent's last call waits for a
 * category, and builds a paged table of the users in the agent's queues. The first check compares
 * the posted PBX server with the registered one and then tests that the database opens. The other
 * two methods read the database with the agent's id from get_userid, and each opens its own
 * connection from the general connection string. Page controls carry state between requests:
 * HiddenField0E holds the last reported call id and wheelsum the page of the user table. Database
 * failures are logged and become a return code, false, or a panel with fewer rows.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;

public partial class uservg : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Checks the environment the client posted before the agent is resolved. The PBX server the
    /// client works with (query "auto1server2", else HiddenField0B, as in the message Page_Load
    /// shows) must be the one this installation is registered with, and the database must be
    /// reachable. Returns 0 when both hold, -1 for another server, and -1000 when the database
    /// cannot be opened (logged only, the page stays silent).
    /// </summary>
    long get_sqlenvironment()
    {
        // HiddenField0B is the default, used when the query string gives no usable server.
        string server = HiddenField0B.Text;
        try
        {
            // A missing key gives null, so reading Length throws and the catch falls back to
            // HiddenField0B. An empty value keeps HiddenField0B without an exception.
            string velvodex1server2 = Request.QueryString["auto1server2"];
            if (velvodex1server2.Length > 0)
                server = velvodex1server2;
        }
        catch (Exception)
        {
            server = HiddenField0B.Text;
        }

        string registered = VGglobal.get_registry_swyxadmin("user");
        // The comparison ignores case and surrounding spaces, so " PBX1 " matches "pbx1". On a
        // mismatch the database is not tried at all.
        if (string.Compare(server.Trim(), registered.Trim(), true) != 0)
        {
            VGglobal.global_log_to_file("user", string.Format("get_sqlenvironment: server {0} is not {1}", server, registered), 996, 0);
            return -1;
        }

        try
        {
            using (SqlConnection con = new SqlConnection(VGglobal.get_registry_generalconnectionstring("user")))
            {
                // The connection is only opened and closed to prove the database answers; nothing
                // is read.
                con.Open();
            }
        }
        catch (Exception ex)
        {
            VGglobal.global_log_to_file("user", string.Format("get_sqlenvironment: database not available {0}", ex.Message), 997, 0);
            return -1000;
        }
        return 0;
    }

    /// <summary>
    /// Asks, as the client's checkcategory does, whether the agent's last call waits for a
    /// category. HiddenField0E keeps the usercalls id already reported, so true comes back once
    /// per new call and the startup script then shows its question.
    /// </summary>
    private bool get_notifications()
    {
        bool changed = false;
        long usercallsid = 0;
        string connection_string = VGglobal.get_registry_generalconnectionstring("user");

        try
        {
            using (SqlConnection con = new SqlConnection(connection_string))
            {
                con.Open();
                using (SqlCommand command = new SqlCommand("svg_sp_getcategoriesforcall", con))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@userid", get_userid());
                    command.Parameters[0].SqlDbType = SqlDbType.Int;
                    command.Parameters.AddWithValue("@callid", 0);
                    command.Parameters[1].SqlDbType = SqlDbType.Int;
                    command.Parameters.AddWithValue("@endmode", 0);
                    command.Parameters[2].SqlDbType = SqlDbType.Int;
                    // Later code reads the output parameters by position: index 3 is @usercallsid
                    // and index 5 is @categorizemode. Adding or reordering parameters above would
                    // shift them.
                    command.Parameters.Add("@usercallsid", SqlDbType.Int).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@queuenameid", SqlDbType.Int).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@categorizemode", SqlDbType.Int).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@finishedtime", SqlDbType.DateTime).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@calling", SqlDbType.VarChar, 255).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@callingname", SqlDbType.VarChar, 255).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@wrapuptime", SqlDbType.Int).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@aftercalltimemode", SqlDbType.Int).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@defaultcategory", SqlDbType.Int).Direction = ParameterDirection.Output;
                    command.ExecuteNonQuery();

                    // A call is taken only when categorizemode is positive and usercallsid is not
                    // null; otherwise usercallsid stays 0.
                    if (!(command.Parameters[5].Value is DBNull) && Convert.ToInt32(command.Parameters[5].Value) > 0 && !(command.Parameters[3].Value is DBNull))
                        usercallsid = Convert.ToInt64(command.Parameters[3].Value);
                }
            }
        }
        catch (Exception ex)
        {
            // On failure HiddenField0E is left untouched, so the same call can still be reported
            // on a later request.
            VGglobal.global_log_to_file("user", string.Format("Error in get_notifications {0}", ex.Message), 8010, 0);
            return false;
        }

        string reported = usercallsid > 0 ? Convert.ToString(usercallsid) : string.Empty;
        // Suppose HiddenField0E holds "17". A result of 17 changes nothing and returns false. A
        // result of 18 stores "18", updates UpdatePanel4 and returns true. A result of 0 clears
        // the field and returns false.
        if (HiddenField0E.Text != reported)
        {
            changed = usercallsid > 0;
            HiddenField0E.Text = reported;
            UpdatePanel4.Update();
        }
        return changed;
    }

    /// <summary>
    /// Function 4: the users of the agent's queues, one row per user and queue (name, state,
    /// queue in its colour), paged by wheelsum like the other lists.
    /// </summary>
    public void show_agents_in_queue()
    {
        string connection_string = VGglobal.get_registry_generalconnectionstring("user");
        int rows = 7;
        try
        {
            // Convert.ToInt32 turns a missing value into 0 and throws on text that is not a
            // number. The clamp below or the catch turns both into 7.
            rows = System.Convert.ToInt32(Request.QueryString["rows"]);
        }
        catch (System.Exception) { rows = 7; };

        if (rows < 7)
            rows = 7;

        // The three header labels and the line-break panel come first, so every page starts with
        // the same header row. They have view state off because this method rebuilds them each
        // time it runs.
        Label nameheader = new Label();
        nameheader.Text = get_tekst(41);
        nameheader.EnableViewState = false;
        nameheader.CssClass = "leftblock , height18pad , width153 , colorwhite , backcolortabfocus";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(nameheader);

        Label stateheader = new Label();
        stateheader.Text = get_tekst(1);
        stateheader.EnableViewState = false;
        stateheader.CssClass = "normalblock , height18pad , width72 , colorwhite , backcolortabfocus";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(stateheader);

        Label queueheader = new Label();
        queueheader.Text = get_tekst(0);
        queueheader.EnableViewState = false;
        queueheader.CssClass = "normalblock , height18pad , width153 , colorwhite , backcolortabfocus";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(queueheader);

        Panel PanelForNewLine = new Panel();
        PanelForNewLine.CssClass = "bothblock , height0 , width0";
        PanelForNewLine.EnableViewState = false;
        UpdatePanel1.ContentTemplateContainer.Controls.Add(PanelForNewLine);

        try
        {
            List<SCREENQUEUE> queuelijst = new List<SCREENQUEUE>();
            List<GEBRUIKERS> gebruikerslijst = new List<GEBRUIKERS>();

            using (SqlConnection con = new SqlConnection(connection_string))
            {
                con.Open();

                using (SqlCommand cmd = new SqlCommand("svg_sp_getqueuesforusers", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@userid", get_userid());
                    cmd.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[0].Direction = System.Data.ParameterDirection.Input;

                    using (SqlDataReader r1 = cmd.ExecuteReader())
                    {
                        // The first row holds the user's own settings; queues follow.
                        int i = 0;
                        while (r1.Read())
                        {
                            if (i > 0)
                            {
                                SCREENQUEUE data = new SCREENQUEUE();
                                data.campaignid = r1.IsDBNull(0) ? 0 : r1.GetInt32(0);
                                data.campaignname = r1.IsDBNull(1) ? string.Empty : r1.GetString(1);
                                // Column 12 holds the queue colour in the r*1000000 + g*1000 + b
                                // form that is decoded when the rows are drawn.
                                data.rgbcolor = r1.IsDBNull(12) ? 0 : r1.GetInt32(12);
                                queuelijst.Add(data);
                            }
                            i++;
                        }
                    }
                }

                // This query runs once per queue on the same open connection, and each result is
                // ordered by name. The left join keeps members with no waiting-users row, and the
                // last column is 1 only when such a row exists; the status choice treats 0 there
                // as not logged in. A user in several queues is listed once per queue.
                string sql = "select svg_ta_users.userid, svg_ta_users.name, isnull(svg_ta_queuemembers.[priority], 0), " +
                             "isnull(svg_ta_queuewaitingusers.status, 0), isnull(svg_ta_queuewaitingusers.busystate, 0), isnull(svg_ta_queuemembers.skilllevel, 0), " +
                             "case when svg_ta_queuewaitingusers.userid is null then 0 else 1 end " +
                             "from svg_ta_queuemembers inner join svg_ta_users on svg_ta_users.userid = svg_ta_queuemembers.userid " +
                             "left join svg_ta_queuewaitingusers on svg_ta_queuewaitingusers.userid = svg_ta_queuemembers.userid " +
                             "where svg_ta_queuemembers.queuenameid = @queuenameid order by svg_ta_users.name";

                foreach (SCREENQUEUE queue in queuelijst)
                {
                    using (SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        cmd.Parameters.AddWithValue("@queuenameid", queue.campaignid);
                        using (SqlDataReader r2 = cmd.ExecuteReader())
                        {
                            while (r2.Read())
                            {
                                GEBRUIKERS user = new GEBRUIKERS();
                                user.agentid = r2.GetInt32(0);
                                user.agentname = r2.IsDBNull(1) ? string.Empty : r2.GetString(1);
                                user.campaignid = queue.campaignid;
                                user.campaignname = queue.campaignname;
                                user.rgbcolor = queue.rgbcolor;
                                // isnull in the query keeps columns 2 to 5 from ever being null,
                                // so they are converted without checks.
                                user.priority = Convert.ToInt32(r2.GetValue(2));
                                user.state = Convert.ToInt32(r2.GetValue(3));
                                user.busystate = Convert.ToInt32(r2.GetValue(4));
                                user.skilllevel = Convert.ToInt32(r2.GetValue(5));

                                // Call dispatch "not active" (priority 0) first, then no login,
                                // then a busy line, then the status the client reported
                                // (3 available, 4 away, 5 do not disturb, 6 client gone).
                                if (user.priority == 0)
                                    user.statusname = get_tekst(58);
                                else if (Convert.ToInt32(r2.GetValue(6)) == 0)
                                    user.statusname = get_tekst(56);
                                else if (user.busystate != 0)
                                    user.statusname = get_tekst(83);
                                else if (user.state == 4)
                                    user.statusname = get_tekst(54);
                                else if (user.state == 5)
                                    user.statusname = get_tekst(55);
                                else if (user.state == 6)
                                    user.statusname = get_tekst(56);
                                else
                                    user.statusname = get_tekst(53);

                                // Levels 1 to 4 have the names Hero, Expert, Senior, Junior.
                                if (user.skilllevel >= 1 && user.skilllevel <= 4)
                                    user.skilldescription = get_tekst(101 + user.skilllevel);
                                else
                                    user.skilldescription = string.Empty;

                                gebruikerslijst.Add(user);
                            }
                        }
                    }
                }
            }

            int start = 0;
            // With no page in wheelsum, the first rows are shown. For example, 20 users and rows 7
            // give start 0 and end 6, while 5 users give end 4.
            int end = gebruikerslijst.Count > rows ? rows - 1 : gebruikerslijst.Count - 1;
            int rowcount = gebruikerslijst.Count;

            // Same paging as get_queue_details: wheelsum holds the page, pulled back past the end.
            if (rowcount <= rows)
                wheelsum.Text = "";
            else
                if (wheelsum.Text.Length > 0)
                {
                    try
                    {
                        int pageindex = System.Convert.ToInt32(wheelsum.Text);
                        // With 20 users and rows 7, wheelsum "1" shows indexes 7 to 13. Wheelsum
                        // "3" is past the end (20 <= 21), so it is pulled back to page 19 / 7 = 2,
                        // which shows 14 to 19 and writes "2" back.
                        if (rowcount <= (pageindex * rows))
                        {
                            pageindex = (rowcount - 1) / rows;
                            wheelsum.Text = System.Convert.ToString(pageindex);
                            start = pageindex * rows;
                            end = gebruikerslijst.Count - 1;
                        }
                        else
                        {
                            start = pageindex * rows;
                            end = start + rows - 1;
                            if (end >= gebruikerslijst.Count)
                                end = gebruikerslijst.Count - 1;
                        }
                    }
                    catch (Exception x)
                    {
                        // A wheelsum that is not a number leaves the first page in place.
                        ;
                    }
                }

            for (int i2 = start; i2 <= end; i2++)
            {
                // Stripes are counted from the first shown row, so each page begins with
                // backcoloroneven.
                string stripe = ((i2 - start) % 2 == 1) ? "backcoloreven" : "backcoloroneven";

                Label agent = new Label();
                // Names are HTML-encoded because a Label writes its Text into the page as markup.
                agent.Text = HttpUtility.HtmlEncode(gebruikerslijst[i2].agentname);
                if (gebruikerslijst[i2].skilldescription.Length > 0)
                    agent.ToolTip = get_tekst(100) + ": " + gebruikerslijst[i2].skilldescription;
                agent.EnableViewState = false;
                agent.CssClass = "leftblock , height18 , width153 , colorletterl , " + stripe;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(agent);

                Label state = new Label();
                state.Text = gebruikerslijst[i2].statusname;
                state.EnableViewState = false;
                state.CssClass = "normalblock , height18 , width72 , colorletterl , " + stripe;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(state);

                Label queuename = new Label();
                queuename.Text = HttpUtility.HtmlEncode(gebruikerslijst[i2].campaignname);
                queuename.EnableViewState = false;
                queuename.CssClass = "normalblock , height18 , width153 , colorwhitel";
                // The stored value is split as in the queue grid: 255128064 gives red 255, green
                // 128 and blue 64. When check_rgb rejects the value, the background is black.
                if (check_rgb(gebruikerslijst[i2].rgbcolor) == true)
                    queuename.BackColor = System.Drawing.Color.FromArgb(gebruikerslijst[i2].rgbcolor / 1000000, (gebruikerslijst[i2].rgbcolor % 1000000) / 1000, gebruikerslijst[i2].rgbcolor % 1000);
                else
                    queuename.BackColor = System.Drawing.Color.FromArgb(0, 0, 0);
                UpdatePanel1.ContentTemplateContainer.Controls.Add(queuename);

                Panel PanelForNewLine2 = new Panel();
                PanelForNewLine2.CssClass = "bothblock , height0 , width0";
                PanelForNewLine2.EnableViewState = false;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(PanelForNewLine2);
            }

            // Empty rows pad the page to the rows count. With 20 users, rows 7 and page 2, that is
            // 7 - 1 - (19 - 14) = 1 row. The flags say that earlier rows exist (start > 0) and
            // that no later rows exist. If the list fits on one page, rows minus the count are
            // added and both flags are false.
            if (gebruikerslijst.Count <= rows)
                create_empty_gebruikersrows(rows - gebruikerslijst.Count, false, false, -1, rows);
            else
                create_empty_gebruikersrows(rows - 1 - (end - start), (start > 0), (end < gebruikerslijst.Count - 1), -1, rows);
        }
        catch (System.Exception ex)
        {
            // After a failure the headers and any rows already added stay in the panel.
            VGglobal.global_log_to_file("user", string.Format("error in showing users in queue: {0}", ex.Message), 807, 0);
        }
        // The update runs even after a failure, so the panel always shows what was added on this
        // call.
        UpdatePanel1.Update();
    }
}
