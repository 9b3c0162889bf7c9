/*
 * Server-side event handlers for the uservg page. A link button click names the clicked control's
 * ID in Message, and a timer tick writes a timestamped status line there. The text-change handlers
 * read the sending TextBox. When the page's debug flag is set, they show that text, HTML-encoded
 * and timestamped, in Div1 or Div2, and some also log it to file under a distinct numeric code.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class uservg : System.Web.UI.Page
{

    public void do_linkbuttonarr(
        Object sender,
        EventArgs e)
    {
        // One handler can serve many link buttons, because the sender's ID tells which one was
        // clicked.
        LinkButton link = (LinkButton)(sender);

        Message.InnerHtml = "Thank you for clicking the linkbutton control (" +
                        Convert.ToString(link.ID) + ").";
    }

    protected void Timer1_Tick(object sender, EventArgs e)
    {
        Message.InnerHtml = "<font color=\"blue\">Web2Agent Queue Status (" +
                                Convert.ToString(DateTime.Now) +
                                ")</font> ";
    }

    protected void Button1_Click(object sender, EventArgs e)
    {
    }

    protected virtual void onvalchang(object sender, EventArgs e)
    {
        TextBox tst = (TextBox)(sender);
        String        text;

        text = tst.Text;

        if (debug)
        {
            // The TextBox holds user input and is written as InnerHtml, so encoding makes any
            // markup in it show as text.
            Div1.InnerHtml = Convert.ToString(DateTime.Now) +
                                " onvalchang info: " + HttpUtility.HtmlEncode(text);
            // Asks UpdatePanel2 to re-render, so the new Div1 content reaches the browser on a
            // partial postback.
            this.UpdatePanel2.Update();
            VGglobal.global_log_to_file("user", text, 1003, 4);
        }
    }

    protected virtual void onvalchang100(object sender, EventArgs e)
    {
        // The cast throws InvalidCastException if this handler is wired to a control other than a
        // TextBox.
        TextBox tst = (TextBox)(sender);
    }

    protected virtual void onvalchangwheel(object sender, EventArgs e)
    {
        TextBox tst = (TextBox)(sender);
    }

    protected virtual void onvalchang5(object sender, EventArgs e)
    {
        // Logged on entry, before the debug check.
        VGglobal.global_log_to_file("user", "onvalchang5, shutdown velvodex client", 1005, 4);
        TextBox tst = (TextBox)(sender);
        String        isrc;

        isrc = tst.Text;

        if (debug)
        {
            Div1.InnerHtml = Convert.ToString(DateTime.Now) +
                                " onvalchang info: " + HttpUtility.HtmlEncode(isrc);
            this.UpdatePanel2.Update();
            VGglobal.global_log_to_file("user", isrc, 1007, 4);
        }

        // Runs whether or not debug is set, so the text is logged under 1008 every time.
        VGglobal.global_log_to_file("user", isrc, 1008, 4);
    }

    protected virtual void onvalchang4(object sender, EventArgs e)
    {
        TextBox tst = (TextBox)(sender);
        String        isrc;

        isrc = tst.Text;

        if (debug)
        {
            Div1.InnerHtml = Convert.ToString(DateTime.Now) +
                                " onvalchang info4: " + HttpUtility.HtmlEncode(isrc);
            this.UpdatePanel2.Update();
            VGglobal.global_log_to_file("user", isrc, 1006, 4);
        }
    }

    protected virtual void onvalchang3(object sender, EventArgs e)
    {
        TextBox tst = (TextBox)(sender);
        String        isrc;

        isrc = tst.Text;

        // Unlike the other handlers, this one calls no Update on a panel and writes no log.
        if (debug) Div2.InnerHtml = Convert.ToString(DateTime.Now) + " onvalchang info3: " + HttpUtility.HtmlEncode(isrc);
    }
}
