/*
 * Installs the service, configures its SID type and starts it after install, and stops it before
 * uninstall, logging progress to a trace file. Before each write, get_log_environment reads the
 * log path and level from the registry, or falls back to a traces folder under
 * CommonApplicationData. get_logfiletime then picks the timestamp used in the file name, so writes
 * reuse today's existing log until it grows too large. Every file, registry, process and service
 * failure is swallowed, so logging problems never stop installation or removal.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;
using System.IO;

namespace EvvaNia
{
    /// <summary>
    /// RunInstaller(true) lets InstallUtil and setup custom actions find and run this installer
    /// class.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        /// <summary>
        /// Sets the account under which the service process runs.
        /// </summary>
        private ServiceProcessInstaller serviceProcessInstaller1;
        /// <summary>
        /// Registers the service itself; its ServiceName is used by every ServiceController in this
        /// class.
        /// </summary>
        private ServiceInstaller serviceInstaller1;

        /// <summary>
        /// The BeforeUninstall hook is added after InitializeComponent, which wires the
        /// AfterInstall handlers.
        /// </summary>
        public ProjectInstaller()
        {
            InitializeComponent();
            BeforeUninstall += new InstallEventHandler(BeforeUninstallEventHandler);
        }

        /// <summary>
        /// Runs after the service is registered: it sets the SID type through sc.exe, logs that
        /// tool's output, then starts the service.
        /// </summary>
        private void serviceInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {
            // Set the service SID type to unrestricted
            const string cmd = "/c sc sidtype \"{0}\" unrestricted  ";
            string logfile = string.Empty;
            long loglevel = 0;
            long messageloglevel = 0;

            // messageloglevel of 0 means the early return in get_log_environment happens only for
            // a negative registry level.
            get_log_environment(ref logfile, ref loglevel, messageloglevel);

            string exe = string.Format(cmd, this.serviceInstaller1.ServiceName);
            // Only level 4 or higher records the command and its output, and this check is
            // separate from the one in get_log_environment.
            if (loglevel >= 4)
            {
                try { StreamWriter wr = File.AppendText(logfile); wr.WriteLine("{0} {1}", DateTime.Now, exe); wr.Close(); }
                catch (Exception) { }
            }
            System.Diagnostics.ProcessStartInfo processinfo;
            System.Diagnostics.Process process;
            // Output is redirected, so UseShellExecute must be false and no console window is
            // shown.
            processinfo = new System.Diagnostics.ProcessStartInfo("cmd", string.Format(cmd, this.serviceInstaller1.ServiceName));
            processinfo.RedirectStandardOutput = true;
            processinfo.UseShellExecute = false;
            processinfo.CreateNoWindow = true;
            process = new System.Diagnostics.Process();
            process.StartInfo = processinfo;
            process.Start();
            // Gets executables output
            StringReader outputreader = new StringReader(process.StandardOutput.ReadToEnd());
            // The whole output is read before WaitForExit, so a full pipe buffer cannot block the
            // child while this waits for it to exit.
            while (true)
            {
                // Read line from contents
                string line = outputreader.ReadLine();
                //End of the contents
                if (null == line) break;
                if (loglevel >= 4)
                {
                    try { StreamWriter wr = File.AppendText(logfile); wr.WriteLine("{0} {1}", DateTime.Now, line); wr.Close(); }
                    catch (Exception) { }
                }
            }
            process.WaitForExit();
            process.Close();
            try
            {
                // A start failure, for example when the service is already running, is ignored so
                // installation still succeeds.
                using (ServiceController serviceController = new ServiceController(this.serviceInstaller1.ServiceName))
                {
                    serviceController.Start();
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (loglevel >= 4)
                {
                    StreamWriter wr = File.AppendText(logfile);
                    wr.WriteLine("{0} {1}", DateTime.Now, "Report service started");
                    wr.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Chooses the timestamp for today's log name, either reusing an existing file under
        /// 20,000,000 bytes or using the current time.
        /// </summary>
        private void get_logfiletime(string map, string modulename, ref DateTime filetim)
        {
            DateTime currtime = DateTime.Now;
            filetim = currtime;

            // Builds the name-HHMMSS-free prefix "module-YYMMDD-", with the year taken modulo 100
            // so it keeps two digits.
            string L_filepart = modulename + string.Format("-{0:00}{1:00}{2:00}-", currtime.Year % 100, currtime.Month, currtime.Day);
            try
            {
                foreach (string file in Directory.EnumerateFiles(map))
                {
                    // Several matching files can pass these checks, and each one that passes
                    // replaces filetim, so the last one enumerated wins.
                    if (file.IndexOf(L_filepart, StringComparison.InvariantCultureIgnoreCase) >= 0 && file.EndsWith(".log", StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            FileInfo fi = new FileInfo(file);
                            // A file at or above the size limit is skipped; if none qualifies,
                            // filetim stays at the current time and a new file is started.
                            if (fi.Length < 20000000)
                            {
                                // Names end in "-HHMMSS.log", so the last ten characters are
                                // "HHMMSS.log"; for "...-093012.log" this gives 9, 30 and 12.
                                int hour = Convert.ToInt32(file.Substring(file.Length-10, 2));
                                int minute = Convert.ToInt32(file.Substring(file.Length-8, 2));
                                int second = Convert.ToInt32(file.Substring(file.Length-6, 2));
                                filetim = new DateTime(currtime.Year, currtime.Month, currtime.Day, hour, minute, second);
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
                // A missing or unreadable folder leaves the current time, so the caller gets a
                // fresh file name.
                filetim = DateTime.Now;
            }
        }

        /// <summary>
        /// Resolves the log path and level: first from the registry tracing key, then from a
        /// fallback traces folder, always rebuilding the name with a timestamp.
        /// </summary>
        private void get_log_environment(ref string logfile, ref long loglevel, long messageloglevel)
        {
            logfile = string.Empty;
            string path = string.Empty;
            int slash = 0;
            string modulename = string.Empty;
            DateTime filetim = DateTime.Now;

            try
            {
                Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey tracingkey = hklm.OpenSubKey("Software\\Velvodex\\VisualGroups\\Reporting\\CurrentVersion\\Tracing", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
                try
                {
                    // A missing value gives the empty default, which leads to the fallback folder
                    // below.
                    object obj_log = tracingkey.GetValue("logfile", string.Empty);
                    logfile = obj_log.ToString();
                }
                catch (Exception) { }
                try
                {
                    object obj_log = tracingkey.GetValue("reporting", string.Empty);
                    // A non-numeric value throws and is ignored, so loglevel keeps its earlier
                    // value.
                    loglevel = Convert.ToInt32(obj_log.ToString());
                }
                catch (Exception) { }
                tracingkey.Close();
                hklm.Close();
                // Returning here leaves logfile as the raw registry value, without the timestamp
                // added below.
                if (messageloglevel > loglevel)
                    return;
                // A value of four characters or fewer, or one not ending in ".log", is cleared so
                // the fallback folder is used; a ".log" name without a backslash is kept
                // unchanged.
                if (logfile.Length > 4 && logfile.EndsWith(".log", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (logfile.IndexOf("\\") >= 0)
                    {
                        path = string.Empty;
                        try
                        {
                            slash = logfile.LastIndexOf("\\");
                            // This strips the folder and the ".log" suffix. For C:\t\rep.log the
                            // length is 12 and slash is 4, so Substring(5, 3) gives "rep".
                            modulename = logfile.Substring(slash + 1, logfile.Length - 5 - slash);
                            path = logfile.Substring(0, logfile.LastIndexOf("\\"));
                            Directory.CreateDirectory(path);
                        }
                        catch (Exception)
                        {
                            // A folder that cannot be made clears logfile, so the rebuild below
                            // fails into the outer catch and the fallback folder is used.
                            logfile = string.Empty;
                        }
                        get_logfiletime(path, modulename, ref filetim);
                        // The directory part is kept and the file name becomes
                        // module-YYMMDD-HHMMSS.log, for example rep-YYMMDD-093012.log.
                        logfile = logfile.Substring(0, slash) + string.Format("\\{6}-{0:00}{1:00}{2:00}-{3:00}{4:00}{5:00}.log", filetim.Year % 100, filetim.Month, filetim.Day, filetim.Hour, filetim.Minute, filetim.Second, modulename);
                    }
                }
                else
                {
                    logfile = string.Empty;
                }
            }
            catch (Exception) { }
            try
            {
                // Also reached when the registry key is missing, because the null key throws into
                // the catch above with logfile still empty.
                if (logfile == string.Empty)
                {
                    bool milabexdir = false;
                    // An existing folder at this path is preferred; otherwise the second folder is
                    // created and its name is used in the file path.
                    path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MilaBex\\Traces";
                    if (!Directory.Exists(path))
                    {
                        path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Velvodex\\Traces";
                        try { Directory.CreateDirectory(path); }
                        catch (Exception e) { logfile = string.Format("Error creating map {0}, {1}", path, e); }
                    }
                    else
                        milabexdir = true;
                    // The prefix of the name built below ends with "reporting", so the IndexOf
                    // match in get_logfiletime finds those files.
                    get_logfiletime(path, "reporting", ref filetim);
                    logfile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + string.Format("\\{6}\\Traces\\visualgroups_reporting-{0:00}{1:00}{2:00}-{3:00}{4:00}{5:00}.log", filetim.Year % 100, filetim.Month, filetim.Day, filetim.Hour, filetim.Minute, filetim.Second, milabexdir ? "MilaBex" : "Velvodex");
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Stops a running or paused service before its registration is removed, waiting up to 25
        /// seconds.
        /// </summary>
        private void BeforeUninstallEventHandler(object sender, InstallEventArgs e)
        {
            log_to_file("serviceProcessInstaller1_BeforeUninstall");
            ServiceController serviceController = new ServiceController(this.serviceInstaller1.ServiceName);
            try
            {
                // Stopped or pending states are left alone; Stop on them could throw, and that
                // would only be swallowed.
                if (serviceController.Status == ServiceControllerStatus.Running | serviceController.Status == ServiceControllerStatus.Paused)
                {
                    serviceController.Stop();
                    serviceController.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 0, 25));
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                serviceController.Close();
            }
        }

        private void serviceProcessInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {
        }

        /// <summary>
        /// Writes a timestamped line to the resolved log at any level, because it does not check
        /// loglevel.
        /// </summary>
        private void log_to_file(string message)
        {
            long loglevel = 0;
            string logfile = string.Empty;
            long messageloglevel = 0;
            get_log_environment(ref logfile, ref loglevel, messageloglevel);
            try { StreamWriter wr = File.AppendText(logfile); wr.WriteLine("{0} {1}", DateTime.Now, message); wr.Close(); }
            catch (Exception) { }
        }

        /// <summary>
        /// Stops the service and then lets the base installers remove it.
        /// </summary>
        public override void Uninstall(IDictionary mySavedState)
        {
            // With no saved state, only an error is logged and base.Uninstall is skipped.
            if (mySavedState == null)
            {
                log_to_file("Uninstallation Error !");
                return;
            }
            log_to_file("Uninstall");

            ServiceController serviceController = new ServiceController(this.serviceInstaller1.ServiceName);
            try
            {
                if (serviceController.Status == ServiceControllerStatus.Running | serviceController.Status == ServiceControllerStatus.Paused)
                {
                    serviceController.Stop();
                    serviceController.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 0, 25));
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                serviceController.Close();
            }
            // base.Uninstall also raises BeforeUninstall, so the handler checks the service status
            // again and finds it already stopped.
            base.Uninstall(mySavedState);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up the installers. The service runs as LocalService, so no user name or password is
        /// needed, and it starts automatically at boot.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller1 = new ServiceInstaller();
            this.serviceProcessInstaller1.Account = ServiceAccount.LocalService;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            this.serviceProcessInstaller1.AfterInstall += new InstallEventHandler(this.serviceProcessInstaller1_AfterInstall);
            this.serviceInstaller1.Description = "Report and Maintenance service for Visual Groups";
            this.serviceInstaller1.DisplayName = "Velvodex VisualGroups Reporting and Maintenance";
            this.serviceInstaller1.ServiceName = "IpPbx.VisualGroups.Reporting";
            this.serviceInstaller1.StartType = ServiceStartMode.Automatic;
            this.serviceInstaller1.AfterInstall += new InstallEventHandler(this.serviceInstaller1_AfterInstall);
            this.Installers.AddRange(new Installer[] {
                this.serviceProcessInstaller1,
                this.serviceInstaller1});
        }
    }
}
