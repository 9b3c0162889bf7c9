/*
 * Builds the preference detail view inside UpdatePanel1 for the current user's campaigns, and two
 * debug-only event handlers. create_coupled_campaigns runs a stored procedure whose first row
 * holds five shared second values and whose later rows each describe one campaign. While reading
 * those rows it tracks whether mode, call setting, priority and visual priority agree across all
 * campaigns. The wheelsum text box picks the view: 0 shows those shared values, and n shows
 * campaign n. The method then adds labels, buttons and image buttons in order, attaching
 * client-side subfunc calls only where the data allows edits, and fills the rest with
 * create_empty_voorkeurtotrows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;


public partial class uservg : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState 
{
	/// <summary>
	/// Reads the user's campaign settings, renders the selected view into UpdatePanel1, and returns
	/// the number of campaign rows read, or -1 when no row was read. Controls are appended in a
	/// fixed sequence, so their order in the container is their order on screen. Any exception is
	/// shown in Div4 and logged instead of being thrown.
	/// </summary>
	public Int64 create_coupled_campaigns()
	{
		// Counts every reader row, including the leading settings row, so the campaign count is
		// rowsread - 1.
		Int64 rowsread = 0;


		// Defaults that stand only until the first reader row sets them, with 0 for a null column.
		// They supply the number in the call-setting text for values 2 to 6.
		Int64 inboundsec_scnd = 1;
		Int64 inboundsec_thd = 2;
		Int64 inboundsec_fourth=3;
        Int64 inboundsec_fifth=4;
        Int64 inboundsec_sixth=5;
		// Becomes 1 after each row is handled, so the error text shows pos = 0 when the failure
		// came before any row finished.
		Int64 pos=0;

        // Collects debug text that is written to Div4 only when debug is set.
        string templog = "Start routine server:";
		// 0 selects the all-campaigns view, and n (1..Count) selects uvoorkeurenlist[n - 1].
		int wheelsetting = 0;
		// These four fields use the same encoding: -2 means no value seen yet, -1 means the values
		// differ or one was null, and any other value is the one shared by every campaign read so
		// far.
		int common_mode = -2;
		int common_prior = -2;
        int common_vpr = -2;
        int common_cs = -2;
		// Becomes true if any campaign allows preference changes or leaves that column null. It
		// gates editing in the all-campaigns view.
		bool allowpref = false;

		int rows = 7;
        try
        {
            // A missing rows parameter converts to 0 and is then raised to 7. Non-numeric or
            // overflowing text throws and falls back to 7.
            rows = Convert.ToInt32(Request.QueryString["rows"]);
        }
        catch (Exception)
        {
            rows = 7;
        }

		// Sets the minimum at 7, so rows - 5 (the smallest count passed below) is at least 2.
		if(rows<7)rows=7;

        string connectionstring = VGglobal.get_registry_generalconnectionstring("user");

		try
		{
			// Holds one entry per campaign in reader order, so view n maps to index n - 1.
			List<FULLCRITERIA>   uvoorkeurenlist = new List<FULLCRITERIA>();

			using(SqlConnection connection = new SqlConnection(connectionstring))
			{
				connection.Open();


				// Returns a leading settings row followed by one row per campaign for the user id
				// passed below.
				using(SqlCommand select_queue = new SqlCommand("svg_sp_getqueuesforusers", connection))
				{
					select_queue.CommandType = CommandType.StoredProcedure;

					// The user id is sent as an int input parameter.
					select_queue.Parameters.AddWithValue("@userid", get_userid());
					select_queue.Parameters[0].SqlDbType = SqlDbType.Int ;
					select_queue.Parameters[0].Direction = ParameterDirection.Input;



					SqlDataReader results = select_queue.ExecuteReader();


					// The do/while only runs once Read has returned a row, so an empty result set
					// leaves the list empty and rowsread at 0.
					if(results.Read())
					do
					{
						// Reads the first row only for the five second values. Column 1 is not
						// read from it.
						if (rowsread == 0)
						{

                            if (results.IsDBNull(0))
                                inboundsec_scnd = 0;
                            else
                                inboundsec_scnd = results.GetInt32(0);

                            if (results.IsDBNull(2))
                                inboundsec_thd = 0;
                            else
                                inboundsec_thd = results.GetInt32(2);

                            if (results.IsDBNull(3))
                                inboundsec_fourth = 0;
                            else
                                inboundsec_fourth = results.GetInt32(3);

                            if (results.IsDBNull(4))
                                inboundsec_fifth = 0;
                            else
                                inboundsec_fifth = results.GetInt32(4);

                            if (results.IsDBNull(5))
                                inboundsec_sixth = 0;
                            else
                                inboundsec_sixth = results.GetInt32(5);
						}
						else
						{
							// Starts from the struct default, so any field not assigned below
							// keeps its default value.
							FULLCRITERIA row = default(FULLCRITERIA);

                            if (results.IsDBNull(0))
                                row.campaignid = 0;
                            else
                                row.campaignid = results.GetInt32(0);

                            if (results.IsDBNull(1))
                                row.campaignname = string.Empty;
                            else
                                row.campaignname = results.GetString(1);

                            // A null mode makes both the shared mode and the shared call setting
                            // count as differing for the rest of the read.
                            if (results.IsDBNull(2))
                            {
                                row.Mode = 0;
                                common_mode = -1;
                                common_cs = -1;
                            }
                            else
                            {
                                row.Mode = results.GetInt32(2);
                                if (common_mode != -1)
                                {
                                    // Mode packs two values: the remainder mod 100 halved is the
                                    // mode shown, and the hundreds part is the call setting. For
                                    // example, 305 gives 5 / 2 = 2 and call setting 3.
                                    int mode = row.Mode % 100;
                                    mode /= 2;
                                    if (common_mode == -2)
                                        common_mode = mode;
                                    else if (mode != common_mode)
                                        common_mode = -1;
                                }
                                if (common_cs != -1)
                                {
                                    // The hundreds part of Mode. For example, 305 / 100 = 3. It is
                                    // compared only while common_cs is not yet -1.
                                    int cs = row.Mode / 100;
                                    if (common_cs == -2)
                                        common_cs = cs;
                                    else if (cs != common_cs)
                                        common_cs = -1;
                                }
                            }
                            // A null priority shows as 5 but still marks the shared priority as
                            // differing.
                            if (results.IsDBNull(3))
                            {
                                common_prior = -1;
                                row.priority = 5;
                            }
                            else
                            {
                                row.priority = results.GetInt32(3);
                                if (common_prior == -2)
                                    common_prior = row.priority;
                                else if (common_prior != row.priority)
                                    common_prior = -1;
                            }
                            if (results.IsDBNull(4))
                                row.notifynrcrit = 0;
                            else
                                row.notifynrcrit = results.GetInt32(4);
                            if (results.IsDBNull(5))
                                row.notifytimecrit = 0;
                            else
                                row.notifytimecrit = results.GetInt32(5);
                            if (results.IsDBNull(6))
                                row.greencolourbg = 0;
                            else
                                row.greencolourbg = results.GetInt32(6);
                            if (results.IsDBNull(7))
                                row.greencolourfg = 0;
                            else
                                row.greencolourfg = results.GetInt32(7);
                            if (results.IsDBNull(8))
                                row.redcolourbg = 0;
                            else
                                row.redcolourbg = results.GetInt32(8);
                            if (results.IsDBNull(9))
                                row.redcolourfg = 0;
                            else
                                row.redcolourfg = results.GetInt32(9);

                            if (results.IsDBNull(12))
                                row.rgbcolor = 0;
                            else
                                row.rgbcolor = results.GetInt32(12);
                            // A null permission counts as allowed, both for the row and for
                            // allowpref.
                            if (results.IsDBNull(14))
                            {
                                row.allowuserstochangepreferences = true;
                                allowpref = true;
                            }
                            else
                            {
                                row.allowuserstochangepreferences = results.GetBoolean(14);
                                if (row.allowuserstochangepreferences)
                                    allowpref = true;
                            }
                            // A null visual priority shows as 5 and leaves common_vpr untouched.
                            // When every value is null, common_vpr stays -2.
                            if (results.IsDBNull(15))
                                row.visualpriority = 5;
                            else
                            {
                                row.visualpriority = results.GetInt32(15);
                                if (common_vpr == -2)
                                    common_vpr = row.visualpriority;
                                else if (common_vpr != row.visualpriority)
                                    common_vpr = -1;
                            }
                            // -1 stands for a null skill level. Editing the mode and call setting
                            // of a single campaign requires a value below 0.
                            if (results.IsDBNull(16))
                            {
                                row.skilllevel = -1;
                            }
                            else
                            {
                                row.skilllevel = results.GetInt32(16);
                            }
                            // -1 stands for a null call strategy. The edit rule below accepts
                            // values below 4, so null passes.
                            if (results.IsDBNull(17))
                            {
                                row.callstrategy = -1;
                            }
                            else
                            {
                                row.callstrategy = results.GetInt32(17);
                            }
							
                            uvoorkeurenlist.Add(row);
						}
						pos=1;

						// Logs the three first second values once, while the first campaign row is
						// handled.
						if(rowsread==1)
						    templog += string.Format("<br /> inboundsec1 {0}  inboundsec1 {1}  inboundsec1 {2}",inboundsec_scnd,inboundsec_thd,inboundsec_fourth);



						rowsread +=1;

					}
					while(results.Read());
					// Closed explicitly before more commands use the connection. The reader is not
					// in a using block.
					results.Close();
				}

				// wheelsum holds the view index from the client. Text that cannot be parsed leaves
				// the all-queues view (0). Values above count are clamped to count (the last queue)
				// and negative values to 0, and the clamped value is written back.
				wheelsetting = 0;
				// The number of campaigns is also the largest valid view index. Later, maxwheel is
				// reused as a scratch value for the texts.
				Int32 maxwheel = uvoorkeurenlist.Count;
				if (wheelsum.Text.Length > 0)
				{
					try
					{
						Int32 viewindex = Convert.ToInt32(wheelsum.Text);
						// Clamps out-of-range input and writes it back. For example, with 3
						// campaigns, 9 becomes 3 and -2 becomes 0. With no campaigns, every value
						// becomes 0.
						if (viewindex > maxwheel || viewindex < 0)
						{
							viewindex = (viewindex < 0) ? 0 : maxwheel;
							wheelsum.Text = Convert.ToString(viewindex);
							wheelsetting = viewindex;
						}
						else
							wheelsetting = viewindex;
					}
					catch (System.Exception)
					{
					}
				}


                // Header row: a spacer, the title text, the colour legend, the campaign button and
                // the icon.
                Label xy = new Label();
                xy.Text = "";
                xy.EnableViewState = false;
                xy.CssClass = "leftblock , colorwhitel , height18pad , padwidthdoubleinit , backcolortabfocus ";
                UpdatePanel1.ContentTemplateContainer.Controls.Add(xy);



                Label queuetext = new Label();
                queuetext.Text = get_tekst(24);
                queuetext.EnableViewState = false;
                queuetext.CssClass = "leftblock , height18pad , padwidthdouble , colorwhitel , backcolortabfocus ";
                UpdatePanel1.ContentTemplateContainer.Controls.Add(queuetext);
                // rgbcolor packs R, G and B as decimal triplets. For example, 255128064 gives R
                // 255, G 128, B 64. If check_rgb rejects the value, or the view is the
                // all-campaigns view, the colour stays black.
                System.Drawing.Color rgbcolor = System.Drawing.Color.FromArgb(0, 0, 0);
                if (wheelsetting > 0)
                    if (check_rgb(uvoorkeurenlist[wheelsetting - 1].rgbcolor))
                        rgbcolor = System.Drawing.Color.FromArgb(uvoorkeurenlist[wheelsetting - 1].rgbcolor / 1000000, (uvoorkeurenlist[wheelsetting - 1].rgbcolor % 1000000) / 1000, (uvoorkeurenlist[wheelsetting - 1].rgbcolor % 1000));
                    else
                        rgbcolor = System.Drawing.Color.FromArgb(0, 0, 0);


                // The all-campaigns view uses the dark green CSS class. A campaign view uses the
                // campaign's own colour as the back colour.
                Label legend = new Label();
                legend.Text = "";
                legend.EnableViewState = false;
                if (wheelsetting == 0)
                    legend.CssClass = "normalblock , colorwhitel , height18 , padwidth60init , backcolordarkgreen";
                else
                {
                    legend.CssClass = "normalblock ,  height18 , padwidth60init , backcolorheader ";
                    legend.BackColor = rgbcolor;
                }

                UpdatePanel1.ContentTemplateContainer.Controls.Add(legend);
                // Shows text 23 for all campaigns or the selected campaign's name.
                Button queuebutton = new Button();
                if (wheelsetting == 0)
                    queuebutton.Text = get_tekst(23);
                else
                    queuebutton.Text = uvoorkeurenlist[wheelsetting - 1].campaignname;
                queuebutton.EnableViewState = false;
                if (wheelsetting == 0)
                    queuebutton.CssClass = "leftblock , colorwhitel , height18 , padwidth60 , backcolordarkgreen";
                else
                {
                    queuebutton.CssClass = "leftblock , colorwhitel , height18 , padwidth60";
                    queuebutton.BackColor = rgbcolor;
                }

                // The button and the icon share the update_voorkeur_leeg handler, defined
                // elsewhere in the class.
                queuebutton.Click += new System.EventHandler(this.update_voorkeur_leeg);
                UpdatePanel1.ContentTemplateContainer.Controls.Add(queuebutton);

                ImageButton queueicon = new ImageButton();
                queueicon.ImageUrl = "images\\Streepjes_WIT_500.png";
                queueicon.ID = "vk";
                if (wheelsetting == 0)
                    queueicon.CssClass = "leftblock , colorwhitel , height18 , padwidth60streepje , backcolordarkgreen";
                else
                {
                    queueicon.CssClass = "leftblock , colorwhitel , height18 , padwidth60streepje";
                    queueicon.BackColor = rgbcolor;
                }
                queueicon.Click += new System.Web.UI.ImageClickEventHandler(this.update_voorkeur_leeg);

                UpdatePanel1.ContentTemplateContainer.Controls.Add(queueicon);

                // A zero-size panel between rows. Every row below ends with one of these.
                Panel lowcrpanelx5 = new Panel();
                lowcrpanelx5.CssClass = "bothblock , height0 , width0";
                lowcrpanelx5.EnableViewState = false;

                UpdatePanel1.ContentTemplateContainer.Controls.Add(lowcrpanelx5);


				Label queuex = new Label();
				queuex.Text = "";
				queuex.EnableViewState = false;
				queuex.CssClass = "leftblock , colorwhitel , height18 , padwidthdouble3init , backcoloroneven";
				UpdatePanel1.ContentTemplateContainer.Controls.Add(queuex);
				Button waitex = new Button();
				// For the all-campaigns view, shows text 27 when modes differ or are missing.
				// Otherwise it shows the shared mode value.
				if (wheelsetting == 0)                
                    if (common_mode < 0)
                        waitex.Text = get_tekst(27);
                    else
                    {
                        // Decoded modes of 0 and 1 share text 86. Larger values are shown as text
                        // 29, the number, then text 30.
                        maxwheel = common_mode;
                        if (maxwheel == 0 || maxwheel == 1)
                            waitex.Text = get_tekst(86);
                        else
                            waitex.Text = string.Format("{0} {1} {2}", get_tekst(29), maxwheel, get_tekst(30));
                    }
				else
				{
					// Same decoding as in the reader loop. For example, Mode 305 gives 2, which is
					// also passed to subfunc below.
					maxwheel = uvoorkeurenlist[wheelsetting - 1].Mode;
					maxwheel %= 100;
					maxwheel /= 2;
					if (maxwheel == 0 || maxwheel == 1)
						waitex.Text = get_tekst(86);
					else
						waitex.Text = string.Format("{0} {1} {2}", get_tekst(29), maxwheel, get_tekst(30));
                }
                waitex.ID = "gewachtpre";
				waitex.EnableViewState = false;
				waitex.CssClass = "leftblock , colorletterl , height18 , padwidthdouble3 , backcoloroneven";
				string jscript;
				// The script for the all-campaigns view passes only the code 1000 and 0. The extra
				// Format argument is not used.
				if (wheelsetting == 0)
					jscript = string.Format("return subfunc(1000,{0});", 0, 0);
				else
				{
					jscript = string.Format("return subfunc(1000,{0},{1});", uvoorkeurenlist[wheelsetting - 1].campaignid, maxwheel);
				}
				// Mode and call-setting edits are allowed in the all-campaigns view when some
				// campaign allows changes and the shared priority is not 0. For a single campaign,
				// it must allow changes, have priority above 0, a skill level below 0 and a call
				// strategy below 4.
				if ((wheelsetting == 0 && allowpref!=false && common_prior!=0) || (wheelsetting>0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].allowuserstochangepreferences && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].priority > 0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].skilllevel < 0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].callstrategy < 4))
					waitex.Attributes.Add("onclick", jscript);
				UpdatePanel1.ContentTemplateContainer.Controls.Add(waitex);

                ImageButton imgqueue = new ImageButton();
				// The stripes image appears only when the same edit rule holds. Otherwise the URL
				// is empty.
				if ((wheelsetting == 0 && allowpref != false && common_prior != 0) || (wheelsetting > 0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].allowuserstochangepreferences && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].priority > 0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].skilllevel < 0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].callstrategy < 4))
					imgqueue.ImageUrl = "images\\Streepjes_GRIJS_500.png";
				else imgqueue.ImageUrl = "";
                imgqueue.ID = "gewacht";
                imgqueue.CssClass = "leftblock , colorwhitel , height18 , padwidthdouble3symbol , backcoloroneven";
				if (wheelsetting == 0)
					jscript = string.Format("return subfunc(1000,{0});", 0, 0);
				else
				{
					jscript = string.Format("return subfunc(1000,{0},{1});", uvoorkeurenlist[wheelsetting - 1].campaignid, maxwheel);
				}
				if ((wheelsetting == 0 && allowpref != false && common_prior != 0) || (wheelsetting > 0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].allowuserstochangepreferences && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].priority > 0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].skilllevel < 0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].callstrategy < 4))
					imgqueue.Attributes.Add("onclick", jscript);
				UpdatePanel1.ContentTemplateContainer.Controls.Add(imgqueue);
				Label queuey = new Label();
				queuey.Text = get_tekst(31);
				queuey.EnableViewState = false;
				queuey.CssClass = "normalblock , height18padn , width72 , colorwhite , backcoloroneven , colorletter ";
				UpdatePanel1.ContentTemplateContainer.Controls.Add(queuey);
				Label queue = new Label();
				queue.Text = "";
				queue.EnableViewState = false;
				queue.CssClass = "normalblock , colorwhitel , height18 , padwidthdouble3init , backcoloroneven";
				UpdatePanel1.ContentTemplateContainer.Controls.Add(queue);
				// For the all-campaigns view, text 75 means the call settings differ or are
				// missing. Otherwise the shared value is shown.
				Button wait = new Button();
				if (wheelsetting == 0)
					if (common_cs < 0)
						wait.Text = get_tekst(75);
					else
					{
						maxwheel = common_cs;
						// Call settings 0 and 7 share text 57, and 1 uses text 87. Values 2 to 6
						// show text 33, the matching second value from the first row, then text
						// 35. For example, setting 3 uses the third value. Any other value leaves
						// the text empty.
						if (maxwheel == 0 || maxwheel == 7)
							wait.Text = get_tekst(57);
						else
						{
							if(maxwheel==1)
								wait.Text = get_tekst(87);
							if(maxwheel==2)
								wait.Text = string.Format("{0} {1} {2}", get_tekst(33), inboundsec_scnd, get_tekst(35));
							if(maxwheel==3)
								wait.Text = string.Format("{0} {1} {2}", get_tekst(33), inboundsec_thd, get_tekst(35));
                            if (maxwheel == 4)
                                wait.Text = string.Format("{0} {1} {2}", get_tekst(33), inboundsec_fourth, get_tekst(35));
                            if (maxwheel == 5)
                                wait.Text = string.Format("{0} {1} {2}", get_tekst(33), inboundsec_fifth, get_tekst(35));
                            if (maxwheel == 6)
                                wait.Text = string.Format("{0} {1} {2}", get_tekst(33), inboundsec_sixth, get_tekst(35));
						}
					}
				else
				{
					// The hundreds part of Mode. This value is also the third subfunc argument.
					maxwheel = uvoorkeurenlist[wheelsetting - 1].Mode;
					maxwheel /= 100;
					if (maxwheel == 0 || maxwheel == 7)
						wait.Text = get_tekst(57);
					else
					{
						if (maxwheel == 1)
							wait.Text = get_tekst(87);
                        if (maxwheel == 2)
                            wait.Text = string.Format("{0} {1} {2}", get_tekst(33), inboundsec_scnd, get_tekst(35));
                        if (maxwheel == 3)
                            wait.Text = string.Format("{0} {1} {2}", get_tekst(33), inboundsec_thd, get_tekst(35));
                        if (maxwheel == 4)
                            wait.Text = string.Format("{0} {1} {2}", get_tekst(33), inboundsec_fourth, get_tekst(35));
                        if (maxwheel == 5)
                            wait.Text = string.Format("{0} {1} {2}", get_tekst(33), inboundsec_fifth, get_tekst(35));
                        if (maxwheel == 6)
                            wait.Text = string.Format("{0} {1} {2}", get_tekst(33), inboundsec_sixth, get_tekst(35));
					}
				}
				wait.EnableViewState = false;
                wait.ID = "tijdpre";
                wait.CssClass = "leftblock , colorletterl , height18 , padwidthdouble3cor , backcoloroneven";
				// Code 2000 passes the campaign id and call setting, or 0 and 0 for the
				// all-campaigns view.
				if (wheelsetting == 0)
					jscript = string.Format("return subfunc(2000,{0},0);", 0);
				else
				{
					jscript = string.Format("return subfunc(2000,{0},{1});", uvoorkeurenlist[wheelsetting - 1].campaignid, maxwheel);
				}
				if ((wheelsetting == 0 && allowpref != false && common_prior != 0) || (wheelsetting > 0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].allowuserstochangepreferences && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].priority > 0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].skilllevel < 0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].callstrategy < 4))
					wait.Attributes.Add("onclick", jscript);
				UpdatePanel1.ContentTemplateContainer.Controls.Add(wait);
                ImageButton img1 = new ImageButton();
				// Unlike imgqueue, ImageUrl is left unset when the edit rule fails.
				if ((wheelsetting == 0 && allowpref != false && common_prior != 0) || (wheelsetting > 0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].allowuserstochangepreferences && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].priority > 0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].skilllevel < 0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].callstrategy < 4))
					img1.ImageUrl = "images\\Streepjes_GRIJS_500.png";
				img1.ID = "tijd";
				img1.CssClass = "leftblock , colorwhitel , height18 , padwidthdouble3symbol , backcoloroneven";
				if (wheelsetting == 0)
					jscript = string.Format("return subfunc(2000,{0},0);", 0);
				else
				{
					jscript = string.Format("return subfunc(2000,{0},{1});", uvoorkeurenlist[wheelsetting - 1].campaignid, maxwheel);
				}
				if ((wheelsetting == 0 && allowpref != false && common_prior != 0) || (wheelsetting > 0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].allowuserstochangepreferences && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].priority > 0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].skilllevel < 0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].callstrategy < 4))
					img1.Attributes.Add("onclick", jscript);
				UpdatePanel1.ContentTemplateContainer.Controls.Add(img1);

                Panel lowcrpanelx1 = new Panel();
                lowcrpanelx1.CssClass = "bothblock , height0 , width0";
                lowcrpanelx1.EnableViewState = false;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(lowcrpanelx1);

                // A thin coloured bar between the mode and call-setting block and the priority
                // block.
                Panel txtbcr = new Panel();
				txtbcr.CssClass = "normalblock , height9 , width72, backcolorredeven ";
				txtbcr.EnableViewState = false;
				UpdatePanel1.ContentTemplateContainer.Controls.Add(txtbcr);

                Panel lowcrpanelx2 = new Panel();
                lowcrpanelx2.CssClass = "bothblock , height0 , width0";
                lowcrpanelx2.EnableViewState = false;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(lowcrpanelx2);


				// Header row of the priority block: a spacer, text 76, a blank cell, a spacer and
				// text 96.
				Label queuenax = new Label();
				queuenax.Text = "";
				queuenax.EnableViewState = false;
				queuenax.CssClass = "leftblock , colorwhitel , height18pad , padwidthdoubleinit , backcolortabfocus ";
				UpdatePanel1.ContentTemplateContainer.Controls.Add(queuenax);
				Label queuena = new Label();
				queuena.Text = get_tekst(76);
				queuena.EnableViewState = false;
				queuena.CssClass = "leftblock , height18pad , padwidthdouble , colorwhitel , backcolortabfocus ";
				UpdatePanel1.ContentTemplateContainer.Controls.Add(queuena);

				Label queueco = new Label();
				queueco.Text = "";
				queueco.EnableViewState = false;
				queueco.CssClass = "normalblock , height18 , width72 , colorwhite , backcoloreven , colorwhite";
				UpdatePanel1.ContentTemplateContainer.Controls.Add(queueco);
				Label queuenatrx = new Label();
				queuenatrx.Text = "";
				queuenatrx.EnableViewState = false;
				queuenatrx.CssClass = "normalblock , colorwhitel , height18pad , padwidthdoubleinit , backcolortabfocus ";
				UpdatePanel1.ContentTemplateContainer.Controls.Add(queuenatrx);
				// The second Text and CssClass assignments overwrite the first ones.
				Label queueconatr = new Label();
				queueconatr.Text="";
				queueconatr.Text = get_tekst(96);
				queueconatr.EnableViewState = false;
				queueconatr.CssClass = "normalblock , height18 , width153 , colorwhite , backcoloreven , colorwhite";
								queueconatr.CssClass = "leftblock , height18pad , padwidthdouble , colorwhitel , backcolortabfocus ";
				UpdatePanel1.ContentTemplateContainer.Controls.Add(queueconatr);

                Panel lowcrpanelx6 = new Panel();
                lowcrpanelx6.CssClass = "bothblock , height0 , width0";
                lowcrpanelx6.EnableViewState = false;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(lowcrpanelx6);

				Label queuepx = new Label();
				queuepx.Text = "";
				queuepx.EnableViewState = false;
				queuepx.CssClass = "leftblock , colorwhitel , height18 , padwidthdouble3init , backcoloroneven";
				UpdatePanel1.ContentTemplateContainer.Controls.Add(queuepx);
				// Priority text: 5 maps to text 88, 3 to 78, 7 to 79 and 0 to 80. For the
				// all-campaigns view, differing or missing priorities also show text 88. Any other
				// value leaves the text empty.
				Button waitpz = new Button();
				if (wheelsetting == 0)                
                    if (common_prior < 0)
                        waitpz.Text = get_tekst(88);
                    else
                    {
                        maxwheel = common_prior;
                        if (maxwheel == 5)
                            waitpz.Text = get_tekst(88);
                        if (maxwheel == 3)
                            waitpz.Text = get_tekst(78);
                        if (maxwheel == 7)
                            waitpz.Text = get_tekst(79);
                        if (maxwheel == 0)
                            waitpz.Text = get_tekst(80);
                    }
				else
				{
					// This value is also the third argument of the code 4000 script.
					maxwheel = uvoorkeurenlist[wheelsetting - 1].priority;
					if (maxwheel == 5)
						waitpz.Text = get_tekst(88);
					if (maxwheel == 3)
						waitpz.Text = get_tekst(78);
					if (maxwheel == 7)
						waitpz.Text = get_tekst(79);
					if (maxwheel == 0)
						waitpz.Text = get_tekst(80);
                }
                waitpz.ID = "priorpre";
				waitpz.EnableViewState = false;
				waitpz.CssClass = "leftblock , colorletterl , height18 , padwidthdouble3 , backcoloroneven";
				if (wheelsetting == 0)
					jscript = string.Format("return subfunc(4000,{0});", 0);
				else
				{
					jscript = string.Format("return subfunc(4000,{0},{1});", uvoorkeurenlist[wheelsetting - 1].campaignid, maxwheel);
				}

				// Priority edits need only the permission: allowpref for the all-campaigns view,
				// or the campaign's own flag.
				if ((wheelsetting == 0 && allowpref != false) || (wheelsetting > 0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].allowuserstochangepreferences))
					waitpz.Attributes.Add("onclick", jscript);
				UpdatePanel1.ContentTemplateContainer.Controls.Add(waitpz);

                ImageButton img4 = new ImageButton();
				if ((wheelsetting == 0 && allowpref != false) || (wheelsetting>0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].allowuserstochangepreferences))
					img4.ImageUrl = "images\\Streepjes_GRIJS_500.png";
                img4.ID = "prior";
                img4.CssClass = "leftblock , colorwhitel , height18 , padwidthdouble3symbol , backcoloroneven";
				if (wheelsetting == 0)
					jscript = string.Format("return subfunc(4000,{0});", 0);
				else
				{
					jscript = string.Format("return subfunc(4000,{0},{1});", uvoorkeurenlist[wheelsetting - 1].campaignid, maxwheel);
				}
				if ((wheelsetting == 0 && allowpref != false) || (wheelsetting > 0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].allowuserstochangepreferences))
					img4.Attributes.Add("onclick", jscript);
				UpdatePanel1.ContentTemplateContainer.Controls.Add(img4);



				Label queuecx = new Label();
				queuecx.Text = "";
				queuecx.EnableViewState = false;
				queuecx.CssClass = "normalblock , height18 , width72 , colorwhite , backcoloroneven , colorwhite";
				UpdatePanel1.ContentTemplateContainer.Controls.Add(queuecx);

				Label queuetx = new Label();
				queuetx.Text = "";
				queuetx.EnableViewState = false;
				queuetx.CssClass = "normalblock , colorwhitel , height18 , padwidthdouble3init , backcoloroneven";
				UpdatePanel1.ContentTemplateContainer.Controls.Add(queuetx);
				// Text 96 appears when visual priorities differ or none was read. Otherwise text
				// 97 is followed by the number.
				Button waitvpz = new Button();
				if (wheelsetting == 0)
					if(common_vpr<0)
						waitvpz.Text = get_tekst(96);
					else
						waitvpz.Text = get_tekst(97)+" "+Convert.ToString(common_vpr);
				else
					waitvpz.Text = get_tekst(97)+" "+Convert.ToString(uvoorkeurenlist[wheelsetting - 1].visualpriority);
				waitvpz.ID = "vpriorpre";
				waitvpz.EnableViewState = false;
				waitvpz.CssClass = "leftblock , colorletterl , height18 , padwidthdouble3 , backcoloroneven";
				if (wheelsetting == 0)
					jscript = string.Format("return subfunc(5000,{0});", 0);
				else
				{
					// Code 5000 passes the campaign id and its visual priority.
					jscript = string.Format("return subfunc(5000,{0},{1});", uvoorkeurenlist[wheelsetting - 1].campaignid, uvoorkeurenlist[wheelsetting - 1].visualpriority);
				}

				if ((wheelsetting == 0 && allowpref != false) || (wheelsetting > 0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].allowuserstochangepreferences))
					waitvpz.Attributes.Add("onclick", jscript);
				UpdatePanel1.ContentTemplateContainer.Controls.Add(waitvpz);

                ImageButton img4v = new ImageButton();
				if ((wheelsetting == 0 && allowpref != false) || (wheelsetting > 0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].allowuserstochangepreferences))
					img4v.ImageUrl = "images\\Streepjes_GRIJS_500.png";
                img4v.ID = "vprior";
                img4v.CssClass = "leftblock , colorwhitel , height18 , padwidthdouble3symbol , backcoloroneven";
				if (wheelsetting == 0)
					jscript = string.Format("return subfunc(5000,{0});", 0);
				else
				{
					jscript = string.Format("return subfunc(5000,{0},{1});", uvoorkeurenlist[wheelsetting - 1].campaignid, uvoorkeurenlist[wheelsetting - 1].visualpriority);
				}

				if ((wheelsetting == 0 && allowpref != false) || (wheelsetting > 0 && uvoorkeurenlist[wheelsetting == 0 ? 0 : wheelsetting - 1].allowuserstochangepreferences))
					img4v.Attributes.Add("onclick", jscript);
				UpdatePanel1.ContentTemplateContainer.Controls.Add(img4v);

                Panel lowcrpanelx3 = new Panel();
                lowcrpanelx3.CssClass = "bothblock , height0 , width0";
                lowcrpanelx3.EnableViewState = false;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(lowcrpanelx3);
               

				// The all-campaigns view, and any view when voorkeurenlevel() is above 0, fill the
				// rest with rows - 3 empty rows. Otherwise a single campaign gets a notification
				// block first.
				if ((wheelsetting == 0 || (voorkeurenlevel() > 0)) )
				{
					// The second flag is true for views 2 and up, and for view 1 only if allowpref
					// is set. The third flag is true while a later campaign exists. For example,
					// with 3 campaigns, view 3 gives false.
					create_empty_voorkeurtotrows(rows-3, (wheelsetting != 0) && ((wheelsetting != 1) || (allowpref!=false)), (wheelsetting < uvoorkeurenlist.Count), -1L,rows);
				}
				else
				{
					// Here wheelsetting is at least 1, so uvoorkeurenlist[wheelsetting - 1] is a
					// valid entry.
					Label queuec = new Label();
					queuec.Text = "";
					queuec.EnableViewState = false;
					queuec.CssClass = "leftblock , colorwhitel , height18 , padwidthtotal2init , backcolortabfocus";
					UpdatePanel1.ContentTemplateContainer.Controls.Add(queuec);
					Label queuecont = new Label();
					queuecont.Text = get_tekst(26);
					queuecont.EnableViewState = false;
					queuecont.CssClass = "leftblock , colorwhitel , height18pad , padwidthtotal2 , backcolortabfocus";
					UpdatePanel1.ContentTemplateContainer.Controls.Add(queuecont);

                    Panel lowcrpanelx7 = new Panel();
                    lowcrpanelx7.CssClass = "bothblock , height0 , width0";
                    lowcrpanelx7.EnableViewState = false;
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(lowcrpanelx7);

                    Label queuep = new Label();
					queuep.Text = "";
					queuep.EnableViewState = false;
					queuep.CssClass = "leftblock , height18 , padwidthdouble3init , backcoloroneven";
					UpdatePanel1.ContentTemplateContainer.Controls.Add(queuep);
					Button waitp = new Button();
					// A notifynrcrit of 0 shows text 86. Otherwise text 29 is followed by the
					// number and text 30.
					if (wheelsetting == 0)                    
                        waitp.Text = get_tekst(27);
					else if (uvoorkeurenlist[wheelsetting - 1].notifynrcrit == 0)
						waitp.Text = get_tekst(86);
					else
						waitp.Text = string.Format(get_tekst(29) + " {0} {1}", uvoorkeurenlist[wheelsetting - 1].notifynrcrit, get_tekst(30));
					waitp.EnableViewState = false;
					waitp.ID = "gewachticopre";
					waitp.CssClass = "leftblock , colorletterl , height18 , padwidthdouble3 , backcoloroneven";
					// Code 3000 passes the campaign id and notifynrcrit, and is attached without
					// any permission check.
					jscript = string.Format("return subfunc(3000,{0},{1});", uvoorkeurenlist[wheelsetting - 1].campaignid, uvoorkeurenlist[wheelsetting - 1].notifynrcrit);
					waitp.Attributes.Add("onclick", jscript);
					UpdatePanel1.ContentTemplateContainer.Controls.Add(waitp);
					ImageButton imgp = new ImageButton();
					imgp.ImageUrl = "images\\Streepjes_GRIJS_500.png";
                    imgp.ID = "gewachtico";
					imgp.CssClass = "leftblock , colorwhitel , height18 , padwidthdouble3symbol , backcoloroneven";
					jscript = string.Format("return subfunc(3000,{0},{1});", uvoorkeurenlist[wheelsetting - 1].campaignid, uvoorkeurenlist[wheelsetting - 1].notifynrcrit);
					imgp.Attributes.Add("onclick", jscript);
					UpdatePanel1.ContentTemplateContainer.Controls.Add(imgp);

                    Label queuey2ten = new Label();
					queuey2ten.Text = get_tekst(36);
					queuey2ten.EnableViewState = false;
					queuey2ten.CssClass = "normalblock , height18padn , width72 , colorwhite , backcoloroneven , colorletter ";
					UpdatePanel1.ContentTemplateContainer.Controls.Add(queuey2ten);
					// Holds notifytimecrit as text and posts back when it changes, which runs
					// change_notifytext.
					TextBox queufz = new TextBox();
					queufz.Text = Convert.ToString(uvoorkeurenlist[wheelsetting - 1].notifytimecrit);
					// The ID embeds the campaign id, so it differs per campaign.
					queufz.ID = "icont" + Convert.ToString(uvoorkeurenlist[wheelsetting - 1].campaignid);
					queufz.AutoPostBack = true;
					queufz.TextChanged += new System.EventHandler(this.change_notifytext);
					queufz.CssClass = "normalblock , height18txtbox , width153inputbox , colorwhite , backcoloroneven , colorletter ";
                    
					UpdatePanel1.ContentTemplateContainer.Controls.Add(queufz);
                    Panel lowcrpanelx = new Panel();
                    lowcrpanelx.CssClass = "bothblock , height0 , width0";
                    lowcrpanelx.EnableViewState = false;

                    UpdatePanel1.ContentTemplateContainer.Controls.Add(lowcrpanelx);
					// Two fewer empty rows than the other branch, because this block added a
					// header row and a notification row.
					create_empty_voorkeurtotrows(rows-5, (wheelsetting != 0) && ((wheelsetting != 1) || (allowpref!=false)), (wheelsetting < uvoorkeurenlist.Count), -1L,rows);
				}
			}
			// In debug mode, the collected log is shown with a timestamp.
			if (debug)
			{
				templog = Convert.ToString(DateTime.Now) + " " + templog;
			    Div4.InnerHtml = templog;
			}
			// Pushes the rebuilt controls to the client in the partial-page update.
			UpdatePanel1.Update();
		}
		catch(Exception e)
		{
				// Shows the message and the progress marker, and logs the error with code 1015.
				// rowsread keeps whatever count was reached.
				Div4.InnerHtml = (e.Message+" pos = "+Convert.ToString(pos));
                VGglobal.global_log_to_file("user", e.Message, 1015, 0L);
		}
		// The leading settings row is not a campaign, so one is subtracted. For example, 4 rows
		// read gives 3, and an empty result gives -1.
		return rowsread-1;
	}

    /// <summary>
    /// Does nothing except write a timestamped trace to Div5 in debug mode.
    /// </summary>
    private void check_CheckedChanged(object sender, EventArgs e)
	{
		if(debug)
			Div5.InnerHtml=Convert.ToString(DateTime.Now) + " Eventhandler !!!!check_CheckedChanged";
	}

    /// <summary>
    /// Saves nothing. In debug mode it writes a timestamped note to Div5 and refreshes UpdatePanel2
    /// so the note appears.
    /// </summary>
    private void Save_settings(object sender, EventArgs e)
    {
		if(debug)
		{
			Div5.InnerHtml=Convert.ToString(DateTime.Now) + " Save settings";
			UpdatePanel2.Update();
		}
    }
}
