using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ASP
{
    /// <summary>
    /// Code-behind of the admin page (its control tree is built by adminvg_aspx): login through
    /// HiddenCheckfunction ("username;password", checked against the PBX), log off, language,
    /// the login warning, the 5 s refresh and the block/cancel commands of the client script.
    /// The logged-in user is kept in the session.
    /// </summary>
    public partial class adminvg : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            cssStyle.Href = "css/adminvg.css";
            ScriptManager1.EnableScriptGlobalization = true;
            ClientScript.RegisterClientScriptInclude(typeof(adminvg), "adminvg", "js/adminvg.js");
            if (!IsPostBack)
            {
                warningsign.Visible = false;
                Timer1.Enabled = Session["adminvg_user"] != null;
            }
        }

        // After the events, so that a login or log-off of this request counts: while nobody is logged
        // in, the client script asks for the login (also after each partial postback).
        protected void Page_PreRender(object sender, EventArgs e)
        {
            if (Session["adminvg_user"] == null)
                ScriptManager.RegisterStartupScript(this, typeof(adminvg), "askforlogin", "askforlogin();", true);
        }

        // The chosen language lives in the session, so every request builds its controls in it.
        protected override void InitializeCulture()
        {
            string language = Session["adminvg_language"] as string;
            if (language != null)
            {
                Culture = language;
                UICulture = language;
            }
            base.InitializeCulture();
        }

        protected void English_Click(object sender, ImageClickEventArgs e)
        {
            Session["adminvg_language"] = "en-GB";
            InitializeCulture();
        }

        protected void German_Click(object sender, ImageClickEventArgs e)
        {
            Session["adminvg_language"] = "de-DE";
            InitializeCulture();
        }

        protected void loginfunc(object sender, EventArgs e)
        {
            string logintext = HiddenCheckfunction.Text;
            // Cleared so that posting the same login again is a change again.
            HiddenCheckfunction.Text = string.Empty;
            int sep = logintext.IndexOf(';');
            string username = sep >= 0 ? logintext.Substring(0, sep) : logintext;
            string password = sep >= 0 ? logintext.Substring(sep + 1) : string.Empty;
            bool loggedin = false;
            try
            {
                loggedin = VGglobal.check_velvodex_userlogin("admin", username, password);
            }
            catch (Exception error)
            {
                VGglobal.global_log_to_file("admin", string.Format("Error in checking user {0}: {1}", username, error.Message), 2001, VGglobal.Loglevels.LogLevelNormal);
            }
            if (loggedin)
                Session["adminvg_user"] = username;
            else
                Session.Remove("adminvg_user");
            warningsign.Visible = !loggedin;
            Timer1.Enabled = loggedin;
            VGglobal.global_log_to_file("admin", string.Format("login of {0}: {1}", username, loggedin), 2002, VGglobal.Loglevels.LogLevelDebug);
        }

        protected void Logoff_Click(object sender, ImageClickEventArgs e)
        {
            VGglobal.global_log_to_file("admin", string.Format("logoff of {0}", Session["adminvg_user"]), 2003, VGglobal.Loglevels.LogLevelDebug);
            Session.Remove("adminvg_user");
            Timer1.Enabled = false;
        }

        // The warning sign shows a refused login; clicking it (once the client agrees) clears it.
        protected void Warning_Click(object sender, ImageClickEventArgs e)
        {
            warningsign.Visible = false;
        }

        // Each tick refreshes the panel; the refresh ends with the login (e.g. when the session expired).
        protected void UpdateTimer_Tick(object sender, EventArgs e)
        {
            Timer1.Enabled = Session["adminvg_user"] != null;
        }

        // Hiddenblock "1" holds the refresh while the client edits a record, anything else releases it.
        protected void onblock(object sender, EventArgs e)
        {
            Timer1.Enabled = Hiddenblock.Text != "1" && Session["adminvg_user"] != null;
        }

        protected void CancelRef_Click(object sender, EventArgs e)
        {
            hiddenrecordid.Text = string.Empty;
            hiddendeleterecordid.Text = string.Empty;
            hiddenrecordsubid.Text = string.Empty;
            hiddendelete.Text = string.Empty;
            Hiddenblock.Text = string.Empty;
            Timer1.Enabled = Session["adminvg_user"] != null;
        }
    }
}
