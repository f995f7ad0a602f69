/*
 * Registers a deflect effect with the effect system as a started context, but only when its
 * compiled magnitude is positive. A magnitude of zero or below returns DefaultFailure without
 * registering anything.
 */
#region

using System;
using Telmero.GameSystems;
using Telmero.Storage;
using Telmero.Wrappers;

#endregion

namespace Telmero.Effects
{
    [Serializable]
    public class DeflectImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            if (((EffectEx) innerContext.CompiledContext).Magnitude <= 0)
            {
                return SystemExecutionResult.DefaultFailure;
            }
            Repository.Game.EffectSystem.AddContext(innerContext, ContextState.Started);
            return SystemExecutionResult.Success;
        }
    }
}
