/*
 * Builds a user's call-queue statistics block inside UpdatePanel1 and handles the clicks that
 * change a queue's inbound mode. get_statistics calls the svg_sp_getuserqueuestatistics stored
 * procedure, which fills output parameters for one queue. It converts those values, averages the
 * times per answered call, and appends labels and dividers to the panel in a fixed order that
 * forms the dashboard grid. The two click handlers send a queue id and a mode to
 * svg_sp_setuserinboundmode, then arm Timer1 so a refresh follows shortly. getdatetime,
 * isdashboard and isloggedout supply the header date text and checks on the current request URL.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class uservg : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    //-----------------
    //get_statistics
    //-----------------
    public void get_statistics()
    {
        // Progress marker set at checkpoints below. When an exception reaches the outer catch,
        // this value is shown and logged, so it tells which conversion or step failed last.
        long pos = 0;
        // Debug text; it is written to Div4 only when debug is on.
        String ss = "Start routine server:";
        // Row count passed on to create_empty_longrows at the end. The minimum is 7.
        int w_rows=7;
        String connectionstring = VGglobal.get_registry_generalconnectionstring("user");

        try
        {
          // A missing "rows" parameter gives a null string, which Convert.ToInt32 turns into 0,
          // and the clamp below then raises it to 7. Non-numeric text such as "abc" throws and
          // falls back to 7 here.
          w_rows = Convert.ToInt32(Request.QueryString["rows"]);
        }
        catch (Exception)
        {
          w_rows = 7;
        }
  
        // Clamps smaller values, including 0 and negatives, so the call at the end always gets at
        // least 7.
        if (w_rows < 7)
          w_rows = 7;

        try
        {
            // Connection and command are disposed by the using blocks, even when a later
            // conversion throws into the outer catch.
            using (SqlConnection conn = new SqlConnection(connectionstring))
            {
                conn.Open();
                // The procedure takes only @userid as input and returns every statistic through
                // output parameters. The parameters are read below by index, so their order here
                // must match the indexes used when reading them.
                using (SqlCommand cmd = new SqlCommand("svg_sp_getuserqueuestatistics", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Positional reads depend on @userid being parameter 0.
                    cmd.Parameters.AddWithValue("@userid", get_userid());
                    cmd.Parameters[0].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[0].Direction = ParameterDirection.Input;
                    // Output parameters are added with an empty string as their value, then
                    // retyped to Int. Their real values arrive only after ExecuteNonQuery.
                    cmd.Parameters.AddWithValue("@queuenameid", "");
                    cmd.Parameters[1].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[1].Direction = ParameterDirection.Output;
                    cmd.Parameters.AddWithValue("@queuecolorfg", "");
                    cmd.Parameters[2].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[2].Direction = ParameterDirection.Output;
                    cmd.Parameters.AddWithValue("@queuecolorbg", "");
                    cmd.Parameters[3].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[3].Direction = ParameterDirection.Output;
                    cmd.Parameters.AddWithValue("@name", "");
                    cmd.Parameters[4].SqlDbType = SqlDbType.VarChar;
                    // @name is the only text output. Its size must be set, or the output value has
                    // no room.
                    cmd.Parameters[4].Size = 255;
                    cmd.Parameters[4].Direction = ParameterDirection.Output;
                    cmd.Parameters.AddWithValue("@answeredcalls", "");
                    cmd.Parameters[5].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[5].Direction = ParameterDirection.Output;
                    cmd.Parameters.AddWithValue("@ownansweredcalls", "");
                    cmd.Parameters[6].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[6].Direction = ParameterDirection.Output;
                    cmd.Parameters.AddWithValue("@missed", "");
                    cmd.Parameters[7].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[7].Direction = ParameterDirection.Output;
                    cmd.Parameters.AddWithValue("@ownmissed", "");
                    cmd.Parameters[8].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[8].Direction = ParameterDirection.Output;
                    cmd.Parameters.AddWithValue("@callingtime", "");
                    cmd.Parameters[9].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[9].Direction = ParameterDirection.Output;
                    cmd.Parameters.AddWithValue("@owncallingtime", "");
                    cmd.Parameters[10].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[10].Direction = ParameterDirection.Output;
                    cmd.Parameters.AddWithValue("@waitingtime", "");
                    cmd.Parameters[11].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[11].Direction = ParameterDirection.Output;
                    cmd.Parameters.AddWithValue("@waiting", "");
                    cmd.Parameters[12].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[12].Direction = ParameterDirection.Output;
                    cmd.Parameters.AddWithValue("@loggedin", "");
                    cmd.Parameters[13].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[13].Direction = ParameterDirection.Output;
                    cmd.Parameters.AddWithValue("@servicelevel", "");
                    cmd.Parameters[14].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[14].Direction = ParameterDirection.Output;
                    cmd.Parameters.AddWithValue("@verbroken", "");
                    cmd.Parameters[15].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[15].Direction = ParameterDirection.Output;

                    // After this call, the output parameter Values hold the statistics. A NULL
                    // from the procedure shows up as DBNull, whose ToString gives an empty string.
                    cmd.ExecuteNonQuery();

                    pos = 1200;

                    Int32 w_queue_id;
                    try
                    {
                        // An empty or non-numeric queue id becomes 0, which counts as a normal
                        // queue id in the branches below.
                        w_queue_id = Convert.ToInt32(cmd.Parameters[1].Value.ToString());
                    }
                    catch (Exception)
                    {
                        w_queue_id = 0;
                    }

                    Int32 w_queue_color_bg;
                    try
                    {
                        // A bad colour value falls back to 0, which then goes through the
                        // check_rgb test below.
                        w_queue_color_bg = Convert.ToInt32(cmd.Parameters[3].Value.ToString());
                    }
                    catch (Exception)
                    {
                        w_queue_color_bg = 0;
                    }

                    pos = 1201;

                    // This is the procedure's own name, used as it stands for ordinary queues. Ids
                    // -3, -2 and -1 replace it with localized texts 50, 51 and 52.
                    string w_queuename = cmd.Parameters[4].Value.ToString();

                    if (w_queue_id == -3)
                        w_queuename = get_tekst(50);
                    if (w_queue_id == -2)
                        w_queuename = get_tekst(51);
                    if (w_queue_id == -1)
                        w_queuename = get_tekst(52);

                    // These four conversions are not guarded. An empty (NULL) value throws
                    // FormatException and a value outside the Int32 range throws
                    // OverflowException, and both end in the outer catch reporting pos 1201. The
                    // Int64 locals still only hold Int32-range values.
                    Int64 w_answeredcalls = Convert.ToInt32(cmd.Parameters[5].Value.ToString());
                    Int64 w_ownansweredcalls = Convert.ToInt32(cmd.Parameters[6].Value.ToString());

                    Int32 w_missed = Convert.ToInt32(cmd.Parameters[7].Value.ToString());
                    Int64 w_ownmissed = Convert.ToInt32(cmd.Parameters[8].Value.ToString());

                    pos = 1205;
                    Int64 w_callingtime=0;
                    Int64 w_owncallingtime ;
                    try
                    {
                        // Calling, own calling and waiting totals fall back to 0 when unreadable,
                        // so a NULL total shows as 0:00 rather than aborting the dashboard.
                        w_callingtime = Convert.ToInt32(cmd.Parameters[9].Value.ToString());
                    }
                    catch (Exception)
                    {
                        w_callingtime = 0;
                    }

                    pos = 1206;
                    try
                    {
                        w_owncallingtime = Convert.ToInt32(cmd.Parameters[10].Value.ToString());
                    }
                    catch (Exception)
                    {
                        w_owncallingtime = 0;
                    }

                    pos = 12061;
                    Int64 w_waitingtime;
                    try
                    {
                        w_waitingtime = Convert.ToInt32(cmd.Parameters[11].Value.ToString());
                    }
                    catch (Exception)
                    {
                        w_waitingtime = 0;
                    }

                    pos = 12062;
                    // pos is moved before each unguarded conversion. For example, a NULL @loggedin
                    // aborts with pos 12063, and a bad @verbroken aborts with 1208.
                    Int64 w_waiting = Convert.ToInt32(cmd.Parameters[12].Value.ToString());
                    pos = 12063;
                    Int64 w_loggedin = Convert.ToInt32(cmd.Parameters[13].Value.ToString());
                    pos = 1207;
                    Int64 w_servicelevel = Convert.ToInt32(cmd.Parameters[14].Value.ToString());
                    pos = 1208;
                    Int64 w_verbroken = Convert.ToInt32(cmd.Parameters[15].Value.ToString());

                    pos = 1210;

                    // queuename
                    System.Web.UI.WebControls.Label w_queuename_lbl = new System.Web.UI.WebControls.Label();
                    // The first row holds only the queue name, and its colour says which kind of
                    // queue it is.
                    w_queuename_lbl.Text = w_queuename;
                    // Every control here is created fresh on each call, so none of them keeps view
                    // state.
                    w_queuename_lbl.EnableViewState = false;

                    // The negative ids get fixed style classes. Any id of 0 or more uses an
                    // explicit background colour instead.
                    if (w_queue_id == -3)
                        w_queuename_lbl.CssClass = "leftblock , height18pad , width396 , colorwhite , statbackcolorgeensel";
                    if (w_queue_id == -2)
                        w_queuename_lbl.CssClass = "leftblock , height18pad , width396 , colorwhite , statbackcolorsel";
                    if (w_queue_id == -1)
                        w_queuename_lbl.CssClass = "leftblock , height18pad , width396 , colorwhite , statbackcolorallsel";
                    if (w_queue_id >= 0)
                    {
                      w_queuename_lbl.CssClass = "leftblock , height18pad , width396 , colorwhite "; 
                      if (check_rgb(w_queue_color_bg))
                        w_queuename_lbl.BackColor = System.Drawing.Color.FromArgb(w_queue_color_bg / 1000000, (w_queue_color_bg % 1000000) / 1000, w_queue_color_bg % 1000);
                      else
                        w_queuename_lbl.BackColor = System.Drawing.Color.FromArgb(0, 0, 0);
                    }

                    // Controls appear in the order they are added, so the sequence of Add calls
                    // below is the layout of the grid.
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_queuename_lbl);


                    // divider
                    System.Web.UI.WebControls.Panel w_third_pnl = new System.Web.UI.WebControls.Panel();
                    // The zero-size panel is placed between rows of the grid.
                    w_third_pnl.CssClass = "bothblock , height0 , width0";

                    w_third_pnl.EnableViewState = false;
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_third_pnl);

                    // divider
                    System.Web.UI.WebControls.Panel w_four_pnl = new System.Web.UI.WebControls.Panel();
                    // A short coloured bar drawn between the rows.
                    w_four_pnl.CssClass = "normalblock , height9 , width72, backcolorredeven ";

                    w_four_pnl.EnableViewState = false;
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_four_pnl);

                    // divider
                    System.Web.UI.WebControls.Panel w_third_pnl2 = new System.Web.UI.WebControls.Panel();
                    w_third_pnl2.CssClass = "bothblock , height0 , width0";

                    w_third_pnl2.EnableViewState = false;
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_third_pnl2);

                    // AnsweredCalls
                    System.Web.UI.WebControls.Label w_one_lbl = new System.Web.UI.WebControls.Label();
                    // The big-number row for all answered calls, with one 72-wide cell per
                    // statistic. Each cell's caption is added further down in the same column
                    // order.
                    w_one_lbl.Text = Convert.ToString(w_answeredcalls);
                    w_one_lbl.EnableViewState = false;
                    w_one_lbl.CssClass = "leftblock , heightstatup , width72 , dashcolor1 , dashletter24 ";

                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_one_lbl);


                    // calculate avaragecallingtime
                    if (w_answeredcalls > 1)
                    {
                        // Rounded integer division: (total + n/2) / n. For example, 125 seconds
                        // over 2 calls gives (125+1)/2 = 63, and 100 over 3 gives 101/3 = 33.
                        // Waiting time is averaged over answered calls as well.
                        w_callingtime = Convert.ToInt32((w_callingtime + (w_answeredcalls / 2)) / w_answeredcalls);
                        w_waitingtime = Convert.ToInt32((w_waitingtime + (w_answeredcalls / 2)) / w_answeredcalls);
                    }
                    if (w_ownansweredcalls > 1)
                        w_owncallingtime = Convert.ToInt32((w_owncallingtime + (w_ownansweredcalls / 2)) / w_ownansweredcalls);

                    // broken calls
                    System.Web.UI.WebControls.Label w_third_lbl = new System.Web.UI.WebControls.Label();
                    // The second column holds the broken-call count, and its caption (text 14 or
                    // 15) is in the second cell of the caption row.
                    w_third_lbl.Text = Convert.ToString(w_verbroken);
                    w_third_lbl.EnableViewState = false;
                    w_third_lbl.CssClass = "normalblock , heightstatup , width72 , dashcolor2 , dashletter24 ";

                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_third_lbl);

                    System.Web.UI.WebControls.Label w_five_lbl = new System.Web.UI.WebControls.Label();
                    // Seconds are shown as minutes:seconds, with the seconds padded to two digits.
                    // For example, 63 becomes "1:03" and 600 becomes "10:00".
                    w_five_lbl.Text = string.Format("{0}:{1}{2}", w_callingtime / 60, (((w_callingtime % 60) < 10) ? "0" : ""), w_callingtime % 60);
                    w_five_lbl.EnableViewState = false;
                    w_five_lbl.CssClass = "normalblock , heightstatup , width72 , dashcolor3 , dashletter24 ";

                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_five_lbl);

                    System.Web.UI.WebControls.Label w_six_lbl = new System.Web.UI.WebControls.Label();
                    // The current waiting count is shown raw. It is not averaged.
                    w_six_lbl.Text = Convert.ToString(w_waiting);
                    w_six_lbl.EnableViewState = false;
                    w_six_lbl.CssClass = "normalblock , heightstatup , width72 , dashcolor4 , dashletter24 ";

                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_six_lbl);

                    System.Web.UI.WebControls.Label w_five_lbl2 = new System.Web.UI.WebControls.Label();
                    // The logged-in count is the last cell of the first row.
                    w_five_lbl2.Text = Convert.ToString(w_loggedin);
                    w_five_lbl2.EnableViewState = false;
                    w_five_lbl2.CssClass = "normalblock , heightstatup , width72 , dashcolor5 , dashletter24 ";

                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_five_lbl2);

                    // divider
                    System.Web.UI.WebControls.Panel w_third_pnl3 = new System.Web.UI.WebControls.Panel();
                    w_third_pnl3.CssClass = "bothblock , height0 , width0";

                    w_third_pnl3.EnableViewState = false;
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_third_pnl3);

                    // Aangenomen    :
                    System.Web.UI.WebControls.Label w_two_lbl = new System.Web.UI.WebControls.Label();

                    // Texts 11 and 12 choose the caption by whether exactly one call was answered.
                    // Zero calls use the same caption as several calls.
                    if (w_answeredcalls == 1)
                        w_two_lbl.Text = get_tekst(11);
                    else
                        w_two_lbl.Text = get_tekst(12);

                    w_two_lbl.EnableViewState = false;

                    w_two_lbl.CssClass = "leftblock , heightstatdown , width72 , dashcolor1 , dashletter12 ";

                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_two_lbl);

                    System.Web.UI.WebControls.Label w_four_lbl = new System.Web.UI.WebControls.Label();
                    if (w_verbroken == 1)
                        w_four_lbl.Text = get_tekst(14);
                    else
                        w_four_lbl.Text = get_tekst(15);

                    w_four_lbl.EnableViewState = false;

                    w_four_lbl.CssClass = "normalblock , heightstatdown , width72 , dashcolor2 , dashletter12 ";

                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_four_lbl);

                    // Gesprekstijd:
                    System.Web.UI.WebControls.Label w_five_lbl3 = new System.Web.UI.WebControls.Label();
                    // The captions from here on are fixed texts, in the same column order as the
                    // numbers above them.
                    w_five_lbl3.Text = get_tekst(17);
                    w_five_lbl3.EnableViewState = false;

                    w_five_lbl3.CssClass = "normalblock , heightstatdown , width72 , dashcolor3 , dashletter12 ";

                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_five_lbl3);

                    // Wachttijd:
                    System.Web.UI.WebControls.Label w_six_lbl2 = new System.Web.UI.WebControls.Label();
                    w_six_lbl2.Text = get_tekst(19);
                    w_six_lbl2.EnableViewState = false;
                    w_six_lbl2.CssClass = "normalblock , heightstatdown , width72 , dashcolor4 , dashletter12 ";

                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_six_lbl2);

                    // Aangemeld:
                    System.Web.UI.WebControls.Label w_five_lbl4 = new System.Web.UI.WebControls.Label();
                    w_five_lbl4.Text = get_tekst(21);
                    w_five_lbl4.EnableViewState = false;
                    w_five_lbl4.CssClass = "normalblock , heightstatdown , width72 , dashcolor5 , dashletter12 ";
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_five_lbl4);
                    // divider
                    System.Web.UI.WebControls.Panel w_third_pnl4 = new System.Web.UI.WebControls.Panel();
                    w_third_pnl4.CssClass = "bothblock , height0 , width0";

                    w_third_pnl4.EnableViewState = false;
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_third_pnl4);

                    // divider
                    System.Web.UI.WebControls.Panel w_four_pnl2 = new System.Web.UI.WebControls.Panel();
                    w_four_pnl2.CssClass = "normalblock , height9 , width72, backcolorredeven ";

                    w_four_pnl2.EnableViewState = false;
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_four_pnl2);

                    // divider
                    System.Web.UI.WebControls.Panel w_third_pnl5 = new System.Web.UI.WebControls.Panel();
                    w_third_pnl5.CssClass = "bothblock , height0 , width0";

                    w_third_pnl5.EnableViewState = false;
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_third_pnl5);

                    // own Afgehandelde gesprekken
                    System.Web.UI.WebControls.Label w_one_lbl2 = new System.Web.UI.WebControls.Label();
                    // The second block repeats the layout for the user's own figures: own
                    // answered, own missed, own average calling time, average waiting time and
                    // service level.
                    w_one_lbl2.Text = Convert.ToString(w_ownansweredcalls);
                    w_one_lbl2.EnableViewState = false;
                    w_one_lbl2.CssClass = "leftblock , heightstatup , width72 , dashcolor6 , dashletter24 ";

                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_one_lbl2);


                    // own unanswered calls
                    System.Web.UI.WebControls.Label w_third_lbl2 = new System.Web.UI.WebControls.Label();
                    // Own missed calls come from @ownmissed. The shared @missed value read earlier
                    // does not appear in any label.
                    w_third_lbl2.Text = Convert.ToString(w_ownmissed);
                    w_third_lbl2.EnableViewState = false;
                    w_third_lbl2.CssClass = "normalblock , heightstatup , width72 , dashcolor7 , dashletter24 ";

                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_third_lbl2);

                    // own average calling time
                    System.Web.UI.WebControls.Label w_five_lbl5 = new System.Web.UI.WebControls.Label();
                    // Same minutes:seconds format, applied to the own average computed earlier.
                    // For example, 59 gives "0:59".
                    w_five_lbl5.Text = string.Format("{0}:{1}{2}", w_owncallingtime / 60, (((w_owncallingtime % 60) < 10) ? "0" : ""), w_owncallingtime % 60);
                    w_five_lbl5.EnableViewState = false;
                    w_five_lbl5.CssClass = "normalblock , heightstatup , width72 , dashcolor8 , dashletter24 ";

                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_five_lbl5);

                    // average wachttime
                    System.Web.UI.WebControls.Label w_six_lbl3 = new System.Web.UI.WebControls.Label();
                    // This is the overall average waiting time computed from all answered calls.
                    // It has no per-user waiting figure.
                    w_six_lbl3.Text = string.Format("{0}:{1}{2}", w_waitingtime / 60, (((w_waitingtime % 60) < 10) ? "0" : ""), w_waitingtime % 60);
                    w_six_lbl3.EnableViewState = false;
                    w_six_lbl3.CssClass = "normalblock , heightstatup , width72 , dashcolor9 , dashletter24 ";

                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_six_lbl3);


                    // service level
                    System.Web.UI.WebControls.Label w_six_lbl4 = new System.Web.UI.WebControls.Label();
                    // The service level is shown as the procedure returned it, with a percent sign
                    // added. For example, 87 gives "87%".
                    w_six_lbl4.Text = string.Format("{0}%", w_servicelevel);
                    w_six_lbl4.EnableViewState = false;
                    w_six_lbl4.CssClass = "normalblock , heightstatup1r , width72 , dashcolor10 , dashletter24 ";

                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_six_lbl4);

                    // divider
                    System.Web.UI.WebControls.Panel w_third_pnl6 = new System.Web.UI.WebControls.Panel();
                    w_third_pnl6.CssClass = "bothblock , height0 , width0";

                    w_third_pnl6.EnableViewState = false;
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_third_pnl6);


                    // Own Afgehandelde gesprekken
                    System.Web.UI.WebControls.Label w_two_lbl2 = new System.Web.UI.WebControls.Label();

                    if (w_ownansweredcalls == 1)
                        w_two_lbl2.Text = get_tekst(13);
                    else
                        w_two_lbl2.Text = get_tekst(13);

                    w_two_lbl2.EnableViewState = false;

                    w_two_lbl2.CssClass = "leftblock , heightstatdown , width72 , dashcolor6 , dashletter12 ";

                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_two_lbl2);

                    // own Unanswered calls
                    System.Web.UI.WebControls.Label w_four_lbl2 = new System.Web.UI.WebControls.Label();
                    if (w_ownmissed == 1)
                        w_four_lbl2.Text = get_tekst(16);
                    else
                        w_four_lbl2.Text = get_tekst(16);

                    w_four_lbl2.EnableViewState = false;

                    w_four_lbl2.CssClass = "normalblock , heightstatdown , width72 , dashcolor7 , dashletter12 ";

                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_four_lbl2);

                    // own Gesprekstijd:
                    System.Web.UI.WebControls.Label w_five_lbl6 = new System.Web.UI.WebControls.Label();
                    w_five_lbl6.Text = get_tekst(18);
                    w_five_lbl6.EnableViewState = false;

                    w_five_lbl6.CssClass = "normalblock , heightstatdown , width72 , dashcolor8 , dashletter12 ";

                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_five_lbl6);

                    // Wachttijd:
                    System.Web.UI.WebControls.Label w_six_lbl5 = new System.Web.UI.WebControls.Label();
                    w_six_lbl5.Text = get_tekst(20);
                    w_six_lbl5.EnableViewState = false;
                    w_six_lbl5.CssClass = "normalblock , heightstatdown , width72 , dashcolor9 , dashletter12 ";

                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_six_lbl5);


                    // service level
                    System.Web.UI.WebControls.Label w_six_lbl6 = new System.Web.UI.WebControls.Label();
                    w_six_lbl6.Text = get_tekst(22);
                    w_six_lbl6.EnableViewState = false;
                    // This caption and the service-level number above it use their own height
                    // classes, unlike the other cells.
                    w_six_lbl6.CssClass = "normalblock , heightstatdown1r , width72 , dashcolor10 , dashletter12 ";
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_six_lbl6);

                    // divider
                    System.Web.UI.WebControls.Panel w_third_pnl7 = new System.Web.UI.WebControls.Panel();
                    w_third_pnl7.CssClass = "bothblock , height0 , width0";

                    w_third_pnl7.EnableViewState = false;
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_third_pnl7);

                    // divider
                    System.Web.UI.WebControls.Panel w_four_pnl3 = new System.Web.UI.WebControls.Panel();
                    w_four_pnl3.CssClass = "normalblock , height9 , width72, backcolorredeven ";

                    w_four_pnl3.EnableViewState = false;
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_four_pnl3);


                    // divider
                    System.Web.UI.WebControls.Panel w_third_pnl8 = new System.Web.UI.WebControls.Panel();
                    w_third_pnl8.CssClass = "bothblock , height0 , width0";

                    w_third_pnl8.EnableViewState = false;
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(w_third_pnl8);


                    // Adds the filler rows after the statistics, using the clamped row count from
                    // the query string.
                    create_empty_longrows(0 , false, false, -1,false,w_rows);

               }

              // Debug mode overwrites Div4 with the timestamped trace text.
              if (debug)
              {
                ss = System.Convert.ToString(DateTime.Now) + " " + ss;
                Div4.InnerHtml = ss;
              }

              // Update is reached only when the procedure and every unguarded conversion
              // succeeded. On an error, the panel is not explicitly refreshed and Div4 shows the
              // message instead.
              UpdatePanel1.Update();


            }
        }
        catch (Exception err)
        {
         // The error message and the last checkpoint go both to the page and to the log under code
         // 1064.
         Div4.InnerHtml = err.Message + " pos = " + Convert.ToString(pos);
         string w_str2 = String.Format("{0} on pos {1}", err.Message, pos);
         VGglobal.global_log_to_file("user", w_str2, 1064, 0);
        }
    }

    //-----------------
    //update_queue_dashboard
    //-----------------
    private void update_queue_dashboard(object sender, EventArgs e)
    {
        int w_queuenameid = 0;
        int w_mode = 0;

        // Only the image button's clicks are wired here, since a sender of any other type would
        // make this cast throw.
        ImageButton w_one_imgbutton = (ImageButton) sender;

        // The image currently shown picks the mode to send. It is an exact, case-sensitive match
        // on this path, and any other image gives 9000.
        if (w_one_imgbutton.ImageUrl == "images\\Vink_UIT_500.png")
            w_mode = 9001;
        else
            w_mode = 9000;

        try
        {
            // The queue id is whatever follows the first nine characters of the control ID. For
            // example, "totstati_12" gives 12, and an ID of nine characters or fewer leaves it at
            // 0.
            if (w_one_imgbutton.ID.Length > 9)
                w_queuenameid = Convert.ToInt32(w_one_imgbutton.ID.Substring(9));


            // Each click opens its own short-lived connection to the same user database as the
            // statistics.
            String cs = VGglobal.get_registry_generalconnectionstring("user");
            using (SqlConnection glb_db_conn = new SqlConnection(cs))
            {
                glb_db_conn.Open();
                using (SqlCommand cmd = new SqlCommand("svg_sp_setuserinboundmode", glb_db_conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@userid", get_userid());
                    cmd.Parameters[0].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[0].Direction = ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@queuenameid", w_queuenameid);
                    cmd.Parameters[1].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[1].Direction = ParameterDirection.Input;
                    // The procedure gets the user, the queue and the chosen mode. Nothing is read
                    // back from it.
                    cmd.Parameters.AddWithValue("@inboundmode", w_mode);
                    cmd.Parameters[2].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[2].Direction = ParameterDirection.Input;

                    cmd.ExecuteNonQuery();

                }
               }

        }
        catch (Exception err)
        {
            // A failed parse or database call is only logged, under code 1065.
            VGglobal.global_log_to_file("user", err.Message, 1065, 0);
        }

        // The timer is armed after success and failure alike, so a tick follows about 100 ms later
        // in either case.
        Timer1.Interval = 100;
        Timer1.Enabled = true;

    }

    //-----------------
    //update_queue_dashboard_button
    //-----------------
    private void update_queue_dashboard_button(object sender, EventArgs e)
    {
        int w_queuenameid = 0;
        int w_mode = 0;

        // This handler is wired to plain buttons that sit next to the image buttons.
        Button w_button = (Button) sender;


        try
        {
            // Same ID rule as the image handler: the text after the first nine characters is the
            // queue id.
            if (w_button.ID.Length > 9)
                w_queuenameid = Convert.ToInt32(w_button.ID.Substring(9));

            // Unlike the line above, this Substring is not guarded by the length check. An ID
            // shorter than nine characters throws here, and the catch then skips the update.
            String w_str1 = "totstati_" + w_button.ID.Substring(9);

            // The mode is taken from the matching "totstati_" image button, so clicking the button
            // acts like clicking its image. If no such control is found, reading ImageUrl throws
            // and ends in the catch.
            ImageButton w_stat_imgbutton = (ImageButton) this.Page.FindControl(w_str1);

            // Same image-to-mode rule as update_queue_dashboard.
            if (w_stat_imgbutton.ImageUrl == "images\\Vink_UIT_500.png")
                w_mode = 9001;
            else
                w_mode = 9000;


            String cs = VGglobal.get_registry_generalconnectionstring("user");
            using (SqlConnection glb_db_conn = new SqlConnection(cs))
            {
                glb_db_conn.Open();
                using (SqlCommand cmd = new SqlCommand("svg_sp_setuserinboundmode", glb_db_conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@userid", get_userid());
                    cmd.Parameters[0].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[0].Direction = ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@queuenameid", w_queuenameid);
                    cmd.Parameters[1].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[1].Direction = ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@inboundmode", w_mode);
                    cmd.Parameters[2].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[2].Direction = ParameterDirection.Input;

                    cmd.ExecuteNonQuery();

                }
            }

        }
        catch (Exception err)
        {
            // Failures are logged under code 1066, separately from the image-button handler.
            VGglobal.global_log_to_file("user", err.Message, 1066, 0);
        }

        // As in the image handler, the timer is armed whatever happened above.
        Timer1.Interval = 100;
        Timer1.Enabled = true;
    
    }

    //-----------------
    //getdatetime
    //-----------------
    public String getdatetime()
    {
        String w_str1 = "";
        String w_str3 = "";

        // Uses the server's local clock, not the user's.
        DateTime w_date = DateTime.Now;

        // Months 1 to 12 map to localized texts 63 to 74. Month is always in that range, so the
        // name is always set.
        switch (w_date.Month)
        {
            case 1:
                w_str1 = get_tekst(63);
                break;
            case 2:
                w_str1 = get_tekst(64);
                break;
            case 3:
                w_str1 = get_tekst(65);
                break;
            case 4:
                w_str1 = get_tekst(66);
                break;
            case 5:
                w_str1 = get_tekst(67);
                break;
            case 6:
                w_str1 = get_tekst(68);
                break;
            case 7:
                w_str1 = get_tekst(69);
                break;
            case 8:
                w_str1 = get_tekst(70);
                break;
            case 9:
                w_str1 = get_tekst(71);
                break;
            case 10:
                w_str1 = get_tekst(72);
                break;
            case 11:
                w_str1 = get_tekst(73);
                break;
            case 12:
                w_str1 = get_tekst(74);
                break;

        }

        // Language 2 puts a dot after the day number. The minute is padded to two digits but the
        // hour is not, so day 5 at 9:07 gives "5. <month> <year>&nbsp;&nbsp;<b>9:07</b>".
        if (get_language() == 2)
          w_str3 = String.Format("{0}. {1} {2}&nbsp;&nbsp;<b>{3}:{4,2:00}</b>", w_date.Day, w_str1, w_date.Year, w_date.Hour, w_date.Minute );
        else
          w_str3 = String.Format("{0} {1} {2}&nbsp;&nbsp;<b>{3}:{4,2:00}</b>", w_date.Day, w_str1, w_date.Year, w_date.Hour, w_date.Minute );

        // The result contains HTML entities and a bold tag, so it is meant to be placed into
        // markup, not plain text.
        return w_str3;
    }

    //-----------------
    //isdashboard
    //-----------------
    public Boolean isdashboard()
    {
        // This is the full request URL, including its query string, so a match anywhere in the
        // address counts.
        String w_str1 = System.Convert.ToString(Request.Url);

        // A case-insensitive substring test, so "Dashboard.aspx" or a query value containing
        // "dashboard" both return true.
        if (w_str1.IndexOf("dashboard", StringComparison.CurrentCultureIgnoreCase) >= 0)
            return true;
        return false;
    }

    //-----------------
    //isloggedout
    //-----------------
    public Boolean isloggedout()
    {
        String w_str1 = System.Convert.ToString(Request.Url);

        // Substring match on the URL text, so "loggedout=1" also matches "loggedout=10" or a
        // longer parameter name ending in it.
        if (w_str1.IndexOf("loggedout=1", StringComparison.CurrentCultureIgnoreCase) >= 0)
            return true;
        return false;

    }
}
