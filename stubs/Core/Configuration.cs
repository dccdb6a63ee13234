// Stand-in for the VALRELIO runtime's settings: web.config appSettings, defaults under the application's Biz folder.
using System;
using System.Configuration;
using System.IO;

namespace VALRELIO.Runtime.Config
{
    public static class VALRELIOConfigurationManager
    {
        public static string BizConfigDirectory
        {
            get { return GetDirectory("BizConfigDirectory", "config"); }
        }

        public static string ModuleDirectory
        {
            get { return GetDirectory("ModuleDirectory", "modules"); }
        }

        public static string LogDirectory
        {
            get { return GetDirectory("LogDirectory", "log"); }
        }

        public static string ProductCode
        {
            get { return ConfigurationManager.AppSettings["ProductCode"] ?? "VALRELIO"; }
        }

        private static string GetDirectory(string key, string defaultName)
        {
            string value = ConfigurationManager.AppSettings[key];
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.IsNullOrEmpty(value) ? Path.Combine("Biz", defaultName) : value);
        }
    }
}
