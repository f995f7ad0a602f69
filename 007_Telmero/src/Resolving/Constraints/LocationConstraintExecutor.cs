/*
 * Supplies the one location that counts as the originator's combat scope. In a duel it is the
 * duel's location, or the originator's owner location if the duel has none; outside a duel it is
 * the current location.
 */
using System.Collections.Generic;
using ContentModel;
using Telmero.Storage;
using Telmero.CombatAndDuel;
using Storage;

namespace Telmero.Resolving.Constraints
{
    public class LocationConstraintExecutor : OriginatorConstraintExecutor 
    {
        public LocationConstraintExecutor(Character originator, EntityConstraint constraint, EffectType effectType, SelectionNode selectionNode)
            : base(originator, constraint, effectType, selectionNode) { }

        protected override List<PersistEntity> CombatEntities(List<PersistEntity> entityList)
        {
            // The incoming entityList is not consulted; every path returns a list with exactly one
            // element.
            Duel duel = Repository.Game.DuelSystem.GetDuelForDuelist(_originator);

            if (duel != null)
                return new List<PersistEntity>() { duel.Location ?? Repository.Game.VisitSystem.GetOwnerLocation(_originator) };
            return new List<PersistEntity>() { Repository.Game.VisitSystem.GetCurrentLocation(_originator) };
        }
    }
}
