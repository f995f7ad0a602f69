/*
 * Narrows a candidate entity list to the entities the originator holds under StatisticKey.Actions
 * in the character system, as the owned-entity step of an owned-type constraint.
 */
using ContentModel;

using Telmero.Storage;
using Telmero.Statistic;
using System.Linq;
using System.Collections.Generic;
using Storage;

namespace Telmero.Resolving.Constraints
{
    public class ActionConstraintExecutor : OwnedTypeConstraintExecutor
    {
        public ActionConstraintExecutor(Character originator, EntityConstraint constraint, EffectType effectType, SelectionNode selectionNode)
            : base(originator, constraint, effectType, selectionNode) { }

        protected override List<PersistEntity> OwnedEntities(List<PersistEntity> entityList)
        {
            List<PersistEntity> owned = Repository.Game.CharacterSystem.GetValues(_originator, StatisticKey.Actions);
            
            // With no stored actions nothing can match, so the shared empty list is returned
            // without intersecting.
            if (owned == null || owned.Count == 0)
                return EmptyList;

            // Intersect keeps the order of entityList, drops duplicates and compares entities by
            // their equality.
            return entityList.Intersect(owned).ToList();
        }
    }
}
