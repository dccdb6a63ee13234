/*
 * Resolves a DirectRequest to a method on a UI controller and invokes it by reflection. The
 * controller comes from UIControllerFactory by name; the method must pass
 * DirectHelper.IsAllowedMethod, carry UIActionAttribute and match the action name; its arguments
 * are produced by the Translator, which the caller must set first. InvokeAction logs failures and
 * rethrows them with reflection wrapping removed. TryInvokeUIAction wraps the outcome in a
 * DirectResponse, either OK with the result or ERROR with exception details, and Serialize writes
 * it through the same Translator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Core.EncryptionLocks;
using VALRELIO.Runtime.WebUI.Controllers;
using VALRELIO.Runtime.WebUI.Direct;
using VALRELIO.Runtime.WebUI.Web.Handlers;
using VALRELIO.Runtime.WebUI.Web.Translators;
using Newtonsoft.Json.Linq;
using VALRELIO.Runtime.Diagnostics;
using System.Web;


namespace VALRELIO.Runtime.WebUI.Web.Invokers
{
    public class UIControllerInvoker
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<UIControllerInvoker>();
        /// <summary>
        /// InvokeAction and Serialize both use this without a null check, so it has to be set
        /// first.
        /// </summary>
        private ITranslator _translator ; 
        internal ITranslator Translator
        {
            get { return _translator; }
            set { _translator = value; }
        }

        public DirectResponse TryInvokeUIAction(DirectRequest dr)
        {
            object result = null;
            DirectResponse response = null;
            try
            {
                result = InvokeAction(dr);

                response = new DirectResponse();
                response.IsSuccess = true;
                response.StatusCode = "OK";
                response.ResultMsg = null;
                response.ResultDetailMsg = null;
                response.Data = result;
            }
            catch (VALRELIOException ex)
            {
                // Project exceptions keep their own message as the client-facing text.
                response = this.ProcessException(ex.Message, ex);
            }
            catch (Exception ex)
            {
                Exception e = ex;
                // A reflection wrapper is unwrapped so that a project exception inside it supplies
                // its own message.
                if (e is TargetInvocationException)
                {
                    e = VALRELIOException.GetNativeException(e);
                }

                if (e is VALRELIOException)
                {
                    response = this.ProcessException(e.Message, e);
                }
                else
                {
                    // 异常信息
                    string msg = string.Format("调用Web控制器方法时出错: [{0}.{1}]。", dr.Controller, dr.Action);
                    // Other exceptions get a generic message naming controller and action, while
                    // the detail text comes from the original exception object, which may still be
                    // the reflection wrapper.
                    response = this.ProcessException(msg, ex);
                } 
            }
            return response;
        }
        /// <summary>
        /// Builds an ERROR response. With an exception, ResultDetailMsg holds its full text and
        /// Data holds a one-element list of details, which nests one entry per child for a batch
        /// exception; with null, Data is left unset.
        /// </summary>
        internal DirectResponse ProcessException(string msg,Exception e)
        {
              DirectResponse response = new DirectResponse();
              response.IsSuccess = false;
              response.ResultMsg = msg;
              response.StatusCode = "ERROR";
              if (e != null)
              {
                    response.ResultDetailMsg = e.ToString();
                    IList<DirectResponse.ExceptionDetail> exceptions = new List<DirectResponse.ExceptionDetail>();
                    if(e is VALRELIOException)
                    {
                        DirectResponse.ExceptionDetail detail = new DirectResponse.ExceptionDetail();
                        detail.Type = (e as VALRELIOException).TypeName;
                        detail.Msg = msg;
                        detail.DetailMsg = e.ToString();
                        if(e is VALRELIOBatchException)
                        {
                             IList<VALRELIOException> childExceptions =  (e as VALRELIOBatchException).Exceptions;
                             if(childExceptions.Count > 0)
                             {
                                 DirectResponse.ExceptionDetail child_detail = null;
                                 foreach(VALRELIOException child in childExceptions)
                                 {
                                     child_detail = new DirectResponse.ExceptionDetail();
                                     child_detail.Type = child.TypeName;
                                     child_detail.Msg = child.Message;
                                     child_detail.DetailMsg = child.ToString();
                                     detail.Exceptions.Add(child_detail);
                                 }
                             }
                        }
                        exceptions.Add(detail);
                    }
                    else
                    {
                         // Exceptions outside the project hierarchy get an empty type name.
                         exceptions.Add(new DirectResponse.ExceptionDetail() { Type = "", Msg = msg, DetailMsg = e.ToString() });
                    }
                    response.Data = exceptions;
              }
              return response;
        }

        public object InvokeAction(DirectRequest dr)
        {
            // The controller is looked up before the try, so a failure inside the factory is
            // neither logged nor unwrapped here.
            object uiController = UIControllerFactory.GetUIController(dr.Controller);
            object result = null;
            try
            {
                result = PrivateInvokeAction(uiController, dr);
            }
            catch(Exception ex)
            {
                if (ex is TargetInvocationException)
                {
                    ex = VALRELIOException.GetNativeException(ex);
                }

                // Business exceptions are logged only as warnings; any other exception type falls
                // to the plain exception log at the end.
                if(ex is VALRELIOBizException)
                {
                     logger.WriteTraceLog(LogLevel.WARN, "调用UIController方法出错。UIControllerName: [" + dr.Controller + "] method: [" + dr.Action + "]exception:[" + ex.ToString() + "]");
                }
                else if(ex is VALRELIOBatchException)
                {
                    VALRELIOBatchException batchException = ex as VALRELIOBatchException;
                    logger.WriteExceptionLog(ex);
                    // A batch is logged once as a whole, then each child: business children as
                    // warnings, others as exception logs that also carry the batch.
                    if(batchException.HasException())
                    {
                        foreach(VALRELIOException childException in batchException.Exceptions)
                        {
                            if(childException is VALRELIOBizException)
                            {
                                 logger.WriteTraceLog(LogLevel.WARN, "批异常信息。exception:[" + childException.ToString() + "]");
                            }
                            else
                            {
                                 logger.WriteExceptionLog(batchException, "批异常信息。exception:[" + childException.ToString() + "]");
                            }
                        }
                    }  
                }
                else
                {
                   logger.WriteExceptionLog(ex); 
                }
                // The unwrapped exception is rethrown, so callers see the inner exception instead
                // of TargetInvocationException.
                throw (ex);
            }
            return result;
        }


        private object PrivateInvokeAction(object uiController, DirectRequest dr)
        {
            // The factory's null result is reported as a missing controller rather than failing
            // later on a null reference.
            if (uiController == null)
            {
                logger.WriteTraceLog(LogLevel.ERROR, "没有找到UI控制器【{" + dr.Controller + "}】，请检查对应的控制器类是否存在、Business特性是否匹配");
                throw new VALRELIOWebException(WebErrorCode.NOT_FOUND_UI_CONTROLLER, new object[] { dr.Controller });
            }
            string methodName = dr.Action;
            MethodInfo targetMethod = GetActionMethod(uiController, methodName);
            if (targetMethod == null)
            {
                logger.WriteTraceLog(LogLevel.ERROR, "在UI控制器中【{" + uiController.GetType().AssemblyQualifiedName + "}】没有相应的方法 【" + methodName + "】");
                throw new VALRELIOWebException(WebErrorCode.NOT_FOUND_UI_CONTROLLER_METHOD, new object[] { uiController.GetType().AssemblyQualifiedName, methodName });
            }
            // The translator maps the request's args onto the chosen method's parameters.
            object[] args = Translator.ConvertToMethodArgs(dr, targetMethod);
            // Only the reflective call itself is timed by this counter.
            return _counters.InvokeAndModifyPerformanceCount<object>(() => targetMethod.Invoke(uiController, args));
        }

        protected virtual MethodInfo GetActionMethod(object uiController, string methodName)
        {
            // Only public methods are examined; name matching is case-sensitive, and among
            // overloads the first allowed, attributed match in reflection's order wins.
            MethodInfo[] methods = uiController.GetType().GetMethods();
            MethodInfo targetMethod = null;
            foreach (MethodInfo methodInfo in methods)
            {
                MethodInfo method = methodInfo;
                if (DirectHelper.IsAllowedMethod(method))
                {
                    UIActionAttribute attr = (UIActionAttribute)Attribute.GetCustomAttribute(method, typeof(UIActionAttribute));

                    if (attr != null && method.Name.Equals(methodName))
                    {
                        targetMethod = method;
                        break;
                    }
                }
            }
            return targetMethod;
        }

        internal void Serialize(DirectResponse result, TextWriter writer)
        {
            // Output is built in memory first, with a 128 KB initial capacity, so a failure
            // partway through never leaves half a response on the writer.
            StringBuilder builder = new StringBuilder(1024 * 128);
            // The in-memory writer reports the real writer's encoding instead of its own default.
            StringWriterEx strWriter = new StringWriterEx(builder, writer.Encoding);
            try
            {
                Translator.Serialize(result, strWriter);
                writer.Write(builder.ToString());
            }
            catch (Exception error)
            {
                string msg = "序列化对象时出错";
                // The partial output is discarded and an error response serialized instead; if
                // that also throws a direct exception, the translator's fixed error string is
                // written, and any other exception propagates.
                result = this.ProcessException(msg, error);
                builder.Clear();
                try
                {
                    Translator.Serialize(result, strWriter);
                    writer.Write(builder.ToString());
                }
                catch (VALRELIODirectException)
                {
                    writer.Write(Translator.ErrorString);
                }
            }
            writer.Flush();
        }

        /// <summary>
        /// The base implementation returns null for every argument.
        /// </summary>
        internal virtual object ConvertToMethodArg(DirectRequest dr,Type argType, object jsonArg)
        {
            return null;
        }

        /// <summary>
        /// Overrides Encoding to return the one given, using the base value only when none was
        /// passed.
        /// </summary>
        private class StringWriterEx : StringWriter
        {
            private Encoding _encoding;

            public StringWriterEx(StringBuilder builder, Encoding encoding)
                : base(builder)
            {
                _encoding = encoding;
            }

            public override Encoding Encoding
            {
                get
                {
                    if (_encoding == null)
                    {
                        return base.Encoding;
                    }
                    return _encoding;
                }
            }
        }

        /// <summary>
        /// Shared by every invoker instance; used in PrivateInvokeAction.
        /// </summary>
        private static MethodCallPerformanceCounters _counters = new MethodCallPerformanceCounters("Invoke#UIController");
    }
}
