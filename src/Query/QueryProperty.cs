/*
 * Plain holder that pairs a property name with a relation path for query definitions; it has no
 * behaviour of its own.
 */
namespace VALRELIO.Runtime.WebUI.Query
{
    /// <summary>
    /// 定义查询结构实体属性
    /// </summary>
    public class QueryProperty
    {
        private string name;
        private string relationPath;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string RelationPath
        {
            get { return relationPath; }
            set { relationPath = value; }
        }
    }
}
