// Stand-in for the VALRELIO runtime's entity services: one in-memory store per entity, alive as long as the process.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.Biz.Query;
using VALRELIO.Runtime.Biz.Service.Tree;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Metadata.Engine;

namespace VALRELIO.Runtime.Biz.Service
{
    public interface IBusinessService
    {
    }

    public interface IPagedList
    {
        IList Entities { get; }

        int TotalCount { get; }
    }

    public interface IQueryService : IBusinessService
    {
        IList GetEntityList(Criteria criteria);

        IPagedList GetPagedEntityList(Criteria criteria, int pageSize, int pageIndex, bool withTotalCount);

        IEntity GetEntity(KeyCriteria key);

        IEntity GetEntityWithLob(KeyCriteria key, string[] lobFields);
    }

    public interface IBaseEntityService : IQueryService
    {
        object InsertEntity(IEntity entity);

        void UpdateEntity(IEntity entity);

        void SaveChanges(IEntity entity);

        int DeleteEntity(KeyCriteria key);

        IEntity GetPreviousEntity(KeyCriteria key, string queryEntity, Criteria criteria);

        object GetPreviousID(KeyCriteria key, string queryEntity, Criteria criteria);

        IEntity GetNextEntity(KeyCriteria key, string queryEntity, Criteria criteria);

        object GetNextID(KeyCriteria key, string queryEntity, Criteria criteria);

        IEntity GetFirstEntity(string queryEntity, Criteria criteria);

        IEntity GetLastEntity(string queryEntity, Criteria criteria);
    }

    public interface IFrameworkFacadeService
    {
        IEntity CreateEntity(string entityName);

        string[] InsertEntityList(IEntity[] entityList);

        void DeleteEntityList(IEntity[] entityList);

        void UpdateEntityList(IEntity[] entityList);

        void SaveChanges(IEntity[] entityList);
    }

    public static class ServiceFactory
    {
        private static readonly ConcurrentDictionary<string, EntityService> _services = new ConcurrentDictionary<string, EntityService>();
        private static readonly object _facade = new FrameworkFacadeService();

        /// <summary>
        /// 实体的服务，树型实体（BaseTree）的服务同时是ITreeService
        /// </summary>
        public static object GetService(string entityName)
        {
            return _services.GetOrAdd(entityName, name =>
                typeof(BaseTree).IsAssignableFrom(MetadataEngine.GetEntityType(name)) ? new TreeService() : new EntityService());
        }

        public static T GetService<T>()
        {
            return (T)_facade;
        }
    }

    internal class EntityService : IBaseEntityService
    {
        protected readonly SortedDictionary<long, VALRELIOEntity> _items = new SortedDictionary<long, VALRELIOEntity>();
        private long _lastId;

        public IList GetEntityList(Criteria criteria)
        {
            lock (_items)
            {
                return criteria.Apply(_items.Values);
            }
        }

        public IPagedList GetPagedEntityList(Criteria criteria, int pageSize, int pageIndex, bool withTotalCount)
        {
            IList all = GetEntityList(criteria);
            return new PagedList { Entities = all.Cast<object>().Skip(pageSize * pageIndex).Take(pageSize).ToList(), TotalCount = all.Count };
        }

        public IEntity GetEntity(KeyCriteria key)
        {
            lock (_items)
            {
                VALRELIOEntity entity;
                return _items.TryGetValue(key.Value, out entity) ? entity : null;
            }
        }

        public IEntity GetEntityWithLob(KeyCriteria key, string[] lobFields)
        {
            return GetEntity(key);
        }

        public virtual object InsertEntity(IEntity entity)
        {
            VALRELIOEntity e = (VALRELIOEntity)entity;
            lock (_items)
            {
                e.ID = e.ID == 0 ? ++_lastId : e.ID;
                _lastId = Math.Max(_lastId, e.ID);
                _items[e.ID] = e;
            }
            return e.ID;
        }

        public virtual void UpdateEntity(IEntity entity)
        {
            VALRELIOEntity e = (VALRELIOEntity)entity;
            lock (_items)
            {
                _items[e.ID] = e;
            }
        }

        public void SaveChanges(IEntity entity)
        {
            if (((VALRELIOEntity)entity).ID == 0)
            {
                InsertEntity(entity);
            }
            else
            {
                UpdateEntity(entity);
            }
        }

        public int DeleteEntity(KeyCriteria key)
        {
            lock (_items)
            {
                return _items.Remove(key.Value) ? 1 : 0;
            }
        }

        public IEntity GetPreviousEntity(KeyCriteria key, string queryEntity, Criteria criteria)
        {
            return Sibling(key, queryEntity, criteria, -1);
        }

        public object GetPreviousID(KeyCriteria key, string queryEntity, Criteria criteria)
        {
            VALRELIOEntity sibling = (VALRELIOEntity)Sibling(key, queryEntity, criteria, -1);
            return sibling == null ? key.Value : sibling.ID;
        }

        public IEntity GetNextEntity(KeyCriteria key, string queryEntity, Criteria criteria)
        {
            return Sibling(key, queryEntity, criteria, 1);
        }

        public object GetNextID(KeyCriteria key, string queryEntity, Criteria criteria)
        {
            VALRELIOEntity sibling = (VALRELIOEntity)Sibling(key, queryEntity, criteria, 1);
            return sibling == null ? key.Value : sibling.ID;
        }

        public IEntity GetFirstEntity(string queryEntity, Criteria criteria)
        {
            return Query(queryEntity, criteria).FirstOrDefault();
        }

        public IEntity GetLastEntity(string queryEntity, Criteria criteria)
        {
            return Query(queryEntity, criteria).LastOrDefault();
        }

        /// <summary>
        /// 按查询实体和条件给出的顺序取相邻的实体，没有时为null
        /// </summary>
        private IEntity Sibling(KeyCriteria key, string queryEntity, Criteria criteria, int offset)
        {
            List<VALRELIOEntity> list = Query(queryEntity, criteria);
            int index = list.FindIndex(e => e.ID == key.Value);
            return index < 0 ? null : list.ElementAtOrDefault(index + offset);
        }

        private static List<VALRELIOEntity> Query(string queryEntity, Criteria criteria)
        {
            return ((IQueryService)ServiceFactory.GetService(queryEntity)).GetEntityList(criteria).Cast<VALRELIOEntity>().ToList();
        }

        private class PagedList : IPagedList
        {
            public IList Entities { get; set; }

            public int TotalCount { get; set; }
        }
    }

    internal class FrameworkFacadeService : IFrameworkFacadeService
    {
        public IEntity CreateEntity(string entityName)
        {
            return (IEntity)Activator.CreateInstance(MetadataEngine.GetEntityType(entityName));
        }

        public string[] InsertEntityList(IEntity[] entityList)
        {
            return entityList.Select(e => Service(e).InsertEntity(e).ToString()).ToArray();
        }

        public void DeleteEntityList(IEntity[] entityList)
        {
            foreach (IEntity e in entityList)
            {
                Service(e).DeleteEntity((KeyCriteria)((VALRELIOEntity)e).ID);
            }
        }

        public void UpdateEntityList(IEntity[] entityList)
        {
            foreach (IEntity e in entityList)
            {
                Service(e).UpdateEntity(e);
            }
        }

        public void SaveChanges(IEntity[] entityList)
        {
            foreach (IEntity e in entityList)
            {
                Service(e).SaveChanges(e);
            }
        }

        private static IBaseEntityService Service(IEntity entity)
        {
            return (IBaseEntityService)ServiceFactory.GetService(entity.GetType().FullName);
        }
    }
}
