// Stand-in for the VALRELIO runtime's data objects: entities are CLR classes of the business modules, key `long ID`.
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRELIO.Runtime.DataObject.Entity
{
    public interface IEntity
    {
    }

    public abstract class VALRELIOEntity : IEntity
    {
        public long ID { get; set; }

        /// <summary>
        /// 实体名，即实体类的全名
        /// </summary>
        public string GetTypeName()
        {
            return GetType().FullName;
        }

        public EntityKey GetEntityKey()
        {
            return new EntityKey("ID", ID);
        }
    }

    public class EntityKey
    {
        public EntityKey(string propertyName, object value)
        {
            PropertyName = propertyName;
            Value = value;
        }

        public string PropertyName { get; private set; }

        public object Value { get; private set; }
    }
}

namespace VALRELIO.Runtime.DataObject.Enums
{
    /// <summary>
    /// 实体枚举属性的一个值（实体中的枚举属性是CLR枚举，带Flags的为复合枚举）
    /// </summary>
    public class VALRELIOEnum
    {
        public VALRELIOEnum(Enum value)
        {
            Value = value;
        }

        public Enum Value { get; private set; }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    public static class EnumFactory
    {
        /// <summary>
        /// 按逗号分隔的名称或数值解析，不能解析的值被忽略
        /// </summary>
        public static VALRELIOEnum[] ParseBasicEnums(string enumTypeName, string rawValue)
        {
            Type type = Core.Loaders.BusinessClassLoader.FindType(enumTypeName);
            List<VALRELIOEnum> values = new List<VALRELIOEnum>();
            foreach (string item in rawValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    values.Add(new VALRELIOEnum((Enum)Enum.Parse(type, item.Trim(), true)));
                }
                catch (ArgumentException)
                {
                }
            }
            return values.ToArray();
        }

        public static List<VALRELIOEnum> ParseList(string enumTypeName, string rawValue)
        {
            return ParseBasicEnums(enumTypeName, rawValue).ToList();
        }
    }
}

namespace VALRELIO.Runtime.DataObject
{
    /// <summary>
    /// 数据字典项，按键比较
    /// </summary>
    public class DataDict
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public static DataDict ValueOf(string key, string value = null)
        {
            return new DataDict { Key = key, Value = value };
        }
    }

    public class DataDictList : List<DataDict>
    {
    }

    public class StringList : List<string>
    {
        public static StringList ValueOf(string value)
        {
            StringList list = new StringList();
            list.AddRange(value.Split(','));
            return list;
        }
    }
}
