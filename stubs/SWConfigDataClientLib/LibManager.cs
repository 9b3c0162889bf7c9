// Stand-in for the PBX configuration client library (not served here). LibManager is the client of
// the PBX configuration service. This stand-in holds the service's data itself: the folder named by
// WSBaseUrl holds pbx.xml (users with password, id, roles and files; roles; groups with members)
// and the users' files beside it. Every call reads pbx.xml again; group changes are written back.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SWConfigDataClientLib
{
    public class LibManager : IDisposable
    {
        private static readonly object DataLock = new object();

        public SProxyObject.AuthenticationMode AuthenticationMode { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>The service address; for the stand-in the folder that holds pbx.xml.</summary>
        public string WSBaseUrl { get; set; }

        /// <summary>
        /// Asks the licence server for a licence of the module. The licence server stand-in contacts
        /// nobody and always refuses.
        /// </summary>
        public bool QueryLicense(string module)
        {
            return false;
        }

        /// <summary>Whether the logged-in user holds the role. Throws when the login fails.</summary>
        public bool HasCurrentUserRole(WSConfigManager.BuildInRoles role)
        {
            return CurrentUser(LoadData()).Elements("role").Any(r => string.Equals((string)r.Attribute("name"), role.ToString(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The PBX user id of the logged-in user. Throws when the login fails.</summary>
        public int GetCurrentUserId()
        {
            return (int)CurrentUser(LoadData()).Attribute("id");
        }

        public Proxies.Files.FilesFacade GetFilesFacade()
        {
            CurrentUser(LoadData());
            return new Proxies.Files.FilesFacade(this);
        }

        public Proxies.Security.RoleEnum GetRoleEnum()
        {
            CurrentUser(LoadData());
            return new Proxies.Security.RoleEnum(this);
        }

        /// <summary>
        /// Makes the PBX user a member of the named group (isMember) or takes it out, and stores the
        /// change in pbx.xml. Throws for a failed login, an unknown group or an unknown user.
        /// </summary>
        public void UpdateGroupMembership(string groupName, int userId, bool isMember)
        {
            lock (DataLock)
            {
                XDocument data = LoadData();
                CurrentUser(data);
                XElement group = data.Root.Elements("group").FirstOrDefault(g => string.Equals((string)g.Attribute("name"), groupName, StringComparison.OrdinalIgnoreCase));
                if (group == null)
                    throw new ArgumentException(string.Format("Group {0} not found", groupName));
                if (!data.Root.Elements("user").Any(u => (int)u.Attribute("id") == userId))
                    throw new ArgumentException(string.Format("User {0} not found", userId));
                XElement member = group.Elements("member").FirstOrDefault(m => (int)m.Attribute("id") == userId);
                if (isMember && member == null)
                    group.Add(new XElement("member", new XAttribute("id", userId)));
                if (!isMember && member != null)
                    member.Remove();
                data.Save(Path.Combine(WSBaseUrl, "pbx.xml"));
            }
        }

        internal XDocument LoadData()
        {
            if (string.IsNullOrEmpty(WSBaseUrl))
                throw new InvalidOperationException("No configuration service address (WSBaseUrl) set");
            lock (DataLock)
                return XDocument.Load(Path.Combine(WSBaseUrl, "pbx.xml"));
        }

        private XElement CurrentUser(XDocument data)
        {
            XElement user;
            if (AuthenticationMode == SProxyObject.AuthenticationMode.WindowsAuthentication)
                user = data.Root.Elements("user").FirstOrDefault(u => string.Equals((string)u.Attribute("name"), Environment.UserName, StringComparison.OrdinalIgnoreCase));
            else
                user = data.Root.Elements("user").FirstOrDefault(u => string.Equals((string)u.Attribute("name"), Username, StringComparison.OrdinalIgnoreCase) && (string)u.Attribute("password") == Password);
            if (user == null)
                throw new UnauthorizedAccessException("Username or password is incorrect");
            return user;
        }

        public void Dispose()
        {
        }
    }
}
