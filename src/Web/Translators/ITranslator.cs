using System.IO;
using System.Reflection;
using VALRELIO.Runtime.WebUI.Direct;

namespace VALRELIO.Runtime.WebUI.Web.Translators
{
    /// <summary>
    /// Format-specific conversion of request arguments to method arguments and of responses to
    /// text.
    /// </summary>
    interface ITranslator
    {
        /// <summary>
        /// 按照请求中的字段参数转换为方法的输入参数列表.
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="targetMethod"></param>
        /// <returns></returns>
        object[] ConvertToMethodArgs(DirectRequest dr, MethodInfo targetMethod);

        /// <summary>
        /// Unwraps a raw argument node to its plain value; the file upload invoker uses it to read
        /// field names.
        /// </summary>
        object GetNodeValue(object node);

        /// <summary>
        /// 序列化
        /// </summary>
        /// <param name="response"></param>
        /// <param name="writer"></param>
        void Serialize(DirectResponse response, TextWriter writer);

        /// <summary>
        /// Fixed text written when even the error response cannot be serialized; it must be valid
        /// in the translator's format.
        /// </summary>
        string ErrorString { get;}
    }
}
