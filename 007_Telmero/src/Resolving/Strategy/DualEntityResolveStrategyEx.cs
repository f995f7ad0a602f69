/*
 * Resolves a selection that links two entities. ProcessNodes resolves the first link node starting
 * from the initiator and the second starting from no entity, keeps each layer's chain, and packs
 * both entities and both chains into a SelectionRelationItemResolveInfo. _treeLevel carries the
 * layer number into ProcessChoiceNodes, which passes it to the choice selector as ChoiceLevel.
 */
using System.Collections.Generic;
using System.Linq;
using Telmero.Wrappers;
using Storage;

namespace Telmero.Resolving.Strategy
{
    [System.Serializable]
    public class DualEntityResolveStrategyEx : ResolveStrategyEx
    {
        /// <summary>
        /// The layer being resolved: 0 for the first link node and 1 for the second. ProcessNodes
        /// resets it before each layer.
        /// </summary>
        private int _treeLevel;

        public DualEntityResolveStrategyEx(
            ContentModel.PersonalizedActor initiator,
            Rules.ResolveRule resolveRule,
            SelectionInfo selectionInfo,
            IResolverChoiceSelector choiceSelector,
            PrerequisiteWrapperBase action,
            EffectEx effectEx,
            ResolveSection resolveSection)
            : base(initiator, resolveRule, selectionInfo, choiceSelector, action, effectEx, resolveSection)
        {
        }

        public override SelectionItemResolveInfo ProcessNodes()
        {
            // At least two link nodes are needed, or the indexing below throws; any further nodes
            // are ignored.
            List<NodeItem> linkNodes = _info.ToListLinkNodes().ToList();

            NodeItem first  = linkNodes[0];
            NodeItem second = linkNodes[1];

            // These flags are read before ProcessLinkNode, which receives the node by ref and can
            // reassign it.
            bool firstIsChoice = first.IsChoiceNode();
            bool secondIsChoice = second.IsChoiceNode();

            List<ContentModel.PersistEntity> firstEntityChain = new List<ContentModel.PersistEntity>();
            List<ContentModel.PersistEntity> secondEntityChain = new List<ContentModel.PersistEntity>();

            // пытаемся получить первый слой
            _entityChains = new List<ContentModel.PersistEntity>();
            _treeLevel = 0;
            // The first layer starts from the one who acts, so a link that names nobody there is
            // the initiator (a duel's challenger, one side of a relationship).
            ContentModel.PersistEntity firstEntity = ProcessLinkNode(_initiator, ref first, true);
            // A null result aborts only on a non-choice node; a choice node with no pick continues
            // with an empty chain.
            if (firstEntity == null && !firstIsChoice)
            {
                return null;
            }
            // Keeps a reference to the list filled by the first layer; _entityChains gets a new
            // list next, so this one is not overwritten.
            firstEntityChain = firstEntity != null ? _entityChains : firstEntityChain;

            // пытаемся получить второй слой
            _entityChains = new List<ContentModel.PersistEntity>();
            _treeLevel = 1;
            ContentModel.PersistEntity secondEntity = ProcessLinkNode(null, ref second, true);
            if (secondEntity == null && !secondIsChoice)
            {
                return null;
            }
            secondEntityChain = secondEntity != null ? _entityChains : secondEntityChain;

            return SelectionRelationItemResolveInfo.Create(
                firstEntity, firstEntityChain, secondEntity, secondEntityChain, _terminalNode, _info.Tree.Key);
        }

        protected override ContentModel.PersistEntity ProcessChoiceNodes(ContentModel.PersistEntity entity, ref NodeItem nodeItem)
        {
            List<ContentModel.PersistEntity> entityList = GetList(entity, nodeItem.Node);
            // No candidates means no pick, and the selector is not called.
            if (entityList == null || entityList.Count == 0)
            {
                return null;
            }
            // ChoiceLevel takes the current layer and the field is then incremented. For example,
            // layer 0 gives ChoiceLevel 0 and leaves _treeLevel at 1.
            var context = new ChoiceOfContext(_initiator, entityList, nodeItem.Node.SelectionTree.Key, 
                _action, _effectEx, _resolveSection, entity, _info, nodeItem)
                              {
                                  ChoiceLevel = _treeLevel++
                              };
            return _choiceSelector.Choice(context);
        }
    }
}
