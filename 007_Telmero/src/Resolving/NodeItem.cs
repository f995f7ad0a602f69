/*
 * A node item is one link in a doubly linked chain of selection steps. Each item pairs a
 * SelectionNode with its SelectionInfo and the Guid of the entity chosen for it. Setting
 * NextNodeItem also points the new item's parent back at this one, so GetRoot and GetLast can walk
 * the chain either way. An item's entity type comes from its node, or from earlier items when the
 * node carries none.
 */
using System;
using Telmero.Storage;
using ContentModel;
using Storage;

namespace Telmero.Resolving
{
    [Serializable]
    public class NodeItem
    {
        private SelectionInfo _selectionInfo;

        private NodeItem _parentNodeItem;
        private NodeItem _nextNodeItem;

        private SelectionNode _node;
        private Guid _entityID;

        public NodeItem(SelectionInfo selectionInfo, SelectionNode node)
        {
            _selectionInfo = selectionInfo;
            _node = node;
        }

        public NodeItem NextNodeItem
        {
            get { return _nextNodeItem; }
            set
            {
                _nextNodeItem = value;
                // This back-link is the only place ParentNodeItem is ever assigned.
                _nextNodeItem._parentNodeItem = this;
            }
        }

        public NodeItem ParentNodeItem
        {
            get { return _parentNodeItem; }
        }

        public SelectionNode Node
        {
            get { return _node; }
        }

        public Guid EntityID
        {
            get { return _entityID; }
            set { _entityID = value; }
        }

        public SelectionInfo SelectionInfo
        {
            get { return _selectionInfo; }
        }

        public Type GetEntityType()
        {
            Type type = null;
            switch (_node.NodeType)
            {
                case SelectionNodeType.TreeRef:
                    // A tree reference takes its type from the first child's tree; with no
                    // children the result stays null.
                    if (_node.ChildNodes.Count > 0)
                    {
                        type = _node.ChildNodes[0].SelectionTree.GetEntityType();
                    }
                    break;
                case SelectionNodeType.List:
                    type = ((SelectionListNode)_node).EntityType;
                    break;
                case SelectionNodeType.Tree:
                    type = _node.SelectionTree.GetEntityType();
                    break;
                default:
                    // Other node types carry no type of their own, so the search recurses up the
                    // parent chain, and an item with no parent yields null.
                    type = _parentNodeItem == null ? null : _parentNodeItem.GetEntityType();
                    break;
            }

            return type;
        }
        
        /// <summary>
        /// This follows parent links up to the item that has no parent and returns it; a lone item
        /// returns itself.
        /// </summary>
        public NodeItem GetRoot()
        {
            var item = this;

            while (item._parentNodeItem != null)
            {
                if (item.ParentNodeItem == null)
                {
                    return item;
                }

                item = item.ParentNodeItem;
            }

            return item;
        }
        /// <summary>
        /// This follows next links down to the item that has no successor; a lone item returns
        /// itself.
        /// </summary>
        public NodeItem GetLast()
        {
            var item = this;

            while (item._nextNodeItem != null)
            {
                if (item.NextNodeItem == null)
                {
                    break;
                }

                item = item._nextNodeItem;
            }

            return item;
        }


        /// <summary>
        /// This is true only when the node has a selection query whose resolve type is exactly the
        /// given type.
        /// </summary>
        public bool GetResolveType(Type type)
        {
            if (_node.SelectionQuery == null || _node.SelectionQuery.QueryResolveType.Type != type)
                return false;

            return true;
        }
    }
}
