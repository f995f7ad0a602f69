/*
 * Keeps key/value pairs in a red-black binary search tree ordered by an IComparer, so lookups,
 * inserts and removals each walk a single root-to-leaf path. RedBlackNode holds the key, value,
 * color and parent and child links. RedBlackTree owns the root, one shared black sentinel that
 * stands for every empty child, and a count. Insert descends to a sentinel, links a red node there
 * and calls RebalanceAfterInsert; Remove finds the node, splices it out in Delete and calls
 * RestoreAfterDelete when a black node was removed. Both fix-ups recolor and call RotateLeft or
 * RotateRight, and the link-updating code treats a node with a null Parent as the root.
 */
using System;
using System.Collections.Generic;

/* Red Black binary tree implementation.
 */

namespace Common.Collections
{
    /// <summary>
    /// Plain holder with no checks of its own: the tree sets every link and color, and a node built
    /// here has null links until Insert replaces its children with the sentinel.
    /// </summary>
    public class RedBlackNode<V,T>
    {
        /// <summary>
        /// Used for the sentinel and for the placeholder in Delete; the key and value take their
        /// type defaults.
        /// </summary>
        public RedBlackNode()
            : this(default(V), default(T))
        {

        }

        public RedBlackNode(V key, T value)
        {
            // New nodes start red so that linking one in never changes any path's black count;
            // only the no-red-child-under-red rule can break, and RebalanceAfterInsert repairs
            // that.
            _color = RedBlackNodeColor.Red;
            _key = key;
            _value = value;
        }

        private V _key;
        public V Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }

        private T _value;
        public T Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        private RedBlackNodeColor _color;

        private RedBlackNode<V, T> _parent;
        public RedBlackNode<V, T> Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                _parent = value;
            }
        }

        private RedBlackNode<V, T> _left;
        public RedBlackNode<V, T> Left
        {
            get
            {
                return _left;
            }
            set
            {
                _left = value;
            }
        }

        private RedBlackNode<V, T> _right;
        public RedBlackNode<V, T> Right
        {
            get
            {
                return _right;
            }
            set
            {
                _right = value;
            }
        }

        public RedBlackNodeColor Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
            }
        }
    }

    /// <summary>
    /// Keys are unique: Insert rejects a duplicate rather than overwriting its value.
    /// </summary>
    public class RedBlackTree<V, T>
    {
        /// <summary>
        /// Defines the ordering for every search and for the side chosen in Insert, so it must give
        /// the same answers for the life of the tree.
        /// </summary>
        private IComparer<V> _comparer;

        private RedBlackNode<V, T> _root;

        /// <summary>
        /// One black node stands for every empty child, so color tests on children never meet null.
        /// Delete may rewrite its Parent so that RestoreAfterDelete can climb from it.
        /// </summary>
        private RedBlackNode<V, T> _sentinelNode;

        private long _count;

        public RedBlackTree()
            : this(null)
        {

        }

        public RedBlackTree(IComparer<V> comparer)
        {
            if (comparer == null)
            {
                _comparer = Comparer<V>.Default;
            }
            else
            {
                _comparer = comparer;
            }

            _sentinelNode = new RedBlackNode<V, T>();
            _sentinelNode.Color = RedBlackNodeColor.Black;
            // An empty tree is the sentinel itself, so every descent loop stops at once.
            _root = _sentinelNode;
        }

        /// <summary>
        /// Incremented only after a successful insert and decremented only when Remove finds the
        /// key; the setter overwrites the number without touching the tree.
        /// </summary>
        public long Count
        {
            get
            {
                return _count;
            }
            set
            {
                _count = value;
            }
        }

        public T this[V key]
        {
            get
            {
                // Find returns null for a missing or null key, so reading Value then throws
                // NullReferenceException.
                return Find(key).Value;
            }
        }

        public void Insert(V key, T value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("");
            }

            RedBlackNode<V, T> insertNode = new RedBlackNode<V, T>(key, value);
            RedBlackNode<V, T> x = _root;
            int result = 0;

            // insertNode.Parent trails x, so when x reaches the sentinel Parent is the node the
            // new one hangs from; it stays null only for an empty tree.
            while (x != _sentinelNode)
            {
                insertNode.Parent = x;
                result = _comparer.Compare(key, x.Key);
                // A duplicate key throws here, before anything is linked, so the tree and Count
                // stay unchanged.
                if (result == 0)
                {
                    throw new InvalidOperationException("A node with the same key already exists");
                }
                else if (result > 0)
                {
                    x = x.Right;
                }
                else
                {
                    x = x.Left;
                }
            }

            insertNode.Left = _sentinelNode;
            insertNode.Right = _sentinelNode;
            if (insertNode.Parent != null)
            {
                // The key is compared with the parent again to choose the side; this repeats the
                // result of the last comparison in the loop.
                result = _comparer.Compare(insertNode.Key, insertNode.Parent.Key);
                if (result > 0)
                {
                    insertNode.Parent.Right = insertNode;
                }
                else
                {
                    insertNode.Parent.Left = insertNode;
                }
            }
            else
            {
                _root = insertNode;
            }

            RebalanceAfterInsert(insertNode);
            _count++;
        }

        // To remove a node with key is equal to k
        public void Remove(V key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key is null");
            }

            // Find would return null for a null key; the check above makes Remove throw instead.
            RedBlackNode<V, T> deleteNode = Find(key);
            if (deleteNode == null)
            {
                // Removing an absent key does nothing and leaves Count unchanged.
                return;
            }

            Delete(deleteNode);
            _count--;
        }

        public bool ContainsKey(V key)
        {
            if (Find(key) != null)
            {
                return true;
            }

            return false;
        }

        // To find a node with key is equal to k
        private RedBlackNode<V, T> Find(V key)
        {
            if (key == null)
            {
                return null;
            }

            RedBlackNode<V, T> x = _root;
            // Each step goes left for a smaller key and right for a larger one; reaching the
            // sentinel means the key is absent.
            while (x != _sentinelNode)
            {
                int result = _comparer.Compare(key, x.Key);
                if (result == 0)
                {
                    break;
                }
                else if (result < 0)
                {
                    x = x.Left;
                }
                else
                {
                    x = x.Right;
                }
            }
            if (x == _sentinelNode)
            {
                return null;
            }

            return x;
        }

        /// <summary>
        /// Walks up from the new red node until no red node has a red parent. Example: inserting 1,
        /// 2, 3 into an empty tree links red 3 under red 2, whose uncle is the black sentinel; the
        /// mirror branch then blackens 2, reddens 1 and rotates left at 1, leaving 2 as a black
        /// root with red children 1 and 3.
        /// </summary>
        private void RebalanceAfterInsert(RedBlackNode<V, T> node)
        {
            // The grandparent exists because a red parent cannot be the root, which is blackened
            // at the end of each fix-up.
            while ((node != _root) && (node.Parent.Color == RedBlackNodeColor.Red))
            {
                RedBlackNode<V, T> uncle;
                if (node.Parent == node.Parent.Parent.Left)
                {
                    uncle = node.Parent.Parent.Right;
                    // Red uncle: parent and uncle turn black and the grandparent red, which keeps
                    // black counts, and the loop continues from the grandparent, which may now
                    // have a red parent.
                    if ((uncle != null) && (uncle.Color == RedBlackNodeColor.Red))
                    {
                        node.Parent.Color = RedBlackNodeColor.Black;
                        uncle.Color = RedBlackNodeColor.Black;
                        node.Parent.Parent.Color = RedBlackNodeColor.Red;
                        node = node.Parent.Parent;
                    }
                    else
                    {
                        // The node is an inner grandchild; rotating at the parent turns this into
                        // the outer case, so a single rotation at the grandparent finishes.
                        if (node == node.Parent.Right)
                        {
                            node = node.Parent;
                            RotateLeft(node);
                        }

                        // The parent turns black and the grandparent red, then the rotation lifts
                        // the parent into the grandparent's place; with a black parent the loop
                        // ends.
                        node.Parent.Color = RedBlackNodeColor.Black;
                        node.Parent.Parent.Color = RedBlackNodeColor.Red;
                        RotateRight(node.Parent.Parent);
                    }
                }
                else
                {
                    // Mirror image of the branch above, with left and right swapped.
                    uncle = node.Parent.Parent.Left;
                    if ((uncle != null) && (uncle.Color == RedBlackNodeColor.Red))
                    {
                        node.Parent.Color = RedBlackNodeColor.Black;
                        uncle.Color = RedBlackNodeColor.Black;
                        node.Parent.Parent.Color = RedBlackNodeColor.Red;
                        node = node.Parent.Parent;
                    }
                    else
                    {
                        if (node == node.Parent.Left)
                        {
                            node = node.Parent;
                            RotateRight(node);
                        }

                        node.Parent.Color = RedBlackNodeColor.Black;
                        node.Parent.Parent.Color = RedBlackNodeColor.Red;
                        RotateLeft(node.Parent.Parent);
                    }
                }
            }
            // Case 1 may have turned the root red; blackening it adds one black to every path
            // alike.
            _root.Color = RedBlackNodeColor.Black;
        }

        /// <summary>
        /// Lifts node's right child into node's place: node becomes that child's left child, and
        /// the child's former left subtree becomes node's right subtree, so in-order key order is
        /// unchanged. The sentinel checks keep its Parent from being overwritten here.
        /// </summary>
        private void RotateLeft(RedBlackNode<V, T> node)
        {
            RedBlackNode<V, T> rightChild = node.Right;
            node.Right = rightChild.Left;
            if (rightChild.Left != _sentinelNode)
            {
                rightChild.Left.Parent = node;
            }
            if (rightChild != _sentinelNode)
            {
                rightChild.Parent = node.Parent;
            }
            // A null Parent means node was the root, so the root reference moves to the lifted
            // child.
            if (node.Parent != null)
            {
                if (node == node.Parent.Left)
                {
                    node.Parent.Left = rightChild;
                }
                else
                {
                    node.Parent.Right = rightChild;
                }
            }
            else
            {
                _root = rightChild;
            }

            rightChild.Left = node;
            if (node != _sentinelNode)
            {
                node.Parent = rightChild;
            }
        }

        /// <summary>
        /// Mirror of RotateLeft: the left child rises, node becomes its right child, and the
        /// child's old right subtree becomes node's left subtree.
        /// </summary>
        private void RotateRight(RedBlackNode<V, T> node)
        {
            RedBlackNode<V, T> leftChild = node.Left;
            node.Left = leftChild.Right;
            if (leftChild.Right != _sentinelNode)
            {
                leftChild.Right.Parent = node;
            }
            if (leftChild != _sentinelNode)
            {
                leftChild.Parent = node.Parent;
            }
            if (node.Parent != null)
            {
                if (node == node.Parent.Right)
                {
                    node.Parent.Right = leftChild;
                }
                else
                {
                    node.Parent.Left = leftChild;
                }
            }
            else
            {
                _root = leftChild;
            }

            leftChild.Right = node;
            if (node != _sentinelNode)
            {
                node.Parent = leftChild;
            }
        }

        /// <summary>
        /// Unlinks node or, when it has two children, its in-order successor, whose key and value
        /// are then copied into node; in that case node's object stays in the tree holding the
        /// successor's contents.
        /// </summary>
        private void Delete(RedBlackNode<V, T> node)
        {
            // This initial node is discarded; splicedNode is reassigned on every path.
            RedBlackNode<V, T> splicedNode = new RedBlackNode<V, T>();
            RedBlackNode<V, T> splicedChild;

            if ((node.Left == _sentinelNode) || (node.Right == _sentinelNode))
            // if the node has only one sub(left or right), splicedNode is the node itself, easy case
            {
                splicedNode = node;
            }
            else
            {
                // if the node has two subs, anyone can be splicedNode, but for code beauty, I use the right one. The splicedNode will NEVER have two subs at the same time
                splicedNode = node.Right;
                // The leftmost node of the right subtree is the successor and has no left child,
                // so it has at most one child. Example: deleting 5, whose right child is 7 with
                // left child 6, selects 6.
                while (splicedNode.Left != _sentinelNode)
                {
                    splicedNode = splicedNode.Left;
                }
            }

            // splicedChild is the one real child or, when there is none, the sentinel.
            if (splicedNode.Left != _sentinelNode)
            {
                splicedChild = splicedNode.Left;
            }
            else
            {
                splicedChild = splicedNode.Right;
            }

            // This may set the sentinel's Parent; RestoreAfterDelete relies on that to find the
            // parent and sibling when the removed node had no children.
            splicedChild.Parent = splicedNode.Parent;

            if (splicedNode.Parent != null)
            {
                if (splicedNode == splicedNode.Parent.Left)
                {
                    splicedNode.Parent.Left = splicedChild;
                }
                else
                {
                    splicedNode.Parent.Right = splicedChild;
                }
            }
            else
            {
                _root = splicedChild;
            }

            if (splicedNode != node)
            {
                node.Key = splicedNode.Key;
                node.Value = splicedNode.Value;
            }

            // Removing a red node changes no black count; removing a black one leaves every path
            // through splicedChild one black short.
            if (splicedNode.Color == RedBlackNodeColor.Black)
            {
                RestoreAfterDelete(splicedChild);
            }
        }

        /// <summary>
        /// node carries one extra black. The loop either moves it up the tree or absorbs it with
        /// rotations, and ends when node is red or is the root.
        /// </summary>
        private void RestoreAfterDelete(RedBlackNode<V, T> node)
        {
            while ((node != _root) && (node.Color == RedBlackNodeColor.Black))
            {
                RedBlackNode<V, T> siblingNode;
                if (node == node.Parent.Left)
                {
                    siblingNode = node.Parent.Right;
                    // Red sibling: recoloring and rotating at the parent gives node a black
                    // sibling, so one of the cases below applies.
                    if (siblingNode.Color == RedBlackNodeColor.Red)
                    {
                        siblingNode.Color = RedBlackNodeColor.Black;
                        node.Parent.Color = RedBlackNodeColor.Red;
                        RotateLeft(node.Parent);
                        siblingNode = node.Parent.Right;
                    }

                    // The sibling has two black children: making it red removes one black from its
                    // side as well, so the shortfall moves up to the parent.
                    if ((siblingNode.Left.Color == RedBlackNodeColor.Black) &&
                        (siblingNode.Right.Color == RedBlackNodeColor.Black))
                    {
                        siblingNode.Color = RedBlackNodeColor.Red;
                        node = node.Parent;
                        continue;
                    }
                    else if (siblingNode.Right.Color == RedBlackNodeColor.Black)
                    {
                        // Only the sibling's near child is red: rotating at the sibling makes the
                        // red child the far one for the final case.
                        siblingNode.Left.Color = RedBlackNodeColor.Black;
                        siblingNode.Color = RedBlackNodeColor.Red;
                        RotateRight(siblingNode);
                        siblingNode = node.Parent.Right;
                    }

                    // The sibling takes the parent's color, and the parent and the far child turn
                    // black; the rotation then adds one black to node's side. Setting node to the
                    // root ends the loop.
                    siblingNode.Color = node.Parent.Color;
                    node.Parent.Color = RedBlackNodeColor.Black;
                    siblingNode.Right.Color = RedBlackNodeColor.Black;
                    RotateLeft(node.Parent);
                    node = _root;
                }
                else
                {
                    // Mirror image of the branch above, with left and right swapped.
                    siblingNode = node.Parent.Left;
                    if (siblingNode.Color == RedBlackNodeColor.Red)
                    {
                        siblingNode.Color = RedBlackNodeColor.Black;
                        node.Parent.Color = RedBlackNodeColor.Red;
                        RotateRight(node.Parent);
                        siblingNode = node.Parent.Left;
                    }

                    if ((siblingNode.Right.Color == RedBlackNodeColor.Black) &&
                        (siblingNode.Left.Color == RedBlackNodeColor.Black))
                    {
                        siblingNode.Color = RedBlackNodeColor.Red;
                        node = node.Parent;
                        continue;
                    }
                    else if (siblingNode.Left.Color == RedBlackNodeColor.Black)
                    {
                        siblingNode.Right.Color = RedBlackNodeColor.Black;
                        siblingNode.Color = RedBlackNodeColor.Red;
                        RotateLeft(siblingNode);
                        siblingNode = node.Parent.Left;
                    }

                    siblingNode.Color = node.Parent.Color;
                    node.Parent.Color = RedBlackNodeColor.Black;
                    siblingNode.Left.Color = RedBlackNodeColor.Black;
                    RotateRight(node.Parent);
                    node = _root;
                }
            }
            // Absorbs the extra black: a red node turns black, and a root just stays black.
            node.Color = RedBlackNodeColor.Black;
        }
    }
}
