// Stand-in for the PBX configuration client library (not served here): the role list of the PBX
// configuration service, read from the <role> entries of pbx.xml.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SWConfigDataClientLib.Proxies.Security
{
    public class RoleEnum
    {
        private readonly LibManager manager;

        public List<RoleEntry> PrimaryCollection { get; private set; }

        internal RoleEnum(LibManager manager)
        {
            this.manager = manager;
            PrimaryCollection = new List<RoleEntry>();
        }

        /// <summary>Fills PrimaryCollection with every role, in the order the service holds them.</summary>
        public void ExecuteAllFilter(Data.OrderByList orderBy)
        {
            PrimaryCollection = manager.LoadData().Root.Elements("role")
                .Select(r => new RoleEntry { RoleID = (int)r.Attribute("id"), Name = (string)r.Attribute("name") })
                .ToList();
        }
    }

    public class RoleEntry
    {
        public int RoleID { get; internal set; }
        public string Name { get; internal set; }
    }
}
