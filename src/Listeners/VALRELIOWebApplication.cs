/*
 * Hosts the runtime inside an ASP.NET application. Application_Start records the server port,
 * initializes the application manager, prepares a fresh shadow-copy directory for business module
 * assemblies and starts the runtime manager unless thread-local mode is on. It then registers file
 * watchers that unload the app domain when module DLLs or business config files change. The
 * watcher is kept in application state under a fixed key so Application_End can dispose it before
 * stopping the runtime. Subclasses extend startup and shutdown through AfterApplicationStart and
 * OnApplicationStop.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Context;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.WebUI.Web;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.Core.EncryptionLocks;
using VALRELIO.Runtime.WebUI.Web.Invokers;
using VALRELIO.Runtime.WebUI.Web.Translators;
using VALRELIO.Runtime.WebUI.Web.Handlers;
using System.Web.SessionState;

namespace VALRELIO.Runtime.WebUI.Listeners
{
    public class VALRELIOWebApplication : HttpApplication
    {
        /// <summary>
        /// Application-state key under which the startup file watcher is stored and later looked up
        /// for disposal.
        /// </summary>
        private const string VALRELIO_RUNTIME_FILE_WATCHER = "$__VALRELIO_RUNTIME_FILE_WATCHER_$";

        private string _defaultWebAppPath = null;

        /// <summary>
        /// When set through the two-argument constructor, it replaces HttpRuntime.AppDomainAppId in
        /// naming the shadow-copy directory.
        /// </summary>
        private string _appDomainAppId;

        /// <summary>
        /// Created only when the hosting HttpApplication has no Application object; GetValue and
        /// SetValue prefer it whenever it is set.
        /// </summary>
        private HttpApplicationState _application;

        /// <summary>
        /// Runs once per app domain, before any instance is constructed, and seeds the request
        /// sequence with the current UTC tick count.
        /// </summary>
        static VALRELIOWebApplication()
        {
            DataContextManager.SetRequestSequence(DateTime.UtcNow.Ticks);
        }

        public VALRELIOWebApplication()
        {
        }

        /// <summary>
        /// Lets a host pass the web app path and app-domain id directly instead of relying on
        /// HttpRuntime.
        /// </summary>
        public VALRELIOWebApplication(string webAppPath, string appDomainAppId)
        {
            _defaultWebAppPath = webAppPath;
            _appDomainAppId = appDomainAppId;
        }

        void Application_Start(object sender, EventArgs e)
        {
            // Startup runs outside any normal request, so an empty request context is put in place
            // before the steps below run.
            DataContextManager.CreateNewEmptyRequestContext();
            if (this.Application == null)
            {
                // The true argument lets Activator use a non-public constructor; with this object,
                // SetValue can still record LastError and the watcher.
                _application = (HttpApplicationState)Activator.CreateInstance(typeof(HttpApplicationState), true); 
            }

            // A startup failure is stored under LastError and logged, and the finally stops the
            // runtime manager even if storing or logging throws; the exception is not rethrown.
            try
            {
                InternalStart();
            }
            catch (Exception ex)
            {
                try
                {
                    SetValue("LastError", ex);
                    IGTPLog  log = VALRELIOLogManager.GetLogger<VALRELIOWebApplication>();
                    log.WriteExceptionLog(ex);
                }
                finally
                {
                    RuntimeManager.Stop();
                }
            }
        }

        private void InternalStart()
        {
            // Order: the port is recorded first, the shadow directory is set before the runtime
            // starts, and the watchers are registered only after the runtime is running.
            BeforeApplicationStart();
            VALRELIOApplicationManager.Initialize();
            InitBusinessClassLoader();
            // In thread-local mode the runtime manager is not started here, which matches
            // Application_End also skipping the stop.
            if (!RuntimeResolver.ThreadLocalMode)
            {
                RuntimeManager.Start();
            }
            AfterRuntimeManagerStart();
            AfterApplicationStart();
        }

        private void BeforeApplicationStart()
        {
            int port;
            HttpContext context = HttpContext.Current;
            object value = null;
            try
            {
                value = context == null ? null : context.Request.ServerVariables["SERVER_PORT"];
            }
            catch (HttpException)
            {
                // IIS集成管道的Application_Start中没有请求
            }
            // Value stays null when there is no current context or the request access throws;
            // then, or when it is not an integer such as "abc", the port falls back to 8888.
            if (value == null || !(int.TryParse(value.ToString(), out port)))
            {
                port = 8888;
            }
            VALRELIOApplicationManager.ServerPort = port;
        }

        private void AfterRuntimeManagerStart()
        {
            VALRELIORuntimeFileWatcher watcher = new VALRELIORuntimeFileWatcher();
            // A change to any matching DLL under the module root unloads the app domain, so
            // ASP.NET restarts the application and loads the modules again.
            watcher.RegisterWatcher(BusinessClassLoader.GetModuleRootPath(), true, (path) =>
            {
                HttpRuntime.UnloadAppDomain();
            }, "*.dll");
            // Changes in the business config directory, with no file filter, also force an
            // app-domain restart.
            watcher.RegisterWatcher(VALRELIOConfigurationManager.BizConfigDirectory, false, (file) =>
            {
                HttpRuntime.UnloadAppDomain();
            }, null);
            // Stored so Application_End can find and dispose the watcher.
            SetValue(VALRELIO_RUNTIME_FILE_WATCHER, watcher);
        }

        private void InitBusinessClassLoader()
        {
            BusinessClassLoader.IsHostToAspNet = true;
            string appDomainAppId = _appDomainAppId ?? HttpRuntime.AppDomainAppId;
            // Example: app id "/LM/W3SVC/1/ROOT" with product code "P" gives the folder name
            // "_LM_W3SVC_1_ROOT$P".
            string dirName = appDomainAppId.Replace('/', '_') + "$" + VALRELIOConfigurationManager.ProductCode;
            string rootDir = Path.Combine(Path.GetTempPath(), dirName);
            // Folders left by earlier startups are removed; a failure such as a file still being
            // locked is ignored, and the new GUID subfolder below keeps this run apart from
            // anything left behind.
            if (Directory.Exists(rootDir))
            {
                try
                {
                    Directory.Delete(rootDir, true);
                }
                catch (Exception)
                {
                }
            }
            // Resulting layout: temp folder, then dirName, then the date as yyyy-MM-dd, then a
            // 32-digit hex GUID.
            string userDir = Path.Combine(rootDir, DateTime.Today.ToString("yyyy-MM-dd"), Guid.NewGuid().ToString("N"));
            // 业务模块程序集
            Directory.CreateDirectory(userDir);
            BusinessClassLoader.ShadowToDirectory = userDir;
        }

        /// <summary>
        /// Subclass hook, called as the last startup step and only if every earlier step succeeded.
        /// </summary>
        protected virtual void AfterApplicationStart()
        {
        }

        void Application_End(object sender, EventArgs e)
        {
            // Null when startup failed before the watcher was stored.
            VALRELIORuntimeFileWatcher watcher = (VALRELIORuntimeFileWatcher)GetValue(VALRELIO_RUNTIME_FILE_WATCHER);
            if (watcher != null)
            {
                watcher.Dispose();
            }
            // Stops only what InternalStart started; in thread-local mode the runtime manager was
            // never started.
            if (!RuntimeResolver.ThreadLocalMode)
            {
                RuntimeManager.Stop();
            }

            // Subclass hook, run after the watcher is disposed and the runtime stopped.
            OnApplicationStop();
        }

        protected virtual void OnApplicationStop()
        {
        }

        void Application_Error(object sender, EventArgs e)
        {
            // The error is logged but not cleared, so ASP.NET's own error handling still proceeds.
            Exception ex = Server.GetLastError();
            IGTPLog log = VALRELIOLogManager.GetLogger<VALRELIOWebApplication>();
            log.WriteExceptionLog(ex);
        }

        private object GetValue(string key)
        {
            // Uses the private state created in Application_Start when it exists, otherwise the
            // host's Application.
            HttpApplicationState app = _application ?? this.Application;
            return app[key];
        }

        private void SetValue(string key, object value)
        {
            HttpApplicationState app = _application ?? this.Application;
            app[key] = value;
        }
    }
}
