// Stand-in for the VALRELIO metadata engine: entity metadata built by reflection over the modules' entity classes.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Model.Enums;

namespace VALRELIO.Runtime.Metadata
{
    public interface IMetadataNameAware
    {
        string GetMetadataName();
    }
}

namespace VALRELIO.Runtime.Metadata.Model
{
    public enum BasicDataType
    {
        String,
        Boolean,
        Byte,
        Short,
        Int,
        Long,
        Guid,
        Function,
        DateTime,
        Enum,
        DataDictItem,
        Entity
    }

    public class DataType
    {
        private static readonly Type[] BasicTypes =
        {
            typeof(string), typeof(bool), typeof(byte), typeof(short), typeof(int), typeof(long), typeof(Guid), null, typeof(DateTime)
        };

        /// <summary>
        /// 由属性的CLR类型得到，集合取其元素类型
        /// </summary>
        public DataType(Type type)
        {
            IsCollection = type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type);
            if (IsCollection)
            {
                type = type.IsArray ? type.GetElementType() : type.GetInterfaces().Concat(new[] { type })
                    .First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IEnumerable<>)).GetGenericArguments()[0];
            }
            BasicRuntimeType = Nullable.GetUnderlyingType(type) ?? type;
            FullTypeName = BasicRuntimeType.FullName;
            if (BasicRuntimeType.IsEnum)
            {
                BasicType = BasicDataType.Enum;
            }
            else if (typeof(VALRELIOEntity).IsAssignableFrom(BasicRuntimeType))
            {
                BasicType = BasicDataType.Entity;
            }
            else if (BasicRuntimeType == typeof(DataDict))
            {
                BasicType = BasicDataType.DataDictItem;
            }
            else
            {
                int index = Array.IndexOf(BasicTypes, BasicRuntimeType);
                if (index < 0)
                {
                    throw new NotSupportedException("不支持的属性类型: " + type.FullName);
                }
                BasicType = (BasicDataType)index;
            }
        }

        public BasicDataType BasicType { get; private set; }

        public string FullTypeName { get; private set; }

        public Type BasicRuntimeType { get; private set; }

        public bool IsCollection { get; private set; }
    }

    public static class CollectionInfo
    {
        public static bool IsCollectionProperty(IPropertyInfo propertyInfo)
        {
            return propertyInfo.DataType.IsCollection;
        }
    }
}

namespace VALRELIO.Runtime.Metadata.Model.Entity
{
    public interface IEntityInfo
    {
        string FullName { get; }

        EntityKey EntityKey { get; }

        IPropertyInfo this[string name] { get; }

        IPropertyInfo[] GetAllProperties();
    }

    public interface IPropertyInfo
    {
        string Name { get; }

        DataType DataType { get; }
    }

    public interface ILinkPropertyInfo : IPropertyInfo
    {
        IEntityInfo OppositeEntity { get; }
    }
}

namespace VALRELIO.Runtime.Metadata.Model.Enums
{
    public interface IEnumInfo
    {
        /// <summary>
        /// 复合枚举（Flags）
        /// </summary>
        bool IsComposite { get; }
    }
}

namespace VALRELIO.Runtime.Metadata.Engine
{
    public static class MetadataEngineFactory
    {
        public static readonly MetadataEngine Engine = new MetadataEngine();
    }

    public class MetadataEngine
    {
        public T GetObject<T>(string name)
        {
            return (T)(object)new EntityInfo(GetEntityType(name));
        }

        /// <summary>
        /// 按实体名在业务模块中查找实体类
        /// </summary>
        public static Type GetEntityType(string entityName)
        {
            Type type = string.IsNullOrEmpty(entityName) ? null : BusinessClassLoader.FindType(entityName);
            if (type == null || !typeof(VALRELIOEntity).IsAssignableFrom(type) || type.IsAbstract)
            {
                throw new ArgumentException("业务模块中没有实体: " + entityName);
            }
            return type;
        }

        private class EntityInfo : IEntityInfo
        {
            private readonly Type _type;

            public EntityInfo(Type type)
            {
                _type = type;
            }

            public string FullName
            {
                get { return _type.FullName; }
            }

            public EntityKey EntityKey
            {
                get { return new EntityKey("ID", null); }
            }

            public IPropertyInfo this[string name]
            {
                get { return GetAllProperties().FirstOrDefault(p => p.Name == name); }
            }

            public IPropertyInfo[] GetAllProperties()
            {
                return _type.GetProperties().Select(p => typeof(VALRELIOEntity).IsAssignableFrom(p.PropertyType)
                    ? new LinkPropertyInfo(p) : new EntityPropertyInfo(p)).ToArray();
            }
        }

        private class EntityPropertyInfo : IPropertyInfo
        {
            private readonly PropertyInfo _property;

            public EntityPropertyInfo(PropertyInfo property)
            {
                _property = property;
            }

            public string Name
            {
                get { return _property.Name; }
            }

            public DataType DataType
            {
                get { return new DataType(_property.PropertyType); }
            }
        }

        private class LinkPropertyInfo : EntityPropertyInfo, ILinkPropertyInfo
        {
            private readonly Type _oppositeType;

            public LinkPropertyInfo(PropertyInfo property)
                : base(property)
            {
                _oppositeType = property.PropertyType;
            }

            public IEntityInfo OppositeEntity
            {
                get { return new EntityInfo(_oppositeType); }
            }
        }
    }

    public class MetadataHelper
    {
        public static readonly MetadataHelper Instance = new MetadataHelper();

        public IEnumInfo GetEnumInfo(string enumTypeName)
        {
            return new EnumInfo { IsComposite = BusinessClassLoader.FindType(enumTypeName).IsDefined(typeof(FlagsAttribute), false) };
        }

        private class EnumInfo : IEnumInfo
        {
            public bool IsComposite { get; set; }
        }
    }
}
