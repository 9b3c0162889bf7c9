/*
 * Builds two paged lists of the user's queues inside UpdatePanel1, and handles clicks on the first
 * list. One list is for preferences and the other holds missed-call tick boxes. Both builders call
 * the same stored procedure with the user id, skip its first result row and turn the remaining
 * rows into SCREENQUEUE entries. They then add a header row, one row of controls per queue on the
 * current page, and filler rows through create_empty_longrows. The page index is carried between
 * requests in wheelsum.Text, and the page height comes from the rows query string, never below
 * seven.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient ;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.IO.Ports ;
using System.Drawing ;

public partial class uservg : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{

    /// <summary>
    /// Renders the preference list: a header row, up to rows queue rows for the current page, then
    /// filler rows; on any exception it logs code 1034 and keeps whatever controls were already
    /// added.
    /// </summary>
    public void get_voorkeur_details()
    {

        // Set once any queue either allows users to change preferences or has null in column 14;
        // it decides whether the header icon gets an image and a click handler.
        Boolean FoundVisible = false;
        string sql_connection_string = VGglobal.get_registry_generalconnectionstring("user");

        int rows = 7;
        try
        {
            // A missing rows key makes Convert.ToInt32 return 0, which the floor below lifts to 7;
            // a non-numeric value throws and the catch also falls back to 7.
            rows = Convert.ToInt32(Request.QueryString["rows"]);
        }
        catch (Exception)
        {
            rows = 7;
        }
        if (rows < 7) rows = 7;
        int startpos = 0;
        // startpos and endpos are inclusive list indexes of the window to draw, so 7 rows gives
        // 0..6.
        int endpos = rows - 1;

        try
        {
            List<SCREENQUEUE> _screenqueue = new List<SCREENQUEUE>();
            using (SqlConnection con = new SqlConnection(sql_connection_string))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand("svg_sp_getqueuesforusers", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@userid", get_userid());
                    cmd.Parameters[0].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[0].Direction = ParameterDirection.Input;
                    // The reader is closed when the using blocks dispose the connection; rows are
                    // read with one Read before the loop and do/while after, so the first row is
                    // counted too.
                    SqlDataReader sqlResult = cmd.ExecuteReader();
                    if (sqlResult.Read())
                    {
                        _screenqueue.Clear();

                        int count = 0;

                        do
                        {
                            // Only the first result row has count 0; it is read but never added,
                            // so a result with a single row leaves the list empty.
                            if (count > 0)
                            {
                                SCREENQUEUE my_screenqueue = new SCREENQUEUE();
                                if (sqlResult.IsDBNull(0)) my_screenqueue.campaignid = 0; else my_screenqueue.campaignid = sqlResult.GetInt32(0);
                                if (sqlResult.IsDBNull(1)) my_screenqueue.campaignname = string.Empty; else my_screenqueue.campaignname = sqlResult.GetString(1);
                                // Column 2 is read by parity: an odd value hides the queue and an
                                // even value shows it, so 3 is hidden and 4 is visible; null
                                // counts as hidden.
                                if (sqlResult.IsDBNull(2)) my_screenqueue.visible = false; else if ((sqlResult.GetInt32(2) % 2) == 1) my_screenqueue.visible = false; else my_screenqueue.visible = true;
                                if (sqlResult.IsDBNull(12)) my_screenqueue.rgbcolor = 0; else my_screenqueue.rgbcolor = sqlResult.GetInt32(12);
                                // A null in column 14 is treated as permission to change
                                // preferences.
                                if (sqlResult.IsDBNull(14))
                                {
                                    my_screenqueue.allowuserstochangepreferences = true;
                                    FoundVisible = true;
                                }
                                else
                                {
                                    my_screenqueue.allowuserstochangepreferences = sqlResult.GetBoolean(14);
                                    if (my_screenqueue.allowuserstochangepreferences) FoundVisible = true;
                                }
                                _screenqueue.Add(my_screenqueue);
                            }
                            count += 1;
                        }
                        while (sqlResult.Read());
                    }

                }
            }

            // With no queues, only a header row is built, with no click handlers on it, and then a
            // full page of filler rows; the method returns here.
            if (_screenqueue.Count == 0)
            {
                Label Spotstatuslabel = new Label();
                Spotstatuslabel.Text = "";
                Spotstatuslabel.EnableViewState = false;
                Spotstatuslabel.CssClass = "leftblock , colorwhitel , height18 , padwidthtotalinit , backcolordarkgreen";
                UpdatePanel1.ContentTemplateContainer.Controls.Add(Spotstatuslabel);

                Button ButtonSpotstatus = new Button();
                ButtonSpotstatus.Text = get_tekst(23);
                // Every control ID here is a nine-character prefix plus a number; the click
                // handlers take the text after the ninth character, and the header always uses 0.
                ButtonSpotstatus.ID = "ppuqueue_" + Convert.ToString(0);
                ButtonSpotstatus.EnableViewState = false;
                ButtonSpotstatus.CssClass = "leftblock , colorwhitel , height18 , padwidthtotal , backcolordarkgreen";

                UpdatePanel1.ContentTemplateContainer.Controls.Add(ButtonSpotstatus);

                ImageButton openicon = new ImageButton();
                openicon.ImageUrl = "";
                openicon.CssClass = "leftblock , colorwhitel , height18 , padwidthtotalvinkje , backcolordarkgreen";
                openicon.ID = "tpuqueue_" + Convert.ToString(0);

                UpdatePanel1.ContentTemplateContainer.Controls.Add(openicon);

                Panel breaker = new Panel();
                breaker.CssClass = "bothblock , height0 , width0";
                breaker.EnableViewState = false;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(breaker);

                // The count is 0, so rows filler rows are requested, with both boolean flags
                // false.
                create_empty_longrows((rows- _screenqueue.Count), false, false, -1, true , rows);

                return;

            }

            // first row
            Label Spotstatuslabel2 = new Label();
            Spotstatuslabel2.Text = "";
            Spotstatuslabel2.EnableViewState = false;
            Spotstatuslabel2.CssClass = "leftblock , colorwhitel , height18 , padwidthtotalinit , backcolordarkgreen";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(Spotstatuslabel2);

            Button ButtonSpotstatus2 = new Button();
            ButtonSpotstatus2.Text = get_tekst(23);
            ButtonSpotstatus2.ID = "ppuqueue_" + Convert.ToString(0);
            ButtonSpotstatus2.EnableViewState = false;
            ButtonSpotstatus2.CssClass = "leftblock , colorwhitel , height18 , padwidthtotal , backcolordarkgreen";
            // Clicking the header button runs the same handler as the row buttons, which writes
            // its suffix 0 into wheelsum.
            ButtonSpotstatus2.Click += new EventHandler(update_voorkeur_button);
            UpdatePanel1.ContentTemplateContainer.Controls.Add(ButtonSpotstatus2);

            ImageButton openicon2 = new ImageButton();
            if (FoundVisible) openicon2.ImageUrl = "images\\Streepjes_WIT_500.png"; else openicon2.ImageUrl = "";
            openicon2.CssClass = "leftblock , colorwhitel , height18 , padwidthtotalstreepje , backcolordarkgreen";
            openicon2.ID = "tpuqueue_" + Convert.ToString(0);
            // The header icon is only clickable when FoundVisible is set; otherwise it has no
            // image and no handler.
            if (FoundVisible) openicon2.Click += new ImageClickEventHandler(update_voorkeur);
            UpdatePanel1.ContentTemplateContainer.Controls.Add(openicon2);

            Panel breaker2 = new Panel();
            breaker2.CssClass = "bothblock , height0 , width0";
            breaker2.EnableViewState = false;
            UpdatePanel1.ContentTemplateContainer.Controls.Add(breaker2);

            // A thin spacer panel that separates the header from the queue rows.
            Panel NormalPanel = new Panel();
            NormalPanel.CssClass = "normalblock , height9 , width72, backcolorredeven ";
            NormalPanel.EnableViewState = false;
            UpdatePanel1.ContentTemplateContainer.Controls.Add(NormalPanel);

            Panel breaker3 = new Panel();
            breaker3.CssClass = "bothblock , height0 , width0";
            breaker3.EnableViewState = false;
            UpdatePanel1.ContentTemplateContainer.Controls.Add(breaker3);


            startpos = 0;
            // Default window is the first page: 20 queues with 7 rows shows indexes 0..6, while 4
            // queues shows 0..3.
            if ((_screenqueue.Count) > rows)
                endpos = rows-1;
            else
                endpos = (_screenqueue.Count) - 1;

            int sumrows = _screenqueue.Count;
            // When all queues fit on one page, the stored page index is cleared so the next
            // request also starts at page 0.
            if (sumrows <= rows)
                wheelsum.Text = "";
            else if (wheelsum.Text.Length > 0)
            {
                // A non-numeric wheelsum throws here; the empty catch keeps the first-page window
                // and leaves wheelsum as it was.
                try
                {
                    int pageindex = Convert.ToInt32(wheelsum.Text);
                    // If the stored page starts at or past the end, it is moved to the last page. For
                    // example, 20 queues with 7 rows gives page (20-1)/7 = 2, which shows entries
                    // 14..19.
                    if (sumrows <= (pageindex * rows))
                    {
                        pageindex = (sumrows - 1) / rows;
                        wheelsum.Text = Convert.ToString(pageindex);

                        startpos = pageindex * rows;
                        endpos = _screenqueue.Count - 1;

                    }
                    else
                    {
                        // A page inside the list starts at pageindex * rows, so page 1 with 7 rows
                        // covers 7..13, with endpos cut back to the last index when the list is
                        // shorter.
                        startpos = pageindex * rows;
                        endpos = startpos + rows - 1;
                        if (endpos >= _screenqueue.Count) endpos = _screenqueue.Count - 1;
                    }

                }
                catch (Exception)
                {
                }
            }
            for (int i = startpos; i <= endpos; i++)
            {
                Color rowcolor = Color.FromArgb(0, 0, 0);
                // rgbcolor holds the colour as a decimal RRRGGGBBB number, so 255128000 gives red
                // 255, green 128, blue 0; it is only applied when check_rgb accepts it, otherwise
                // the row stays black.
                if (check_rgb(_screenqueue[i].rgbcolor)) rowcolor = Color.FromArgb(_screenqueue[i].rgbcolor / 1000000, _screenqueue[i].rgbcolor % 1000000 / 1000, _screenqueue[i].rgbcolor % 1000);

                Label Spotstatuslabel = new Label();
                Spotstatuslabel.Text = "";
                Spotstatuslabel.EnableViewState = false;
                Spotstatuslabel.CssClass = "leftblock , colorwhitel , height18 , padwidthtotalinit ";
                Spotstatuslabel.BackColor = rowcolor;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(Spotstatuslabel);

                Button ButtonSpotstatus = new Button();
                ButtonSpotstatus.Text = _screenqueue[i].campaignname;
                // Row IDs use the list position plus one, so they run from 1 while the header is
                // 0. Because these controls are rebuilt on every request, the same IDs must be
                // produced again on postback for the Click events to reach their handlers.
                ButtonSpotstatus.ID = "ppuqueue_" + Convert.ToString(i + 1);
                ButtonSpotstatus.EnableViewState = false;
                ButtonSpotstatus.CssClass = "leftblock , colorwhitel , height18 , padwidthtotal";
                ButtonSpotstatus.BackColor = rowcolor;
                ButtonSpotstatus.Click += new EventHandler(update_voorkeur_button);
                UpdatePanel1.ContentTemplateContainer.Controls.Add(ButtonSpotstatus);


                ImageButton openicon = new ImageButton();
                if (_screenqueue[i].visible) openicon.ImageUrl = "images\\Vink_AAN_500.png"; else openicon.ImageUrl = "images\\Vink_UIT_500.png";
                if (_screenqueue[i].allowuserstochangepreferences) openicon.ImageUrl = "images\\Streepjes_WIT_500.png"; else openicon.ImageUrl = "images\\Streepjes_WIT_500.png";

                openicon.ID = "tpuqueue_" + Convert.ToString(i + 1);
                openicon.CssClass = "leftblock , colorwhitel , height18 , padwidthtotalstreepje";
                openicon.BackColor = rowcolor;
                openicon.Click += new ImageClickEventHandler(update_voorkeur);
                UpdatePanel1.ContentTemplateContainer.Controls.Add(openicon);

                Panel breaker = new Panel();
                breaker.CssClass = "bothblock , height0 , width0";
                breaker.EnableViewState = false;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(breaker);

            }


            // Filler rows bring the page up to rows lines. With 4 queues and 7 rows, 3 are added.
            // With 20 queues on page 2 showing 14..19, 7-1-5 = 1 is added. The two flags then tell
            // whether entries exist before (true) and after (false) the window.
            if (_screenqueue.Count <= rows)
                create_empty_longrows(rows - _screenqueue.Count, false, false, -1, true , rows);
            else
                create_empty_longrows(rows - 1 - (endpos - startpos), (startpos > 0), (endpos < (_screenqueue.Count - 1)), -1, true , rows);
        
        }
        catch (Exception ex)
        {
            VGglobal.global_log_to_file("user", string.Format("Error in get_voorkeur_details {0}", ex.Message), 1034, 0);
        }
        // Reached after a normal build and after a logged error; the empty-list path returns
        // before this line.
        UpdatePanel1.Update();

    }

    /// <summary>
    /// Click handler for the preference icons. It records the chosen suffix in wheelsum, sets
    /// Voorkeurchoice to "1" and clears wheel, then lets Timer1 pick up the change.
    /// </summary>
    private void update_voorkeur(object sender, System.EventArgs e)
    {

        ImageButton ti = (ImageButton)sender;

        try
        {
            if (ti.ID.Length > 9)
            {
                // Parsing the suffix throws for a non-numeric tail, which jumps to the catch
                // before any field is set; an ID of nine characters or less skips this check.
                Int32 to = Convert.ToInt32(ti.ID.Substring(9));
            }
            Voorkeurchoice.Text = "1";
            // The suffix is stored as text, so tpuqueue_3 writes "3"; the list builders later read
            // wheelsum as a page index.
            wheelsum.Text = ti.ID.Substring(9);
            wheel.Text = "";
            UpdatePanel1.Update();

        }
        catch (Exception ex)
        {
            VGglobal.global_log_to_file("user", ex.Message, 1067, 0);
        }
        // Set outside the try, so the timer is armed to fire after 100 ms even when the handler
        // logged an error.
        Timer1.Interval = 100;
        Timer1.Enabled = true;
    }

    /// <summary>
    /// Same steps as update_voorkeur but for the name buttons; only the sender type and log code
    /// 1068 differ.
    /// </summary>
    private void update_voorkeur_button(object sender, System.EventArgs e)
    {

        Button ti = (Button)sender;
 
        try
        {
            if (ti.ID.Length > 9)
            {
                Int32 to = Convert.ToInt32(ti.ID.Substring(9));
            }
            Voorkeurchoice.Text = "1";
            wheelsum.Text = ti.ID.Substring(9);
            wheel.Text = "";
            UpdatePanel1.Update();

        }
        catch (Exception ex)
        {
            VGglobal.global_log_to_file("user", ex.Message, 1068, 0);
        }
        Timer1.Interval = 100;
        Timer1.Enabled = true;
    }

    /// <summary>
    /// Clears the choice, the stored page and wheel together, then arms Timer1 the same way as the
    /// other handlers; errors are logged with code 1069.
    /// </summary>
    private void update_voorkeur_leeg(object sender, System.EventArgs e)
    {

        try
        {
            Voorkeurchoice.Text = "";
            wheelsum.Text = "";
            wheel.Text = "";
            UpdatePanel1.Update();

        }
        catch (Exception ex)
        {
            VGglobal.global_log_to_file("user", ex.Message, 1069, 0);
        }
        Timer1.Interval = 100;
        Timer1.Enabled = true;
    }


    /// <summary>
    /// Renders the missed-call list from the same stored procedure. Ticks come from column 11, and
    /// control IDs carry the campaign id instead of the list position. Errors are logged with code
    /// 1091.
    /// </summary>
    public void get_gemist_details()
    {

        // Starts true and is cleared by any queue that is not ticked, so the header tick shows on
        // only when every queue is ticked, and also when the list is empty.
        Boolean FoundVisible = true;
        // Replaced by an empty string once the first row is read and by the error text in the
        // catch; it is only logged from the catch.
        string _status = "Start routine server:";
        string sql_connection_string = VGglobal.get_registry_generalconnectionstring("user");

        int rows = 7;
        try
        {
            rows = Convert.ToInt32(Request.QueryString["rows"]);
        }
        catch (Exception)
        {
            rows = 7;
        }
        if (rows < 7) rows = 7;
        int startpos = 0;
        int endpos = rows - 1;

        try
        {
            List<SCREENQUEUE> _screenqueue = new List<SCREENQUEUE>();
            using (SqlConnection con = new SqlConnection(sql_connection_string))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand("svg_sp_getqueuesforusers", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@userid", get_userid());
                    cmd.Parameters[0].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[0].Direction = ParameterDirection.Input;
                    SqlDataReader sqlResult = cmd.ExecuteReader();
                    if (sqlResult.Read())
                    {
                        _screenqueue.Clear();
                        _status = string.Empty;

                        int count = 0;

                        do
                        {
                            if (count > 0)
                            {
                                SCREENQUEUE my_screenqueue = new SCREENQUEUE();
                                if (sqlResult.IsDBNull(0)) my_screenqueue.campaignid = 0; else my_screenqueue.campaignid = sqlResult.GetInt32(0);
                                if (sqlResult.IsDBNull(1)) my_screenqueue.campaignname = string.Empty; else my_screenqueue.campaignname = sqlResult.GetString(1);
                                // Column 11 null or 0 leaves the queue unticked; any other value,
                                // such as 2, ticks it.
                                if (sqlResult.IsDBNull(11))
                                {
                                    my_screenqueue.visible = false;
                                    FoundVisible = false;
                                }
                                else if (sqlResult.GetInt32(11) == 0)
                                {
                                    my_screenqueue.visible = false;
                                    FoundVisible = false;
                                }
                                else my_screenqueue.visible = true;
                                if (sqlResult.IsDBNull(12)) my_screenqueue.rgbcolor = 0; else my_screenqueue.rgbcolor = sqlResult.GetInt32(12);
                                _screenqueue.Add(my_screenqueue);
                            }
                            count += 1;
                        }
                        while (sqlResult.Read());
                    }

                }
            }

            // first row
            Label Spotstatuslabel2 = new Label();
            Spotstatuslabel2.Text = "";
            Spotstatuslabel2.EnableViewState = false;
            Spotstatuslabel2.CssClass = "leftblock , colorwhitel , height18 , padwidthtotalinit , backcolordarkgreen";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(Spotstatuslabel2);

            // There is no separate empty-list branch here: with no queues the header is still
            // wired, endpos becomes -1, the loop is skipped and a full page of filler rows
            // follows.
            Button ButtonSpotstatus2 = new Button();
            ButtonSpotstatus2.Text = get_tekst(23);
            ButtonSpotstatus2.EnableViewState = false;
            ButtonSpotstatus2.CssClass = "leftblock , colorwhitel , height18 , padwidthtotal , backcolordarkgreen";
            // The header uses suffix 0, while the rows below use their campaign id, so the handler
            // sees which campaign was clicked rather than a position.
            ButtonSpotstatus2.ID = "potstati_" + Convert.ToString(0);
            ButtonSpotstatus2.Click += new EventHandler(update_queue_missedcalls_button);
            UpdatePanel1.ContentTemplateContainer.Controls.Add(ButtonSpotstatus2);

            ImageButton alltickbox = new ImageButton();
            if (!FoundVisible) alltickbox.ImageUrl = "images\\Vink_UIT_500.png"; else alltickbox.ImageUrl = "images\\Vink_AAN_500.png";

            alltickbox.CssClass = "leftblock , colorwhitel , height18 , padwidthtotalvinkje , backcolordarkgreen";
            alltickbox.ID = "totstati_" + Convert.ToString(0);
            // The header tick goes to the same handler as the row ticks; only its ID suffix 0
            // tells them apart.
            alltickbox.Click += new ImageClickEventHandler(update_queue_missedcalls);
            UpdatePanel1.ContentTemplateContainer.Controls.Add(alltickbox);

            Panel breaker2 = new Panel();
            breaker2.CssClass = "bothblock , height0 , width0";
            breaker2.EnableViewState = false;
            UpdatePanel1.ContentTemplateContainer.Controls.Add(breaker2);

            Panel NormalPanel = new Panel();
            NormalPanel.CssClass = "normalblock , height9 , width72, backcolorredeven ";
            NormalPanel.EnableViewState = false;
            UpdatePanel1.ContentTemplateContainer.Controls.Add(NormalPanel);

            Panel breaker3 = new Panel();
            breaker3.CssClass = "bothblock , height0 , width0";
            breaker3.EnableViewState = false;
            UpdatePanel1.ContentTemplateContainer.Controls.Add(breaker3);


            startpos = 0;
            if ((_screenqueue.Count) > rows)
                endpos = rows - 1;
            else
                endpos = (_screenqueue.Count) - 1;

            int sumrows = _screenqueue.Count;
            if (sumrows <= rows)
                wheelsum.Text = "";
            else if (wheelsum.Text.Length > 0)
            {
                try
                {
                    int pageindex = Convert.ToInt32(wheelsum.Text);
                    // Same clamping as the preference list: with 30 queues, 7 rows and a stored
                    // page 5, 30 <= 35, so the page becomes 29/7 = 4 and shows indexes 28..29.
                    if (sumrows <= (pageindex * rows))
                    {
                        pageindex = (sumrows - 1) / rows;
                        wheelsum.Text = Convert.ToString(pageindex);

                        startpos = pageindex * rows;
                        endpos = _screenqueue.Count - 1;

                    }
                    else
                    {
                        startpos = pageindex * rows;
                        endpos = startpos + rows - 1;
                        if (endpos >= _screenqueue.Count) endpos = _screenqueue.Count - 1;
                    }

                }
                catch (Exception)
                {
                }
            }
            for (int i = startpos; i <= endpos; i++)
            {

                Color rowcolor = Color.FromArgb(0, 0, 0);
                // Same decimal RRRGGGBBB colour unpacking as the preference rows, falling back to
                // black when check_rgb rejects the value.
                if (check_rgb(_screenqueue[i].rgbcolor)) rowcolor = Color.FromArgb(_screenqueue[i].rgbcolor / 1000000, _screenqueue[i].rgbcolor % 1000000 / 1000, _screenqueue[i].rgbcolor % 1000);


                Label Spotstatuslabel = new Label();
                Spotstatuslabel.Text = "";
                Spotstatuslabel.EnableViewState = false;
                Spotstatuslabel.CssClass = "leftblock , colorwhitel , height18 , padwidthtotalinit";
                Spotstatuslabel.BackColor = rowcolor;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(Spotstatuslabel);

                Button ButtonSpotstatus = new Button();
                ButtonSpotstatus.Text = _screenqueue[i].campaignname;
                ButtonSpotstatus.EnableViewState = false;
                ButtonSpotstatus.CssClass = "leftblock , colorwhitel , height18 , padwidthtotal";
                ButtonSpotstatus.BackColor = rowcolor;
                ButtonSpotstatus.ID = "potstati_" + Convert.ToString(_screenqueue[i].campaignid);
                ButtonSpotstatus.Click += new EventHandler(update_queue_missedcalls_button);
                UpdatePanel1.ContentTemplateContainer.Controls.Add(ButtonSpotstatus);


                ImageButton tickbox = new ImageButton();
                if (_screenqueue[i].visible) tickbox.ImageUrl = "images\\Vink_AAN_500.png"; else tickbox.ImageUrl = "images\\Vink_UIT_500.png";

                // The tick box and the name button of one row share the campaign id suffix with
                // different prefixes.
                tickbox.ID = "totstati_" + Convert.ToString(_screenqueue[i].campaignid);
                tickbox.CssClass = "leftblock , colorwhitel , height18 , padwidthtotalvinkje ";
                tickbox.BackColor = rowcolor;
                tickbox.Click += new ImageClickEventHandler(update_queue_missedcalls);
                UpdatePanel1.ContentTemplateContainer.Controls.Add(tickbox);

                Panel breaker = new Panel();
                breaker.CssClass = "bothblock , height0 , width0";
                breaker.EnableViewState = false;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(breaker);

            }

            // Filler rows and the earlier and later flags are worked out exactly as for the
            // preference list.
            if (_screenqueue.Count <= rows)
                create_empty_longrows(rows - _screenqueue.Count, false, false, -1, true , rows);
            else
                create_empty_longrows(rows - 1 - (endpos - startpos), (startpos > 0), (endpos < (_screenqueue.Count - 1)), -1, true , rows);

        }
        catch (Exception ex)
        {
            _status = string.Format("Error in statistics details: {0}", ex.Message);
            VGglobal.global_log_to_file("user", _status, 1091, 0);
        }

        // Refreshes the panel after both the normal build and a logged error.
        UpdatePanel1.Update();

    }

}
