/*
 * Builds the dynamic controls of an option screen inside UpdatePanel1: a header, a list of
 * selectable option rows, and padding rows. create_wachtenden and create_tijd both run the stored
 * procedure svg_sp_getqueuesforusers for the current user. They treat its first result row as
 * shared header values and every later row as one FULLCRITERIA campaign record. They then pick the
 * record whose campaignid equals subfuncinfo.Text and derive from it which option is ticked. Each
 * option row gets a Button and an ImageButton whose IDs encode the option and whose Click events
 * go to handlers elsewhere in the class. create_empty_voorkeurtotrows is a separate filler that
 * draws blank striped rows plus a scroll column, and reports the allowed scroll directions through
 * wheelenable.Text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class uservg : Page, IRequiresSessionState
{
    //=======================================
    //utility functions
    //=======================================
    #region utility

    public void create_empty_voorkeurtotrows(int numrows, bool scrollup, bool scrolldown, Int64 itemnumber, int rowcount)
    {
        // Appends numrows blank striped rows to UpdatePanel1, then one row of thin spacer cells
        // whose colour shows which scroll directions exist, then a column holding the scroll-up
        // control, the item number and the scroll-down control. Last, it records the scroll state
        // in wheelenable.Text. rowcount is the number of the last row to draw, so the blank rows
        // are numbered rowcount-numrows+1 to rowcount and continue the stripe parity of the rows
        // drawn before them.
        int cc;
        Label emptyname, emptystatus, emptypadp;
        Panel emptyline;

        //create rows
        if (numrows > 0)
        {
            // Runs numrows times. For example, numrows 3 with rowcount 7 gives cc 5, 6 and 7. The
            // guard above skips the loop entirely when numrows is zero or negative, and the spacer
            // row and scroll column are still drawn.
            for (cc = (rowcount + 1) - numrows; cc <= rowcount; cc++)
            {
                emptyname = new Label();
                emptyname.Text = "";
                // With view state off, nothing about these generated labels is carried between
                // requests; their look is set again on every call.
                emptyname.EnableViewState = false;
                // Even cc takes backcoloreven and odd cc takes backcoloroneven. Only that colour
                // class differs between the two strings, so the stripes follow the row number and
                // not the loop position.
                if ((cc % 2) == 0)
                    emptyname.CssClass = "leftblock , height18 , width153 , colorwhite , backcoloreven , colorwhitel";
                else
                    emptyname.CssClass = "leftblock , height18 , width153 , colorwhite , backcoloroneven , colorwhitel";
                // Every control is appended straight to the update panel's container, so the order
                // of the Add calls is the order on the page; moving one call moves the cell.
                UpdatePanel1.ContentTemplateContainer.Controls.Add(emptyname);

                emptystatus = new Label();
                emptystatus.Text = "";
                emptystatus.EnableViewState = false;
                if ((cc % 2) == 0)
                    emptystatus.CssClass = "normalblock , height18 , width72 , colorwhite , backcoloreven , colorwhite";
                else
                    emptystatus.CssClass = "normalblock , height18 , width72 , colorwhite , backcoloroneven , colorwhite";
                UpdatePanel1.ContentTemplateContainer.Controls.Add(emptystatus);

                emptypadp = new Label();
                emptypadp.Text = "";
                emptypadp.EnableViewState = false;
                if ((cc % 2) == 0)
                    emptypadp.CssClass = "normalblock , height18 , width153 , colorwhite , backcoloreven , colorwhite";
                else
                    emptypadp.CssClass = "normalblock , height18 , width153 , colorwhite , backcoloroneven , colorwhite";
                UpdatePanel1.ContentTemplateContainer.Controls.Add(emptypadp);

                // A zero-size panel with the bothblock class follows each row's three cells, as
                // after every row in this file, marking where the next row starts.
                emptyline = new Panel();
                emptyline.CssClass = "bothblock , height0 , width0";
                emptyline.EnableViewState = false;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(emptyline);
            }
        }

        //create extra row (dependent as scroll up is or not allowed
        Label spacepad;
        spacepad = new Label();
        spacepad.Text = "";
        spacepad.EnableViewState = false;
        // Spacer colour is chosen as follows. Neither direction gives backcolornoscroll.
        // scrolldown true gives backcolorscrolldown whether or not scrollup is set. scrollup alone
        // gives backcolornoscrolldown. The two spacer cells below repeat the same three-way
        // choice, so the whole spacer row has one colour.
        if ((scrollup == false) && (scrolldown == false))
            spacepad.CssClass = "leftblock , height3 , width153 ,  backcolornoscroll , colorwhitel";
        else if (scrolldown == true)
            spacepad.CssClass = "leftblock , height3 , width153 ,  backcolorscrolldown , colorwhitel";
        else
            spacepad.CssClass = "leftblock , height3 , width153 ,  backcolornoscrolldown , colorwhitel";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(spacepad);

        Label spacestatus;
        spacestatus = new Label();
        spacestatus.Text = "";
        spacestatus.EnableViewState = false;
        if ((scrollup == false) && (scrolldown == false))
            spacestatus.CssClass = "normalblock , height3 , width72 ,  backcolornoscroll , colorwhitel";
        else if (scrolldown == true)
            spacestatus.CssClass = "normalblock , height3 , width72 , backcolorscrolldown , colorwhitel";
        else
            spacestatus.CssClass = "normalblock , height3 , width72 ,  backcolornoscrolldown , colorwhitel";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(spacestatus);

        Label spacemiddle;
        spacemiddle = new Label();
        spacemiddle.Text = "";
        spacemiddle.EnableViewState = false;
        if ((scrollup == false) && (scrolldown == false))
            spacemiddle.CssClass = "normalblock , height3 , width153 ,  backcolornoscroll , colorwhitel";
        else if (scrolldown == true)
            spacemiddle.CssClass = "normalblock , height3 , width153 ,  backcolorscrolldown , colorwhitel";
        else
            spacemiddle.CssClass = "normalblock , height3 , width153 ,  backcolornoscrolldown , colorwhitel";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(spacemiddle);

        Panel spaceline;
        spaceline = new Panel();
        spaceline.CssClass = "bothblock , height0 , width0";
        spaceline.EnableViewState = false;
        UpdatePanel1.ContentTemplateContainer.Controls.Add(spaceline);

        //the arrows
        Label pad2;
        pad2 = new Label();
        pad2.Text = "";
        pad2.EnableViewState = false;
        // An itemnumber of 10 or more switches this cell and the three scroll-column cells after
        // it from the arrow classes to the arrowdn classes. Negative values such as -1 count as
        // below 10.
        if (itemnumber < 10)
            pad2.CssClass = "leftblock , height6 , arrow0 , colorwhite , backcolorwhite , colorwhitel";
        else
            pad2.CssClass = "leftblock , height6 , arrowdn0 , colorwhite , backcolorwhite , colorwhitel";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(pad2);

        // Without scroll-up the control is a plain Image, which cannot post back or run a click
        // script. Inside this branch scrollup is false, so the picture is Omhoog_NEUTRAAL_500 when
        // scrolldown is also false and Omhoog_UIT_500 otherwise.
        if (scrollup == false)
        {
            Image ompijl;
            ompijl = new Image();
            if ((scrollup == false) && (scrolldown == false))
                ompijl.ImageUrl = "images\\Omhoog_NEUTRAAL_500.png";
            else if (scrollup == false)
                ompijl.ImageUrl = "images\\Omhoog_UIT_500.png";
            else
                ompijl.ImageUrl = "images\\Omhoog_AAN_500.png";
            if (itemnumber < 10)
                ompijl.CssClass = "normalblocknomargin , height8 , arrow1 , colorwhite , backcolorwhite , colorwhite";
            else
                ompijl.CssClass = "normalblocknomargin , height8 , arrowdn1 , colorwhite , backcolorwhite , colorwhite";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(ompijl);
        }
        else
        {
            // With scroll-up the control becomes a clickable ImageButton with the fixed ID omhoog.
            // Both earlier tests fail in this branch, so the picture is always Omhoog_AAN_500.
            ImageButton ompijl;
            ompijl = new ImageButton();
            ompijl.ID = "omhoog";
            if ((scrollup == false) && (scrolldown == false))
                ompijl.ImageUrl = "images\\Omhoog_NEUTRAAL_500.png";
            else if (scrollup == false)
                ompijl.ImageUrl = "images\\Omhoog_UIT_500.png";
            else
                ompijl.ImageUrl = "images\\Omhoog_AAN_500.png";
            if (itemnumber < 10)
            {
                ompijl.CssClass = "normalblocknomargin , height8 , arrow1 , colorwhite , backcolorwhite , colorwhite";
            }
            else
            {
                ompijl.CssClass = "normalblocknomargin , height8 , arrowdn1 , colorwhite , backcolorwhite , colorwhite";
            }
            // The browser runs this onclick before the button's postback; if scrollfunc(1) returns
            // false the postback is cancelled. The scroll-down button passes 2 instead, so the
            // script can tell the two directions apart.
            ompijl.Attributes.Add("onclick", "return scrollfunc(1);");
            UpdatePanel1.ContentTemplateContainer.Controls.Add(ompijl);
        }

        Label indicating;
        indicating = new Label();
        // Only zero and positive numbers are written. A negative itemnumber such as -1 leaves the
        // label empty, but the label is still added and styled.
        if (itemnumber >= 0)
            indicating.Text = Convert.ToString(itemnumber);
        else
            indicating.Text = "";
        indicating.EnableViewState = false;
        if (itemnumber < 10)
            indicating.CssClass = "normalblocknomargin , height18 , arrow2 ,  backcolorwhite , colorletter";
        else
            indicating.CssClass = "normalblocknomargin , height18 , arrowdn2 ,  backcolorwhite , colorletter";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(indicating);

        // Mirrors the scroll-up case. When scrolldown is false, a plain Image shows
        // Omlaag_NEUTRAAL_500 if scrollup is also false and Omlaag_UIT_500 otherwise. When
        // scrolldown is true, an ImageButton with ID omlaag shows Omlaag_AAN_500 and calls
        // scrollfunc(2).
        if (scrolldown == false)
        {
            Image omlaagijl;
            omlaagijl = new Image();
            if ((scrolldown == false) && (scrollup == false))
                omlaagijl.ImageUrl = "images\\Omlaag_NEUTRAAL_500.png";
            else if (scrolldown == false)
                omlaagijl.ImageUrl = "images\\Omlaag_UIT_500.png";
            else
                omlaagijl.ImageUrl = "images\\Omlaag_AAN_500.png";
            if (itemnumber < 10)
                omlaagijl.CssClass = "normalblocknomargin , height8 , arrow3 , colorwhite , backcolorwhite , colorwhite";
            else
                omlaagijl.CssClass = "normalblocknomargin , height8 , arrowdn3 , colorwhite , backcolorwhite , colorwhite";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(omlaagijl);
        }
        else
        {
            ImageButton omlaagijl;
            omlaagijl = new ImageButton();
            omlaagijl.ID = "omlaag";
            if ((scrolldown == false) && (scrollup == false))
                omlaagijl.ImageUrl = "images\\Omlaag_NEUTRAAL_500.png";
            else if (scrolldown == false)
                omlaagijl.ImageUrl = "images\\Omlaag_UIT_500.png";
            else
                omlaagijl.ImageUrl = "images\\Omlaag_AAN_500.png";
            if (itemnumber < 10)
                omlaagijl.CssClass = "normalblocknomargin , height8 , arrow3 , colorwhite , backcolorwhite , colorwhite";
            else
                omlaagijl.CssClass = "normalblocknomargin , height8 , arrowdn3 , colorwhite , backcolorwhite , colorwhite";
            omlaagijl.Attributes.Add("onclick", "return scrollfunc(2);");
            UpdatePanel1.ContentTemplateContainer.Controls.Add(omlaagijl);
        }

        // wheelenable.Text encodes the scroll state: 1 for up only, 2 for down only, 3 for both.
        // When neither direction is allowed, none of the three assignments runs, so the label
        // keeps whatever text it already had.
        if ((scrollup == true) && (scrolldown == false))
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
    /// Draws the header and option rows for one of two settings chosen by mode. Mode 1 takes the
    /// ticked option from the low part of the campaign's Mode; any other mode takes it from
    /// notifynrcrit. The options are split over two pages of rowsactual rows, and the leftover
    /// space goes to create_empty_longrows. Exceptions after the rows parameter is read are logged
    /// with code 1035 and stop drawing at that point, so part of the screen may already be in the
    /// panel.
    /// </summary>
    private void create_wachtenden(int mode)
    {
        int optionrow;
        string connstring;
        int rowst;
        int rowcount;
        Int32 rowsactual;
        int userwachttijd;
        int userwachtnummer;

        int ccln = 0;
        int checkln = 0;

        // The connection string is read before any try block, so a failure here is not caught by
        // this method.
        connstring = VGglobal.get_registry_generalconnectionstring("user");

        try
        {
            // When the rows parameter is missing, Convert.ToInt32 receives null and returns 0.
            // Text that is not a number throws and falls back to 7. In both cases, and for any
            // value under 7, the clamp below leaves at least 7 visible rows: rows=5 becomes 7,
            // while rows=12 stays 12.
            rowsactual = Convert.ToInt32(Request.QueryString["rows"]);
        }
        catch (Exception exc)
        {
            rowsactual = 7;
        }

        if (rowsactual < 7)
            rowsactual = 7;

        Label paddy;
        Panel paddy2;
        Panel lineny;

        try
        {
            List<FULLCRITERIA> allcriteria = new List<FULLCRITERIA>();

            // The using blocks dispose the connection and the command even when reading throws;
            // the outer catch only logs.
            using (SqlConnection connection = new SqlConnection(connstring))
            {
                connection.Open();

                using (SqlCommand command = new SqlCommand("svg_sp_getqueuesforusers", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // The current user's id is the only input. The code below reads the first
                    // returned row differently from all the rows after it.
                    command.Parameters.AddWithValue("@userid", get_userid());
                    command.Parameters[0].SqlDbType = SqlDbType.Int;
                    command.Parameters[0].Direction = ParameterDirection.Input;

                    SqlDataReader sqlreader = command.ExecuteReader();

                    // The read-then-do-while reads each row exactly once. With an empty result,
                    // allcriteria stays empty, so only campaign id 0 can be drawn without an
                    // exception.
                    if (sqlreader.Read())
                        do
                        {
                            // Row 0 is not a campaign. Its columns 0, 2 and 3 are read into
                            // locals, and it is never added to allcriteria, so list index i holds
                            // result row i+1.
                            if (ccln == 0)
                            {
                                if (sqlreader.IsDBNull(0))
                                    userwachttijd = 0;
                                else
                                    userwachttijd = sqlreader.GetInt32(0);

                                if (sqlreader.IsDBNull(2))
                                    userwachtnummer = 0;
                                else
                                    userwachtnummer = sqlreader.GetInt32(2);

                                if (sqlreader.IsDBNull(3))
                                    checkln = 0;
                                else
                                    checkln = sqlreader.GetInt32(3);
                            }
                            else
                            {
                                // Each later row becomes one FULLCRITERIA, and column 3 is
                                // skipped. A null Mode defaults to 2; every other null becomes 0
                                // or an empty name. Column positions are fixed, so the procedure's
                                // column order must match these indexes.
                                FULLCRITERIA row = new FULLCRITERIA();

                                if (sqlreader.IsDBNull(0))
                                    row.campaignid = 0;
                                else
                                    row.campaignid = sqlreader.GetInt32(0);

                                if (sqlreader.IsDBNull(1))
                                    row.campaignname = string.Empty;
                                else
                                    row.campaignname = sqlreader.GetString(1);

                                if (sqlreader.IsDBNull(2))
                                    row.Mode = 2;
                                else
                                    row.Mode = sqlreader.GetInt32(2);

                                if (sqlreader.IsDBNull(4))
                                    row.notifynrcrit = 0;
                                else
                                    row.notifynrcrit = sqlreader.GetInt32(4);

                                if (sqlreader.IsDBNull(5))
                                    row.notifytimecrit = 0;
                                else
                                    row.notifytimecrit = sqlreader.GetInt32(5);

                                if (sqlreader.IsDBNull(6))
                                    row.greencolourbg = 0;
                                else
                                    row.greencolourbg = sqlreader.GetInt32(6);

                                if (sqlreader.IsDBNull(7))
                                    row.greencolourfg = 0;
                                else
                                    row.greencolourfg = sqlreader.GetInt32(7);

                                if (sqlreader.IsDBNull(8))
                                    row.redcolourbg = 0;
                                else
                                    row.redcolourbg = sqlreader.GetInt32(8);

                                if (sqlreader.IsDBNull(9))
                                    row.redcolourfg = 0;
                                else
                                    row.redcolourfg = sqlreader.GetInt32(9);

                                allcriteria.Add(row);
                            }

                            ccln++;
                        } while (sqlreader.Read());

                    sqlreader.Close();
                }

                rowst = 0;
                int queueindex = -1;
                // subfuncinfo.Text is parsed as the campaign id to show. Empty or non-numeric text
                // throws here and is logged, and nothing is drawn. Id 0 means no campaign: the
                // title uses get_tekst(23), and f stays -1, so no row is ticked.
                int campaignid = Convert.ToInt32(subfuncinfo.Text);
                ccln = 0;
                // If several campaigns share the id, the last one wins; if none matches, queueindex
                // stays -1.
                foreach (FULLCRITERIA attr in allcriteria)
                {
                    if (campaignid == attr.campaignid)
                        queueindex = ccln;
                    ccln++;
                }
                int f = -1;

                // Mode holds two choices. create_tijd uses Mode / 100, while this branch halves
                // Mode % 100 with integer division. For example, Mode 306 gives 6 / 2 = 3 here,
                // ticking optionrow 2, and gives 3 in create_tijd; Mode 307 also gives 3 here. A
                // null Mode, stored as 2, gives 1, which ticks row 0.
                if (mode == 1)
                {
                    if (campaignid != 0)
                    {
                        // With a nonzero campaign id that is not in the list, queueindex is -1 and this
                        // index throws, so the catch stops rendering after nothing further is
                        // drawn.
                        f = allcriteria[queueindex].Mode;
                        f %= 100;
                        f /= 2;
                    }
                }
                else
                {
                    // For any mode other than 1, the stored notifynrcrit is used unchanged as the
                    // choice; for example, 4 ticks optionrow 3.
                    if (campaignid != 0)
                        f = allcriteria[queueindex].notifynrcrit;
                }

                // The header is an empty lead-in label, the title label, a row end, a thin
                // backcolorredeven strip and another row end. It is added before any option row,
                // so a failure later still leaves the header on screen.
                Label empty;
                empty = new Label();
                empty.Text = "";
                empty.EnableViewState = false;
                empty.CssClass = "leftblock , height18pad , padwidthtotal2init , backcolorheader";
                UpdatePanel1.ContentTemplateContainer.Controls.Add(empty);

                Label paddy3;
                paddy3 = new Label();
                // The title is get_tekst(23) for campaign 0, or the campaign's name otherwise. It
                // is followed by " - " and get_tekst(25) for mode 1, or get_tekst(26) for any
                // other mode.
                if (campaignid == 0)
                    paddy3.Text = get_tekst(23) + (mode == 1 ? (" - " + get_tekst(25)) : (" - " + get_tekst(26)));
                else
                    paddy3.Text = allcriteria[queueindex].campaignname + (mode == 1 ? (" - " + get_tekst(25)) : (" - " + get_tekst(26)));
                paddy3.EnableViewState = false;
                paddy3.CssClass = "leftblock , height18pad , padwidthtotal2 , backcolorheader";
                UpdatePanel1.ContentTemplateContainer.Controls.Add(paddy3);

                lineny = new Panel();
                lineny.CssClass = "bothblock , height0 , width0";
                lineny.EnableViewState = false;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(lineny);

                paddy2 = new Panel();
                paddy2.CssClass = "normalblock , height9 , width72, backcolorredeven ";
                paddy2.EnableViewState = false;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(paddy2);

                lineny = new Panel();
                lineny.CssClass = "bothblock , height0 , width0";
                lineny.EnableViewState = false;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(lineny);

                // rowcount stays 0 in this method, so the clamp on the stored page number below
                // lets at most 1 through.
                rowcount = 0;
                if ((queueindex >= 0) || (campaignid == 0))
                {
                    // wheelsum1.Text carries the page shown before. A number above 1 is cut to 1
                    // and written back; a number of 1 or less is kept as it is. Only exactly 0
                    // selects page one; any other number selects page two. Non-numeric text is
                    // ignored, which leaves rowst at 0.
                    if (wheelsum1.Text.Length > 0)
                    {
                        try
                        {
                            checkln = Convert.ToInt32(wheelsum1.Text);
                            if (checkln > rowcount + 1)
                            {
                                checkln = rowcount + 1;
                                wheelsum1.Text = Convert.ToString(checkln);
                                rowst = checkln;
                            }
                            else
                                rowst = checkln;
                        }
                        catch (Exception exc)
                        {
                        }
                    }
                    else
                    {
                        // When no page is stored, a campaign whose choice f lies beyond the first
                        // page opens on page two, so the ticked row is visible. With 7 rows, f 8
                        // (optionrow 7) gives rowst 1, while f 7 (optionrow 6) stays on page one.
                        // With campaign 0, f is -1 and page one is used.
                        if (campaignid != 0)
                        {
                            if (f > rowsactual)
                                rowst = 1;
                        }
                    }

                    // First page draws option rows 0 to rowsactual-1, at most the 10 options;
                    // second page draws rowsactual up to 9. With 7 rows that is 0..6 and then
                    // 7..9; with 10 or more rows the second page draws nothing.
                    optionrow = rowst == 0 ? 0 : rowsactual;

                    while (optionrow < (rowst == 0 ? Math.Min(rowsactual, 10) : 10))
                    {
                        paddy = new Label();
                        paddy.Text = "";
                        paddy.EnableViewState = false;
                        // optionrow % 7 cycles through seven background classes, so optionrow 7
                        // repeats backcolor1. The button and the checkmark below use the same
                        // cycle, so a row's three cells share one colour.
                        switch (optionrow % 7)
                        {
                            case 0:
                                paddy.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor1";
                                break;
                            case 1:
                                paddy.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor2";
                                break;
                            case 2:
                                paddy.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor3";
                                break;
                            case 3:
                                paddy.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor4";
                                break;
                            case 4:
                                paddy.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor5";
                                break;
                            case 5:
                                paddy.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor6";
                                break;
                            case 6:
                                paddy.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor7";
                                break;
                        }
                        UpdatePanel1.ContentTemplateContainer.Controls.Add(paddy);

                        Button optionbutton;
                        optionbutton = new Button();
                        // Row 0 has its own label; later rows show their one-based number, e.g. optionrow
                        // 2 shows 3.
                        if (optionrow == 0)
                            optionbutton.Text = get_tekst(28);
                        else
                            optionbutton.Text = string.Format(get_tekst(29) + " {0} {1}", optionrow + 1, get_tekst(30));

                        optionbutton.EnableViewState = false;
                        switch (optionrow % 7)
                        {
                            case 0:
                                optionbutton.CssClass = "leftblock , height18 , padwidthtotal , backcolor1";
                                break;
                            case 1:
                                optionbutton.CssClass = "leftblock , height18 , padwidthtotal , backcolor2";
                                break;
                            case 2:
                                optionbutton.CssClass = "leftblock , height18 , padwidthtotal ,  backcolor3";
                                break;
                            case 3:
                                optionbutton.CssClass = "leftblock , height18 , padwidthtotal , backcolor4";
                                break;
                            case 4:
                                optionbutton.CssClass = "leftblock , height18 , padwidthtotal , backcolor5";
                                break;
                            case 5:
                                optionbutton.CssClass = "leftblock , height18 , padwidthtotal , backcolor6";
                                break;
                            case 6:
                                optionbutton.CssClass = "leftblock , height18 , padwidthtotal , backcolor7";
                                break;
                        }
                        // IDs skip 1: row 0 gets suffix 0 and row optionrow gets optionrow+1, e.g. "bedr_0",
                        // "bedr_2", "bedr_3". The handlers receive these IDs, so changing the
                        // numbering changes what is saved. The IDs also have to be identical on
                        // every request for the click events to be matched to the recreated
                        // controls.
                        if (mode == 1)
                            optionbutton.ID = "bedr_" + Convert.ToString(optionrow == 0 ? optionrow : (optionrow + 1));
                        else
                            optionbutton.ID = "bcod_" + Convert.ToString(optionrow == 0 ? optionrow : (optionrow + 1));
                        // Clicking either the text or the checkmark posts back. The Button goes to
                        // update_wachtenden_button and the ImageButton to update_wachtenden; each
                        // handler receives the clicked control as sender, and the control's ID
                        // carries the option number.
                        optionbutton.Click += new EventHandler(update_wachtenden_button);
                        UpdatePanel1.ContentTemplateContainer.Controls.Add(optionbutton);

                        ImageButton tickbox;
                        tickbox = new ImageButton();
                        // A choice of 0 or 1 both tick row 0; any other choice ticks the row whose
                        // optionrow+1 equals it, e.g. f 3 ticks optionrow 2. f -1 (no campaign) ticks nothing.
                        if (((f == 0) || (f == 1)) && (optionrow == 0))
                            tickbox.ImageUrl = "images\\Vink_AAN_500.png";
                        else if (f == optionrow + 1)
                            tickbox.ImageUrl = "images\\Vink_AAN_500.png";
                        else
                            tickbox.ImageUrl = "images\\Vink_UIT_500.png";
                        if (mode == 1)
                            tickbox.ID = "gedr_" + Convert.ToString(optionrow == 0 ? optionrow : (optionrow + 1));
                        else
                            tickbox.ID = "icod_" + Convert.ToString(optionrow == 0 ? optionrow : (optionrow + 1));
                        switch (optionrow % 7)
                        {
                            case 0:
                                tickbox.CssClass = "leftblock , height18 , padwidthtotalvinkje , backcolor1";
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
                        tickbox.Click += new ImageClickEventHandler(update_wachtenden);
                        UpdatePanel1.ContentTemplateContainer.Controls.Add(tickbox);

                        // The row-end panel separates this option row from the next.
                        lineny = new Panel();
                        lineny.CssClass = "bothblock , height0 , width0";
                        lineny.EnableViewState = false;
                        UpdatePanel1.ContentTemplateContainer.Controls.Add(lineny);

                        optionrow++;
                    }

                    // Padding depends on the page and on rowsactual. On page one with fewer than
                    // 10 rows, the ten options do not all fit, and the call passes 0 first and
                    // true third. With 10 or more rows, all ten options fit and rowsactual - 10 is
                    // passed; for example, 12 rows gives 2, the rows left below the tenth option.
                    if (rowst == 0)
                    {
                        if (rowsactual < 10)
                            create_empty_longrows(0, false, true, -1, true, rowsactual);
                        else
                            create_empty_longrows(rowsactual - 10, false, false, -1, true, rowsactual);
                    }
                    else
                    {
                        // Page two passes 2*rowsactual - 10 and true as its second argument. For 7
                        // to 10 rows this equals the space left after the 10 - rowsactual options
                        // drawn on that page. For example, 7 rows draws options 7 to 9 (three
                        // rows) and passes 4 = 7 - 3.
                        create_empty_longrows(2 * rowsactual - 10, true, false, -1, true, rowsactual);
                    }
                }
            }
        }
        catch (Exception exc)
        {
            // The message goes to the user log with code 1035. The panel keeps whatever was added
            // before the failure, and the exception does not reach the caller.
            VGglobal.global_log_to_file("user", string.Format("Error in create_wachtenden {0}", exc.Message), 1035, 0);
        }
    }

    /// <summary>
    /// Draws seven fixed option rows for the setting held in the hundreds of a campaign's Mode. It
    /// repeats create_wachtenden's database read and campaign lookup. Unlike that method, it takes
    /// the numbers shown on rows 1 to 5 from the header row, draws a single page, and sends clicks
    /// to update_tijd_button and update_tijd. Errors after the rows parameter is read are logged
    /// with code 1036.
    /// </summary>
    private void create_tijd()
    {
        string connstring;
        int rowst;
        int rowcount;
        Int32 rowsactual;

        // h1 counts result rows during the read, then list positions during the lookup, then the
        // drawn row. It is reset to 0 before each of the later two uses.
        int h1 = 0;

        // verschil to verschil5 supply the numbers in the labels of rows 1 to 5. They keep these
        // starting values of 1 to 5 only when the procedure returns no rows at all; a null header
        // column gives 0.
        long verschil = 1;
        long verschil2 = 2;
        long verschil3 = 3;
        long verschil4 = 4;
        long verschil5 = 5;

        connstring = VGglobal.get_registry_generalconnectionstring("user");

        try
        {
            rowsactual = Convert.ToInt32(Request.QueryString["rows"]);
        }
        catch (Exception exc)
        {
            rowsactual = 7;
        }

        if (rowsactual < 7)
            rowsactual = 7;

        Label paddy;
        Panel paddy2;
        Panel lineny;

        try
        {
            List<FULLCRITERIA> allcriteria = new List<FULLCRITERIA>();

            using (SqlConnection connection = new SqlConnection(connstring))
            {
                connection.Open();

                using (SqlCommand command = new SqlCommand("svg_sp_getqueuesforusers", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@userid", get_userid());
                    command.Parameters[0].SqlDbType = SqlDbType.Int;
                    command.Parameters[0].Direction = ParameterDirection.Input;

                    SqlDataReader sqlreader = command.ExecuteReader();

                    if (sqlreader.Read())
                        do
                        {
                            // The header row's columns 0, 2, 3, 4 and 5 feed verschil to verschil5
                            // in that order; column 1 is not read.
                            if (h1 == 0)
                            {
                                if (sqlreader.IsDBNull(0))
                                    verschil = 0;
                                else
                                    verschil = sqlreader.GetInt32(0);

                                if (sqlreader.IsDBNull(2))
                                    verschil2 = 0;
                                else
                                    verschil2 = sqlreader.GetInt32(2);

                                if (sqlreader.IsDBNull(3))
                                    verschil3 = 0;
                                else
                                    verschil3 = sqlreader.GetInt32(3);

                                if (sqlreader.IsDBNull(4))
                                    verschil4 = 0;
                                else
                                    verschil4 = sqlreader.GetInt32(4);

                                if (sqlreader.IsDBNull(5))
                                    verschil5 = 0;
                                else
                                    verschil5 = sqlreader.GetInt32(5);
                            }
                            else
                            {
                                // Campaign rows are read exactly as in create_wachtenden: column 3
                                // is skipped, and a null Mode is stored as 2.
                                FULLCRITERIA row = new FULLCRITERIA();

                                if (sqlreader.IsDBNull(0))
                                    row.campaignid = 0;
                                else
                                    row.campaignid = sqlreader.GetInt32(0);

                                if (sqlreader.IsDBNull(1))
                                    row.campaignname = string.Empty;
                                else
                                    row.campaignname = sqlreader.GetString(1);

                                if (sqlreader.IsDBNull(2))
                                    row.Mode = 2;
                                else
                                    row.Mode = sqlreader.GetInt32(2);

                                if (sqlreader.IsDBNull(4))
                                    row.notifynrcrit = 0;
                                else
                                    row.notifynrcrit = sqlreader.GetInt32(4);

                                if (sqlreader.IsDBNull(5))
                                    row.notifytimecrit = 0;
                                else
                                    row.notifytimecrit = sqlreader.GetInt32(5);

                                if (sqlreader.IsDBNull(6))
                                    row.greencolourbg = 0;
                                else
                                    row.greencolourbg = sqlreader.GetInt32(6);

                                if (sqlreader.IsDBNull(7))
                                    row.greencolourfg = 0;
                                else
                                    row.greencolourfg = sqlreader.GetInt32(7);

                                if (sqlreader.IsDBNull(8))
                                    row.redcolourbg = 0;
                                else
                                    row.redcolourbg = sqlreader.GetInt32(8);

                                if (sqlreader.IsDBNull(9))
                                    row.redcolourfg = 0;
                                else
                                    row.redcolourfg = sqlreader.GetInt32(9);

                                allcriteria.Add(row);
                            }

                            h1++;
                        } while (sqlreader.Read());

                    sqlreader.Close();
                }

                int queueindex = -1;
                int campaignid = Convert.ToInt32(subfuncinfo.Text);
                h1 = 0;
                foreach (FULLCRITERIA attr in allcriteria)
                {
                    if (campaignid == attr.campaignid)
                        queueindex = h1;
                    h1++;
                }
                int f = -1;
                // Only the hundreds of Mode matter here. Mode 306 gives 3, ticking h1 2; the
                // default Mode 2 gives 0, which ticks the last row. A nonzero id with no matching
                // campaign indexes -1 and throws before the header, so nothing is drawn and the
                // error is logged.
                if (campaignid != 0)
                {
                    f = allcriteria[queueindex].Mode;
                    f /= 100;
                }

                Label empty;
                empty = new Label();
                empty.Text = "";
                empty.EnableViewState = false;
                empty.CssClass = "leftblock , height18pad , padwidthtotal2init , backcolorheader";
                UpdatePanel1.ContentTemplateContainer.Controls.Add(empty);

                Label paddy3;
                paddy3 = new Label();
                // The title always ends in " - " and get_tekst(25), the suffix create_wachtenden
                // uses for mode 1. The title label also carries the verticalalign class.
                if (campaignid == 0)
                    paddy3.Text = get_tekst(23) + " - " + get_tekst(25);
                else
                    paddy3.Text = allcriteria[queueindex].campaignname + " - " + get_tekst(25);
                paddy3.EnableViewState = false;
                paddy3.CssClass = "leftblock , height18pad , padwidthtotal2 , backcolorheader , verticalalign";
                UpdatePanel1.ContentTemplateContainer.Controls.Add(paddy3);

                lineny = new Panel();
                lineny.CssClass = "bothblock , height0 , width0";
                lineny.EnableViewState = false;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(lineny);

                paddy2 = new Panel();
                paddy2.CssClass = "normalblock , height9 , width72, backcolorredeven ";
                paddy2.EnableViewState = false;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(paddy2);

                lineny = new Panel();
                lineny.CssClass = "bothblock , height0 , width0";
                lineny.EnableViewState = false;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(lineny);

                rowcount = 0;
                if ((queueindex >= 0) || (campaignid == 0))
                {
                    // A numeric wheelsum1 above 1 is cut to 1 and written back; text that is not a
                    // number is ignored. The seven rows below are drawn the same way whatever this
                    // yields, and rowsactual only reaches the final padding call.
                    if (wheelsum1.Text.Length > 0)
                    {
                        try
                        {
                            rowst = Convert.ToInt32(wheelsum1.Text);
                            if (rowst > rowcount + 1)
                            {
                                rowst = rowcount + 1;
                                wheelsum1.Text = Convert.ToString(rowst);
                            }
                        }
                        catch (Exception exc)
                        {
                        }
                    }

                    h1 = 0;
                    // Exactly seven rows are drawn, h1 0 to 6, whatever rowsactual is, so the
                    // colour cycle uses each of the seven background classes once.
                    for (; h1 < 7; h1++)
                    {
                        paddy = new Label();
                        paddy.Text = "";
                        paddy.EnableViewState = false;
                        switch (h1 % 7)
                        {
                            case 0:
                                paddy.CssClass = "leftblock ,height18 , padwidthtotalinit , backcolor1";
                                break;
                            case 1:
                                paddy.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor2";
                                break;
                            case 2:
                                paddy.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor3";
                                break;
                            case 3:
                                paddy.CssClass = "leftblock ,height18 , padwidthtotalinit , backcolor4";
                                break;
                            case 4:
                                paddy.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor5";
                                break;
                            case 5:
                                paddy.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor6";
                                break;
                            case 6:
                                paddy.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor7";
                                break;
                        }
                        UpdatePanel1.ContentTemplateContainer.Controls.Add(paddy);

                        Button optionbutton;
                        optionbutton = new Button();
                        // Row 0 uses get_tekst(32). Rows 1 to 5 put verschil to verschil5 between
                        // get_tekst(33) and get_tekst(35); for example, verschil3 of 30 puts 30 in
                        // row 3's label. Row 6 uses get_tekst(57).
                        if (h1 == 0)
                            optionbutton.Text = get_tekst(32);
                        else
                        {
                            if (h1 == 1)
                                optionbutton.Text = string.Format("{0} {1} {2}", get_tekst(33), verschil, get_tekst(35));
                            if (h1 == 2)
                                optionbutton.Text = string.Format("{0} {1} {2}", get_tekst(33), verschil2, get_tekst(35));
                            if (h1 == 3)
                                optionbutton.Text = string.Format("{0} {1} {2}", get_tekst(33), verschil3, get_tekst(35));
                            if (h1 == 4)
                                optionbutton.Text = string.Format("{0} {1} {2}", get_tekst(33), verschil4, get_tekst(35));
                            if (h1 == 5)
                                optionbutton.Text = string.Format("{0} {1} {2}", get_tekst(33), verschil5, get_tekst(35));
                            if (h1 == 6)
                                optionbutton.Text = get_tekst(57);
                        }

                        optionbutton.EnableViewState = false;
                        switch (h1 % 7)
                        {
                            case 0:
                                optionbutton.CssClass = "leftblock , height18 , padwidthtotal , backcolor1";
                                break;
                            case 1:
                                optionbutton.CssClass = "leftblock , height18 , padwidthtotal , backcolor2";
                                break;
                            case 2:
                                optionbutton.CssClass = "leftblock , height18 , padwidthtotal ,  backcolor3";
                                break;
                            case 3:
                                optionbutton.CssClass = "leftblock , height18 , padwidthtotal , backcolor4";
                                break;
                            case 4:
                                optionbutton.CssClass = "leftblock , height18 , padwidthtotal , backcolor5";
                                break;
                            case 5:
                                optionbutton.CssClass = "leftblock , height18 , padwidthtotal , backcolor6";
                                break;
                            case 6:
                                optionbutton.CssClass = "leftblock , height18 , padwidthtotal , backcolor7";
                                break;
                        }
                        optionbutton.Click += new EventHandler(update_tijd_button);
                        // The ID suffixes for h1 0 to 6 run 1, 2, 3, 4, 0, 6, 7, and no row
                        // produces 5. The checkmark below takes the same suffix, so both controls
                        // of a row name the same option.
                        optionbutton.ID = "bijd_" + Convert.ToString((h1 == 4) ? 0 : (h1 + 1));
                        UpdatePanel1.ContentTemplateContainer.Controls.Add(optionbutton);

                        ImageButton tickbox;
                        tickbox = new ImageButton();
                        // f 0 or f 7 ticks the last row. Otherwise f ticks the row where h1 + 1 =
                        // f; for example, f 5 ticks h1 4, whose ID suffix is 0. f -1 (campaign 0)
                        // and any f above 7 tick nothing.
                        if (((f == 0) || (f == 7)) && (h1 == 6))
                            tickbox.ImageUrl = "images\\Vink_AAN_500.png";
                        else if (f == h1 + 1)
                            tickbox.ImageUrl = "images\\Vink_AAN_500.png";
                        else
                            tickbox.ImageUrl = "images\\Vink_UIT_500.png";
                        // Checkmark IDs follow the button IDs: row 4 gets 0 (saved as 5 by
                        // update_tijd), the last row 7.
                        tickbox.ID = "tijd_" + Convert.ToString((h1 == 4) ? 0 : (h1 + 1));
                        switch (h1 % 7)
                        {
                            case 0:
                                tickbox.CssClass = "leftblock , height18 , padwidthtotalvinkje , backcolor1";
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
                        // Like the text button, the checkmark posts back; its handler,
                        // update_tijd, receives the ImageButton as sender and reads the option
                        // from its ID.
                        tickbox.Click += new ImageClickEventHandler(update_tijd);
                        UpdatePanel1.ContentTemplateContainer.Controls.Add(tickbox);

                        lineny = new Panel();
                        lineny.CssClass = "bothblock , height0 , width0";
                        lineny.EnableViewState = false;
                        UpdatePanel1.ContentTemplateContainer.Controls.Add(lineny);
                    }

                    // The single page ends with the same padding call every time: 0 first, both
                    // flags false, -1, true, and the visible row count.
                    create_empty_longrows(0, false, false, -1, true, rowsactual);
                }
            }
        }
        catch (Exception exc)
        {
            // The message goes to the user log with code 1036. Controls added before the failure
            // stay in the panel, and the exception does not reach the caller.
            VGglobal.global_log_to_file("user", string.Format("Error in create_tijd {0}", exc.Message), 1036, 0);
        }
    }
    #endregion
}
