using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;

namespace VisualGroups.Tests
{
    /// <summary>Reaches the service's own members as the service host does, and reads its trace log.</summary>
    static class Harness
    {
        public static object Call(object target, string name, params object[] args)
        {
            MethodInfo m = target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        public static void Set(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).SetValue(target, value);
        }

        public static object Get(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>The trace log the registry's Tracing key names.</summary>
        public static string ServiceLog
        {
            get
            {
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\Velvodex\\VisualGroups\\Reporting\\CurrentVersion\\Tracing"))
                    return rk.GetValue("logfile").ToString();
            }
        }

        /// <summary>A value of HKLM\SOFTWARE\Velvodex\VisualGroups, where the programs read their settings.</summary>
        public static string Setting(string name)
        {
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Velvodex\\VisualGroups"))
                return rk.GetValue(name).ToString();
        }

        /// <summary>The general connection string of the registry, as every job reads it.</summary>
        public static string Connection
        {
            get { return Setting("queuegeneralcon"); }
        }

        public static string ReadLog(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        /// <summary>Waits until the log, past the given offset, holds the text.</summary>
        public static bool WaitFor(string path, long offset, string text, int seconds)
        {
            for (int i = 0; i < seconds * 5; i++)
            {
                string log = ReadLog(path);
                if (log.Length > offset && log.Substring((int)offset).Contains(text))
                    return true;
                Thread.Sleep(200);
            }
            return false;
        }
    }
}
