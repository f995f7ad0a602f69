/*
 * Limits combat targets to the originator's current opponent when that opponent is a Monster. Duel
 * combats and opponents that are not monsters give EmptyList, and the incoming entityList is not
 * used.
 */
using System.Collections.Generic;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;
using Storage;

namespace Telmero.Resolving.Constraints
{
    public class MonsterConstraintExecutor : OriginatorConstraintExecutor
    {
        public MonsterConstraintExecutor(Character originator, EntityConstraint constraint, EffectType effectType, SelectionNode selectionNode)
            : base(originator, constraint, effectType, selectionNode)
        {
        }

        protected override List<PersistEntity> CombatEntities(List<PersistEntity> entityList)
        {
            // The duel check comes first, so no opponent lookup is made in duel combat.
            if (Repository.Game.CombatSystem.CurrentCombat.IsDuelCombat)
                return EmptyList;
            var target = Repository.Game.CombatSystem.CurrentCombat.GetOpponent(_originator);
            // Returns a new one-element list each time, not a shared list.
            if (target is Monster)
                return new List<PersistEntity>() { target };
            return EmptyList;
        }
    }
}
