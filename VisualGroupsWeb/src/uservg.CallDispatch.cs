/*
 * Builds a block of four priority rows for one queue and saves the row the user clicks. The queue
 * comes from subfuncinfo, and id 0 means the general setting for all queues. create_priority loads
 * the user's queue settings through svg_sp_getqueuesforusers. It ticks the row that matches the
 * stored priority and wires each row's text button and tick image to the two click handlers below.
 * Both handlers read the row digit from the clicked control's ID and turn it into a status. They
 * store the status with svg_sp_setuserinboundmode and pass it on to
 * VGglobal.update_velvodex_group_parallel for queues whose call strategy is 5. They then trim
 * HiddenFieldfunction, refresh UpdatePanel4 and start Timer1 after 100 ms.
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
using System.Web.UI.WebControls.Adapters;
using System.Web.Configuration;
using System.Data.SqlClient;
using System.Collections.Generic;



public partial class uservg : System.Web.UI.Page
{   
   
    /// <summary>
    /// Adds the priority block to UpdatePanel1: two header labels, a spacer, then four rows of
    /// label, text button and tick image. Any exception is caught at the end and logged with code
    /// 1031, so controls added before the failure stay on the page.
    /// </summary>
    void create_priority()
    {
        // Counts the rows read from the procedure so the first one can be told apart. It is later
        // reused as the loop index.
        int inf = 0; 
        string constring = VGglobal.get_registry_generalconnectionstring("user");
        int rows=7;
        try
        {
            // A missing "rows" key gives a null string, which Convert.ToInt32 turns into 0. Text
            // that is not a number throws and falls back to 7.
            rows = Convert.ToInt32(Request.QueryString["rows"]);
        }
        catch (System.Exception) { rows=7; }
        // Keeps rows at 7 or more. This matters later, where inf % rows is used as a switch value.
        if( rows < 7 )
            rows = 7;
        
        try
        {
            List<FULLCRITERIA> allcriteria = new List<FULLCRITERIA>();

            using (SqlConnection con = new SqlConnection(constring))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand("svg_sp_getqueuesforusers", con))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // The procedure is filtered only by the current user id, so the result holds
                    // every queue known for that user.
                    cmd.Parameters.AddWithValue("@userid", this.get_userid());
                    cmd.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[0].Direction = System.Data.ParameterDirection.Input;
                  
                    SqlDataReader dr = cmd.ExecuteReader();
                    // The first Read happens here, and the do-while then walks every remaining
                    // row. An empty result adds nothing to allcriteria.
                    if ( dr.Read() ) do
                    {
                            // Because of this, allcriteria index 0 holds the procedure's second
                            // row, not its first.
                            if( inf == 0)
                            {
                                // The first row's columns are checked and read, but the values are
                                // thrown away.
                                if( !dr.IsDBNull(0) ) { dr.GetInt32(0); }
                                if( !dr.IsDBNull(2) ) { dr.GetInt32(2); }
                                if( !dr.IsDBNull(3) ) { dr.GetInt32(3);}
                            }
                            else
                            {
                                FULLCRITERIA row = new FULLCRITERIA();
                                // Each NULL column gets a default value. A NULL priority becomes
                                // 5, which create_priority later shows as row 0.
                                if( dr.IsDBNull(0) ) { row.campaignid = 0; } else { row.campaignid = dr.GetInt32(0); }
                                if( dr.IsDBNull(1) ) { row.campaignname = string.Empty; } else { row.campaignname = dr.GetString(1); }
                                // A NULL mode defaults to 2, not 0 like the other integer columns.
                                if( dr.IsDBNull(2) ) {  row.Mode = 2; } else { row.Mode = dr.GetInt32(2);}
                                if( dr.IsDBNull(3) ) { row.priority = 5; } else { row.priority = dr.GetInt32(3); }
                                if( dr.IsDBNull(4) ) { row.notifynrcrit = 0; } else { row.notifynrcrit = dr.GetInt32(4); }
                                if( dr.IsDBNull(5) ) { row.notifytimecrit = 0; } else { row.notifytimecrit = dr.GetInt32(5); }
                                if( dr.IsDBNull(6) ) { row.greencolourbg = 0; } else { row.greencolourbg = dr.GetInt32(6); }
                                if( dr.IsDBNull(7) ) { row.greencolourfg = 0; } else { row.greencolourfg = dr.GetInt32(7); }
                                if( dr.IsDBNull(8) ) { row.redcolourbg = 0; } else { row.redcolourbg = dr.GetInt32(8); }
                                if( dr.IsDBNull(9) ) { row.redcolourfg = 0;} else { row.redcolourfg = dr.GetInt32(9); }
                        
                               
                                allcriteria.Add(row);
                            }
                            inf = inf + 1;
                    } while (dr.Read());
                    dr.Close();
                }


                int queueindex = -1;
                // subfuncinfo holds the selected queue id, where 0 means the general setting. Text
                // that is not a number throws and ends the method in the outer catch.
                int campaignid = Convert.ToInt32(subfuncinfo.Text);
                inf = 0;
        
                // The loop does not stop at the first match. If an id appears more than once,
                // queueindex ends up on the last match.
                for(; inf < allcriteria.Count; inf++ )
                     if( campaignid == allcriteria[inf].campaignid ) queueindex = inf;

                int val = -1;
                // Maps the stored priority to the row to tick. 1..4 gives row 1, above 5 gives row
                // 2, and 0 gives row 3. Exactly 5, or a negative value, gives row 0. This is the
                // reverse of the actstatus mapping in the handlers, so 3 shows row 1 and 7 shows
                // row 2.
                // A queue id that is non-zero but not found (page -1) ticks no row, and the
                // guard below leaves out its level rows.
                if( campaignid != 0 && queueindex >= 0) { 
                // Once a queue is found, the row defaults to 0 and each test below can overwrite
                // it. For example, priority 5 keeps 0, and priority 9 gives 2.
                val = 0; 
                   if( allcriteria[queueindex].priority < 5 && allcriteria[queueindex].priority > 0)  val = 1;
    	           if( allcriteria[queueindex].priority > 5)  val = 2;
                   if( allcriteria[queueindex].priority == 0)  val = 3;
                }

                // The first label is an empty header cell placed to the left of the title label.
                Label Headline = new Label();
                Headline.Text = "";
                Headline.EnableViewState = false;
                Headline.CssClass = "leftblock , height18pad , padwidthtotal2init , backcolorheader";
                UpdatePanel1.ContentTemplateContainer.Controls.Add(Headline);
                
                
                Label Headline2 = new Label();
                // For the general setting, the title is built from text ids 23 and 76. For a
                // queue, it is the queue name followed by text 76.
                if( campaignid == 0) Headline2.Text = this.get_tekst(23) + " - " + this.get_tekst(76);
                else                 Headline2.Text = allcriteria[queueindex].campaignname + " - " + this.get_tekst(76);
                Headline2.EnableViewState = false;
                Headline2.CssClass = "leftblock , height18pad , padwidthtotal2 , backcolorheader , verticalalign";
                UpdatePanel1.ContentTemplateContainer.Controls.Add(Headline2);
                
                // These zero-size panels sit between the header and the row area. The same kind of
                // panel closes each row in the loop below.
                Panel pa = new Panel();
                pa.CssClass = "bothblock , height0 , width0";
                pa.EnableViewState = false;
	            UpdatePanel1.ContentTemplateContainer.Controls.Add(pa);
                
                Panel pc = new Panel();
                pc.CssClass = "normalblock , height9 , width72, backcolorredeven ";
                pc.EnableViewState = false;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(pc);
                
                Panel pd = new Panel();
                pd.CssClass = "bothblock , height0 , width0";
                pd.EnableViewState = false;
	            UpdatePanel1.ContentTemplateContainer.Controls.Add(pd);

                // There are no tabs here, so the scroll limit below works out to 1.
                int nrtabs = 0; // aantal tabbladen

                if( queueindex >= 0 || campaignid == 0)
                {
                
                    if( wheelsum1.Text.Length > 0)
                    {
                        try
                        {
                            // Scroll positions above nrtabs + 1 are pulled back to 1 and written
                            // back. For example, "4" becomes "1". Text that is not a number is
                            // left as it is.
                            int scrollpos = Convert.ToInt32(wheelsum1.Text);
                            if(scrollpos > nrtabs+1)
                            {
                                scrollpos = nrtabs+1;
                                wheelsum1.Text = Convert.ToString(scrollpos);
                            }

                        }
                        catch (System.Exception) {}
                    }
                    // The block always has exactly four rows, 0 to 3, and these match the row
                    // numbers the handlers turn into a status.
                    for(inf = 0; inf < 4; inf++ )
                    {
                        Label value11 = new Label();
                        value11.Text = "";
                        value11.EnableViewState = false;
                        // Only cases 0 to 3 can be reached, because inf stays below 4.
                        switch( inf % 7)
                        {
                            case 0: value11.CssClass = "leftblock ,height18 , padwidthtotalinit , backcolor1"; 
                                    break;
                            case 1:
                                    value11.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor2"; 
                                    break;
                            case 2:
                                    value11.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor3"; 
                                    break;
                            case 3:
                                    value11.CssClass = "leftblock ,height18 , padwidthtotalinit , backcolor4"; 
                                    break;
                            case 4:
                                    value11.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor5"; 
                                    break;
                            case 5:
                                    value11.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor6"; 
                                    break;
                            case 6:
                                    value11.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor7"; 
                                    break;
                        }
                        UpdatePanel1.ContentTemplateContainer.Controls.Add(value11);
                    
                        Button btn_tab = new Button();
                        // The row captions come from text ids 77 to 80.
                        btn_tab.Text = this.get_tekst( 77 + inf );
                        btn_tab.EnableViewState = false;
                        switch( inf % 7 )
                        {
                            case 0: btn_tab.CssClass = "leftblock , height18 , padwidthtotal , backcolor1"; 
                              break;
                            case 1:
                              btn_tab.CssClass = "leftblock , height18 , padwidthtotal , backcolor2"; 
                              break;
                            case 2:
                              btn_tab.CssClass = "leftblock , height18 , padwidthtotal ,  backcolor3";
                              break;
                            case 3:
                              btn_tab.CssClass = "leftblock , height18 , padwidthtotal , backcolor4";
                              break;
                            case 4:
                              btn_tab.CssClass = "leftblock , height18 , padwidthtotal , backcolor5";
                              break;
                            case 5:
                              btn_tab.CssClass = "leftblock , height18 , padwidthtotal , backcolor6";
                              break;
                            case 6:
                              btn_tab.CssClass = "leftblock , height18 , padwidthtotal , backcolor7";
                              break;
                        }
                        // The ID ends in the row digit, for example "bpri_2". update_prio_button
                        // reads the five-character prefix and that digit back from the ID.
                        btn_tab.Click += new System.EventHandler(update_prio_button);
                        btn_tab.ID = "bpri_" + Convert.ToString( inf);
                  
	                    UpdatePanel1.ContentTemplateContainer.Controls.Add(btn_tab);
                    
                        ImageButton tickbox = new ImageButton();
                        // At most one row is ticked. With val at -1 (general setting, or no
                        // matching queue), every box is shown unticked.
                        if(inf == val)     tickbox.ImageUrl = "images\\Vink_AAN_500.png";
                        else               tickbox.ImageUrl = "images\\Vink_UIT_500.png";
                        // The "prio_" prefix is five characters, like "bpri_", so both handlers
                        // split the ID at index 5.
                        tickbox.ID = "prio_" + Convert.ToString(inf);
                        // rows is at least 7 and inf is below 4, so inf % rows always equals inf.
                        // The colour classes therefore match the label and button in the same row.
                        switch( inf % rows)
                        {
                            case 0: tickbox.CssClass = "leftblock , height18 , padwidthtotalvinkje , backcolor1"; 
                              break;
                            case 1:
                              tickbox.CssClass = "leftblock , height18 , padwidthtotalvinkje , backcolor2"; 
                              break;
                            case 2:
                              tickbox.CssClass = "leftblock , height18 , padwidthtotalvinkje , backcolor3";
                              break;
                            case 3:
                              tickbox.CssClass = "leftblock , height18 , padwidthtotalvinkje , backcolor4";
                              break;
                            case 4:
                              tickbox.CssClass = "leftblock , height18 , padwidthtotalvinkje , backcolor5";
                              break;
                            case 5:
                              tickbox.CssClass = "leftblock , height18 , padwidthtotalvinkje , backcolor6";
                              break;
                            case 6:
                              tickbox.CssClass = "leftblock , height18 , padwidthtotalvinkje , backcolor7";
                              break;
                        }
                        // Clicking the tick image goes to update_prio. Clicking the caption button
                        // goes to update_prio_button, and both save the same row.
                        tickbox.Click += new System.Web.UI.ImageClickEventHandler(update_prio);
	                    UpdatePanel1.ContentTemplateContainer.Controls.Add(tickbox);
	                   
	                    Panel pb = new Panel();
                        pb.CssClass = "bothblock , height0 , width0";
                        pb.EnableViewState = false;
                        UpdatePanel1.ContentTemplateContainer.Controls.Add(pb);
                    }
                    
                    // The clamped rows value is passed on together with fixed arguments.
                    this.create_empty_longrows( 3, false, false, -1, true,rows);
                }
            }

        }       
    
        catch (System.Exception exc)  { VGglobal.global_log_to_file("user", string.Format("Error in create_priority {0}", exc.Message), 1031, 0); }
    }

/// <summary>
/// Saves the row of the clicked tick image as the user's status for the selected queue, or for the
/// general setting when the id is 0. Failures are logged with code 1060.
/// </summary>
private void update_prio(object sender, EventArgs e)
{
    // strategy stays 0 unless a queue id above 0 is looked up. That keeps the per-queue call near
    // the end from running in the general case.
    int strategy = 0;
    int swyxuserid = 0;
    long userid = 0;
    string constring = VGglobal.get_registry_generalconnectionstring("user");    
    
    ImageButton tickbox = (ImageButton) sender;	               // active or not

    try
    {  
        int actstatus = 5;
        int campaignid = Convert.ToInt32(subfuncinfo.Text);
        // The digit after the prefix is the row number. For example, "prio_2" gives 2.
        int curvalue = Convert.ToInt32(tickbox.ID.Substring(5));
        
        string log = string.Format( "Update tijdscriterium {0}campaign {1} curvalue {2}", tickbox.ID.Substring(0,5), campaignid, curvalue);
        VGglobal.global_log_to_file("user", log, 5003, 4);
        
        // Row 1 becomes status 3, row 2 becomes 7 and row 3 becomes 0. Row 0, or any other number,
        // keeps the default 5. create_priority maps these values back when it ticks a row.
        if( curvalue == 1) actstatus = 3;
        if( curvalue == 2) actstatus = 7;
        if( curvalue == 3) actstatus = 0;
                
        // If the prefix is not "prio_", the database steps are skipped, but the trimming and
        // refresh below still run.
        if( tickbox.ID.Substring(0,5) == "prio_")
        {
        
            using (SqlConnection con = new SqlConnection(constring))
            {
                
                con.Open();
                userid = get_userid();
                if( campaignid > 0)
                { 
                    // The queue's call strategy decides whether the external update runs. Strategy
                    // 5 also needs the user's swyxuserid.
                    string cmdstr = string.Format("select callstrategy from svg_ta_queuenames where queuenameid = {0}", campaignid);
                    using (SqlCommand cmd = new SqlCommand(cmdstr, con))
                    {
                        strategy = (int)cmd.ExecuteScalar();                
                    }
                    if (strategy == 5)
                    {
                        // isnull replaces a NULL swyxuserid with 0 before the result is cast to
                        // int.
                        cmdstr = string.Format("select isnull(swyxuserid, '0') from svg_ta_users where userid = {0}", userid);
                        using (SqlCommand cmd = new SqlCommand(cmdstr, con))
                        {
                            swyxuserid = (int)cmd.ExecuteScalar();                
                        }

                    }
                }
                
                // The stored procedure saves the status for this user and queue. Queue id 0 is
                // passed through as the general setting.
                using ( SqlCommand cmd = new SqlCommand("svg_sp_setuserinboundmode", con))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@userid", userid);
                    cmd.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[0].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@queuenameid", campaignid);
                    cmd.Parameters[1].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[1].Direction = System.Data.ParameterDirection.Input;
                    // The status is sent with 10000 added. For example, row 2 gives status 7 and
                    // is sent as 10007.
                    cmd.Parameters.AddWithValue("@inboundmode", actstatus + 10000);
                    cmd.Parameters[2].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[2].Direction = System.Data.ParameterDirection.Input;
                    cmd.ExecuteNonQuery();
                }

                // In the general case the status is also passed on to every active queue with call
                // strategy 5.
                if(campaignid == 0)
                {
                     string cmdstr = string.Format("select isnull(swyxuserid, '0') from svg_ta_users where userid = {0}", userid);
                    using (SqlCommand cmd = new SqlCommand(cmdstr, con))
                    {
                        swyxuserid = (int)cmd.ExecuteScalar();                
                    }
                   
                    cmdstr = "select queuenameid from svg_ta_queuenames where callstrategy = 5 and active = 1";
                    using (SqlCommand cmd = new SqlCommand(cmdstr, con))
                    {
                        cmd.CommandType = System.Data.CommandType.Text;
                        SqlDataReader dr = cmd.ExecuteReader();
                        if ( dr.Read() ) do
                        {
							// Called once for each non-NULL queue id returned, with the user's
							// swyxuserid, the new status and flag 1.
							if( !dr.IsDBNull(0) )    VGglobal.update_velvodex_group_parallel( dr.GetInt32(0), swyxuserid, actstatus,1);
                        } while (dr.Read());
                        dr.Close();
                    }
                
                
                }
            }
        }

        
        // Keeps only the last three digits. For example, 2015 becomes 15.
        int functionid = Convert.ToInt32(HiddenFieldfunction.Text);
        functionid = functionid % 1000;    
        HiddenFieldfunction.Text = Convert.ToString(functionid);
        // Used only for a single queue with strategy 5. The general case was already handled
        // inside the loop above, with flag 1 instead of 2.
        if( campaignid > 0 && strategy == 5 )  	VGglobal.update_velvodex_group_parallel( campaignid, swyxuserid, actstatus,2);
        
        // Refreshes UpdatePanel4 and starts Timer1 to fire after 100 ms, so that a tick follows
        // soon after the save.
        UpdatePanel4.Update();
        Timer1.Interval = 100;
        Timer1.Enabled = true;
    
    }
         catch (System.Exception ex)
         {
            string log = string.Format( "error in update priority {0} ", ex.Message);
            VGglobal.global_log_to_file("user", log, 1060);  
         }
}

/// <summary>
/// Does the same as update_prio when a row's caption button is clicked instead of its tick image.
/// It expects IDs with the "bpri_" prefix, writes no entry log, passes flags 3 and 4 instead of 1
/// and 2, and logs failures with code 1061.
/// </summary>
private void update_prio_button(object sender, EventArgs e)
{
    int strategy = 0;
    int swyxuserid = 0;
    long userid = 0;
    string constring = VGglobal.get_registry_generalconnectionstring("user");    
    Button presbut = (Button) sender;	            
	
	try
    {   
        int actstatus = 5;
        int campaignid = Convert.ToInt32(subfuncinfo.Text);
        // For example, "bpri_3" gives row 3 and status 0. An ID of "bpri_0" keeps the default
        // status 5.
        int curvalue = Convert.ToInt32(presbut.ID.Substring(5));
        
        if( curvalue == 1) actstatus = 3;
        if( curvalue == 2) actstatus = 7;
        if( curvalue == 3) actstatus = 0;
        
   
        // The database steps run only for IDs with the "bpri_" prefix that create_priority gives
        // the caption buttons.
        if( presbut.ID.Substring(0,5) == "bpri_")
        {
        
            using (SqlConnection con = new SqlConnection(constring))
            {
                
                con.Open();
                userid = get_userid();
                if( campaignid > 0)
                { 
                    string cmdstr = string.Format("select callstrategy from svg_ta_queuenames where queuenameid = {0}", campaignid);
                    using (SqlCommand cmd = new SqlCommand(cmdstr, con))
                    {
                        strategy = (int)cmd.ExecuteScalar();                
                    }
                    if (strategy == 5)
                    {
                        cmdstr = string.Format("select isnull(swyxuserid, '0') from svg_ta_users where userid = {0}", userid);
                        using (SqlCommand cmd = new SqlCommand(cmdstr, con))
                        {
                            swyxuserid = (int)cmd.ExecuteScalar();                
                        }

                    }
                }
                
                using ( SqlCommand cmd = new SqlCommand("svg_sp_setuserinboundmode", con))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@userid", userid);
                    cmd.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[0].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@queuenameid", campaignid);
                    cmd.Parameters[1].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[1].Direction = System.Data.ParameterDirection.Input;
                    // Sends the same value as update_prio for the same row, so the tick image and
                    // the caption button of a row always save the same value.
                    cmd.Parameters.AddWithValue("@inboundmode", actstatus + 10000);
                    cmd.Parameters[2].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[2].Direction = System.Data.ParameterDirection.Input;
                    cmd.ExecuteNonQuery();
                }

                if(campaignid == 0)
                {
                     string cmdstr = string.Format("select isnull(swyxuserid, '0') from svg_ta_users where userid = {0}", userid);
                    using (SqlCommand cmd = new SqlCommand(cmdstr, con))
                    {
                        swyxuserid = (int)cmd.ExecuteScalar();                
                    }
                   
                    cmdstr = "select queuenameid from svg_ta_queuenames where callstrategy = 5 and active = 1";
                    using (SqlCommand cmd = new SqlCommand(cmdstr, con))
                    {
                        cmd.CommandType = System.Data.CommandType.Text;
                        SqlDataReader dr = cmd.ExecuteReader();
                        if ( dr.Read() ) do
                        {
							// Same loop over all active strategy-5 queues as in update_prio, but
							// with flag 3.
							if( !dr.IsDBNull(0) )    VGglobal.update_velvodex_group_parallel( dr.GetInt32(0), swyxuserid, actstatus,3);
                        } while (dr.Read());
                        dr.Close();
                    }
                
                
                }
            }
        }

        
        // Reduces the value in HiddenFieldfunction to its last three digits, the same step
        // update_prio takes.
        int functionid = Convert.ToInt32(HiddenFieldfunction.Text);
        functionid = functionid % 1000;    
        HiddenFieldfunction.Text = Convert.ToString(functionid);
        
        // Used only for a single strategy-5 queue, with flag 4. strategy stays 0 when the id is 0.
        if( campaignid > 0 && strategy == 5 )  	VGglobal.update_velvodex_group_parallel( campaignid, swyxuserid, actstatus,4);
        
        // Triggers the same refresh of UpdatePanel4 and the same 100 ms Timer1 tick as
        // update_prio.
        UpdatePanel4.Update();
        Timer1.Interval = 100;
        Timer1.Enabled = true;
    
    }
       
         catch (System.Exception ex)
         {
            string log = string.Format( "error in update priority button {0} ", ex.Message);
            VGglobal.global_log_to_file("user", log, 1061);  
         }
         
}

}
