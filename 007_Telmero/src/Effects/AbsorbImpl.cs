/*
 * Starts an absorb effect. It fails when the compiled context lacks a subject or target; otherwise
 * it marks the context active and registers it with the effect system as started.
 */
using System;
using ContentModel;
using Telmero.GameSystems;
using Telmero.Wrappers;
using Telmero.DateAndTime;
using Telmero.Common;
using Telmero.Storage;

namespace Telmero.Effects
{
    [Serializable]
    public class AbsorbImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            // The cast throws if CompiledContext is not an EffectEx.
            var pc = (EffectEx)innerContext.CompiledContext;

            if (pc.ResolvingInfo.Subject == null || pc.ResolvingInfo.Target == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            innerContext.IsActive = true;
            Repository.Game.EffectSystem.AddContext(innerContext, ContextState.Started);
            return SystemExecutionResult.Success;
        }
    }
}
