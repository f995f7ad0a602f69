using System;
using System.Collections.Generic;
using Telmero.Storage;
using ContentModel;
using Storage;

namespace Telmero.Resolving.Strategy
{
    public abstract partial class ResolveStrategyEx
    {
        /// <summary>
        /// Resolves one node of a kind the walk has no handler of its own for and returns the entity
        /// the walk goes on with; it never moves along the chain. Link kinds are followed through
        /// ProcessLinkNode without walking their layer; terminal kinds also become _terminalNode.
        /// Random kinds pick through GetRandomEntity, choice kinds ask through ProcessChoiceNodes,
        /// First takes the first entity of the node's list and Restriction a random one of it. A
        /// List node only prepares the candidates of the next node (PrepareExternalList) and passes
        /// the entity on. Self, self college, player and effect owner nodes give that entity
        /// whatever the incoming one. Containers, clauses, options and the marker kinds that effects
        /// read from the path pass the incoming entity on unchanged. Any other node gives the entity
        /// its item names, else a random entity of its query, else passes the entity on. Null when
        /// the node yields nothing; the caller decides whether that ends the walk.
        /// </summary>
        protected PersistEntity ProcessNode(PersistEntity entity, NodeItem nodeItem)
        {
            SelectionNode node = nodeItem.Node;
            List<PersistEntity> list;

            switch (node.NodeType)
            {
                case SelectionNodeType.LinkNode:
                case SelectionNodeType.LinkNodeRand:
                case SelectionNodeType.SiblingNodeLink:
                    // nodeItem is this method's own copy, so the caller's position is never moved.
                    return ProcessLinkNode(entity, ref nodeItem, false);

                case SelectionNodeType.TerminalNodeLink:
                case SelectionNodeType.TerminalNodeLinkRand:
                    _terminalNode = (ISelectionTerminalNode)node;
                    return ProcessLinkNode(entity, ref nodeItem, false);

                case SelectionNodeType.TerminalNodeRand:
                    // The random value belongs to the terminal; without a query of its own the
                    // incoming entity is the one it applies to.
                    _terminalNode = (ISelectionTerminalNode)node;
                    if (node.SelectionQuery == null)
                    {
                        return entity;
                    }
                    return GetRandomEntity(entity, nodeItem);

                case SelectionNodeType.TerminalNodePred:
                    _terminalNode = (ISelectionTerminalNode)node;
                    return entity;

                case SelectionNodeType.RandomNode:
                case SelectionNodeType.RandomOf:
                    return GetRandomEntity(entity, nodeItem);

                case SelectionNodeType.ChoiceNode:
                case SelectionNodeType.ChoiceOf:
                    return ProcessChoiceNodes(entity, ref nodeItem);

                case SelectionNodeType.First:
                    // GetList has already applied the node's constraints and sorted the candidates.
                    list = GetList(entity, node);
                    if ((list == null) || (list.Count == 0))
                    {
                        return null;
                    }
                    return list[0];

                case SelectionNodeType.Restriction:
                    list = GetList(entity, node);
                    if ((list == null) || (list.Count == 0))
                    {
                        return null;
                    }
                    return RootDB.GetRandomObject(list);

                case SelectionNodeType.List:
                    // The list is read from the incoming entity's statistics and used by the next
                    // GetList call; the incoming entity stays the owner until a node picks from it.
                    if (node.SelectionQuery != null)
                    {
                        PrepareExternalList(entity, node);
                    }
                    return entity;

                case SelectionNodeType.SelfSelection:
                    return _initiator;

                case SelectionNodeType.SelfCollege:
                    return GetSelfCollegeOrClass(node.NodeType);

                case SelectionNodeType.Player:
                    return Repository.Game.SystemObjects.Player;

                case SelectionNodeType.EffectOwner:
                    // The owner is the initiator of the action the effect belongs to; an effect
                    // resolved on its own is owned by the initiator of the resolve.
                    if ((_effectEx != null) && (_effectEx.Owner != null) && (_effectEx.Owner.Initiator != null))
                    {
                        return _effectEx.Owner.Initiator;
                    }
                    return _initiator;

                case SelectionNodeType.TreeContainer:
                case SelectionNodeType.Tree:
                case SelectionNodeType.TreeRef:
                case SelectionNodeType.SelectionClause:
                case SelectionNodeType.OptionNode:
                case SelectionNodeType.DecisionTreeNode:
                case SelectionNodeType.ActorLinkNode:
                case SelectionNodeType.SubjectEnd:
                case SelectionNodeType.RimbalSkillContainer:
                case SelectionNodeType.Spell:
                case SelectionNodeType.Zaval:
                case SelectionNodeType.Perk:
                case SelectionNodeType.RandomPersonContainer:
                case SelectionNodeType.RandomTenantsContainer:
                case SelectionNodeType.EnrollmentPriceParametrs:
                case SelectionNodeType.GetScholarshipToSpend:
                case SelectionNodeType.StudyFactor:
                case SelectionNodeType.FromQueryParams:
                case SelectionNodeType.SimpleCase:
                case SelectionNodeType.ComplexCase:
                case SelectionNodeType.EncounterCharacter:
                    return entity;
            }

            // Type and SelectionRule nodes, and any kind added later: the named entity, else one of
            // the node's query, else the incoming entity.
            if (nodeItem.EntityID != Guid.Empty)
            {
                PersistEntity named = GetEntity(nodeItem);
                if ((named == null) || (node.SelectionQuery == null))
                {
                    return named;
                }
                return CheckEntityCondition(named, node.SelectionQuery.QueryResolveType.Condition);
            }
            if (node.SelectionQuery != null)
            {
                list = GetList(entity, node);
                if ((list == null) || (list.Count == 0))
                {
                    return null;
                }
                return RootDB.GetRandomObject(list);
            }
            return entity;
        }

        /// <summary>
        /// Follows the link node at nodeItem (LinkNode, LinkNodeRand, SiblingNodeLink,
        /// TerminalNodeLink, TerminalNodeLinkRand) from the parent entity, which may be null.
        /// A link whose item names an entity (EntityID) gives that entity when it still exists and
        /// meets the node's query condition; for the random kinds a missing or rejected entity falls
        /// back to a random pick. A link that names nothing offers a choice from the node's list
        /// when an OptionNode follows it in its layer (IsChoiceNode), picks at random for the random
        /// kinds, and otherwise keeps the parent entity if it is of the node's query type.
        /// With walkLayer the items after the link up to the next LinkNode, DecisionTreeNode or
        /// ActorLinkNode (the link's layer) are consumed too: terminal nodes there set _terminalNode
        /// (the deepest one wins), option nodes are passed over, and the others refine the entity
        /// through ProcessNode, the entity they replace being pushed onto _entityChains. nodeItem is
        /// then left on the last item walked, so the caller's loop resumes after the layer; it is
        /// set to null when a random node of the layer yields nothing, which fails the selection.
        /// Without walkLayer, or when called while another link is being followed (_linkLevel), only
        /// the link item is resolved and nodeItem is not moved. Null when the link yields nothing.
        /// </summary>
        protected PersistEntity ProcessLinkNode(PersistEntity entity, ref NodeItem nodeItem, bool walkLayer)
        {
            _linkLevel++;
            try
            {
                SelectionNode node = nodeItem.Node;
                bool isRandomLink = (node.NodeType == SelectionNodeType.LinkNodeRand) || (node.NodeType == SelectionNodeType.TerminalNodeLinkRand);
                Query query = node.SelectionQuery;
                PersistEntity current = null;

                if (nodeItem.EntityID != Guid.Empty)
                {
                    // A named entity is not picked from a list, so a list a List node prepared for
                    // this node must not be left for a later node.
                    _isExternalList = false;
                    current = GetEntity(nodeItem);
                    if ((current != null) && (query != null))
                    {
                        current = CheckEntityCondition(current, query.QueryResolveType.Condition);
                    }
                    if ((current == null) && isRandomLink)
                    {
                        current = GetRandomEntity(entity, nodeItem);
                    }
                }
                else if (nodeItem.IsChoiceNode())
                {
                    // The choice may come back empty (no candidates, or not chosen yet); callers of
                    // choice links accept that.
                    NodeItem choiceItem = nodeItem;
                    current = ProcessChoiceNodes(entity, ref choiceItem);
                }
                else if (isRandomLink)
                {
                    current = GetRandomEntity(entity, nodeItem);
                }
                else if ((entity != null) && ((query == null) || CheckTypeEquals(entity, new Type[] { query.QueryResolveType.Type })))
                {
                    // An unnamed link such as a skill-step terminal under a skill link applies to
                    // the entity already reached.
                    current = entity;
                }

                // A link inside another link's walk leaves the layer to the outer walk.
                if (!walkLayer || (_linkLevel > 1))
                {
                    return current;
                }

                NodeItem item = nodeItem;
                while (item.NextNodeItem != null)
                {
                    NodeItem next = item.NextNodeItem;
                    SelectionNodeType nextType = next.Node.NodeType;
                    if ((nextType == SelectionNodeType.LinkNode) || (nextType == SelectionNodeType.DecisionTreeNode) || (nextType == SelectionNodeType.ActorLinkNode))
                    {
                        // The next layer, or an actor link that walks the rest of the chain itself,
                        // belongs to the caller.
                        break;
                    }
                    item = next;

                    if (nextType == SelectionNodeType.OptionNode)
                    {
                        // Options only mark the link as a choice; they were read above.
                        continue;
                    }
                    if (current == null)
                    {
                        // With no entity there is nothing to refine, but the terminal the selection
                        // ends in is still recorded.
                        if (item.Node is ISelectionTerminalNode)
                        {
                            _terminalNode = (ISelectionTerminalNode)item.Node;
                        }
                        continue;
                    }

                    PersistEntity refined = ProcessNode(current, item);
                    if (refined != current)
                    {
                        _entityChains.Add(current);
                    }
                    current = refined;

                    if (current == null)
                    {
                        switch (nextType)
                        {
                            case SelectionNodeType.RandomNode:
                            case SelectionNodeType.RandomOf:
                            case SelectionNodeType.LinkNodeRand:
                            case SelectionNodeType.TerminalNodeRand:
                            case SelectionNodeType.TerminalNodeLinkRand:
                                // Random node types must yield an entity.
                                nodeItem = null;
                                return null;
                        }
                    }
                }

                nodeItem = item;
                return current;
            }
            finally
            {
                _linkLevel--;
            }
        }
    }
}
