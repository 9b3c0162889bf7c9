using System;
using System.Data.SqlClient;

/// <summary>
/// The PBX part of VGglobal: licences, the PBX service account, PBX logins and the PBX group
/// membership of callstrategy-5 queues, all through the PBX configuration client library.
/// </summary>
public static partial class VGglobal
{
    /// <summary>
    /// Asks the licence server for the module's licence. On a refusal or an error it reports no
    /// licence: the flag false, both counts 0 and licence system / base licences -1, which is none
    /// of the licence systems testlicense knows and denies the queue licence in ecrvg.
    /// </summary>
    public static void get_licenses_glob(string module, int mode, int userid, ref bool enhancedlicense, ref int licensecount1, ref int licensecount2, ref int licensesystem)
    {
        bool granted = false;
        try
        {
            using (SWConfigDataClientLib.LibManager _SWConfigMan = new SWConfigDataClientLib.LibManager())
            {
                _SWConfigMan.WSBaseUrl = get_registry_swyxadmin(module);
                granted = _SWConfigMan.QueryLicense(module);
            }
        }
        catch (Exception e)
        {
            global_log_to_file(module, string.Format("Error in get_licenses_glob {0}", e.Message), 1300, 0);
        }
        enhancedlicense = granted;
        licensecount1 = 0;
        licensecount2 = 0;
        licensesystem = -1;
        global_log_to_file(module, string.Format("Licence mode {0} userid {1}: {2}", mode, userid, granted ? "granted" : "refused"), 1301, 4);
    }

    /// <summary>
    /// The PBX service account from HKLM\SOFTWARE\Velvodex\VisualGroups, values swyxuserid,
    /// swyxusername and swyxpassword. A value that cannot be read leaves 0 or an empty string.
    /// </summary>
    public static void get_swyxuserinfo(string module, ref int swyxuserid, ref string username, ref string password)
    {
        swyxuserid = Convert.ToInt32(get_registry_pbxvalue(module, "swyxuserid", "0"));
        username = get_registry_pbxvalue(module, "swyxusername", string.Empty);
        password = get_registry_pbxvalue(module, "swyxpassword", string.Empty);
    }

    /// <summary>
    /// Whether the PBX is contacted as the Windows account of the process instead of the service
    /// account: registry value usewindowsuserincds equal to 1.
    /// </summary>
    public static bool check_usewindowsuser_in_cds(string module)
    {
        return get_registry_pbxvalue(module, "usewindowsuserincds", "0") == "1";
    }

    /// <summary>Whether the PBX accepts the username and password. A refusal or an error gives false.</summary>
    public static bool check_velvodex_userlogin(string module, string username, string password)
    {
        try
        {
            using (SWConfigDataClientLib.LibManager _SWConfigMan = new SWConfigDataClientLib.LibManager())
            {
                _SWConfigMan.AuthenticationMode = SWConfigDataClientLib.SProxyObject.AuthenticationMode.BasicAuthentication;
                _SWConfigMan.WSBaseUrl = get_registry_swyxadmin(module);
                _SWConfigMan.Username = username;
                _SWConfigMan.Password = password;
                int pbxuserid = _SWConfigMan.GetCurrentUserId();
                global_log_to_file(module, string.Format("PBX login of {0} accepted (PBX user {1})", username, pbxuserid), 1310, Loglevels.LogLevelDebug);
                return true;
            }
        }
        catch (Exception e)
        {
            global_log_to_file(module, string.Format("PBX login of {0} refused: {1}", username, e.Message), 1311, Loglevels.LogLevelNormal);
            return false;
        }
    }

    /// <summary>
    /// Applies a call-dispatch choice to the PBX group of a callstrategy-5 queue: the group named
    /// like the queue (svg_ta_queuenames.queuename). actstatus 0 (not active) takes the PBX user
    /// out of the group, any other choice makes it a member. callsite only goes to the log.
    /// Errors are logged and not passed on.
    /// </summary>
    public static void update_velvodex_group_parallel(int queuenameid, int swyxuserid, int actstatus, int callsite)
    {
        string groupname = string.Empty;
        try
        {
            using (SqlConnection con = new SqlConnection(get_registry_generalconnectionstring("user")))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand("select queuename from svg_ta_queuenames where queuenameid = @queuenameid", con))
                {
                    cmd.Parameters.AddWithValue("@queuenameid", queuenameid);
                    groupname = Convert.ToString(cmd.ExecuteScalar());
                }
            }
            using (SWConfigDataClientLib.LibManager _SWConfigMan = new SWConfigDataClientLib.LibManager())
            {
                if (check_usewindowsuser_in_cds("user"))
                    _SWConfigMan.AuthenticationMode = SWConfigDataClientLib.SProxyObject.AuthenticationMode.WindowsAuthentication;
                else
                {
                    int serviceuserid = 0;
                    string username = string.Empty;
                    string password = string.Empty;
                    get_swyxuserinfo("user", ref serviceuserid, ref username, ref password);
                    _SWConfigMan.AuthenticationMode = SWConfigDataClientLib.SProxyObject.AuthenticationMode.BasicAuthentication;
                    _SWConfigMan.Username = username;
                    _SWConfigMan.Password = password;
                }
                _SWConfigMan.WSBaseUrl = get_registry_swyxadmin("user");
                _SWConfigMan.UpdateGroupMembership(groupname, swyxuserid, actstatus != 0);
            }
            global_log_to_file("user", string.Format("Group {0} (queue {1}): PBX user {2} {3} (actstatus {4}, site {5})", groupname, queuenameid, swyxuserid, actstatus != 0 ? "member" : "removed", actstatus, callsite), 1320, Loglevels.LogLevelDebug);
        }
        catch (Exception e)
        {
            global_log_to_file("user", string.Format("Error in update_velvodex_group_parallel queue {0} group {1} PBX user {2} site {3}: {4}", queuenameid, groupname, swyxuserid, callsite, e.Message), 1321, Loglevels.LogLevelNormal);
        }
    }

    /// <summary>
    /// Reads a value from HKLM\SOFTWARE\Velvodex\VisualGroups as a string. Returns defaultvalue
    /// when the value is absent or reading fails.
    /// </summary>
    private static string get_registry_pbxvalue(string module, string name, string defaultvalue)
    {
        string value = defaultvalue;
        try
        {
            using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Velvodex\\VisualGroups", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree))
            {
                value = Convert.ToString(rk.GetValue(name, defaultvalue));
            }
        }
        catch (Exception e)
        {
            global_log_to_file(module, string.Format("Error in getting registryvalue {0}: {1}", name, e.Message), 1330, Loglevels.LogLevelNormal);
        }
        return value;
    }
}
