// Stand-in for the PBX configuration client library (not served here): the file store of the PBX
// configuration service. A user's files are the <file> entries of the user in pbx.xml; the files
// lie beside pbx.xml.
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace SWConfigDataClientLib.Proxies.Files
{
    public enum PreDefinedFileCategory
    {
        UserAvatar
    }

    public enum FileScope
    {
        TargetTalkingObject
    }

    public class FileListEntry
    {
        public string Name { get; internal set; }
        internal string StoredPath;
    }

    public class FileListPrimaryCollection : Collection<FileListEntry>
    {
    }

    public class FilesFacade
    {
        private readonly LibManager manager;

        internal FilesFacade(LibManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// The files of PBX user userId (scope TargetTalkingObject) whose category is one of
        /// categories and whose name matches pattern (SQL LIKE wildcards % and _). A user the PBX
        /// does not know has no files. The stand-in holds no other scope, so flag changes nothing.
        /// </summary>
        public FileListPrimaryCollection GetFileList(string pattern, FileScope scope, string[] categories, int userId, bool flag)
        {
            Regex name = new Regex("^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase);
            FileListPrimaryCollection list = new FileListPrimaryCollection();
            XDocument data = manager.LoadData();
            foreach (XElement file in data.Root.Elements("user").Where(u => (int)u.Attribute("id") == userId).Elements("file"))
            {
                string fileName = (string)file.Attribute("name");
                if (categories.Contains((string)file.Attribute("category")) && name.IsMatch(fileName))
                    list.Add(new FileListEntry { Name = fileName, StoredPath = Path.Combine(manager.WSBaseUrl, fileName) });
            }
            return list;
        }

        /// <summary>
        /// Fetches the file to a local copy in the temporary folder (pbxfiles\name, replaced on the
        /// next fetch) and returns the copy's path.
        /// </summary>
        public string GetIpPbxFile(FileListEntry entry)
        {
            string copy = Path.Combine(Path.GetTempPath(), "pbxfiles", entry.Name);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(entry.StoredPath, copy, true);
            return copy;
        }
    }
}
