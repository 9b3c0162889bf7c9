/*
 * Adds the call list's controls to UpdatePanel1's content container and serves category updates
 * from the browser. create_empty_callinfo_rows appends, in a fixed order, blank filler rows, a
 * thin header strip, and either a plain call-number column with up/down arrows or a wrap-up block
 * with a countdown and stop/extend buttons; it then records the scroll state in wheelenable.
 * Because every control is appended to the same container, the order of calls from the rest of the
 * page decides where these blocks appear. get_interval_registry reads a numeric interval from the
 * local machine registry and falls back to 3000. get_static_tekst picks a text array from a
 * "language=" value in the request URL. insertcategory and checkcategory are page web methods that
 * open one SQL connection and return the string from determine_category, or a default string when
 * anything fails.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Web.Script.Services;
using System.Web.Services;



public partial class uservg : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Appends numrows blank rows numbered rowcount+1-numrows through rowcount, then a header strip
    /// whose colour follows scrollup/scrolldown, then the call-number or wrap-up block chosen by
    /// aftercallmode, and finally sets wheelenable. All controls have view state switched off, so
    /// they must be rebuilt on each request.
    /// </summary>
    public void create_empty_callinfo_rows(int numrows, bool scrollup, bool scrolldown, long itemnumber, int aftercallmode, int aftercalltime, int rowcount) 
    {
        long l_rowcount;
        Literal literal_div_content;
        // blok onder calllog
        if (numrows > 0)
        {
            // The first row number makes the last row land on rowcount: with rowcount 7 and
            // numrows 3 the loop runs for 5, 6 and 7. With numrows 0 or less the loop is skipped
            // entirely.
            l_rowcount = rowcount + 1 - numrows;
            while(l_rowcount<=rowcount)
            {
                // colapsableblock when regulare call info list
                Label label_emptycallinfo = new Label();
                label_emptycallinfo.Text = "";
                label_emptycallinfo.EnableViewState = false;
                // Row parity picks the stripe colour. Even numbers get backcoloreven and odd
                // numbers get backcoloroneven, so rows 5, 6 and 7 come out odd, even, odd.
                if (l_rowcount % 2 == 0)
                    label_emptycallinfo.CssClass = "leftblock , height18 , width72 , colorwhite , backcoloreven , colorwhitel";
                else
                    label_emptycallinfo.CssClass = "leftblock , height18 , width72 , colorwhite , backcoloroneven , colorwhitel";
                
                // Each filler row has three empty labels, 72, 72 and 234 wide, in the same order
                // and widths as the real call rows they pad out.
                UpdatePanel1.ContentTemplateContainer.Controls.Add(label_emptycallinfo);
                label_emptycallinfo = new Label();
                label_emptycallinfo.Text = "";
                label_emptycallinfo.EnableViewState = false;
                if (l_rowcount % 2 == 0)
                    label_emptycallinfo.CssClass = "normalblock , height18 , width72 , colorwhite , backcoloreven , colorwhite";
                else
                    label_emptycallinfo.CssClass = "normalblock , height18 , width72 , colorwhite , backcoloroneven , colorwhite";
                UpdatePanel1.ContentTemplateContainer.Controls.Add(label_emptycallinfo);
                label_emptycallinfo = new Label();
                label_emptycallinfo.Text = "";
                label_emptycallinfo.EnableViewState = false;
                if (l_rowcount % 2 == 0)
                    label_emptycallinfo.CssClass = "normalblock , height18 , width234 , colorwhite , backcoloreven , colorwhite";
                else
                    label_emptycallinfo.CssClass = "normalblock , height18 , width234 , colorwhite , backcoloroneven , colorwhite";
                UpdatePanel1.ContentTemplateContainer.Controls.Add(label_emptycallinfo);
                // A zero-size panel with class bothblock follows the three labels of each row, so
                // the next row's labels come after it in the container.
                System.Web.UI.WebControls.Panel pnl = new System.Web.UI.WebControls.Panel();
                pnl.CssClass = "bothblock , height0 , width0";
                pnl.EnableViewState = false;
                UpdatePanel1.ContentTemplateContainer.Controls.Add(pnl);
                l_rowcount++;
            }
        }
        //  blok boven calllog
        Label label_emptyheadercallinfo = new Label();
        label_emptyheadercallinfo.Text = "";
        label_emptyheadercallinfo.EnableViewState = false;
        // Header colour rules for all three labels: neither flag set gives backcolornoscroll,
        // scrolldown set gives backcolorscrolldown whatever scrollup is, and scrollup alone gives
        // backcolornoscrolldown.
        if (scrollup == false && scrolldown == false)
            label_emptyheadercallinfo.CssClass = "leftblock , height3 , width72 ,  backcolornoscroll , colorwhitel";
        else if (scrolldown == true)
            label_emptyheadercallinfo.CssClass = "leftblock , height3 , width72 ,  backcolorscrolldown , colorwhitel";
        else
            label_emptyheadercallinfo.CssClass = "leftblock , height3 , width72 ,  backcolornoscrolldown , colorwhitel";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(label_emptyheadercallinfo);
        label_emptyheadercallinfo = new Label();
        label_emptyheadercallinfo.Text = "";
        label_emptyheadercallinfo.EnableViewState = false;
        if (scrollup == false && scrolldown == false)
            label_emptyheadercallinfo.CssClass = "normalblock , height3 , width72 ,  backcolornoscroll , colorwhitel";
        else if (scrolldown == true)
            label_emptyheadercallinfo.CssClass = "normalblock , height3 , width72 , backcolorscrolldown , colorwhitel";
        else
            label_emptyheadercallinfo.CssClass = "normalblock , height3 , width72 ,  backcolornoscrolldown , colorwhitel";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(label_emptyheadercallinfo);
        label_emptyheadercallinfo = new Label();
        label_emptyheadercallinfo.Text = "";
        label_emptyheadercallinfo.EnableViewState = false;
        if (scrollup == false && scrolldown == false)
            label_emptyheadercallinfo.CssClass = "normalblock , height3 , width234 ,  backcolornoscroll , colorwhitel";
        else if (scrolldown == true)
            label_emptyheadercallinfo.CssClass = "normalblock , height3 , width234 ,  backcolorscrolldown , colorwhitel";
        else
            label_emptyheadercallinfo.CssClass = "normalblock , height3 , width234 ,  backcolornoscrolldown , colorwhitel";
        UpdatePanel1.ContentTemplateContainer.Controls.Add(label_emptyheadercallinfo);
        // The same zero-size bothblock panel used after each filler row follows the header strip.
        Panel pnlheader = new System.Web.UI.WebControls.Panel();
        pnlheader.CssClass = "bothblock , height0 , width0";
        pnlheader.EnableViewState = false;
        UpdatePanel1.ContentTemplateContainer.Controls.Add(pnlheader);

        //  aftercallblock
        if(aftercallmode== 0)
        { 
            Label label_callnr = new Label();
            label_callnr.Text = "";
            label_callnr.EnableViewState = false;
            // The itemnumber < 10 test picks arrow0 or arrowdn0, the same split used for the arrow
            // column below. Negative numbers count as below 10.
            if (itemnumber < 10)
                label_callnr.CssClass = "leftblock , height6 , arrow0 , colorwhite , backcolorwhite , colorwhitel";
            else
                label_callnr.CssClass = "leftblock , height6 , arrowdn0 , colorwhite , backcolorwhite , colorwhitel";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(label_callnr);
        }
        else
        {
            // Raw literals open div totwidth here and div afterworkblock on the next step.
            // afterworkblock is closed after the buttons, and totwidth by the second of the two
            // closing literals at the end of the aftercall branch, so the open and close literals
            // must stay balanced.
            literal_div_content = new Literal();
            literal_div_content.Text = "<div class=\"totwidth\">";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(literal_div_content);
            literal_div_content = new Literal();
            literal_div_content.Text = "<div class=\"afterworkblock\">";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(literal_div_content);
        

            // blok onder afterwork met aftercallocountdown
            Label label_callnr = new Label();
            // A countdown shows only while more than 2 seconds remain. Mode 3 shows text 92 with
            // no time. Other modes split the seconds, so 125 becomes "text: 2:05 m." using {1:00}
            // for the padded seconds. At 2 seconds or less, text 93 is shown instead.
            if (aftercalltime > 2)
            {
                if (aftercallmode == 3)
                    label_callnr.Text = String.Format("{0}.", get_tekst(92));
                else
                    label_callnr.Text = String.Format("{2}: {0}:{1:00} m.", aftercalltime / 60, (aftercalltime % 60), get_tekst(92));
            }
            else
                label_callnr.Text = String.Format("{0}", get_tekst(93)); //"Wraptime afgelopen";
            label_callnr.EnableViewState = false;
            // The label keeps the active aftercallcolor while the countdown runs. Once 2 seconds
            // or fewer remain, it switches to the unfocused tab colours.
            if (aftercalltime > 2)
                label_callnr.CssClass = "leftblock , aftercallwidth , aftercallcolor , aftercallheight";
            else
                label_callnr.CssClass = "leftblock , aftercallwidth , backcolortabnofocus , colorwhiteaftercall , aftercallheight";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(label_callnr);

            // Modes 2 and 3 get the stop button, and only mode 2 also gets the ++ and + buttons.
            // Any other nonzero mode shows just the countdown label.
            if (aftercallmode == 2 || aftercallmode == 3)
            {
                // stop button
                System.Web.UI.WebControls.ImageButton button_stop = new ImageButton();
                button_stop.ImageUrl = "images\\stop.png";
                // The fixed ID lets HiddenFieldAfterCall, divcoloraftercall and the button all
                // refer to the stop button as 'Aftercallstop'.
                button_stop.ID = "Aftercallstop";
                // When HiddenFieldAfterCall holds this button's ID, the button is drawn red
                // regardless of time. Otherwise its colour follows the same running/expired rule
                // as the countdown label.
                if (HiddenFieldAfterCall.Text == "Aftercallstop")
                    button_stop.CssClass = "aftercallnormalblock , aftercallwidth , aftercallredcolor , svgplaatje";
                else
                    if(aftercalltime>2)
                        button_stop.CssClass = "aftercallnormalblock , aftercallwidth , aftercallcolor , svgplaatje";
                    else
                        button_stop.CssClass = "aftercallnormalblock , aftercallwidth , backcolortabnofocus , colorwhiteaftercall , svgplaatje";
                // Clicking calls update_wraptime(-1) and returns its result, so that script
                // function decides whether the image button's postback goes ahead.
                button_stop.Attributes.Add("onclick", "return update_wraptime(-1);");
                // The hover handlers pass the button ID, 0 for mouseover or 1 for mouseout, and 1
                // or 0 for whether more than 2 seconds remain. The script can then restore the
                // matching colour.
                button_stop.Attributes.Add("onmouseover", String.Format("return divcoloraftercall('Aftercallstop', 0 , {0});", (aftercalltime > 2) ? 1 : 0));
                button_stop.Attributes.Add("onmouseout", String.Format("return divcoloraftercall('Aftercallstop', 1 , {0});", (aftercalltime > 2) ? 1 : 0));
                UpdatePanel1.ContentTemplateContainer.Controls.Add(button_stop);

                if (aftercallmode == 2)
                {
                    // ++
                    System.Web.UI.WebControls.Button button_rework = new Button();
                    button_rework.ID = "Reworkplusplus";
                    button_rework.Text = "++";
                    // The ++ button passes 2 to update_wraptime and the + button passes 1; the
                    // stop button passes -1.
                    button_rework.Attributes.Add("onclick", "return update_wraptime(2);");
                    button_rework.Attributes.Add("onmouseover", String.Format("return divcoloraftercall('Reworkplusplus', 0 , {0});", (aftercalltime > 2) ? 1 : 0));
                    button_rework.Attributes.Add("onmouseout", String.Format("return divcoloraftercall('Reworkplusplus', 1 , {0});", (aftercalltime > 2) ? 1 : 0));
                    // The highlight rule matches the stop button's, but uses aftercallbluecolor
                    // when HiddenFieldAfterCall names this button.
                    if (HiddenFieldAfterCall.Text == "Reworkplusplus")
                        button_rework.CssClass = "aftercallnormalblock , aftercallwidth , aftercallbluecolor , aftercallcursor ";
                    else
                        if (aftercalltime > 2)
                            button_rework.CssClass = "aftercallnormalblock , aftercallwidth , aftercallcolor , aftercallcursor ";
                        else
                            button_rework.CssClass = "aftercallnormalblock , aftercallwidth , backcolortabnofocus , colorwhiteaftercall , aftercallcursor ";
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(button_rework);

                    // +
                    button_rework = new Button();
                    // This button reuses the button_rework variable with its own ID and click
                    // value, so each of ++ and + is a separate control.
                    button_rework.ID = "Reworkplus";
                    button_rework.Text = "+";
                    button_rework.Attributes.Add("onclick", "return update_wraptime(1);");
                    button_rework.Attributes.Add("onmouseover", String.Format("return divcoloraftercall('Reworkplus', 0 , {0});", (aftercalltime > 2) ? 1 : 0));
                    button_rework.Attributes.Add("onmouseout", String.Format("return divcoloraftercall('Reworkplus', 1 , {0});", (aftercalltime > 2) ? 1 : 0));
                    if (HiddenFieldAfterCall.Text == "Reworkplus")
                        button_rework.CssClass = "aftercallnormalblock , aftercallwidth , aftercallbluecolor , aftercallcursor ";
                    else
                        if (aftercalltime > 2)
                            button_rework.CssClass = "aftercallnormalblock , aftercallwidth , aftercallcolor , aftercallcursor ";
                        else
                            button_rework.CssClass = "aftercallnormalblock , aftercallwidth , backcolortabnofocus , colorwhiteaftercall , aftercallcursor ";
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(button_rework);

                }
            }

            // Closes afterworkblock. totwidth stays open until the end of the aftercall branch
            // below.
            literal_div_content = new Literal();
            literal_div_content.Text = "</div>";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(literal_div_content);
        }
        // Both branches build the same column: an up arrow, the call number and a down arrow. The
        // aftercall version wraps it in a center div and uses the nofloat and carrow classes.
        if (aftercallmode == 0)
        { 
            Image image_omhoog;
            // blok rond call5
            if (scrollup==false)
            {    // pijltje boven boven huidige opgeslagen call
                image_omhoog = new Image();
                // In this branch scrollup is false, so the picture is NEUTRAAL when scrolldown is
                // also false and UIT when it is true.
                if (scrollup==false && scrolldown==false)
                    image_omhoog.ImageUrl = "images\\Omhoog_NEUTRAAL_500.png";
                else
                    if (scrollup==false)
                        image_omhoog.ImageUrl = "images\\Omhoog_UIT_500.png";
                    else
                        image_omhoog.ImageUrl = "images\\Omhoog_AAN_500.png";
                if (itemnumber < 10)
                    image_omhoog.CssClass = "normalblocknomargin , height8 , arrow1 , colorwhite , backcolorwhite , colorwhite";
                else
                    image_omhoog.CssClass = "normalblocknomargin , height8 , arrowdn1 , colorwhite , backcolorwhite , colorwhite";
                UpdatePanel1.ContentTemplateContainer.Controls.Add(image_omhoog);
            }
            else
            {    // pijltje boven boven huidige opgeslagen call
                ImageButton button_omhoog = new ImageButton();
                button_omhoog.ID = "omhoog";
                // In this branch scrollup is true, so the picture resolves to Omhoog_AAN_500.png.
                if (scrollup == false && scrolldown == false)
                    button_omhoog.ImageUrl = "images\\Omhoog_NEUTRAAL_500.png";
                else
                    if (scrollup == false)
                        button_omhoog.ImageUrl = "images\\Omhoog_UIT_500.png";
                    else
                        button_omhoog.ImageUrl = "images\\Omhoog_AAN_500.png";
                if (itemnumber < 10)
                    button_omhoog.CssClass = "normalblocknomargin , height8 , arrow1 , colorwhite , backcolorwhite , colorwhite";
                else
                    button_omhoog.CssClass = "normalblocknomargin , height8 , arrowdn1 , colorwhite , backcolorwhite , colorwhite";
                button_omhoog.Attributes.Add("onclick", "return scrollfunc(1);");
                UpdatePanel1.ContentTemplateContainer.Controls.Add(button_omhoog);
            }

            // blok onder call5
            Label label_callnr = new Label();
            // A negative itemnumber leaves the number label empty, but still sets the arrow2 class
            // because negatives are below 10.
            if (itemnumber >= 0)
                label_callnr.Text = Convert.ToString(itemnumber);
            else
                label_callnr.Text = "";
            label_callnr.EnableViewState = false;
            if (itemnumber < 10)
                label_callnr.CssClass = "normalblocknomargin , height18 , arrow2 ,  backcolorwhite , colorletter";
            else
                label_callnr.CssClass = "normalblocknomargin , height18 , arrowdn2 ,  backcolorwhite , colorletter";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(label_callnr);

            Image image_omlaag;
            // The down arrow follows the same rule: a plain Image when scrolldown is false, or an
            // ImageButton "omlaag" calling scrollfunc(2) when scrolldown is true. Its picture is
            // NEUTRAAL, UIT or AAN by the same tests.
            if (scrolldown==false)   // pijltje onder boven huidige opgeslagen call
            {
                image_omlaag = new Image();
                if (scrolldown == false && scrollup == false)
                    image_omlaag.ImageUrl = "images\\Omlaag_NEUTRAAL_500.png";
                else
                    if (scrolldown == false)
                        image_omlaag.ImageUrl = "images\\Omlaag_UIT_500.png";
                    else
                        image_omlaag.ImageUrl = "images\\Omlaag_AAN_500.png";
                if (itemnumber < 10)
                    image_omlaag.CssClass = "normalblocknomargin , height8 , arrow3 , colorwhite , backcolorwhite , colorwhite";
                else
                    image_omlaag.CssClass = "normalblocknomargin , height8 , arrowdn3 , colorwhite , backcolorwhite , colorwhite";
                UpdatePanel1.ContentTemplateContainer.Controls.Add(image_omlaag);
            }
            else    // pijltje onder boven huidige opgeslagen call
            {
                ImageButton button_omlaag = new ImageButton();
                button_omlaag.ID = "omlaag";
                if (scrolldown == false && scrollup == false)
                    button_omlaag.ImageUrl = "images\\Omlaag_NEUTRAAL_500.png";
                else
                    if (scrolldown == false)
                        button_omlaag.ImageUrl = "images\\Omlaag_UIT_500.png";
                    else
                        button_omlaag.ImageUrl = "images\\Omlaag_AAN_500.png";
                if (itemnumber < 10)
                    button_omlaag.CssClass = "normalblocknomargin , height8 , arrow3 , colorwhite , backcolorwhite , colorwhite";
                else
                    button_omlaag.CssClass = "normalblocknomargin , height8 , arrowdn3 , colorwhite , backcolorwhite , colorwhite";
                button_omlaag.Attributes.Add("onclick", "return scrollfunc(2);");
                UpdatePanel1.ContentTemplateContainer.Controls.Add(button_omlaag);
            }
        }
        // aftercall
        else
        {
            // The aftercall version opens div center here. It and the still-open totwidth are
            // closed by the two literals at the end of this branch.
            Image image_omhoog;
            literal_div_content = new Literal();
            literal_div_content.Text = "<div class=\"center\">";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(literal_div_content);
            // Same image-or-button choice as the mode 0 column, but with the
            // normalblocknomarginnofloat class.
            if (scrollup == false)  
            {
                // pijltje boven boven huidige opgeslagen call
                image_omhoog = new Image();
                if (scrollup == false && scrolldown == false)
                    image_omhoog.ImageUrl = "images\\Omhoog_NEUTRAAL_500.png";
                else
                    if (scrollup == false)
                        image_omhoog.ImageUrl = "images\\Omhoog_UIT_500.png";
                    else
                        image_omhoog.ImageUrl = "images\\Omhoog_AAN_500.png";
                if (itemnumber < 10)
                    image_omhoog.CssClass = "normalblocknomarginnofloat , height8 , arrow1 , colorwhite , backcolorwhite , colorwhite";
                else
                    image_omhoog.CssClass = "normalblocknomarginnofloat , height8 , arrowdn1 , colorwhite , backcolorwhite , colorwhite";
                UpdatePanel1.ContentTemplateContainer.Controls.Add(image_omhoog);
            }
            else
            {
                // pijltje boven boven huidige opgeslagen call
                ImageButton button_omhoog = new ImageButton();
                button_omhoog.ID = "omhoog";
                if (scrollup == false && scrolldown == false)
                    button_omhoog.ImageUrl = "images\\Omhoog_NEUTRAAL_500.png";
                else
                    if (scrollup == false)
                        button_omhoog.ImageUrl = "images\\Omhoog_UIT_500.png";
                    else
                        button_omhoog.ImageUrl = "images\\Omhoog_AAN_500.png";
                if (itemnumber < 10)
                    button_omhoog.CssClass = "normalblocknomarginnofloat , height8 , arrow1 , colorwhite , backcolorwhite , colorwhite";
                else
                    button_omhoog.CssClass = "normalblocknomarginnofloat , height8 , arrowdn1 , colorwhite , backcolorwhite , colorwhite";
                button_omhoog.Attributes.Add("onclick", "return scrollfunc(1);");
                UpdatePanel1.ContentTemplateContainer.Controls.Add(button_omhoog);
            }
            // blok onder call5
            Label label_callnr = new Label();
            if (itemnumber >= 0)
                label_callnr.Text = Convert.ToString(itemnumber);
            else
                label_callnr.Text = "";
            label_callnr.EnableViewState = false;
            // The number label uses carrow2 or carrowdn2 here, instead of arrow2 or arrowdn2 as in
            // mode 0.
            if (itemnumber < 10)
                label_callnr.CssClass = "normalblocknomarginnofloat , height18 , carrow2 ,  backcolorwhite , colorletter";
            else
                label_callnr.CssClass = "normalblocknomarginnofloat , height18 , carrowdn2 ,  backcolorwhite , colorletter";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(label_callnr);

            Image image_omlaag;
            // The down arrow repeats the mode 0 rule with the nofloat class: an ImageButton
            // calling scrollfunc(2) only when scrolldown is true.
            if (scrolldown == false)   // pijltje onder boven huidige opgeslagen call
            {
                image_omlaag = new Image();
                if (scrolldown == false && scrollup == false)
                    image_omlaag.ImageUrl = "images\\Omlaag_NEUTRAAL_500.png";
                else
                    if (scrolldown == false)
                        image_omlaag.ImageUrl = "images\\Omlaag_UIT_500.png";
                    else
                        image_omlaag.ImageUrl = "images\\Omlaag_AAN_500.png";
                if (itemnumber < 10)
                    image_omlaag.CssClass = "normalblocknomarginnofloat , height8 , arrow3 , colorwhite , backcolorwhite , colorwhite";
                else
                    image_omlaag.CssClass = "normalblocknomarginnofloat , height8 , arrowdn3 , colorwhite , backcolorwhite , colorwhite";
                UpdatePanel1.ContentTemplateContainer.Controls.Add(image_omlaag);
            }
            else    // pijltje onder boven huidige opgeslagen call
            {
                ImageButton button_omlaag = new ImageButton();
                button_omlaag.ID = "omlaag";
                if (scrolldown == false && scrollup == false)
                    button_omlaag.ImageUrl = "images\\Omlaag_NEUTRAAL_500.png";
                else
                    if (scrolldown == false)
                        button_omlaag.ImageUrl = "images\\Omlaag_UIT_500.png";
                    else
                        button_omlaag.ImageUrl = "images\\Omlaag_AAN_500.png";
                if (itemnumber < 10)
                    button_omlaag.CssClass = "normalblocknomarginnofloat , height8 , arrow3 , colorwhite , backcolorwhite , colorwhite";
                else
                    button_omlaag.CssClass = "normalblocknomarginnofloat , height8 , arrowdn3 , colorwhite , backcolorwhite , colorwhite";
                button_omlaag.Attributes.Add("onclick", "return scrollfunc(2);");
                UpdatePanel1.ContentTemplateContainer.Controls.Add(button_omlaag);
            }
            // The first literal closes div center and the second closes div totwidth, opened at
            // the start of the wrap-up block.
            literal_div_content= new Literal();
            literal_div_content.Text = "</div>";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(literal_div_content);
            literal_div_content= new Literal();
            literal_div_content.Text = "</div>";
            UpdatePanel1.ContentTemplateContainer.Controls.Add(literal_div_content);
        }
        // turn on or off  that the wheel can be used to scroll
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
    /// Reads the userinterval value as a string and converts it to int. pos records the last step
    /// reached so the debug log shows where a failure happened. Any failure returns 3000.
    /// </summary>
    private static int get_interval_registry()
    {
        int ret = 3000;
        long pos =0;
        try
        {
            pos = 1; // connect to computer
            Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
            pos = 2; // open subkey
            // A missing subkey makes OpenSubKey return null, so the next step throws at pos 3 and
            // the catch returns 3000.
            Microsoft.Win32.RegistryKey rk = hklm.OpenSubKey(@"SOFTWARE\Velvodex\VisualGroups", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
            pos = 3; // read value
            // A missing value comes back as String.Empty, and Convert.ToInt32 then throws a
            // FormatException at pos 4. A non-numeric value fails the same way.
            Object value = rk.GetValue("userinterval", String.Empty);
            pos = 4; // convert value to int
            ret = Convert.ToInt32(value.ToString());
            pos = 5; // close subkey
            rk.Close();
            pos = 6; // close hklm
            hklm.Close();
            pos = 7;
        }
        catch (Exception ex)
        {
            // ret is reset here because a failure while closing the keys, at pos 5 or 6, would
            // otherwise return a value that had already been read.
            ret = 3000;
            string mess_to_log = String.Format("Error in getting registryvalue get_interval_registry() pos {0} error {1}", pos,ex.Message);
            VGglobal.global_log_to_file("user", mess_to_log, 1040, VGglobal.Loglevels.LogLevelDebug);
        }
        return ret;
    }

    /// <summary>
    /// Builds a panel with ID catoverlay and view state off, and appends it to UpdatePanel1. The
    /// panel holds a prompt label with text 94, a two-item radio list with ID catrali, and a Save
    /// button with ID catbio.
    /// </summary>
    private void create_category_overlay()
    {
        Panel pnl = new System.Web.UI.WebControls.Panel();
        pnl.ID = "catoverlay";
        pnl.EnableViewState = false;
        pnl.CssClass = "catoverlay";
        // div inside to put text and 2 radiobuttons and save button
        // unlike overlay for comment this div is not small and fits on top of input overlay

        RadioButtonList ralist = new RadioButtonList();
        ralist.ID = "catrali";

        Label label_cat = new Label();
        label_cat.Text = get_tekst(94);
        pnl.Controls.Add(label_cat);

        // The item values 0 and 1 are what a selected category reads as. The first item is
        // preselected, so the list always has a selection.
        ListItem li = new ListItem();
        li.Text = "Category1";
        li.Value = "0";
        li.Selected = true;
        ralist.Items.Add(li);
        ListItem li2 = new ListItem();
        li2.Text = "Category2";
        li2.Value = "1";
        ralist.Items.Add(li2);
        pnl.Controls.Add(ralist);

        // save button
        Button savebut = new Button();
        savebut.Text = "Save";
        savebut.ID = "catbio";
        pnl.Controls.Add(savebut);
        UpdatePanel1.ContentTemplateContainer.Controls.Add(pnl);
    }

    /// <summary>
    /// Returns text number nr in the language named after "language=" in the current request URL.
    /// Numbers above MAXTEXT return a localised "no text" placeholder instead of indexing the text
    /// arrays.
    /// </summary>
    public static string get_static_tekst(long nr)
    {
        string result = string.Empty;
        if (nr > MAXTEXT)
        {
            // This default covers a URL without a language parameter and any failure in the try
            // block, so it applies even for English pages in those cases.
            result = "Geen tekst";
            String fullUrl;
            int ndx;
            string language_format = String.Empty;
            try
            {
                fullUrl = Convert.ToString(HttpContext.Current.Request.Url);
                // The parameter is found anywhere in the full URL, ignoring case. The five
                // characters after the 9-character "language=" are upper-cased, so
                // "?language=nl-nl&x=1" gives "NL-NL".
                ndx = fullUrl.IndexOf("language=", StringComparison.CurrentCultureIgnoreCase);
                if (ndx >= 0)
                {
                    // If fewer than five characters follow "language=", Substring throws and the
                    // catch returns the current placeholder.
                    language_format = fullUrl.Substring(ndx + 9, 5).ToUpper();
                    switch (language_format)
                    {
                        case "NL-NL":
                            result = "Geen tekst";
                            break;
                        case "EN-GB":
                            result = "No text";
                            break;
                        case "DE-DE":
                            result = "Keine text";
                            break;
                        // FR-FR, IT-IT and any unknown code fall through to the English
                        // placeholder, because only three languages have their own placeholder
                        // here.
                        default:
                            result = "No text";
                            break;
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                return result;
            }
        }
        else
        try
        {
            string language_format = String.Empty;
            string fullUrl = Convert.ToString(HttpContext.Current.Request.Url);
            int ndx = fullUrl.IndexOf("language=", StringComparison.CurrentCultureIgnoreCase);
            if (ndx >= 0)
            {
                language_format = fullUrl.Substring(ndx + 9, 5).ToUpper();
                switch (language_format)
                {
                    case "DE-DE":
                        return deutsch[nr];
                    case "NL-NL":
                        return dutch[nr];
                    case "FR-FR":
                        return francais[nr];
                    case "EN-GB":
                        return english[nr];
                    case "IT-IT":
                        return italiano[nr];
                    default:
                        return english[nr];
                }
            }
            return english[nr];
        }
        catch (Exception ex)
        {
            return english[nr];
        }
    }

    /// <summary>
    /// Web method called from page script. It sets the category and the categoryentered time on
    /// svg_ta_usercalls row agrecid, then asks determine_category on the same open connection, with
    /// flag true, what to return. Any exception is logged with the SQL text and the default string
    /// is returned.
    /// </summary>
    [System.Web.Services.WebMethod]
    public static string insertcategory(int agrecid, int categoryid, string useridstring)
    {
        string ret = "0 no more opencategories";
        string Connectionstring = VGglobal.get_registry_generalconnectionstring("user");
        string ExecuteString = string.Empty;
        long userid = -1;
        try
        {
            using (SqlConnection TargetConnection = new SqlConnection(Connectionstring))
            {
                TargetConnection.Open();
                // Both values are ints formatted into the statement. An id that matches no row
                // updates nothing and does not throw, so the method still goes on to
                // determine_category.
                ExecuteString = string.Format("update dbo.svg_ta_usercalls set category = {0} , [categoryentered] = getdate() where id = {1}", categoryid, agrecid);
                VGglobal.global_log_to_file("user", String.Format("insertcategory: {0} ", ExecuteString), 669, VGglobal.Loglevels.LogLevelDebug);
                using (SqlCommand TargetCommand = new SqlCommand(ExecuteString, TargetConnection))
                {
                    TargetCommand.CommandType = System.Data.CommandType.Text;
                    TargetCommand.ExecuteNonQuery();
                }
                // The user id is parsed only after the update has run. A null or non-numeric
                // useridstring throws here, leaving the category written while the caller gets the
                // default "0 no more opencategories".
                userid = Convert.ToInt64(useridstring.Trim());
                VGglobal.global_log_to_file("user", String.Format("going to check new category with : {0} ", useridstring), 669, VGglobal.Loglevels.LogLevelDebug);
                ret = determine_category(TargetConnection, 0, userid, true);

            }
        }
        catch (Exception ex)
        {
            VGglobal.global_log_to_file("user", String.Format("Error in insertcategory: Executestring: {0} Error: {1}", ExecuteString, ex.Message), 1041, VGglobal.Loglevels.LogLevelNormal);
        }
        return ret;
    }

    /// <summary>
    /// Same as insertcategory but with no update, passing false to determine_category.
    /// ExecuteString is never filled in here, so the error log always shows it empty.
    /// </summary>
    [System.Web.Services.WebMethod]
    public static string checkcategory(string useridstring)
    {
        string ret = "0 no more opencategories";
        string Connectionstring = VGglobal.get_registry_generalconnectionstring("user");
        string ExecuteString = string.Empty;
        long userid = -1;
        VGglobal.global_log_to_file("user", String.Format("checkcategory: {0} ", useridstring), 672, VGglobal.Loglevels.LogLevelDebug);
        try
        {
            using (SqlConnection TargetConnection = new SqlConnection(Connectionstring))
            {
                TargetConnection.Open();
                // A null or non-numeric useridstring throws here. The exception is logged and the
                // default string is returned.
                userid = Convert.ToInt64(useridstring.Trim());
                ret = determine_category(TargetConnection, 0, userid, false);

            }
        }
        catch (Exception ex)
        {
            VGglobal.global_log_to_file("user", String.Format("Error in checkcategory: Executestring: {0} Error: {1}", ExecuteString, ex.Message), 1042, VGglobal.Loglevels.LogLevelNormal);
        }
        // The result is logged on both the success and failure paths before it is returned.
        VGglobal.global_log_to_file("user", String.Format("before returning in checkcategory: {0} ", ret), 672, VGglobal.Loglevels.LogLevelDebug);
        return ret;
    }
}
