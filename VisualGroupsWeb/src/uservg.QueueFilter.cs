/*
 * Builds the current user's paged queue list inside UpdatePanel1 and handles the clicks that
 * change a queue's inbound mode. get_queue_details loads the queues from a stored procedure and
 * adds a header row with an all-queues button pair. It then adds one row for each queue on the
 * current page and calls create_empty_longrows to pad the list to a fixed height and draw the
 * scroll strip. The page index travels between requests in wheelsum, and create_empty_longrows
 * records the open scroll directions in wheelenable. Clicking a queue's name button or its image
 * button writes a new inbound mode through svg_sp_setuserinboundmode and re-arms Timer1.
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
using System.Xml.Serialization;
using System.Collections.Generic;

public partial class uservg : System.Web.UI.Page
{

    /// <summary>
    /// Returns nothing and works only through side effects: it adds controls to UpdatePanel1 and
    /// may rewrite wheelsum. UpdatePanel1.Update comes after the outer try block, so the panel is
    /// refreshed even after an error has been logged, showing whatever controls were added before
    /// the failure.
    /// </summary>
    public void get_queue_details()
    {
	    // Starts true and is cleared by any queue whose visibility column is null or odd. It picks
	    // the image of the header's image button, so a user with no queues still gets Vink_AAN_500
	    // there.
	    bool allopened = true;
        string connection_string = VGglobal.get_registry_generalconnectionstring("user");
        int rows = 7;
        try
        {
            // Convert.ToInt32 gives 0 when the rows parameter is absent and throws on non-numeric
            // text, and both cases end at 7 through the catch and the minimum check below. For
            // example, rows=12 keeps 12 and rows=3 becomes 7.
            rows = System.Convert.ToInt32(Request.QueryString["rows"]);
        }
        catch (System.Exception) { rows = 7; };

        if (rows < 7)
             rows = 7;

        int start = 0;
        // These first values are replaced after the queues are loaded, once the list size is
        // known.
        int end = rows - 1;

        try
        {
            List<SCREENQUEUE> queuelijst = new List<SCREENQUEUE>();

            // The reader is consumed inside these using blocks, so the connection is closed before
            // any control is built.
            using (SqlConnection con = new SqlConnection(connection_string))
            {
                con.Open();

                using (SqlCommand cmd = new SqlCommand("svg_sp_getqueuesforusers", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // AddWithValue infers a type from the value, and the next line overrides that
                    // type with Int for the stored procedure.
                    cmd.Parameters.AddWithValue("@userid", get_userid());
                    cmd.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[0].Direction = System.Data.ParameterDirection.Input;

                    SqlDataReader r1 = cmd.ExecuteReader();
                    if (r1.Read())  // 1e regel overslaan
                    {
                        queuelijst.Clear();

                        // The do/while first handles the row already fetched by the Read above,
                        // and i counts rows so that only index 0 is dropped. A result with a
                        // single row therefore gives an empty list.
                        int i = 0;
                        do
                        {
                            if (i > 0)
                            {
                                SCREENQUEUE data = new SCREENQUEUE();
                                if (r1.IsDBNull(0)) data.campaignid = 0;
                                else data.campaignid = r1.GetInt32(0);

                                if (r1.IsDBNull(1)) data.campaignname = string.Empty;
                                else data.campaignname = r1.GetString(1);

                                // A null or odd value in column 2 marks the queue hidden and
                                // clears allopened, and only an even value counts as visible. For
                                // example, 4 is visible and 5 is hidden.
                                if (r1.IsDBNull(2))
                                {
                                    data.visible = false;
                                    allopened = false;
                                }
                                else if (r1.GetInt32(2)%2==1)
                                {
                                    data.visible = false;
                                    allopened = false;
                                }
                                else
                                {
                                    data.visible = true;
                                }

                                // Column 12 holds the colour as one packed decimal number that the
                                // row loop splits into red, green and blue. Null is read as 0.
                                if (r1.IsDBNull(12)) data.rgbcolor = 0;
                                else data.rgbcolor = r1.GetInt32(12);
								
                                queuelijst.Add(data);
                            }
                            i++;
                        } 
                        while ((r1.Read()));
                    }
                }
            }

            // The header row is built before paging and appears on every page. It holds a blank
            // label, a button with ID potqueue_0 and an image button with ID totqueue_0, wired to
            // the same handlers as the queue rows. Those handlers therefore read queue id 0 from
            // the ID suffix.
            Label potFiller = new Label();
            potFiller.Text = "";
            potFiller.EnableViewState = false;
            potFiller.CssClass = "leftblock , colorwhitel , height18 , padwidthtotalinit , backcolordarkgreen";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(potFiller);

            Button AllInOut = new Button();
            AllInOut.Text = get_tekst(23);
            AllInOut.ID = "potqueue_" + "0";
            AllInOut.EnableViewState = false;
            AllInOut.CssClass = "leftblock , colorwhitel , height18 , padwidthtotal , backcolordarkgreen";
            AllInOut.Click += new System.EventHandler(update_queue_visible_button);
            UpdatePanel1.ContentTemplateContainer.Controls.Add(AllInOut);

            ImageButton vinkjeAllInOut = new ImageButton();
            // Shows Vink_UIT_500 when any loaded queue is hidden, and Vink_AAN_500 only when every
            // loaded queue is visible.
            if (allopened == false)
                vinkjeAllInOut.ImageUrl = "images\\Vink_UIT_500.png";
            else
                vinkjeAllInOut.ImageUrl = "images\\Vink_AAN_500.png";
            vinkjeAllInOut.CssClass = "leftblock , colorwhitel , height18 , padwidthtotalvinkje , backcolordarkgreen";
            vinkjeAllInOut.ID = "totqueue_" + "0";
            vinkjeAllInOut.Click += new ImageClickEventHandler(update_queue_visible);
            UpdatePanel1.ContentTemplateContainer.Controls.Add(vinkjeAllInOut);

            // The zero-size bothblock panels end a line of left-floated blocks, so the separator
            // between the two of them sits on a line of its own.
            Panel PanelForNewLine = new Panel();
            PanelForNewLine.CssClass = "bothblock , height0 , width0";
            PanelForNewLine.EnableViewState = false;
            UpdatePanel1.ContentTemplateContainer.Controls.Add(PanelForNewLine);

            Panel PanelSeperator = new Panel();
            PanelSeperator.CssClass = "normalblock , height9 , width72, backcolorredeven ";
            PanelSeperator.EnableViewState = false;
            UpdatePanel1.ContentTemplateContainer.Controls.Add(PanelSeperator);

            Panel PanelForNewLine1 = new Panel();
            PanelForNewLine1.CssClass = "bothblock , height0 , width0";
            PanelForNewLine1.EnableViewState = false;
            UpdatePanel1.ContentTemplateContainer.Controls.Add(PanelForNewLine1);

            start = 0;
            // First page by default, with end capped to the list. With rows 7, a list of 20 queues
            // shows indexes 0 to 6 and a list of 3 shows 0 to 2. An empty list gives end -1, so
            // the row loop draws nothing.
            end = queuelijst.Count > rows ? rows - 1 : queuelijst.Count - 1;

            int rowcount = queuelijst.Count;

            // wheelsum carries the page index between requests. It is cleared when every queue
            // fits on one page, and when it is empty the first page is kept.
            if (rowcount <= rows)
                wheelsum.Text = "";
            else
                if (wheelsum.Text.Length > 0)
                {
                    try
                    {
                        int pageindex = System.Convert.ToInt32(wheelsum.Text);
                        // A page index at or past the end is pulled back to the last page. With rows 7
                        // and 20 queues, an index of 3 gives 20 < 21, so it becomes (20-1)/7 = 2,
                        // showing queues 14 to 19.
                        if (rowcount <= (pageindex * rows))
                        {
                            pageindex = (rowcount - 1) / rows;
                            wheelsum.Text = System.Convert.ToString(pageindex);
                            start = pageindex * rows;
                            end = queuelijst.Count - 1;
                        }
                        else
                        {
                            // A page inside the list starts at pageindex*rows and its end is
                            // capped at the last queue. With rows 7 and 20 queues, index 1 shows
                            // queues 7 to 13.
                            start = pageindex * rows;
                            end = start + rows - 1;
                            if (end >= queuelijst.Count)
                                end = queuelijst.Count - 1;
                        }
                    }
                    catch (Exception x)
                    {
                        // Text in wheelsum that does not parse lands here and leaves start and end
                        // on the first page.
                        ;
                    }
                }
            int i2 = start;

            for (; i2 <= end; i2++)
            {
                System.Drawing.Color colorLine;
                // When check_rgb accepts the value, rgbcolor is read as a decimal RRRGGGBBB
                // number: 255128000 gives red 255, green 128 and blue 0. Otherwise the row is
                // drawn black.
                if (check_rgb(queuelijst[i2].rgbcolor) == true)
                    colorLine = System.Drawing.Color.FromArgb(queuelijst[i2].rgbcolor / 1000000, (queuelijst[i2].rgbcolor % 1000000) / 1000, queuelijst[i2].rgbcolor % 1000);
                else
                    colorLine = System.Drawing.Color.FromArgb(0, 0, 0);

                // Each queue adds four controls in a fixed order: a coloured blank label, a name
                // button potqueue_<campaignid>, an image button totqueue_<campaignid> and a
                // line-break panel. Both prefixes are nine characters long, which the click
                // handlers rely on when they cut the id from the ID.
                Label potFiller2 = new Label();
                potFiller2.Text = "";
                potFiller2.EnableViewState = false;
                potFiller2.CssClass = "leftblock , colorwhitel , height18 , padwidthtotalinit ";
                potFiller2.BackColor = colorLine;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(potFiller2);

                Button queuename = new Button();
                queuename.Text = queuelijst[i2].campaignname;
                queuename.ID = "potqueue_" + System.Convert.ToString(queuelijst[i2].campaignid);
                queuename.EnableViewState = false;
                queuename.CssClass = "leftblock , colorwhitel , height18 , padwidthtotal";
                queuename.BackColor = colorLine;
                queuename.Click += new System.EventHandler(update_queue_visible_button);
                UpdatePanel1.ContentTemplateContainer.Controls.Add(queuename);

                ImageButton vinkje = new ImageButton();
                // The image chosen here is the one both click handlers later read to decide which
                // inbound mode to send.
                if (queuelijst[i2].visible == true)
                    vinkje.ImageUrl = "images\\Vink_AAN_500.png";
                else
                    vinkje.ImageUrl = "images\\Vink_UIT_500.png";
                vinkje.ID = "totqueue_" + System.Convert.ToString(queuelijst[i2].campaignid);
                vinkje.CssClass = "leftblock , colorwhitel , height18 , padwidthtotalvinkje";
                vinkje.BackColor = colorLine;
                vinkje.Click += new ImageClickEventHandler(update_queue_visible);
                UpdatePanel1.ContentTemplateContainer.Controls.Add(vinkje);

                Panel PanelForNewLine2 = new Panel();
                PanelForNewLine2.CssClass = "bothblock , height0 , width0";
                PanelForNewLine2.EnableViewState = false;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(PanelForNewLine2);
            }

            // Pads the list so the page always spans rows lines. With 3 queues and rows 7 it adds
            // 4 empty lines and neither scroll direction. Otherwise rows-1-(end-start) fills the
            // rest of a short last page, and the scroll flags follow the position: rows 7, 20
            // queues, start 14 and end 19 give 1 filler, scrollup true and scrolldown false.
            if (queuelijst.Count <= rows)
                create_empty_longrows((rows - queuelijst.Count), false, false, -1, true, rows);
            else
                create_empty_longrows(rows - 1 - (end-start), (start > 0?true:false) , (end < queuelijst.Count - 1?true:false), -1, true, rows);
        }
        catch(System.Exception ex)
        {
            // Any exception after the row count was read ends up here, including a failed query or
            // a bad index, and the rest of the list is then not drawn.
            VGglobal.global_log_to_file("user", string.Format("error in showing queuedetails: {0}",ex.Message), 806, 0);
        }
        UpdatePanel1.Update();
    }

    /// <summary>
    /// Handles a click on an image button whose ID starts with totqueue_. The mode comes from the
    /// image the button currently shows: Vink_UIT_500 sends 1000 and any other image sends 1001.
    /// The queue id is the text after the nine-character prefix, so totqueue_42 gives 42 and the
    /// header's totqueue_0 gives 0.
    /// </summary>
    private void update_queue_visible(Object sender, EventArgs e)
    {
        int queueid = 0;
        // Held as a long but sent below as an Int parameter.
        long userid = get_userid();
        int inboundmode = 0;
        string connection_string = VGglobal.get_registry_generalconnectionstring("user");

        ImageButton imgbut = (ImageButton)sender;
        if (imgbut.ImageUrl == "images\\Vink_UIT_500.png")
            inboundmode = 1000;
        else
            inboundmode = 1001;

        try
        {
            // An ID of nine characters or fewer leaves queueid at 0, while a non-numeric suffix
            // throws and is logged by the catch below.
            if (imgbut.ID.Length > 9)
                queueid = System.Convert.ToInt32(imgbut.ID.Substring(9));

            // This text only goes to the log at level 4, and the database call below passes the
            // same values as parameters.
            String sql = string.Format("update_queue_visible svg_sp_setuserinboundmode userid {0}  queuenameid {1} inboundmode {2}", userid, queueid, inboundmode);

            VGglobal.global_log_to_file("user", sql, 1023, 4);

            using (SqlConnection con = new SqlConnection(connection_string))
            {
                 con.Open();
    
                using (SqlCommand cmd = new SqlCommand("svg_sp_setuserinboundmode", con))
                {
                   cmd.CommandType = CommandType.StoredProcedure;
                   cmd.Parameters.AddWithValue("@userid", userid);
                   cmd.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;
                   cmd.Parameters[0].Direction = System.Data.ParameterDirection.Input;
                   cmd.Parameters.AddWithValue("@queuenameid", queueid);
                   cmd.Parameters[1].SqlDbType = System.Data.SqlDbType.Int;
                   cmd.Parameters[1].Direction = System.Data.ParameterDirection.Input;
                   cmd.Parameters.AddWithValue("@inboundmode", inboundmode);
                   cmd.Parameters[2].SqlDbType = System.Data.SqlDbType.Int;
                   cmd.Parameters[2].Direction = System.Data.ParameterDirection.Input;
    
                    cmd.ExecuteNonQuery();
                }

            }
        }
        catch (System.Exception ex)
        {
            VGglobal.global_log_to_file("user", ex.Message, 1056, 0);
        }
        // Runs whether or not the update succeeded. It sets Timer1's interval to 100 and enables
        // it, so a timer tick follows the click.
        Timer1.Interval = 100;
        Timer1.Enabled = true;
    }

    /// <summary>
    /// Handles a click on a queue name button. It turns the potqueue_ suffix into the matching
    /// totqueue_ ID, looks up that image button and reads its image with the same rule as
    /// update_queue_visible. Clicking the name or the image therefore sends the same mode for the
    /// same queue.
    /// </summary>
    private void update_queue_visible_button(Object sender, EventArgs e)
    {
        int queueid = 0;
        int inboundmode = 0;
        string connection_string = VGglobal.get_registry_generalconnectionstring("user");

        Button queuenamebutton = (Button)sender;

        // The Substring call, the FindControl lookup and the cast all run before the try block, so
        // an exception from them is not caught or logged by this method.
        String tickboxid = "totqueue_" + queuenamebutton.ID.Substring(9);
        ImageButton tickbox = (ImageButton)this.Page.FindControl(tickboxid);

        if (tickbox.ImageUrl == "images\\Vink_UIT_500.png")
            inboundmode = 1000;
        else
            inboundmode = 1001;

        try
        {
            // The queue id is parsed again from the name button's own ID with the same
            // nine-character rule. For potqueue_0 the id is 0.
            if (queuenamebutton.ID.Length > 9)
                queueid = System.Convert.ToInt32(queuenamebutton.ID.Substring(9));

            String sql = string.Format("Update queuevisible buttonfor queueid {0} to {1}.", queueid, inboundmode);
            VGglobal.global_log_to_file("user", sql, 44, 4);

            using (SqlConnection con = new SqlConnection(connection_string))
            {
                con.Open();

                using (SqlCommand cmd = new SqlCommand("svg_sp_setuserinboundmode", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // get_userid is called directly for the parameter, and that value is also
                    // typed as Int.
                    cmd.Parameters.AddWithValue("@userid", get_userid());
                    cmd.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[0].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@queuenameid", queueid);
                    cmd.Parameters[1].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[1].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@inboundmode", inboundmode);
                    cmd.Parameters[2].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[2].Direction = System.Data.ParameterDirection.Input;

                    cmd.ExecuteNonQuery();
                }
            }
        }
        catch (System.Exception ex)
        {
            VGglobal.global_log_to_file("user", ex.Message, 1057, 0);
        }

        // Runs after both success and a logged failure, in the same way as the other handler.
        Timer1.Interval = 100;
        Timer1.Enabled = true;
    }

    /// <summary>
    /// Draws numrows blank lines and then a thin bar whose class reflects the scroll state. When
    /// showarrows is true it also draws the arrow strip with the item number. rowcount is the full
    /// page height, so the fillers take positions rowcount-numrows+1 to rowcount.
    /// </summary>
    public void create_empty_longrows(int numrows, bool scrollup, bool scrolldown, long itemnumber, bool showarrows, int rowcount)
    {
        // Zero or a negative numrows draws no filler, but the bar and the arrows are still drawn.
        if (numrows > 0)
        {
            // Numbering the fillers by their final position keeps the stripe pattern in step with
            // full pages. With rowcount 7 and numrows 3, i runs 5, 6, 7, which gives
            // backcoloroneven, backcoloreven, backcoloroneven.
            for (int i = (rowcount + 1) - numrows; i <= rowcount; i++)
            {
                Label filler = new Label();
                filler.Text = "";
                filler.EnableViewState = false;
                if (i % 2 == 0)
                    filler.CssClass = "leftblock , height18 , width396 , colorwhite , backcoloreven , colorwhitel";
                else
                    filler.CssClass = "leftblock , height18 , width396 , colorwhite , backcoloroneven , colorwhitel";
                UpdatePanel1.ContentTemplateContainer.Controls.Add(filler);

                Panel PanelForNewLine = new Panel();
                PanelForNewLine.CssClass = "bothblock , height0 , width0";
                PanelForNewLine.EnableViewState = false;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(PanelForNewLine);
            }
        }
        Label topbar = new Label();
        topbar.Text = "";
        topbar.EnableViewState = false;
        // The bar gets backcolornoscroll when neither direction is open, backcolorscrolldown
        // whenever scrolldown is true, and backcolornoscrolldown when only scrollup is true.
        if (scrollup == false && scrolldown == false)
            topbar.CssClass = "leftblock , height3 , width396 ,  backcolornoscroll , colorwhitel";
        else if (scrolldown == true)
            topbar.CssClass = "leftblock , height3 , width396 ,  backcolorscrolldown , colorwhitel";
        else
            topbar.CssClass = "leftblock , height3 , width396 ,  backcolornoscrolldown , colorwhitel";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(topbar);

        Panel PanelForNewLine2 = new Panel();
        PanelForNewLine2.CssClass = "bothblock , height0 , width0";
        PanelForNewLine2.EnableViewState = false;
        UpdatePanel1.ContentTemplateContainer.Controls.Add(PanelForNewLine2);

        // With showarrows false the method stops after the bar, and wheelenable is not touched.
        if (showarrows == false)
            return;

        Label up1 = new Label();
        up1.Text = "";
        up1.EnableViewState = false;
        // Any itemnumber below 10, including the -1 passed by get_queue_details, picks the arrow
        // classes without dn, and 10 or more picks the arrowdn ones. The same test is repeated for
        // each piece of the strip.
        if (itemnumber < 10)
            up1.CssClass = "leftblock , height6 , arrow0 , colorwhite , backcolorwhite , colorwhitel";
        else
            up1.CssClass = "leftblock , height6 , arrowdn0 , colorwhite , backcolorwhite , colorwhitel";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(up1);

        // When scrollup is false the up arrow is a plain Image that cannot be clicked. It shows
        // Omhoog_NEUTRAAL_500 when neither direction is open and Omhoog_UIT_500 otherwise.
        if (scrollup == false)
        {
            Image scrollupimg = new Image();

            if (scrollup == false && scrolldown == false)
                scrollupimg.ImageUrl = "images\\Omhoog_NEUTRAAL_500.png";
            else if (scrollup == false)
                scrollupimg.ImageUrl = "images\\Omhoog_UIT_500.png";
            else
                scrollupimg.ImageUrl = "images\\Omhoog_AAN_500.png";

            if (itemnumber < 10)
                scrollupimg.CssClass = "normalblocknomargin , height8 , arrow1 , colorwhite , backcolorwhite , colorwhite";
            else
                scrollupimg.CssClass = "normalblocknomargin , height8 , arrowdn1 , colorwhite , backcolorwhite , colorwhite";

            UpdatePanel1.ContentTemplateContainer.Controls.Add(scrollupimg);
        }
        else
        {
            // When scrollup is true the up arrow is an ImageButton with ID omhoog showing
            // Omhoog_AAN_500. Its onclick returns the result of the client function scrollfunc(1),
            // and a false result stops the button's own postback.
            ImageButton scrollupimg = new ImageButton();
            scrollupimg.ID = "omhoog";
            if (scrollup == false && scrolldown == false)
                scrollupimg.ImageUrl = "images\\Omhoog_NEUTRAAL_500.png";
            else if (scrollup == false)
                scrollupimg.ImageUrl = "images\\Omhoog_UIT_500.png";
            else
                scrollupimg.ImageUrl = "images\\Omhoog_AAN_500.png";

            if (itemnumber < 10)
                scrollupimg.CssClass = "normalblocknomargin , height8 , arrow1 , colorwhite , backcolorwhite , colorwhite";
            else
                scrollupimg.CssClass = "normalblocknomargin , height8 , arrowdn1 , colorwhite , backcolorwhite , colorwhite";
            scrollupimg.Attributes.Add("onclick", "return scrollfunc(1);");
            UpdatePanel1.ContentTemplateContainer.Controls.Add(scrollupimg);
        }

        Label itemno = new Label();

        // A negative itemnumber leaves the label empty, so get_queue_details shows no number.
        if (itemnumber >= 0)
            itemno.Text = System.Convert.ToString(itemnumber);
        else
            itemno.Text = "";
        itemno.EnableViewState = false;

        if (itemnumber < 10)
            itemno.CssClass = "normalblocknomargin , height18 , arrow2 ,  backcolorwhite , colorletter";
        else
            itemno.CssClass = "normalblocknomargin , height18 , arrowdn2 ,  backcolorwhite , colorletter";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(itemno);

        // The down arrow mirrors the up arrow: a plain Image showing Omlaag_NEUTRAAL_500 or
        // Omlaag_UIT_500 when scrolldown is false.
        if (scrolldown == false)
        {
            Image scrolldownimg = new Image();

            if (scrolldown == false && scrollup == false)
                scrolldownimg.ImageUrl = "images\\Omlaag_NEUTRAAL_500.png";
            else if (scrolldown == false)
                scrolldownimg.ImageUrl = "images\\Omlaag_UIT_500.png";
            else
                scrolldownimg.ImageUrl = "images\\Omlaag_AAN_500.png";

            if (itemnumber < 10)
                scrolldownimg.CssClass = "normalblocknomargin , height8 , arrow3 , colorwhite , backcolorwhite , colorwhite";
            else
                scrolldownimg.CssClass = "normalblocknomargin , height8 , arrowdn3 , colorwhite , backcolorwhite , colorwhite";

            UpdatePanel1.ContentTemplateContainer.Controls.Add(scrolldownimg);
        }
        else
        {
            // When scrolldown is true the down arrow is an ImageButton with ID omlaag showing
            // Omlaag_AAN_500, and its onclick calls scrollfunc(2).
            ImageButton scrolldownimg = new ImageButton();
            scrolldownimg.ID = "omlaag";
            if (scrolldown == false && scrollup == false)
                scrolldownimg.ImageUrl = "images\\Omlaag_NEUTRAAL_500.png";
            else if (scrolldown == false)
                scrolldownimg.ImageUrl = "images\\Omlaag_UIT_500.png";
            else
                scrolldownimg.ImageUrl = "images\\Omlaag_AAN_500.png";

            if (itemnumber < 10)
                scrolldownimg.CssClass = "normalblocknomargin , height8 , arrow3 , colorwhite , backcolorwhite , colorwhite";
            else
                scrolldownimg.CssClass = "normalblocknomargin , height8 , arrowdn3 , colorwhite , backcolorwhite , colorwhite";
            scrolldownimg.Attributes.Add("onclick", "return scrollfunc(2);");
            UpdatePanel1.ContentTemplateContainer.Controls.Add(scrolldownimg);
        }

        // wheelenable records the open directions: 1 for up only, 2 for down only and 3 for both.
        // When neither is open no branch assigns it, so it keeps its earlier text.
        if (scrollup == true && scrolldown == false)
            wheelenable.Text = "1";
        if (scrollup == false)
        {
            if (scrolldown == true)
                wheelenable.Text = "2";
        }
        if (scrollup == true)
        {
            if (scrolldown == true)
                wheelenable.Text = "3";
        }

    }

    /// <summary>
    /// Builds the same padding, bar and arrow strip as create_empty_longrows, but every filler line
    /// and the bar are three blocks wide (153, 72 and 153). There is no showarrows argument, so the
    /// arrow strip is always drawn.
    /// </summary>
    public void create_empty_gebruikersrows(int numrows, bool scrollup, bool scrolldown, long itemnumber, int rowcount)
    {
        if (numrows > 0)
        {
            // Uses the same position numbering as create_empty_longrows, so the three blocks of a
            // line share one stripe class matching its place on the page.
            for (int i = (rowcount + 1) - numrows; i <= rowcount; i++)  
            {
                Label filler = new Label();
                filler.Text = "";
                filler.EnableViewState = false;
                if (i % 2 == 0)
                    filler.CssClass = "leftblock , height18 , width153 , colorwhite , backcoloreven , colorwhitel";
                else
                    filler.CssClass = "leftblock , height18 , width153 , colorwhite , backcoloroneven , colorwhitel";
                UpdatePanel1.ContentTemplateContainer.Controls.Add(filler);

                Label filler2 = new Label();
                filler2.Text = "";
                filler2.EnableViewState = false;
                if (i % 2 == 0)
                    filler2.CssClass = "normalblock , height18 , width72 , colorwhite , backcoloreven , colorwhite";
                else
                    filler2.CssClass = "normalblock , height18 , width72 , colorwhite , backcoloroneven , colorwhite";
                UpdatePanel1.ContentTemplateContainer.Controls.Add(filler2);

                Label filler3 = new Label();
                filler3.Text = "";
                filler3.EnableViewState = false;
                if (i % 2 == 0)
                    filler3.CssClass = "normalblock , height18 , width153 , colorwhite , backcoloreven , colorwhite";
                else
                    filler3.CssClass = "normalblock , height18 , width153 , colorwhite , backcoloroneven , colorwhite";
                UpdatePanel1.ContentTemplateContainer.Controls.Add(filler3);


                Panel PanelForNewLine = new Panel();
                PanelForNewLine.CssClass = "bothblock , height0 , width0";
                PanelForNewLine.EnableViewState = false;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(PanelForNewLine);

            }
        }

        Label topbar = new Label();
        topbar.Text = "";
        topbar.EnableViewState = false;

        // All three bar segments use the same three-way rule for their scroll class, so they
        // always show one state together.
        if (scrollup == false && scrolldown == false)
            topbar.CssClass = "leftblock , height3 , width153 ,  backcolornoscroll , colorwhitel";
        else if (scrolldown == true)
            topbar.CssClass = "leftblock , height3 , width153 ,  backcolorscrolldown , colorwhitel";
        else
            topbar.CssClass = "leftblock , height3 , width153 ,  backcolornoscrolldown , colorwhitel";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(topbar);

        Label topbar2 = new Label();
        topbar2.Text = "";
        topbar2.EnableViewState = false;
        if (scrollup == false && scrolldown == false)
            topbar2.CssClass = "normalblock , height3 , width72 ,  backcolornoscroll , colorwhitel";
        else if (scrolldown == true)
            topbar2.CssClass = "normalblock , height3 , width72 , backcolorscrolldown , colorwhitel";
        else
            topbar2.CssClass = "normalblock , height3 , width72 ,  backcolornoscrolldown , colorwhitel";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(topbar2);


        Label topbar3 = new Label();
        topbar3.Text = "";
        topbar3.EnableViewState = false;

        if (scrollup == false && scrolldown == false)
            topbar3.CssClass = "normalblock , height3 , width153 ,  backcolornoscroll , colorwhitel";
        else if (scrolldown == true)
            topbar3.CssClass = "normalblock , height3 , width153 ,  backcolorscrolldown , colorwhitel";
        else
            topbar3.CssClass = "normalblock , height3 , width153 ,  backcolornoscrolldown , colorwhitel";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(topbar3);

        Panel PanelForNewLine2 = new Panel();
        PanelForNewLine2.CssClass = "bothblock , height0 , width0";
        PanelForNewLine2.EnableViewState = false;
        UpdatePanel1.ContentTemplateContainer.Controls.Add(PanelForNewLine2);


        // The arrow strip from here on matches create_empty_longrows: classes chosen by itemnumber
        // below or above 10, plain images for closed directions, and buttons omhoog and omlaag
        // calling scrollfunc(1) and scrollfunc(2).
        Label up1 = new Label();
        up1.Text = "";
        up1.EnableViewState = false;
        if (itemnumber < 10)
            up1.CssClass = "leftblock , height6 , arrow0 , colorwhite , backcolorwhite , colorwhitel";
        else
            up1.CssClass = "leftblock , height6 , arrowdn0 , colorwhite , backcolorwhite , colorwhitel";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(up1);

        if (scrollup == false)
        {
            Image scrollupimg = new Image();

            if (scrollup == false && scrolldown == false)
                scrollupimg.ImageUrl = "images\\Omhoog_NEUTRAAL_500.png";
            else if (scrollup == false)
                scrollupimg.ImageUrl = "images\\Omhoog_UIT_500.png";
            else
                scrollupimg.ImageUrl = "images\\Omhoog_AAN_500.png";

            if (itemnumber < 10)
                scrollupimg.CssClass = "normalblocknomargin , height8 , arrow1 , colorwhite , backcolorwhite , colorwhite";
            else
                scrollupimg.CssClass = "normalblocknomargin , height8 , arrowdn1 , colorwhite , backcolorwhite , colorwhite";

            UpdatePanel1.ContentTemplateContainer.Controls.Add(scrollupimg);
        }
        else
        {
            ImageButton scrollupimg = new ImageButton();
            scrollupimg.ID = "omhoog";
            if (scrollup == false && scrolldown == false)
                scrollupimg.ImageUrl = "images\\Omhoog_NEUTRAAL_500.png";
            else if (scrollup == false)
                scrollupimg.ImageUrl = "images\\Omhoog_UIT_500.png";
            else
                scrollupimg.ImageUrl = "images\\Omhoog_AAN_500.png";

            if (itemnumber < 10)
                scrollupimg.CssClass = "normalblocknomargin , height8 , arrow1 , colorwhite , backcolorwhite , colorwhite";
            else
                scrollupimg.CssClass = "normalblocknomargin , height8 , arrowdn1 , colorwhite , backcolorwhite , colorwhite";
            scrollupimg.Attributes.Add("onclick", "return scrollfunc(1);");
            UpdatePanel1.ContentTemplateContainer.Controls.Add(scrollupimg);
        }

        Label itemno = new Label();

        if (itemnumber >= 0)
            itemno.Text = System.Convert.ToString(itemnumber);
        else
            itemno.Text = "";
        itemno.EnableViewState = false;

        if (itemnumber < 10)
            itemno.CssClass = "normalblocknomargin , height18 , arrow2 ,  backcolorwhite , colorletter";
        else
            itemno.CssClass = "normalblocknomargin , height18 , arrowdn2 ,  backcolorwhite , colorletter";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(itemno);

        if (scrolldown == false)
        {
            Image scrolldownimg = new Image();

            if (scrolldown == false && scrollup == false)
                scrolldownimg.ImageUrl = "images\\Omlaag_NEUTRAAL_500.png";
            else if (scrolldown == false)
                scrolldownimg.ImageUrl = "images\\Omlaag_UIT_500.png";
            else
                scrolldownimg.ImageUrl = "images\\Omlaag_AAN_500.png";

            if (itemnumber < 10)
                scrolldownimg.CssClass = "normalblocknomargin , height8 , arrow3 , colorwhite , backcolorwhite , colorwhite";
            else
                scrolldownimg.CssClass = "normalblocknomargin , height8 , arrowdn3 , colorwhite , backcolorwhite , colorwhite";

            UpdatePanel1.ContentTemplateContainer.Controls.Add(scrolldownimg);
        }
        else
        {
            ImageButton scrolldownimg = new ImageButton();
            scrolldownimg.ID = "omlaag";
            if (scrolldown == false && scrollup == false)
                scrolldownimg.ImageUrl = "images\\Omlaag_NEUTRAAL_500.png";
            else if (scrolldown == false)
                scrolldownimg.ImageUrl = "images\\Omlaag_UIT_500.png";
            else
                scrolldownimg.ImageUrl = "images\\Omlaag_AAN_500.png";

            if (itemnumber < 10)
                scrolldownimg.CssClass = "normalblocknomargin , height8 , arrow3 , colorwhite , backcolorwhite , colorwhite";
            else
                scrolldownimg.CssClass = "normalblocknomargin , height8 , arrowdn3 , colorwhite , backcolorwhite , colorwhite";
            scrolldownimg.Attributes.Add("onclick", "return scrollfunc(2);");
            UpdatePanel1.ContentTemplateContainer.Controls.Add(scrolldownimg);
        }

        // Sets wheelenable with the same 1, 2 and 3 codes, and leaves it unchanged when neither
        // direction is open.
        if (scrollup == true && scrolldown == false)
            wheelenable.Text = "1";
        if (scrollup == false)
        {
            if (scrolldown == true)
                wheelenable.Text = "2";
        }
        if (scrollup == true)
        {
            if (scrolldown == true)
                wheelenable.Text = "3";
        }

    }
}
