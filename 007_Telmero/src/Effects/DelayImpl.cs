/*
 * Carries out a delay effect by parking its execution context in the game's effect system instead
 * of applying anything right away. Execute validates the initiator, target and subject and then
 * registers the context. CreateInnerCondition builds the stored condition that sets how many ticks
 * the delay lasts.
 */
using Storage;
using ContentModel;
using Telmero.Statistic;
using System;
using Telmero.Storage;
using Telmero.Resolving;
using Telmero.GameSystems;
using Telmero.Wrappers;
namespace Telmero.Effects
{
    [Serializable]
    public class DelayImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            var context = innerContext.CompiledContext as EffectEx;
            // The initiator must be a Character; a null initiator fails the same test.
            if (context.Initiator == null || !(context.Initiator is Character))
            {
                return SystemExecutionResult.DefaultFailure;
            }
            if (context.ResolvingInfo.Target == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }
            PersistEntity target = context.ResolvingInfo.Target.Entity;
            if (target == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Only three kinds of subject can be delayed: a presence selection, a Spell entity or
            // a Pheme entity; any other subject fails without touching the effect system.
            if (context.ResolvingInfo.Subject is SelectionPresenceItemResolveInfo ||
                context.ResolvingInfo.Subject.Entity is Spell || 
                context.ResolvingInfo.Subject.Entity is Pheme)
            {
                // The context is marked inactive before it is handed over as Started, so the
                // effect system holds it as pending rather than running it now.
                innerContext.IsActive = false;
                Repository.Game.EffectSystem.AddContext(innerContext,
                    GameSystems.ContextState.Started);
            }
            else
            {
                return SystemExecutionResult.DefaultFailure;
            }
            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// The condition and its duration are both created through RootDB and saved, and the
        /// duration is linked to the parent condition passed in.
        /// </summary>
        protected override ExistenceCondition CreateInnerCondition(ExistenceCondition parentCondition)
        {
            var condition = Repository.Game.RootDB.CreateAndSaveObject<DelayEffectCondition>();
            condition.ParentCondition = parentCondition;
            condition.EffectDuration = Repository.Game.RootDB.CreateAndSaveObject<DurationCondition>();
            // The delay length comes straight from the effect's magnitude; a magnitude of 3 gives
            // a duration of 3 ticks.
            condition.EffectDuration.Ticks = Effect.Effect.Magnitude;
            return condition;
        }
    }
}
