/*
 * Runs a control effect by passing it to the character control system, together with the context's
 * condition and power.
 */
using System;

using ContentModel;

using Telmero.GameSystems;
using Telmero.Storage;
using Telmero.Wrappers;

namespace Telmero.Effects {
	/// <summary>
	/// Impl: Control Effect.
	/// </summary>
    [Serializable]
    public class ControlImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            EffectEx effectEx = (EffectEx)innerContext.CompiledContext;

            // The initiator must be a Character and the target a PersonalizedActor. Any other
            // pairing, or a missing target, returns the default failure without calling the
            // control system, and the casts below depend on these checks.
            if (effectEx.ResolvingInfo.Target != null && effectEx.ResolvingInfo.Target.Entity is PersonalizedActor && effectEx.Initiator is Character)
            {
                return Repository.Game.CharacterSystem.ControlSystem.Control((Character)effectEx.Initiator, (PersonalizedActor)effectEx.ResolvingInfo.Target.Entity, innerContext.Condition, innerContext.Power);

            }

            return SystemExecutionResult.DefaultFailure;
        }       
    }
}
