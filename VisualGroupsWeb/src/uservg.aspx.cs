/*
 * Server-side declaration of an ASP.NET Web Forms page: it gives typed access to the request's
 * profile and application object, and holds protected fields that the page framework ties to
 * markup controls with the same IDs. Implementing IRequiresSessionState makes ASP.NET load session
 * state with read and write access for this page's requests.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;

using System.Web;
using System.Web.Security;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Web.Profile;

public partial class uservg : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// The getter casts Context.Profile to DefaultProfile on every read, so a profile object of
    /// another type throws InvalidCastException here.
    /// </summary>
    protected DefaultProfile Profile
    {
        get
        {
            return (DefaultProfile)this.Context.Profile;
        }
    }

    /// <summary>
    /// Returns the HttpApplication object serving the current request, reached through the page's
    /// HttpContext.
    /// </summary>
    protected HttpApplication ApplicationInstance
    {
        get
        {
            return this.Context.ApplicationInstance;
        }
    }

    public const int MAXTEXT = 105;

    /// <summary>
    /// When the page's control tree is built, each of these fields is set to the markup control
    /// whose ID equals its name; a field with no matching control keeps its default of null.
    /// </summary>
    protected HtmlLink cssStyle;
    /// <summary>
    /// The UpdatePanel controls below need a ScriptManager on the page to do partial-page
    /// postbacks.
    /// </summary>
    protected ScriptManager PageScriptManager;
    protected System.Web.UI.Timer Timer1;
    protected TextBox wheelenable;
    protected TextBox wheel;
    protected TextBox wheelsum;
    protected TextBox wheelsum1;
    protected TextBox subfuncinfo;
    protected TextBox Voorkeurchoice;
    protected TextBox statuswarning;
    protected UpdatePanel UpdatePanel1;
    protected DropDownList Stati1;
    protected Label agrecid;
    protected Label agftext;
    protected Label wrcat;
    protected Label defcat;
    protected Label cattext;
    protected Panel catheader;
    protected RadioButtonList categorylist;
    protected Button catbut;
    protected Panel catfooter;
    protected Label cattext2;
    protected Button ReworkplusplusCat;
    protected Button ReworkplusCat;
    protected Label catincr;
    protected Panel catfooter2;
    protected Panel catoverlayinter;
    protected Panel catoverlayclient;
    protected Panel catoverlay;
    protected UpdatePanel UpdatePanel3;
    protected HtmlGenericControl Message;
    protected HtmlGenericControl Div1;
    protected HtmlGenericControl Div2;
    protected HtmlGenericControl Div3;
    protected HtmlGenericControl Div4;
    protected HtmlGenericControl Div5;
    protected HtmlGenericControl Div6;
    protected UpdatePanel UpdatePanel2;
    protected Button Button1;
    protected TextBox HiddenFieldfunction;
    protected TextBox HiddenField0A;
    protected TextBox HiddenField0B;
    protected TextBox HiddenField0C;
    protected TextBox HiddenField0D;
    protected TextBox HiddenField0E;
    protected TextBox HiddenField0F;
    protected TextBox HiddenField100;
    protected TextBox HiddenField101;
    protected TextBox ocxversion;
    protected TextBox HiddenFieldAfterCall;
    protected UpdatePanel UpdatePanel4;
    protected HtmlForm form1;
    protected HtmlGenericControl body1;

    public bool debug;
}
