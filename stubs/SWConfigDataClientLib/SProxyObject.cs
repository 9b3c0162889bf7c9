// Stand-in for the PBX configuration client library (not served here): the ways a client logs in.
namespace SWConfigDataClientLib
{
    public static class SProxyObject
    {
        /// <summary>
        /// WindowsAuthentication logs in as the PBX user named like the process's Windows account;
        /// BasicAuthentication and VelvodexITOnly check Username and Password.
        /// </summary>
        public enum AuthenticationMode
        {
            WindowsAuthentication,
            BasicAuthentication,
            VelvodexITOnly
        }
    }
}
