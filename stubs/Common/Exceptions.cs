// Stand-in for the VALRELIO runtime's exception classes: called members only.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace VALRELIO.Runtime.Common
{
    public class VALRELIOException : Exception
    {
        public VALRELIOException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }

        public string TypeName
        {
            get { return GetType().FullName; }
        }

        /// <summary>
        /// 去掉反射调用的包装，得到真正抛出的异常
        /// </summary>
        public static Exception GetNativeException(Exception ex)
        {
            while (ex is TargetInvocationException && ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            return ex;
        }
    }

    /// <summary>
    /// 由错误编码（如 000018$NOT_FOUND_UI_CONTROLLER）、前缀和参数组成消息的异常
    /// </summary>
    public abstract class VALRELIORuntimeException : VALRELIOException
    {
        private readonly string _errorCode;
        private readonly object[] _parameters;

        protected VALRELIORuntimeException(string errorCode, params object[] parameters)
            : this(null, errorCode, parameters)
        {
        }

        protected VALRELIORuntimeException(Exception innerException, string errorCode, params object[] parameters)
            : base(errorCode, innerException)
        {
            _errorCode = errorCode;
            _parameters = parameters;
        }

        protected abstract string ErrorCodePrefix { get; }

        public override string Message
        {
            get
            {
                string[] parts = (_errorCode ?? "").Split(new[] { '$' }, 2);
                string message = ErrorCodePrefix + "-" + parts[0] + (parts.Length > 1 ? " " + parts[1] : "");
                if (_parameters != null && _parameters.Length > 0)
                {
                    message += ": " + string.Join(", ", _parameters);
                }
                return message;
            }
        }
    }

    public class VALRELIOBizException : VALRELIOException
    {
        public VALRELIOBizException(string message)
            : base(message)
        {
        }
    }

    public class VALRELIOBatchException : VALRELIOException
    {
        private readonly List<VALRELIOException> _exceptions;

        public VALRELIOBatchException(string message, IEnumerable<VALRELIOException> exceptions)
            : base(message)
        {
            _exceptions = new List<VALRELIOException>(exceptions);
        }

        public IList<VALRELIOException> Exceptions
        {
            get { return _exceptions; }
        }

        public bool HasException()
        {
            return _exceptions.Count > 0;
        }
    }
}
