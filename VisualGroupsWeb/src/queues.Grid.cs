#region USINGSECTION
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Data;
#endregion
public partial class uservg : System.Web.UI.Page
{
    //! waiting-time steps in seconds from the first row of svg_sp_getqueuesforusers (columns 0, 2, 3, 4, 5)
    int[] campaigngridsteps = new int[5];

    //! the queue grid of queues.aspx once bound on this request
    GridView campaigngrid;

    /// <summary>
    /// The queues.aspx change handlers find a row's sibling controls with Page.FindControl by their
    /// plain ID, but those controls sit in the grid rows (naming containers inside the master's
    /// content), so what the page itself does not find is also looked for in the grid rows. A row
    /// that lacks the id asks its naming containers up to this page again, so the rows are searched
    /// with the grid put aside.
    /// </summary>
    public override Control FindControl(string id)
    {
        Control found = base.FindControl(id);
        GridView grid = campaigngrid;
        campaigngrid = null;
        if (found == null && grid != null)
            foreach (GridViewRow row in grid.Rows)
                if ((found = row.FindControl(id)) != null)
                    break;
        campaigngrid = grid;
        return found;
    }

    #region EventHandling
    /// <summary>
    /// Binds the queue grid of queues.aspx on every request with the agent's queues from
    /// svg_sp_getqueuesforusers. It runs in the load phase, so the row controls exist again before
    /// their posted values are read and their change handlers fire.
    /// </summary>
    protected void campaigngridview_Load(object sender, EventArgs e)
    {
        GridView grid = (GridView)sender;
        campaigngrid = grid;
        DataTable table = new DataTable();
        foreach (string column in new string[] { "id", "name", "active", "quantity", "time", "notify", "icon", "neui", "neut", "redi", "redt" })
            table.Columns.Add(column, column == "name" ? typeof(string) : typeof(int));

        try
        {
            using (SqlConnection con = new SqlConnection(VGglobal.get_registry_generalconnectionstring("user")))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand("svg_sp_getqueuesforusers", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@userid", get_userid());
                    cmd.Parameters[0].SqlDbType = System.Data.SqlDbType.Int;
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        int i = 0;
                        while (reader.Read())
                        {
                            if (i == 0)
                            {
                                int[] stepcolumns = { 0, 2, 3, 4, 5 };
                                for (int s = 0; s < 5; s++)
                                    campaigngridsteps[s] = reader.IsDBNull(stepcolumns[s]) ? 0 : reader.GetInt32(stepcolumns[s]);
                            }
                            else
                            {
                                // A queue without a stored mode counts as mode 2, as in create_wachtenden.
                                int mode = reader.IsDBNull(2) ? 2 : reader.GetInt32(2);
                                DataRow row = table.NewRow();
                                row["id"] = reader.IsDBNull(0) ? 0 : reader.GetInt32(0);
                                row["name"] = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
                                row["active"] = mode;
                                row["quantity"] = mode;
                                row["time"] = mode;
                                row["notify"] = reader.IsDBNull(4) ? 0 : reader.GetInt32(4);
                                row["icon"] = reader.IsDBNull(13) ? 0 : reader.GetInt32(13);
                                row["neui"] = reader.IsDBNull(6) ? 0 : reader.GetInt32(6);
                                row["neut"] = reader.IsDBNull(7) ? 0 : reader.GetInt32(7);
                                row["redi"] = reader.IsDBNull(8) ? 0 : reader.GetInt32(8);
                                row["redt"] = reader.IsDBNull(9) ? 0 : reader.GetInt32(9);
                                table.Rows.Add(row);
                            }
                            i++;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            VGglobal.global_log_to_file("user", string.Format("Error filling campaigngridview {0}", ex.Message), 1024, (long)VGglobal.debuglevel.Fatal2);
        }
        grid.DataSource = table;
        grid.DataBind();
    }

    /// <summary>
    /// Gives each queue row the controls the change handlers look up by ID (prefix of five
    /// characters + queue id): Check (visible, even mode), Dropp (quantity choice = last two digits
    /// of the mode / 2), Drppp and Radio (time choice = hundreds - 1; hundreds 0, like 7, is the
    /// last row, as in create_tijd), Notdr (notification count, item 1), icont (notification icon,
    /// item 2) and the r/g/b boxes of the four colours (items 3 to 6, stored as r*1000000 + g*1000 + b).
    /// </summary>
    protected void campaigngridview_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.Header)
        {
            int[] header = { 0, 88, 27, 75, 26, 26, 38, 37, 40, 39 };
            for (int h = 0; h < header.Length; h++)
                e.Row.Cells[h + 1].Text = get_tekst(header[h]);
            e.Row.Cells[0].Visible = false;
            e.Row.Cells[6].Visible = false;
            return;
        }
        if (e.Row.RowType != DataControlRowType.DataRow)
            return;

        DataRowView row = (DataRowView)e.Row.DataItem;
        string id = Convert.ToString(row["id"]);
        int mode = (int)row["active"];
        // id and icon value only feed the controls; the icon box sits beside the count.
        e.Row.Cells[0].Visible = false;
        e.Row.Cells[6].Visible = false;

        CheckBox check = new CheckBox();
        check.ID = "Check" + id;
        check.Checked = (mode % 2 == 0);
        check.AutoPostBack = true;
        check.CheckedChanged += new EventHandler(change_visible_queue);
        e.Row.Cells[2].Controls.Add(check);

        DropDownList dropp = new DropDownList();
        dropp.ID = "Dropp" + id;
        for (int n = 0; n <= 10; n++)
            dropp.Items.Add(new ListItem(n == 0 ? get_tekst(28) : string.Format("{0} {1} {2}", get_tekst(29), n, get_tekst(30)), Convert.ToString(n)));
        dropp.SelectedIndex = Math.Min((mode % 100) / 2, 10);
        dropp.AutoPostBack = true;
        dropp.SelectedIndexChanged += new EventHandler(change_inboundmodedrop);
        e.Row.Cells[3].Controls.Add(dropp);

        DropDownList drppp = new DropDownList();
        drppp.ID = "Drppp" + id;
        RadioButtonList radio = new RadioButtonList();
        radio.ID = "Radio" + id;
        radio.RepeatDirection = RepeatDirection.Horizontal;
        // The seven time choices of create_tijd: immediately, after each of the five steps, none.
        for (int t = 0; t < 7; t++)
        {
            string text = (t == 0) ? get_tekst(32) : (t == 6) ? get_tekst(57) : string.Format("{0} {1} {2}", get_tekst(33), campaigngridsteps[t - 1], get_tekst(35));
            drppp.Items.Add(new ListItem(text, Convert.ToString(t)));
            radio.Items.Add(new ListItem(text, Convert.ToString(t)));
        }
        drppp.SelectedIndex = (mode / 100 == 0) ? 6 : Math.Max(0, Math.Min(mode / 100 - 1, 6));
        radio.SelectedIndex = drppp.SelectedIndex;
        drppp.AutoPostBack = true;
        radio.AutoPostBack = true;
        drppp.SelectedIndexChanged += new EventHandler(change_inboundmodedrop2);
        radio.SelectedIndexChanged += new EventHandler(change_inboundmode);
        e.Row.Cells[4].Controls.Add(drppp);
        e.Row.Cells[4].Controls.Add(radio);

        DropDownList notify = new DropDownList();
        notify.ID = "Notdr" + id;
        for (int n = 0; n <= 10; n++)
            notify.Items.Add(new ListItem(n == 0 ? get_tekst(86) : string.Format("{0} {1} {2}", get_tekst(29), n, get_tekst(30)), Convert.ToString(n)));
        notify.SelectedIndex = Math.Max(0, Math.Min((int)row["notify"], 10));
        notify.AutoPostBack = true;
        notify.SelectedIndexChanged += new EventHandler(change_notifydrop);
        e.Row.Cells[5].Controls.Add(notify);

        TextBox icon = new TextBox();
        icon.ID = "icont" + id;
        icon.Text = Convert.ToString(row["icon"]);
        icon.AutoPostBack = true;
        icon.TextChanged += new EventHandler(change_notifytext);
        e.Row.Cells[5].Controls.Add(icon);

        string[] colours = { "neui", "neut", "redi", "redt" };
        for (int c = 0; c < colours.Length; c++)
        {
            int rgb = (int)row[colours[c]];
            int[] parts = { rgb / 1000000, (rgb % 1000000) / 1000, rgb % 1000 };
            string[] channels = { "r", "g", "b" };
            for (int p = 0; p < 3; p++)
            {
                TextBox box = new TextBox();
                box.ID = colours[c] + channels[p] + id;
                box.Text = Convert.ToString(parts[p]);
                box.Columns = 3;
                box.AutoPostBack = true;
                box.TextChanged += new EventHandler(change_notifytext);
                e.Row.Cells[7 + c].Controls.Add(box);
            }
        }
    }
    #endregion
}
