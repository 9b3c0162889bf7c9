/*
 * Saves a user's per-campaign queue settings from postback events fired by controls whose IDs are
 * a five-character prefix followed by the campaign number. Each handler takes that number from the
 * sender's ID and finds sibling controls by rebuilding their IDs with the same suffix. The
 * checkbox handler and the three inbound-mode handlers combine one checkbox and two list
 * selections into a single inbound mode code, which update_inbound stores. The two notify handlers
 * store numbered settings through svg_sp_setagentnotifyvalue. Errors raised inside the try blocks
 * are logged and not rethrown.
 */
#region USINGSECTION
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Data;
#endregion
public partial class uservg : System.Web.UI.Page
{
    #region EventHandling
    /// <summary>
    /// Fires when the "Check" box of a campaign changes. The hundreds come from the "Drppp" list
    /// and the units from the "Dropp" list, and the checkbox sets the lowest bit.
    /// </summary>
    void change_visible_queue(object sender, System.EventArgs e)
    {
        // Stays 0 when the ID has five characters or fewer, so the lookups below then target the
        // controls with suffix "0".
        long campaignid = 0;
        System.Web.UI.WebControls.CheckBox ck = (System.Web.UI.WebControls.CheckBox)sender;
        // Convert.ToInt64 throws FormatException on a suffix that is not numeric, and this handler
        // has no catch.
        if (ck.ID.Length > 5)
            campaignid = Convert.ToInt64(ck.ID.Substring(5));
        string campaigndrop = "Drppp" + Convert.ToString(campaignid);
        string typedrop = "Dropp" + Convert.ToString(campaignid);
        DropDownList dl = (DropDownList)Page.FindControl(campaigndrop);
        DropDownList dt = (DropDownList)Page.FindControl(typedrop);
        // Example: Drppp index 1 and Dropp index 2 give 2*100 + 2*2 = 204, and an unchecked box
        // makes it 205. Both terms are even, so only the checkbox decides odd or even. Dropp
        // indexes up to 49 stay below the hundreds.
        long inboundmode = (dl.SelectedIndex + 1) * 100 + dt.SelectedIndex * 2;
        // An odd code therefore means the box is cleared.
        if (ck.Checked == false)
            inboundmode++;
        update_inbound(campaignid, inboundmode);
    }

    /// <summary>
    /// Fires when a radio list changes. Its own index fills the hundreds, the role the "Drppp" list
    /// has in the other handlers, and "Dropp" supplies the units.
    /// </summary>
    void change_inboundmode(object sender, System.EventArgs e)
    {
        long campaignid = 0;
        System.Web.UI.WebControls.RadioButtonList rl = (System.Web.UI.WebControls.RadioButtonList)sender;
        if (rl.ID.Length > 5)
            campaignid = Convert.ToInt64(rl.ID.Substring(5));
        string checkid = "Check" + Convert.ToString(campaignid);
        string dropid = "Dropp" + Convert.ToString(campaignid);
        CheckBox ck = (CheckBox)Page.FindControl(checkid);
        DropDownList dl = (DropDownList)Page.FindControl(dropid);
        long inboundmode = (rl.SelectedIndex+1) * 100 + dl.SelectedIndex * 2;
        // Records the three inputs at debug level before encoding them.
        string tempstr = string.Format("Werst radio change drop {0} radio {1} check {2}", dl.SelectedIndex, rl.SelectedIndex, ck.Checked);
        VGglobal.global_log_to_file("user", tempstr, 1016, (long)VGglobal.debuglevel.Debugstring);
        if (ck.Checked == false)
            inboundmode++;
        update_inbound(campaignid, inboundmode);
    }
    /// <summary>
    /// Fires when the "Dropp" list changes. The sender supplies the units, and the hundreds are
    /// read from the "Drppp" list, which is held in rl.
    /// </summary>
    void change_inboundmodedrop(object sender, System.EventArgs e)
    {
        long campaignid = 0;
        System.Web.UI.WebControls.DropDownList dl = (System.Web.UI.WebControls.DropDownList)sender;
        if (dl.ID.Length > 5)
            campaignid = Convert.ToInt64(dl.ID.Substring(5));
        string checkid = "Check" + Convert.ToString(campaignid);
        string dropid = "Drppp" + Convert.ToString(campaignid);
        CheckBox ck = (CheckBox)Page.FindControl(checkid);
        DropDownList rl = (DropDownList)Page.FindControl(dropid);
        string tempstr = string.Format("Werst drop change drop {0} radio {1} check {2}", dl.SelectedIndex, rl.SelectedIndex, ck.Checked);
        VGglobal.global_log_to_file("user", tempstr, 1017, (long)VGglobal.debuglevel.Debugstring);
        long inboundmode = (rl.SelectedIndex + 1) * 100 + dl.SelectedIndex * 2;
        if (ck.Checked == false)
            inboundmode++;
        update_inbound(campaignid, inboundmode);        
    }
    /// <summary>
    /// Fires when the "Drppp" list changes. The sender supplies the hundreds and "Dropp" supplies
    /// the units.
    /// </summary>
    void change_inboundmodedrop2(object sender, System.EventArgs e)
    {
        long campaignid = 0;
        System.Web.UI.WebControls.DropDownList dl = (System.Web.UI.WebControls.DropDownList)sender;
        if (dl.ID.Length > 5)
            campaignid = Convert.ToInt64(dl.ID.Substring(5));
        string checkid = "Check" + Convert.ToString(campaignid);
        string dropid = "Dropp" + Convert.ToString(campaignid);
        CheckBox ck = (CheckBox)Page.FindControl(checkid);
        DropDownList rl = (DropDownList)Page.FindControl(dropid);
        long inboundmode = (dl.SelectedIndex + 1) * 100 + rl.SelectedIndex * 2;
        // The labels match the other handlers: "drop" shows the Dropp index and "radio" shows the
        // index that sets the hundreds.
        string tempstr = string.Format("Werst drop2 radio change drop {0} radio {1} check {2}", rl.SelectedIndex, dl.SelectedIndex, ck.Checked);
        VGglobal.global_log_to_file("user", tempstr, 1018, (long)VGglobal.debuglevel.Debugstring);
        if (ck.Checked == false)
            inboundmode++;
        update_inbound(campaignid, inboundmode);
    }
    /// <summary>
    /// Stores the selected index of a campaign's dropdown as notify item 1.
    /// </summary>
    void change_notifydrop(object sender, System.EventArgs e)
    {
        long campaignid = 0;
        DropDownList dl = (DropDownList)sender;
        // The ID is parsed before the try block, so a suffix that is not numeric is not caught by
        // this handler.
        if (dl.ID.Length > 5)
            campaignid = Convert.ToInt64(dl.ID.Substring(5));
        string tempstr = string.Format("change_notifydrop {0} value {1}", dl.ID, dl.SelectedIndex);
        VGglobal.global_log_to_file("user", tempstr, 1019, (long)VGglobal.debuglevel.Debugstring);
        string connectionstring = VGglobal.get_registry_generalconnectionstring("user");
        try
        {
            using (SqlConnection conn = new SqlConnection(connectionstring))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("svg_sp_setagentnotifyvalue", conn))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // AddWithValue infers each type from the value, and every parameter is then
                    // forced to an Int input. Parameters are addressed by position, so the order
                    // of the Add calls must match the indexes 0 to 3.
                    cmd.Parameters.AddWithValue("@userid", get_userid());
                    cmd.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[0].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@campaignid", campaignid);
                    cmd.Parameters[1].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[1].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@item", 1);
                    cmd.Parameters[2].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[2].Direction = System.Data.ParameterDirection.Input;
                    // This is the zero-based index, not the text of the item.
                    cmd.Parameters.AddWithValue("@value", dl.SelectedIndex);
                    cmd.Parameters[3].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[3].Direction = System.Data.ParameterDirection.Input;
                    cmd.ExecuteNonQuery();
                }
            }
        }
        catch (Exception ex)
        {
            // The failure is logged at Fatal2 and the event ends without rethrowing.
            tempstr = string.Format("Error in change_notifydrop {0}", ex.Message);
            VGglobal.global_log_to_file("user", tempstr, 1020, (long)VGglobal.debuglevel.Fatal2);
        }
    }
    /// <summary>
    /// Maps a text box family to notify items 2 to 6 and stores one integer per item.
    /// </summary>
    void change_notifytext(object sender, System.EventArgs e)
    {
        int campaignid = 0;
        long item = 0;
        int value = 0;
        string connectionstring = VGglobal.get_registry_generalconnectionstring("user");
        TextBox tb = (TextBox)sender;
        try
        {
            if (tb.ID.Length > 5)
            {
                // The suffix is parsed inside the try block, so a bad ID is logged here rather
                // than thrown.
                campaignid = Convert.ToInt32(tb.ID.Substring(5));
                // The first four characters choose the branch, and the fifth (index 4) is skipped.
                // For the colour families that character is the r, g or b channel, so every
                // channel box of a colour reaches the same branch.
                string prefix = tb.ID.Substring(0, 4);
                if (prefix == "icon")
                {
                    // Empty or non-numeric text throws FormatException, which the catch at the end
                    // logs, and nothing is saved.
                    value = Convert.ToInt32(tb.Text);
                    item = 2;
                }
                if (prefix == "neui")
                {
                    string tempid;
                    tempid = "neuir" + Convert.ToString(campaignid);
                    // All three channel boxes are read again, not only the sender, so the stored
                    // value always holds the whole colour.
                    TextBox boxr = (TextBox)Page.FindControl(tempid);
                    tempid = "neuig" + Convert.ToInt32(campaignid);
                    TextBox boxg = (TextBox)Page.FindControl(tempid);
                    tempid = "neuib" + Convert.ToInt32(campaignid);
                    TextBox boxb = (TextBox)Page.FindControl(tempid);
                    int valuer = Convert.ToInt32(boxr.Text);
                    int valueg = Convert.ToInt32(boxg.Text);
                    int valueb = Convert.ToInt32(boxb.Text);
                    // Packs three decimal groups: r=255, g=128, b=0 gives 255*1000000 + 128*1000 +
                    // 0 = 255128000. Each channel must be 0 to 999 to decode back cleanly, and r
                    // above 2147 exceeds the Int32 range.
                    value = (valuer * 1000000) + (valueg * 1000) + valueb;
                    item = 3;
                }
                if (prefix == "neut")
                {
                    string tempid;
                    tempid = "neutr" + Convert.ToString(campaignid);
                    TextBox boxr = (TextBox)Page.FindControl(tempid);
                    tempid = "neutg" + Convert.ToInt32(campaignid);
                    TextBox boxg = (TextBox)Page.FindControl(tempid);
                    tempid = "neutb" + Convert.ToInt32(campaignid);
                    TextBox boxb = (TextBox)Page.FindControl(tempid);
                    int valuer = Convert.ToInt32(boxr.Text);
                    int valueg = Convert.ToInt32(boxg.Text);
                    int valueb = Convert.ToInt32(boxb.Text);
                    // Uses the same packing as item 3, stored as item 4.
                    value = (valuer * 1000000) + (valueg * 1000) + valueb;
                    item = 4;
                }
                if (prefix == "redi")
                {
                    string tempid;
                    tempid = "redir" + Convert.ToString(campaignid);
                    TextBox boxr = (TextBox)Page.FindControl(tempid);
                    tempid = "redig" + Convert.ToInt32(campaignid);
                    TextBox boxg = (TextBox)Page.FindControl(tempid);
                    tempid = "redib" + Convert.ToInt32(campaignid);
                    TextBox boxb = (TextBox)Page.FindControl(tempid);
                    int valuer = Convert.ToInt32(boxr.Text);
                    int valueg = Convert.ToInt32(boxg.Text);
                    int valueb = Convert.ToInt32(boxb.Text);
                    // Uses the same packing, stored as item 5.
                    value = (valuer * 1000000) + (valueg * 1000) + valueb;
                    item = 5;
                }
                if (prefix == "redt")
                {
                    string tempid;
                    tempid = "redtr" + Convert.ToString(campaignid);
                    TextBox boxr = (TextBox)Page.FindControl(tempid);
                    tempid = "redtg" + Convert.ToInt32(campaignid);
                    TextBox boxg = (TextBox)Page.FindControl(tempid);
                    tempid = "redtb" + Convert.ToInt32(campaignid);
                    TextBox boxb = (TextBox)Page.FindControl(tempid);
                    int valuer = Convert.ToInt32(boxr.Text);
                    int valueg = Convert.ToInt32(boxg.Text);
                    int valueb = Convert.ToInt32(boxb.Text);
                    // Uses the same packing, stored as item 6.
                    value = (valuer * 1000000) + (valueg * 1000) + valueb;
                    item = 6;
                }
            }
            // Runs even when no prefix matched, and then sends item 0 and value 0.
            using (SqlConnection conn = new SqlConnection(connectionstring))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("svg_sp_setagentnotifyvalue", conn))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@userid", get_userid());
                    cmd.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[0].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@campaignid", campaignid);
                    cmd.Parameters[1].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[1].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@item", item);
                    cmd.Parameters[2].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[2].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@value", value);
                    cmd.Parameters[3].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[3].Direction = System.Data.ParameterDirection.Input;
                    cmd.ExecuteNonQuery();
                }
            }
        }
        catch (Exception ex)
        {
            // Logs parsing, lookup and database failures alike, with code 1021.
            string tempstr = string.Format("Error in change_notifytext {0}", ex.Message);
            VGglobal.global_log_to_file("user", tempstr, 1021, (long)VGglobal.debuglevel.Fatal2);
        }
    }
    #endregion
    #region Functions
    /// <summary>
    /// Writes the inbound mode code built by the four handlers above for the current user and
    /// campaign.
    /// </summary>
    void update_inbound(long campaignid, long inboundmode)
    {
        long userid = get_userid();
        string connectionstring = VGglobal.get_registry_generalconnectionstring("user");
        // The log entry is written before the database call, so it appears even when the write
        // fails.
        string tempstr = string.Format("update_inbound svg_sp_setuserinboundmode userid {0}  queuenameid {1} inboundmode {2}", userid, campaignid, inboundmode);
        VGglobal.global_log_to_file("user", tempstr, 1022, (long)VGglobal.debuglevel.Debugstring);
        try
        {
            using (SqlConnection conn = new SqlConnection(connectionstring))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("svg_sp_setuserinboundmode", conn))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@userid", get_userid());
                    cmd.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[0].Direction = System.Data.ParameterDirection.Input;
                    // The campaign number is sent as the queue name ID.
                    cmd.Parameters.AddWithValue("@queuenameid", campaignid);
                    cmd.Parameters[1].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[1].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@inboundmode", inboundmode);
                    // All three values are held as long locals but are sent as 32-bit Int
                    // parameters.
                    cmd.Parameters[2].SqlDbType = System.Data.SqlDbType.Int;
                    cmd.Parameters[2].Direction = System.Data.ParameterDirection.Input;
                    cmd.ExecuteNonQuery();
                }
            }
        }
        catch (Exception ex)
        {
            // Logged with code 1030 and level 0, and not rethrown, so the calling handler ends
            // normally.
            VGglobal.global_log_to_file("user", string.Format("Error in update_inbound {0}", ex.Message), 1030, 0);
        }
    }
    #endregion
}
