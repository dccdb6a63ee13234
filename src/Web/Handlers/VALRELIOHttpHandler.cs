/*
 * Base for the runtime's HTTP handlers: ASP.NET calls ProcessRequest, which passes the request and
 * response straight to the subclass's DoRequest.
 */
using System.Web;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Context;
using VALRELIO.Runtime.WebUI.Web.Invokers;
using VALRELIO.Runtime.WebUI.Direct;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.WebUI.Controllers;
using VALRELIO.Runtime.Core.EncryptionLocks;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using VALRELIO.Runtime.WebUI.Web.Translators;
using VALRELIO.Runtime.Diagnostics;
using System.Web.SessionState;

namespace VALRELIO.Runtime.WebUI.Web.Handlers
{
    public abstract class VALRELIOHttpHandler : IHttpHandler
    {
        protected abstract void DoRequest(HttpRequest req, HttpResponse res);

        #region IHttpHandler 成员

        /// <summary>
        /// Returning true lets ASP.NET reuse one instance for further requests, so per-request data
        /// belongs in locals, as the handlers here keep it.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        /// <summary>
        /// Implemented explicitly, so it is reached only through the IHttpHandler interface.
        /// </summary>
        void IHttpHandler.ProcessRequest(HttpContext context)
        {
            DoRequest(context.Request, context.Response);
        }

        #endregion
    }
}
