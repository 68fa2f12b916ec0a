/*
 * Undirected link between two nodes of one GraphTree. The tree creates it and stores the same
 * instance in its own edge list and in both endpoints' lists, and it ignores the order of NodeA
 * and NodeB when matching.
 */
using UnityEngine;

namespace PelviVio
{
    public class GraphEdge<TData>
    {
        private GraphTree<TData> _tree;
        private GraphNode<TData> _nodeA;
        private GraphNode<TData> _nodeB;

        public GraphEdge(GraphTree<TData> tree, GraphNode<TData> nodeA, GraphNode<TData> nodeB)
        {
            _tree = tree;
            _nodeA = nodeA;
            _nodeB = nodeB;
        }

        public GraphTree<TData> Tree { get { return _tree; } }
        public GraphNode<TData> NodeA { get { return _nodeA; } }
        public GraphNode<TData> NodeB { get { return _nodeB;  } }
    }
}
