/*
 * Exception type for the Direct remote-call layer. Its constructors forward an error code,
 * optional format parameters and an optional inner exception to VALRELIORuntimeException, and
 * ErrorCodePrefix reports the fixed prefix DIRECT.
 */
using System;

using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.WebUI.Direct
{
    public class VALRELIODirectException : VALRELIORuntimeException
    {
        private const string PREFIX = "DIRECT";

        /// <summary>
        /// Passes null as the parameters, as does the inner-exception overload without parameters.
        /// </summary>
        public VALRELIODirectException(string errorCode)
            : base(errorCode, null)
        {
        }

        public VALRELIODirectException(string errorCode, params object[] parameters)
            : base(errorCode, parameters)
        {

        }

        public VALRELIODirectException(Exception innerException, string errorCode)
            : base(innerException, errorCode, null)
        { 
        }

        public VALRELIODirectException(Exception innerException, string errorCode, params object[] parameters)
            : base(innerException, errorCode, parameters)
        {

        }

        protected override string ErrorCodePrefix
        {
            get { return PREFIX; }
        }
    }
}
