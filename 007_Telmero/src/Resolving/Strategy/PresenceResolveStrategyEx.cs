using System;
using System.Collections.Generic;

using Telmero.Wrappers;
using ContentModel;

namespace Telmero.Resolving.Strategy
{
    [Serializable]
    public class PresenceResolveStrategyEx : ResolveStrategyEx
    {
        public PresenceResolveStrategyEx
            (PersonalizedActor initiator,
            Rules.ResolveRule resolveRule,
            SelectionInfo selectionInfo,
            IResolverChoiceSelector choiceSelector,
            PrerequisiteWrapperBase action, EffectEx effectEx, ResolveSection resolveSection)
            : base (initiator, resolveRule, selectionInfo, choiceSelector, action, effectEx, resolveSection)
        {
        }

        /// <summary>
        /// A presence selection yields every entity of one node instead of one entity. That node is
        /// the last one of the chain that has a query and names no entity. Nodes before it resolve
        /// one entity each, as in the default walk, and these owners go onto the chain. If one of them
        /// has a query and yields nothing, the result is null, because the set would then come from no
        /// owner. The set is every entity under the last owner (ProcessAllNode), kept to the valid
        /// types and without duplicates. Nodes after it only record the terminal node. The title is
        /// the set node's text. The result is null when the set is empty.
        /// </summary>
        public override SelectionItemResolveInfo ProcessNodes()
        {
            NodeItem presenceItem = null;
            for (NodeItem item = _info.RootNodeItem; item != null; item = item.NextNodeItem)
            {
                if ((item.Node.SelectionQuery != null) && (item.EntityID == Guid.Empty))
                {
                    presenceItem = item;
                }
            }
            if (presenceItem == null)
            {
                return null;
            }

            PersistEntity entity = null;
            NodeItem nodeItem = _info.RootNodeItem;
            for (; nodeItem != presenceItem; nodeItem = nodeItem.NextNodeItem)
            {
                if (entity != null)
                    _entityChains.Add(entity);

                // ProcessNode follows links without consuming the items after them, so the walk
                // cannot run past the presence node.
                entity = ProcessNode(entity, nodeItem);
                if ((entity == null) && (nodeItem.Node.SelectionQuery != null))
                {
                    return null;
                }
            }

            if (entity != null)
                _entityChains.Add(entity);

            List<PersistEntity> presenceList = new List<PersistEntity>();
            foreach (PersistEntity present in ProcessAllNode(entity, presenceItem))
            {
                if (CheckTypeEquals(present, _info) && !presenceList.Contains(present))
                {
                    presenceList.Add(present);
                }
            }
            if (presenceList.Count == 0)
            {
                return null;
            }

            for (nodeItem = presenceItem.NextNodeItem; nodeItem != null; nodeItem = nodeItem.NextNodeItem)
            {
                if (nodeItem.Node is global::Storage.ISelectionTerminalNode)
                {
                    _terminalNode = (global::Storage.ISelectionTerminalNode)nodeItem.Node;
                }
            }

            return SelectionPresenceItemResolveInfo.Create(presenceList, _terminalNode, _entityChains, presenceItem.Node.Text, _info.Tree.Key);
        }

        /// <summary>
        /// Never returns null. When GetList yields null for the node, an empty list lets callers
        /// enumerate without checking.
        /// </summary>
        private IEnumerable<PersistEntity> ProcessAllNode(PersistEntity entity, NodeItem nodeItem)
        {
            List<PersistEntity> list = GetList(entity, nodeItem.Node);
            if(list != null)
            {
                return list;
            }
            return new List<PersistEntity>();
        }
    }
}
