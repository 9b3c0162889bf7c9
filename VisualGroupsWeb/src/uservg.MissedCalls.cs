/*
 * Builds the current user's missed-call grid inside UpdatePanel1 and handles the clicks made on
 * it. get_gemist reads campaign colours and missed calls from two stored procedures on one
 * connection, then groups the calls under queue header entries. It shows one page of maxline
 * entries, with the page index kept in wheelsum.Text across requests. Each row button gets an ID
 * made of a fixed prefix plus the queue id; the click handlers strip that prefix, run a stored
 * procedure that sets or resets status, and re-arm Timer1. Text lookups choose a language from
 * "language=" in the request URL, and failures are logged through VGglobal.global_log_to_file with
 * a code for each method.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Drawing;
using System.Data.SqlClient;
using System.Text;

public partial class uservg : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    #region Bestandtools
    /// <summary>
    /// Rebuilds the grid on every call: a header row, then either the current page of calls grouped
    /// under queue headers or a single placeholder row, in both cases padded to maxline rows.
    /// Campaign colours are loaded first because header rows are painted from them. Any exception
    /// ends the method, puts its message and the last pos step into Div4, and is logged with code
    /// 1092.
    /// </summary>
    public void get_gemist()
    {
        // qpos is reused: it counts rows while both result sets are read, and later it is the list
        // index in the render loop.
        int qpos = 1;
        // counter ends up as the number of missed-call rows read and is passed on when padding
        // rows.
        int counter = 0;
        int maxline = 7;
        // Holds the queuenameid of the last header inserted; starting at -1 makes the first call
        // always open a header.
        int firstline = -1;
        DateTime currenttime = DateTime.Now;
        string connectionstring = VGglobal.get_registry_generalconnectionstring("user");
        long waittime = 7;
        // bepaal maximale lengte 7
        try
        {
            // Convert.ToInt32 returns 0 for a missing "rows" parameter and throws for non-numeric
            // text; both cases end at 7 through the catch or the check below, so rows=20 gives 20
            // and rows=3 gives 7.
            maxline = Convert.ToInt32(Request.QueryString["rows"]);
        }
        catch (Exception) { maxline = 7; }
        if (maxline < 7) maxline = 7;
        int start = 0;
        // end is the index of the last list entry shown; it is recalculated once the calls are
        // loaded.
        int end = maxline - 1;
        // pos records the last reading step reached, so the error message can say where a row
        // failed; failures before any call row is read report 0.
        long pos = 0;
        int campaignid = -1;
        string debugtxt = "Start routine server:";
        // Column header row: three labels whose texts come from get_tekst by number, then
        // zero-size "bothblock" panels around a 9-high panel, the same zero-size element that
        // closes every rendered row below.
        Label p1 = new Label();
        p1.Text = get_tekst(45);
        p1.ID = "Tijdstip";
        p1.EnableViewState = false;
        p1.CssClass = "leftblock , height18pad , width72 , colorwhite , backcolortabfocus , colorwhite ";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(p1);
        // wachttijd
        Label p2 = new Label();
        p2.Text = get_tekst(48);
        p2.ID = "Wachttijd";
        p2.EnableViewState = false;
        p2.CssClass = "normalblock , height18pad , width72 , colorwhite , backcolortabfocus , colorwhite";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(p2);
        // a-nr
        Label p3 = new Label();
        p3.Text = get_tekst(81);
        p3.EnableViewState = false;
        p3.CssClass = "normalblock , height18pad , width234 , colorwhite , backcolortabfocus , colorwhite";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(p3);
        // extra breedte 0
        Panel p0 = new Panel();
        p0.CssClass = "bothblock , height0 , width0";
        p0.EnableViewState = false;
        UpdatePanel1.ContentTemplateContainer.Controls.Add(p0);
        Panel p9 = new Panel();
        p9.CssClass = "normalblock , height9 , width72, backcolorredeven ";
        p9.EnableViewState = false;
        UpdatePanel1.ContentTemplateContainer.Controls.Add(p9);
        Panel p8 = new Panel();
        p8.CssClass = "bothblock , height0 , width0";
        p8.EnableViewState = false;
        UpdatePanel1.ContentTemplateContainer.Controls.Add(p8);

        // One connection serves both stored procedures; the using blocks close the readers and the
        // connection even when an exception jumps to the outer catch.
        try
        {
            using (SqlConnection cn = new SqlConnection(connectionstring))
            {
                cn.Open();
                    // One SCREENQUEUE per campaign row, used only to look up the background colour
                    // of queue header rows.
                    List<SCREENQUEUE> screenqueue = new List<SCREENQUEUE>();
                // lees array van campaigns met kleur
                using (SqlCommand selectCommand = new SqlCommand("svg_sp_getqueuesforusers", cn))
                {
                        selectCommand.CommandType = CommandType.StoredProcedure;
                        // The user id is passed as the single int input parameter, addressed by
                        // index 0.
                        selectCommand.Parameters.AddWithValue("@userid", get_userid());
                        selectCommand.Parameters[0].SqlDbType = SqlDbType.Int;
                        selectCommand.Parameters[0].Direction = ParameterDirection.Input;
                        using (SqlDataReader reader = selectCommand.ExecuteReader())
                        {
                        // An empty result leaves screenqueue empty, so every header later falls
                        // back to black.
                        if (reader.Read())
                        {
                                screenqueue.Clear();
                                debugtxt = string.Empty;
                                // qpos starts at 0 here, so the first row of this result set fails
                                // the qpos > 0 test; only the rows after it become entries.
                                qpos = 0;
                            do
                            {
                                if (qpos > 0)
                                {
                                        SCREENQUEUE q = new SCREENQUEUE();
                                    if (reader.IsDBNull(0)) q.campaignid = 0; else q.campaignid = reader.GetInt32(0);
                                    if (reader.IsDBNull(1)) q.campaignname = string.Empty; else q.campaignname = reader.GetString(1);
                                    // An odd value in column 2 or a null gives false, an even
                                    // value gives true, e.g. 3 gives false and 4 gives true.
                                    if (reader.IsDBNull(2)) q.visible = false; else
                                            if (reader.GetInt32(2) % 2 == 1) q.visible = false;
                                            else q.visible = true;

                                    // Column 12 is the colour packed in decimal as RRRGGGBBB; it
                                    // is decoded only when a header is drawn.
                                    if (reader.IsDBNull(12)) q.rgbcolor = 0; else q.rgbcolor = reader.GetInt32(12);
                                    screenqueue.Add(q);
                                }
                                qpos++;
                            }
                            while (reader.Read());
                        }
                        reader.Close();
                    }
                }

                using (SqlCommand selectCommand = new SqlCommand("svg_sp_missedcalls", cn))
                {
                    selectCommand.CommandType = CommandType.StoredProcedure;
                    selectCommand.Parameters.AddWithValue("@userid", get_userid());
                    selectCommand.Parameters[0].SqlDbType = SqlDbType.Int;
                    selectCommand.Parameters[0].Direction = ParameterDirection.Input;

                        // Survives only when the procedure returns no rows; otherwise the read
                        // loop overwrites it.
                        debugtxt = "Data from server for agent: " + get_username();
                    using (SqlDataReader reader = selectCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                                debugtxt = " ";
                                // The render list: call entries plus inserted header entries,
                                // which are marked by callid -1.
                                List<MISQUEUE> queue = new List<MISQUEUE>();
                                queue.Clear();
                            // qpos starts at 1 and every Add increments it, so inside this loop
                            // qpos - 1 always equals queue.Count.
                            qpos = 1;
                            do
                            {
                                    // pos steps 1 to 12 mark how far reading of the current row
                                    // got, for the error message and log.
                                    pos = 1;
                                    counter++;
                                    MISQUEUE q = new MISQUEUE();
                                if (reader.IsDBNull(0)) q.queueid = 0;
                                else
                                {
                                    q.queueid = reader.GetInt32(0);
                                        // These ids are replaced by the assignment at the Format
                                        // below in the same iteration.
                                        debugtxt += "-" + Convert.ToString(q.queueid);
                                }

                                    pos = 2;
                                if (reader.IsDBNull(1)) q.callid = 0; else q.callid = reader.GetInt32(1);
                                    pos = 3;
                                if (reader.IsDBNull(2)) q.result = 0; else q.result = reader.GetInt32(2);
                                    pos = 4;
                                if (reader.IsDBNull(3)) q.phone = string.Empty; else q.phone = reader.GetString(3);
                                    pos = 5;
                                // A null start time becomes now, so that call's wait and start
                                // show the current moment.
                                if (reader.IsDBNull(4)) q.starttime = DateTime.Now; else q.starttime = reader.GetDateTime(4);
                                    pos = 6;
                                // The value read here is replaced at column 11 below; a null there
                                // sets 0 even when this column had a value, so grouping follows
                                // column 11.
                                if (reader.IsDBNull(5)) q.queuenameid = 0; else q.queuenameid = reader.GetInt32(5);
                                    pos = 7;
                                if (reader.IsDBNull(6)) q.queuename = string.Empty; else q.queuename = reader.GetString(6);
                                    pos = 8;
                                if (reader.IsDBNull(7)) q.calling = string.Empty; else q.calling = reader.GetString(7);
                                    pos = 9;
                                if (reader.IsDBNull(8)) q.callingname = string.Empty; else q.callingname = reader.GetString(8);
                                    if (reader.IsDBNull(9)) q.campaignid = 0; else q.campaignid = reader.GetInt32(9);
                                    // A null disconnection time becomes now, so the shown duration
                                    // runs up to the present.
                                    if (reader.IsDBNull(10)) q.disconnectiontime = DateTime.Now; else q.disconnectiontime = reader.GetDateTime(10);
                                    if (reader.IsDBNull(11)) q.queuenameid = 0; else q.queuenameid = reader.GetInt32(11);
                                    pos = 10;
                                    // Wait time is split into minutes and seconds after
                                    // Convert.ToInt64 rounds, e.g. 125.4 s gives 125 and the text
                                    // "2.05".
                                    TimeSpan waitspan = DateTime.Now - q.starttime;
                                    double waitseconds = waitspan.TotalSeconds;
                                    pos = 11;
                                        // Assignment, not append: after the loop debugtxt
                                        // describes only the last row read.
                                        debugtxt = string.Format("{0}.{1:00} {2}",
                                            (Convert.ToInt64(waitseconds) / 60), (Convert.ToInt64(waitseconds) % 60), q.queuename);
                                        string sduur = string.Format("{0}.{1:00}", (Convert.ToInt64(waitseconds) / 60), (Convert.ToInt64(waitseconds) % 60));
                                    // Adds name and number when a name exists, the number alone
                                    // when only that exists, or get_tekst(59) when both are empty.
                                    if (q.callingname.Length > 0)
                                            debugtxt += string.Format(" {0} {1}", q.callingname, q.calling);
                                    else
                                        if (q.calling.Length > 0) debugtxt += string.Format(" {0}", q.calling);
                                    else
                                            debugtxt += string.Format(" {0}", get_tekst(59)); // tekst intern
                                    // Result 1 also appends the phone field after an arrow.
                                    if (q.result == 1) debugtxt += string.Format(" =>{0}", q.phone);
                                    pos = 12;
                                // Queue-naam header
                                    if (q.queuenameid != firstline)
                                {
                                        MISQUEUE q1 = new MISQUEUE();
                                        q1.callid = -1;
                                        q1.campaignid = q.campaignid;
                                        q1.queuenameid = q.queuenameid;
                                        q1.queuename = q.queuename;
                                        queue.Add(q1);
                                        firstline = q.queuenameid;
                                    qpos++;
                                }

                                    // Because qpos - 1 equals queue.Count, this adds a repeat
                                    // header whenever the next entry would be first on a page.
                                    // With maxline 7: header at 0, calls at 1 to 6, count 7, so a
                                    // header goes to index 7 and the seventh call to 8. Each later
                                    // page therefore also opens with a queue header.
                                    if ((qpos - 1) % maxline == 0)
                                {
                                        MISQUEUE q1 = new MISQUEUE();
                                        q1.callid = -1;
                                        q1.campaignid = q.campaignid;
                                        q1.queuenameid = q.queuenameid;
                                        q1.queuename = q.queuename;
                                        queue.Add(q1);
                                        qpos++;
                                    }
                                    queue.Add(q);
                                    qpos++;
                            }
                            while (reader.Read());
                            reader.Close();
                                currenttime = DateTime.Now;

                                //Wheel
                                start = 0;
                                // Defaults to page 0: entries 0 to min(maxline, count) - 1. The
                                // list holds at least one header and one call here, because the
                                // reader returned a row.
                                end = queue.Count > maxline ? maxline - 1 : queue.Count - 1;

                                int qsize = queue.Count;
                                // wheelsum.Text carries the page index between requests; it is
                                // cleared when everything fits on one page, so a short list always
                                // shows from the start.
                                if (qsize <= maxline) wheelsum.Text = ""; else
                                    if (wheelsum.Text.Length > 0) // pagina is weergeven of teruggekomen nadat hij schuin stond
                                {
                                    // If the stored text is not a number, the exception is
                                    // swallowed and the page-0 range set above stays.
                                    try
                                    {
                                        int pageindex = Convert.ToInt32(wheelsum.Text);
                                        // With maxline 7 and 15 entries, a stored page 3 fails
                                        // here (15 <= 21), so the page becomes 14 / 7 = 2 and
                                        // entry 14 alone is shown; a stored page 1 passes to the
                                        // else branch with start 7 and end 13.
                                        if (qsize <= maxline * pageindex) // Q te kort verleg naar lager nr
                                        {
                                            pageindex = ((qsize - 1) / maxline);
                                            wheelsum.Text = Convert.ToString(pageindex);
                                            start = pageindex * maxline;
                                            end = queue.Count - 1;
                                        }
                                        else
                                        {
                                            start = pageindex * maxline;
                                            end = start + maxline - 1;
                                            if (end >= queue.Count) end = queue.Count - 1;
                                        }
                                    }
                                    catch (Exception) { }
                                }
                                for (qpos = start; qpos <= end; qpos++)
                                    if (queue[qpos].callid > 0) //alleen realtimecalls met callid > 0
                                        if (queue[qpos].calling.Length > firstline) firstline = queue[qpos].calling.Length;

                                qsize = 0;
                            // Each entry adds its blocks and then a closing zero-size panel, for
                            // headers and calls alike.
                            for (qpos = start; qpos <= end; qpos++)
                        	{
                                    // A header row: colour lookup, then a blank label and the
                                    // queue name label on that colour.
                                    if (queue[qpos].callid == -1) // queue line/
                                    {
                                        int indx = -1;
                                        // The first screenqueue entry with the same campaign id
                                        // decides the colour; if none matches, black is used.
                                        for (int i = 0; i < screenqueue.Count; i++)
                                            if (screenqueue[i].campaignid == queue[qpos].campaignid)
                                            {
                                                indx = i;
                                                break;
                                            }

                                        Color qcolor;
                                        if (indx == -1) qcolor = Color.FromArgb(0, 0, 0);
                                        else
                                        {
                                            // check_rgb keeps Color.FromArgb from throwing on
                                            // components outside 0 to 255; e.g. 255128000 decodes
                                            // to red 255, green 128, blue 0.
                                            if (check_rgb(screenqueue[indx].rgbcolor))
                                                qcolor = Color.FromArgb(screenqueue[indx].rgbcolor / 1000000, ((screenqueue[indx].rgbcolor % 1000000) / 1000), screenqueue[indx].rgbcolor % 1000);
                                            else qcolor = Color.FromArgb(0, 0, 0);
                                        }

                                    Label q6 = new Label();
                                        q6.Text = "";
                                        q6.EnableViewState = false;
                                        q6.CssClass = "leftblock , colorwhitel , height18pad , padwidthtotal2init ";
                                        q6.BackColor = qcolor;
                                    UpdatePanel1.ContentTemplateContainer.Controls.Add(q6);

                                        Label q1 = new Label();
                                        q1.Text = queue[qpos].queuename;
                                        q1.EnableViewState = false;
                                        q1.CssClass = "leftblock , colorwhitel , height18pad , padwidthtotal2 ";
                                        q1.BackColor = qcolor;
                                        UpdatePanel1.ContentTemplateContainer.Controls.Add(q1);
                                }
                                else // queueline
                                {
                                        // ruimte ivm wait-time
                                        Label q9 = new Label();
                                        q9.Text = "";
                                        q9.EnableViewState = false;
                                        // Stripes use qpos - start, so the first row of every page
                                        // gets the same style whatever the page number; header
                                        // entries count toward the parity.
                                        if ((qpos - start) % 2 == 1) q9.CssClass = "leftblock , height18 , padwidthshortinit ,  backcoloreven , colorletterl";
                                        else q9.CssClass = "leftblock , height18 , padwidthshortinit ,  backcoloroneven , colorletterl";
                                    UpdatePanel1.ContentTemplateContainer.Controls.Add(q9);

                                        // starttime
                                        Button b1 = new Button();
                                        // update_missedstatus_button cuts the first four
                                        // characters off the ID to get the queue id back, which
                                        // holds for the "mis1", "mis2" and "mis3" prefixes.
                                        b1.ID = "mis1" + Convert.ToString(queue[qpos].queueid);
                                        // Shows only the clock part of the start time, with two
                                        // digits per field.
                                        b1.Text = string.Format("{0,2:00}:{1,2:00}:{2,2:00}", queue[qpos].starttime.Hour,
                                            queue[qpos].starttime.Minute, queue[qpos].starttime.Second);
                                        b1.EnableViewState = false;
                                        if ((qpos - start) % 2 == 1) b1.CssClass = "normalblocknomargin , height18 , padwidthshort ,  backcoloreven , colorletterl";
                                        else b1.CssClass = "normalblocknomargin , height18 , padwidthshort ,  backcoloroneven , colorletterl";
                                        // Only results 11 and 12 get a server click handler;
                                        // buttons on other rows post back without one.
                                        if (queue[qpos].result == 11 || queue[qpos].result == 12)
                                        b1.Click += new System.EventHandler(update_missedstatus_button);
                                        if (queue[qpos].calling.Length > 0)
                                        {
                                            // JavaScriptStringEncode with true escapes the number
                                            // and wraps it in double quotes, so the client call
                                            // receives a string literal, e.g. bellen("123").
                                            string cl1 = string.Format("bellen({0})", HttpUtility.JavaScriptStringEncode(queue[qpos].calling, true));
                                            b1.OnClientClick = cl1;
                                        }
                                    UpdatePanel1.ContentTemplateContainer.Controls.Add(b1);


                                        waittime = (int)(DateTime.Now - queue[qpos].starttime).TotalSeconds;
                                        string sduur = string.Format("{0}.{1:00}", (Convert.ToInt64(waittime) / 60), (Convert.ToInt64(waittime) % 60));
                                        // Results 11 and 12 get a blank 9-wide block where other
                                        // rows get the image button that resets the status.
                                        if (queue[qpos].result == 11 || queue[qpos].result == 12)
                                        {
                                            Label ij = new Label();
                                            ij.Text = "";
                                            ij.EnableViewState = false;
                                            ij.CssClass = "leftblock , height18 , width9 , backcolorwhite , colorgreen";
                                            UpdatePanel1.ContentTemplateContainer.Controls.Add(ij);
                                        }
                                        else
                                        {
                                            ImageButton ib = new ImageButton();
                                            // "pijlr" is five characters, and
                                            // reset_missedstatus_button strips exactly five to
                                            // read the queue id.
                                            ib.ID = "pijlr" + Convert.ToString(queue[qpos].queueid);
                                        ib.ImageUrl = "images\\Vink_500.png";
                                            ib.EnableViewState = false;
                                            ib.CssClass = "leftblock , height18pic , width9 , backcolorwhite , colorgreen";
                                        ib.Click += new System.Web.UI.ImageClickEventHandler(reset_missedstatus_button);
                                            UpdatePanel1.ContentTemplateContainer.Controls.Add(ib);
                                        }

                                        // Formatted below as hours, minutes and seconds with hours
                                        // not wrapped at 24, e.g. 3725 s gives 01:02:05 and 90000
                                        // s gives 25:00:00.
                                        long callduration = 0;
                                        try
                                        {
                                            // The whole span counts, so a call over midnight keeps its length.
                                            callduration = (long)(queue[qpos].disconnectiontime - queue[qpos].starttime).TotalSeconds;
                                        }
                                        catch (Exception) { callduration = 0;  }
                                        Button b2 = new Button();
                                        b2.ID = "mis2" + Convert.ToString(queue[qpos].queueid);
                                        b2.Text = sduur;
                                        b2.Text = string.Format("{0,2:00}:{1,2:00}:{2,2:00}", callduration / 3600, (callduration % 3600) / 60, callduration % 60);
                                        b2.EnableViewState = false;
                                        if ((qpos - start) % 2 == 1) b2.CssClass = "leftblock , height18 , width72 ,  backcoloreven , colorletter";
                                        else b2.CssClass = "leftblock , height18 , width72 ,  backcoloroneven , colorletter";
                                        if (queue[qpos].result == 11 || queue[qpos].result == 12)
                                        b2.Click += new System.EventHandler(update_missedstatus_button);
                                        if (queue[qpos].calling.Length > 0)
                                        {
                                            string cl1 = string.Format("bellen({0})", HttpUtility.JavaScriptStringEncode(queue[qpos].calling, true));
                                            b2.OnClientClick = cl1;
                                        }
                                    UpdatePanel1.ContentTemplateContainer.Controls.Add(b2);


                                        // Second icon column: results 11 and 13 are blank; other
                                        // rows show the callback image button with a "pijmr" ID,
                                        // and no server handler is attached here.
                                        if (queue[qpos].result == 11 || queue[qpos].result == 13)
                                        {
                                            Label ij = new Label();
                                            ij.Text = "";
                                            ij.EnableViewState = false;
                                            ij.CssClass = "leftblock , height18 , width9 , backcolorwhite , colorgreen";
                                            UpdatePanel1.ContentTemplateContainer.Controls.Add(ij);
                                        }
                                        else
                                        {
                                            ImageButton ib = new ImageButton();
                                            ib.ID = "pijmr" + Convert.ToString(queue[qpos].queueid);
                                        ib.ImageUrl = "images\\Vink_500.png";
                                        ib.ImageUrl = "images\\callback_orange.png";
                                            ib.EnableViewState = false;
                                            ib.CssClass = "leftblock , height18pic , width9 , backcolorwhite , colorgreen";
                                            UpdatePanel1.ContentTemplateContainer.Controls.Add(ib);
                                        }

                                        // dumQ spacer
                                        Label q6 = new Label();
                                        q6.Text = "";
                                        q6.EnableViewState = false;
                                        if ((qpos - start) % 2 == 1) q6.CssClass = "leftblock , height18 , padwidthtripleinit ,  backcoloreven , colorletterl";
                                        else q6.CssClass = "leftblock , height18 , padwidthtripleinit ,  backcoloroneven , colorletterl";
                                        UpdatePanel1.ContentTemplateContainer.Controls.Add(q6);

                                        // calling number
                                        string t3;
                                        Button b3 = new Button();
                                        b3.ID = "mis3" + Convert.ToString(queue[qpos].queueid);
                                        // With both fields empty the text is get_tekst(59); with
                                        // one present it is that one; with both it is "name -
                                        // number".
                                        if (queue[qpos].calling.Length == 0 && queue[qpos].callingname.Length == 0) t3 = get_tekst(59);
                                        else
                                            if (queue[qpos].calling.Length == 0 && queue[qpos].callingname.Length > 0) t3 = queue[qpos].callingname;
                                        else
                                            if (queue[qpos].calling.Length > 0 && queue[qpos].callingname.Length == 0) t3 = queue[qpos].calling;
                                        else t3 = queue[qpos].callingname + " - " + queue[qpos].calling;
                                        b3.EnableViewState = false;
                                        b3.Text = t3;
                                        // The tooltip carries the full text for cases where the
                                        // nowrap style cuts the visible text short.
                                        b3.ToolTip = t3;
                                        if ((qpos - start) % 2 == 1) b3.CssClass = "normalblocknomargin , height18 , padwidthtriple ,  backcoloreven , colorletterl , nowrapstyle";
                                        else b3.CssClass = "normalblocknomargin , height18 , padwidthtriple ,  backcoloroneven , colorletterl , nowrapstyle";
                                        if (queue[qpos].result == 11 || queue[qpos].result == 12)
                                        b3.Click += new System.EventHandler(update_missedstatus_button);
                                        if (queue[qpos].calling.Length > 0)
                                        {
                                            string cl1 = string.Format("bellen({0})", HttpUtility.JavaScriptStringEncode(queue[qpos].calling, true));
                                            b3.OnClientClick = cl1;
                                        }
                                    UpdatePanel1.ContentTemplateContainer.Controls.Add(b3);
                                }

                                    // This zero-size panel ends the current row, for header and
                                    // call entries alike.
                                    Panel p10 = new Panel();
                                    p10.CssClass = "bothblock , height0 , width0";
                                    p10.EnableViewState = false;
                                    UpdatePanel1.ContentTemplateContainer.Controls.Add(p10);
                        	}

                                // If the whole list fits, the number of missing rows is passed,
                                // e.g. 4 entries on maxline 7 pass 3. Otherwise the else passes
                                // maxline - 1 - (end - start), e.g. a last page showing only entry
                                // 14 passes 6, together with whether earlier pages exist (start >
                                // 0) and whether later pages exist (end < count - 1).
                                if (queue.Count <= maxline)
                            {
                                    create_empty_callinfo_rows(maxline - queue.Count, false, false, counter, 0, 0, maxline);
                            }
                            else
                                create_empty_callinfo_rows(maxline-1 - (end-start), start > 0, end < queue.Count - 1, counter, 0, 0, maxline);
                        }
                            else // no records
                        {
                                // No rows: one placeholder row of "-" cells with the get_tekst(46)
                                // text, then maxline - 1 padding rows, since the placeholder takes
                                // one line.
                                reader.Close();

                                Label qcet = new Label();
                                qcet.Text = "-";
                                qcet.EnableViewState = false;
                                qcet.CssClass = "normalblocknomargin , height18pad , width72 , colorwhite , backcolorgreen , colorwhite";
                                UpdatePanel1.ContentTemplateContainer.Controls.Add(qcet);

                                Label q7 = new Label();
                                q7.Text = "-";
                                q7.EnableViewState = false;
                                q7.CssClass = "normalblock , height18pad , width72 , colorwhite , backcolorgreen , colorwhite";
                                UpdatePanel1.ContentTemplateContainer.Controls.Add(q7);

                                Label q9 = new Label();
                                q9.Text = "";
                                q9.EnableViewState = false;
                                q9.CssClass = "normalblock , height18 , padwidthtripleinit , colorwhite , backcolorgreen , colorwhitel";
                                UpdatePanel1.ContentTemplateContainer.Controls.Add(q9);

                                Label q8x = new Label();
                                q8x.Text = get_tekst(46);
                                q8x.EnableViewState = false;
                                q8x.CssClass = "normalblocknomargin , height18pad , padwidthtriple , colorwhite , backcolorgreen , colorwhite";
                                UpdatePanel1.ContentTemplateContainer.Controls.Add(q8x);

                                Panel p88 = new Panel();
                                p88.CssClass = "bothblock , height0 , width0";
                                p88.EnableViewState = false;
                                UpdatePanel1.ContentTemplateContainer.Controls.Add(p88);

                                create_empty_callinfo_rows(maxline - 1, false, false, 0, 0, 0, maxline);
                        }
                    }
                }

            }

            // In debug mode the collected text gets a timestamp and goes, HTML-encoded, into Div4;
            // UpdatePanel2 is refreshed explicitly so it appears.
            if (debug)
            {
                debugtxt = Convert.ToString(DateTime.Now) + " " + debugtxt;
                Div4.InnerHtml = HttpUtility.HtmlEncode(debugtxt);
                UpdatePanel2.Update();
            }
        }
        catch (Exception ex)
        {
            // pos is set only while call rows are read, so errors raised while rendering report
            // 12, the last value reached.
            Div4.InnerHtml = HttpUtility.HtmlEncode(ex.Message + " pos = " + Convert.ToString(pos));
            UpdatePanel2.Update();
            string message = string.Format("{0} on pos {1}", ex.Message, pos);
            VGglobal.global_log_to_file("user", message, 1092, 0);
        }
    }

    /// <summary>
    /// Handles an ImageButton click: the image "images\\Vink_UIT_500.png" selects inbound mode
    /// 9003, and any other image selects 9002. The queue name id follows the first nine characters
    /// of the button ID, and it is sent with the user id to svg_sp_setuserinboundmode. Failures are
    /// logged with code 1093.
    /// </summary>
    private void update_queue_missedcalls(object sender, EventArgs e)
    {
        int queueid = 0;
        int inboundmode = 0;
        ImageButton ib = (ImageButton)sender;
        if (ib.ImageUrl == "images\\Vink_UIT_500.png") inboundmode = 9003; else inboundmode = 9002;
        try
        {
            // An ID of nine characters or fewer leaves queueid 0; a non-numeric suffix throws, and
            // then the procedure is not called.
            if (ib.ID.Length > 9) queueid = Convert.ToInt32(ib.ID.Substring(9));
        string connectionstring = VGglobal.get_registry_generalconnectionstring("user");
            using (SqlConnection cn = new SqlConnection(connectionstring))
            {
                cn.Open();
                using (SqlCommand selectCommand = new SqlCommand("svg_sp_setuserinboundmode", cn))
                {
                    selectCommand.CommandType = CommandType.StoredProcedure;
                    selectCommand.Parameters.AddWithValue("@userid", get_userid());
                    selectCommand.Parameters[0].SqlDbType = SqlDbType.Int;
                    selectCommand.Parameters[0].Direction = ParameterDirection.Input;
                    selectCommand.Parameters.AddWithValue("@queuenameid", queueid);
                    selectCommand.Parameters[1].SqlDbType = SqlDbType.Int;
                    selectCommand.Parameters[1].Direction = ParameterDirection.Input;
                    selectCommand.Parameters.AddWithValue("@inboundmode", inboundmode);
                    selectCommand.Parameters[2].SqlDbType = SqlDbType.Int;
                    selectCommand.Parameters[2].Direction = ParameterDirection.Input;
                    selectCommand.ExecuteNonQuery();
                }
            }
        }
        catch (Exception ex)
        {
            VGglobal.global_log_to_file("user", ex.Message, 1093, 0);
        }
        // This sits after the catch, so Timer1 is re-armed with interval 100 whether or not the
        // update succeeded.
        Timer1.Interval = 100;
        Timer1.Enabled = true;
    }

    /// <summary>
    /// Button version of the same update: the mode comes from the companion ImageButton whose ID is
    /// "totstati_" plus the same suffix, and its image decides between 9003 and 9002 as above.
    /// Failures are logged with code 1094.
    /// </summary>
    private void update_queue_missedcalls_button(object sender, EventArgs e)
    {
        int queueid = 0;
        int inboundmode = 0;
        string connectionstring = VGglobal.get_registry_generalconnectionstring("user");
        Button b = (Button)sender;
        try
        {
            if (b.ID.Length > 9) queueid = Convert.ToInt32(b.ID.Substring(9));
            // This runs even when the length check failed; an ID shorter than nine characters
            // throws ArgumentOutOfRangeException and ends in the catch.
            string ws = "totstati_" + b.ID.Substring(9);
            // If no such control exists, ib is null and the next line throws; the error is logged
            // and no mode is sent.
            ImageButton ib = (ImageButton)this.Page.FindControl(ws);
            if (ib.ImageUrl == "images\\Vink_UIT_500.png") inboundmode = 9003; else inboundmode = 9002;
            using (SqlConnection cn = new SqlConnection(connectionstring))
            {
                cn.Open();
                using (SqlCommand selectCommand = new SqlCommand("svg_sp_setuserinboundmode", cn))
                {
                    selectCommand.CommandType = CommandType.StoredProcedure;
                    selectCommand.Parameters.AddWithValue("@userid", get_userid());
                    selectCommand.Parameters[0].SqlDbType = SqlDbType.Int;
                    selectCommand.Parameters[0].Direction = ParameterDirection.Input;
                    selectCommand.Parameters.AddWithValue("@queuenameid", queueid);
                    selectCommand.Parameters[1].SqlDbType = SqlDbType.Int;
                    selectCommand.Parameters[1].Direction = ParameterDirection.Input;
                    selectCommand.Parameters.AddWithValue("@inboundmode", inboundmode);
                    selectCommand.Parameters[2].SqlDbType = SqlDbType.Int;
                    selectCommand.Parameters[2].Direction = ParameterDirection.Input;
                    selectCommand.ExecuteNonQuery();
                }
            }
        }
        catch (Exception ex)
        {
            VGglobal.global_log_to_file("user", ex.Message, 1094, 0);
        }
        Timer1.Interval = 100;
        Timer1.Enabled = true;
    }

    private void update_missedstatus_button(object sender, EventArgs e)
    {
        int queueid = 0;
        VGglobal.global_log_to_file("user", "update_missedstatus_button", 555, 0);
        Button b = (Button)sender;
        string connectionstring = VGglobal.get_registry_generalconnectionstring("user");
        try
        {
            // A non-numeric suffix throws FormatException, so the procedure is skipped and the
            // error is logged with code 1095.
            if (b.ID.Length > 4) queueid = Convert.ToInt32(b.ID.Substring(4));
            using (SqlConnection cn = new SqlConnection(connectionstring))
            {
                cn.Open();
                using (SqlCommand selectCommand = new SqlCommand("svg_sp_updatemissedstatus", cn))
                {
                    selectCommand.CommandType = CommandType.StoredProcedure;
                    selectCommand.Parameters.AddWithValue("@queueid", queueid);
                    selectCommand.Parameters[0].SqlDbType = SqlDbType.Int;
                    selectCommand.Parameters[0].Direction = ParameterDirection.Input;
                    selectCommand.ExecuteNonQuery();
                }
            }
        }
        catch (Exception ex)
        {
            VGglobal.global_log_to_file("user", ex.Message, 1095, 0);
        }
        Timer1.Interval = 100;
        Timer1.Enabled = true;
    }

    /// <summary>
    /// Target of the "pijlr" image buttons: it strips the five-character prefix and passes the id
    /// to svg_sp_resetmissedstatus, logging the id before the call. Failures are logged with code
    /// 1095, and Timer1 is re-armed in every case.
    /// </summary>
    private void reset_missedstatus_button(object sender, EventArgs e)
    {
        int queuid = 0;
        VGglobal.global_log_to_file("user", "reset_missedstatus_button", 555, 4);
        ImageButton ib = (ImageButton)sender;
        string connectionstring = VGglobal.get_registry_generalconnectionstring("user");
        try
        {
            if (ib.ID.Length > 5) queuid = Convert.ToInt32(ib.ID.Substring(5));
            VGglobal.global_log_to_file("user", string.Format("callid {0} remove flag", queuid), 1095, 4);
            using (SqlConnection cn = new SqlConnection(connectionstring))
            {
                cn.Open();
                using (SqlCommand selectCommand = new SqlCommand("svg_sp_resetmissedstatus", cn))
                {
                    selectCommand.CommandType = CommandType.StoredProcedure;
                    selectCommand.Parameters.AddWithValue("@queueid", queuid);
                    selectCommand.Parameters[0].SqlDbType = SqlDbType.Int;
                    selectCommand.Parameters[0].Direction = ParameterDirection.Input;
                    selectCommand.ExecuteNonQuery();
                }
            }
        }
        catch (Exception ex)
        {
            VGglobal.global_log_to_file("user", ex.Message, 1095, 0);
        }
        Timer1.Interval = 100;
        Timer1.Enabled = true;
    }

    /// <summary>
    /// Decodes the decimal RRRGGGBBB packing used for campaign colours and reports whether every
    /// part lies in 0 to 255. Since &amp; binds tighter than &amp;&amp;, the test reads red &gt;= 0
    /// &amp;&amp; (red &lt;= 255 &amp; green ok &amp; blue ok), which still requires all three.
    /// Examples: 256000000 gives red 256 and false; -1 gives blue -1 and false, because C# division
    /// and remainder keep the sign.
    /// </summary>
    public bool check_rgb(int wantedcolor)
    {
        bool ok = false;
        try
        {
            int red = wantedcolor / 1000000;
            int green = (wantedcolor % 1000000) / 1000;
            int blue = wantedcolor % 1000;
            if (red >= 0 && red <= 255 & (green >= 0 && green <= 255) & (blue >= 0 && blue <= 255)) ok = true;
        }
        catch (Exception) { }
        return ok;
    }

    /// <summary>
    /// Reads the "preferences" query value as an int and falls back to 1. A missing parameter makes
    /// Length throw on null, and empty or non-numeric text also ends at 1; "0" or negative numbers
    /// are returned as given.
    /// </summary>
    public int voorkeurenlevel()
    {
        int waarde = 1;
        try
        {
            string preferences = Request.QueryString["preferences"];
            if (preferences.Length > 0) waarde = Convert.ToInt32(preferences);
        }
        catch (Exception)
        {
            waarde = 1;
        }
        return waarde;
    }

    /// <summary>
    /// Returns get_tekst(n) when the text parses as an integer no higher than MAXTEXT, otherwise
    /// the text unchanged. Any exception, including one from get_tekst, leaves the original text. A
    /// null text converts to 0 and so looks up entry 0.
    /// </summary>
    public string analyse_tekst(string text)
    {
        string txt = text;
        try
        {
            int textnumber = Convert.ToInt32(text);
            if (textnumber <= MAXTEXT) txt = get_tekst(textnumber);
        }
        catch
        {
            ;
        }
        return txt;
    }

    /// <summary>
    /// Finds the first "language=" in the full request URL, ignoring case, and maps the next two
    /// characters: any casing of "en" gives 1, of "de" gives 2, and anything else gives 0. For
    /// example, "language=en-GB" gives 1. A missing parameter, or fewer than two following
    /// characters (Substring throws), leaves 0.
    /// </summary>
    public long get_language()
    {
        int result = 0; // Dutch
        try
        {
            string query = Convert.ToString(Request.Url);
            int j;
            if ((j = query.IndexOf("language=", StringComparison.CurrentCultureIgnoreCase)) >= 0)
            {
                string languagecode = query.Substring(j + 9, 2);
                switch (languagecode)
                {
                    case "en": case "eN": case "En": case "EN":
                        result = 1;
                        break;
                    case "de": case "dE": case "De": case "DE":
                        result = 2;
                        break;
                    default:
                        result = 0;
                        break;
                }
            }
            return result;
        }
        catch (Exception)
        {
            return result;
        }
    }

    /// <summary>
    /// Looks up text nr in the language array picked by the five characters after "language=",
    /// upper-cased, so "language=nl-nl" reads dutch[nr]; a missing parameter or an unknown code
    /// reads english. Numbers above MAXTEXT return a fixed placeholder instead of indexing an
    /// array.
    /// </summary>
    public string get_tekst(long nr)
    {
        string result = string.Empty;
        if (nr > MAXTEXT)
        {
            // The Dutch placeholder set here is what returns when the URL has no language
            // parameter or too few characters for Substring. A code outside the three listed,
            // including FR-FR, gets the English placeholder.
            result = "Geen tekst";
            string query, languagecode;
            try
            {
                query = Convert.ToString(Request.Url);
                int j;
                if ((j = query.IndexOf("language=", StringComparison.CurrentCultureIgnoreCase)) >= 0)
                {
                    languagecode = query.Substring(j + 9, 5).ToUpper();
                    switch (languagecode)
                    {
                        case "NL-NL":
                            result = "Geen tekst";
                            break;
                        case "EN-GB":
                            result = "No text";
                            break;
                        case "DE-DE":
                            result = "Keine text";
                            break;
                        default:
                            result = "No text";
                            break;
                    }
                    return result;
                }
                return result;
            }
            catch (Exception) { return result; }
        }

        // If fewer than five characters follow "language=", Substring throws and the catch returns
        // the English entry.
        try
        {
            string query = Convert.ToString(Request.Url);
            int j;
            if ((j = query.IndexOf("language=", StringComparison.CurrentCultureIgnoreCase)) >= 0)
            {
                string languagecode = query.Substring(j + 9, 5).ToUpper();
                switch (languagecode)
                {
                    case "DE-DE": return deutsch[nr];
                    case "NL-NL": return dutch[nr];
                    case "FR-FR": return francais[nr];
                    case "EN-GB": return english[nr];
                    case "IT-IT": return italiano[nr];
                    default: return english[nr];
                }
            }
            return english[nr];
        }
        catch (Exception) { return english[nr]; }
    }
    #endregion
}
