// Stand-in for the VALRELIO runtime's business module loader: loads the module dlls from shadow copies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using VALRELIO.Runtime.Config;

namespace VALRELIO.Runtime.Core.Loaders
{
    public static class BusinessClassLoader
    {
        private static List<Assembly> _modules = new List<Assembly>();

        public static bool IsHostToAspNet { get; set; }

        /// <summary>
        /// 业务模块程序集的影子复制目录，为null时直接加载原文件
        /// </summary>
        public static string ShadowToDirectory { get; set; }

        public static IList<Assembly> Modules
        {
            get { return _modules; }
        }

        public static string GetModuleRootPath()
        {
            return VALRELIOConfigurationManager.ModuleDirectory;
        }

        internal static void LoadModules()
        {
            List<Assembly> modules = new List<Assembly>();
            foreach (string file in Directory.GetFiles(GetModuleRootPath(), "*.dll", SearchOption.AllDirectories))
            {
                string path = file;
                if (ShadowToDirectory != null)
                {
                    path = Path.Combine(ShadowToDirectory, Path.GetFileName(file));
                    File.Copy(file, path, true);
                }
                modules.Add(Assembly.LoadFrom(path));
            }
            _modules = modules;
        }

        /// <summary>
        /// 在业务模块中按全名查找类型，找不到时为null
        /// </summary>
        public static Type FindType(string fullName)
        {
            return _modules.Select(m => m.GetType(fullName)).FirstOrDefault(t => t != null);
        }

        public static object GetUIController(string name)
        {
            Type type = FindType(name);
            return type == null || type.IsAbstract ? null : Activator.CreateInstance(type);
        }
    }
}
