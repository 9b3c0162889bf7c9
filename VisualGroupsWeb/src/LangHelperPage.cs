using System;
using System.IO;

/// <summary>
/// Page base of the wallboard: reads small status files that lie in the site's folder.
/// </summary>
public class LangHelperPage : System.Web.UI.Page
{
    /// <summary>
    /// Returns the content of the site file filename, trimmed when trimcontent is set; empty when
    /// the file cannot be read.
    /// </summary>
    protected string ReadFileFromIPF(string filename, bool trimcontent)
    {
        string content = string.Empty;
        try
        {
            content = File.ReadAllText(Server.MapPath(filename));
            if (trimcontent)
            {
                content = content.Trim();
            }
        }
        catch (Exception e)
        {
            VGglobal.global_log_to_file("wallboard", string.Format("Error reading {0}: {1}", filename, e.Message), 1100, VGglobal.Loglevels.LogLevelDebug);
        }
        return content;
    }
}
