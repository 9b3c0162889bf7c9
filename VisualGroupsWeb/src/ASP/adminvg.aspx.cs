/*
 * Builds the admin page's control tree in code instead of from markup. FrameworkInitialize runs
 * the base setup, assembles the tree, then turns on request validation. The tree consists of a
 * head holding a title and a stylesheet link, and a body whose form holds a ScriptManager and an
 * UpdatePanel. The panel's template fills in the toolbar image buttons, a timer, hidden text boxes
 * and a hidden button, which client script and the postback handlers use to exchange values. Each
 * created control is stored in a protected field declared on the base page, so handlers can reach
 * it.
 */
using System;
using System.DirectoryServices;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Security;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// A drop-down list whose LoadPostData always reports that the posted data did not change. The
/// posted selection is therefore never read into the list, and no selection-changed event is raised
/// from a postback.
/// </summary>
public class myDropdown : DropDownList
{
    // Prevent viewstate loading
    protected override bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
    {
        // Per the IPostBackDataHandler contract, returning false means RaisePostDataChangedEvent
        // is not called for this control.
        return false;
    }
}

namespace ASP
{
    public partial class adminvg_aspx :adminvg
    {
        public adminvg_aspx()
        {
            // Relative URLs and paths on this page resolve against this virtual path.
            AppRelativeVirtualPath = "~/adminvg.aspx";
        }

        protected override void FrameworkInitialize()
        {
            // Base initialization must run before any child controls are added to the page.
            base.FrameworkInitialize();
            BuildControlTree();
            // This is called after the tree exists. ASP.NET then validates Form, QueryString and
            // Cookies when they are first read, so dangerous input raises an exception at that
            // point.
            Request.ValidateInput();
        }

        private void BuildControlTree()
        {
            // This runs before any control is created, so a culture chosen by an InitializeCulture
            // override applies to everything built below.
            InitializeCulture();
            IParserAccessor page = this;
            // Controls render in the order they are added. The literal markup here and on the
            // closing line must therefore wrap the head and body exactly as written.
            page.AddParsedSubObject(new LiteralControl("\r\n\r\n<!DOCTYPE html>\r\n\r\n<html xmlns=\"http://www.w3.org/1999/xhtml\">\r\n"));
            page.AddParsedSubObject(BuildHead());
            page.AddParsedSubObject(new LiteralControl("\r\n"));
            page.AddParsedSubObject(BuildBody());
            page.AddParsedSubObject(new LiteralControl("\r\n</html>"));
        }

        private HtmlHead BuildHead()
        {
            // The "head" argument is the tag name this HtmlHead renders as.
            HtmlHead head = new HtmlHead("head");

            HtmlTitle title = new HtmlTitle();
            ((IParserAccessor)title).AddParsedSubObject(new LiteralControl("Velvodex VisualGroups"));
            ((IParserAccessor)head).AddParsedSubObject(title);

            cssStyle = new HtmlLink();
            // The ID lets server code reach this link, through the cssStyle field, after the tree
            // is built.
            cssStyle.ID = "cssStyle";
            cssStyle.Attributes["rel"] = "stylesheet";
            cssStyle.Attributes["type"] = "text/css";
            ((IParserAccessor)head).AddParsedSubObject(cssStyle);

            return head;
        }

        private HtmlGenericControl BuildBody()
        {
            bodyid = new HtmlGenericControl("body");
            // The body is a server control with an ID, so handlers can change its attributes
            // through bodyid.
            bodyid.ID = "bodyid";
            ((IParserAccessor)bodyid).AddParsedSubObject(BuildForm());
            return bodyid;
        }

        private HtmlForm BuildForm()
        {
            form1 = new HtmlForm();
            form1.ID = "form1";
            IParserAccessor form = form1;

            form.AddParsedSubObject(new LiteralControl("\r\n \r\n        "));

            // The ScriptManager has to come before the UpdatePanel inside the form, because the
            // panel needs it for partial rendering.
            ScriptManager1 = new ScriptManager();
            ScriptManager1.ID = "ScriptManager1";
            // This exposes static page methods to client script.
            ScriptManager1.EnablePageMethods = true;
            form.AddParsedSubObject(ScriptManager1);

            form.AddParsedSubObject(new LiteralControl("\r\n        "));

            UpdatePanel1 = new UpdatePanel();
            // BuildPanelContent does not run here. It runs when the panel instantiates its
            // template into the panel's own container.
            UpdatePanel1.ContentTemplate = new CompiledTemplateBuilder(BuildPanelContent);
            UpdatePanel1.ID = "UpdatePanel1";
            ((object)UpdatePanel1 as IAttributeAccessor)?.SetAttribute("class", "updatepan");
            form.AddParsedSubObject(UpdatePanel1);

            form.AddParsedSubObject(new LiteralControl("\r\n        \r\n    \r\n    "));
            return form1;
        }

        private void BuildPanelContent(Control container)
        {
            IParserAccessor content = container;

            content.AddParsedSubObject(new LiteralControl("\r\n            <div class=\"firstbar\">\r\n     <img src=\"images\\Velvodex VisualGroups  Schriftzug weiss1000x148.png\" class=\"imagelogo\"/>\r\n        <div class=\"flagdiv\">\r\n             "));

            warningsign = CreateImageButton("warningsign", "!", "warningflag", "images/warning.png", Warning_Click);
            // The postback happens only when the client function warningclient returns true. If it
            // returns false, Warning_Click is not reached.
            warningsign.OnClientClick = "return warningclient();";
            content.AddParsedSubObject(warningsign);
            content.AddParsedSubObject(new LiteralControl("\r\n     "));

            englishflag = CreateImageButton("englishflag", "English", "englishflag", "images/english_unselected.png", English_Click);
            content.AddParsedSubObject(englishflag);
            content.AddParsedSubObject(new LiteralControl("\r\n         "));

            germanflag = CreateImageButton("germanflag", "German", "germanflag", "images/german_unselected.png", German_Click);
            content.AddParsedSubObject(germanflag);
            content.AddParsedSubObject(new LiteralControl("\r\n            "));

            logoff = CreateImageButton("logoff", "Logoff", "logoff", "images/sign-out.png", Logoff_Click);
            content.AddParsedSubObject(logoff);
            content.AddParsedSubObject(new LiteralControl("\r\n             </div>\r\n    </div>\r\n\r\n            "));

            // The timer sits inside the panel. Every 5000 ms it causes an asynchronous postback
            // that runs UpdateTimer_Tick and refreshes only the panel.
            Timer1 = new Timer();
            Timer1.TemplateControl = this;
            Timer1.ID = "Timer1";
            Timer1.Interval = 5000;
            Timer1.Tick += UpdateTimer_Tick;
            content.AddParsedSubObject(Timer1);
            content.AddParsedSubObject(new LiteralControl("\r\n            \r\n             "));

            // Hidden text boxes are rendered but hidden with display:none, so client script can
            // set values that travel with the next postback. Boxes created with autoPostBack false
            // only carry values and raise no event.
            HiddenFieldfunction = CreateHiddenTextBox("HiddenFieldfunction", false, null);
            content.AddParsedSubObject(HiddenFieldfunction);
            content.AddParsedSubObject(new LiteralControl("\r\n          \r\n              "));

            hiddenrecordid = CreateHiddenTextBox("hiddenrecordid", false, null);
            content.AddParsedSubObject(hiddenrecordid);
            content.AddParsedSubObject(new LiteralControl("\r\n\r\n             "));

            hiddendeleterecordid = CreateHiddenTextBox("hiddendeleterecordid", false, null);
            content.AddParsedSubObject(hiddendeleterecordid);
            content.AddParsedSubObject(new LiteralControl("\r\n\r\n            "));

            hiddenrecordsubid = CreateHiddenTextBox("hiddenrecordsubid", false, null);
            content.AddParsedSubObject(hiddenrecordsubid);
            content.AddParsedSubObject(new LiteralControl("\r\n\r\n            "));

            hiddendelete = CreateHiddenTextBox("hiddendelete", false, null);
            content.AddParsedSubObject(hiddendelete);
            content.AddParsedSubObject(new LiteralControl("\r\n            \r\n             "));

            // This box and HiddenCheckfunction post back as soon as their change event fires,
            // running onblock and loginfunc respectively.
            Hiddenblock = CreateHiddenTextBox("Hiddenblock", true, onblock);
            content.AddParsedSubObject(Hiddenblock);
            content.AddParsedSubObject(new LiteralControl("\r\n            \r\n             "));

            HiddenCheckfunction = CreateHiddenTextBox("HiddenCheckfunction", true, loginfunc);
            content.AddParsedSubObject(HiddenCheckfunction);
            content.AddParsedSubObject(new LiteralControl("\r\n  \r\n             "));

            HiddenAdminSort0 = CreateHiddenTextBox("HiddenAdminSort0", false, null);
            content.AddParsedSubObject(HiddenAdminSort0);
            content.AddParsedSubObject(new LiteralControl("\r\n   \r\n             "));

            HiddenDoubleSort0 = CreateHiddenTextBox("HiddenDoubleSort0", false, null);
            content.AddParsedSubObject(HiddenDoubleSort0);
            content.AddParsedSubObject(new LiteralControl("\r\n   \r\n             "));

            HiddenDoubleSort1 = CreateHiddenTextBox("HiddenDoubleSort1", false, null);
            content.AddParsedSubObject(HiddenDoubleSort1);
            content.AddParsedSubObject(new LiteralControl("\r\n\r\n             "));

            // The button is invisible, but script can still click it to post back into
            // CancelRef_Click.
            CancelRef = new Button();
            CancelRef.TemplateControl = this;
            CancelRef.ApplyStyleSheetSkin(this);
            CancelRef.ID = "CancelRef";
            CancelRef.Attributes["Style"] = "display:none;";
            CancelRef.Click += CancelRef_Click;
            content.AddParsedSubObject(CancelRef);
            content.AddParsedSubObject(new LiteralControl("\r\n            \r\n        "));
        }

        private ImageButton CreateImageButton(string id, string alternateText, string cssClass, string imageUrl, ImageClickEventHandler clickHandler)
        {
            ImageButton button = new ImageButton();
            // TemplateControl is set before the skin is applied and the ID is assigned. It mirrors
            // the setup order used for every control created in the panel.
            button.TemplateControl = this;
            button.ApplyStyleSheetSkin(this);
            button.ID = id;
            button.AlternateText = alternateText;
            button.Attributes["class"] = cssClass;
            button.ImageUrl = imageUrl;
            // Each button calls the client function IgnoreEnterKey on key press.
            button.Attributes["OnKeyPress"] = "IgnoreEnterKey();";
            button.Click += clickHandler;
            return button;
        }

        private TextBox CreateHiddenTextBox(string id, bool autoPostBack, EventHandler textChangedHandler)
        {
            TextBox textBox = new TextBox();
            textBox.TemplateControl = this;
            textBox.ApplyStyleSheetSkin(this);
            textBox.ID = id;
            textBox.Attributes["Style"] = "display:none;";
            textBox.AutoPostBack = autoPostBack;
            // A null handler means the box raises no TextChanged handling at all.
            if (textChangedHandler != null)
            {
                textBox.TextChanged += textChangedHandler;
            }
            return textBox;
        }
    }
}
