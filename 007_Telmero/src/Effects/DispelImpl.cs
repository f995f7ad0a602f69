/*
 * Dispels other running casts of the same spell on one target when this effect's base power beats
 * theirs. Execute resolves the target and the source spell from the compiled effect. It collects
 * the matching spell execution contexts from the spell system and may narrow them by the effect's
 * magnitude. It then calls Dispell on each one's spell condition and refreshes statistics.
 */
using System;
using System.Collections.Generic;
using Telmero.GameSystems;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;
using EffectEx = Telmero.Wrappers.EffectEx;

namespace Telmero.Effects
{
    [Serializable]
    public class DispelImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            EffectEx effectEx = (EffectEx)innerContext.CompiledContext;
            // Only a character may initiate a dispel; any other initiator, or none, fails before
            // anything is touched.
            if (effectEx.Initiator == null || !(effectEx.Initiator is Character))
                return SystemExecutionResult.DefaultFailure;

            // The effect's own initiator is the default target, replaced by the resolved target
            // entity when one exists.
            object target = innerContext.Initiator;
            if (effectEx.ResolvingInfo.Target != null && effectEx.ResolvingInfo.Target.Entity != null)
                target = effectEx.ResolvingInfo.Target.Entity;

            Spell source = null;
            if (effectEx.ResolvingInfo.Subject != null)
                source = effectEx.ResolvingInfo.Subject.Entity as Spell;
            // Without a spell as the subject there is nothing to match against, so the effect
            // fails.
            if (source == null)
                return SystemExecutionResult.DefaultFailure;

            List<PersistEntity> resolvedTarget = new List<PersistEntity>();
            // A spell context qualifies only if it casts the same spell, has strictly lower base
            // power (5 beats 3, but 5 does not beat 5) and has at least one child effect aimed at
            // the target. The break adds each qualifying context once, even when several child
            // effects hit the target.
            foreach (ExecutionContext activeSpellContext in Repository.Game.SpellSystem.GetContextList(ContextState.Started, ContextState.ReadyToStart, ContextState.Waiting))
                if ((activeSpellContext.CompiledContext is SpellEx) && ((SpellEx)activeSpellContext.CompiledContext).Spell == source && innerContext.ActionBasePower > activeSpellContext.ActionBasePower)
                    foreach (ExecutionContext effectContext in activeSpellContext.ChildContexts)
                        if (effectContext != null && effectContext.CompiledContext is EffectEx && ((EffectEx)effectContext.CompiledContext).ResolvingInfo.Target != null && ((EffectEx)effectContext.CompiledContext).ResolvingInfo.Target.Entity == target)
                        {
                            resolvedTarget.Add(activeSpellContext);
                            break;
                        }
            // A positive magnitude narrows the matches through RootDB.GetRandomObjects with the
            // magnitude as the count; zero or less keeps every match.
            if (effectEx.Effect.Magnitude > 0)
                resolvedTarget = RootDB.GetRandomObjects(resolvedTarget, effectEx.Effect.Magnitude);

            if (resolvedTarget.Count > 0)
            {
                foreach (ExecutionContext context in resolvedTarget)
                    if (context.Condition is Statistic.SpellCondition)
                        ((Statistic.SpellCondition)context.Condition).Dispell();

                Repository.Game.StatisticSystem.Update();
            }
            // Success is returned even when nothing matched.
            return SystemExecutionResult.Success;
        }
    }
}
