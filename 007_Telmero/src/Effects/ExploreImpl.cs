/*
 * Sends each Character target to explore the subject Region, using the context's Power. Only the
 * location the player ends up in is stored on the ExploreEffectEx. The result is the last
 * non-failure result returned by VisitSystem.ExploreRegion; if every call failed, or there was no
 * Character target, the result is DefaultFailure.
 */
using Telmero.Effects;
using Telmero.GameSystems;
using Telmero.Roll;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;
using System;

namespace Telmero.Effects
{
    [Serializable]
    public class ExploreImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            ExploreEffectEx ex = (ExploreEffectEx)innerContext.CompiledContext;

            if ((ex.ResolvingInfo.Target == null) ||
                ( ex.ResolvingInfo.Subject == null ) ||
                !( ex.ResolvingInfo.Subject.Entity is Region ) )
                return SystemExecutionResult.DefaultFailure;

            SystemExecutionResult ser = SystemExecutionResult.DefaultFailure;
            Location location;
            foreach (PersistEntity target in ex.Targets)
            {
                if (target is Character)
                {
                    SystemExecutionResult powerResult = Storage.Repository.Game.VisitSystem.ExploreRegion((Character)target, (Region)ex.ResolvingInfo.Subject.Entity, innerContext.Power, out location);
                    // Only the player's location is kept. Other characters' locations are
                    // discarded even if they were found later in the loop.
                    if (target == Storage.Repository.Game.SystemObjects.Player)
                    {
                        ex.Location = location;
                    }
                    // A later success overwrites an earlier one, so the order of the targets
                    // decides which non-failure result is returned.
                    if (powerResult != SystemExecutionResult.DefaultFailure)
                        ser = powerResult;
                }
            }

            return ser;
        }
    }
}
