/*
 * Turns a QueryPlan into a Criteria. Sort orders and selected properties are copied one by one,
 * and the result cap is copied as is. The filter list is a flat stream of brace-start, filter,
 * operator and brace-end tokens, and it is folded into one Filter tree using two stacks that the
 * Process methods share. The filters stack holds built filters, Skip results and PlaceHolder
 * markers for open braces. The operators stack holds pending LogicOperator and group-type values.
 * Each plain filter's string value is converted according to its property's metadata data type,
 * then normalized for its operator before Filter.New builds it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using VALRELIO.Runtime.Biz.Query;
using VALRELIO.Runtime.Metadata.Engine;

using VALRELIO.Runtime.Scripts;

using VALRELIO.Runtime.WebUI.Controllers;
using VALRELIO.Runtime.WebUI.Query;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Enums;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Enums;

namespace VALRELIO.Runtime.WebUI.Controllers
{
    public class CriteriaBuilder
    {
        /// <summary>
        /// The stacks are created only here and are never cleared, so a second ToCriteria call on
        /// the same instance starts from whatever the previous run left on them.
        /// </summary>
        public CriteriaBuilder(QueryPlan queryPlan)
        {
            this.queryPlan = queryPlan;
            filters = new Stack<Filter>();
            operators = new Stack<Object>();
        }

        /// <summary>
        /// GetFilter yields null when there are no filter tokens or when they do not reduce to
        /// exactly one filter, and that null is passed straight to SetFilter.
        /// </summary>
        public Criteria ToCriteria()
        {
            Criteria criteria = new Criteria();

            criteria.SetFilter(GetFilter());

            criteria.AddSorts(GetSorts());

            criteria.AddProperty(GetProperties());

            criteria.MaxResultCount = queryPlan.MaxResultCount;

            return criteria;
        }
        /// <summary>
        /// Maps each QueryOrder to a PropertySort at the same index, so sort priority follows the
        /// plan's list order. A null or empty list gives an empty array rather than null.
        /// </summary>
        PropertySort[] GetSorts()
        {
            PropertySort[] sorts = new PropertySort[0];
            List<QueryOrder> orders = queryPlan.Orders;

            if (orders != null)
            {
                int sortCount = orders.Count;
                if (sortCount > 0)
                {
                    sorts = new PropertySort[sortCount];
                    for (int i = 0; i < sortCount; i++)
                    {
                        QueryOrder order = orders[i];
                        PropertySort sort = PropertySort.New(order.PropertyName, order.IsDesc, order.CultureKey);
                        sorts[i] = sort;
                    }
                }
            }
            return sorts;
        }
        /// <summary>
        /// Uses the same one-to-one mapping as GetSorts for the selected properties, passing each
        /// name, relation path and true to Property.New. A missing or empty list gives an empty
        /// array.
        /// </summary>
        public Property[] GetProperties()
        {

            List<QueryProperty> queryProperties = queryPlan.Properties;

            if (queryProperties != null && queryProperties.Count > 0)
            {
                int propertyCount = queryProperties.Count;
                Property[] properties = new Property[queryProperties.Count];
                for (int i = 0; i < propertyCount; i++)
                {
                    QueryProperty queryProperty = queryProperties[i];
                    Property property = Property.New(queryProperty.Name, queryProperty.RelationPath, true);
                    properties[i] = property;
                }
                return properties;
            }

            return new Property[0];
        }

        /// <summary>
        /// Reduces the stacks when a closing brace arrives, looping until a stop condition. If a
        /// group type is pending, it is popped, filters are popped back to the matching
        /// PlaceHolder, and what remains is wrapped. Otherwise the top filter is popped and one of
        /// three things happens: a bare PlaceHolder beneath it is removed, a pending NOT is
        /// applied, or a deferred OR or AND is folded with the filter below. The loop stops when
        /// the stack bottoms out or no logic operator is pending.
        /// </summary>
        void ProcessBraceEnd()
        {
            // Set once a group has been closed in this call. A second group type met afterwards
            // ends the loop, and a PlaceHolder met afterwards is no longer stripped as a plain
            // brace.
            bool firstGroupFilter = false;
            bool continueProcess = true;

            // Example: the tokens BraceStart with an empty value, a, AND, b, OR, c, BraceEnd leave
            // filters [PlaceHolder, a&b, c] and operators [OR]. The first pass folds these into
            // (a&b)|c, the second drops the PlaceHolder, and the third finds nothing below and
            // stops.
            while (continueProcess)
            {
                Filter finalFilter = null;
                Object op = operators.Count > 0 ? operators.Peek() : null;

                if (op is GroupFilterType)
                {
                    if (firstGroupFilter)
                        break;
                    GroupFilterType groupType = (GroupFilterType)operators.Pop();

                    List<Filter> tmpFilters = new List<Filter>(20);
                    Filter f = null;

                    // Pops down to and including this brace's PlaceHolder. Skip entries, which
                    // come from filters whose value was null or equal to their skip value, are
                    // discarded so they take no part in the group.
                    while ((f = filters.Pop()) != Filter.PlaceHolder)
                    {
                        if (f != Filter.Skip)
                            tmpFilters.Add(f);
                    }

                    // No survivors gives Skip, one survivor is kept unwrapped, and several become
                    // a Filter.Group of the popped group type.
                    if (tmpFilters.Count == 0)
                        finalFilter = Filter.Skip;
                    else if (tmpFilters.Count == 1)
                        finalFilter = tmpFilters[0];
                    else
                    {
                        Filter[] fa = tmpFilters.ToArray();
                        // Popping reverses the input order (tokens a, b, c come off as c, b, a),
                        // so the array is reversed back to a, b, c before grouping.
                        Array.Reverse(fa);

                        finalFilter = Filter.Group(groupType, fa);
                    }

                    firstGroupFilter = true;
                }
                else
                {
                    Filter poppedFilter = filters.Pop();
                    if (poppedFilter != null)
                    {
                        // Peeks without removing anything. Null means the popped filter was the
                        // last one, which ends the reduction.
                        Filter filter = filters.Count > 0 ? filters.Peek() : null;

                        if (filter == null)
                        {
                            finalFilter = poppedFilter;
                            continueProcess = false;
                        }
                        else if (filter == Filter.PlaceHolder && !firstGroupFilter)
                        {
                            //是否只是一个普通的过滤表达式，没有任何操作符前导。
                            filters.Pop();
                            // A brace with no group type only encloses one expression. Its
                            // PlaceHolder is dropped and the expression is pushed back so the next
                            // pass can combine it with whatever lies below.
                            finalFilter = poppedFilter;
                        }
                        else
                        {
                            if (op is LogicOperator)
                            {
                                LogicOperator lop = (LogicOperator)operators.Pop();

                                switch (lop)
                                {
                                    case LogicOperator.NOT:
                                        finalFilter = CombineNotFilter(poppedFilter);
                                        break;
                                    case LogicOperator.OR:
                                        // OR shares the AND combining branch. Once a group has
                                        // been closed in this call, folding one OR ends the loop
                                        // instead of continuing down the stack.
                                        if (firstGroupFilter)
                                            continueProcess = false;
                                        goto case LogicOperator.AND;
                                    case LogicOperator.AND:
                                        // Removes the left operand that was only peeked above, so
                                        // both operands are replaced by their combination.
                                        filters.Pop();
                                        finalFilter = CombineLogicFilter(filter, poppedFilter, lop);
                                        break;
                                }
                            }
                            else if (!(op is LogicOperator))
                            {
                                // With no logic operator pending, the popped filter is pushed back
                                // unchanged and reduction stops.
                                continueProcess = false;
                                finalFilter = poppedFilter;
                            }
                        }
                    }
                }
                // A null result means no filter was produced in this pass, so nothing is pushed.
                if (finalFilter != null)
                    filters.Push(finalFilter);
            }//while(continueProcess) end
        }

        /// <summary>
        /// Parses the token value case-sensitively as a LogicOperator name, and Enum.Parse throws
        /// on an unknown name. The operator is only recorded here and takes effect when the next
        /// filter or closing brace arrives.
        /// </summary>
        void ProcessOperator(QueryFilter uiFilter)
        {
            LogicOperator logicOperator = (LogicOperator)(Enum.Parse(typeof(LogicOperator), uiFilter.Value));

            operators.Push(logicOperator);
        }

        /// <summary>
        /// Applies a pending operator as soon as a filter is built. AND merges the new filter with
        /// the one below when that one is not a PlaceHolder, and NOT negates it. OR is put back on
        /// the stack and the filter is pushed alone, so AND binds tighter than OR and the ORs are
        /// folded later in ProcessBraceEnd. A group type on top of the operator stack is left
        /// untouched.
        /// </summary>
        void ProcessFilter(QueryFilter uiFilter, IEntityInfo entityInfo)
        {
            Filter newFilter = GetFilter(uiFilter, entityInfo);
            Filter combinedFilter = null;

            //存在上级的操作符时的处理
            if (operators.Count > 0 && operators.Peek() is LogicOperator)
            {
                LogicOperator op = (LogicOperator)operators.Pop();
                switch (op)
                {
                    case LogicOperator.AND:
                        if (filters.Peek() != Filter.PlaceHolder)
                        {
                            Filter leftFilter = filters.Pop();
                            combinedFilter = CombineLogicFilter(leftFilter, newFilter, op);
                        }
                        break;
                    case LogicOperator.OR:
                        // Example: for a OR b AND c this leaves filters [a, b] with OR pending.
                        // The AND that follows then combines b with c at once, giving [a, b&c],
                        // while the OR still waits.
                        operators.Push(op);
                        combinedFilter = newFilter;
                        break;
                    case LogicOperator.NOT:
                        combinedFilter = CombineNotFilter(newFilter);
                        break;
                }
            }
            else//上一个项是操作符if结束
            {
                combinedFilter = newFilter;
            }

            filters.Push(combinedFilter);
        }

        /// <summary>
        /// Skip on either side yields the other side unchanged, so a skipped filter simply drops
        /// out of the AND or OR, and two Skips give Skip. Otherwise the Filter &amp; and |
        /// operators build the combination.
        /// </summary>
        private Filter CombineLogicFilter(Filter leftFilter, Filter rightFilter, LogicOperator op)
        {
            Filter combinedFilter = null;

            if (leftFilter == Filter.Skip)
            {
                combinedFilter = rightFilter;
            }
            else if (rightFilter == Filter.Skip)
            {
                combinedFilter = leftFilter;
            }
            else
            {
                Filter tmpFilter = null;
                switch (op)
                {
                    case LogicOperator.AND:
                        tmpFilter = leftFilter & rightFilter;
                        break;
                    case LogicOperator.OR:
                        tmpFilter = leftFilter | rightFilter;
                        break;
                }
                combinedFilter = tmpFilter;
            }
            return combinedFilter;
        }

        /// <summary>
        /// Negation leaves Skip as Skip, so an ignored filter stays ignored instead of turning into
        /// its opposite.
        /// </summary>
        Filter CombineNotFilter(Filter filter)
        {
            Filter combinedFilter = null;

            if (filter == Filter.Skip)
            {
                combinedFilter = filter;
            }
            else
            {
                combinedFilter = !filter;

            }

            return combinedFilter;
        }

        /// <summary>
        /// Every opening brace pushes a PlaceHolder marking where its contents begin on the filter
        /// stack. A non-empty value is also parsed, ignoring case, as a GroupFilterType and pushed
        /// as a pending group operator, which ProcessBraceEnd later uses to wrap the contents.
        /// </summary>
        void ProcessBraceStart(QueryFilter uiFilter)
        {
            string value = uiFilter.Value;
            if (value != null && value.Length > 0)
            {
                GroupFilterType filterType = (GroupFilterType)(Enum.Parse(typeof(GroupFilterType), value, true));

                operators.Push(filterType);
            }
            filters.Push(Filter.PlaceHolder);
        }

        /// <summary>
        /// Feeds each token to its handler in list order and expects the stacks to end with exactly
        /// one filter. Zero or several leftovers give null, as does a final Skip. The entity
        /// metadata is fetched before the null check on the list.
        /// </summary>
        Filter GetFilter()
        {

            IEntityInfo entityInfo = MetadataEngineFactory.Engine.GetObject<IEntityInfo>(queryPlan.QueryEntity);
            List<QueryFilter> allFilters = queryPlan.Filters;

            if (allFilters == null)
                return null;

            //多个过滤表达式的合并
            foreach (QueryFilter uiFilter in allFilters)
            {
                string filterTypeStr = uiFilter.Type;
                FilterType currFilterType = FilterType.Filter;

                // A missing or empty type counts as a plain filter. Any other value must be an
                // exact FilterType name, or Enum.Parse throws.
                if (!string.IsNullOrEmpty(filterTypeStr))
                    currFilterType = (FilterType)(Enum.Parse(typeof(FilterType), uiFilter.Type));

                switch (currFilterType)
                {
                    case FilterType.BraceStart:
                        ProcessBraceStart(uiFilter);
                        break;

                    case FilterType.Filter:
                        ProcessFilter(uiFilter, entityInfo);
                        break;

                    case FilterType.Operator:
                        ProcessOperator(uiFilter);
                        break;
                    case FilterType.BraceEnd:
                        ProcessBraceEnd();
                        break;
                    default:
                        break;
                }
            }//foreach

            Filter result = filters.Count == 1 ? filters.Pop() : null;
            if (result == Filter.Skip)
                result = null;

            return result;
        }

        /// <summary>
        /// Builds the Filter for one token, with checks in this order: skip value, raw expression,
        /// property name, script function, then data-type conversion. RawExpr tokens therefore
        /// bypass the property check, and Func tokens are name-checked but not type-converted.
        /// </summary>
        Filter GetFilter(QueryFilter uiFilter, IEntityInfo entityInfo)
        {
            string rawValue = uiFilter.Value;

            // IsN needs no value, so the null and skip-value test applies only to other operators.
            // A token whose value equals its SkipValue becomes Skip and later drops out of every
            // combination.
            if(uiFilter.Op != OpType.IsN)
            if (rawValue == null || rawValue.Equals(uiFilter.SkipValue))
            {
                return Filter.Skip;
            }

            if (uiFilter.Op == OpType.RawExpr)
                return Filter.Raw(uiFilter.Value, true);

            //检查属性名称的合法性并返回属性实例
            IPropertyInfo[] props = entityInfo.GetAllProperties();
            // Uses an exact, case-sensitive match against all properties of the entity. No match
            // is logged and thrown as an invalid filter property name.
            IPropertyInfo propInfo = props.FirstOrDefault(pi => pi.Name == uiFilter.PropertyName);

            if (propInfo == null)
            {
                logger.WriteTraceLog(LogLevel.DEBUG, "实体中无效的表达式属性");
                throw new VALRELIOWebException(WebErrorCode.INVALID_FILTER_PROPERTY_NAME, entityInfo.FullName, uiFilter.PropertyName);
            }

            if (uiFilter.Op == OpType.Func)
                return ConvertToPartialFilter(uiFilter);

            return GetFilterByDataType(uiFilter, propInfo, uiFilter.Op);
        }

        /// <summary>
        /// Converts the string value to the runtime type the property's basic data type calls for,
        /// then builds the filter. Single entity links are compared by the linked entity's key: if
        /// the target key is a Guid, the value is parsed as a Guid.
        /// </summary>
        Filter GetFilterByDataType(QueryFilter uiFilter, IPropertyInfo propertyInfo, OpType op)
        {
            DataType dt = propertyInfo.DataType;
            BasicDataType bdt = dt.BasicType;
            string dtFullName = propertyInfo.DataType.FullTypeName;
            Type bdtType = dt.BasicRuntimeType;

            object castedValue = null;
            switch (bdt)
            {
                case BasicDataType.String:
                case BasicDataType.Boolean:
                case BasicDataType.Byte:
                case BasicDataType.Short:
                case BasicDataType.Int:
                case BasicDataType.Long:
                case BasicDataType.Guid:
                case BasicDataType.Function:
                    castedValue = ConvertToCLRType(uiFilter.Value, uiFilter.Op, bdtType);
                    break;

                case BasicDataType.DateTime:
                    castedValue = ConvertToStringOrList(uiFilter.Value, op, bdtType, propertyInfo);
                    break;

                case BasicDataType.Enum:
                    castedValue = ConvertToVALRELIOEnum(uiFilter, dtFullName, propertyInfo);
                    break;

                case BasicDataType.DataDictItem:
                    castedValue = ConvertToDataDictOrList(uiFilter.Value, propertyInfo);
                    break;

                case BasicDataType.Entity:
                    if (dt.IsCollection)
                        throw new NotImplementedException();
                    else
                    {
                        ILinkPropertyInfo link = propertyInfo as ILinkPropertyInfo;
                        IEntityInfo oppositeEntity = link.OppositeEntity;
                        IPropertyInfo keyPropertyInfo = oppositeEntity[oppositeEntity.EntityKey.PropertyName];
                        castedValue = ConvertToCLRType(uiFilter.Value, uiFilter.Op, keyPropertyInfo.DataType.BasicRuntimeType);
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }

            //如果runtimeType是mapping到一个复合枚举，需要额外提供支持
            if (bdt == BasicDataType.Enum)
            {

                IEnumInfo enumInfo = MetadataHelper.Instance.GetEnumInfo(dt.FullTypeName);
                // Composite enums return early as an OR of Contains filters, so neither
                // NormalizedValue nor the operator mapping applies to them.
                if (enumInfo.IsComposite)
                    return GetFilterFromCompositeEnum(uiFilter, dt, castedValue);
            }

            castedValue = NormalizedValue(op, castedValue);

            return Filter.New(uiFilter.PropertyName, ConvertOpTypeToOperatorType(uiFilter.Op), castedValue, uiFilter.CultureKey);
        }

        /// <summary>
        /// Adjusts the converted value to what the mapped operator expects. Like operators get a
        /// pattern from Filter.PrepareLikePattern, matched anywhere for Lk, at the start for Llk
        /// and at the end for Rlk. Date operators shift the end bound. In always receives a list,
        /// with a lone value wrapped as a one-element array.
        /// </summary>
        private static object NormalizedValue(OpType op, object castedValue)
        {
            if ((op & OpType.LikeOpMask) != 0)
            {
                MatchMode matchMode = MatchMode.Anywhere;
                switch (op)
                {
                    case OpType.Lk:
                        matchMode = MatchMode.Anywhere;
                        break;
                    case OpType.Llk:
                        matchMode = MatchMode.Start;
                        break;
                    case OpType.Rlk:
                        matchMode = MatchMode.End;
                        break;
                }
                string rawPattern = (string)castedValue;
                return Filter.PrepareLikePattern(rawPattern, matchMode);
            }
            if ((op & OpType.DateOpMask) != 0)
            {
                DateTime date = (DateTime)castedValue;
                switch (op)
                {
                    case OpType.Dte:
                        // Dte maps to Less, so the bound moves one day ahead. A value parsed as
                        // midnight of day D becomes a strict bound at midnight of D+1, which still
                        // matches any time on D.
                        castedValue = date.AddDays(1);
                        break;
                    case OpType.Dts:
                        castedValue = date;
                        break;
                }
            }
            if (op == OpType.In)
            {
                if (!(castedValue is IList))
                {
                    castedValue = new Object[] { castedValue };
                }
            }
            return castedValue;
        }

        /// <summary>
        /// ORs one Contains filter per enum value, so the property matches when it contains any of
        /// the listed values. Accumulation starts from null and uses the Filter | operator.
        /// </summary>
        private static Filter GetFilterFromCompositeEnum(QueryFilter uiFilter, DataType dataType,
            object castedValue)
        {

            Filter resultFilter = null;

            if (castedValue is IList)
            {
                IList list = castedValue as IList;
                foreach (VALRELIOEnum e in list)
                {
                    resultFilter |= Filter.Contains(uiFilter.PropertyName, e, uiFilter.CultureKey);
                }
            }
            else
            {
                resultFilter |= Filter.Contains(uiFilter.PropertyName, (VALRELIOEnum)castedValue, uiFilter.CultureKey);
            }

            return resultFilter;
        }

        /// <summary>
        /// A collection-valued property keeps the raw string as a StringList. Any other property
        /// converts it to the runtime type.
        /// </summary>
        private object ConvertToStringOrList(string value, OpType op, Type runtimeType, IPropertyInfo propertyInfo)
        {
            if (CollectionInfo.IsCollectionProperty(propertyInfo))
            {
                return StringList.ValueOf(value);
            }
            return ConvertToCLRType(value, op, runtimeType);
        }

        /// <summary>
        /// A comma-separated value becomes a DataDictList with one entry per part, so 'x|y,z' gives
        /// ValueOf('x','y') and ValueOf('z'). Empty parts are not removed.
        /// </summary>
        private static object ConvertToDataDictOrList(string value, IPropertyInfo propertyInfo)
        {
            if (value.Contains(','))
            {
                DataDictList list = new DataDictList();
                string[] strList = value.Split(',');
                foreach (string st in strList)
                {
                    DataDict dataDict = ConvertToDataDict(st);
                    list.Add(dataDict);
                }
                return list;
            }
            return ConvertToDataDict(value);
        }

        /// <summary>
        /// A value containing '|' is split there and its first two parts go to DataDict.ValueOf;
        /// any parts after a second '|' are ignored.
        /// </summary>
        private static DataDict ConvertToDataDict(string keyValue)
        {
            DataDict returnValue = null;
            if (keyValue.Contains("|"))
            {
                string[] values = keyValue.Split('|');
                returnValue = DataDict.ValueOf(values[0], values[1]);
            }
            else
            {
                returnValue = DataDict.ValueOf(keyValue);
            }
            return returnValue;
        }

        /// <summary>
        /// A collection property parses the whole value as an enum list. Otherwise the value may
        /// name several basic enum values, which only In accepts; a single value is returned alone,
        /// and zero values is a conversion failure.
        /// </summary>
        private static object ConvertToVALRELIOEnum(QueryFilter uiFilter, string enumTypeName, IPropertyInfo propertyInfo)
        {
            object castedValue = null;
            string rawValue = uiFilter.Value;

            if (CollectionInfo.IsCollectionProperty(propertyInfo))
            {
                return EnumFactory.ParseList(enumTypeName, rawValue);
            }

            VALRELIOEnum[] ev = EnumFactory.ParseBasicEnums(enumTypeName, rawValue);
            if (ev.Length > 1)
            {
                if (uiFilter.Op != OpType.In)
                {
                    logger.WriteTraceLog(LogLevel.DEBUG, "当前操作符'" + uiFilter.Op + "'不允许出现一个以上的比较值: ");
                    throw new VALRELIOWebException(WebErrorCode.OPERATOR_NOT_ALLOW_MORE_THAN_ONE, uiFilter.Op, rawValue);
                }
                castedValue = ev;
            }
            else if (ev.Length == 1)
            {
                castedValue = ev[0];
            }
            else
            {
                throw new VALRELIOWebException(WebErrorCode.CONVERT_FAILURE, uiFilter.Value, enumTypeName);
            }

            return castedValue;
        }

        /// <summary>
        /// Both partial likes map to Like, because their difference is carried by the pattern
        /// NormalizedValue built. Dte and Dts become Less and GreaterEqual bounds. Any unlisted
        /// code throws NotSupportedException, including RawExpr and Func, though GetFilter returns
        /// before reaching here for those two.
        /// </summary>
        static OperatorType ConvertOpTypeToOperatorType(OpType opType)
        {
            switch (opType)
            {
                case OpType.Eq:
                    return OperatorType.Equal;

                case OpType.NEq:
                    return OperatorType.NotEqual;
                
                case OpType.Gt:
                    return OperatorType.Greater;
                
                case OpType.Ge:
                    return OperatorType.GreaterEqual;

                case OpType.Lt:
                    return OperatorType.Less;

                case OpType.Le:
                    return OperatorType.LessEqual;
                
                case OpType.IsN:
                    return OperatorType.IsNull;
                
                case OpType.Lk:
                    return OperatorType.Like;
                case OpType.Llk:
                case OpType.Rlk:
                    return OperatorType.Like;
                
                case OpType.Dte:
                    return OperatorType.Less;
                
                case OpType.Dts:
                    return OperatorType.GreaterEqual;
                
                case OpType.In:
                    return OperatorType.In;

                case OpType.AnyIn:
                    return OperatorType.AllAnyIn;

                case OpType.AllIn:
                    return OperatorType.AllIn;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// IsN returns null without reading the value. A value starting with 'script:' is run
        /// whole, prefix included, by the filter script engine, and its result is used unconverted.
        /// For In, a comma list is split with empty entries removed and each part converted, so
        /// '1,,2' for Int gives [1, 2].
        /// </summary>
        private static Object ConvertToCLRType(String rawValue, OpType op, Type targetType)
        {
            Object castedValue = null;

            if (op == OpType.IsN)
                return null;

            if (rawValue.StartsWith("script:"))
            {
                IScriptEngine engine = ScriptEngineManager.Manager.GetScriptEngine(ScriptEngineName, true);
                castedValue = engine.Run(null, rawValue);
            }
            else
                if (op == OpType.In)
                {
                    if (rawValue.Contains(','))
                    {
                        string[] strList = rawValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        Object[] valList = new Object[strList.Length];

                        for (int i = 0; i < strList.Length; i++)
                        {
                            valList[i] = PrivateValueToObject(strList[i], targetType);
                        }
                        castedValue = valList;
                    }
                    else
                    {
                        castedValue = PrivateValueToObject(rawValue, targetType);

                    }
                }
                else
                {
                    castedValue = PrivateValueToObject(rawValue, targetType);
                }
            return castedValue;
        }

        private static Object PrivateValueToObject(string rawValue, Type targetType)
        {
            Object castedValue = null;

            try
            {
                // Guid is parsed separately because Convert.ChangeType cannot turn a string into a
                // Guid.
                castedValue = targetType == typeof(Guid) ? new Guid(rawValue) : Convert.ChangeType(rawValue, targetType);
            }
            catch (FormatException fe)
            {
                // Only FormatException is wrapped as a conversion failure. Other exceptions, such
                // as OverflowException for '300' into Byte, propagate as they are.
                logger.WriteTraceLog(LogLevel.DEBUG, "字符串" + rawValue + "转成" + targetType.FullName + "类型失败");
                throw new VALRELIOWebException(fe, WebErrorCode.CONVERT_FAILURE, rawValue, targetType.FullName);
            }
            return castedValue;
        }

        /// <summary>
        /// The whole value is a script whose result must be a PartialFilter, which is then bound to
        /// the token's property; any other result type fails the cast.
        /// </summary>
        static Filter ConvertToPartialFilter(QueryFilter uiFilter)
        {
            string rawValue = uiFilter.Value;

            IScriptEngine engine = ScriptEngineManager.Manager.GetScriptEngine(ScriptEngineName, true);
            PartialFilter filter = (PartialFilter)engine.Run(null, rawValue);

            return filter.ToFilter(uiFilter.PropertyName);
        }

        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<CriteriaBuilder>();

        /// <summary>
        /// Engine name shared by 'script:' values and Func filters.
        /// </summary>
        internal const String ScriptEngineName = "filterEngine";

        private QueryPlan queryPlan;

        /// <summary>
        /// Holds built filters, Skip results and PlaceHolder markers. The operators stack beside it
        /// mixes LogicOperator and GroupFilterType values, which are told apart by type checks.
        /// </summary>
        private Stack<Filter> filters;
        private Stack<Object> operators;
    }
}
