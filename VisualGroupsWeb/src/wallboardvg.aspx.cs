/*
 * Serves a wallboard page and its data. On each load it checks the wallboard license, copies every
 * user's avatar image from the PBX file store into a local folder and records the file name in the
 * users table. It then fetches the wallboard's settings and figures as JSON, chooses which content
 * pane to show, and replaces the content with a login panel when the page is unlicensed or the
 * wallboard asks for a login. getwallboarddata is also a page web method for client script, and it
 * releases figures only after cdslogin has stored a sufficient level under the session key
 * wallboard_authorisation. All visible text comes from five parallel language arrays read through
 * get_tekst.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;
using System.IO;
using System.Drawing;
using System.Data;
using System.Data.SqlClient;

using System.Web.Script.Serialization;

using System.Diagnostics;
using System.DirectoryServices;

using System.Net.Sockets;

using System.Xml.Serialization;

using System.Web.Services;
using System.Web.Services.Protocols;



using System.Security.Principal;
using System.Security.AccessControl;




public partial class wallboardvg : LangHelperPage, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Indices 0–9 are the metric block labels, 10–16 are the login panel texts (welcome, prompt,
    /// username, password, invalid login, insufficient license, button) and 17–18 are two more
    /// block labels; every language array holds these 19 entries in the same order because
    /// get_tekst indexes them by position.
    /// </summary>
    public static string[] english = new string[] { "longest waiting", "service level", "waiting time", "waiting", "busy", "speaking time", "missed", "answered", "total calls", "available", 
        "Welcome to VisualGroups", "Please log in with your VelvodexWare login data", "Username", "Password", "The login data provided is invalid or the user account does not have sufficient rights to access VisualGroups wallboards. Please verify your login data and try again.", "You are not sufficiently licensed to use this Velvodex VisualGroups functionality. Please upgrade to the Enhanced license and try again.", "Login","queues","summary" };

    /// <summary>
    /// Used by get_tekst for language code 3; same index order as the English array.
    /// </summary>
    public static string[] french = new string[] { "temps d'attente maximal", "niveau de service", "temps d'attente", "appels en attente", "en conversation", "temps de communication", "manqué", "appels reçus", "tous les appels", "disponible", 
        "Bienvenue à VisualGroups", "Veuillez vous connecter avec vos données d'accès VelvodexWare.", "Nom d'utilisateur", "Mot de passe", "Les informations de connexion ne sont pas valides ou le compte utilisateur n'a pas suffisamment de privilèges pour accéder aux Wallboards. Veuillez vérifier vos informations de connexion et réessayer.","La fonction Wallboard n'est disponible que dans la version 'VisualGroups Enhanced'.  Passez à la licence 'Enhanced' et réessayez.", "Connexion","files d'attente","aperçu" };

    /// <summary>
    /// Used by get_tekst for language code 0, which is also the default when no language could be
    /// read.
    /// </summary>
    public static string[] german = new string[] { "max. Wartezeit", "Service Level", "Wartezeit", "wartende Anrufe", "im Gespräch", "Sprechzeit", "verpasst", "angenommen", "alle Anrufe", "verfügbar", 
        "Willkommen bei VisualGroups", "Bitte melden Sie sich mit Ihren VelvodexWare Anmeldedaten an.", "Benutzername", "Passwort", "Die angegebenen Anmeldaten sind ungültig oder das Benutzerkonto verfügt nicht über ausreichende Rechte, um auf Wallboards zugreifen zu können. Bitte überprüfen Sie Ihre Anmeldedaten und versuchen Sie es erneut.","Die Wallboard-Funktion ist nur in der 'VisualGroups Enhanced'-Version verfügbar.  Aktualisieren Sie auf die 'Enhanced'-Lizenz und versuchen Sie es erneut.", "Anmeldung","Warteschlangen","Übersicht" };

    /// <summary>
    /// Used by get_tekst for language code 4; same index order as the English array.
    /// </summary>
    public static string[] italian = new string[] { "tempo massimo di attesa", "livello di servizio", "tempo di attesa", "chiamate in attesa", "in conversazione", "tempo di conversazione", "perse", "registrato", "tutte le chiamate", "disponibile", 
        "Benvenuto a VisualGroups", "Effettua il login con i dati di accesso a VelvodexWare.", "Nome utente", "Password", "Le dati di accesso non sono valide o l'account utente non dispone di privilegi sufficienti per accedere ai Wallboards. Si prega di verificare le dati di accesso e riprovare.", "La funzione 'Wallboard' è disponibile solo nella versione 'VisualGroups Enhanced'.  Passa alla licenza migliorata e riprova.", "Connessione","code","quadro" };

    /// <summary>
    /// Used by get_tekst for language code 2; same index order as the English array.
    /// </summary>
    public static string[] dutch = new string[] { "max. wachttijd", "service level", "wachttijd", "wachtenden", "bezet", "spreektijd", "gemist", "aangenomen", "totaal", "beschikbaar",
        "Welkom bij VisualGroups", "Log in met uw VelvodexWare aanmeldgegevens.", "Gebruikersnaam", "Wachtwoord", "De inloggegevens zijn onjuist of dit account heeft geen toegangsrechten tot het VisualGroups wallboard. Controleer uw inloggegevens en probeer opnieuw.", "Uw Velvodex VisualGroups omgeving is onvoldoende gelicenseerd om gebruik te maken van deze functionaliteit. Upgrade naar een 'Enhanced' licentie, en probeer het opnieuw.", "Inloggen","wachtrijen","overzicht" };

    /// <summary>
    /// Runs on the first request and on every postback, including the login button's postback,
    /// which is why the login panel is rebuilt here whenever its conditions still hold.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        bool licensed = false;
        int license = 0;
        int plugins = 0;
        // Only filled by the license lookup; the page itself reads nothing but licensed.
        int contactcenter = -1;
        int wallboardid = -1;

        // The timer stays off, and with conditional mode and no child triggers UpdatePanel1
        // refreshes only when Update() is called explicitly, as create_login_panel and cdslogin
        // do.
        Timer1.Enabled = false;
        UpdatePanel1.UpdateMode = UpdatePanelUpdateMode.Conditional;
        UpdatePanel1.ChildrenAsTriggers = false;

        // Sets licensed by reference; the other reference outputs are not used further in this
        // page.
        VGglobal.get_licenses_glob("wallboard", 3, -1, ref licensed, ref license, ref plugins, ref contactcenter);
        // There is no postback check, so the avatar sync runs on every request before any
        // wallboard data is read.
        get_avatarbitmaps();
        try
        {
            // A missing query value converts to 0 and a non-numeric one throws and is caught;
            // either way 0 makes getwallboarddata fall back to the lowest configured wallboard id.
            wallboardid = Convert.ToInt32(Request.QueryString["wallboardid"]);
        }
        catch
        {
            wallboardid = 0;
        }
        // This is either the full wallboard JSON, the short three-field object returned when a
        // login is still required, or an empty string after a database error.
        string json = wallboardvg.getwallboarddata(wallboardid);
        VGglobal.global_log_to_file("wallboard", json, 8888, 4);

        // now also find language , authorisation, wallboardtype and check in the panes what needs to be shown... 

        int language = 0;
        int authorisation = 0;
        int wallboardtype = 0;
        // The JSON carries every value as a quoted string, so Convert.ToInt32 parses it; an empty
        // result or a missing key throws and the empty catch keeps the defaults of 0 (German text,
        // pane type 0, no login).
        try{
            JavaScriptSerializer ser = new JavaScriptSerializer();
            dynamic wallboard = ser.Deserialize<dynamic>(json);
            language = Convert.ToInt32(wallboard["language"]);
            authorisation = Convert.ToInt32(wallboard["authorisation"]);
            wallboardtype = Convert.ToInt32(wallboard["wallboardtype"]);
        }
        catch(Exception)
        {
        }
        // Each wallboard type keeps its matching pane Wallboardcontent0, 1 or 2 and hides the
        // other two; a type outside 0–2 hides none of them.
        if (wallboardtype == 1)
        {
            HtmlGenericControl pane0 = (HtmlGenericControl)Page.FindControl("Wallboardcontent0");
            if (pane0 != null)
                pane0.Style.Add("display", "none");
            HtmlGenericControl pane2 = (HtmlGenericControl)Page.FindControl("Wallboardcontent2");
            if (pane2 != null)
                pane2.Style.Add("display", "none");

        }
        if (wallboardtype == 0)
        {
            HtmlGenericControl pane1 = (HtmlGenericControl)Page.FindControl("Wallboardcontent1");
            if (pane1 != null)
                pane1.Style.Add("display", "none");
            HtmlGenericControl pane2 = (HtmlGenericControl)Page.FindControl("Wallboardcontent2");
            if (pane2 != null)
                pane2.Style.Add("display", "none");
        }
        if (wallboardtype == 2)
        {
            HtmlGenericControl pane0 = (HtmlGenericControl)Page.FindControl("Wallboardcontent0");
            if (pane0 != null)
                pane0.Style.Add("display", "none");
            HtmlGenericControl pane1 = (HtmlGenericControl)Page.FindControl("Wallboardcontent1");
            if (pane1 != null)
                pane1.Style.Add("display", "none");
        }

        // The login panel replaces the content when the license check failed or the wallboard asks
        // for a login; the early return only happens when the Wallboardcontent control is found,
        // so no startup script is registered in that case.
        if (!licensed || authorisation > 0)
        {
            HtmlGenericControl wallboardcontent = (HtmlGenericControl)Page.FindControl("Wallboardcontent");
            if (wallboardcontent != null)
            {
                wallboardcontent.Style.Add("display", "none");

                create_login_panel(language, authorisation, wallboardtype, licensed);
                return;
            }
        }
        // Registers a client call to getdata() that runs when the page is rendered; cdslogin
        // registers the same key after a successful login.
        string clientScript1 = string.Format("getdata();");
        ScriptManager.RegisterStartupScript(this.Page, typeof(long), "clientScriptLength", clientScript1, true);
    }

    /// <summary>
    /// For each row of svg_ta_users that has an id, a PBX user id and a name, asks the
    /// configuration library for that user's avatar files, copies the first one into the avatars
    /// folder and stores its file name in the row's avatar column, or sets that column to null when
    /// the user has none. A failure for one user is logged and the loop moves on; a failure before
    /// or around the loop is logged and swallowed, so the page load continues either way.
    /// </summary>
    protected void get_avatarbitmaps()
    {
        string username = string.Empty;
        string password = string.Empty;
        int serviceuserid = 0;
        // Avatar files land in the iisfiles\avatars subfolder of the registered installation path;
        // the trailing backslash lets the file name be appended directly.
        string filedir = VGglobal.get_registry_installationpath("wallboard") + "\\iisfiles\\avatars\\";
        try
        {
            using (SWConfigDataClientLib.LibManager _SWConfigMan = new SWConfigDataClientLib.LibManager())
            {
                // Depending on a setting, the library connects either with the Windows identity or
                // with a stored service user's name and password.
                if (VGglobal.check_usewindowsuser_in_cds("wallboard"))
                {
                    VGglobal.global_log_to_file("wallboard", string.Format("Going to cds windowstrusted "), 0, 4);

                    _SWConfigMan.AuthenticationMode = SWConfigDataClientLib.SProxyObject.AuthenticationMode.WindowsAuthentication;
                }
                else
                {
                    VGglobal.global_log_to_file("wallboard", string.Format("Going to cds Velvodex user "), 0, 4);
                    VGglobal.get_swyxuserinfo("wallboard", ref serviceuserid, ref username, ref password);
                    _SWConfigMan.AuthenticationMode = SWConfigDataClientLib.SProxyObject.AuthenticationMode.BasicAuthentication;
                    _SWConfigMan.Username = username;
                    _SWConfigMan.Password = password;
                }
                // The web service base address is read from the registry for every request.
                _SWConfigMan.WSBaseUrl = VGglobal.get_registry_swyxadmin("user");

                SWConfigDataClientLib.Proxies.Files.FilesFacade filesFacade = _SWConfigMan.GetFilesFacade();

                // Limits the file list to the predefined user avatar category.
                string[] categories = new string[] { SWConfigDataClientLib.Proxies.Files.PreDefinedFileCategory.UserAvatar.ToString() };

                string connectionstring = VGglobal.get_registry_generalconnectionstring("admin");
                // Two connections are opened because conn stays busy with the open data reader,
                // and a second command cannot run on a connection that has an open reader unless
                // multiple active result sets are enabled.
                using (SqlConnection conn = new SqlConnection(connectionstring))
                {
                    conn.Open();
                    using (SqlConnection updateconn = new SqlConnection(connectionstring))
                    {
                        updateconn.Open();
                        string sql = "select userid, swyxuserid, name from  [dbo].[svg_ta_users]";
                        using (SqlCommand com = new SqlCommand(sql, conn))
                        {
                            com.CommandType = CommandType.Text;
                            using (SqlDataReader reader = com.ExecuteReader())
                            {
                                // The first Read plus the do/while visits every row exactly once
                                // and does nothing on an empty table.
                                if (reader.Read())
                                {
                                    do
                                    {
                                        // Rows with any null column are skipped entirely, so their
                                        // avatar column is left as it was.
                                        if (!reader.IsDBNull(0) && !reader.IsDBNull(1) && !reader.IsDBNull(2))
                                        {
                                            int userid = reader.GetInt32(0);
                                            int swyxuserid = reader.GetInt32(1);
                                            string displayname = reader.GetString(2);
                                            try
                                            {
                                                string avatarname = null;
                                                // Uses "%" as the name pattern and the user's PBX id
                                                // as the owner, so every avatar file of that user is
                                                // listed.
                                                SWConfigDataClientLib.Proxies.Files.FileListPrimaryCollection fileList = filesFacade.GetFileList("%", SWConfigDataClientLib.Proxies.Files.FileScope.TargetTalkingObject, categories, swyxuserid, false);

                                                // get for swyxuserid
                                                if (fileList.Count == 0)
                                                {
                                                    VGglobal.global_log_to_file("wallboard", string.Format("No avatar bitmap for {0}", userid), 100, 0);

                                                    // The sql variable is reused for the per-user
                                                    // update; userid is an int read from the table, so
                                                    // it is formatted straight into the statement.
                                                    sql = string.Format("Update [dbo].[svg_ta_users] set avatar = null where userid = {0}", userid);

                                                }
                                                else
                                                {
                                                    VGglobal.global_log_to_file("wallboard", string.Format("Avatar bitmap for {0}: {1}", userid, fileList[0].Name, fileList[0]), 100, 0);
                                                    SWConfigDataClientLib.Proxies.Files.FileListEntry avatarfile = fileList[0];
                                                    // The value returned for the file entry is opened as
                                                    // a local path and then copied in 1 KB chunks.
                                                    using (FileStream pbxfile = File.OpenRead(filesFacade.GetIpPbxFile(avatarfile)))
                                                    {
                                                        byte[] buffer = new byte[1024];
                                                        // Write to wallboard dir - creates or empties the file with this name
                                                        using (FileStream avatarcopy = File.Create(filedir + avatarfile.Name))
                                                        {
                                                            int read;
                                                            // Read returns 0 only at the end of the source file,
                                                            // which ends the copy; a short final read writes
                                                            // only the bytes actually read.
                                                            while ((read = pbxfile.Read(buffer, 0, buffer.Length)) > 0)
                                                            {
                                                                avatarcopy.Write(buffer, 0, read);
                                                            }
                                                        }
                                                    }
                                                    // The name is recorded only after the copy
                                                    // completed; if copying throws, the catch below
                                                    // skips the update for this user.
                                                    avatarname = avatarfile.Name;
                                                    sql = string.Format("Update [dbo].[svg_ta_users] set avatar = @avatar where userid = {0}", userid);
                                                }
                                                // Runs on the second connection; the @avatar
                                                // parameter is added only for the statement that
                                                // contains it, not for the one that sets null.
                                                using (SqlCommand com2 = new SqlCommand(sql, updateconn))
                                                {
                                                    if (avatarname != null)
                                                        com2.Parameters.AddWithValue("@avatar", avatarname);
                                                    com2.ExecuteNonQuery();
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                // Per-user errors (file list, copy or update) are
                                                // logged and the next row is still processed.
                                                VGglobal.global_log_to_file("wallboard", string.Format("Error in get_avatarbitmaps inner function {0} for userid {1}", e.Message, userid), 1200, 0);
                                            }
                                        }
                                    } while (reader.Read());
                                    reader.Close();
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Connection, registry or library setup errors end the sync for all users but do not
            // stop the page.
            VGglobal.global_log_to_file("wallboard", string.Format("Error in get_avatarbitmaps {0}", e.Message), 1200, 0);
        }
    }

    /// <summary>
    /// Builds the login panel login30 with an inner centered panel pan0: a welcome heading, then,
    /// only when licensed, username and password boxes and a login button, and always an error
    /// label laberror. Unlicensed pages show the insufficient-license text in that label instead of
    /// a form. The panel is added to UpdatePanel1 and pushed to the client with Update().
    /// </summary>
    protected void create_login_panel(int language, int authorisation, int wallboardtype, bool licensed)
    {
        // Fixed to false, so the username box always gets the "username" CSS class.
        bool DirectIPPBX = false;

        Panel loginpanel = new System.Web.UI.WebControls.Panel();
        loginpanel.CssClass = "trans";
        // The IDs login30, username, password and laberror are the ones cdslogin looks up with
        // Page.FindControl after the postback.
        loginpanel.ID = "login30";

        Panel pan = new System.Web.UI.WebControls.Panel();
        pan.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
        pan.ID = "pan0";
        pan.BorderWidth = 0;
        pan.CssClass = "centered";

        add_breaks(pan, 2);

        Label welcomelabel = new Label();
        // Index 10 is the welcome line, wrapped in an h1 heading.
        welcomelabel.Text = string.Format("<h1>{0}</h1>", get_tekst(language, 10));
        welcomelabel.ID = "lab0";

        pan.Controls.Add(welcomelabel);

        add_breaks(pan, 2);


        // The inputs and the login button are built only for a licensed page; otherwise the panel
        // shows only the heading and the license message.
        if (licensed)
        {
            Label loginprompt = new Label();
            loginprompt.Text = get_tekst(language, 11);
            loginprompt.ID = "lab00";
            pan.Controls.Add(loginprompt);

            add_breaks(pan, 2);

            TextBox username = new TextBox();
            username.ID = "username";
            if (!DirectIPPBX)
                username.CssClass = "username";
            else
                username.CssClass = "usernameserver";
            username.Attributes["placeholder"] = get_tekst(language, 12);
            // Each keypress calls the client function buttonclick with the login button's id.
            username.Attributes.Add("onkeypress", "buttonclick('but0');");
            pan.Controls.Add(username);

            add_breaks(pan, 1);

            TextBox password = new TextBox();
            password.ID = "password";
            password.CssClass = "password";
            password.TextMode = TextBoxMode.Password;
            password.Attributes["placeholder"] = get_tekst(language, 13);
            password.Attributes.Add("onkeypress", "buttonclick('but0');");
            pan.Controls.Add(password);

            add_breaks(pan, 2);

            Button loginbutton = new Button();
            loginbutton.Text = get_tekst(language, 16);
            loginbutton.ID = "but0";
            loginbutton.CssClass = "navbuttons";
            // The anonymous handler captures the language, authorisation and wallboard type of
            // this request; the Click event only fires on postback because Page_Load rebuilds a
            // button with the same ID under the same conditions.
            loginbutton.Click += delegate(object s, EventArgs e)
            {
                cdslogin(s, e, language, authorisation, wallboardtype);
            };
            pan.Controls.Add(loginbutton);

            add_breaks(pan, 2);
        }
        // The label is always created so cdslogin can write the invalid-login text into it; it
        // starts empty on a licensed page.
        Label errorlabel = new Label();
        if( licensed)
            errorlabel.Text = "";
        else
            errorlabel.Text = get_tekst(language, 15);
        errorlabel.CssClass = "errormessage";
        errorlabel.ID = "laberror";
        pan.Controls.Add(errorlabel);

        loginpanel.Controls.Add(pan);
        // With the panel in conditional update mode, Update() is needed for the new controls to be
        // sent to the client.
        UpdatePanel1.ContentTemplateContainer.Controls.Add(loginpanel);
        UpdatePanel1.Update();
    }

    /// <summary>
    /// Appends one Literal holding the requested number of line breaks to the panel; for example 2
    /// gives "&lt;br /&gt;&lt;br /&gt;", 0 adds an empty literal and a negative number adds
    /// nothing.
    /// </summary>
    private void add_breaks(Panel pan, int number)
    {
        string breaks = string.Empty;

        if (number < 0)
            return;

        for (int i = 0; i < number; i++)
        {
            breaks += "<br />";
        }
        Literal lit = new Literal();
        lit.Text = breaks;
        pan.Controls.Add(lit);
    }

    /// <summary>
    /// Reads one wallboard's settings and live figures through the stored procedure
    /// svg_sp_wallboardinfo and returns them as a JSON string, with a warning level per metric and
    /// the block labels in the wallboard's language. Session access is enabled so the method can
    /// read the login level stored by cdslogin. Any exception is logged and an empty string is
    /// returned.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public static string getwallboarddata(int wallboardid)
    {
        string wallboardinfo = string.Empty;
        // These hold the live figures converted to int for the warning calculations; most other
        // output values go into the JSON unchanged.
        int waiting = 0;
        int busy = 0;
        int available = 0;
        int avwaitingtime = 0;
        int servicelevel = 0;
        int missed = 0;

        // Thresholds as configured for this wallboard; -9999 stands for "not set" and -100 to -102
        // force a fixed warning level.
        int waiting_parameter = 0;
        int avgwaitingtime_parameter = 0;
        int agentsbusy_parameter = 0;
        int agentsavailable_parameter = 0;
        int servicelevel_parameter = 0;
        int missed_parameter = 0;
        // Warning levels per metric: 2 when the threshold is reached, 1 when the figure is close
        // to it, 0 otherwise, and -1 when the threshold is marked as not set.
        int waiting_war = 0;
        int agentsbusy_war = 0;
        int agav_war = 0;
        int avwati_war = 0;
        int sele_war = 0;
        int missed_war = 0;

        // Defaults to 0, which get_tekst maps to German.
        int language = 0;

        VGglobal.global_log_to_file("wallboard", string.Format("Getwallboarddata for {0}", wallboardid), 100, 4);

        try
        {
            string connectionstring = VGglobal.get_registry_generalconnectionstring("wallboard");
            using (SqlConnection conn = new SqlConnection(connectionstring))
            {
                conn.Open();

                // A missing or non-positive id selects the lowest configured wallboard id; isnull
                // turns an empty configuration table into 0.
                if (wallboardid <= 0)
                {
                    string sql4 = "select isnull(min(wallboardid) , 0) from svg_ta_wallboardconfigurations ";
                    using (SqlCommand com4 = new SqlCommand(sql4, conn))
                    {
                        com4.CommandType = CommandType.Text;
                        // The direct cast expects the scalar to come back as a SQL int.
                        wallboardid = (int)com4.ExecuteScalar();
                    }
                }

                // Parameter 0 is the input id and parameters 1–22 are outputs; the code below
                // reads them by position, so this order has to match the indexes used later.
                using (SqlCommand com = new SqlCommand("svg_sp_wallboardinfo", conn))
                {
                    com.CommandType = CommandType.StoredProcedure;
                    com.Parameters.AddWithValue("@wallboardid", wallboardid);
                    com.Parameters[0].SqlDbType = SqlDbType.Int;
                    com.Parameters[0].Direction = ParameterDirection.Input;

                    com.Parameters.AddWithValue("@displayname", "");
                    com.Parameters[1].SqlDbType = SqlDbType.VarChar;
                    // The display name output is limited to 255 characters.
                    com.Parameters[1].Size = 255;
                    com.Parameters[1].Direction = ParameterDirection.Output;

                    com.Parameters.AddWithValue("@design", "");
                    com.Parameters[2].SqlDbType = SqlDbType.Int;
                    com.Parameters[2].Direction = ParameterDirection.Output;

                    com.Parameters.AddWithValue("@language", "");
                    com.Parameters[3].SqlDbType = SqlDbType.Int;
                    com.Parameters[3].Direction = ParameterDirection.Output;

                    com.Parameters.AddWithValue("@refreshinseconds", "");
                    com.Parameters[4].SqlDbType = SqlDbType.Int;
                    com.Parameters[4].Direction = ParameterDirection.Output;

                    com.Parameters.AddWithValue("@waiting_parameter", "");
                    com.Parameters[5].SqlDbType = SqlDbType.Int;
                    com.Parameters[5].Direction = ParameterDirection.Output;

                    com.Parameters.AddWithValue("@agentsbusy_parameter", "");
                    com.Parameters[6].SqlDbType = SqlDbType.Int;
                    com.Parameters[6].Direction = ParameterDirection.Output;

                    com.Parameters.AddWithValue("@agentsavailable_parameter", "");
                    com.Parameters[7].SqlDbType = SqlDbType.Int;
                    com.Parameters[7].Direction = ParameterDirection.Output;

                    com.Parameters.AddWithValue("@avgwaitingtime_parameter", "");
                    com.Parameters[8].SqlDbType = SqlDbType.Int;
                    com.Parameters[8].Direction = ParameterDirection.Output;

                    com.Parameters.AddWithValue("@servicelevel_parameter", "");
                    com.Parameters[9].SqlDbType = SqlDbType.Int;
                    com.Parameters[9].Direction = ParameterDirection.Output;

                    com.Parameters.AddWithValue("@missed_parameter", "");
                    com.Parameters[10].SqlDbType = SqlDbType.Int;
                    com.Parameters[10].Direction = ParameterDirection.Output;

                    com.Parameters.AddWithValue("@answered", "");
                    com.Parameters[11].SqlDbType = SqlDbType.Int;
                    com.Parameters[11].Direction = ParameterDirection.Output;

                    com.Parameters.AddWithValue("@missed", "");
                    com.Parameters[12].SqlDbType = SqlDbType.Int;
                    com.Parameters[12].Direction = ParameterDirection.Output;

                    com.Parameters.AddWithValue("@servicelevel", "");
                    com.Parameters[13].SqlDbType = SqlDbType.Int;
                    com.Parameters[13].Direction = ParameterDirection.Output;

                    com.Parameters.AddWithValue("@avwaitingtime", "");
                    com.Parameters[14].SqlDbType = SqlDbType.Int;
                    com.Parameters[14].Direction = ParameterDirection.Output;

                    com.Parameters.AddWithValue("@avspeakingtime", "");
                    com.Parameters[15].SqlDbType = SqlDbType.Int;
                    com.Parameters[15].Direction = ParameterDirection.Output;

                    com.Parameters.AddWithValue("@waiting", "");
                    com.Parameters[16].SqlDbType = SqlDbType.Int;
                    com.Parameters[16].Direction = ParameterDirection.Output;

                    com.Parameters.AddWithValue("@longestwaiting", "");
                    com.Parameters[17].SqlDbType = SqlDbType.Int;
                    com.Parameters[17].Direction = ParameterDirection.Output;

                    com.Parameters.AddWithValue("@available", "");
                    com.Parameters[18].SqlDbType = SqlDbType.Int;
                    com.Parameters[18].Direction = ParameterDirection.Output;

                    com.Parameters.AddWithValue("@busy", "");
                    com.Parameters[19].SqlDbType = SqlDbType.Int;
                    com.Parameters[19].Direction = ParameterDirection.Output;

                    com.Parameters.AddWithValue("@wallboardtype", "");
                    com.Parameters[20].SqlDbType = SqlDbType.Int;
                    com.Parameters[20].Direction = ParameterDirection.Output;

                    com.Parameters.AddWithValue("@authorisation", "");
                    com.Parameters[21].SqlDbType = SqlDbType.Int;
                    com.Parameters[21].Direction = ParameterDirection.Output;

                    com.Parameters.AddWithValue("@subqueue", "");
                    com.Parameters[22].SqlDbType = SqlDbType.VarChar;
                    // Size -1 declares the subqueue output as varchar(max), so it is not
                    // truncated.
                    com.Parameters[22].Size = -1;
                    com.Parameters[22].Direction = ParameterDirection.Output;
                   
                    com.ExecuteNonQuery();

                    // A wallboard that asks for a login gives its figures only to a session that
                    // logged in at its level (cdslogin); others get the settings the login panel needs.
                    object login = HttpContext.Current.Session == null ? null : HttpContext.Current.Session["wallboard_authorisation"];
                    // If the procedure returns null here, the conversion throws and the outer
                    // catch returns an empty string.
                    int authorisation = Convert.ToInt32(com.Parameters[21].Value);
                    // For example, a wallboard with authorisation 2 and a session that stored 1
                    // gets only the short object; the stored value must be a boxed int, which is
                    // what cdslogin writes.
                    if (authorisation > 0 && (login == null || (int)login < authorisation))
                        return string.Format("{{\"language\":\"{0}\",\"wallboardtype\":\"{1}\",\"authorisation\":\"{2}\"}}", com.Parameters[3].Value, com.Parameters[20].Value, com.Parameters[21].Value);

                    if (com.Parameters[0] != null)
                    {
                        // Each configured threshold is converted to an int; the else branches use
                        // -9999 as the not-set marker tested further down.
                        if (com.Parameters[5] != null)
                            waiting_parameter = Convert.ToInt32(com.Parameters[5].Value);
                        else
                            waiting_parameter = -9999;
                        if (com.Parameters[6] != null)
                            agentsbusy_parameter = Convert.ToInt32(com.Parameters[6].Value);
                        else
                            agentsbusy_parameter = -9999;

                        if (com.Parameters[6] != null)
                            agentsavailable_parameter = Convert.ToInt32(com.Parameters[7].Value);
                        else
                            agentsavailable_parameter = -9999;

                        if (com.Parameters[8] != null)
                            avgwaitingtime_parameter = Convert.ToInt32(com.Parameters[8].Value);
                        else
                            avgwaitingtime_parameter = -9999;

                        if (com.Parameters[9] != null)
                            servicelevel_parameter = Convert.ToInt32(com.Parameters[9].Value);
                        else
                            servicelevel_parameter = -9999;

                        if (com.Parameters[10] != null)
                            missed_parameter = Convert.ToInt32(com.Parameters[10].Value);
                        else
                            missed_parameter = -9999;

                        // The live figures: calls waiting, agents busy, agents available, average
                        // waiting time, service level and missed calls.
                        waiting = Convert.ToInt32(com.Parameters[16].Value);
                        busy = Convert.ToInt32(com.Parameters[19].Value);
                        available = Convert.ToInt32(com.Parameters[18].Value);
                        avwaitingtime = Convert.ToInt32(com.Parameters[14].Value);
                        servicelevel = Convert.ToInt32(com.Parameters[13].Value);
                        missed = Convert.ToInt32(com.Parameters[12].Value);
                        try
                        {
                            // Only the language conversion has its own fallback, so a bad value
                            // here gives German text rather than an empty result.
                            language = Convert.ToInt32(com.Parameters[3].Value);
                        }
                        catch (Exception)
                        {
                            language = 0;
                        }

                        // Half of the threshold, rounded up, starts level 1: with a threshold of
                        // 10, waiting 10 or more gives 2, waiting 5–9 gives 1 and fewer than 5
                        // gives 0.
                        if (waiting_parameter == -9999)
                            waiting_war = -1;
                        else
                            if (waiting >= waiting_parameter)
                                waiting_war = 2;
                            else
                                if (waiting >= (waiting_parameter+1)/2)
                                    waiting_war = 1;

                        // Busy agents as a rounded percentage of available agents; with 3 busy and
                        // 4 available, (300 + 2) / 4 = 75, so a threshold of 80 gives level 1
                        // because 75 ≥ 60. With no available agents the level stays 0 and no
                        // division happens.
                        if (agentsbusy_parameter == -9999)
                            agentsbusy_war = -1;
                        else
                            if (available > 0)
                                if ((100 * busy + (available / 2)) / available >= agentsbusy_parameter)
                                    agentsbusy_war = 2;
                                else
                                    if ((100 * busy + (available / 2)) / available >= agentsbusy_parameter - 20)
                                        agentsbusy_war = 1;

                        // Fewer available agents is worse; with a threshold of 5, up to 5
                        // available gives 2 and up to 5 × 1.3 + 0.5 = 7.0 gives 1. Thresholds 1
                        // and 0 use a fixed upper bound of 2 and 1 instead.
                        if (agentsavailable_parameter == -9999)
                            agav_war = -1;
                        else
                            if (available <= agentsavailable_parameter)
                                agav_war = 2;
                            else
                                if (available <= ((agentsavailable_parameter == 1) ? 2 : ((agentsavailable_parameter == 0) ? 1 : agentsavailable_parameter * 1.3 + 0.5)))
                                    agav_war = 1;

                        // Three quarters of the threshold starts level 1; with a threshold of 60,
                        // values from 46 to 59 give 1 because they reach 45.5.
                        if (avgwaitingtime_parameter == -9999)
                            avwati_war = -1;
                        else
                            if (avwaitingtime >= avgwaitingtime_parameter)
                                avwati_war = 2;
                            else
                                if (avwaitingtime >= avgwaitingtime_parameter * 0.75 + 0.5)
                                    avwati_war = 1;

                        // A lower service level is worse; with a threshold of 80, values up to 80
                        // give 2 and values up to 80 + 21 / 2 = 90 give 1.
                        if (servicelevel_parameter == -9999)
                            sele_war = -1;
                        else
                            if (servicelevel <= servicelevel_parameter)
                                sele_war = 2;
                            else
                                if (servicelevel <= servicelevel_parameter + ((101 - servicelevel_parameter) / 2))
                                    sele_war = 1;

                        // Works like the waiting warning: with a threshold of 6, 6 or more missed
                        // gives 2 and 3–5 gives 1.
                        if (missed_parameter == -9999)
                            missed_war = -1;
                        else
                            if (missed >= missed_parameter)
                                missed_war = 2;
                            else
                                if (missed >= ((missed_parameter + 1) / 2))
                                    missed_war = 1;

                        // A threshold from -100 to -102 overrides the computed level with a fixed
                        // one: -100 gives 0, -101 gives 1 and -102 gives 2. These checks run last,
                        // so they win over the calculations above.
                        if (waiting_parameter >= -102 && waiting_parameter <= -100)
                             waiting_war = ((waiting_parameter + 100) * -1);
                        if (agentsbusy_parameter >= -102 && agentsbusy_parameter <= -100)
                            agentsbusy_war = ((agentsbusy_parameter + 100) * -1);
                        if (agentsavailable_parameter >= -102 && agentsavailable_parameter <= -100)
                            agav_war = ((agentsavailable_parameter + 100) * -1);
                        if (avgwaitingtime_parameter >= -102 && avgwaitingtime_parameter <= -100)
                            avwati_war = ((avgwaitingtime_parameter + 100) * -1);
                        if (servicelevel_parameter >= -102 && servicelevel_parameter <= -100)
                            sele_war = ((servicelevel_parameter + 100) * -1);
                        if (missed_parameter >= -102 && missed_parameter <= -100)
                            missed_war = ((missed_parameter + 100) * -1);
                        // Only the display name is passed through the JSON adjustment helper; the
                        // other values are inserted as they come from the procedure.
                        string displayname = Convert.ToString(com.Parameters[1].Value);
                        displayname = VGglobal.adjust_string_for_json(displayname);
                        // Builds the JSON by hand, with every value written as a quoted string and
                        // braces doubled for string.Format. Service level uses the converted local
                        // value and the rest use the raw outputs. The subqueue output ({27}) is
                        // inserted verbatim and unquoted before the object is closed further down,
                        // so it must be empty or a valid continuation such as a comma followed by
                        // more fields.
                        wallboardinfo = string.Format("{{\"displayname\":\"{0}\",\"design\":\"{1}\",\"language\":\"{2}\",\"refreshinseconds\":\"{3}\",\"waiting_parameter\":\"{4}\",\"agentsbusy_parameter\":\"{5}\",\"agentsavailable_parameter\":\"{6}\",\"averagewaitingtime_parameter\":\"{7}\",\"servicelevel_parameter\":\"{8}\",\"missed_parameter\":\"{9}\",\"answered\":\"{10}\",\"missed\":\"{11}\",\"servicelevel\":\"{12}\",\"avwaitingtime\":\"{13}\",\"avspeakingtime\":\"{14}\",\"waiting\":\"{15}\",\"longestwaiting\":\"{16}\",\"available\":\"{17}\",\"busy\":\"{18}\",\"waiting_war\":\"{19}\",\"agentsbusy_war\":\"{20}\",\"agav_war\":\"{21}\",\"avwati_war\":\"{22}\",\"sele_war\":\"{23}\",\"missed_war\":\"{24}\",\"wallboardtype\":\"{25}\",\"authorisation\":\"{26}\" {27}",
                            displayname, com.Parameters[2].Value, com.Parameters[3].Value, com.Parameters[4].Value, com.Parameters[5].Value, com.Parameters[6].Value, com.Parameters[7].Value, com.Parameters[8].Value, com.Parameters[9].Value, com.Parameters[10].Value, com.Parameters[11].Value,
                            com.Parameters[12].Value, servicelevel, com.Parameters[14].Value, com.Parameters[15].Value, com.Parameters[16].Value, com.Parameters[17].Value, com.Parameters[18].Value, com.Parameters[19].Value, waiting_war, agentsbusy_war, agav_war, avwati_war, sele_war, missed_war,
                            com.Parameters[20].Value, com.Parameters[21].Value, com.Parameters[22].Value
                            );
                        // blocktext1–blocktext10 take the metric labels at indices 0–9, and
                        // blocktext11 and blocktext12 take the labels at 17 and 18, skipping the
                        // login texts in between.
                        for (int i = 0; i < 10; i++)
                            wallboardinfo += string.Format(", \"blocktext{0}\":\"{1}\"", i + 1, get_tekst(language, i));
                        wallboardinfo += string.Format(", \"blocktext{0}\":\"{1}\"", 11, get_tekst(language, 17));
                        wallboardinfo += string.Format(", \"blocktext{0}\":\"{1}\"", 12, get_tekst(language, 18));
                        // Closes the object opened in the format string above.
                        wallboardinfo += "}";
                        // Logs the whole JSON together with the wallboard id.
                        string logmessage = string.Format("Getting information for wallboardid {0}:  {1}  ", com.Parameters[0].Value, wallboardinfo);
                        VGglobal.global_log_to_file("wallboard", logmessage, 200, 4);
                    }
                    else
                        wallboardinfo = "{ \"wallboardinfo:\" { \"noinfo\":\"1\" } }";
                    conn.Close();
                }
            }
        }
        catch (Exception e)
        {
            // The error is logged and the empty wallboardinfo is returned, which leaves Page_Load
            // on its defaults.
            VGglobal.global_log_to_file("wallboard", string.Format("Error in svg_sp_wallboardinfo {0}", e.Message), 1200, 0);
        }

        return wallboardinfo;
    }

    /// <summary>
    /// Maps the language code to a text array (0 German, 1 English, 2 Dutch, 3 French, 4 Italian)
    /// and falls back to English for any other code; nr must be between 0 and 18 or the array
    /// access throws.
    /// </summary>
    private static string get_tekst(int language, int nr)
    {
        string tekst = string.Empty;
        if (language == 0)      // german 
            tekst = wallboardvg.german[nr];
        else
            if (language == 1)   // english
                tekst = wallboardvg.english[nr];
            else
                if (language == 2)  // dutch
                    tekst = wallboardvg.dutch[nr];
                else
                    if (language == 3)   // french
                        tekst = wallboardvg.french[nr];
                    else
                        if (language == 4)  // italian
                            tekst = wallboardvg.italian[nr];
                        else
                            tekst = wallboardvg.english[nr];
        return tekst;
    }

    /// <summary>
    /// Handles the login button. It checks the entered name and password against the configuration
    /// service, and for authorisation 2 it also requires membership of both the service admin and
    /// user admin roles. On success it stores the level in the session, hides the login panel,
    /// shows the content and registers getdata(). If the library call throws and the wallboard
    /// needs only level 1, it retries with a plain user login check; any remaining failure puts the
    /// invalid-login text into laberror.
    /// </summary>
    virtual protected void cdslogin(object sender, EventArgs e, int language, int authorisation, int wallboardtype)
    {
        VGglobal.global_log_to_file("wallboard", "cdslogin handler", 66, 4);
        // pos records how far the try block got and is written to the error log when an exception
        // occurs.
        int pos = 1;
        string password = string.Empty;
        string username = string.Empty;
        string message = string.Empty;
        bool isAdmin = true;
        try
        {
            VGglobal.global_log_to_file("wallboard", string.Format("velvodex server: {0}", VGglobal.get_registry_swyxadmin("wallboard")), 44, 4);

            using (SWConfigDataClientLib.LibManager _SWConfigMan = new SWConfigDataClientLib.LibManager())
            {
                // Uses basic authentication with the typed credentials instead of the stored
                // service account used for the avatar sync.
                _SWConfigMan.AuthenticationMode = SWConfigDataClientLib.SProxyObject.AuthenticationMode.BasicAuthentication;
                _SWConfigMan.WSBaseUrl = VGglobal.get_registry_swyxadmin("wallboard");

                // The text boxes are the ones Page_Load rebuilt on this postback, so they hold the
                // posted values; a missing control leaves an empty string and is logged.
                System.Web.UI.WebControls.TextBox usernameControl = (System.Web.UI.WebControls.TextBox)Page.FindControl("username");
                System.Web.UI.WebControls.TextBox passwordControl = (System.Web.UI.WebControls.TextBox)Page.FindControl("password");
                if (usernameControl != null)
                    username = usernameControl.Text;
                else
                    VGglobal.global_log_to_file("wallboard", string.Format("no username found"), 44, 0);
                if (passwordControl != null)
                    password = passwordControl.Text;
                else
                    VGglobal.global_log_to_file("wallboard", string.Format("no password found"), 44, 0);

                _SWConfigMan.Username = username;
                _SWConfigMan.Password = password;
                // The password argument has no placeholder in the format, so only the asterisks
                // reach the log.
                VGglobal.global_log_to_file("wallboard", string.Format("velvodex server: {0} username {1} password = ****", VGglobal.get_registry_swyxadmin("wallboard"), username, password), 44, 4);

                // isAdmin is true only when the user holds both roles; an exception from these
                // calls, for example on bad credentials, goes to the catch below.
                if (_SWConfigMan.HasCurrentUserRole(SWConfigDataClientLib.WSConfigManager.BuildInRoles.ServiceAdmins) && _SWConfigMan.HasCurrentUserRole(SWConfigDataClientLib.WSConfigManager.BuildInRoles.UserAdmins))
                    isAdmin = true;
                else
                    isAdmin = false;


                pos = 10;
                VGglobal.global_log_to_file("wallboard", string.Format("after getgroupenum: {0}", 55), 44, 4);
                pos = 100;

                // Looks up the id of the role named UserAdminRW, compared without case; it is only
                // written to the log.
                SWConfigDataClientLib.Proxies.Security.RoleEnum roleEnum = _SWConfigMan.GetRoleEnum();
                pos = 101;

                roleEnum.ExecuteAllFilter(new SWConfigDataClientLib.Data.OrderByList());
                pos = 102;

                int adminroleid = 0;
                pos = 103;
                foreach (SWConfigDataClientLib.Proxies.Security.RoleEntry roleEntry in roleEnum.PrimaryCollection)
                {
                    pos = 104;
                    if (string.Compare(roleEntry.Name, "UserAdminRW", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        pos = 105;
                        adminroleid = roleEntry.RoleID;
                        break;
                    }
                }

                pos = 106;
                VGglobal.global_log_to_file("wallboard", string.Format("Useradminprofileid = {0} for user {1}", adminroleid, username), 2233, 4);
                // A level 2 wallboard rejects non-admins with the invalid-login text; at level 1
                // any user who got through the role queries is accepted.
                if (authorisation == 2 && !isAdmin)
                {
                    System.Web.UI.WebControls.Label errorlabel = (System.Web.UI.WebControls.Label)Page.FindControl("laberror");
                    if( errorlabel != null)
                    {
                        errorlabel.Text = get_tekst(language, 14);
                        UpdatePanel1.Update();
                    }
                    else
                        VGglobal.global_log_to_file("wallboard", "laberror not found", 8, 0);

                    return;
                }

                // it seems we are in 
                Session["wallboard_authorisation"] = authorisation;
                // With the level now stored in the session, hides the login panel and shows the
                // content, then refreshes the conditional panel.
                System.Web.UI.WebControls.Panel loginpanel = (System.Web.UI.WebControls.Panel)Page.FindControl("login30");
                if (loginpanel != null)
                    loginpanel.Style.Add("display", "none");
                HtmlGenericControl wallboardcontent = (HtmlGenericControl)Page.FindControl("Wallboardcontent");
                if (wallboardcontent != null)
                    wallboardcontent.Style.Add("display", "block");
                UpdatePanel1.Update();

                string clientScript1 = string.Format("getdata();");
                // Starts the client data fetch now that getwallboarddata will accept this session.
                ScriptManager.RegisterStartupScript(this.Page, typeof(long), "clientScriptLength", clientScript1, true);
            }
        }
        catch (Exception error)
        {
            // Only a level 1 wallboard gets this second attempt; for level 2 any exception means
            // the login failed.
            if (authorisation == 1)
            {
                // try to login and see what happens
                try
                {
                    // Accepts the user when the helper confirms the name and password for a normal
                    // user, then performs the same session and visibility steps as the main path.
                    if (VGglobal.check_velvodex_userlogin("wallboard", username, password))
                    {
                        Session["wallboard_authorisation"] = authorisation;
                        System.Web.UI.WebControls.Panel loginpanel = (System.Web.UI.WebControls.Panel)Page.FindControl("login30");
                        if (loginpanel != null)
                            loginpanel.Style.Add("display", "none");
                        HtmlGenericControl wallboardcontent = (HtmlGenericControl)Page.FindControl("Wallboardcontent");
                        if (wallboardcontent != null)
                            wallboardcontent.Style.Add("display", "block");
                        UpdatePanel1.Update();
                        string clientScript1 = string.Format("getdata();");
                        ScriptManager.RegisterStartupScript(this.Page, typeof(long), "clientScriptLength", clientScript1, true);
                        return;
                    }
                }
                catch (Exception error2)
                { VGglobal.global_log_to_file("wallboard", string.Format("Error in checking normal user with {0}", error2.Message), 775, 0); }
            }

            // Reached when both attempts failed or the second one was not allowed; shows the
            // invalid-login text at index 14.
            System.Web.UI.WebControls.Label errorlabel = (System.Web.UI.WebControls.Label)Page.FindControl("laberror");
            if (errorlabel != null)
            {
                errorlabel.Text = get_tekst(language, 14);
                UpdatePanel1.Update();
            }
            else
                VGglobal.global_log_to_file("wallboard", "laberror not found", 8, 0);

            // Logs the step reached (pos) together with the exception message.
            VGglobal.global_log_to_file("wallboard", string.Format("{1} Error in cds routine {0}, logging in not succesful", error.Message, pos), 8, 4);
            message = error.Message;
            int idx = message.IndexOf("Username or password is incorrect", StringComparison.InvariantCultureIgnoreCase);
        }
        finally
        {
            // Runs after every outcome, including the early returns.
            VGglobal.global_log_to_file("wallboard", "setting userreaction 2 before setting timer", 88888, 4);
        }
    }

    /// <summary>
    /// Lets client script write a message to the wallboard log at the loglevel it passes.
    /// </summary>
    [WebMethod]
    public static void log_to_file(string message, int loglevel)
    {
        VGglobal.global_log_to_file("wallboard", message, 99999, loglevel);
        return;
    }
}
