/*
 * Tree node that adds itself to its parent's Children set on construction and stores its depth, 0
 * for a root and otherwise the parent's depth plus one. Peers returns the parent's set, which
 * includes this node, and is null for a root. HasBinding hands the comparison to the supplied
 * TreeNodeBindingComparer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UnityTools.UI
{
    public class UITreeNode
    {
        public readonly UITreeNode Parent;
        public readonly UITreeNodeBinding Binding;
        public HashSet<UITreeNode> Children;

        public HashSet<UITreeNode> Peers => Parent?.Children;

        public int Depth { get; }

        public UITreeNode(UITreeNode parent, UITreeNodeBinding binding)
        {
            Parent = parent;
            Parent?.Children.Add(this);

            Depth = Parent == null ? 0 : Parent.Depth + 1;

            Children = new HashSet<UITreeNode>();

            Binding = binding;
        }

        public bool HasBinding(TreeNodeBindingComparer comparer, UITreeNodeBinding compareTo)
        {
            return comparer(Binding, compareTo);
        }
    }
}
