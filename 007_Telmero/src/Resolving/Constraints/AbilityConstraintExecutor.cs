/*
 * Narrows a list of candidate entities to the abilities the originating character holds, as read
 * from the character system's Abilities values.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;
using Storage;
using Telmero.Statistic;

#endregion

namespace Telmero.Resolving.Constraints
{
    public class AbilityConstraintExecutor : OwnedTypeConstraintExecutor
    {
        public AbilityConstraintExecutor(Character originator, EntityConstraint constraint, EffectType effectType,
                                         SelectionNode selectionNode)
            : base(originator, constraint, effectType, selectionNode)
        {
        }

        protected override List<PersistEntity> OwnedEntities(List<PersistEntity> entityList)
        {
            List<PersistEntity> values = Repository.Game.CharacterSystem.GetValues(_originator, StatisticKey.Abilities);
            // No recorded abilities gives the shared EmptyList. Otherwise Intersect keeps the
            // candidates' order and returns each match only once.
            if (values == null || values.Count == 0)
            {
                return EmptyList;
            }
            return entityList.Intersect(values).ToList();
        }
    }
}
