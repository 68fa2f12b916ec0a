/*
 * Wraps one data value in a GraphTree. Edges is not stored on the node; each read looks it up from
 * the tree by Data, which asserts if the node has been removed.
 */
using UnityEngine;

namespace PelviVio
{
    public class GraphNode<TData>
    {
        private GraphTree<TData> _tree;
        private TData _data;

        public GraphNode(GraphTree<TData> tree, TData data)
        {
            _tree = tree;
            _data = data;
        }

        public GraphTree<TData> Tree { get { return _tree; } }
        public TData Data { get { return _data;  } }
        public System.Collections.ObjectModel.ReadOnlyCollection<GraphEdge<TData>> Edges { get { return _tree.GetEdges(Data); } }
    }
}
