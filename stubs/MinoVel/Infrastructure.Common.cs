// Stand-in for the maker's MinoVel framework (MinoVel.Infrastructure.Common, served nowhere): only the members the
// driver and the configurator call.
using System;
using System.Collections.Generic;
using System.Linq;
using MinoVel.Entities;

namespace MinoVel.Infrastructure.Common
{
    /// <summary>
    /// Дерево узлов, построенное по ParentId.
    /// </summary>
    public class NodeHierarchy
    {
        public NodeHierarchy(Node node)
        {
            Node = node;
            Items = new NodeHierarchy[0];
        }

        public Node Node { get; private set; }
        public Guid Id { get { return Node.Id; } }
        public IEnumerable<NodeHierarchy> Items { get; private set; }

        /// <summary>
        /// Первый (в ширину) потомок с тегом tag.
        /// </summary>
        public NodeHierarchy FindNodeHierarchy(string tag)
        {
            var level = Items.ToList();
            while (level.Any())
            {
                var found = level.FirstOrDefault(h => h.Node.HasTag(tag));
                if (found != null) return found;
                level = level.SelectMany(h => h.Items).ToList();
            }
            return null;
        }

        public Node FindNode(string tag)
        {
            var h = FindNodeHierarchy(tag);
            return h == null ? null : h.Node;
        }

        /// <summary>
        /// Все узлы дерева (с тегом tag, если он задан).
        /// </summary>
        public List<Node> ToList(string tag)
        {
            var res = new List<Node>();
            if (tag == null || Node.HasTag(tag)) res.Add(Node);
            foreach (var item in Items) res.AddRange(item.ToList(tag));
            return res;
        }

        public static NodeHierarchy CreateHierarchy(IEnumerable<Node> nodes, Guid root)
        {
            var all = nodes.ToList();
            var node = all.FirstOrDefault(n => n.Id == root);
            return node == null ? null : Build(node, all);
        }

        private static NodeHierarchy Build(Node node, List<Node> all)
        {
            return new NodeHierarchy(node) { Items = all.Where(n => n.ParentId == node.Id).Select(n => Build(n, all)).ToList() };
        }
    }

    /// <summary>
    /// Сериализованная форма изменения узла.
    /// </summary>
    public class DynamicData : Dictionary<string, object>
    {
    }

    public class NodeChange
    {
        public NodeChange() { }

        public NodeChange(Node node, string changeType)
        {
            Node = node;
            NodeChangeType = changeType;
            NodeId = node.Id;
        }

        public Node Node { get; set; }
        /// <summary>
        /// "NodeAdded", "NodeEdited" или "NodeDeleted".
        /// </summary>
        public string NodeChangeType { get; set; }
        public Guid NodeId { get; set; }

        public DynamicData ToDynamic()
        {
            return new DynamicData { { "Node", Node }, { "NodeChangeType", NodeChangeType }, { "NodeId", NodeId } };
        }

        public static NodeChange FromDynamic(DynamicData data)
        {
            return new NodeChange { Node = (Node)data["Node"], NodeChangeType = (string)data["NodeChangeType"], NodeId = (Guid)data["NodeId"] };
        }
    }

    public class NodeDescriptionChange : NodeChange
    {
    }

    public class NodeDescriptionsChangedEventArgs : EventArgs
    {
        public IEnumerable<NodeDescriptionChange> Data { get; set; }
    }

    /// <summary>
    /// Хранилище узлов: применяет изменения и помнит добавленные и удалённые последним слиянием.
    /// </summary>
    public class NodeStorage
    {
        private readonly Dictionary<Guid, Node> _nodes = new Dictionary<Guid, Node>();
        private readonly Dictionary<Guid, string> _lastChanges = new Dictionary<Guid, string>();
        private readonly List<Node> _lastAdded = new List<Node>();
        private readonly List<Node> _lastRemoved = new List<Node>();

        public Node[] GetNodes(bool clone, bool rootsOnly)
        {
            return _nodes.Values.Where(n => !rootsOnly || !n.ParentId.HasValue).Select(n => clone ? (Node)n.Clone() : n).ToArray();
        }

        public bool MergeChanges(IEnumerable<NodeDescriptionChange> changes)
        {
            return MergeChanges(changes.ToArray<NodeChange>());
        }

        public bool MergeChanges(NodeChange[] changes)
        {
            _lastAdded.Clear();
            _lastRemoved.Clear();
            _lastChanges.Clear();
            foreach (var change in changes)
            {
                Node old;
                if (change.NodeChangeType == "NodeDeleted")
                {
                    if (!_nodes.TryGetValue(change.NodeId, out old)) continue;
                    _nodes.Remove(change.NodeId);
                    _lastRemoved.Add(old);
                    _lastChanges[change.NodeId] = change.NodeChangeType;
                    continue;
                }
                if (change.Node == null) continue;
                if (!_nodes.ContainsKey(change.Node.Id)) _lastAdded.Add(change.Node);
                _nodes[change.Node.Id] = change.Node;
                _lastChanges[change.Node.Id] = change.NodeChangeType;
            }
            return _lastChanges.Any();
        }

        public IEnumerable<Node> GetLastAdded()
        {
            return _lastAdded.ToArray();
        }

        public IEnumerable<Node> GetLastRemoved()
        {
            return _lastRemoved.ToArray();
        }

        public string GetLastChange(Guid nodeId)
        {
            string change;
            return _lastChanges.TryGetValue(nodeId, out change) ? change : null;
        }

        public void MergeDataChanges(IEnumerable<PropertyValue> values)
        {
            foreach (var value in values)
                foreach (var prop in _nodes.Values.SelectMany(n => n.Properties).Where(p => p.Id == value.PropertyId))
                    prop.Value = value;
        }
    }

    public static class DictionaryExtensions
    {
        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }
    }
}
