/*
 * Serves the web client's remote actions for generic entity pages. Each method marked UIAction
 * resolves a service by entity name, through GetEntityService, ServiceFactory or the framework
 * facade, and forwards the call. Queries arrive as a QueryPlan, which CriteriaBuilder turns into a
 * Criteria before it reaches the query, tree or base entity service, and list results are wrapped
 * in ExtJsPager objects. Export reuses QueryByCriteria and writes the rows to the HTTP response as
 * CSV. The dictionary region turns dictionary trees into a JavaScript-literal string. The class
 * declares no fields, so its actions can be called in any order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

using VALRELIO.Runtime.Biz.Query;
using VALRELIO.Runtime.Biz.Service;
using VALRELIO.Runtime.Biz.Service.Tree;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Ioc;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.UI.ExtJS;
using VALRELIO.Runtime.WebUI.ExtJS;
using VALRELIO.Runtime.WebUI.Query;


namespace VALRELIO.Runtime.WebUI.Controllers
{
    /// <summary>
    /// Implements IContextProvider through GetCustomPageContext. Most extension points, such as
    /// MatchLookupField, DataItems and GetCustomPageContext, are virtual so a derived controller
    /// can replace them.
    /// </summary>
    public class PageUIController :UIController,IContextProvider
    {
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="queryPlan"></param>
        /// <returns></returns>
        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public IWebUIPager QueryByCriteria(QueryPlan queryPlan)
        {
            string entityName = queryPlan.QueryEntity;

            // Size and Index are read before the criteria are built; Size alone decides between
            // the unpaged and paged branches below.
            int queryPageSize = queryPlan.Size;
            int queryPageIndex = queryPlan.Index;
           
            CriteriaBuilder builder = new CriteriaBuilder(queryPlan);
            Criteria criteria = builder.ToCriteria();

            IQueryService qs = GetEntityService<IQueryService>(entityName);
            IWebUIPager lp = null;

            // A page size of zero asks for every matching row, and the pager's TotalCount is then
            // the list's length. Otherwise only one page is fetched and TotalCount comes from the
            // paged list, e.g. Size 20 over 95 matching rows yields at most 20 entities with
            // TotalCount 95.
            if (queryPageSize == 0)
            {
                IList results = qs.GetEntityList(criteria);
                lp = GetPager(results);
            }
            else
            {
                IPagedList results = qs.GetPagedEntityList(criteria, queryPageSize, queryPageIndex, true);
                lp = GetPager(results);
            }
            return lp;
        }

        /// <summary>
        /// 导出查询结果，写为Excel可打开的CSV文件
        /// </summary>
        /// <param name="entityType">实体名</param>
        /// <param name="queryPlan"></param>
        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public void Export(string entityType, QueryPlan queryPlan)
        {
            // The column set and order come from the entityType metadata, not from
            // queryPlan.QueryEntity, so the two must name the same entity for the reflection
            // lookup below to find every property.
            IPropertyInfo[] properties = MetadataEngineFactory.Engine.GetObject<IEntityInfo>(entityType).GetAllProperties();
            StringBuilder sb = new StringBuilder();
            // Header row: one CSV-escaped property name per column.
            sb.AppendLine(string.Join(",", properties.Select(p => CsvField(p.Name))));
            // Runs the same query as QueryByCriteria, so a plan with a nonzero Size exports only
            // that one page.
            foreach (object row in QueryByCriteria(queryPlan).Entities)
            {
                // Each value is read by reflection from the row's runtime type using the metadata
                // property name. If that type lacks the property, GetProperty returns null and the
                // GetValue call throws.
                sb.AppendLine(string.Join(",", properties.Select(p => CsvField(row.GetType().GetProperty(p.Name).GetValue(row)))));
            }
            HttpResponse response = HttpContext.Current.Response;
            response.ContentType = "text/csv";
            // filename* uses the RFC 5987 form with the UTF-8 name percent-encoded, so non-ASCII
            // entity names survive; entity Order gives Order.csv.
            response.AppendHeader("Content-Disposition", "attachment; filename*=UTF-8''" + Uri.EscapeDataString(entityType + ".csv"));
            // The UTF-8 byte order mark goes first so Excel reads the text as UTF-8 rather than in
            // the system code page.
            response.BinaryWrite(Encoding.UTF8.GetPreamble());
            response.Write(sb.ToString());
        }

        /// <summary>
        /// Turns one value into a CSV field. An entity value is written as its key value, and null
        /// becomes an empty string via Convert.ToString. Text containing a comma, quote, CR or LF
        /// is wrapped in quotes with inner quotes doubled, e.g. a"b,c becomes "a""b,c".
        /// </summary>
        private static string CsvField(object value)
        {
            string text = value is VALRELIOEntity ? ((VALRELIOEntity)value).GetEntityKey().Value.ToString() : Convert.ToString(value);
            return text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public virtual IWebUIPager MatchLookupField(string[][] matchValues)
        {
            return null;
        }

       
        /// <summary>
        /// 分页器()
        /// </summary>
        /// <param name="results"></param>
        /// <returns></returns>
        protected IWebUIPager GetPager(IList results)
        {
            // TotalCount is the list's own length, because an unpaged result holds every match.
            return new ExtJsPager(results, results.Count);
        }

        /// <summary>
        /// Each read returns a new empty dictionary.
        /// </summary>
        protected virtual Dictionary<string, string> DataItems
        {
            get { return new Dictionary<string, string>(); }
        }


        /// <summary>
        /// 分页器(分页)
        /// </summary>
        /// <param name="results"></param>
        /// <returns></returns>
        protected IWebUIPager GetPager(IPagedList results)
        {
            // Uses the paged list's TotalCount, the count across all pages, not the number of
            // entities in this page.
            return new ExtJsPager(results, results.TotalCount);
        }

        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public ActionAuth[] GetPageAuthList(string bizCompName, string pageName, string state)
        {
            return new ActionAuth[0];
        }

        #region Base CRUD OP

        /// <summary>
        /// 根据键值查询实体
        /// </summary>
        /// <param name="key">键值</param>
        /// <param name="entityName">实体名</param>
        /// <returns></returns>
        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public IEntity FindByKey(long key, string entityName) 
        {
            IQueryService qs = GetEntityService<IQueryService>(entityName);          
            // The long key becomes a KeyCriteria through that type's explicit conversion, the same
            // cast every key-based method here uses.
            return qs.GetEntity((KeyCriteria)key);
        }

        /// <summary>
        /// 根据键值查询实体,不包括集合
        /// </summary>
        /// <param name="key"></param>
        /// <param name="entityName"></param>
        /// <param name="lobFields">要加载的数据集名称</param>
        /// <returns></returns>
        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public IEntity FindFullEntityByKey(long key, string entityName, string[] lobFields)
        {
            // The service is taken straight from ServiceFactory by entity name and cast. A service
            // that is not an IQueryService throws InvalidCastException here.
            IQueryService qs = (IQueryService)ServiceFactory.GetService(entityName);
            // lobFields names what GetEntityWithLob should load along with the entity itself.
            IEntity rtnEntity = qs.GetEntityWithLob((KeyCriteria)key, lobFields);
            return rtnEntity;
        }

        /// <summary>
        /// 更新实体
        /// </summary>
        /// <param name="contract"></param>
        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public void Update(VALRELIOEntity contract)
        {
            // The service is chosen by the entity's own type name, so the client sends only the
            // entity and no separate name.
            IBaseEntityService bs = GetEntityService<IBaseEntityService>(contract.GetTypeName());
            
            bs.UpdateEntity(contract);
        }

        /// <summary>
        /// 保存修改
        /// </summary>
        /// <param name="contract"></param>
        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public void SaveChanges(VALRELIOEntity contract)
        {
            IBaseEntityService bs = GetEntityService<IBaseEntityService>(contract.GetTypeName());
            bs.SaveChanges(contract);
        }

        /// <summary>
        /// 插入实体
        /// </summary>
        /// <param name="contract"></param>
        /// <returns></returns>
        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public object Insert(VALRELIOEntity contract)
        {
            IBaseEntityService bs = GetEntityService<IBaseEntityService>(contract.GetTypeName());
            // Returns InsertEntity's result unchanged; the tree insert methods further down unbox
            // the same kind of result as a long.
            return bs.InsertEntity(contract);
        }

        /// <summary>
        /// DEL P_{FUNC_ID}(:key)
        /// </summary>
        /// <param name="key"></param>
        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public int DeleteByKey(long key, string entityName)
        {
            IBaseEntityService bs = GetEntityService<IBaseEntityService>(entityName);
            // Returns the int result of DeleteEntity unchanged.
            return bs.DeleteEntity((KeyCriteria)key);
        }

        #endregion


        #region 树型结构操作

        /// <summary>
        /// 获取指定查询级别查询树型结构实体,备注：查询时实体必须配置树型结构索引
        /// </summary>
        /// <param name="queryLevel"></param>
        /// <param name="fullCode"></param>
        /// <param name="entityName"></param>
        /// <returns></returns>
        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public IList QueryTree(string entityName, int queryLevel, string fullCode)
        {
            //得到树型服务
            ITreeService ts = GetEntityService<ITreeService>(entityName);

            // A null third argument means no extra filter beyond fullCode and queryLevel.
            // QueryNodeByFilter later in this class passes a built filter in that slot.
            IList rtnList = ts.QueryNodeByFilter(fullCode, queryLevel, null);
            return rtnList;
        }

        /// <summary>
        /// 从根节点开始查询
        /// </summary>
        /// <param name="queryLevel"></param>
        /// <param name="queryPlan"></param>
        /// <returns></returns>
        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public IList QueryFromRoot(int queryLevel, QueryPlan queryPlan)
        {
            //得到树型服务
            ITreeService ts = GetEntityService<ITreeService>(queryPlan.QueryEntity);
            CriteriaBuilder builder = new CriteriaBuilder(queryPlan);
            Criteria criteria = builder.ToCriteria();
            // Only the Filter part of the built criteria reaches the tree service.
            IList rtnList = ts.QueryFromRoot(queryLevel, criteria.Filter);
            return rtnList;
        }

        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public bool MoveNode(long id, long pid, long targetId, string entityName)
        {
            //得到树型服务
            ITreeService ts = GetEntityService<ITreeService>(entityName);
            return ts.MoveNode(id, pid, targetId);
        }

        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public int DeleteNode(string fullCode, string entityName)
        {
            //得到树型服务
            ITreeService ts = GetEntityService<ITreeService>(entityName);
            return ts.DeleteNode(fullCode);
        }

        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public int DeleteEntity(long key, string entityName)
        {
            //得到树型服务
            ITreeService ts = GetEntityService<ITreeService>(entityName);
            // The tree service object is cast to IBaseEntityService, so the registered tree
            // service must implement both interfaces or the cast throws.
            return ((IBaseEntityService)ts).DeleteEntity((KeyCriteria)key);
        }

        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public long InsertEntity(VALRELIOEntity treeEntity)
        {
            ITreeService ts = GetEntityService<ITreeService>(treeEntity.GetTypeName());
            // The insert result is unboxed to Int64. This only succeeds when the service returns a
            // boxed long; any other key type throws InvalidCastException.
            return (Int64)((IBaseEntityService)ts).InsertEntity(treeEntity);
        }

        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public IEntity CreateEntity(string entityName)
        {
            // Creation goes through the framework facade rather than through a service resolved by
            // entity name, as do the list operations below.
            IFrameworkFacadeService ffs = ServiceFactory.GetService<IFrameworkFacadeService>();
            return ffs.CreateEntity(entityName);
        }

        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public string[] InsertEntityList(IEntity[] entityList)
        {
            IFrameworkFacadeService ffs = ServiceFactory.GetService<IFrameworkFacadeService>();
            return ffs.InsertEntityList(entityList); 
        }

        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public void DeleteEntityList(IEntity[] entityList)
        {
            IFrameworkFacadeService ffs = ServiceFactory.GetService<IFrameworkFacadeService>();
            ffs.DeleteEntityList(entityList);
        }

        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public void UpdateEntityList(IEntity[] entityList)
        {
            IFrameworkFacadeService ffs = ServiceFactory.GetService<IFrameworkFacadeService>();
            ffs.UpdateEntityList(entityList);
        }
            
        /// <summary>
        /// Overload of SaveChanges(VALRELIOEntity): an array is handed to the facade as one call
        /// instead of to the entity's own service.
        /// </summary>
        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public void SaveChanges(IEntity[] entityList)
        {
            IFrameworkFacadeService ffs = ServiceFactory.GetService<IFrameworkFacadeService>();
            ffs.SaveChanges(entityList);
        }

        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public long InsertTreeEntity(string code, long pid, string name, int order, string entityName)
        {
            //得到树型服务
            ITreeService ts = GetEntityService<ITreeService>(entityName);
            // Builds the node through CreateTreeEntity so it is an instance of the named type,
            // then fills Code, PID, Name and OrderNo before the insert. The new key is unboxed as
            // in InsertEntity.
            BaseTree entity = CreateTreeEntity(entityName);
            entity.Code = code;
            entity.PID = pid;
            entity.Name = name;
            entity.OrderNo = order;

            return (Int64)((IBaseEntityService)ts).InsertEntity(entity);
        }

        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public BaseTree CreateTreeEntity(string entityName)
        {
            IFrameworkFacadeService ffs = ServiceFactory.GetService<IFrameworkFacadeService>();
            // The cast to BaseTree throws if entityName names an entity type that does not derive
            // from BaseTree.
            return (BaseTree)ffs.CreateEntity(entityName);
        }
       
        /// <summary>
        /// 由指定属性值中查找子节点
        /// </summary>
        /// <param name="entityName"></param>
        /// <param name="PidProperty"></param>
        /// <param name="pid"></param>
        /// <returns></returns>
        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public IList GetEntitiesByPid(string entityName, string PidProperty, string pid)
        {
            IQueryService qs = GetEntityService<IQueryService>(entityName);
            Filter filter = Filter.Equal(PidProperty, pid);
            // A null pid replaces the equality filter with an IS NULL test on PidProperty, so rows
            // without a parent come back. Any other pid is compared as a string.
            if (pid == null)
            {
                filter = Filter.IsNull(PidProperty);

            }
            Criteria c = new Criteria().SetFilter(filter);
            IList results = qs.GetEntityList(c);
            return results;
        }

        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public IList GetDataByPid(string entityName, string PidProperty, string IdProperty, string pid)
        {
            IQueryService qs = GetEntityService<IQueryService>(entityName);
            Filter filter = Filter.Equal(PidProperty, pid);
            // The result is the children of pid OR'd with the row whose IdProperty equals pid, so
            // the parent comes back with its children. With pid null, the second condition
            // compares the id to null.
            Filter filterId = Filter.Equal(IdProperty, pid);
            if (pid == null)
            {
                filter = Filter.IsNull(PidProperty);

            }
            Criteria c = new Criteria().SetFilter(filter | filterId);
            IList results = qs.GetEntityList(c);
            return results;
        }

        /// <summary>
        /// Deletes a node and its whole subtree, depth first: the children found with PidProperty =
        /// key are deleted by recursion before the node itself. For 1 → 2 → 3, the deletes run for
        /// 3, then 2, then 1. Only the result of deleting this node is returned; the children's
        /// results are discarded.
        /// </summary>
        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public int DeleteEntitiesById(string key, string entityName, string PidProperty)
        {
            IBaseEntityService ieb = GetEntityService<IBaseEntityService>(entityName);
            IList results = GetEntitiesByPid(entityName, PidProperty, key);
            int num = 0;
            if (results.Count > 0)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    // Each child key is turned into a string so it can serve both as the next pid
                    // filter value and as the value parsed below.
                    DeleteEntitiesById(((VALRELIOEntity)results[i]).GetEntityKey().Value.ToString(), entityName, PidProperty);
                }
            }
            // key must parse as a long. Otherwise long.Parse throws FormatException, and by then
            // the children have already been deleted.
            num = ieb.DeleteEntity((KeyCriteria)long.Parse(key));
            return num;
        }

        #endregion

        #region 上下兄弟节点

        /// <summary>
        ///  上兄弟节点,若指定属性无上兄弟节点则返回null
        /// </summary>
        /// <param name="key"></param>
        /// <param name="entityName"></param>
        /// <param name="queryPlan"></param>
        /// <returns></returns>
        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public IEntity GetPreviousEntity(long key, string entityName, VALRELIO.Runtime.WebUI.Query.QueryPlan queryPlan)
        {
            // The service is resolved from entityName, while queryPlan.QueryEntity goes to the
            // service as a separate argument. Together with the criteria built from the plan and
            // the key, the service picks the neighbouring entity.
            string queryEntity = queryPlan.QueryEntity;

            // Same plan-to-criteria conversion as QueryByCriteria. Every navigation method in this
            // region repeats it before calling its service.
            CriteriaBuilder builder = new CriteriaBuilder(queryPlan);
            Criteria criteria = builder.ToCriteria();
            IBaseEntityService bs = GetEntityService<IBaseEntityService>(entityName);
            return bs.GetPreviousEntity((KeyCriteria)key, queryEntity, criteria);

        }

        /// <summary>
        ///  上兄弟节点,若指定属性无上兄弟节点则返回key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="entityName"></param>
        /// <param name="queryPlan"></param>
        /// <returns></returns>
        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public object GetPreviousID(long key, string entityName, VALRELIO.Runtime.WebUI.Query.QueryPlan queryPlan)
        {
            string queryEntity = queryPlan.QueryEntity;

            CriteriaBuilder builder = new CriteriaBuilder(queryPlan);
            Criteria criteria = builder.ToCriteria();

            IBaseEntityService bs = GetEntityService<IBaseEntityService>(entityName);
            // Returns the service's object result as is, not an entity.
            return bs.GetPreviousID((KeyCriteria)key, queryEntity, criteria);
        }

        /// <summary>
        /// 下兄弟节点,若指定属性无上兄弟节点则返回null
        /// </summary>
        /// <param name="key"></param>
        /// <param name="entityName"></param>
        /// <param name="queryPlan"></param>
        /// <returns></returns>
        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public IEntity GetNextEntity(long key, string entityName, VALRELIO.Runtime.WebUI.Query.QueryPlan queryPlan)
        {
            string queryEntity = queryPlan.QueryEntity;

            CriteriaBuilder builder = new CriteriaBuilder(queryPlan);
            Criteria criteria = builder.ToCriteria();

            IBaseEntityService bs = GetEntityService<IBaseEntityService>(entityName);
            return bs.GetNextEntity((KeyCriteria)key, queryEntity, criteria);
        }

        /// <summary>
        /// 下兄弟节点,若指定属性无上兄弟节点则返回key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="entityName"></param>
        /// <param name="queryPlan"></param>
        /// <returns></returns>
        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public object GetNextID(long key, string entityName, VALRELIO.Runtime.WebUI.Query.QueryPlan queryPlan)
        {
            string queryEntity = queryPlan.QueryEntity;

            CriteriaBuilder builder = new CriteriaBuilder(queryPlan);
            Criteria criteria = builder.ToCriteria();

            IBaseEntityService bs = GetEntityService<IBaseEntityService>(entityName);
            return bs.GetNextID((KeyCriteria)key, queryEntity, criteria);
        }


        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public IEntity GetFirstEntity(string entityName, VALRELIO.Runtime.WebUI.Query.QueryPlan queryPlan)
        {
            string queryEntity = queryPlan.QueryEntity;

            CriteriaBuilder builder = new CriteriaBuilder(queryPlan);
            Criteria criteria = builder.ToCriteria();

            IBaseEntityService bs = GetEntityService<IBaseEntityService>(entityName);
            // Takes no key; the service returns the first entity under the plan's criteria, and
            // GetLastEntity below does the same for the last.
            return bs.GetFirstEntity(queryEntity, criteria);
        }


        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public IEntity GetLastEntity(string entityName, VALRELIO.Runtime.WebUI.Query.QueryPlan queryPlan)
        {
            string queryEntity = queryPlan.QueryEntity;

            CriteriaBuilder builder = new CriteriaBuilder(queryPlan);
            Criteria criteria = builder.ToCriteria();

            IBaseEntityService bs = GetEntityService<IBaseEntityService>(entityName);
            return bs.GetLastEntity(queryEntity, criteria);
        }

        #endregion

        #region 查询方式优化(使用addFiter方式查询)
        /// <summary>
        /// 根据传入参数进行查询
        /// </summary>
        /// <param name="fullCode"></param>
        /// <param name="queryLevel"></param>
        /// <param name="queryPlan"></param>
        /// <returns></returns>
        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public IList QueryNodeByFilter(string fullCode, int queryLevel, QueryPlan queryPlan)
        {
            QueryFilter qf = new QueryFilter();
            qf.Type = FilterType.Filter.ToString();
            qf.Op = OpType.Llk;
            qf.PropertyName = "FullCode";
            qf.Value = fullCode;
            // The FullCode filter is inserted at position 1, after the first existing entry, of
            // the caller's own plan. The QueryPlan passed in is therefore modified, and repeated
            // calls with the same plan add another copy each time.
            queryPlan.Filters.Insert(1, qf);
            ITreeService ts = GetEntityService<ITreeService>(queryPlan.QueryEntity);
            CriteriaBuilder builder = new CriteriaBuilder(queryPlan);
            Criteria criteria = builder.ToCriteria();
            // fullCode reaches the service twice: directly, and inside criteria.Filter through the
            // inserted FullCode condition.
            IList rtnList = ts.QueryNodeByFilter(fullCode, queryLevel, criteria.Filter);
            return rtnList;
        }


        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public IList QueryEntitiesByFilter(string entityName, string PidProperty, string pid, VALRELIO.Runtime.WebUI.Query.QueryPlan queryPlan)
        {
            QueryFilter qf = new QueryFilter();
            qf.Type = FilterType.Filter.ToString();
            // A null pid switches the operator to IsN, mirroring the IsNull branch of
            // GetEntitiesByPid; otherwise Eq compares PidProperty with pid.
            qf.Op = pid == null ? OpType.IsN : OpType.Eq;
            qf.PropertyName = PidProperty;
            qf.Value = pid;
            // Like QueryNodeByFilter, this inserts at position 1 of the caller's plan and so
            // changes that object.
            queryPlan.Filters.Insert(1, qf);
            IQueryService qs = GetEntityService<IQueryService>(queryPlan.QueryEntity);
            CriteriaBuilder builder = new CriteriaBuilder(queryPlan);
            Criteria criteria = builder.ToCriteria();
            IList results = qs.GetEntityList(criteria);
            return results;
        }
        #endregion

        #region 字典
        /// <summary>
        /// 获取字典
        /// </summary>
        /// <param name="dictionaryIds">字典名</param>
        private Dictionary<string, Ioc.IDictionary> GetDictData(string[] dictionaryIds)
        {
            Ioc.IDictionaryService ds = Ioc.IocServiceManager.Provider.GetService<IDictionaryService>();
            Dictionary<string, Ioc.IDictionary> dataDic = new Dictionary<string, Ioc.IDictionary>();
            for (int i = 0; i < dictionaryIds.Length; i++)
            {
                string dictionaryId = dictionaryIds[i];
                // Duplicate ids are looked up once, and ids for which the service returns null are
                // left out. The result can therefore hold fewer entries than dictionaryIds.
                if (!dataDic.ContainsKey(dictionaryId))
                {
                    Ioc.IDictionary d = ds.GetDictionary(dictionaryId);
                    if (d != null)
                    {
                        dataDic.Add(dictionaryId, d);
                    }
                }
            }
            return dataDic;
        }

        /// <summary>
        /// 字典数据项对象转为string
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="sb"></param>
        private void AddDictionaryDataItemToList(IDictionaryDataItem dataItem, StringBuilder sb)
        {
            // Writes only the inner members of one node; the caller adds the surrounding braces. A
            // node with children becomes id:'k',text:'v',children:[{...},{...}] and a leaf becomes
            // id:'k',text:'v',leaf:true,cls:'file'.
            if (dataItem.ChildDataItems.Count > 0)
            {
                // Keys and values are JavaScript-string-encoded because they sit inside
                // single-quoted literals. The output is JavaScript object syntax, not strict JSON,
                // because the member names are unquoted.
                sb.Append(string.Format("id:'{0}',text:'{1}',children:[", HttpUtility.JavaScriptStringEncode(dataItem.ItemKey), HttpUtility.JavaScriptStringEncode(dataItem.ItemValue)));
                for (int i = 0; i < dataItem.ChildDataItems.Count; i++)
                {
                    sb.Append("{");
                    AddDictionaryDataItemToList(dataItem.ChildDataItems[i], sb);
                    sb.Append("},");
                }
                // Drops the comma after the last child. The Count > 0 check guarantees that at
                // least one child was written, so the removed character is that comma.
                sb.Remove(sb.Length - 1, 1);
                sb.Append("]");
            }
            else
            {

                sb.Append(string.Format("id:'{0}',text:'{1}',leaf:true,cls:'file'", HttpUtility.JavaScriptStringEncode(dataItem.ItemKey), HttpUtility.JavaScriptStringEncode(dataItem.ItemValue)));
            }
        }

        /// <summary>
        /// 获取字典及对应数据
        /// </summary>
        /// <param name="dictionaryIds">字典名</param>
        /// <returns>字典及对应数据json</returns>
        [VALRELIO.Runtime.WebUI.Direct.UIAction]
        public string GetDictionaries(string[] dictionaryIds)
        {
            // An empty id array returns an empty string. So does an array whose ids all resolve to
            // nothing, because the brackets are only written when query has entries.
            if (dictionaryIds.Length == 0)
            {
                return "";
            }
            Dictionary<string, Ioc.IDictionary> query = GetDictData(dictionaryIds);
            StringBuilder sb = new StringBuilder();
            if (query.Count > 0)
            {
                sb.Append("[");
                foreach (KeyValuePair<string, Ioc.IDictionary> de in query)
                {
                    if (de.Value != null)
                    {
                        sb.Append("{");
                        // Result shape: [{'dictid':'a','dictData':[{...},{...}]},...], with each
                        // dictData element filled by AddDictionaryDataItemToList.
                        sb.Append(string.Format("'dictid':'{0}'", HttpUtility.JavaScriptStringEncode(de.Key)));
                        sb.Append(",'dictData':[");
                        foreach (IDictionaryDataItem item in de.Value.RootDataItems)
                        {
                            sb.Append("{");
                            AddDictionaryDataItemToList(item, sb);
                            sb.Append("},");
                        }
                        // The EndsWith check is needed because a dictionary with no root items
                        // leaves '[' as the last character, which must stay.
                        if (sb.ToString().EndsWith(","))
                        {
                            sb.Remove(sb.Length - 1, 1);
                        }
                        sb.Append("]");
                        sb.Append("},");
                    }
                }
                // Trims the comma after the last dictionary entry before the outer array is
                // closed.
                if (sb.ToString().EndsWith(","))
                {
                    sb.Remove(sb.Length - 1, 1);
                }
                sb.Append("]");
            }
            return sb.ToString();
        }
        #endregion

        #region IContextProvider Members

        /// <summary>
        /// Returns an empty map here; derived controllers can override it to add page context
        /// values.
        /// </summary>
        public virtual Dictionary<string, string> GetCustomPageContext()
        {
            return new Dictionary<string, string>();
        }

        #endregion
    }
}
