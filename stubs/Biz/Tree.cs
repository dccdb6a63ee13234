// Stand-in for the VALRELIO runtime's tree entities and tree service, over the in-memory store.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.Biz.Query;
using VALRELIO.Runtime.DataObject.Entity;

namespace VALRELIO.Runtime.Biz.Service.Tree
{
    /// <summary>
    /// 树型实体：FullCode为上级的FullCode加本级Code，Level为深度（根为1）
    /// </summary>
    public abstract class BaseTree : VALRELIOEntity
    {
        public string Code { get; set; }

        public long PID { get; set; }

        public string Name { get; set; }

        public int OrderNo { get; set; }

        public string FullCode { get; set; }

        public int Level { get; set; }
    }

    public interface ITreeService : IQueryService
    {
        IList QueryNodeByFilter(string fullCode, int queryLevel, Filter filter);

        IList QueryFromRoot(int queryLevel, Filter filter);

        bool MoveNode(long id, long pid, long targetId);

        int DeleteNode(string fullCode);
    }

    internal class TreeService : EntityService, ITreeService
    {
        public override object InsertEntity(IEntity entity)
        {
            lock (_items)
            {
                SetPath((BaseTree)entity);
                return base.InsertEntity(entity);
            }
        }

        /// <summary>
        /// 按上级和Code重算该节点及其下级的FullCode和Level
        /// </summary>
        public override void UpdateEntity(IEntity entity)
        {
            lock (_items)
            {
                base.UpdateEntity(entity);
                Subtree((BaseTree)entity).ForEach(SetPath);
            }
        }

        /// <summary>
        /// 该节点及其下queryLevel级以内的节点中符合条件的
        /// </summary>
        public IList QueryNodeByFilter(string fullCode, int queryLevel, Filter filter)
        {
            fullCode = fullCode ?? "";
            lock (_items)
            {
                List<BaseTree> nodes = Nodes();
                BaseTree node = nodes.FirstOrDefault(n => n.FullCode == fullCode);
                int maxLevel = (node == null ? 0 : node.Level) + queryLevel;
                return new Criteria().SetFilter(filter).Apply(nodes
                    .Where(n => n.FullCode.StartsWith(fullCode) && n.Level <= maxLevel)
                    .OrderBy(n => n.FullCode, System.StringComparer.Ordinal));
            }
        }

        public IList QueryFromRoot(int queryLevel, Filter filter)
        {
            return QueryNodeByFilter("", queryLevel, filter);
        }

        /// <summary>
        /// 移到自身或其下级之下时不移动，返回false
        /// </summary>
        public bool MoveNode(long id, long pid, long targetId)
        {
            lock (_items)
            {
                BaseTree node = (BaseTree)_items[id];
                List<BaseTree> subtree = Subtree(node);
                if (subtree.Any(n => n.ID == pid))
                {
                    return false;
                }
                node.PID = pid;
                subtree.ForEach(SetPath);
                return true;
            }
        }

        public int DeleteNode(string fullCode)
        {
            lock (_items)
            {
                BaseTree node = Nodes().FirstOrDefault(n => n.FullCode == fullCode);
                List<BaseTree> subtree = node == null ? new List<BaseTree>() : Subtree(node);
                subtree.ForEach(n => _items.Remove(n.ID));
                return subtree.Count;
            }
        }

        private List<BaseTree> Nodes()
        {
            return _items.Values.Cast<BaseTree>().ToList();
        }

        /// <summary>
        /// 节点及其所有下级，上级在前
        /// </summary>
        private List<BaseTree> Subtree(BaseTree node)
        {
            List<BaseTree> subtree = new List<BaseTree> { node };
            for (int i = 0; i < subtree.Count; i++)
            {
                subtree.AddRange(Nodes().Where(n => n.PID == subtree[i].ID && !subtree.Contains(n)));
            }
            return subtree;
        }

        private void SetPath(BaseTree node)
        {
            VALRELIOEntity parent;
            BaseTree parentNode = _items.TryGetValue(node.PID, out parent) ? (BaseTree)parent : null;
            node.FullCode = (parentNode == null ? "" : parentNode.FullCode) + node.Code;
            node.Level = (parentNode == null ? 0 : parentNode.Level) + 1;
        }
    }
}
