// Stand-in for the VALRELIO runtime's diagnostics: call counters and a plain self-check report page.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Web;
using VALRELIO.Runtime.Common.Context;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.Common.Logging;

namespace VALRELIO.Runtime.Diagnostics
{
    /// <summary>
    /// 按名称统计调用次数和耗时
    /// </summary>
    public class MethodCallPerformanceCounters
    {
        private static readonly ConcurrentDictionary<string, MethodCallPerformanceCounters> _all = new ConcurrentDictionary<string, MethodCallPerformanceCounters>();
        private readonly string _name;
        private long _calls;
        private long _ticks;

        public MethodCallPerformanceCounters(string name)
        {
            _name = name;
            _all[name] = this;
        }

        public void InvokeAndModifyPerformanceCount(Action action)
        {
            InvokeAndModifyPerformanceCount<object>(() =>
            {
                action();
                return null;
            });
        }

        public T InvokeAndModifyPerformanceCount<T>(Func<T> func)
        {
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                return func();
            }
            finally
            {
                Interlocked.Increment(ref _calls);
                Interlocked.Add(ref _ticks, watch.ElapsedTicks);
            }
        }

        internal static string Report()
        {
            string report = "";
            foreach (MethodCallPerformanceCounters c in _all.Values)
            {
                report += string.Format("{0}: {1} calls, {2:0.###} ms{3}", c._name, c._calls, c._ticks * 1000.0 / Stopwatch.Frequency, Environment.NewLine);
            }
            return report;
        }
    }

    public static class DiagnosticManager
    {
        public static bool ExistDiagnosticAssembly()
        {
            return true;
        }

        public static IHttpHandler GetDiagnosticReportHandler()
        {
            return new ReportHandler();
        }

        private class ReportHandler : IHttpHandler
        {
            public bool IsReusable
            {
                get { return true; }
            }

            public void ProcessRequest(HttpContext context)
            {
                RequestContext request = DataContextManager.Current;
                HttpResponse res = context.Response;
                res.ContentType = "text/plain";
                res.Write("VALRELIO self-check" + Environment.NewLine);
                res.Write("Runtime started: " + RuntimeManager.IsStarted + Environment.NewLine);
                res.Write("Server port: " + VALRELIOApplicationManager.ServerPort + Environment.NewLine);
                res.Write("Module folder: " + BusinessClassLoader.GetModuleRootPath() + Environment.NewLine);
                foreach (var module in BusinessClassLoader.Modules)
                {
                    res.Write("Module loaded: " + module.FullName + " from " + module.Location + Environment.NewLine);
                }
                res.Write("Shadow folder: " + BusinessClassLoader.ShadowToDirectory + Environment.NewLine);
                res.Write("Biz config folder: " + VALRELIOConfigurationManager.BizConfigDirectory + Environment.NewLine);
                res.Write("Log folder: " + VALRELIOLogManager.BaseLogPath + Environment.NewLine);
                if (request != null)
                {
                    res.Write("Request " + request.Sequence + " ClientLangID: " + request.ClientLangID + Environment.NewLine);
                    res.Write("Request " + request.Sequence + " BizComponentName: " + request.BizComponentName + Environment.NewLine);
                }
                res.Write(MethodCallPerformanceCounters.Report());
            }
        }
    }
}
