using System;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Helpers shared by the pages: registry settings, trace logging and password decryption. The
/// callingmodule argument ("user", "wallboard", "ecr", "api", "admin") picks the module's trace
/// level and trace file.
/// </summary>
public static partial class VGglobal
{
    //! trace levels of the log calls: 0 is always written, 4 only when tracing is set to debug
    public static class Loglevels
    {
        public const long LogLevelNormal = 0;
        public const long LogLevelDebug = 4;
    }

    public enum debuglevel
    {
        Fatal2 = 0,
        Debugstring = 4
    }

    //! the salt used for the machine-protected passwords of old installations
    static byte[] smtp_entropy =
    {
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        0x00
    };

    //! @brief salt used for encryption of smtp communication (belongs to binary key in table svg_ta_globalsettings)
    static byte[] smtp_entropy_reser =
    {
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00
    };

    //! <summary>
    //! @brief salt for the encryption of user credentials at the Velvodex VisualGroups database
    //! </summary>
    static byte[] sql_entropy =
    {
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
    };

    /// <summary>
    /// True when the agent client logs its own calls (registry value clientusercalllogging = 1
    /// under HKLM\SOFTWARE\Velvodex\VisualGroups); the call-routing endpoint then leaves them out.
    /// </summary>
    public static bool clientusercalllogging
    {
        get
        {
            bool ret = false;
            try
            {
                Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey rk = hklm.OpenSubKey(@"SOFTWARE\Velvodex\VisualGroups", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
                ret = Convert.ToInt32(rk.GetValue("clientusercalllogging", "0").ToString()) == 1;
                rk.Close();
                hklm.Close();
            }
            catch (Exception)
            {
            }
            return ret;
        }
    }

    /// <summary>
    /// A message is written only if its level does not exceed the level configured for the
    /// module. Level 0 messages are always written for any configured level of 0 or more.
    /// </summary>
    public static void global_log_to_file(string callingmodule, string message, long pos, long messageloglevel = 0)
    {
        long proglevel;
        string logfilename;
        proglevel = 0;
        logfilename = string.Empty;

        get_log_environment(callingmodule, ref logfilename, ref proglevel, messageloglevel);

        if (messageloglevel <= proglevel)
        {
            try
            {
                StreamWriter log;
                log = File.AppendText(logfilename);
                log.WriteLine("{0} {1} {2}", DateTime.Now, pos, message);
                log.Close();
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Finds today's trace file for modulename in map and puts its start time in filetim, or
    /// the current time when no file fits ("user-yyMMdd-HHmmss.log", below 20,000,000 bytes).
    /// </summary>
    static void get_logfiletime(string map, string modulename, ref DateTime filetim)
    {
        DateTime toetstijd = DateTime.Now;
        filetim = toetstijd;
        int hour, minute, second;
        string logbestandstring = modulename + string.Format("-{0:00}{1:00}{2:00}-", (toetstijd.Year % 100), toetstijd.Month, toetstijd.Day);
        try
        {
            foreach (string logfilename in Directory.EnumerateFiles(map))
            {

                if ((logfilename.IndexOf(logbestandstring, StringComparison.InvariantCultureIgnoreCase) >= 0) && (logfilename.EndsWith(".log", StringComparison.InvariantCultureIgnoreCase)))
                {
                    try
                    {
                        System.IO.FileInfo logfile = new System.IO.FileInfo(logfilename);
                        if (logfile.Length < 20000000)
                        {
                            hour = Convert.ToInt32(logfilename.Substring(logfilename.Length - 10, 2));
                            minute = Convert.ToInt32(logfilename.Substring(logfilename.Length - 8, 2));
                            second = Convert.ToInt32(logfilename.Substring(logfilename.Length - 6, 2));
                            filetim = new DateTime(toetstijd.Year, toetstijd.Month, toetstijd.Day, hour, minute, second);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        catch (Exception)
        {
            filetim = DateTime.Now;
        }
    }

    /// <summary>
    /// Builds the module's trace file path from
    /// HKLM\Software\Velvodex\VisualGroups\Reporting\CurrentVersion\Tracing: value logfile gives
    /// the folder, the value named like the module (user, wallboard, ecr, api, admin) the level.
    /// The file is "&lt;folder&gt;\&lt;module&gt;-yyMMdd-HHmmss.log"; a logfile without a backslash is
    /// used as configured, and without a usable logfile the Traces folder below is used.
    /// </summary>
    static void get_log_environment(string callingmodule, ref string logfile, ref long loglevel, long messageloglevel)
    {
        logfile = string.Empty;
        string mapname;
        int slash = 0;
        DateTime toetstijd = DateTime.Now;

        try
        {
            Microsoft.Win32.RegistryKey hklm;
            hklm = Microsoft.Win32.Registry.LocalMachine;

            Microsoft.Win32.RegistryKey rk = hklm.OpenSubKey("Software\\Velvodex\\VisualGroups\\Reporting\\CurrentVersion\\Tracing", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
            try
            {
                object result = rk.GetValue(("logfile"), (string.Empty));
                logfile = result.ToString();
            }
            catch (Exception)
            {
            }
            try
            {
                object result = rk.GetValue((callingmodule), (string.Empty));
                loglevel = Convert.ToInt32(result.ToString());
            }
            catch (Exception)
            {
            }
            rk.Close();
            hklm.Close();

            //should we write to logfile, yes if condition is met , otherwise do not write to logfile
            if (messageloglevel > loglevel)
            {
                return;
            }

            //we write to logfile
            if ((logfile.Length > 4) && (logfile.EndsWith(".log", StringComparison.InvariantCultureIgnoreCase)))  //we do have a logfile specified
            {
                if (logfile.IndexOf("\\") >= 0)                          //check for backslash in logfile
                {
                    mapname = string.Empty;
                    try
                    {
                        slash = logfile.LastIndexOf("\\");
                        mapname = logfile.Substring(0, slash);
                        //try to create the directory if it not already exists
                        System.IO.Directory.CreateDirectory(mapname);
                    }
                    catch (Exception)
                    {
                        // A folder that cannot be made clears logfile, so the rebuild below
                        // fails into the outer catch and the fallback folder is used.
                        logfile = string.Empty;
                    }
                    //check if map exists and if file exists
                    get_logfiletime(mapname, callingmodule, ref toetstijd);

                    logfile = logfile.Substring(0, slash) + string.Format("\\{6}-{0:00}{1:00}{2:00}-{3:00}{4:00}{5:00}.log", toetstijd.Year % 100, toetstijd.Month, toetstijd.Day, toetstijd.Hour, toetstijd.Minute, toetstijd.Second, callingmodule);
                }
            }
            else
            {
                logfile = string.Empty;
            }
        }
        catch (Exception)
        {
        }
        try
        {
            if (logfile == string.Empty)
            {
                bool tcomdir = false;
                mapname = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\T-Com\Traces";
                if (System.IO.Directory.Exists(mapname))
                {
                    tcomdir = true;
                }
                else
                {
                    mapname = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Velvodex\Traces";
                    try
                    {
                        //try to create the directory if it not already exists
                        System.IO.Directory.CreateDirectory(mapname);
                    }
                    catch (Exception e1)
                    {
                        logfile = string.Format("Error creating map {0}, {1}", mapname, e1);
                    }
                }
                get_logfiletime(mapname, callingmodule, ref toetstijd);
                logfile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + string.Format(@"\{6}\Traces\visualgroups_{7}-{0:00}{1:00}{2:00}-{3:00}{4:00}{5:00}.log", toetstijd.Year % 100, toetstijd.Month, toetstijd.Day, toetstijd.Hour, toetstijd.Minute, toetstijd.Second, tcomdir ? "T-Com" : "Velvodex", callingmodule);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Builds the connection string from HKLM\SOFTWARE\Velvodex\VisualGroups: first the
    /// machine-protected sqlpassword with sqluser, database and datasource, otherwise the plain
    /// queuegeneralcon value. Empty when both fail.
    /// </summary>
    public static string get_registry_generalconnectionstring(string callingmodule)
    {
        long pos = 0;
        string strconnectionstring;
        strconnectionstring = string.Empty;
        try
        {
            string server;
            string useradmin;
            string password;
            string database;
            pos = 1;
            Microsoft.Win32.RegistryKey hklm;
            hklm = Microsoft.Win32.Registry.LocalMachine;
            pos = 2;
            Microsoft.Win32.RegistryKey key = hklm.OpenSubKey("SOFTWARE\\Velvodex\\VisualGroups", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
            pos = 3;
            byte[] encryptedpassword;
            encryptedpassword = (byte[])key.GetValue("sqlpassword");
            string sqluser = (string)key.GetValue("sqluser");
            string sqldatabase = (string)key.GetValue("database");
            string quotedpassword;
            if (encryptedpassword != null && sqluser != null && sqldatabase != null)
            {
                object datasource = key.GetValue("datasource");
                if (datasource != null)
                {
                    byte[] passwordbytes = ProtectedData.Unprotect(encryptedpassword, sql_entropy, DataProtectionScope.LocalMachine);
                    quotedpassword = System.Text.Encoding.UTF8.GetString(passwordbytes);
                    quotedpassword = quotedpassword.Trim().Replace("'", "''");
                    server = datasource.ToString();
                    useradmin = sqluser;
                    password = quotedpassword;
                    database = sqldatabase;
                    strconnectionstring = string.Format("Data Source={0};Initial Catalog={3};User Id={1};Password='{2}';", server, useradmin, password, database);
                }
            }
            pos = 4;
            pos = 5;
            key.Close();
            pos = 6;
            hklm.Close();
            pos = 7;
        }
        catch (Exception e)
        {
            global_log_to_file(callingmodule, string.Format("Error in getting registryvalue sql password pos {0} error {1}", pos, e.Message), 1039, Loglevels.LogLevelNormal);
        }
        if (strconnectionstring == string.Empty)
        {
            try
            {
                pos = 1;
                Microsoft.Win32.RegistryKey hklm;
                hklm = Microsoft.Win32.Registry.LocalMachine;
                pos = 2;
                Microsoft.Win32.RegistryKey key = hklm.OpenSubKey("SOFTWARE\\Velvodex\\VisualGroups", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
                pos = 3;
                object generalcon = key.GetValue("queuegeneralcon", string.Empty);
                pos = 4;
                strconnectionstring = generalcon.ToString();
                pos = 5;

                key.Close();
                pos = 6;
                hklm.Close();
                pos = 7;
            }
            catch (Exception e)
            {
                global_log_to_file(callingmodule, string.Format("Error in getting registryvalue queuegeneralcon pos {0} error {1}", pos, e.Message), 1039, Loglevels.LogLevelNormal);
            }
        }
        global_log_to_file(callingmodule, Regex.Replace(strconnectionstring, @"(?i)(password|pwd)\s*=\s*('[^']*'|[^;]*)", "$1=*****"), 1369, Loglevels.LogLevelDebug);

        return strconnectionstring;
    }

    public static string get_registry_installationpath(string callingmodule)
    {
        long position;
        string installationpath;
        position = 0;
        installationpath = string.Empty;
        try
        {
            position = 1;
            Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
            position = 2;
            Microsoft.Win32.RegistryKey key = hklm.OpenSubKey(@"SOFTWARE\Velvodex\VisualGroups", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
            position = 3;
            Object o = key.GetValue("installationpath", string.Empty);
            position = 4;
            installationpath = o.ToString();
            position = 5;
            key.Close();
            position = 6;
            hklm.Close();
            position = 7;
        }
        catch (Exception r)
        {
            global_log_to_file(callingmodule, string.Format("Error in getting registryvalue installationpath pos {0} error {1}", position, r.Message), 600, Loglevels.LogLevelNormal);
        }

        return installationpath;
    }

    /// <summary>
    /// Reads the PBX server name from HKLM\SOFTWARE\Velvodex\VisualGroups, value swyxserver.
    /// Returns "localhost" when the value is absent or reading fails.
    /// </summary>
    public static string get_registry_swyxadmin(string callingmodule)
    {
        long sio = 0;
        string vulexchange = string.Empty;

        try
        {
            sio = 1;
            Microsoft.Win32.RegistryKey xx;
            xx = Microsoft.Win32.Registry.LocalMachine;

            sio = 2;
            Microsoft.Win32.RegistryKey rk = xx.OpenSubKey("SOFTWARE\\Velvodex\\VisualGroups", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
            sio = 3;
            object result = rk.GetValue(("swyxserver"), ("localhost"));
            sio = 4;
            vulexchange = result.ToString();
            sio = 5;
            rk.Close();
            sio = 6;
            xx.Close();
            sio = 7;
        }
        catch (Exception err1)
        {
            global_log_to_file(callingmodule, string.Format("Error in getting registryvalue swyxserverstring pos {0} error {1}", sio, err1.Message), 4000, 0);
            vulexchange = "localhost";
        }
        return vulexchange;
    }

    /// <summary>
    /// Escapes a value for use inside a quoted JSON string.
    /// </summary>
    public static string adjust_string_for_json(string text)
    {
        return text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
    }

    //! <summary>
    //! @brief this function decrypts a Velvodex VisualGroups password
    //! </summary>
    //! <param name="callingmodule">module name: the caller of the function</param>
    //! <param name="con">the opened sql connection (server, username and password)</param>
    //! <param name="password_to_decrypt">the password item that has to be decrypted</param>
    //! <param name="passwordmode">the password mode; without a database key only mode 1 is machine-protected, other modes are stored as clear text</param>
    //! <param name="ivlength">the length of the initialisation vector used with the database key</param>
    //! @return a decrypted (clear) password or an empty string in case of errors
    public static string decrypt_password(string callingmodule, SqlConnection con, byte[] password_to_decrypt, int passwordmode, int ivlength)
    {
        string sSql;
        byte[] vgkey;
        string password_decrypted = string.Empty;
        int pos = 0;

        //* get the key from the sql database
        sSql = "select settingbinvalue from svg_ta_globalsettings where settingname = 'VGKey'";
        try
        {
            pos = 1;
            using (SqlCommand cmd = new SqlCommand(sSql, con))
                vgkey = (byte[])cmd.ExecuteScalar();

            pos = 2;
            //* old installation
            if (vgkey == null)
            {
                pos = 3;
                if (passwordmode == 1)
                    password_to_decrypt = ProtectedData.Unprotect(password_to_decrypt, smtp_entropy, DataProtectionScope.LocalMachine);

                pos = 4;
                password_decrypted = Encoding.UTF8.GetString(password_to_decrypt);
                pos = 5;
            }
            else
            {
                pos = 6;
                byte[] iv = new byte[ivlength];
                Array.Copy(smtp_entropy_reser, iv, Math.Min(ivlength, smtp_entropy_reser.Length));
                password_decrypted = DecryptStringFromBytes_Aes(password_to_decrypt, vgkey, iv);
                pos = 7;
            }
        }
        catch (Exception ex)
        {
            global_log_to_file(callingmodule, string.Format("Error in decrypt_password (pos = {0}): {1}", pos, ex.Message), 7443L, Loglevels.LogLevelNormal);
        }
        return password_decrypted;
    }

    private static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
    {
        // Check arguments.
        if (cipherText == null || cipherText.Length <= 0)
            throw new ArgumentNullException("cipherText");
        if (Key == null || Key.Length <= 0)
            throw new ArgumentNullException("Key");
        if (IV == null || IV.Length <= 0)
            throw new ArgumentNullException("IV");

        string plaintext = null;

        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = Key;
            aesAlg.IV = IV;

            ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

            using (MemoryStream msDecrypt = new MemoryStream(cipherText))
            {
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        plaintext = srDecrypt.ReadToEnd();
                }
            }
        }

        return plaintext;
    }
}
