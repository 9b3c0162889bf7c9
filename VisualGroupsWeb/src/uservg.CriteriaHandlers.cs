/*
 * Writes an agent's per-queue settings to the database when dynamically named buttons are clicked,
 * and builds a paged list of the user's queues with checkmark buttons inside UpdatePanel1. The
 * four click handlers share one pattern: the campaign id comes from subfuncinfo, a mode number
 * comes from the sender's ID after a five-character prefix, and the prefix chooses the stored
 * procedure and the offset added to the number. After the write, each handler reduces
 * HiddenFieldfunction modulo 1000, refreshes UpdatePanel4 and starts Timer1 at 100 ms.
 * get_statistics_details reads the queues, skips the first returned row, and renders a header row,
 * one page of queue rows chosen by the index held in wheelsum, and padding rows.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Net.Sockets;
using System.Data.SqlClient;
using System.Data;

public partial class uservg : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Handles ImageButtons whose ID is a five-character prefix followed by a number, such as
    /// gedr_3 or icod_1. gedr_ stores an inbound mode offset by 2000 and icod_ stores an agent
    /// notify value. Any other prefix with a numeric tail writes nothing but still runs the field
    /// reset and timer restart below.
    /// </summary>
    private void update_wachtenden(object sender, EventArgs e)
    {
        long userid = get_userid();

        String connectionstring = VGglobal.get_registry_generalconnectionstring("user");

        // The cast runs before the try, so a sender that is not an ImageButton throws an exception
        // that the catch below does not log.
        ImageButton imgb = (ImageButton)sender;

        try
        {
            // Empty or non-numeric text in subfuncinfo throws here. The catch below then logs it,
            // and nothing is written and the timer is not restarted.
            int campaignid = Convert.ToInt32(subfuncinfo.Text);

            // The suffix is parsed before the prefix is checked. An ID with a non-numeric tail, or
            // one shorter than five characters, therefore throws even if it would match neither
            // branch.
            int modenumber = Convert.ToInt32(imgb.ID.Substring(5));

            // Example: gedr_4 sends inboundmode 2004 for this user and campaign.
            if (imgb.ID.Substring(0, 5) == "gedr_")
            {
                String logtext = String.Format(" update_wachtenden gedr svg_sp_setuserinboundmode userid {0}  queuenameid {1} inboundmode {2}", userid, campaignid, modenumber + 2000);
                VGglobal.global_log_to_file("user", logtext, 1023, 4);
             
                using (SqlConnection con = new SqlConnection(connectionstring))
                {
                    con.Open();
                    using (SqlCommand mccm = new SqlCommand("svg_sp_setuserinboundmode", con))
                    {
                        mccm.CommandType = CommandType.StoredProcedure;

                        mccm.Parameters.AddWithValue("@userid", userid);
                        // AddWithValue infers the parameter type from the long userid. Setting
                        // SqlDbType to Int afterwards sends it as a 32-bit int.
                        mccm.Parameters[0].SqlDbType = System.Data.SqlDbType.Int; mccm.Parameters[0].Direction = System.Data.ParameterDirection.Input;

                        mccm.Parameters.AddWithValue("@queuenameid", campaignid);
                        mccm.Parameters[1].SqlDbType = System.Data.SqlDbType.Int; mccm.Parameters[1].Direction = System.Data.ParameterDirection.Input;

                        mccm.Parameters.AddWithValue("@inboundmode", modenumber + 2000);
                        mccm.Parameters[2].SqlDbType = System.Data.SqlDbType.Int; mccm.Parameters[2].Direction = System.Data.ParameterDirection.Input;

                        mccm.ExecuteNonQuery();
                    }
                }
            }
            // This is a separate if rather than else-if, but the two prefixes differ, so at most
            // one branch runs for a given ID.
            if (imgb.ID.Substring(0, 5) == "icod_")
            {
                String logtext = String.Format(" update_wachtenden icod svg_sp_setuserinboundmode userid {0}  queuenameid {1} inboundmode {2}", userid, campaignid, modenumber);
                VGglobal.global_log_to_file("user", logtext, 1024, 4);

                using (SqlConnection con = new SqlConnection(connectionstring))
                {
                    con.Open();
                    // The notify path sends modenumber unchanged, with no offset, and a fixed
                    // @item of 1. For example, icod_2 sends value 2 for item 1.
                    using (SqlCommand mccm = new SqlCommand("svg_sp_setagentnotifyvalue", con))
                    {
                        mccm.CommandType = CommandType.StoredProcedure;

                        mccm.Parameters.AddWithValue("@userid", userid);
                        mccm.Parameters[0].SqlDbType = System.Data.SqlDbType.Int; mccm.Parameters[0].Direction = System.Data.ParameterDirection.Input;

                        mccm.Parameters.AddWithValue("@campaignid", campaignid);
                        mccm.Parameters[1].SqlDbType = System.Data.SqlDbType.Int; mccm.Parameters[1].Direction = System.Data.ParameterDirection.Input;

                        mccm.Parameters.AddWithValue("@item", 1);
                        mccm.Parameters[2].SqlDbType = System.Data.SqlDbType.Int; mccm.Parameters[2].Direction = System.Data.ParameterDirection.Input;

                        mccm.Parameters.AddWithValue("@value", modenumber);
                        mccm.Parameters[3].SqlDbType = System.Data.SqlDbType.Int; mccm.Parameters[3].Direction = System.Data.ParameterDirection.Input;

                        mccm.ExecuteNonQuery();
                    }
                }
            }
            // This code runs after whichever branch ran, or after none. Keeping only the last
            // three digits turns 1012 into 12 and leaves values below 1000 unchanged. Non-numeric
            // text here also lands in the catch.
            int functionid = Convert.ToInt32(HiddenFieldfunction.Text);
            functionid = functionid % 1000;
            HiddenFieldfunction.Text = Convert.ToString(functionid);
            // Re-renders UpdatePanel4 in this partial postback, then arms Timer1 to tick after 100
            // ms.
            UpdatePanel4.Update();
            Timer1.Interval = 100;
            Timer1.Enabled = true;

        }
        catch (Exception f)
        {
            // The exception is logged with code 1058 and not rethrown. UpdatePanel4 is then not
            // refreshed and HiddenFieldfunction keeps its old value.
            String logtext = String.Format("error in update wachtenden {0} ", f.Message);
            VGglobal.global_log_to_file("user", logtext, 1058);
        }
    }

    /// <summary>
    /// Same flow as update_wachtenden, but for plain Buttons with prefixes bedr_ (inbound mode plus
    /// 2000) and bcod_ (notify value, item 1). It logs with codes 1025 and 1026 and reports errors
    /// as 1059.
    /// </summary>
    private void update_wachtenden_button(object sender, EventArgs e)
    {
        long userid = get_userid();

        String connectionstring = VGglobal.get_registry_generalconnectionstring("user");

        Button button = (Button)sender;

         try
        {
            int campaignid = Convert.ToInt32(subfuncinfo.Text);

            // As in the image-button handler, the numeric tail is parsed before the prefix test.
            // Bad IDs therefore reach the catch below.
            int modenumber = Convert.ToInt32(button.ID.Substring(5));  

              // Example: bedr_1 sends inboundmode 2001.
              if (button.ID.Substring(0, 5) == "bedr_")
            {
                String logtext = String.Format(" update_wachtenden_button bedr svg_sp_setuserinboundmode userid {0}  queuenameid {1} inboundmode {2}", userid, campaignid, modenumber + 2000);
                VGglobal.global_log_to_file("user", logtext, 1025, 4);
             
                using (SqlConnection con = new SqlConnection(connectionstring))
                {
                    con.Open();
                    using (SqlCommand mccm = new SqlCommand("svg_sp_setuserinboundmode", con))
                    {
                        mccm.CommandType = CommandType.StoredProcedure;

                        mccm.Parameters.AddWithValue("@userid", get_userid());
                        mccm.Parameters[0].SqlDbType = System.Data.SqlDbType.Int; mccm.Parameters[0].Direction = System.Data.ParameterDirection.Input;

                        mccm.Parameters.AddWithValue("@queuenameid", campaignid);
                        mccm.Parameters[1].SqlDbType = System.Data.SqlDbType.Int; mccm.Parameters[1].Direction = System.Data.ParameterDirection.Input;

                        mccm.Parameters.AddWithValue("@inboundmode", modenumber + 2000);
                        mccm.Parameters[2].SqlDbType = System.Data.SqlDbType.Int; mccm.Parameters[2].Direction = System.Data.ParameterDirection.Input;

                        mccm.ExecuteNonQuery();
                    }
                }
            }
            // Example: bcod_3 calls svg_sp_setagentnotifyvalue with item 1 and value 3.
            if (button.ID.Substring(0, 5) == "bcod_")
            {
                String logtext = String.Format(" update_wachtenden_button bcod svg_sp_setuserinboundmode userid {0}  queuenameid {1} inboundmode {2}", userid, campaignid, modenumber);
                VGglobal.global_log_to_file("user", logtext, 1026, 4);

                using (SqlConnection con = new SqlConnection(connectionstring))
                {
                    con.Open();
                    using (SqlCommand mccm = new SqlCommand("svg_sp_setagentnotifyvalue", con))
                    {
                        mccm.CommandType = CommandType.StoredProcedure;

                        mccm.Parameters.AddWithValue("@userid", get_userid());
                        mccm.Parameters[0].SqlDbType = System.Data.SqlDbType.Int; mccm.Parameters[0].Direction = System.Data.ParameterDirection.Input;

                        mccm.Parameters.AddWithValue("@campaignid", campaignid);
                        mccm.Parameters[1].SqlDbType = System.Data.SqlDbType.Int; mccm.Parameters[1].Direction = System.Data.ParameterDirection.Input;

                        mccm.Parameters.AddWithValue("@item", 1);
                        mccm.Parameters[2].SqlDbType = System.Data.SqlDbType.Int; mccm.Parameters[2].Direction = System.Data.ParameterDirection.Input;

                        mccm.Parameters.AddWithValue("@value", modenumber);
                        mccm.Parameters[3].SqlDbType = System.Data.SqlDbType.Int; mccm.Parameters[3].Direction = System.Data.ParameterDirection.Input;

                        mccm.ExecuteNonQuery();
                    }
                }
            }
            // The reset and timer restart run after a successful write and also when the prefix
            // matched neither branch.
            int functionid = Convert.ToInt32(HiddenFieldfunction.Text);
            functionid = functionid % 1000;
            HiddenFieldfunction.Text = Convert.ToString(functionid);
            UpdatePanel4.Update();
            Timer1.Interval = 100;
            Timer1.Enabled = true;

        }
        catch (Exception f)
        {
            String logtext = String.Format("error in update wachtenden {0} ", f.Message);
            VGglobal.global_log_to_file("user", logtext, 1059);
        }
    }

    /// <summary>
    /// Handles ImageButtons with the tijd_ prefix and stores the number offset by 3000 as the
    /// inbound mode. Errors are logged with code 1060.
    /// </summary>
    private void update_tijd(object sender, EventArgs e)
    {
        long userid = get_userid();

        String connectionstring = VGglobal.get_registry_generalconnectionstring("user");

        ImageButton imgb = (ImageButton)sender;

        try
        {
            int campaignid = Convert.ToInt32(subfuncinfo.Text);

            int modenumber = Convert.ToInt32(imgb.ID.Substring(5));

            // Zero is mapped to 5, so tijd_0 and tijd_5 both send 3005, while tijd_2 sends 3002.
            if( modenumber == 0 )     modenumber = 5;

            // This is the only prefix handled here. Any other numeric-tailed ID skips the write
            // but still resets the field and restarts the timer.
            if (imgb.ID.Substring(0, 5) == "tijd_")
            {
                String logtext = String.Format(" update_tijd tijd_ svg_sp_setuserinboundmode userid {0}  queuenameid {1} inboundmode {2}", userid, campaignid, modenumber + 3000);
                VGglobal.global_log_to_file("user", logtext, 1027, 4);

                using (SqlConnection con = new SqlConnection(connectionstring))
                {
                    con.Open();
                    using (SqlCommand mccm = new SqlCommand("svg_sp_setuserinboundmode", con))
                    {
                        mccm.CommandType = CommandType.StoredProcedure;

                        mccm.Parameters.AddWithValue("@userid", get_userid());
                        mccm.Parameters[0].SqlDbType = System.Data.SqlDbType.Int; mccm.Parameters[0].Direction = System.Data.ParameterDirection.Input;

                        mccm.Parameters.AddWithValue("@queuenameid", campaignid);
                        mccm.Parameters[1].SqlDbType = System.Data.SqlDbType.Int; mccm.Parameters[1].Direction = System.Data.ParameterDirection.Input;

                        mccm.Parameters.AddWithValue("@inboundmode", modenumber + 3000);
                        mccm.Parameters[2].SqlDbType = System.Data.SqlDbType.Int; mccm.Parameters[2].Direction = System.Data.ParameterDirection.Input;

                        mccm.ExecuteNonQuery();
                    }
                }

            }
            // Same reset as the other handlers: 2007 becomes 7, and then UpdatePanel4 is refreshed
            // and Timer1 fires after 100 ms.
            int functionid = Convert.ToInt32(HiddenFieldfunction.Text);
            functionid = functionid % 1000;
            HiddenFieldfunction.Text = Convert.ToString(functionid);
            UpdatePanel4.Update();
            Timer1.Interval = 100;
            Timer1.Enabled = true;

        }
        catch (Exception f)
        {
            String logtext = String.Format("error in update wachtenden {0} ", f.Message);
            VGglobal.global_log_to_file("user", logtext, 1060);
        }
    }

    /// <summary>
    /// Plain Button counterpart of update_tijd for the bijd_ prefix, with the same zero-to-5
    /// mapping and 3000 offset. Errors are logged with code 1061.
    /// </summary>
    private void update_tijd_button(object sender, EventArgs e)
    {
        long userid = get_userid();

        String connectionstring = VGglobal.get_registry_generalconnectionstring("user");

        Button button = (Button)sender;

        try
        {
            int campaignid = Convert.ToInt32(subfuncinfo.Text);

            int modenumber = Convert.ToInt32(button.ID.Substring(5));

            // Example: bijd_0 sends inboundmode 3005.
            if (modenumber == 0) modenumber = 5;

            if (button.ID.Substring(0, 5) == "bijd_")
            {
                String logtext = String.Format(" update_tijd_button bijd_ svg_sp_setuserinboundmode userid {0}  queuenameid {1} inboundmode {2}", userid, campaignid, modenumber + 3000);
                VGglobal.global_log_to_file("user", logtext, 1027, 4);

                using (SqlConnection con = new SqlConnection(connectionstring))
                {
                    con.Open();
                    using (SqlCommand mccm = new SqlCommand("svg_sp_setuserinboundmode", con))
                    {
                        mccm.CommandType = CommandType.StoredProcedure;

                        mccm.Parameters.AddWithValue("@userid", userid);
                        mccm.Parameters[0].SqlDbType = System.Data.SqlDbType.Int; mccm.Parameters[0].Direction = System.Data.ParameterDirection.Input;

                        mccm.Parameters.AddWithValue("@queuenameid", campaignid);
                        mccm.Parameters[1].SqlDbType = System.Data.SqlDbType.Int; mccm.Parameters[1].Direction = System.Data.ParameterDirection.Input;

                        mccm.Parameters.AddWithValue("@inboundmode", modenumber + 3000);
                        mccm.Parameters[2].SqlDbType = System.Data.SqlDbType.Int; mccm.Parameters[2].Direction = System.Data.ParameterDirection.Input;

                        mccm.ExecuteNonQuery();
                    }
                }

            }
            int functionid = Convert.ToInt32(HiddenFieldfunction.Text);
            functionid = functionid % 1000;
            HiddenFieldfunction.Text = Convert.ToString(functionid);
            UpdatePanel4.Update();
            Timer1.Interval = 100;
            Timer1.Enabled = true;

        }
        catch (Exception f)
        {
            String logtext = String.Format("error in update wachtenden {0} ", f.Message);
            VGglobal.global_log_to_file("user", logtext, 1061);
        }
    }

    /// <summary>
    /// Builds the queue list in UpdatePanel1. It loads the queues, adds a header row whose
    /// checkmark reflects whether every queue is visible, shows one page of rows and pads the page
    /// to a fixed row count with create_empty_longrows.
    /// </summary>
    public void get_statistics_details()
    {
        // These defaults are overwritten before use, once the queue count and the page index are
        // known.
        int start = 0;
        int end = 6;
        // Starts true and is cleared by any listed queue whose column 10 is null or zero. An empty
        // list therefore leaves it true.
        bool hasvink = true;
        String connectionstring = VGglobal.get_registry_generalconnectionstring("user");

        String logtext = "Start routine server:";

        int number_rows = 7;
        try
        {
            // A missing rows parameter gives Convert.ToInt32(null), which returns 0, and the floor
            // below raises it to 7. Non-numeric text falls to the catch, which also uses 7.
            number_rows = Convert.ToInt32(Request.QueryString["rows"]);
        }
        catch (Exception)
        {
            number_rows = 7;
        }
        // Larger values are kept, so ?rows=10 shows ten rows per page.
        if (number_rows < 7)   number_rows = 7;

        try
        {
            List<SCREENQUEUE> myqueue = new List<SCREENQUEUE>();
            SCREENQUEUE add_queue;

            // Loading, rendering and paging share one try. Any failure is logged with code 1063,
            // and the controls added so far stay in the panel.
            using (SqlConnection con = new SqlConnection(connectionstring))
            {
                con.Open();

                using (SqlCommand mccm = new SqlCommand("svg_sp_getqueuesforusers", con))
                {
                    mccm.CommandType = CommandType.StoredProcedure;

                    mccm.Parameters.AddWithValue("@userid", get_userid());
                    mccm.Parameters[0].SqlDbType = System.Data.SqlDbType.Int; mccm.Parameters[0].Direction = System.Data.ParameterDirection.Input;

                    SqlDataReader MyReader = mccm.ExecuteReader();
                    // The first Read is tested before the do-while. An empty result set leaves
                    // myqueue empty, so the header and padding rows still render.
                    if (MyReader.Read())
                    {
                        myqueue.Clear();
                        logtext = String.Empty;
                        int cntr = 0;
                        do
                        {
                           // The first returned row is skipped and its columns are never read. For
                           // example, five rows from the procedure yield four queues.
                           if (cntr > 0)
                           {
                               {
                                   // Resets the struct so fields not set below do not carry over
                                   // from the previous row.
                                   add_queue = default(SCREENQUEUE);
                                   if (MyReader.IsDBNull(0)) add_queue.campaignid = 0; else add_queue.campaignid = MyReader.GetInt32(0);
                                   if (MyReader.IsDBNull(1)) add_queue.campaignname = String.Empty; else add_queue.campaignname = MyReader.GetString(1);

                                   // Column 10 null or 0 hides the queue and clears hasvink. Any
                                   // other integer marks it visible.
                                   if (MyReader.IsDBNull(10)) { add_queue.visible = false; hasvink = false; }
                                   else if (MyReader.GetInt32(10) == 0) { add_queue.visible = false; hasvink = false; }
                                   else add_queue.visible = true;

                                   // Column 12 holds the colour as a single integer, with null
                                   // read as 0.
                                   if (MyReader.IsDBNull(12)) add_queue.rgbcolor = 0;
                                   else add_queue.rgbcolor = MyReader.GetInt32(12);

                                   myqueue.Add(add_queue);
                               }
                           }
                           cntr++; 
                        }
                        while (MyReader.Read());
                    }
                }
            }

            // Header row: a blank label, a button labelled get_tekst(23) and a checkmark
            // ImageButton. Both buttons use id 0 in place of a campaign id.
            Label lb = new Label();
            lb.Text = "";
            lb.EnableViewState = false;
            lb.CssClass = "leftblock , colorwhitel , height18 , padwidthtotalinit , backcolordarkgreen";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(lb);

            Button lb2 = new Button();
            lb2.Text = get_tekst(23);
            lb2.EnableViewState = false;
            lb2.CssClass = "leftblock , colorwhitel , height18 , padwidthtotal , backcolordarkgreen";
            // Dynamically added controls raise their Click handlers on postback only if they are
            // created again with the same ID. The IDs therefore embed the campaign id, or 0 here.
            lb2.ID = "potstati_" + "0";
            lb2.Click += new EventHandler(update_queue_dashboard_button);
            UpdatePanel1.ContentTemplateContainer.Controls.Add(lb2);

            ImageButton ib = new ImageButton();
            // Shows the off checkmark as soon as one queue is hidden, and the on checkmark only
            // when all queues are visible or none were read.
            if (hasvink == false) ib.ImageUrl = "images\\Vink_UIT_500.png";
            else ib.ImageUrl = "images\\Vink_AAN_500.png";
            ib.CssClass = "leftblock , colorwhitel , height18 , padwidthtotalvinkje , backcolordarkgreen";
            ib.ID = "totstati_" + "0";
            ib.Click += new ImageClickEventHandler(update_queue_dashboard);
            UpdatePanel1.ContentTemplateContainer.Controls.Add(ib);

            // The zero-size bothblock panels end a row. pnl1 is a separate band placed between the
            // header and the queue rows.
            Panel pnl0 = new Panel();
            pnl0.CssClass = "bothblock , height0 , width0";
            pnl0.EnableViewState = false;
            UpdatePanel1.ContentTemplateContainer.Controls.Add(pnl0);

            Panel pnl1 = new Panel();
            pnl1.CssClass = "normalblock , height9 , width72, backcolorredeven ";
            pnl1.EnableViewState = false;
            UpdatePanel1.ContentTemplateContainer.Controls.Add(pnl1);

            Panel pnl2 = new Panel();
            pnl2.CssClass = "bothblock , height0 , width0";
            pnl2.EnableViewState = false;
            UpdatePanel1.ContentTemplateContainer.Controls.Add(pnl2);

            start = 0;
            // The default is the first page. 10 queues with 7 rows give end 6, 4 queues give end
            // 3, and 0 queues give end -1, which skips the loop below.
            end = myqueue.Count > number_rows ? number_rows - 1 : myqueue.Count - 1;
            int calc_total_rows = myqueue.Count;
            // When all queues fit on one page, the stored page index is cleared so later paging
            // starts from the first page.
            if (calc_total_rows <= number_rows) wheelsum.Text = "";
            else if (wheelsum.Text.Length > 0)
            {
                try
                {
                    // wheelsum holds the zero-based page index between postbacks. Non-numeric text
                    // lands in the empty catch and leaves the first-page range in place.
                    int pageindex = Convert.ToInt32(wheelsum.Text);
                    // An index at or past the end is pulled back to the last page. For example, 20
                    // queues with 7 rows and an index of 3: 20 < 21, so the index becomes 19 / 7 =
                    // 2 and shows queues 14 to 19.
                    if (calc_total_rows <= pageindex * number_rows)
                    {
                        pageindex = (calc_total_rows - 1) / number_rows;
                        wheelsum.Text = Convert.ToString(pageindex);
                        start = pageindex * number_rows;
                        end = myqueue.Count - 1;
                    }
                    else
                    {
                        // In-range index: page 1 with 7 rows and 20 queues gives start 7 and end
                        // 13.
                        start = pageindex * number_rows;
                        end = start + number_rows - 1;
                        // Stops end at the last queue, so a partial final page does not index past
                        // the list.
                        if (end >= myqueue.Count) end = myqueue.Count - 1;
                    }
                }
                catch (Exception) { }
            }

            for (int cnt = start; cnt <= end; cnt++)
            {
                System.Drawing.Color rowcolor;
                // The integer packs the colour as decimal RRRGGGBBB. For example, 255128000 gives
                // red 255, green 128 and blue 0. Rows for which check_rgb returns false are drawn
                // black.
                if (check_rgb(myqueue[cnt].rgbcolor))  rowcolor = System.Drawing.Color.FromArgb((myqueue[cnt].rgbcolor / 1000000), (myqueue[cnt].rgbcolor % 1000000) / 1000, (myqueue[cnt].rgbcolor % 1000));
                else rowcolor = System.Drawing.Color.FromArgb(0, 0, 0);

                Label lb0 = new Label();
                lb0.Text = "";
                lb0.EnableViewState = false;
                lb0.CssClass = "leftblock , colorwhitel , height18 , padwidthtotalinit ";
                lb0.BackColor = rowcolor;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(lb0);

                Button lb3 = new Button();
                lb3.Text = myqueue[cnt].campaignname;
                lb3.EnableViewState = false;
                lb3.CssClass = "leftblock , colorwhitel , height18 , padwidthtotal ";
                lb3.BackColor = rowcolor;
                // The row button and its checkmark carry the same campaign id in their IDs and
                // share the same click handlers as the header row.
                lb3.ID = "potstati_" + Convert.ToString(myqueue[cnt].campaignid);
                lb3.Click += new EventHandler(update_queue_dashboard_button);
                UpdatePanel1.ContentTemplateContainer.Controls.Add(lb3);

                ImageButton ib2 = new ImageButton();
                // Each row's checkmark follows its own visible flag, read from column 10.
                if (myqueue[cnt].visible == true) ib2.ImageUrl = "images\\Vink_AAN_500.png";
                else ib2.ImageUrl = "images\\Vink_UIT_500.png";
                ib2.ID = "totstati_" + Convert.ToString(myqueue[cnt].campaignid);
                ib2.CssClass = "leftblock , colorwhitel , height18 , padwidthtotalvinkje ";
                ib2.BackColor = rowcolor;
                ib2.Click += new ImageClickEventHandler(update_queue_dashboard);
                UpdatePanel1.ContentTemplateContainer.Controls.Add(ib2);

                Panel pnl00 = new Panel();
                pnl00.CssClass = "bothblock , height0 , width0";
                pnl00.EnableViewState = false;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(pnl00);
            }
            // Pads the page to number_rows rows. With 4 queues and 7 rows, 3 empty rows are added.
            // When paging, the count is number_rows minus the rows shown: the last page 14 to 19
            // shows 6 rows, so 1 empty row is added. The two flags tell whether queues exist
            // before start and after end.
            if (myqueue.Count <= number_rows) create_empty_longrows((number_rows - myqueue.Count), false, false, -1, true, number_rows);
            else create_empty_longrows((number_rows - 1 - (end - start)), (start > 0), (end < myqueue.Count - 1), -1, true, number_rows);
        }
        catch (Exception f) {

            logtext = String.Format("Error in statistics details: {0}", f.Message);
            VGglobal.global_log_to_file("user", logtext, 1063);
        }
        // This call is outside the try, so the panel is refreshed even when building the list
        // failed partway.
        UpdatePanel1.Update();
    }
}
