/*
 * Holds one filter condition of a query: property name, operator, value, value type, a skip value
 * and a culture key. Each property is a plain read/write wrapper over a private field. Only Op has
 * a non-null default, and only SkipValue changes what it returns.
 */
using System;

namespace VALRELIO.Runtime.WebUI.Query
{
    /// <summary>
    /// The debugger display names the private fields, so renaming a field without updating this
    /// string breaks the display text.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("type: {type}, propertyName: {propertyName}, op: {op}, value: {value}, skipValue: {skipValue}, cultureKey: {cultureKey}")]
    public class QueryFilter
    {
        private string type;
        private string propertyName;
        private string value;
        /// <summary>
        /// 当执行Between时为对象1，格式为[[Type]]Value或^Method(properties)
        /// </summary>
        public string PropertyName
        {
            get { return propertyName; }
            set { propertyName = value; }
        }

        public string Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        /// <summary>
        /// A new filter compares for equality unless Op is set.
        /// </summary>
        private OpType op = OpType.Eq;

        public OpType Op
        {
            get { return op; }
            set { op = value; }
        }

        private string skipValue = null;

        //当执行JQuery.Extend对匿名类时，value如果为""，则，对象不会写入属性skipValue
        public string SkipValue
        {
            // A null skip value reads as an empty string, so this getter never returns null, and
            // setting null or "" reads back the same way.
            get { return skipValue == null ? "" : skipValue; }
            set { skipValue = value; }

        }

        /// <summary>
        /// 过滤值类型
        /// </summary>
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        private string cultureKey;
        /// <summary>
        /// 多缓存语言键
        /// </summary>
        public string CultureKey
        {
            get { return cultureKey; }
            set { cultureKey = value; }
        }
    }
}
