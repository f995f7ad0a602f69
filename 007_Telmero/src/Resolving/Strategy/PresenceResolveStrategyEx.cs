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
