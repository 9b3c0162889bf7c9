using System;
using System.IO;
using SWConfigDataClientLib;

namespace EvvaNia
{
    public partial class Service1
    {
        /// <summary>
        /// Asks the licence server (the PBX configuration service named by the registry value
        /// swyxserver) for the enhanced reporting licence. A refusal or any error gives false.
        /// </summary>
        bool checklicense()
        {
            bool licensed = false;
            lastlicensecheck = DateTime.Now;
            try
            {
                using (LibManager lib = new LibManager())
                {
                    lib.WSBaseUrl = get_registry_swyxadmin();
                    licensed = lib.QueryLicense("reporting");
                }
                global_log_to_file(string.Format("Licence check: enhanced licence {0}", licensed ? "granted" : "refused"), 90, 4);
            }
            catch (Exception err)
            {
                global_log_to_file(string.Format("Error in checklicense : {0}", err.Message), 91, 0);
                licensed = false;
            }
            return licensed;
        }

        /// <summary>
        /// The MilaBex branch is chosen only by the presence of the MilaBex\Traces folder under
        /// CommonApplicationData, as is_it_tcom does for T-Com.
        /// </summary>
        bool is_it_milabex()
        {
            bool milabex = false;
            string directory = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            directory += "\\MilaBex\\Traces";
            if (Directory.Exists(directory))
                milabex = true;
            return milabex;
        }
    }
}
