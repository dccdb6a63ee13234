// Stand-in for the VALRELIO runtime's data context: the current request's context, fresh per request.
using System;
using System.Globalization;
using System.Threading;
using System.Web;

namespace VALRELIO.Runtime.Common.Context
{
    public class RequestContext
    {
        public RequestContext(long sequence)
        {
            Sequence = sequence;
            ClientLangID = CultureInfo.CurrentCulture.LCID;
        }

        /// <summary>
        /// 请求序号
        /// </summary>
        public long Sequence { get; private set; }

        public int ClientLangID { get; set; }

        public string BizComponentName { get; set; }
    }

    public static class DataContextManager
    {
        private const string RequestContextKey = "$__VALRELIO_REQUEST_CONTEXT_$";
        private static long _requestSequence;

        [ThreadStatic]
        private static RequestContext _threadContext;

        [ThreadStatic]
        private static object _sessionContext;

        public static object SessionContext
        {
            get { return _sessionContext; }
            set { _sessionContext = value; }
        }

        /// <summary>
        /// 当前请求的上下文（有HttpContext时存在其中，否则按线程保存）
        /// </summary>
        public static RequestContext Current
        {
            get
            {
                HttpContext http = HttpContext.Current;
                return http != null ? (RequestContext)http.Items[RequestContextKey] : _threadContext;
            }
            private set
            {
                HttpContext http = HttpContext.Current;
                if (http != null)
                {
                    http.Items[RequestContextKey] = value;
                }
                else
                {
                    _threadContext = value;
                }
            }
        }

        public static void SetRequestSequence(long sequence)
        {
            _requestSequence = sequence;
        }

        public static void CreateNewEmptyRequestContext()
        {
            Current = new RequestContext(0);
        }

        public static RequestContext CreateNewRequestContext()
        {
            RequestContext context = new RequestContext(Interlocked.Increment(ref _requestSequence));
            Current = context;
            return context;
        }
    }
}
