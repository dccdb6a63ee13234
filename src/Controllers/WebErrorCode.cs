namespace VALRELIO.Runtime.WebUI.Controllers
{
    /// <summary>
    /// 错误码范围：000001-999999
    /// </summary>
    public static class WebErrorCode
    {
        /// <summary>
        /// 无效的过滤属性名称
        /// </summary>
        public const string INVALID_FILTER_PROPERTY_NAME = @"000001$INVALID_FILTER_PROPERTY_NAME";

        /// <summary>
        /// 转换失败
        /// </summary>
        public const string CONVERT_FAILURE = @"000002$CONVERT_FAILURE";

        /// <summary>
        /// 未找到UI控制器方法
        /// </summary>
        public const string NOT_FOUND_UI_CONTROLLER_METHOD = @"000009$NOT_FOUND_UI_CONTROLLER_METHOD";

        /// <summary>
        /// UI控制器未知错误【调用caller方法失败】
        /// </summary>
        public const string UNKNOWN_UI_CONTROLLER_ERROR = @"000010$UNKNOWN_UI_CONTROLLER_ERROR";

        /// <summary>
        /// UI控制器参数数量不匹配
        /// </summary>
        public const string UI_CONTROLLER_ARGUMENT_NOT_MATCH = @"000011$UI_CONTROLLER_ARGUMENT_NOT_MATCH";

        /// <summary>
        /// 获取实体服务失败
        /// </summary>
        public const string GET_ENTITY_SERVICE_FAILURE = @"000012$GET_ENTITY_SERVICE_FAILURE";

        /// <summary>
        /// 获取UI控制器失败
        /// </summary>
        public const string GET_UI_CONTROLLER_FAILURE = @"000013$GET_UI_CONTROLLER_FAILURE";

        /// <summary>
        /// JSON反序列化未知失败
        /// </summary>
        public const string UNKNOWN_DESERIALIZE_ERROR = @"000014$UNKNOWN_DESERIALIZE_ERROR";

        /// <summary>
        /// UI控制器参数转换失败
        /// </summary>
        public const string UI_CONTROLLER_ARGUMENT_CONVERT_FAILURE = @"000015$UI_CONTROLLER_ARGUMENT_CONVERT_FAILURE";

        /// <summary>
        /// 运算符不允许超过一个
        /// </summary>
        public const string OPERATOR_NOT_ALLOW_MORE_THAN_ONE = @"000016$OPERATOR_NOT_ALLOW_MORE_THAN_ONE";

        /// <summary>
        /// UI控制器返回转换失败
        /// </summary>
        public const string UI_CONTROLLER_RETURN_CONVERT_FAILURE = @"000017$UI_CONTROLLER_RETURN_CONVERT_FAILURE";

        /// <summary>
        /// 未找到已注册的UIController
        /// </summary>
        public const string NOT_FOUND_UI_CONTROLLER = @"000018$NOT_FOUND_UI_CONTROLLER";
    }
}
