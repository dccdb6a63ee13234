/*
 * Result envelope for a remote call. It holds a success flag, a status code, a message and a
 * detail message, and a data payload. ExceptionDetail describes an error and its inner errors as a
 * tree.
 */
using System;
using System.Collections.Generic;

using VALRELIO.Runtime.Biz.Service;
using System.Collections;


namespace VALRELIO.Runtime.WebUI.Direct
{
    /// <summary>
    /// 响应结果转换类
    /// </summary>
    public class DirectResponse
    {
        private bool _success;

        private string resultMsg;
        private string resultDetailMsg;

        private string statusCode;

        /// <summary>
        /// Payload of any type, returned to the caller as is.
        /// </summary>
        private Object data;

        /// <summary>
        /// Lower-case alias of IsSuccess over the same _success field, so setting either one
        /// changes both.
        /// </summary>
        public bool success
        {
            get
            {
                return IsSuccess;
            }
            set
            {
                IsSuccess = value;
            }
        }

        public bool IsSuccess
        {
            get { return _success; }
            set { _success = value; }
        }

        public string StatusCode
        {
            get { return statusCode; }
            set { statusCode = value; }
        }

        /// <summary>
        /// 异常时结果消息,正常时成功消息
        /// </summary>
        public string ResultMsg
        {
            get { return resultMsg; }
            set { resultMsg = value; }
        }

        /// <summary>
        /// 异常时详细消息
        /// </summary>
        public string ResultDetailMsg
        {
            get { return resultDetailMsg; }
            set { resultDetailMsg = value; }
        }

        public object Data
        {
            get { return data; }
            set { data = value; }
        }

        #region class ExceptionDetail
        /// <summary>
        /// Each detail holds a type name and two messages, plus a list of child details for inner
        /// exceptions. The list is created in the constructor and has no setter, so it is never
        /// null.
        /// </summary>
        public class ExceptionDetail
        {
            private string type;
            private string msg;
            private string detailMsg;
            private IList<ExceptionDetail> _innerExpList;

            public ExceptionDetail()
            {
                _innerExpList = new List<ExceptionDetail>();
            }

            public string Type
            {
                get { return type; }
                set { type = value; }
            }

            public string Msg
            {
                get { return msg; }
                set { msg = value; }
            }

            public string DetailMsg
            {
                get { return detailMsg; }
                set { detailMsg = value; }
            }


            ///<summary>
            /// 内部异常
            /// </summary>
            public IList<ExceptionDetail> Exceptions
            {
                get { return _innerExpList; }
            }

        }
        #endregion

    }
}
