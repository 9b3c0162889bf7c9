// Stand-in for the PBX configuration client library (not served here): the built-in roles the
// callers ask for. A user holds a role when pbx.xml lists its name in the user's roles.
namespace SWConfigDataClientLib
{
    public static class WSConfigManager
    {
        public enum BuildInRoles
        {
            ServiceAdmins,
            UserAdmins,
            WebTKPluginAppRole,
            VelvodexITAdministrator,
            VelvodexServerAdministrator,
            BVGP_MonitoringUsers
        }
    }
}
