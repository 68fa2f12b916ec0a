/*
 * Undirected graph keyed by data values, in which each value maps to one node and each node maps
 * to its own list of incident edges. Every edge object is held in three places: the global edge
 * list and the lists of both endpoints. AddEdge and RemoveEdge keep those three in step.
 * Dictionary lookups make TData's Equals and GetHashCode decide which node a value names. Broken
 * preconditions, such as a duplicate value or an unknown node, are reported through Unity
 * assertions. GetConnectedSets splits the nodes into components by depth-first search.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.Assertions;

namespace PelviVio
{
    public class GraphTree<TData>
    {
        private List<GraphNode<TData>> _nodes;
        /// <summary>
        /// Read-only wrappers over the live lists, so callers see later changes but cannot add or
        /// remove through them.
        /// </summary>
        private System.Collections.ObjectModel.ReadOnlyCollection<GraphNode<TData>> _readOnlyNodes;
        private List<GraphEdge<TData>> _edges;
        private System.Collections.ObjectModel.ReadOnlyCollection<GraphEdge<TData>> _readOnlyEdges;

        private Dictionary<TData,GraphNode<TData>> _nodeDictionary;
        private Dictionary<GraphNode<TData>, EdgeCollection> _edgeDictionary;

        public GraphTree(IEnumerable<TData> nodes)
        {
            Assert.IsNotNull(nodes);
            _nodes = new List<GraphNode<TData>>();
            _readOnlyNodes = new System.Collections.ObjectModel.ReadOnlyCollection<GraphNode<TData>>(_nodes);
            _edges = new List<GraphEdge<TData>>();
            _readOnlyEdges = new System.Collections.ObjectModel.ReadOnlyCollection<GraphEdge<TData>>(_edges);
            _nodeDictionary = new Dictionary<TData, GraphNode<TData>>();
            _edgeDictionary = new Dictionary<GraphNode<TData>, EdgeCollection>();

            // Each value goes through AddNode, so a repeated value in the input trips its
            // duplicate assertion.
            foreach(var node in nodes)
                AddNode(node);
        }

        public GraphTree()
        {
            _nodes = new List<GraphNode<TData>>();
            _readOnlyNodes = new System.Collections.ObjectModel.ReadOnlyCollection<GraphNode<TData>>(_nodes);
            _edges = new List<GraphEdge<TData>>();
            _readOnlyEdges = new System.Collections.ObjectModel.ReadOnlyCollection<GraphEdge<TData>>(_edges);
            _nodeDictionary = new Dictionary<TData, GraphNode<TData>>();
            _edgeDictionary = new Dictionary<GraphNode<TData>, EdgeCollection>();
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<GraphNode<TData>> Nodes { get { return _readOnlyNodes; } }
        public System.Collections.ObjectModel.ReadOnlyCollection<GraphEdge<TData>> Edges { get { return _readOnlyEdges; } }

        public GraphNode<TData> AddNode(TData data)
        {
            // Duplicate detection scans every node with Equals, so each add costs time
            // proportional to the node count.
            Assert.IsTrue(_nodes.FirstOrDefault(n => n.Data.Equals(data)) == null, "Node with data already exists in graph.");

            var newNode = new GraphNode<TData>(this, data);
            var newEdgeCollection = new List<GraphEdge<TData>>();

            _nodes.Add(newNode);
            _nodeDictionary[data] = newNode;
            // The list and its read-only view are created together, so GetEdges can hand out the
            // view without allocating.
            _edgeDictionary[newNode] = new EdgeCollection() { List = newEdgeCollection, ReadOnlyList = new System.Collections.ObjectModel.ReadOnlyCollection<GraphEdge<TData>>(newEdgeCollection) };

            return newNode;
        }

        public bool RemoveNode(TData data)
        {
            GraphNode<TData> node;
            if(_nodeDictionary.TryGetValue(data, out node))
                return RemoveNode(node);

            return false;
        }

        public bool RemoveNode(GraphNode<TData> node)
        {
            // Returns false for a node that is not in this graph.
            if(_nodes.Remove(node) == false)
                return false; // Node not found.

            // Remove all edges.
            var edges = GetEdges(node);

            // The edges view is live, so each RemoveEdge shrinks it, and the index is clamped to
            // the new last position. A self-loop sits in the list twice and removing it drops the
            // count by two. For example, with 3 entries where the last two are one self-loop, i=2
            // removes both, and then i=min(1,0)=0.
            for(int i = edges.Count - 1; i >= 0; i = Mathf.Min(i - 1, edges.Count - 1))
                RemoveEdge(edges[i]);

            // The dictionary entries are removed only after the edges, because RemoveEdge needs
            // both endpoints still present in _nodeDictionary and _edgeDictionary.
            _nodeDictionary.Remove(node.Data);
            _edgeDictionary.Remove(node);
            return true;
        }

        public void AddEdge(TData nodeA, TData nodeB)
        {
            GraphNode<TData> graphNodeA;
            Assert.IsTrue(_nodeDictionary.TryGetValue(nodeA, out graphNodeA));

            GraphNode<TData> graphNodeB;
            Assert.IsTrue(_nodeDictionary.TryGetValue(nodeB, out graphNodeB));

            AddEdge(graphNodeA, graphNodeB);
        }

        public void AddEdge(GraphNode<TData> nodeA, GraphNode<TData> nodeB)
        {
            Assert.IsTrue(_edgeDictionary.ContainsKey(nodeA));
            Assert.IsTrue(_edgeDictionary.ContainsKey(nodeB));

            var edgeCollection = _edgeDictionary[nodeA];

            // Duplicate edge.
            if(edgeCollection.List.FirstOrDefault(e => (e.NodeA.Equals(nodeA) && e.NodeB.Equals(nodeB)) || (e.NodeA.Equals(nodeB) && e.NodeB.Equals(nodeA))) != null)
                return;

            var newEdge = new GraphEdge<TData>(this, nodeA, nodeB);

            edgeCollection.List.Add(newEdge);

            // The same edge object also goes into B's list. For a self-loop, A and B share one
            // list, which then holds the edge twice.
            edgeCollection = _edgeDictionary[nodeB];
            edgeCollection.List.Add(newEdge);

            _edges.Add(newEdge);
        }

        public bool RemoveEdge(TData nodeA, TData nodeB)
        {
            GraphNode<TData> graphNodeA, graphNodeB;

            if(_nodeDictionary.TryGetValue(nodeA, out graphNodeA) && _nodeDictionary.TryGetValue(nodeB, out graphNodeB))
                return RemoveEdge(graphNodeA, graphNodeB);

            return false;
        }

        public bool RemoveEdge(GraphEdge<TData> edge)
        {
            Assert.IsNotNull(edge);

            // Removal goes by endpoints, so it removes the stored edge between them. Duplicates
            // are never added, so that edge is the one passed in.
            return RemoveEdge(edge.NodeA, edge.NodeB);
        }

        public bool RemoveEdge(GraphNode<TData> nodeA, GraphNode<TData> nodeB)
        {
            // Returns false when either endpoint's data is unknown to this graph.
            if(_nodeDictionary.ContainsKey(nodeA.Data) == false || _nodeDictionary.ContainsKey(nodeB.Data) == false)
                return false; // One or more of the nodes do not exist in this graph.

            var edgeCollection = _edgeDictionary[nodeA];
            var edgeIndex = edgeCollection.List.FindIndex(e => (e.NodeA.Equals(nodeA) && e.NodeB.Equals(nodeB)) || (e.NodeA.Equals(nodeB) && e.NodeB.Equals(nodeA)));
            if(edgeIndex == -1)
                return false; // Edge does not exist between node A and node B.

            var edge = edgeCollection.List[edgeIndex];

            edgeCollection.List.RemoveAt(edgeIndex);

            edgeCollection = _edgeDictionary[nodeB];
            // B's list is searched by reference because the edge's position there can differ from
            // its position in A's list.
            edgeCollection.List.Remove(edge);

            _edges.Remove(edge);

            return true;
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<GraphEdge<TData>> GetEdges(TData data)
        {
            GraphNode<TData> graphNode;
            Assert.IsTrue(_nodeDictionary.TryGetValue(data, out graphNode), "Node with data does not exist in graph.");

            return GetEdges(graphNode);            
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<GraphEdge<TData>> GetEdges(GraphNode<TData> node)
        {
            EdgeCollection edgeCollection;
            Assert.IsTrue(_edgeDictionary.TryGetValue(node, out edgeCollection), "Node does not exist in graph.");

            // The returned view is live and reflects later edge additions and removals.
            return edgeCollection.ReadOnlyList;
        }

        public GraphNode<TData> GetNode(TData data)
        {
            GraphNode<TData> graphNode;
            Assert.IsTrue(_nodeDictionary.TryGetValue(data, out graphNode), "Node with data does not exist in graph.");

            return graphNode;
        }

        /// <summary>
        /// Returns one HashSet per connected component. An isolated node yields a one-element set,
        /// and an empty graph yields an empty list.
        /// </summary>
        public List<HashSet<GraphNode<TData>>> GetConnectedSets()
        {
            // Working copy of the nodes that serves as the pool of unvisited nodes; a node leaves
            // it when first reached, so each node is searched once.
            var copiedNodes = new List<GraphNode<TData>>(_nodes);
            var connectedSets = new List<HashSet<GraphNode<TData>>>();

            for(int i = copiedNodes.Count - 1; i >= 0; i--)
            {
                var connectedSet = new HashSet<GraphNode<TData>>();
                var searching = new List<GraphNode<TData>> { copiedNodes[i] };
                copiedNodes.RemoveAt(i);

                while(searching.Count > 0)
                {
                    var search = searching[searching.Count - 1];
                    searching.RemoveAt(searching.Count - 1);
                    connectedSet.Add(search);

                    var edges = GetEdges(search);

                    foreach(var edge in edges)
                    {
                        // Picks the far endpoint. For a self-loop this is the search node itself,
                        // which is already out of the pool, so IndexOf returns -1.
                        var node = edge.NodeA == search ? edge.NodeB : edge.NodeA;
                        var nodeIndex = copiedNodes.IndexOf(node);

                        if(nodeIndex != -1)
                        {                            
                            searching.Add(node);
                            copiedNodes.RemoveAt(nodeIndex);
                            // Each extra removal lowers i, so after the outer i-- it again points
                            // at the pool's last entry. For example, with 4 nodes, seed 3 linked
                            // to node 0 leaves 2 nodes, and i goes 3→2→1, the last index.
                            i--;
                        }
                    }
                }

                connectedSets.Add(connectedSet);
            }

            return connectedSets;
        }

        /// <summary>
        /// Value type whose fields are references, so a copy read from the dictionary still adds to
        /// and removes from the stored list.
        /// </summary>
        private struct EdgeCollection
        {
            public List<GraphEdge<TData>> List;
            public System.Collections.ObjectModel.ReadOnlyCollection<GraphEdge<TData>> ReadOnlyList;
        }
    }
}
