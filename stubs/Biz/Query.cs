// Stand-in for the VALRELIO runtime's query model, evaluated in memory over entity objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.DataObject.Enums;

namespace VALRELIO.Runtime.Biz.Query
{
    public enum GroupFilterType
    {
        And,
        Or
    }

    public enum LogicOperator
    {
        AND,
        OR,
        NOT
    }

    public enum MatchMode
    {
        Anywhere,
        Start,
        End
    }

    public enum OperatorType
    {
        Equal,
        NotEqual,
        Greater,
        GreaterEqual,
        Less,
        LessEqual,
        IsNull,
        Like,
        In,
        AllIn,
        AllAnyIn
    }

    public class Filter
    {
        /// <summary>
        /// 括号开始的占位
        /// </summary>
        public static readonly Filter PlaceHolder = new Filter(null);

        /// <summary>
        /// 被忽略的过滤条件
        /// </summary>
        public static readonly Filter Skip = new Filter(null);

        private readonly Func<object, bool> _match;

        private Filter(Func<object, bool> match)
        {
            _match = match;
        }

        internal bool Matches(object entity)
        {
            return _match(entity);
        }

        public static Filter New(string propertyName, OperatorType op, object value, string cultureKey = null)
        {
            return new Filter(entity => Test(GetValue(entity, propertyName), op, value));
        }

        public static Filter Equal(string propertyName, object value)
        {
            return New(propertyName, OperatorType.Equal, value);
        }

        public static Filter IsNull(string propertyName)
        {
            return New(propertyName, OperatorType.IsNull, null);
        }

        /// <summary>
        /// 复合枚举包含该值
        /// </summary>
        public static Filter Contains(string propertyName, VALRELIOEnum value, string cultureKey = null)
        {
            return new Filter(entity =>
            {
                Enum actual = GetValue(entity, propertyName) as Enum;
                return actual != null && actual.HasFlag(value.Value);
            });
        }

        public static Filter Raw(string sql, bool isNative)
        {
            return new Filter(entity =>
            {
                throw new NotSupportedException("SQL过滤条件不能在内存数据中执行: " + sql);
            });
        }

        public static Filter Group(GroupFilterType type, params Filter[] filters)
        {
            return new Filter(entity => type == GroupFilterType.And ? filters.All(f => f.Matches(entity)) : filters.Any(f => f.Matches(entity)));
        }

        public static string PrepareLikePattern(string value, MatchMode mode)
        {
            return (mode == MatchMode.Start ? "" : "%") + value + (mode == MatchMode.End ? "" : "%");
        }

        public static Filter operator &(Filter left, Filter right)
        {
            return new Filter(entity => left.Matches(entity) && right.Matches(entity));
        }

        public static Filter operator |(Filter left, Filter right)
        {
            return left == null ? right : new Filter(entity => left.Matches(entity) || right.Matches(entity));
        }

        public static Filter operator !(Filter filter)
        {
            return new Filter(entity => !filter.Matches(entity));
        }

        internal static object GetValue(object entity, string propertyName)
        {
            var property = entity.GetType().GetProperty(propertyName);
            if (property == null)
            {
                throw new ArgumentException("实体" + entity.GetType().FullName + "中没有属性: " + propertyName);
            }
            return property.GetValue(entity);
        }

        private static bool Test(object actual, OperatorType op, object expected)
        {
            switch (op)
            {
                case OperatorType.IsNull:
                    return actual == null;
                case OperatorType.Equal:
                    return Compare(actual, expected) == 0;
                case OperatorType.NotEqual:
                    return Compare(actual, expected) != 0;
                case OperatorType.Like:
                    string pattern = "^" + Regex.Escape((string)expected).Replace("%", ".*").Replace("_", ".") + "$";
                    return actual != null && Regex.IsMatch(actual.ToString(), pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                case OperatorType.In:
                    return ((IEnumerable)expected).Cast<object>().Any(e => Compare(actual, e) == 0);
                case OperatorType.AllIn:
                case OperatorType.AllAnyIn:
                    var items = ((IEnumerable)actual ?? new object[0]).Cast<object>();
                    Func<object, bool> contained = e => items.Any(a => Compare(a, e) == 0);
                    var values = ((IEnumerable)expected).Cast<object>();
                    return op == OperatorType.AllIn ? values.All(contained) : values.Any(contained);
            }
            if (actual == null || expected == null)
            {
                return false;
            }
            int c = Compare(actual, expected);
            switch (op)
            {
                case OperatorType.Greater:
                    return c > 0;
                case OperatorType.GreaterEqual:
                    return c >= 0;
                case OperatorType.Less:
                    return c < 0;
                default:
                    return c <= 0;
            }
        }

        /// <summary>
        /// 比较属性值与过滤值：关联实体按键，枚举按值，字典项按键；过滤值转换为属性值的类型，null最小
        /// </summary>
        internal static int Compare(object actual, object expected)
        {
            actual = Normalize(actual);
            expected = Normalize(expected);
            if (actual == null || expected == null)
            {
                return (actual == null ? 0 : 1) - (expected == null ? 0 : 1);
            }
            if (actual.GetType() != expected.GetType())
            {
                expected = actual is Enum ? Enum.Parse(actual.GetType(), expected.ToString())
                    : Convert.ChangeType(expected, actual.GetType(), CultureInfo.InvariantCulture);
            }
            return Comparer.Default.Compare(actual, expected);
        }

        private static object Normalize(object value)
        {
            if (value is VALRELIOEntity)
            {
                return ((VALRELIOEntity)value).ID;
            }
            if (value is VALRELIOEnum)
            {
                return ((VALRELIOEnum)value).Value;
            }
            return value is DataDict ? ((DataDict)value).Key : value;
        }
    }

    public abstract class PartialFilter
    {
        public abstract Filter ToFilter(string propertyName);
    }

    public class PropertySort
    {
        public string PropertyName { get; private set; }

        public bool IsDesc { get; private set; }

        public static PropertySort New(string propertyName, bool isDesc, string cultureKey)
        {
            return new PropertySort { PropertyName = propertyName, IsDesc = isDesc };
        }
    }

    public class Property
    {
        public string Name { get; private set; }

        public string RelationPath { get; private set; }

        public static Property New(string name, string relationPath, bool isSelected)
        {
            return new Property { Name = name, RelationPath = relationPath };
        }
    }

    public class KeyCriteria
    {
        public long Value { get; private set; }

        public static explicit operator KeyCriteria(long key)
        {
            return new KeyCriteria { Value = key };
        }
    }

    public class Criteria
    {
        private readonly List<PropertySort> _sorts = new List<PropertySort>();

        public Filter Filter { get; private set; }

        public int MaxResultCount { get; set; }

        public Criteria SetFilter(Filter filter)
        {
            Filter = filter;
            return this;
        }

        public void AddSorts(params PropertySort[] sorts)
        {
            _sorts.AddRange(sorts);
        }

        /// <summary>
        /// 内存数据总是返回整个实体，不按属性投影
        /// </summary>
        public void AddProperty(params Property[] properties)
        {
        }

        /// <summary>
        /// 过滤、排序并截取最大结果数
        /// </summary>
        internal List<object> Apply(IEnumerable<object> entities)
        {
            IEnumerable<object> result = Filter == null ? entities : entities.Where(Filter.Matches);
            IComparer<object> comparer = Comparer<object>.Create(Filter.Compare);
            foreach (PropertySort sort in _sorts.AsEnumerable().Reverse())
            {
                string name = sort.PropertyName;
                result = sort.IsDesc ? result.OrderByDescending(e => Filter.GetValue(e, name), comparer)
                    : result.OrderBy(e => Filter.GetValue(e, name), comparer);
            }
            return (MaxResultCount > 0 ? result.Take(MaxResultCount) : result).ToList();
        }
    }
}
