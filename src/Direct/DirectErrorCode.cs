/*
 * Error code constants, each made of a six-digit number, a dollar sign and the constant's own
 * name.
 */
namespace VALRELIO.Runtime.WebUI.Direct
{
    public static class DirectErrorCode
    {
        /// <summary>
        /// json反序列化失败
        /// </summary>
        public const string JSON_DESERIALIZE_FAILURE = @"000001$JSON_DESERIALIZE_FAILURE";

        /// <summary>
        /// 未提供实体名称特性
        /// </summary>
        public const string NOT_FOUNDENTITYNAME_ATTRIBUTE = @"000002$NOT_FOUNDENTITYNAME_ATTRIBUTE";

        /// <summary>
        /// json序列化失败
        /// </summary>
        public const string JSON_SERIALIZE_FAILURE = @"000003$JSON_SERIALIZE_FAILURE";

        /// <summary>
        /// The numbers 000001 to 000003 also appear in WebErrorCode, so the number alone does not
        /// identify a code across both classes.
        /// </summary>
        public const string XML_DESERIALIZE_FAILURE = @"000004$XML_DESERIALIZE_FAILURE";

        public const string STRING_PARSE_JSON_FAILURE = @"000005$STRING_PARSE_JSON_FAILURE";
    }
}
