/*
 * Builds an agent's visible call queue inside UpdatePanel1 and lets the agent pick a waiting call.
 * get_visible_queue first reads the user's after-call mode and remaining suspend seconds. It then
 * lists the waiting calls through a stored procedure and loads per-campaign notification
 * thresholds through a second one. Next it adds a header, one colored row per call on the current
 * page, and filler rows from create_empty_callinfo_rows. The row buttons post back to link_Click,
 * which recovers the call id from the button ID and hands it, with the username, to another stored
 * procedure. All queries use the user id from get_userid, which reads HiddenField0D and returns -1
 * until that field holds a non-zero value (get_userid_special fills it); create_statuspulldown
 * registers the login once and seeds the status list.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using System.Text;

using System.Net.Sockets;

public partial class uservg : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{

    /// <summary>
    /// Adds controls to UpdatePanel1 strictly in sequence, and the CSS block classes lay them out
    /// in that order, so moving an Add changes the screen layout. Any exception that escapes the
    /// inner handlers ends up in the outer catch, which writes the message and the last pos marker
    /// into Div4.
    /// </summary>
    public void get_visible_queue()
    //variabelen
    //	queueid integer,		<- van de abonee
    //	callid integer,			<- unieke waarde van het gesprek
    //  telefoon bellende party
    //					result = 0 => in wachtrij, result = 1 voorstel voor bel-terug
    //  starttime = vastleggen wanneer de bel door het systeem is genomen
    // 	queuenameid inr van de wachtrij
    // 	queuename naam van de wachtrij
    // 	callingname naam van de bellende party
    //  campaignid
    {
        // Counts rows while reading, is reset to 0 while reading criteria, and is reused as the
        // row index into the call list during rendering.
        int ctr = 1;
        int critoption = 0;
        DateTime datnow = DateTime.Now;
        // One connection string serves every query in this method. All queries run on the single
        // connection opened below.
        string myConnectionString = VGglobal.get_registry_generalconnectionstring("user");

        string sqlmsg = "";
        // These defaults only survive if both after-call queries succeed without overwriting them.
        // If either query throws, the catch sets both values to 0.
        int aftercallmode = 1;
        int aftercalltime = 8;
        // Progress marker for error reports: it holds the number of the column about to be read
        // for the current row. It stays at 12 once all rows are read, so later rendering failures
        // also report 12.
        long pos = 0;
        // Number of visible call rows on screen. It is both the page size for paging and the total
        // height that filler rows make up.
        int rows = 7;

        // aftercall modes:
        //  0 = geen aftercall
        //  1 = geen wachtrij, na afgelopen aftertimecall => oude instelling
        //  2 = voor het afgelopen zijn van AftercallTimeMode
        //  3 = altijd

        // onderstaande is nodig voor :
        //          8 <Result ID="6" Color="255,255" Display="False" IsPause="False" AreAllChannelsOffWhilePaused="True">In ACW</Result> 
        //          8 <Result ID="7" Color="0,255,102,204" Display="False" IsPause="False" AreAllChannelsOffWhilePaused="True">NReady</Result>

        try
        {
            // A missing "rows" parameter is null, and Convert.ToInt32 turns null into 0.
            // Non-numeric text throws and falls back to 7. Either way the check below raises the
            // value to at least 7. Examples: rows=10 gives 10, rows=3 gives 7, and no parameter
            // gives 7.
            rows = System.Convert.ToInt32(Request.QueryString["rows"]);
        }
        catch (Exception e5)
        {
            rows = 7;
        }
        if (rows < 7)
            rows = 7;

        // Inclusive index window into the call list. It is recomputed once the list has been read.
        int start = 0;
        int end = rows - 1;


        // Text built here only reaches the page when debug is true, where it is written to Div4.
        string visiblequeueoutput = "Start routine server:";

        // Three header cells always come first: queue name, wait time, and caller name/number.
        // Their captions come from get_tekst.
        Label switchingqueueblock = new Label();
        switchingqueueblock.Text = get_tekst(4);
        switchingqueueblock.ID = "Wachtrij";
        switchingqueueblock.EnableViewState = false;
        switchingqueueblock.CssClass = "leftblock , height18pad , width72 , colorwhite , backcolortabfocus , colorwhite ";

        UpdatePanel1.ContentTemplateContainer.Controls.Add(switchingqueueblock);

        Label switchingwaittimeblock = new Label();
        switchingwaittimeblock.Text = get_tekst(5);
        switchingwaittimeblock.ID = "Wachttijd";
        switchingwaittimeblock.EnableViewState = false;
        switchingwaittimeblock.CssClass = "normalblock , height18pad , width72 , colorwhite , backcolortabfocus , colorwhite";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(switchingwaittimeblock);

        Label switchingnamephone = new Label();
        switchingnamephone.Text = get_tekst(81);
        switchingnamephone.EnableViewState = false;
        switchingnamephone.CssClass = "normalblock , height18pad , width234 , colorwhite , backcolortabfocus , colorwhite";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(switchingnamephone );


        // Covers the connection, both stored procedures and all rendering. A failure here leaves
        // whatever controls were already added in UpdatePanel1.
        try
        {
            using (SqlConnection myConnection = new SqlConnection(myConnectionString))
            {
                myConnection.Open();


                // after-call time mode
                try
                {
                    // isnull maps a null column to 0. If the user has no row at all, ExecuteScalar
                    // returns null, the (int) cast throws, and the catch below sets mode and time
                    // to 0.
                    sqlmsg = "select isnull(aftercalltimemode,0) from svg_ta_users where userid = @userid";

                    using (SqlCommand MyCommand = new SqlCommand(sqlmsg, myConnection))
                    {
                        MyCommand.Parameters.AddWithValue("@userid", get_userid());
                        VGglobal.global_log_to_file("user", sqlmsg, 22344, 4);
                        aftercallmode = (int)MyCommand.ExecuteScalar();
                    }
                    // datediff counts the seconds from now until suspendtime, so a suspendtime 90
                    // seconds ahead gives 90. When the time has already passed the result is
                    // negative and is clamped to 0 below. A null suspendtime is replaced by
                    // getdate() and gives 0.
                    sqlmsg = "select datediff(second, getdate(), isnull(suspendtime, getdate())) from svg_ta_queuewaitingusers where userid = @userid";
                    using (SqlCommand MyCommand = new SqlCommand(sqlmsg, myConnection))
                    {
                        MyCommand.Parameters.AddWithValue("@userid", get_userid());
                        VGglobal.global_log_to_file("user", sqlmsg, 22344, 4);
                        // No waiting-user row gives null, which converts to 0.
                        aftercalltime = Convert.ToInt32(MyCommand.ExecuteScalar());
                        if (aftercalltime < 0)
                            aftercalltime = 0;
                    }


                }
                catch (Exception et)
                {
                    // Logs the statement that failed before sqlmsg is reused for the error text.
                    // Resetting both values to 0 makes the rest of the method behave as "no
                    // after-call".
                    VGglobal.global_log_to_file("user", sqlmsg, 42344, 0);
                    aftercallmode = 0;
                    aftercalltime = 0;
                    sqlmsg = string.Format("Error in aftercallmode/time routine {0}", et.Message);
                    VGglobal.global_log_to_file("user", sqlmsg, 32344, 0);
                }



                // After this log line, more than 3600 seconds of suspend time forces mode 3,
                // whatever the column said.
                VGglobal.global_log_to_file("user", string.Format("Aftercalltime = {0}, aftercallmode = {1}", aftercalltime, aftercallmode), 32344, 4);
                
                
                // alleen in ACW
                if (aftercalltime > 3600)
                    aftercallmode = 3;

                // Both branches add the same three panels: a zero-size clearing block, a 9-high
                // strip and another clearing block. aftercallmode and aftercalltime matter further
                // on only as arguments to create_empty_callinfo_rows.
                if (aftercallmode == 0)     //nee : 0 == geen aftercall
                {
                    // afterboarder am begin
                    Panel afterborder = new Panel();
                    afterborder.CssClass = "bothblock , height0 , width0";
                    afterborder.EnableViewState = false;
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(afterborder);

                    Panel afterspace = new Panel();
                    afterspace.CssClass = "normalblock , height9 , width72, backcolorredeven ";
                    afterspace.EnableViewState = false;
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(afterspace);


                    // afterborder aan eind

                    afterborder = new Panel();
                    afterborder.CssClass = "bothblock , height0 , width0";
                    afterborder.EnableViewState = false;
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(afterborder);
                }
                else         // ja ACW 
                {
                    // afterboarder am begin
                    Panel afterborder = new Panel();
                    afterborder.CssClass = "bothblock , height0 , width0";
                    afterborder.EnableViewState = false;
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(afterborder);

                    Panel afterspace = new Panel();
                    afterspace.CssClass = "normalblock , height9 , width72, backcolorredeven ";
                    afterspace.EnableViewState = false;
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(afterspace);


                    // afterborder aan eind

                    afterspace = new Panel();
                    afterspace.CssClass = "bothblock , height0 , width0";
                    afterspace.EnableViewState = false;
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(afterspace);

                }

                // Returns one row per waiting call for this user. Columns are read by ordinal 0 to
                // 9 below, so the procedure's column order must match those positions.
                using (SqlCommand myCommand = new SqlCommand("svg_sp_visiblequeue", myConnection))
                {
                    myCommand.CommandType = CommandType.StoredProcedure;

                    myCommand.Parameters.AddWithValue("@userid", get_userid());
                    // AddWithValue would infer BigInt from the long user id. Forcing Int matches
                    // the procedure parameter.
                    myCommand.Parameters[0].SqlDbType = SqlDbType.Int;
                    myCommand.Parameters[0].Direction = ParameterDirection.Input;


                    visiblequeueoutput = "Data from server for agent: " + get_username();


                    using (SqlDataReader myReader = myCommand.ExecuteReader())
                    {
                        // The first Read picks the branch. At least one row leads to the
                        // list-and-render path; no rows leads to the "not in queue" block in the
                        // else.
                        if (myReader.Read())
                        {
                            // vanaf hier starten of code in te laden

                            TimeSpan tempspan;
                            double tempseconds;
                            string tempstr;

                            visiblequeueoutput = " ";
                            System.Collections.Generic.List<VISQUEUE> VQ = new System.Collections.Generic.List<VISQUEUE>();
                            VQ.Clear();

                            VISQUEUE temp;
                            do
                            {
                                // pos is set before each column read so that an invalid cast or
                                // type mismatch can be traced to its column.
                                pos = 1;
                                temp = new VISQUEUE();


                                // Null columns become neutral defaults: 0 for ids, empty strings
                                // for text, and DateTime.Now for starttime. With the starttime
                                // default, a call without a start time shows a wait of about 0:00.
                                if (myReader.IsDBNull(0)) temp.queueid = 0; else
                                {
                                    temp.queueid = myReader.GetInt32(0);
                                    visiblequeueoutput += "-" + Convert.ToString(temp.queueid);
                                }
                                pos = 2;
                                if (myReader.IsDBNull(1)) temp.callid = 0; else temp.callid = myReader.GetInt32(1);
                                pos = 3;
                                if (myReader.IsDBNull(2)) temp.result = 0; else temp.result = myReader.GetInt32(2);
                                pos = 4;
                                if (myReader.IsDBNull(3)) temp.phone = string.Empty; else temp.phone = myReader.GetString(3);
                                pos = 5;
                                if (myReader.IsDBNull(4)) temp.starttime = DateTime.Now; else temp.starttime = myReader.GetDateTime(4);
                                pos = 6;
                                if (myReader.IsDBNull(5)) temp.queuenameid = 0; else temp.queuenameid = myReader.GetInt32(5);
                                pos = 7;
                                if (myReader.IsDBNull(6)) temp.queuename = string.Empty; else temp.queuename = myReader.GetString(6);
                                pos = 8;
                                if (myReader.IsDBNull(7)) temp.calling = string.Empty; else temp.calling = myReader.GetString(7);
                                pos = 9;
                                if (myReader.IsDBNull(8)) temp.callingname = string.Empty; else temp.callingname = myReader.GetString(8);
                                // The campaign id is read while pos still says 9. It later ties
                                // each call to its criterion row.
                                if (myReader.IsDBNull(9)) temp.campaignid = 0; else temp.campaignid = myReader.GetInt32(9);
                                pos = 10;

                                // Wait time is measured from the call's start time to now. The
                                // same calculation is repeated at render time.
                                tempspan = DateTime.Now - temp.starttime;
                                tempseconds = tempspan.TotalSeconds;
                                pos = 11;
                                // Debug text only. Convert.ToInt64 rounds the seconds to the
                                // nearest whole value, so 119.7 seconds gives 120 and the text
                                // "2.00". tempstr is overwritten before it is used for display.
                                visiblequeueoutput = string.Format("{0}.{1:00} {2}", (Convert.ToInt64(tempseconds) / 60), (Convert.ToInt64(tempseconds) % 60), temp.queuename);
                                tempstr = string.Format("{0}.{1:00}", (Convert.ToInt64(tempseconds) / 60), (Convert.ToInt64(tempseconds) % 60));


                                // Name and number are both shown when a name exists. Otherwise
                                // only the number is shown, and with neither the text from
                                // get_tekst(59) is used.
                                if ((temp.callingname.Length > 0))
                                    visiblequeueoutput += string.Format(" {0} {1}", temp.callingname, temp.calling);
                                else if ((temp.calling.Length > 0))
                                    visiblequeueoutput += string.Format(" {0}", temp.calling);
                                else // callingname == "" && calling == ""
                                    visiblequeueoutput += string.Format(" {0}", get_tekst(59));
                                // result 1 marks a call-back proposal, so the callback phone
                                // number is added to the debug text.
                                if (temp.result == 1)
                                    visiblequeueoutput += string.Format(" =>{0}", temp.phone);

                                pos = 12;
                                VQ.Add(temp);
                                ctr++;
                            } while (myReader.Read());

                            // The reader must be closed before the criteria command runs on the
                            // same connection. SqlConnection allows only one open reader unless
                            // multiple active result sets are enabled.
                            myReader.Close();

                            // Single reference time for all overdue checks below, so every call is
                            // compared against the same instant.
                            datnow = DateTime.Now;

                            // load criteria
                            System.Collections.Generic.List<CRITERIA> CRIT = new System.Collections.Generic.List<CRITERIA>();

                            // Returns the campaign criteria for this user. Only columns 0
                            // (campaign id), 4 (count threshold) and 5 (seconds threshold) are
                            // used.
                            using (SqlCommand myCommand2 = new SqlCommand("svg_sp_getqueuesforusers", myConnection))
                            {
                                myCommand2.CommandType = CommandType.StoredProcedure;

                                myCommand2.Parameters.AddWithValue("@userid", get_userid());
                                myCommand2.Parameters[0].SqlDbType = SqlDbType.Int;
                                myCommand2.Parameters[0].Direction = ParameterDirection.Input;


                                using (SqlDataReader myReader2 = myCommand2.ExecuteReader())
                                {
                                    if (myReader2.Read())
                                    {
                                        CRIT.Clear();
                                        visiblequeueoutput = string.Empty;
                                        // Starting at 0 together with the ctr > 0 test means the
                                        // first row returned is always skipped and never becomes a
                                        // criterion.
                                        ctr = 0;

                                        do
                                        {

                                            if (ctr > 0)
                                            {
                                                CRITERIA tmpcrit = new CRITERIA();
                                                if (myReader2.IsDBNull(0)) tmpcrit.campaignid = 0; else tmpcrit.campaignid = myReader2.GetInt32(0);
                                                // notifynrcrit is a queue-length threshold and
                                                // notifytimecrit a waiting-seconds threshold. A
                                                // value of 0 disables that threshold.
                                                if (myReader2.IsDBNull(4)) tmpcrit.notifynrcrit = 0; else tmpcrit.notifynrcrit = myReader2.GetInt32(4);
                                                if (myReader2.IsDBNull(5)) tmpcrit.notifytimecrit = 0; else tmpcrit.notifytimecrit = myReader2.GetInt32(5);

                                                int waitcount = 0;
                                                int notifycount = 0;

                                                // With both thresholds at 0 nothing is counted, so
                                                // critteller ends up 0 and the campaign's calls stay
                                                // gray.
                                                if (((tmpcrit.notifynrcrit > 0) || (tmpcrit.notifytimecrit > 0)))
                                                {
                                                    // Scans every call in the list, not just the visible
                                                    // page, so the colouring does not depend on which
                                                    // page is shown.
                                                    for (int i = 0; i < VQ.Count; i++)
                                                    {
                                                        // A call in this campaign that has waited longer
                                                        // than notifytimecrit seconds counts in waitcount.
                                                        // continue keeps it out of notifycount, so no call
                                                        // is counted twice.
                                                        if ((tmpcrit.notifytimecrit > 0) && (VQ[i].campaignid == tmpcrit.campaignid)) // wachttijd bepalend
                                                        {
                                                            DateTime callstarttime = VQ[i].starttime;
                                                            if (callstarttime.AddSeconds(tmpcrit.notifytimecrit) < datnow)
                                                            {
                                                                waitcount += 1;
                                                                continue;
                                                            }
                                                        }
                                                        // The remaining calls of the campaign count towards
                                                        // the queue-length threshold.
                                                        if ((VQ[i].campaignid == tmpcrit.campaignid) && (tmpcrit.notifynrcrit > 0))
                                                            notifycount += 1;
                                                    } // einde for( int i=0; i<VQ.Count; i++)


                                                }

                                                // Turns the count into "calls beyond the threshold,
                                                // plus one": notifycount + 1 - notifynrcrit.
                                                // Example: 3 calls that are not overdue and
                                                // notifynrcrit 2 give 3 + 1 - 2 = 2. One call with
                                                // notifynrcrit 3 gives -1.
                                                if ((tmpcrit.notifynrcrit > 0) && (notifycount > 0))
                                                {
                                                    notifycount++;  // eigenlijk positie
                                                    notifycount -= tmpcrit.notifynrcrit;
                                                }

                                                // critteller is the larger of the two counts.
                                                // Example: waitcount 1 and notifycount 2 give 2,
                                                // meaning the first two calls of that campaign are
                                                // highlighted.
                                                if (waitcount > notifycount)
                                                    tmpcrit.critteller = waitcount;
                                                else tmpcrit.critteller = notifycount;

                                                CRIT.Add(tmpcrit);
                                            }



                                            ctr++;
                                        } while (myReader2.Read());
                                    } // einde of( myReader2.Read())
                                    myReader2.Close();
                                }
                            }


                            // Default window is the first page: end = min(count, rows) - 1. After
                            // the loop, filler rows make up the remainder, rows - 1 - (end -
                            // start). Example: 20 calls, rows 7, last page 14..19 gives 7 - 1 - 5
                            // = 1 filler row, with the "previous" flag true and the "next" flag
                            // false.
                            start = 0;
                            end = (VQ.Count > rows) ? (rows - 1) : (VQ.Count - 1);
                            int maxcalls = VQ.Count;
                            if (maxcalls <= rows)
                                wheelsum.Text = "";     // to scare away the scrollbar in IE8. FF is not a problem
                            else if (wheelsum.Text.Length > 0)
                            {
                                try
                                {
                                    // wheelsum holds a zero-based page index. A page past the end
                                    // is clamped to the last one. Example: 20 calls, rows 7, index
                                    // 5: 20 <= 35, so the index becomes 19 / 7 = 2, start 14 and
                                    // end 19. Index 1 gives 7..13. Non-numeric text is swallowed
                                    // by the empty catch, which keeps the first page.
                                    int pageindex = Convert.ToInt32(wheelsum.Text);
                                    // rows = aantal kommen
                                    if (maxcalls <= pageindex * rows)   // range is uit
                                    {
                                        pageindex = (maxcalls - 1) / rows;
                                        wheelsum.Text = Convert.ToString(pageindex);
                                        start = pageindex * rows;
                                        end = VQ.Count - 1;
                                    }
                                    else
                                    {
                                        start = pageindex * rows;
                                        end = start + rows - 1;
                                        if (end >= VQ.Count)
                                            end = VQ.Count - 1;
                                    }


                                } // try
                                catch (Exception et)
                                { }
                            }

                            maxcalls = 0;
                            // ctr indexes the full call list, but parity for the alternating
                            // colours uses ctr - start, so the first visible row always gets the
                            // "oneven" class variant.
                            for (ctr = start; ctr <= end; ctr++)
                            {

                                // Row colour: 0 gray, 1 orange, 2 red. The first criterion with a
                                // matching campaign decides, and the loop breaks after it in every
                                // outcome.
                                int mergecolor = 0;

                                {
                                    for (int idx = 0; idx < CRIT.Count; idx++)
                                    {
                                        if (VQ[ctr].campaignid == CRIT[idx].campaignid)
                                        {
                                            // A campaign that is not over either threshold leaves
                                            // the row gray.
                                            if (CRIT[idx].critteller <= 0)
                                            {
                                                break;
                                            }

                                            // crittels is this call's position within its
                                            // campaign, counted over all earlier calls in the full
                                            // list, not only the visible page.
                                            int crittels = 0;
                                            for (int k = 0; k < ctr; k++)
                                                if (VQ[k].campaignid == CRIT[idx].campaignid)
                                                    crittels++;
                                            // The first call of a campaign turns orange when
                                            // exactly one call is over a threshold, and red when
                                            // more are.
                                            if ((crittels == 0) && (CRIT[idx].critteller == 1))
                                                mergecolor = 1;                 // oranje 
                                            if ((crittels == 0) && (CRIT[idx].critteller > 1))
                                                mergecolor = 2;                 // rood

                                            // Later calls turn orange while their position is
                                            // below critteller. Example with critteller 3:
                                            // positions 0, 1 and 2 are red, orange and orange, and
                                            // position 3 stays gray.
                                            if ((crittels > 0) && (CRIT[idx].critteller - crittels > 0))
                                            {
                                                mergecolor = 1;         // oranje
                                                break;
                                            }
                                            break;

                                        } // einde if(VQ[ctr].campaignid==CRIT[idx].campaignid]
                                    } // einde for(idx)
                                }

                                // Each call row is a sequence of controls: separator, queue
                                // button, arrow, wait-time button, separator, caller button and a
                                // clearing panel. All of them get the same colour and parity class
                                // set.
                                Label switchingseperator = new Label();
                                switchingseperator.Text = "";
                                switchingseperator.EnableViewState = false;

                                if (mergecolor == 0)        // grijs
                                    if ((ctr - start) % 2 == 1)
                                        switchingseperator.CssClass = "leftblock , height18 , padwidthshortinit ,  backcoloreven , colorletterl";
                                    else
                                        switchingseperator.CssClass = "leftblock , height18 , padwidthshortinit ,  backcoloroneven , colorletterl";

                                if (mergecolor == 1)   // oranje
                                    if ((ctr - start) % 2 == 1)
                                        switchingseperator.CssClass = "leftblock , height18 , padwidthshortinit ,  backcolororangeeven , colorletterl";
                                    else
                                        switchingseperator.CssClass = "leftblock , height18 , padwidthshortinit ,  backcolororangeoneven , colorletterl";
                                if (mergecolor == 2)   // rood
                                    if ((ctr - start) % 2 == 1)
                                        switchingseperator.CssClass = "leftblock , height18 , padwidthshortinit ,  backcolorredeven , colorletterl";
                                    else
                                        switchingseperator.CssClass = "leftblock , height18 , padwidthshortinit ,  backcolorredoneven , colorletterl";

                                UpdatePanel1.ContentTemplateContainer.Controls.Add(switchingseperator);


                                Button switchingqueue = new Button();
                                // link_Click strips the first four characters of the ID and parses
                                // the rest as the call id. Every clickable prefix ("trij", "wach",
                                // "cont") must therefore be exactly four characters long, followed
                                // by the numeric callid.
                                switchingqueue.ID = "trij" + Convert.ToString(VQ[ctr].callid);
                                switchingqueue.Text = VQ[ctr].queuename;
                                switchingqueue.EnableViewState = false;

                                if (mergecolor == 0)        // grijs
                                    if ((ctr - start) % 2 == 1)
                                        switchingqueue.CssClass = "normalblocknomargin , height18 , padwidthshort ,  backcoloreven , colorletterl";
                                    else
                                        switchingqueue.CssClass = "normalblocknomargin , height18 , padwidthshort ,  backcoloroneven , colorletterl";

                                if (mergecolor == 1)   // oranje  
                                    if ((ctr - start) % 2 == 1)
                                        switchingqueue.CssClass = "normalblocknomargin , height18 , padwidthshort ,  backcolororangeeven , colorletterlwhite";
                                    else
                                        switchingqueue.CssClass = "normalblocknomargin , height18 , padwidthshort ,  backcolororangeoneven , colorletterlwhite";
                                if (mergecolor == 2)   // rood
                                    if ((ctr - start) % 2 == 1)
                                        switchingqueue.CssClass = "normalblocknomargin , height18 , padwidthshort ,  backcolorredeven , colorletterlwhite";
                                    else
                                        switchingqueue.CssClass = "normalblocknomargin , height18 , padwidthshort ,  backcolorredoneven , colorletterlwhite";


                                // Both cases post back to link_Click. Only the client script
                                // differs: autoa gets the call id for a queued call, while krijgen
                                // gets the phone number and call id for a call-back proposal.
                                if (VQ[ctr].result == 0)
                                {
                                    switchingqueue.Click += new EventHandler(link_Click);
                                    string tmpstr = string.Format("autoa(\"{0}\")", VQ[ctr].callid);
                                    switchingqueue.OnClientClick = tmpstr;
                                }
                                else
                                {
                                    switchingqueue.Click += new EventHandler(link_Click);
                                    string tmpstr = string.Format("krijgen(\"{0}\",\"{1}\")", VQ[ctr].phone, VQ[ctr].callid);
                                    switchingqueue.OnClientClick = tmpstr;
                                }
                                UpdatePanel1.ContentTemplateContainer.Controls.Add(switchingqueue);


                                // convert 239 -> 3:59 : /60, %60

                                tempspan = DateTime.Now - VQ[ctr].starttime;
                                tempseconds = tempspan.TotalSeconds;
                                // Minutes are not capped at 59, and seconds are zero-padded. For
                                // example, 125.4 seconds rounds to 125 and shows as "2:05", while
                                // 3725 seconds shows as "62:05".
                                tempstr = String.Format("{0}:{1:00}", (Convert.ToInt64(tempseconds) / 60), (Convert.ToInt64(tempseconds) % 60));

                                // A queued call gets an empty spacer. A call-back proposal gets an
                                // image button with ID "pijlr" plus the call id, and no server
                                // click handler is attached to it here.
                                if (VQ[ctr].result == 0)
                                {
                                    Label switchingpijl = new Label();
                                    switchingpijl.Text = "";
                                    switchingpijl.EnableViewState = false;
                                    switchingpijl.CssClass = "leftblock , height18 , width9 , backcolorwhite , colorgreen";
                                    UpdatePanel1.ContentTemplateContainer.Controls.Add(switchingpijl);
                                }
                                else
                                {

                                    ImageButton switchingpijlr = new ImageButton();
                                    switchingpijlr.ImageUrl = "images\\Gesprek_aanbieden_500.png";
                                    switchingpijlr.ID = "pijlr" + Convert.ToString(VQ[ctr].callid);
                                    switchingpijlr.EnableViewState = false;
                                    switchingpijlr.CssClass = "leftblock , height18pic , width9 , backcolorwhite, colorgreen";
                                    UpdatePanel1.ContentTemplateContainer.Controls.Add(switchingpijlr);
                                }

                                // Clicking the wait time acts exactly like clicking the queue
                                // name: same postback and same client script.
                                Button switchingwachttijd = new Button();
                                switchingwachttijd.ID = "wach" + Convert.ToString(VQ[ctr].callid);
                                switchingwachttijd.Text = tempstr;
                                switchingwachttijd.EnableViewState = false;

                                if (mergecolor == 0)        // grijs
                                    if ((ctr - start) % 2 == 1)
                                        switchingwachttijd.CssClass = "leftblock , height18 , width72 ,  backcoloreven , colorletter";
                                    else
                                        switchingwachttijd.CssClass = "leftblock , height18 , width72 ,  backcoloroneven , colorletter";

                                if (mergecolor == 1)   // oranje 
                                    if ((ctr - start) % 2 == 1)
                                        switchingwachttijd.CssClass = "leftblock , height18 , width72 ,  backcolororangeeven , colorletterwhite";
                                    else
                                        switchingwachttijd.CssClass = "leftblock , height18 , width72 ,  backcolororangeoneven , colorletterwhite";
                                if (mergecolor == 2)   // rood
                                    if ((ctr - start) % 2 == 1)
                                        switchingwachttijd.CssClass = "leftblock , height18 , width72 ,  backcolorredeven , colorletterwhite";
                                    else
                                        switchingwachttijd.CssClass = "leftblock , height18 , width72 ,  backcolorredoneven , colorletterwhite";


                                if (VQ[ctr].result == 0)
                                {
                                    switchingwachttijd.Click += new EventHandler(link_Click);
                                    string tmpstr = string.Format("autoa(\"{0}\")", VQ[ctr].callid);
                                    switchingwachttijd.OnClientClick = tmpstr;
                                }
                                else
                                {
                                    switchingwachttijd.Click += new EventHandler(link_Click);
                                    string tmpstr = string.Format("krijgen(\"{0}\",\"{1}\")", VQ[ctr].phone, VQ[ctr].callid);
                                    switchingwachttijd.OnClientClick = tmpstr;
                                }

                                UpdatePanel1.ContentTemplateContainer.Controls.Add(switchingwachttijd);

                                Label switchingseperator2 = new Label();
                                switchingseperator2.Text = "";
                                switchingseperator2.EnableViewState = false;

                                // Second separator before the caller cell. It follows the same
                                // colour and parity choice as the other cells.
                                if (mergecolor == 0)        // grijs
                                    if ((ctr - start) % 2 == 1)
                                        switchingseperator2.CssClass = "normalblock , height18 , padwidthtripleinit ,  backcoloreven , colorletterl";
                                    else
                                        switchingseperator2.CssClass = "normalblock , height18 , padwidthtripleinit ,  backcoloroneven , colorletterl";

                                if (mergecolor == 1)   // oranje
                                    if ((ctr - start) % 2 == 1)
                                        switchingseperator2.CssClass = "normalblock , height18 , padwidthtripleinit ,  backcolororangeeven , colorletterl";
                                    else
                                        switchingseperator2.CssClass = "normalblock , height18 , padwidthtripleinit ,  backcolororangeoneven , colorletterl";
                                if (mergecolor == 2)   // rood
                                    if ((ctr - start) % 2 == 1)
                                        switchingseperator2.CssClass = "normalblock , height18 , padwidthtripleinit ,  backcolorredeven , colorletterl";
                                    else
                                        switchingseperator2.CssClass = "normalblock , height18 , padwidthtripleinit ,  backcolorredoneven , colorletterl";

                                UpdatePanel1.ContentTemplateContainer.Controls.Add(switchingseperator2);

                                tempstr = String.Empty;
                                Button switchingbelder = new Button();
                                // The "cont" prefix keeps the four-character rule that link_Click
                                // relies on.
                                switchingbelder.ID = "cont" + Convert.ToString(VQ[ctr].callid);

                                // Picks the caller text from whichever of name and number is
                                // present. With both present it shows "name - number", for example
                                // "Jansen - 0201234567".
                                if ((VQ[ctr].calling.Length == 0) && (VQ[ctr].callingname.Length == 0))
                                    tempstr = get_tekst(59);    // Anonymous
                                else if ((VQ[ctr].calling.Length == 0) && (VQ[ctr].callingname.Length > 0))
                                    tempstr = VQ[ctr].callingname;
                                else if ((VQ[ctr].calling.Length > 0) && (VQ[ctr].callingname.Length == 0))
                                    tempstr = VQ[ctr].calling;
                                else
                                    tempstr = string.Format("{0} - {1}", VQ[ctr].callingname, VQ[ctr].calling);

                                switchingbelder.Text = tempstr;
                                // The tooltip repeats the full caller text alongside the button
                                // caption.
                                switchingbelder.ToolTip = tempstr;

                                switchingbelder.EnableViewState = false;

                                if (mergecolor == 0)        // grijs
                                    if ((ctr - start) % 2 == 1)
                                        switchingbelder.CssClass = "normalblocknomargin , height18 , padwidthtriple ,  backcoloreven , colorletterl , nowrapstyle";
                                    else
                                        switchingbelder.CssClass = "normalblocknomargin , height18 , padwidthtriple ,  backcoloroneven , colorletterl , nowrapstyle";

                                if (mergecolor == 1)   // oranje
                                    if ((ctr - start) % 2 == 1)
                                        switchingbelder.CssClass = "normalblocknomargin , height18 , padwidthtriple ,  backcolororangeeven , colorletterlwhite , nowrapstyle";
                                    else
                                        switchingbelder.CssClass = "normalblocknomargin , height18 , padwidthtriple ,  backcolororangeoneven , colorletterlwhite , nowrapstyle";
                                if (mergecolor == 2)   // rood
                                    if ((ctr - start) % 2 == 1)
                                        switchingbelder.CssClass = "normalblocknomargin , height18 , padwidthtriple ,  backcolorredeven , colorletterlwhite , nowrapstyle";
                                    else
                                        switchingbelder.CssClass = "normalblocknomargin , height18 , padwidthtriple ,  backcolorredoneven , colorletterlwhite , nowrapstyle";

                                if (VQ[ctr].result == 0)
                                {
                                    switchingbelder.Click += new EventHandler(link_Click);
                                    string tmpstr = string.Format("autoa(\"{0}\")", VQ[ctr].callid);
                                    switchingbelder.OnClientClick = tmpstr;
                                }
                                else
                                {
                                    switchingbelder.Click += new EventHandler(link_Click);
                                    string tmpstr = string.Format("krijgen(\"{0}\",\"{1}\")", VQ[ctr].phone, VQ[ctr].callid);
                                    switchingbelder.OnClientClick = tmpstr;
                                }
                                UpdatePanel1.ContentTemplateContainer.Controls.Add(switchingbelder);

                                // between rows
                                Panel switchingspacer = new Panel();
                                // Zero-size clearing block that ends the row, so the next call
                                // starts on a new line.
                                switchingspacer.CssClass = "bothblock , height0 , width0";
                                switchingspacer.EnableViewState = false;
                                UpdatePanel1.ContentTemplateContainer.Controls.Add(switchingspacer);
                            }

                            // worker obtained VQ.Count wachtrij calls


                            if (VQ.Count <= rows)
                                create_empty_callinfo_rows(rows - VQ.Count, false, false, VQ.Count, aftercallmode, aftercalltime, rows);
                            else
                                create_empty_callinfo_rows(rows - 1 - (end - start), (start > 0), (end < (VQ.Count - 1)), VQ.Count, aftercallmode, aftercalltime, rows);
                        } // hebben calls
                        else
                        {
                            // No calls for this user: after closing the reader, a green
                            // placeholder row shows "-", the current time and the text from
                            // get_tekst(8).
                            myReader.Close();
                            // not-in-queue

                            Label switchingnewcallerqueueblock = new Label();
                            switchingnewcallerqueueblock.Text = "-";
                            switchingnewcallerqueueblock.EnableViewState = false;
                            switchingnewcallerqueueblock.CssClass = "normalblocknomargin , height18pad , width72 , colorwhite , backcolorgreen , colorwhite";
                            UpdatePanel1.ContentTemplateContainer.Controls.Add(switchingnewcallerqueueblock);

                            // Minute and second are padded to two digits, while the hour is not.
                            // At 9:05:03 the text is "9:05:03".
                            string tekst = string.Format("{0}:{1,2:00}:{2,2:00}", datnow.Hour, datnow.Minute
                                , datnow.Second);

                            Label switchingnewcallerblock = new Label();
                            switchingnewcallerblock.Text = tekst;
                            switchingnewcallerblock.EnableViewState = false;
                            switchingnewcallerblock.CssClass = "normalblock , height18pad , width72 , colorwhite , backcolorgreen , colorwhite";

                            UpdatePanel1.ContentTemplateContainer.Controls.Add(switchingnewcallerblock);

                            Label switchingnewcallernameslot = new Label();
                            switchingnewcallernameslot.Text = get_tekst(8);
                            switchingnewcallernameslot.EnableViewState = false;
                            switchingnewcallernameslot.CssClass = "normalblock , height18pad , width234 , colorwhite , backcolorgreen ";
                            UpdatePanel1.ContentTemplateContainer.Controls.Add(switchingnewcallernameslot);

                            // space between
                            Panel switchingspacer = new Panel();
                            // Ends the placeholder row before the filler rows are added.
                            switchingspacer.CssClass = "bothblock , height0 , width0";
                            switchingspacer.EnableViewState = false;
                            UpdatePanel1.ContentTemplateContainer.Controls.Add(switchingspacer);

                            //the following procedure wil create rows-1 emptyspot on the screen, which will be inserted in between our top and bottom row
                            create_empty_callinfo_rows(rows - 1, false, false, 0, aftercallmode, aftercalltime, rows);
                        }
                    } // einde of SqlDataReader myReader  = myCommand.ExecuteReader()
                } //einde using SqlCommand myCommand = new SqlCommand("svg_sp_visiblequeue", myConnection)
            } // einde van  connection


            // Debug output replaces Div4 with a timestamp and the last text built. UpdatePanel2 is
            // refreshed explicitly to send it back.
            if (debug == true)
            {
                visiblequeueoutput = Convert.ToString(DateTime.Now) + " " + visiblequeueoutput;
                Div4.InnerHtml = visiblequeueoutput;
                UpdatePanel2.Update();
            }


        }
        catch (Exception myException)
        {
            // pos 0 means no queue row had been read yet. A value from 1 to 11 names the column or
            // step that failed, and 12 covers the rendering stage.
            this.Div4.InnerHtml = myException.Message + " pos = " + Convert.ToString(pos);
            this.UpdatePanel2.Update();
            string logstr = string.Format("{0} on pos {1}", myException.Message, pos);
            VGglobal.global_log_to_file("user", logstr, 1023, 0);
        }

    }
    /// <summary>
    /// Handles clicks from the queue-name, wait-time and caller buttons. It takes the call id from
    /// the ID after the four-character prefix, so "wach1234" gives 1234, and passes it with the
    /// username to claim the call.
    /// </summary>
    private void link_Click(object sender, System.EventArgs e)
    {
        long callid = 0;

        string myConnectionString = VGglobal.get_registry_generalconnectionstring("user");
        Button link = (Button)sender;

        // Runs before the try block, so an ID whose tail is not numeric throws here instead of
        // being logged.
        callid = Convert.ToInt64(link.ID.Substring(4,link.ID.Length-4));

        try
        {
            callid = System.Convert.ToInt64(link.ID.Substring(4,link.ID.Length-4));
            using (SqlConnection myConnection = new SqlConnection(myConnectionString))
            {
                myConnection.Open();
                using (SqlCommand myCommand = new SqlCommand("svg_sp_getcallfromvisiblequeue", myConnection))
                {
                    myCommand.CommandType = CommandType.StoredProcedure;

                    // The username comes from HiddenField0A and is sent as VarChar(256).
                    myCommand.Parameters.AddWithValue("@username", get_username());
                    myCommand.Parameters[0].SqlDbType = SqlDbType.VarChar;
                    myCommand.Parameters[0].Size = 256;
                    myCommand.Parameters[0].Direction = ParameterDirection.Input;

                    // The id is held as a long but sent as Int, so it must fit the procedure's int
                    // parameter.
                    myCommand.Parameters.AddWithValue("@callid", callid);
                    myCommand.Parameters[1].SqlDbType = SqlDbType.Int;
                    myCommand.Parameters[1].Direction = ParameterDirection.Input;

                    // No result is read back. Failures are only logged, and the page gets no
                    // indication.
                    myCommand.ExecuteNonQuery();
                }
            }
        }
        catch (Exception myException)
        {
            VGglobal.global_log_to_file("user", string.Format("Error in link_Click {0}", myException.Message), 1033, 0);
        }
    }


    string get_username()
    {
        return HiddenField0A.Text;
    }

    /// <summary>
    /// Resolves the user id from the username through an output parameter. It stores the text in
    /// HiddenField0D and refreshes UpdatePanel4, so later get_userid calls can read it. It returns
    /// -1 when the call fails. A null output formats as an empty string, which is still written to
    /// HiddenField0D before Convert.ToInt64 throws and -1 is returned.
    /// </summary>
    long get_userid_special()
    {
        long tempuserid = -1;
        string loc_username = HiddenField0A.Text;


        string myConnectionString = VGglobal.get_registry_generalconnectionstring("user");

        try
        {
            using (SqlConnection myConnection = new SqlConnection(myConnectionString))
            {
                VGglobal.global_log_to_file("user", string.Format("svg_sp_getqueueuserid with agentname: {0}", loc_username), 4, 4);
                myConnection.Open();
                using (SqlCommand myCommand = new SqlCommand("svg_sp_getqueueuserid", myConnection))
                {
                    myCommand.CommandType = CommandType.StoredProcedure;

                    myCommand.Parameters.AddWithValue("@username", loc_username);
                    myCommand.Parameters[0].SqlDbType = SqlDbType.VarChar;
                    myCommand.Parameters[0].Size = 255;
                    myCommand.Parameters[0].Direction = ParameterDirection.Input;

                    // The value passed here is only a placeholder, because the direction is set to
                    // Output just below. After ExecuteNonQuery, Parameters[1].Value holds the id
                    // from the procedure.
                    myCommand.Parameters.AddWithValue("@userid", "");
                    myCommand.Parameters[1].SqlDbType = SqlDbType.Int;
                    myCommand.Parameters[1].Direction = ParameterDirection.Output;

                    myCommand.ExecuteNonQuery();

                    string useridtext = String.Format("{0}", myCommand.Parameters[1].Value);
                    HiddenField0D.Text = useridtext;
                    this.UpdatePanel4.Update();

                    tempuserid = Convert.ToInt64(useridtext);
                }//einde usk
            }//einde using
        }
        catch (Exception myException)
        {
            VGglobal.global_log_to_file("user", string.Format("Error in get_userid_special() {0} ", myException.Message), 1026, 0);
        }

        return tempuserid;
    }


    /// <summary>
    /// Reads HiddenField0D without any database call. It returns -1 when the field is empty or "0",
    /// 0 when the text is not a number, and the parsed id otherwise. Those values reach the queries
    /// above unchanged.
    /// </summary>
    long get_userid()
    {
        long tempuserid = -1;


        if ((HiddenField0D.Text.Length > 0) && (HiddenField0D.Text != "0"))
        {
            try
            {

                tempuserid = Convert.ToInt64(HiddenField0D.Text);
                VGglobal.global_log_to_file("user", string.Format("get_userid 2 returning {0}", tempuserid), 4, 4);
            }
            catch (Exception e)
            {
                tempuserid = 0;
                VGglobal.global_log_to_file("user", string.Format("Error in get_userid 2 {0}", e.Message), 4, 0);
            }
        }



        return tempuserid;
    }

    /// <summary>
    /// Runs its body only while Stati1 is empty, so the login is registered at most once per empty
    /// list. Outside dashboard mode it records the user id, username and client address. It has no
    /// try block, so a database error propagates to the caller before the list item is added.
    /// </summary>
    private void create_statuspulldown(bool dashboardmode)
    {
        if (Stati1.Items.Count == 0)
        {

            if (dashboardmode == false)
            {
                //first user-time register login-time
                string myConnectionString = VGglobal.get_registry_generalconnectionstring("user");
                using (SqlConnection myConnection = new SqlConnection(myConnectionString))
                {
                    myConnection.Open();
                    using (SqlCommand myCommand = new SqlCommand("svg_sp_registerlogin", myConnection))
                    {
                        myCommand.CommandType = CommandType.StoredProcedure;

                        myCommand.Parameters.AddWithValue("@userid", get_userid());
                        myCommand.Parameters[0].SqlDbType = SqlDbType.Int;
                        myCommand.Parameters[0].Direction = ParameterDirection.Input;


                        myCommand.Parameters.AddWithValue("@swyxusername", get_username());
                        myCommand.Parameters[1].SqlDbType = SqlDbType.VarChar;
                        myCommand.Parameters[1].Size = 50;
                        myCommand.Parameters[1].Direction = ParameterDirection.Input;


                        // REMOTE_ADDR is the client address as the web server sees it, sent as
                        // VarChar(50).
                        myCommand.Parameters.AddWithValue("@ipaddress", Convert.ToString(Request.ServerVariables["REMOTE_ADDR"]));
                        myCommand.Parameters[2].SqlDbType = SqlDbType.VarChar;
                        myCommand.Parameters[2].Size = 50;
                        myCommand.Parameters[2].Direction = ParameterDirection.Input;



                        myCommand.ExecuteNonQuery();
                    }
                }
            }


            //load in pulldown new status
            System.Web.UI.WebControls.ListItem newlistitem = new System.Web.UI.WebControls.ListItem();
            // Seeds the pulldown with a single fixed item, which also keeps the list non-empty so
            // this block does not run again.
            newlistitem.Text = "default 1";
            newlistitem.Value = "default 1";
            Stati1.Items.Add(newlistitem);
        }

    }

}
