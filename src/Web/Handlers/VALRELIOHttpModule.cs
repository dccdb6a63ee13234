/*
 * Hooks into the ASP.NET request pipeline to set up and clear the per-request data context, write
 * a grouped trace log from start to end of each request, verify module licences before a handler
 * runs, and route the diagnostics report URL to its own handler. At BeginRequest it answers with
 * an error page and ends the response when the runtime is not started, except for paths under
 * /common/Diagnostics/. The trace group id passes from BeginRequest to EndRequest through
 * HttpContext.Items.
 */
using System;
using System.Web;
using VALRELIO.Runtime.Common.Context;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Diagnostics;
using VALRELIO.Runtime.Core.EncryptionLocks;
using VALRELIO.Runtime.WebUI.Direct;
using System.Globalization;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Metadata;

namespace VALRELIO.Runtime.WebUI.Web.Handlers
{
    public class VALRELIOHttpModule : IHttpModule
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<VALRELIOHttpModule>();
        public void Dispose()
        {
        }

        public void Init(HttpApplication context)
        { 
            // The handlers run in pipeline order, not in the order added here: BeginRequest, then
            // PostResolveRequestCache, then PreRequestHandlerExecute, then EndRequest. Error fires
            // on an unhandled exception.
            context.PreRequestHandlerExecute += OnPreRequestHandlerExecute;
            context.BeginRequest += OnBeginRequest;
            context.PostResolveRequestCache += OnPostResolveRequestCache;
            context.EndRequest += OnEndRequest;
            context.Error += OnError;
        }

        private void OnPostResolveRequestCache(object sender, EventArgs e)
        {
            var app = (HttpApplication)sender;
            // AbsolutePath excludes the query string, and the match ignores case but must
            // otherwise be exact, so a trailing slash or an extra segment is not matched.
            if (app.Request.Url.AbsolutePath.Equals(@"/common/Diagnostics/report.ashx", StringComparison.OrdinalIgnoreCase))
            {
                IHttpHandler handler = DiagnosticManager.GetDiagnosticReportHandler();
                // Remapping here replaces whatever handler the URL would map to. Because
                // BeginRequest lets diagnostics paths through, the report still opens when the
                // runtime did not start.
                app.Context.RemapHandler(handler);
            }
        }

        private void OnError(object sender, EventArgs e)
        {
            // Logs the URL together with the full text of the current context's exception at Error
            // level.
            string currentUrl = HttpContext.Current.Request.Url.OriginalString;
            logger.WriteTraceLog(LogLevel.Error, (m) =>
            {
                m(@"页面访问错误：" + currentUrl + Environment.NewLine + System.Web.HttpContext.Current.Error.ToString());
            });
        }

        private static long GetGroupLogId()
        {
            object value = System.Web.HttpContext.Current.Items["__GroupLogId"];
            // Returns -1 when no id was stored. The cast unboxes, so a value of another type
            // stored under this key would throw InvalidCastException.
            return value != null ? (long)value : -1;
        }

        private void OnBeginRequest(object sender, EventArgs e)
        {
            // An empty request context is created at the start of every request;
            // PreRequestHandlerExecute later calls CreateNewRequestContext.
            DataContextManager.CreateNewEmptyRequestContext();

            string currentUrl = HttpContext.Current.Request.Url.OriginalString;
            string referrerUrl = @"无";
            if(System.Web.HttpContext.Current.Request.UrlReferrer != null)
            {
                referrerUrl = System.Web.HttpContext.Current.Request.UrlReferrer.OriginalString;
            }

            // The returned id links this entry with the end entry written in OnEndRequest, which
            // is why it is kept in HttpContext.Items under __GroupLogId.
            long groupLogId = logger.BeginWriteTraceLog(LogLevel.Debug, (m) =>
            {
                m(@"页面访问: {0}{1}ReferrerURL: {2}", currentUrl, Environment.NewLine , referrerUrl);
            });

            HttpContext.Current.Items["__GroupLogId"] = groupLogId;

            // When the runtime is not started, any path outside /common/Diagnostics/ gets the
            // error page. For example, /COMMON/diagnostics/x passes because the check ignores
            // case, while /default.aspx is ended.
            if (!RuntimeManager.IsStarted)
            {
                string subPath = HttpContext.Current.Request.Url.AbsolutePath;
				// 诊断页面的访问必须保证有效性，因此不能进入下面的错误提示
                if (!subPath.StartsWith(@"/common/Diagnostics/", StringComparison.CurrentCultureIgnoreCase)) 
                {
                    HttpResponse response = HttpContext.Current.Response;
                    response.Clear();
                    response.Write(@"<div>运行期框架未能启动成功，详细信息请查看错误日志文件:</div><br />");
                    if (DiagnosticManager.ExistDiagnosticAssembly())
                    {
                        response.Write(@"<a href=""/common/Diagnostics/report.ashx"">打开应用程序自检页面</a><br />");
                    }
                    if (VALRELIOLogManager.BaseLogPath != null)
                    {
                        response.Write(VALRELIOLogManager.BaseLogPath);
                    }
                    else
                    {
                        response.Write(@"部署环境下日志文件位于[%BraletorDir%\GTP\log\下，非部署环境下日志位于Biz\log下<br />");
                    }
                    response.Flush();
                    // response.End stops this request's handler from running, and EndRequest still
                    // fires, so OnEndRequest closes the log group and resets SessionContext.
                    response.End();
                    return;
                }
            }

            // SessionContext is set to null both here and in OnEndRequest, so each request starts
            // and ends with it empty.
            DataContextManager.SessionContext = null;
        }

        private void OnEndRequest(object sender, EventArgs e)
        {
            DataContextManager.SessionContext = null;

            string currentUrl = HttpContext.Current.Request.Url.OriginalString;
            // The end entry reuses the group id from BeginRequest; -1 is passed when none was
            // stored.
            logger.EndWriteTraceLog(GetGroupLogId(), LogLevel.Debug, @"页面访问结束：" + currentUrl);
        }

        private void OnPreRequestHandlerExecute(object sender, EventArgs e)
        {
            HttpRequest request = HttpContext.Current.Request;
            // A modulecode in the query string takes priority and is the only thing verified when
            // present. Otherwise the handler's metadata name is verified if the handler implements
            // IMetadataNameAware, and when neither applies nothing is verified.
            string moduleCode = request.QueryString["modulecode"];
            if (!string.IsNullOrEmpty(moduleCode))
            {
                ModuleLicenseManager.Verify(moduleCode);
            }
            else
            {
                var handler = HttpContext.Current.Handler;
                if (handler is IMetadataNameAware)
                {
                    var metadataName = ((IMetadataNameAware) handler).GetMetadataName();
                    ModuleLicenseManager.Verify(metadataName);
                }
            }
            // The context is created after the licence checks, and the culture and module code are
            // then written into it.
            RequestContext requestContext = DataContextManager.CreateNewRequestContext();
            //获取请求参数中culture的值，细化到拉丁合众语言
            string culture = request.Params["culture"];
            //若culture不为空
            if (!string.IsNullOrEmpty(culture))
            {
                // request.Params also searches form fields, cookies and server variables, not only
                // the query string. When GetCulture returns null, ClientLangID is left unchanged.
                CultureInfo cultureInfo = SystemInfo.Instance.GetCulture(culture);
                //若该语言可用
                if (cultureInfo != null)
                {
                    //把当前请求设置为改语言
                    requestContext.ClientLangID = cultureInfo.LCID;
                }
            }
            //在请求中UI构件名称若不为空且不全部由空白字符组成
            if (!string.IsNullOrWhiteSpace(moduleCode))
            {
                //将请求中的BizComponentName修改为当前URL中的UI构件名称
                requestContext.BizComponentName = moduleCode;
            }
        }
    }
}
