/*
 * Builds the tab menu and selected content of a polling ASP.NET page on every request. It then
 * decides whether a timer should trigger the next postback, and at what interval. Page_Load keeps
 * its state between postbacks in hidden text controls: HiddenFieldfunction holds the selected
 * function number, wheel, wheelsum and wheelsum1 hold a scroll counter, statuswarning holds a
 * warning flag, and HiddenField100/101 hold hover focus. Each request follows the same order. It
 * updates the scroll counter, sets the update panels to conditional mode, adds menu controls to
 * UpdatePanel1 in one of two layouts, and runs guard checks that may end the request early. It
 * then calls one content builder per function number and refreshes UpdatePanel1. Timer1 is
 * switched off at the start, and each exit path decides whether polling continues.
 */
using System;

using System.Data.SqlClient;

using System.Drawing;

using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;


public partial class uservg : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Dynamic controls are not kept between requests, so the whole menu is added to UpdatePanel1
    /// again on every request, before the early returns. Because the menu is built first, a page
    /// that stops at a guard check still shows its tabs.
    /// </summary>
    protected void Page_Load(object sender, System.EventArgs e)
    {
        // Every return below leaves Timer1 in a chosen state. The paths that stop polling (unknown
        // SQL environment, no agent, no license) simply never turn it back on.
        Timer1.Enabled = false;
        int sum = 0;
        int functionid = 0;
        // Stays -1 when no tab is selected. The menu code sets it to the focused tab's function
        // number, and it is read later to colour the underline panel beneath that tab.
        int activetab = -1;
        bool donotperform = false;
        bool statload = false;
        bool notifyupdate = false;

        
        // A level below 2 attaches the click and hover handlers to the settings tab. At 2 or
        // higher the tab is still drawn but does not respond.
        int voorkeur_level = voorkeurenlevel();
        
        // An empty Stati1 list is taken as the first load. Later, statload shortens the dashboard
        // interval to 1000 ms and allows the startup script. Clearing Stati1 on a license failure
        // makes the next request count as a first load again.
        if (Stati1.Items.Count == 0)
        {
            statload = true;
            // These label texts are assigned only in this first-load branch.
            agftext.Text = get_tekst(94);
            catbut.Text = get_tekst(99);
            
            wrcat.Text = get_tekst(92);

            try
            {
                // If the cssfile parameter is missing, Length throws on null, and the catch
                // applies the same zoom rule. A value longer than four characters such as
                // "blue.css" gives "css\blue.css". A short value such as "a.cs" falls through to
                // the zoom choice.
                String color_file = Request.QueryString["cssfile"];
                if (color_file.Length > 4)
                    cssStyle.Href = "css\\" + color_file;
                else
                {
                    String zoom_level = Request.QueryString["zoom"];

                    // Only zoom=100 selects the 100 stylesheet. Any other value, or no value,
                    // gives the default sheet.
                    if (zoom_level == "100")
                        cssStyle.Href = "css\\uservg100.css";
                    else
                        cssStyle.Href = "css\\uservg.css";
                }
            }
            catch (Exception)
            {
                String zoom_level = Request.QueryString["zoom"];

                if (zoom_level == "100")
                    cssStyle.Href = "css\\uservg100.css";
                else
                    cssStyle.Href = "css\\uservg.css";
            }

        }

        // This flag chooses between two menu layouts and turns the notification and visible-queue
        // steps on or off.
        bool dashboard = isdashboard();
        
        String debugtext;
        
        try
        {
            // An empty field leaves functionid at 0. Values of 1000 and up mark sub-screens whose
            // thousands digit picks a builder near the end. Text that does not parse is logged,
            // and functionid stays 0.
            if (HiddenFieldfunction.Text.Length > 0)
                functionid = Convert.ToInt32(HiddenFieldfunction.Text);
        }
        catch (Exception ex)
        {
             // After a parse failure the page carries on as if no function were selected.
             debugtext = String.Format("Error reading hiddenfield {0}", ex.Message );
             VGglobal.global_log_to_file("user", debugtext, 1000, 0);
        }
        
        
        //Process Wheel for controls in normal visible queue
        
        wheelenable.Text = "0";
        // There are two counters. wheelsum is used for the normal screens and wheelsum1 for the
        // sub-screens, chosen by functionid. A wheel value of "1" counts down with a floor of 0,
        // "2" counts up, and any other non-empty value just writes the sum back unchanged.
        if (functionid < 1000)
        {
            // wheelsum1 is cleared on every request below 1000, even when there is no wheel event.
            // Re-entering a sub-screen therefore starts its counter at 0.
            wheelsum1.Text = "";
            if (wheel.Text.Length > 0)
            {
                if (wheelsum.Text.Length == 0)
                    sum = 0;
                else
                    sum = Convert.ToInt32(wheelsum.Text);

                // Example: wheelsum "3" with wheel "1" gives 2. wheelsum "0" with wheel "1" stays
                // 0 because of the floor.
                if (wheel.Text == "1")
                {
                    sum = sum - 1;
                    if (sum < 0)
                        sum = 0;
                }
                if (wheel.Text == "2")
                    sum = sum + 1;

                wheelsum.Text = Convert.ToString(sum);
            
            }
        
        
        }//kan de wheel processen anders is het voor de andere
        else
        {
            // Same rule as above, applied to the sub-screen counter. wheelsum is left untouched
            // here, so returning to a normal screen resumes its old value.
            if (wheel.Text.Length > 0)
            {
                if (wheelsum1.Text.Length == 0)
                    sum = 0;
                else
                    sum = Convert.ToInt32(wheelsum1.Text);

                if (wheel.Text == "1")
                {
                    sum = sum - 1;
                    if (sum < 0)
                        sum = 0;
                }
                if (wheel.Text == "2")
                    sum = sum + 1;

                wheelsum1.Text = Convert.ToString(sum);
 
              
            }
        
        }
        // Cleared so that one wheel event moves the counter only once, not again on the next timer
        // postback, also when the page returns early below.
        wheel.Text = "";
        
        
        
    
        // In conditional mode with child triggers off, these panels refresh in a partial postback
        // only when Update() is called on them. Examples are UpdatePanel1.Update() at the end of
        // Page_Load and UpdatePanel3.Update() on a license failure.
        UpdatePanel1.UpdateMode = UpdatePanelUpdateMode.Conditional;
        UpdatePanel1.ChildrenAsTriggers = false;
        UpdatePanel2.UpdateMode = UpdatePanelUpdateMode.Conditional;
        UpdatePanel2.ChildrenAsTriggers = false;
        UpdatePanel3.UpdateMode = UpdatePanelUpdateMode.Conditional;
        UpdatePanel3.ChildrenAsTriggers = false;
        UpdatePanel4.UpdateMode = UpdatePanelUpdateMode.Conditional;
        UpdatePanel4.ChildrenAsTriggers = false;
        
        
        // Menu maken

        string buttonfocus;

        // Focus comes from HiddenField101 only when HiddenField100 has content. Otherwise no
        // underline panel is highlighted by focus, only by the active category in activetab.
        if (HiddenField100.Text.Length > 0)
            buttonfocus = HiddenField101.Text;
        else
            buttonfocus = "";
         
           
        

        // The normal layout has four tabs in the first row: queue, Gemist, Voorkeuren and
        // Gebruikers. A second row holds underline panels pan0, pan10, pan3 and pan4. Those panel
        // IDs are the names passed to divcolor by each tab's hover handlers, so they must match.
        if (!dashboard)
        {       
                       
            //definiton of the first border part of the menu  //
            Label myLabel0 = new Label();
            myLabel0.Text = "";
            // The dashboard branch reuses the IDs "tesje" and "tesje2". Only one branch runs per
            // request, so the IDs never clash on the page.
            myLabel0.ID = "tesje";
            myLabel0.EnableViewState = false;
            myLabel0.CssClass = "colorwhite  ,  width0 , height18 , backcolortabfocus , normalblocknomargin";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(myLabel0);
        

        
            // The filter image is grey while function 5 is shown. Otherwise it is white, or orange
            // when the user has a queuemembers row with an odd mode.
            ImageButton myButtonimage0 = new ImageButton();

//Opmaak alleen van de buttons en de attributen

            if (HiddenFieldfunction.Text == "5")
                myButtonimage0.ImageUrl = "images\\Filter_GRIJS_500.png";
            else
            {
                myButtonimage0.ImageUrl = "images\\Filter_WIT_500.png";
            
                // && binds tighter than ||, so the count runs either when no tab function and no
                // sub-screen is set, or when the field is empty. Example: "5" never reaches here,
                // "" and "0" run the query, and "2003" skips it because functionid is 2003.
                if (HiddenFieldfunction.Text != "1" && HiddenFieldfunction.Text != "2" && HiddenFieldfunction.Text != "3" && HiddenFieldfunction.Text != "4" && HiddenFieldfunction.Text != "10" && HiddenFieldfunction.Text != "11" && functionid < 1000 || HiddenFieldfunction.Text == "")
                {
                    int queue_missed = 0;
                    string sqlstring = String.Empty;
                    try
                    {
                        string connectionstring = VGglobal.get_registry_generalconnectionstring("user");

                        // mode % 2 = 1 matches odd mode values. If the query fails, the SQL text
                        // and the error are logged, and queue_missed stays 0, which keeps the
                        // image white.
                        sqlstring = String.Format("select count(*) from svg_ta_queuemembers where userid = {0} and mode % 2 = 1", get_userid());

                        using (SqlConnection conn = new SqlConnection(connectionstring))
                        {
                            conn.Open();
                            using (SqlCommand cmd = new SqlCommand(sqlstring, conn))
                            {
                                queue_missed = Convert.ToInt32(cmd.ExecuteScalar());
                            }
                        }
                    }
                    catch (Exception seconderr)
                    {
                        VGglobal.global_log_to_file("user", sqlstring, 67, 0);
                        VGglobal.global_log_to_file("user", String.Format("Error in determining filter active in missed {0}", seconderr.Message), 67, 0);
                    }
                    if (queue_missed > 0)
                        myButtonimage0.ImageUrl = "images\\Filter_ORANJE_500.png";

                }
            
            
            }
            
            myButtonimage0.ID = "Queuepic";
            // The queue tab is the focused one whenever no other tab number is set and no
            // sub-screen (1000 and up) is active. In that case activetab 0 also marks its underline
            // panel.
            if (HiddenFieldfunction.Text != "1" && HiddenFieldfunction.Text != "2" && HiddenFieldfunction.Text != "3" && HiddenFieldfunction.Text != "4" && HiddenFieldfunction.Text != "10" && HiddenFieldfunction.Text != "11" && functionid < 1000)
                myButtonimage0.CssClass = "colorwhite  ,  width15 , height18 , backcolortabfocus , normalblocknomargin , plaatje";
            else
                myButtonimage0.CssClass = "colorwhite  ,  width15 , height18 , backcolortabnofocus , normalblocknomargin , plaatje";
         
            // The image sends function 5 through the client func handler and the text button sends
            // 0. Both highlight pan0 on hover.
            myButtonimage0.Attributes.Add("onclick", "return func(5);");
            myButtonimage0.Attributes.Add("onmouseover", "return divcolor('pan0', 0);");
            myButtonimage0.Attributes.Add("onmouseout", "return divcolor('pan0', 1);");
            UpdatePanel1.ContentTemplateContainer.Controls.Add(myButtonimage0);


            Button myButton0 = new Button();
            myButton0.ID = "Queue";
            myButton0.Text = get_tekst(0);
            myButton0.Attributes.Add("onclick", "return func(0);");
            myButton0.Attributes.Add("onmouseover", "return divcolor('pan0', 0);");
            myButton0.Attributes.Add("onmouseout", "return divcolor('pan0', 1);");
            
            
           if (HiddenFieldfunction.Text != "1" && HiddenFieldfunction.Text != "2" && HiddenFieldfunction.Text != "3" && HiddenFieldfunction.Text != "4" && HiddenFieldfunction.Text != "10" && HiddenFieldfunction.Text != "11" && functionid < 1000 )
           { 
               myButton0.CssClass = "colorwhite  ,  width138 , height18 , backcolortabfocus , normalblocknomargin";
               // This is the same condition that gives the queue image its focus class, so the
               // image and the button always change focus together.
               activetab = 0;
           }
           else
               myButton0.CssClass = "colorwhite  ,  width138 , height18 , backcolortabnofocus , normalblocknomargin";
         
           UpdatePanel1.ContentTemplateContainer.Controls.Add(myButton0);
        
        
        
        //stat
        
        //definiton of the first border part of the menu  //
            Label myLabel9 = new Label();
            myLabel9.Text = "";
            myLabel9.ID = "tesje2";
            myLabel9.EnableViewState = false;
            myLabel9.CssClass = "colorwhite  ,  width0 , height18 , backcolortabfocus , normalblock";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(myLabel9);
        
        
        
            ImageButton myButtonimage10 = new ImageButton();
            
            // The Gemist image is grey only for function 10. It turns orange only for function 11,
            // when rows with missedcalls = 0 exist.
            if (HiddenFieldfunction.Text == "10")
                myButtonimage10.ImageUrl = "images\\Filter_GRIJS_500.png";
            else
                myButtonimage10.ImageUrl = "images\\Filter_WIT_500.png";

            
            myButtonimage10.ID = "Statpic2";

            if (HiddenFieldfunction.Text == "10" || HiddenFieldfunction.Text == "11")
            {
                myButtonimage10.CssClass = "colorwhite  ,  width15 , height18 , backcolortabfocus , normalblocknomargin , plaatje";
                
                // In this branch activetab becomes 10 or 11, and both values later light up pan10.
                if (HiddenFieldfunction.Text == "10")
                    activetab = 10;
                else
                {
                    activetab = 11;

                    int gemist_filtered = 0;
                    string sqlstring = String.Empty;
                    try
                    {
                        string connectionstring = VGglobal.get_registry_generalconnectionstring("user");

                        // Counts this user's rows with missedcalls = 0. On failure the count stays
                        // 0 and the image stays white.
                        sqlstring = String.Format("select count(*) from svg_ta_queuemembers where userid = {0} and missedcalls = 0", get_userid());

                        using (SqlConnection conn = new SqlConnection(connectionstring))
                        {
                            conn.Open();
                            using (SqlCommand cmd = new SqlCommand(sqlstring, conn))
                            {
                                gemist_filtered = Convert.ToInt32(cmd.ExecuteScalar());
                            }
                        }
                    }
                    catch (Exception seconderrfil)
                    {
                        VGglobal.global_log_to_file("user", sqlstring, 67, 0);
                        VGglobal.global_log_to_file("user", String.Format("Error in determining filter active in missed {0}", seconderrfil.Message), 67, 0);
                    }
                    if (gemist_filtered > 0)
                        myButtonimage10.ImageUrl = "images\\Filter_ORANJE_500.png";

                }
            
            
            }
            else
                myButtonimage10.CssClass = "colorwhite  ,  width15 , height18 , backcolortabnofocus , normalblocknomargin , plaatje";
            
            if (!donotperform)
            {
                myButtonimage10.Attributes.Add("onclick", "return func(10);");
                myButtonimage10.Attributes.Add("onmouseover", "return divcolor('pan10', 0);");
                myButtonimage10.Attributes.Add("onmouseout", "return divcolor('pan10', 1);");
            }
            
    
            UpdatePanel1.ContentTemplateContainer.Controls.Add(myButtonimage10);
        
        
        
            Button myButton1 = new Button();
            myButton1.ID = "Gemist";
            // The image asks for function 10 and this button asks for 11. Both share the pan10
            // underline.
            myButton1.Text = get_tekst(10);
            if (!donotperform)
            {

                myButton1.Attributes.Add("onclick", "return func(11);");
                myButton1.Attributes.Add("onmouseover", "return divcolor('pan10', 0);");
                myButton1.Attributes.Add("onmouseout", "return divcolor('pan10', 1);");
            }

            if (HiddenFieldfunction.Text == "10" || HiddenFieldfunction.Text == "11" )

                myButton1.CssClass = "colorwhite  ,  width57 , height18 , backcolortabfocus , normalblocknomargin";
            else
                myButton1.CssClass = "colorwhite  ,  width57 , height18 , backcolortabnofocus , normalblocknomargin";
            
            UpdatePanel1.ContentTemplateContainer.Controls.Add(myButton1);
        
        
        
        //definiton of a middle border part of the menu  1.. whole
            Button mybutton2 = new Button();
            mybutton2.ID = "Voorkeuren";
            mybutton2.Text = get_tekst(2);

            if (voorkeur_level < 2)
            {
                mybutton2.Attributes.Add("onclick", "return func(3);");
                mybutton2.Attributes.Add("onmouseover", "return divcolor('pan3', 0);");
                mybutton2.Attributes.Add("onmouseout", "return divcolor('pan3', 1);");
            }

            // Sub-screens (function 1000 and up) are shown as part of this tab, so the settings
            // tab stays focused while one is open.
            if (HiddenFieldfunction.Text == "3" || functionid >= 1000)
            {
                mybutton2.CssClass = "colorwhite  ,  width72 , height18 , backcolortabfocus , normalblock";
                activetab = 3;
            }
            else
                mybutton2.CssClass = "colorwhite  ,  width72 , height18 , backcolortabnofocus , normalblock";

            
            UpdatePanel1.ContentTemplateContainer.Controls.Add(mybutton2);

            
            
            
            //definiton of the last border part of the menu  //
            Button myButton3 = new Button();
            // The Gebruikers tab has no level check and is always clickable. Function 4 focuses
            // it.
            myButton3.ID = "Gebruikers";
            myButton3.Text = get_tekst(3);
            myButton3.Attributes.Add("onclick", "return func(4);");
            myButton3.Attributes.Add("onmouseover", "return divcolor('pan4', 0);");
            myButton3.Attributes.Add("onmouseout", "return divcolor('pan4', 1);");
            myButton3.ForeColor = System.Drawing.Color.FromArgb(255, 255, 255);
            myButton3.Font.Bold = true;
            if (HiddenFieldfunction.Text == "4")
           {
               myButton3.CssClass = "colorwhite  ,  width72 , height18 , backcolortabfocus , rightblock";
               activetab = 4;
           }
            else
                myButton3.CssClass = "colorwhite  ,  width72 , height18 , backcolortabnofocus , rightblock";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(myButton3);
            
            
            
            //definiton of the bottom of the menu  //
            Panel myPan1 = new Panel();
            // This zero-size panel separates the tab row from the row of underline panels that
            // follows.
            myPan1.CssClass = "bothblock , height0 , width0";
            myPan1.EnableViewState = false;
            UpdatePanel1.ContentTemplateContainer.Controls.Add(myPan1);
            
            
            
            //*** second HTML line ***//
            //definiton of the first border part of the menu  //
            
            //always perform actions get statuswarning.text
            string warningindicator = statuswarning.Text;
            
            Panel myPan2 = new Panel();
            myPan2.ID = "pan0";
            // There are three states. Any non-empty value other than "2" keeps the red warning
            // classes and skips the query. A value of "" or "2" queries the inactive count. A
            // count above 0 turns "" into "2", and a count of 0 turns "2" back into "". So "2"
            // marks a warning that this code itself raised.
            if (warningindicator.Length > 0 & warningindicator != "2")
            {
                VGglobal.global_log_to_file("user", "Statuswarning is on", 557, 4);
                
                
                // The warning class has a focus and a no-focus variant, chosen by hover focus or
                // by the queue tab being active.
                if (buttonfocus == "pan0" || activetab == 0)
                    myPan2.CssClass = "backcolorstatuswarningfocus , leftblock , height3 , width153 , plaatje";
                else
                    myPan2.CssClass = "backcolorstatuswarningnofocus , leftblock , height3 , width153 , plaatje";
            }
            else
            {
                VGglobal.global_log_to_file("user", "Statuswarning is off", 557, 4);
                
                //get count of logged out
                long agentid = get_userid();

                // The number of the user's queues counted as inactive chooses between the green
                // and the orange underline.
                int queue_count = get_inactive_count_for_user (agentid);
                VGglobal.global_log_to_file("user", "Statuswarning is off", 557, 4);
                if (queue_count == 0)
                {
                    //all is well
                
                    if (buttonfocus == "pan0" || activetab == 0)
                        myPan2.CssClass = "backcolorgreenfocus , leftblock , height3 , width153 , plaatje";
                    else
                        myPan2.CssClass = "leftblock , height3 , width153 , plaatje";


                    // Clears only the "2" set by this code, so a warning from any other value is
                    // never removed here.
                    if (warningindicator == "2")
                        statuswarning.Text = "";
                    
                }
                else
                {
                    
                    //all is not well
                    if (buttonfocus == "pan0" || activetab == 0)
                        myPan2.CssClass = "backcolorstatusorangewarningfocus , leftblock , height3 , width153 , plaatje";
                    else
                        myPan2.CssClass = "backcolorstatusorangewarningnofocus , leftblock , height3 , width153 , plaatje";
                    
                    if (warningindicator == "")
                        statuswarning.Text = "2";
                }
            
            }
            



            UpdatePanel1.ContentTemplateContainer.Controls.Add(myPan2);
            
            


        
            //definiton of a middle section button area //
            Panel myPan4 = new Panel();
            myPan4.ID = "pan10";
            // Function 10 and function 11 both highlight this underline.
            if (buttonfocus == "pan10" || activetab == 10 || activetab == 11)
                myPan4.CssClass = "backcolorgreenfocus , normalblock , height3 , width72 , plaatje";
            else
                myPan4.CssClass = "normalblock , height3 , width72 , plaatje";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(myPan4);

            
            
            
            
            //definiton of a middle section button area //
            
            Panel myPan3 = new Panel();
            myPan3.ID = "pan3";
            myPan3.EnableViewState = false;
            if (buttonfocus == "pan3" || activetab == 3)
                myPan3.CssClass = "normalblock , backcolorgreenfocus , height3 , width72";
            else
                myPan3.CssClass = "normalblock , height3 , width72";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(myPan3);
            
            
            //definiton of a middle section button area //
            Panel myPan5 = new Panel();
            // The Gebruikers underline lights up on hover focus or when function 4 is active.
            if (buttonfocus == "pan4" || activetab == 4)
                myPan5.CssClass = "rightblock , backcolorgreenfocus , height3 , width72";
            else
                myPan5.CssClass = "rightblock , height3 , width72";
            myPan5.ID = "pan4";
            myPan5.EnableViewState = false;

            UpdatePanel1.ContentTemplateContainer.Controls.Add(myPan5);
            
            
                
            //definiton of the bottom pan part of the menu  //
            Panel myPan6 = new Panel();
            myPan6.CssClass = "bothblock , height0 , width0";
            myPan6.EnableViewState = false;
            UpdatePanel1.ContentTemplateContainer.Controls.Add(myPan6);

        
        
        }

        else
        //dashboard version
        {
            
            
          //definiton of the first border part of the menu  //
            Label myLabel0dash = new Label();
            myLabel0dash.Text = "";
            myLabel0dash.ID = "tesje";
            myLabel0dash.EnableViewState = false;
            myLabel0dash.CssClass = "colorwhite  ,  width0 , height18 , backcolortabfocus , normalblocknomargin";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(myLabel0dash);
        

        
            // The dashboard layout replaces the queue tab with a statistics tab (functions 8 and
            // 9). It keeps the Gemist tab, drops Voorkeuren and Gebruikers, and adds a date-time
            // label.
            ImageButton myButtonimage0dash = new ImageButton();

//Opmaak alleen van de buttons en de attributen

            if (HiddenFieldfunction.Text == "8")
                myButtonimage0dash.ImageUrl = "images\\Filter_GRIJS_500.png";
            else
            {
                myButtonimage0dash.ImageUrl = "images\\Filter_WIT_500.png";
            
                // The orange check runs for function 9 or an empty field, and counts rows with
                // dashboard = 0. Function 8 shows the grey image without querying.
                if (HiddenFieldfunction.Text == "9" || HiddenFieldfunction.Text == "")
                {
                    int queue_missed = 0;
                    string sqlstring = String.Empty;
                    try
                    {
                        string connectionstring = VGglobal.get_registry_generalconnectionstring("user");

                        sqlstring = String.Format("select count(*) from svg_ta_queuemembers where userid = {0} and dashboard = 0", get_userid());

                        using (SqlConnection conn = new SqlConnection(connectionstring))
                        {
                            conn.Open();
                            using (SqlCommand cmd = new SqlCommand(sqlstring, conn))
                            {
                                queue_missed = Convert.ToInt32(cmd.ExecuteScalar());
                            }
                        }
                    }
                    catch (Exception seconderr)
                    {
                        VGglobal.global_log_to_file("user", sqlstring, 67, 0);
                        VGglobal.global_log_to_file("user", String.Format("Error in determining filter active in missed {0}", seconderr.Message), 67, 0);
                    }
                    if (queue_missed > 0)
                        myButtonimage0dash.ImageUrl = "images\\Filter_ORANJE_500.png";

                }
            
            
            }
            
            myButtonimage0dash.ID = "Statpic";
            // The statistics tab is focused for every function except 10 and 11. Function 8 sets
            // activetab 8, and anything else, including empty, sets activetab 9.
            if (HiddenFieldfunction.Text != "10" && HiddenFieldfunction.Text != "11")
                myButtonimage0dash.CssClass = "colorwhite  ,  width15 , height18 , backcolortabfocus , normalblocknomargin , plaatje";
            else
                myButtonimage0dash.CssClass = "colorwhite  ,  width15 , height18 , backcolortabnofocus , normalblocknomargin , plaatje";
         
            if (!donotperform)
            {

                myButtonimage0dash.Attributes.Add("onclick", "return func(8);");
                myButtonimage0dash.Attributes.Add("onmouseover", "return divcolor('pan8', 0);");
                myButtonimage0dash.Attributes.Add("onmouseout", "return divcolor('pan8', 1);");
            }
            UpdatePanel1.ContentTemplateContainer.Controls.Add(myButtonimage0dash);


            Button myButton0dash = new Button();
            myButton0dash.ID = "Statistieken";
            myButton0dash.Text = get_tekst(9);
            if (!donotperform)
            {

                myButton0dash.Attributes.Add("onclick", "return func(9);");
                myButton0dash.Attributes.Add("onmouseover", "return divcolor('pan8', 0);");
                myButton0dash.Attributes.Add("onmouseout", "return divcolor('pan8', 1);");
            }

            if (HiddenFieldfunction.Text != "10" && HiddenFieldfunction.Text != "11")
            { 
               myButton0dash.CssClass = "colorwhite  ,  width138 , height18 , backcolortabfocus , normalblocknomargin";
               
               // Example: "" or "0" gives activetab 9, "8" gives 8, and "10" leaves this branch.
               if (HiddenFieldfunction.Text == "8")
                 activetab = 8;
               else
                  activetab = 9;
               
            }
            else
               myButton0dash.CssClass = "colorwhite  ,  width138 , height18 , backcolortabnofocus , normalblocknomargin";
         
           UpdatePanel1.ContentTemplateContainer.Controls.Add(myButton0dash);
        
        
        
        //stat
        
        //definiton of the first border part of the menu  //
            Label myLabel9dash = new Label();
            myLabel9dash.Text = "";
            myLabel9dash.ID = "tesje2";
            myLabel9dash.EnableViewState = false;
            myLabel9dash.CssClass = "colorwhite  ,  width0 , height18 , backcolortabfocus , normalblock";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(myLabel9dash);
        
        
        
            ImageButton myButtonimage10dash = new ImageButton();
            
           
            // Same rules as in the normal layout: grey for 10, orange for 11 when rows with
            // missedcalls = 0 exist.
            if (HiddenFieldfunction.Text == "10")
                myButtonimage10dash.ImageUrl = "images\\Filter_GRIJS_500.png";
            else
                myButtonimage10dash.ImageUrl = "images\\Filter_WIT_500.png";

            
            myButtonimage10dash.ID = "Statpic2";

            if (HiddenFieldfunction.Text == "10" || HiddenFieldfunction.Text == "11")
            {
                myButtonimage10dash.CssClass = "colorwhite  ,  width15 , height18 , backcolortabfocus , normalblocknomargin , plaatje";
                
                if (HiddenFieldfunction.Text == "10")
                    activetab = 10;
                else
                {
                    activetab = 11;

                    int gemist_filtered = 0;
                    string sqlstring = String.Empty;
                    try
                    {
                        string connectionstring = VGglobal.get_registry_generalconnectionstring("user");

                        sqlstring = String.Format("select count(*) from svg_ta_queuemembers where userid = {0} and missedcalls = 0", get_userid());

                        using (SqlConnection conn = new SqlConnection(connectionstring))
                        {
                            conn.Open();
                            using (SqlCommand cmd = new SqlCommand(sqlstring, conn))
                            {
                                gemist_filtered = Convert.ToInt32(cmd.ExecuteScalar());
                            }
                        }
                    }
                    catch (Exception seconderrfil)
                    {
                        VGglobal.global_log_to_file("user", sqlstring, 67, 0);
                        VGglobal.global_log_to_file("user", String.Format("Error in determining filter active in missed {0}", seconderrfil.Message), 67, 0);
                    }
                    if (gemist_filtered > 0)
                        myButtonimage10dash.ImageUrl = "images\\Filter_ORANJE_500.png";

                }
            
            
            }
            else
                myButtonimage10dash.CssClass = "colorwhite  ,  width15 , height18 , backcolortabnofocus , normalblocknomargin , plaatje";
            
            if (!donotperform)
            {


                myButtonimage10dash.Attributes.Add("onclick", "return func(10);");
                myButtonimage10dash.Attributes.Add("onmouseover", "return divcolor('pan10', 0);");
                myButtonimage10dash.Attributes.Add("onmouseout", "return divcolor('pan10', 1);");
            }
            UpdatePanel1.ContentTemplateContainer.Controls.Add(myButtonimage10dash);
        
        
        
            Button myButton1dash = new Button();
            myButton1dash.ID = "Gemist";
            myButton1dash.Text = get_tekst(10);
            if (!donotperform)
            {
                myButton1dash.Attributes.Add("onclick", "return func(11);");
                myButton1dash.Attributes.Add("onmouseover", "return divcolor('pan10', 0);");
                myButton1dash.Attributes.Add("onmouseout", "return divcolor('pan10', 1);");
            }

            if (HiddenFieldfunction.Text == "10" || HiddenFieldfunction.Text == "11" )

                myButton1dash.CssClass = "colorwhite  ,  width57 , height18 , backcolortabfocus , normalblocknomargin";
            else
                myButton1dash.CssClass = "colorwhite  ,  width57 , height18 , backcolortabnofocus , normalblocknomargin";
            
            UpdatePanel1.ContentTemplateContainer.Controls.Add(myButton1dash);
        
            Label myLabel3dash = new Label();
            // The label is rebuilt on every request, so it shows the time of the latest postback.
            myLabel3dash.Text = getdatetime();
            myLabel3dash.EnableViewState = false;
            myLabel3dash.CssClass = "normalblock , height18 , width153 , colortijdletter";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(myLabel3dash);
        
        
        //definiton of a bottom border section   //
            Panel myPan4dash = new Panel();
            myPan4dash.CssClass = "bothblock , height0 , width0";
            myPan4dash.EnableViewState = false;
            UpdatePanel1.ContentTemplateContainer.Controls.Add(myPan4dash);
            
            
            
            Panel myPan2dash = new Panel();
            myPan2dash.ID = "pan8";
            // The statistics underline pan8 lights up for functions 8 and 9 and for hover focus on
            // pan8.
            if (buttonfocus == "pan8" || activetab == 8 || activetab == 9)
                myPan2dash.CssClass = "backcolorgreenfocus , leftblock , height3 , width153 , plaatje";
            else
                myPan2dash.CssClass = "leftblock , height3 , width153 , plaatje";

            UpdatePanel1.ContentTemplateContainer.Controls.Add(myPan2dash);

            
            //definiton of a middle section button area //
            Panel myPan4dashb = new Panel();
            myPan4dashb.ID = "pan10";

            if (buttonfocus == "pan10" || activetab == 10 || activetab == 11)
                myPan4dashb.CssClass = "backcolorgreenfocus , normalblock , height3 , width72 , plaatje";
            else
                myPan4dashb.CssClass = "normalblock , height3 , width72 , plaatje";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(myPan4dashb);


            
            //definiton of the bottom of the menu  //
            Panel myPan3dash = new Panel();
            myPan3dash.CssClass = "bothblock , height0 , width0";
            myPan3dash.EnableViewState = false;
            UpdatePanel1.ContentTemplateContainer.Controls.Add(myPan3dash);




        
        }
        
        
        
        //definiton of a middle section button area //
            Panel myPan5dash = new Panel();
            // These two panels close the menu in both layouts.
            myPan5dash.CssClass = "normalblock , height6 , width72, backcolorredeven ";
            myPan5dash.ID = "pan6";
            myPan5dash.EnableViewState = false;
            UpdatePanel1.ContentTemplateContainer.Controls.Add(myPan5dash);
            
        
        
        //definiton of the bottom of the menu  //
            Panel myPan6dash = new Panel();
            myPan6dash.CssClass = "bothblock , height0 , width0";
            myPan6dash.EnableViewState = false;
            UpdatePanel1.ContentTemplateContainer.Controls.Add(myPan6dash);
            
        
        
        
        // A logged-out user keeps polling at the current interval. No content is built.
        if (isloggedout())
        {
            Timer1.Enabled = true;
            return;
        
        }

        // If any of the A, B or C fields is empty, the page retries after 1000 ms and builds
        // nothing else.
        if (HiddenField0A.Text.Length <= 0 || HiddenField0B.Text.Length <= 0 || HiddenField0C.Text.Length <= 0)
        {
            VGglobal.global_log_to_file("user", String.Format("Empty: HidA {0} HidB {1} HidC {2}", HiddenField0A.Text, HiddenField0B.Text, HiddenField0C.Text), 1002, 4);
            Timer1.Interval = 1000;
            Timer1.Enabled = true;
            return;
        }
        long ugent;
        
        // Empty, "0" and "-1" in HiddenField0D all lead to environment setup.
        // create_statuspulldown runs only on this path.
        if (HiddenField0D.Text.Length <= 0 || HiddenField0D.Text == "0" || HiddenField0D.Text == "-1")
        {
            //New SQL environment
            ugent = -1;
            long returncodesql = get_sqlenvironment();
            VGglobal.global_log_to_file("user", String.Format("get_sqlenvironment() returning {0}", returncodesql), 998, 4);
            // A negative result stops polling. -1000 stops silently. Any other negative value adds
            // an error message to UpdatePanel1 and refreshes it.
            if (returncodesql < 0)
            {
                if (returncodesql != -1000)
                {
                    Timer1.Enabled = false;
                    
                    string servername;
                    try
                    {
                       servername = HiddenField0B.Text;
                      // If the auto1server2 query parameter is non-empty, it replaces the hidden
                      // server name. If it is missing, Length throws and the catch keeps
                      // HiddenField0B.
                      string velvodex1server2test = Request.QueryString["auto1server2"];
                       if (velvodex1server2test.Length > 0)
                           servername = velvodex1server2test;
                    }
                    catch (Exception)
                    {
                      servername = HiddenField0B.Text;
                    }

                    // The server name comes from the request, so it is HTML-encoded before being
                    // placed in the markup.
                    string message = String.Format("<h4>Velvodex server {0} not registered in visible queue environment or invalid session reason {1}.</h4>", HttpUtility.HtmlEncode(servername), returncodesql);
                    VGglobal.global_log_to_file("user", message, 1002, 4);

                    Literal messagelitsql = new Literal();
                    messagelitsql.Text = message;
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(messagelitsql);



                    UpdatePanel1.Update();
                
                }
                Timer1.Enabled = false;
                return;
            }
            // After a successful setup the agent id comes from get_userid_special. On later
            // requests, once HiddenField0D is set, it comes from get_userid instead.
            ugent = get_userid_special();
            VGglobal.global_log_to_file("user", String.Format("agentid = {0}, agentname = {1}", ugent, get_username()), 0, 4);
            
 
            create_statuspulldown(dashboard);
            
            
        }
        else
            ugent = get_userid();
        // This is the default interval. Functions 2, 3, 4, 5, 10 and 11, and the dashboard
        // statistics, override it below.
        Timer1.Interval = get_interval_registry();
        
        
        

        // Timer1 is still off here, so a missing agent ends polling until the page is loaded
        // again.
        if (ugent == -1)
        {
            Literal message3lit = new Literal();
            message3lit.Text = "<h4>No visible queue agent.</h4>";

            UpdatePanel1.ContentTemplateContainer.Controls.Add(message3lit);

            UpdatePanel1.Update();
            return;
        }
		VGglobal.global_log_to_file("user", String.Format("checking licenses for userid {0}", ugent), 88, 4);
        int numberoflicenses;
        // The first argument is true for the normal layout and false for the dashboard.
        if (!testlicense(!(dashboard == true), statload, out numberoflicenses))
        {
            //alleen de licentieschermpjes dashboard of wachtenden
            //dashboard laat ook de buttons uit
            if (dashboard)
            {
                // The dashboard shows only its license screen and stops polling. No database row
                // is removed.
                show_nodashboardlicensescreen();
                Timer1.Enabled = false;
                Stati1.Items.Clear();
                UpdatePanel3.Update();
                return;
            }
            //make users inactive 
            //alleen toelaten bij wachtenden
            string sqldelete = String.Empty;
            try
            {
                string connectionstring = VGglobal.get_registry_generalconnectionstring("user");

                // In the normal layout, a failed license check removes the user's waiting row. A
                // delete failure is only logged, and the license screen is still shown.
                sqldelete = String.Format("delete from svg_ta_queuewaitingusers where userid = {0}", ugent);
                using (SqlConnection conn = new SqlConnection(connectionstring))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(sqldelete, conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                VGglobal.global_log_to_file("user", String.Format("Error {0} executing {1}", ex.Message, sqldelete), 188, 0);
            }
            // numberoflicenses is the value set by testlicense and is passed to the screen.
            show_novglicensescreen (numberoflicenses);
            Timer1.Enabled = false;
            Stati1.Items.Clear();
            UpdatePanel3.Update();
            return;
        }
        

        //statistics SQL with control
        if (HiddenFieldfunction.Text == "5")
        {
            // The queue details screen refreshes every 5000 ms.
            Timer1.Interval = 5000;
            get_queue_details();
        }

        if (HiddenFieldfunction.Text == "8")
        {

            
            get_statistics_details();
            Timer1.Enabled = true;
        }

        // In the dashboard, every function except 8, 10 and 11 shows the statistics overview,
        // including empty and 9.
        if (HiddenFieldfunction.Text != "8" && HiddenFieldfunction.Text != "10" && HiddenFieldfunction.Text != "11")
        {
            if (dashboard)
            {
                get_statistics();
                // Example: the first dashboard load polls after 1000 ms, and later loads poll
                // after 20000 ms.
                if (statload)
                    Timer1.Interval = 1000;
                else
                    Timer1.Interval = 20000;
                Timer1.Enabled = true;
            }
        }

        if (HiddenFieldfunction.Text == "10")
        {
            
            // Both Gemist views (10 and 11) poll every 20000 ms in either layout.
            get_gemist_details();
            Timer1.Interval = 20000;
            Timer1.Enabled = true;
        }

        if (HiddenFieldfunction.Text == "11")
        {
           
            get_gemist();
            Timer1.Interval = 20000;
            Timer1.Enabled = true;
        }

//visible queue section
        if (HiddenFieldfunction.Text != "1" && HiddenFieldfunction.Text != "2" && HiddenFieldfunction.Text != "3" && HiddenFieldfunction.Text != "4" && HiddenFieldfunction.Text != "5" && HiddenFieldfunction.Text != "10" && HiddenFieldfunction.Text != "11" && functionid < 1000 && !dashboard)
        {
            if (debug)
                Message.InnerHtml = "<font color=\"blue\">Web2Agent Queue Status (" + Convert.ToString(DateTime.Now) + ")</font>";
            // The visible queue is the default content of the normal layout. It appears when no
            // tab function and no sub-screen is set, including "" and "0".
            Timer1.Enabled = true;
            get_visible_queue();
            

        }
        
        if (HiddenFieldfunction.Text == "2")
        {
            if (debug)
                Message.InnerHtml = "<font color=\"blue\">Web2Agent Report (" + Convert.ToString(DateTime.Now) + ")</font>";
            Timer1.Interval = 5000;
            
        }
        
        if (HiddenFieldfunction.Text == "3")
        {
            if (debug)
                Message.InnerHtml = "<font color=\"blue\">Web2Agent Settings (" + Convert.ToString(DateTime.Now) + ")</font>";

            // An empty Voorkeurchoice shows the settings details. Any value builds the coupled
            // campaigns instead.
            if (Voorkeurchoice.Text == "")
                get_voorkeur_details();
            else
                create_coupled_campaigns();
            
            Timer1.Interval = 5000;
        }
        if (HiddenFieldfunction.Text == "4")
        {
            if (debug)
                Message.InnerHtml = "<font color=\"blue\">Web2Agent Who (" + Convert.ToString(DateTime.Now) + ")</font>";
            Timer1.Interval = 5000;
            show_agents_in_queue();
            
        }

        // Notifications are checked only in the normal layout. Their result can trigger the
        // startup script below.
        if (!dashboard)
            notifyupdate = get_notifications();

        // Integer division by 1000 picks the sub-screen. Example: 3004 / 1000 = 3 calls
        // create_wachtenden(3). 1000–1999 and 3000–3999 call create_wachtenden, 2xxx calls
        // create_tijd, 4xxx calls create_priority and 5xxx calls create_visualpriority. 6000 and
        // above match no builder.
        if (functionid / 1000 == 1)
            create_wachtenden(1);
        if (functionid / 1000 == 2)
        {
            create_tijd();
        }
        
        if (functionid / 1000 == 3)
        {
            create_wachtenden(3);

        }
        if (functionid / 1000 == 4)
        {
            create_priority();

        }
        if (functionid / 1000 == 5)
        {
            create_visualpriority();

        }
        if (debug)
            Div3.InnerHtml = "<font color=\"blue\">Page reload (" + Convert.ToString(DateTime.Now) + ") </font>";
        
        
        //only when needed 
        if (!dashboard)
            if (statload || notifyupdate)
                if (Stati1.Items.Count > 0)
                {
                    string scriptblock;
                   
                    scriptblock = String.Format("<script language=\"'javascript'\">checkcatstartup();</script>");
                    VGglobal.global_log_to_file("user", scriptblock, 553, 4);
                    
                    // The script runs only in the normal layout, only when Stati1 has items, and
                    // only on a first load or after a notification change. The "catfill" key with
                    // the IntPtr type means a repeated registration in the same request adds the
                    // script once.
                    System.Web.UI.ScriptManager.RegisterStartupScript(Page, typeof(IntPtr), "catfill", scriptblock, false);
                }
        
        
        

        // In conditional mode, this call is what re-renders the rebuilt menu and content during a
        // partial postback.
        UpdatePanel1.Update();
        

     // Every path that reaches here keeps polling. This includes functions 2, 3 and 4, whose
     // branches set an interval but do not enable the timer.
     Timer1.Enabled = true;        
    
    
    }
    
    protected void Page_UnLoad(object sender, System.EventArgs e)
    {
    }
    
    protected void Page_PreRender(object sender, System.EventArgs e)
    {
    }

    /// <summary>
    /// Left empty. The refresh work for each postback is done in Page_Load, which ASP.NET runs
    /// before postback event handlers.
    /// </summary>
    protected void UpdateTimer_Tick(object sender, System.EventArgs e)
    {
        
    }
    
    /// <summary>
    /// Writes a fixed thank-you text into Message.
    /// </summary>
    private void HtmlAnchor_Click(Object sender, EventArgs e)
	{
		Message.InnerHtml = "Thank you for clicking the HtmlAnchor control.";
	}
}
