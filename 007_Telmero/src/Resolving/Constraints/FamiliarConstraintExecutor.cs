/*
 * Supplies the familiars in the current combat as the entities an originator constraint works on.
 * CombatEntities builds a new list holding the originator's familiar and then the combat
 * opponent's familiar, and it skips any familiar that is missing.
 */
using System.Collections.Generic;
using Telmero.Storage;
using ContentModel;
using Storage;

namespace Telmero.Resolving.Constraints
{
    public class FamiliarConstraintExecutor : OriginatorConstraintExecutor
    {
        public FamiliarConstraintExecutor(Character originator, EntityConstraint constraint, EffectType effectType, SelectionNode selectionNode)
            : base(originator, constraint, effectType, selectionNode)
        {
        }

        protected override List<PersistEntity> CombatEntities(List<PersistEntity> entityList)
        {
            var sourceList = new List<PersistEntity>();
            if (_originator.Familiar != null)
            {
                sourceList.Add(_originator.Familiar);
            }
            // GetOpponent's result goes through an as cast, so an opponent that is not a Character
            // becomes null and adds nothing.
            var opponent = Repository.Game.CombatSystem.CurrentCombat.GetOpponent(_originator) as Character;
            if (opponent != null && opponent.Familiar != null)
            {
                sourceList.Add(opponent.Familiar);
            }
            return sourceList;
        }
    }
}
