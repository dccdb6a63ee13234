// Stand-in for the VALRELIO runtime's core: settings, start and stop, runtime listeners, cultures.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Core.Loaders;

namespace VALRELIO.Runtime.Core
{
    public class RuntimeEventArgs : EventArgs
    {
    }

    /// <summary>
    /// 运行期启动时被调用的监听器，由RuntimeManager在运行期及业务模块的程序集中查找
    /// </summary>
    public abstract class AbstractRuntimeListener
    {
        public abstract void OnStart(RuntimeEventArgs e);
    }

    public static class RuntimeResolver
    {
        public static bool ThreadLocalMode { get; set; }
    }

    public static class VALRELIOApplicationManager
    {
        public static int ServerPort { get; set; }

        /// <summary>
        /// 读取配置，准备日志目录
        /// </summary>
        public static void Initialize()
        {
            string logDirectory = VALRELIOConfigurationManager.LogDirectory;
            Directory.CreateDirectory(logDirectory);
            VALRELIOLogManager.BaseLogPath = logDirectory;
        }
    }

    public static class RuntimeManager
    {
        public static bool IsStarted { get; private set; }

        public static void Start()
        {
            string configDirectory = VALRELIOConfigurationManager.BizConfigDirectory;
            if (!Directory.Exists(configDirectory))
            {
                throw new DirectoryNotFoundException("业务配置目录不存在: " + configDirectory);
            }
            BusinessClassLoader.LoadModules();
            string runtimeName = typeof(RuntimeManager).Assembly.GetName().Name;
            var listeners = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == runtimeName))
                .SelectMany(a => a.GetTypes())
                .Where(t => typeof(AbstractRuntimeListener).IsAssignableFrom(t) && !t.IsAbstract);
            foreach (Type listener in listeners)
            {
                ((AbstractRuntimeListener)Activator.CreateInstance(listener)).OnStart(new RuntimeEventArgs());
            }
            IsStarted = true;
        }

        public static void Stop()
        {
            IsStarted = false;
        }
    }

    public class SystemInfo
    {
        public static readonly SystemInfo Instance = new SystemInfo();

        /// <summary>
        /// 可用的语言，不可用时为null
        /// </summary>
        public CultureInfo GetCulture(string name)
        {
            return CultureInfo.GetCultures(CultureTypes.AllCultures)
                .FirstOrDefault(c => c.Name.Length > 0 && c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
