/*
 * Holds one sort key of a query: property name, direction and culture key, each a plain get/set
 * wrapper over a private field.
 */
namespace VALRELIO.Runtime.WebUI.Query
{
    [System.Diagnostics.DebuggerDisplay("propertyName: {propertyName}, isDesc: {isDesc}, cultureKey: {cultureKey}")]
    public class QueryOrder
    {
        private string propertyName;
        /// <summary>
        /// Defaults to false, so a new order sorts ascending unless IsDesc is set.
        /// </summary>
        private bool isDesc;
        private string cultureKey;
        /// <summary>
        /// 排序属性名称
        /// </summary>
        public string PropertyName
        {
            get { return propertyName; }
            set { propertyName = value; }
        }
        /// <summary>
        /// 是否降序排序
        /// </summary>
        public bool IsDesc
        {
            get { return isDesc; }
            set { isDesc = value; }
        }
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
