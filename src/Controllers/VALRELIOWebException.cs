using System;

using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.WebUI.Controllers
{
    /// <summary>
    /// Web层合法的错误编码定义。
    /// </summary>
    public class VALRELIOWebException : VALRELIORuntimeException
    {
        /// <summary>
        /// “WEB”
        /// </summary>
        private const string PREFIX = "WEB";

        /// <summary>
        /// 创建一个新的实例。
        /// </summary>
        /// <param name="errorCode">错误编码，如果该编码已经注册了错误描述，那么错误的描述信息应该格式化为:
        /// xxx{0}-{1}
        /// 用{0}..{n}作为错误信息中携带参数的占位符，如果codeKey或param为空串，或者为null,那么错误信息将取errorCode.
        /// </param>
        public VALRELIOWebException(String errorCode)
            : base(errorCode, null)
        {
        }

        /// <summary>
        /// 创建一个新的实例。
        /// </summary>
        /// <param name="errorCode">错误编码，如果该编码已经注册了错误描述，那么错误的描述信息应该格式化为:
        /// xxx$errorMessage{0}-{1}
        /// 用{0}..{n}作为错误信息中携带参数的占位符，如果codeKey或param为空串，或者为null,那么错误信息将取errorCode.
        /// 在该案列中编码值为123456的错误信息格式化为:"错误$这是一个错误描述{0}-{1}"
        /// </param>
        public VALRELIOWebException(String errorCode, params object[] parameters)
            :
            base(errorCode, parameters)
        {
        }

        /// <summary>
        /// 创建一个新的实例。
        /// </summary>
        /// <param name="errorCode">错误编码，如果该编码已经注册了错误描述，那么错误的描述信息应该格式化为:
        /// xxx{0}-{1}
        /// 用{0}..{n}作为错误信息中携带参数的占位符，如果codeKey或param为空串，或者为null,那么错误信息将取errorCode.
        /// </param>
        public VALRELIOWebException(Exception innerException, String errorCode)
            :base(innerException, errorCode, null)
        {
        }

        /// <summary>
        /// 创建一个新的实例。
        /// </summary>
        /// <param name="errorCode">错误编码，如果该编码已经注册了错误描述，那么错误的描述信息应该格式化为:
        /// xxx$errorMessage{0}-{1}
        /// 用{0}..{n}作为错误信息中携带参数的占位符，如果codeKey或param为空串，或者为null,那么错误信息将取errorCode.
        /// 在该案列中编码值为123456的错误信息格式化为:"错误$这是一个错误描述{0}-{1}"
        /// </param>
        public VALRELIOWebException(Exception innerException, String errorCode, params object[] parameters)
            : base(innerException, errorCode, parameters)
        {
        }

        /// <summary>
        /// 获取错误编码的前缀相当于命名空间，"WEB".
        /// </summary>
        protected override string ErrorCodePrefix
        {
            get
            {
                // A constant rather than per-instance state, so all four constructors report the
                // same prefix whatever errorCode, parameters or innerException they receive.
                return PREFIX;
            }
        }
    }
}
