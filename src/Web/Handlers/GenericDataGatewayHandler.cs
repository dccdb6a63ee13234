/*
 * Parses an incoming request into a DirectRequest (controller, action, args) from a JSON or XML
 * POST body, form fields or the query string, and checks the module license for the controller. It
 * then picks an XML or JSON translator to match the body format, invokes the controller action and
 * serializes the resulting DirectResponse to the output stream. Two performance counters time the
 * whole response and the invocation alone, so their difference reflects serialization cost.
 * Subclasses can change the invoker through GetUIControllerInvoker, the output through DoResponse
 * and, for form and query input, the request object through CreateDirectRequest.
 */
namespace VALRELIO.Runtime.WebUI.Web.Handlers
{
    using VALRELIO.Runtime.Common;
    using VALRELIO.Runtime.Common.Logging;
    using VALRELIO.Runtime.Core.EncryptionLocks;
    using VALRELIO.Runtime.Diagnostics;
    using VALRELIO.Runtime.WebUI.Controllers;
    using VALRELIO.Runtime.WebUI.Direct;
    using VALRELIO.Runtime.WebUI.Web.Invokers;
    using VALRELIO.Runtime.WebUI.Web.Translators;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.IO;
    using System.Text;
    using System.Web;
    using System.Xml;

    public class GenericDataGatewayHandler : VALRELIOHttpHandler
    {
        private static readonly IGTPLog logger;
        /// <summary>
        /// Tags stored in DirectRequest.ContentType; only the xml tag changes the translator, and
        /// any other value, including null from form or query requests, gets JSON.
        /// </summary>
        private const string ContentType_Json = "json";
        private const string ContentType_Xml = "xml";
        /// <summary>
        /// Creates the logger and both counters once per app domain; the counter fields are
        /// declared at the end of the class.
        /// </summary>
        static GenericDataGatewayHandler()
        {
            logger = VALRELIOLogManager.GetLogger<GenericDataGatewayHandler>();
            _counters = new MethodCallPerformanceCounters("ProcessRequest#DataGateway");
            _countersWithoutSerialization = new MethodCallPerformanceCounters("ProcessRequestWithoutSer#DataGateway");
        }

        public GenericDataGatewayHandler()
        {
        }

        protected override void DoRequest(HttpRequest req, HttpResponse res)
        {
            Encoding encoding = req.ContentEncoding;
            // With buffering on, the whole response is assembled before anything is sent to the
            // client.
            res.BufferOutput = true;
            DirectRequest dr = GetDirectRequest(req);
            // The translator is chosen from the parsed request before the timed section begins.
            UIControllerInvoker invoker = GetUIControllerInvoker(dr);
            // This counter covers DoResponse as a whole, serialization included.
            _counters.InvokeAndModifyPerformanceCount(delegate
            {
                DoResponse(res, encoding, dr, invoker);
            });
        }

        protected virtual void DoResponse(HttpResponse res, Encoding encoding, DirectRequest dr, UIControllerInvoker invoker)
        {
            // This inner counter covers only the action call; TryInvokeUIAction turns failures
            // into an error response, so serialization below still runs.
            DirectResponse directResponse = _countersWithoutSerialization.InvokeAndModifyPerformanceCount<DirectResponse>(delegate
            {
                return invoker.TryInvokeUIAction(dr);
            }); 
            // The response is written in the request's content encoding.
            using (StreamWriter writer = new StreamWriter(res.OutputStream, encoding))
            {
                invoker.Serialize(directResponse, writer); 
            }
        }

        private UIControllerInvoker GetUIControllerInvoker(DirectRequest dr)
        {
            UIControllerInvoker uiControllerInvoker = GetUIControllerInvoker();
            this.InitParameterTranslator(uiControllerInvoker, dr);
            return uiControllerInvoker;
        }

        protected virtual UIControllerInvoker GetUIControllerInvoker()
        {
            return new UIControllerInvoker();
        }

        private void InitParameterTranslator(UIControllerInvoker invoker, DirectRequest req)
        {
            if (req.ContentType == ContentType_Xml)
            {
                invoker.Translator = new XmlTranslator(invoker);
                return;
            }
            invoker.Translator = new JsonTranslator(invoker);
        }

        public DirectRequest GetDirectRequest(HttpRequest req)
        {
            string contentType = req.ContentType;
            DirectRequest request = null;
            // The method check ignores case. Only a POST looks at its body: a content type
            // containing /json or /xml picks that parser, anything else, or no content type, falls
            // back to form fields. Every other verb reads the query string.
            if (string.Compare(req.HttpMethod, "POST", true) == 0)
            {
                if (contentType != null)
                {
                    if (contentType.Contains("/json"))
                    {
                        request = this.CreateDirectParameterByJson();
                    }
                    else if (contentType.Contains("/xml"))
                    {
                        request = this.CreateDirectParameterByXml();
                    }
                }
                if (request == null)
                {
                    request = this.CreateDirectParameterByForm();
                }
            }
            else
            {
                request = this.CreateDirectParameterByQuery();
            }
            // The license check runs on every path, using the controller name taken from the
            // request, before the request is handed back.
            ModuleLicenseManager.Verify(request.Controller);
            return request;
        }

        private DirectRequest CreateDirectParameterByXml()
        {
            // Reads the request from the current HttpContext rather than from a parameter.
            HttpRequest req = HttpContext.Current.Request;
            string content = null;
            try
            {
                Encoding encoding = req.ContentEncoding;
                using (StreamReader reader = new StreamReader(req.InputStream, encoding))
                {
                    DirectRequest request = new DirectRequest();
                    request.ContentType = ContentType_Xml;
                    content = reader.ReadToEnd();
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external entities and DTDs referenced by the body are not
                    // fetched.
                    doc.XmlResolver = null;
                    doc.LoadXml(content);
                    // The first element named Xml is used; if there is none, the indexer yields
                    // null and the next line throws, which ends in the catch below.
                    XmlNode xml = doc.GetElementsByTagName("Xml")[0];
                    XmlNodeList nodes = xml.ChildNodes;
                    // Children other than Controller, Action and Args are ignored; a repeated
                    // element overwrites the earlier one, and a repeated Args starts a new list.
                    foreach (XmlNode node in nodes)
                    {
                        if (node.Name == "Controller")
                        {
                            request.Controller = node.InnerText;
                        }
                        else if (node.Name == "Action")
                        {
                            request.Action = node.InnerText;
                        }
                        else if (node.Name == "Args")
                        {
                            request.Args = new ArrayList();
                            foreach (XmlNode argNode in node.ChildNodes)
                            {
                                // Arguments stay as raw XmlNode objects, left for the translator
                                // to convert.
                                request.Args.Add(argNode);
                            }
                        }
                    }
                    return request;
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether bad XML or a missing root, is logged with the raw body and
                // rethrown as a deserialize error carrying it; content is still null if reading
                // the stream failed.
                logger.WriteSystemLog(LogLevel.ERROR, "xml 反序列化出错,原始内容为:" + content);
                throw new VALRELIOWebException(ex, WebErrorCode.UNKNOWN_DESERIALIZE_ERROR, new object[] { content });
            }
        }

        private DirectRequest CreateDirectParameterByQuery()
        {
            HttpRequest req = HttpContext.Current.Request;
            NameValueCollection coll = req.QueryString;
            // Only the query and form paths go through CreateDirectRequest; the JSON and XML paths
            // build their request objects directly.
            DirectRequest dr = this.CreateDirectRequest(req); 
            return this.CreateDirectParameterFromCollection(dr, coll);
        }

        private DirectRequest CreateDirectParameterByForm()
        {
            HttpRequest req = HttpContext.Current.Request;
            NameValueCollection coll = req.Form;
            DirectRequest dr = this.CreateDirectRequest(req);
            return this.CreateDirectParameterFromCollection(dr, coll);
        }

        private DirectRequest CreateDirectParameterFromCollection(DirectRequest req, NameValueCollection coll)
        {
            string controller = coll["controller"];
            string action = coll["action"];
            string argJson = coll["args"];
            JArray args;
            try
            {
                // A missing args field leaves Args null rather than empty; malformed JSON, or JSON
                // that is not an array such as {"a":1}, throws and is reported as a parse failure.
                args = argJson == null ? null : JArray.Parse(argJson);
            }
            catch (Exception e)
            {
                logger.WriteTraceLog(LogLevel.ERROR, "字符串转换成json类型失败");
                throw new VALRELIOWebException(e, DirectErrorCode.STRING_PARSE_JSON_FAILURE, new object[] { argJson });
            }
            req.Controller = controller;
            req.Action = action;
            req.Args = args;
            return req;
        }

        protected virtual DirectRequest CreateDirectRequest(HttpRequest request)
        {
            return new DirectRequest();
        }

        private DirectRequest CreateDirectParameterByJson()
        {
            HttpRequest request = HttpContext.Current.Request;
            string content = null;
            try
            {
                Encoding encoding = request.ContentEncoding;
                using (StreamReader reader = new StreamReader(request.InputStream, encoding))
                {
                    content = reader.ReadToEnd();
                    // A missing key yields null for action, controller or args; an args value that
                    // is an object rather than an array makes Value<JArray> throw, which lands in
                    // the catch.
                    JToken token = JToken.ReadFrom(new JsonTextReader(new StringReader(content)));
                    DirectRequest dr = new DirectRequest()
                    {
                        Action = token.Value<string>("action"),
                        Controller = token.Value<string>("controller"),
                        Args = token.Value<JArray>("args"),
                        ContentType = ContentType_Json
                    };
                    return dr;
                }
            }
            catch (Exception ex)
            {
                // The raw body is logged and carried in the exception, as for XML.
                logger.WriteSystemLog(LogLevel.ERROR, "json 反序列化出错,原始内容为:" + content);
                throw new VALRELIOWebException(ex, WebErrorCode.UNKNOWN_DESERIALIZE_ERROR, new object[] { content });
            }
        }

        /// <summary>
        /// Shared by every handler instance and thread; assigned in the static constructor.
        /// </summary>
        private static MethodCallPerformanceCounters _counters;
        private static MethodCallPerformanceCounters _countersWithoutSerialization;
    }
}
