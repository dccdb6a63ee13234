/*
 * Parameter-only attribute that tags a method parameter with an entity name. The public field and
 * the EntityName property read and write the same value.
 */
using System;

namespace VALRELIO.Runtime.WebUI.Direct
{
    /// <summary>
    /// 实体名属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class EntityNameAttribute:Attribute
    {
        public string entityName;

        public string EntityName
        {
            get { return entityName; }
            set { entityName = value; }
        }

        public EntityNameAttribute(string entityName)
        {
            this.entityName = entityName;
        }
    }
}
