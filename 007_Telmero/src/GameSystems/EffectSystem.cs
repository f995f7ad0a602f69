/*
 * Runs a compiled effect against an execution context and tracks the effect contexts it keeps.
 * Execute checks the effect wrapper, prevention and the effect implementation, binds an effect
 * context to the implementation, and then either runs it at once or, during combat with subject or
 * target conditions, hands it to the combat condition system to check later. Update sweeps started
 * and waiting contexts, dropping those whose condition is gone or fails its due check. The combat
 * condition system is saved right after the base data and must be loaded in that same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Wrappers=Telmero.Wrappers;
using Storage=Telmero.Storage;
using ContentModel;
using Telmero;
using Telmero.Effects;

namespace Telmero.GameSystems
{
    [Serializable]
    public class EffectSystem : ContextStoreSystem
    {
        private CombatConditionSystem _combatConditionSystem = new CombatConditionSystem();

        public CombatConditionSystem CombatConditionSystem
        {
            get { return _combatConditionSystem; }
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            _combatConditionSystem.SaveToStream(stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            // A fresh instance is made before loading so no waiting effects from before the load
            // remain.
            _combatConditionSystem = new CombatConditionSystem();
            _combatConditionSystem.LoadFromStream(stream);
        }

        public override SystemExecutionResult Execute(Storage.ExecutionContext context)
        {
            // Validate context
            Wrappers.EffectEx effectEx = context.CompiledContext as Wrappers.EffectEx;
            // A context that does not carry an effect wrapper, or whose effect failed to resolve,
            // fails at once without touching the wrapper's execution status.
            if (effectEx == null || effectEx.ResolveStatus == Resolving.ResolveStatus.Failure)
                return SystemExecutionResult.DefaultFailure;

            // Check effect is prevented
            if (Storage.Repository.Game.PreventSystem.IsEffectPrevented(context.Initiator as Character, effectEx.Effect.EffectType))
                return SystemExecutionResult.DefaultFailure;

            // Get effect instance
            Effects.EffectImpl effect = Effects.EffectImplProvider.GetEffectImpl(effectEx);
            if (effect == null)
                return SystemExecutionResult.DefaultFailure;

            // Set effect context
            Storage.EffectExecutionContext effectContext;
            // A context that is already an effect context is reused with its condition replaced;
            // any other context is copied into a new saved effect context that shares its parent
            // and compiled context but has no roll result.
            if (context is Storage.EffectExecutionContext)
            {
                effectContext = (Storage.EffectExecutionContext)context;
                effectContext.Condition = effect.CreateCondition(effectContext);    // this is correct condition
            }
            else
            {
                effectContext = Storage.Repository.Game.RootDB.CreateAndSaveObject<Storage.EffectExecutionContext>();
                effectContext.ParentContext = context.ParentContext;
                effectContext.CompiledContext = context.CompiledContext;
                effectContext.Condition = effect.CreateCondition(context);      // this is fake condition for compatibility if effectGroup execute a delayed effect
                effectContext.RollResult = null;
            }
            effect.Context = effectContext;

            // Validate checking of condition in combat situation
            if (Storage.Repository.Game.CombatSystem.IsCombat)
            {
                // Such an effect is not run here: it is reported as Success with status Shelved,
                // so callers must read the status to tell it apart from a completed run.
                if (effectEx.ResolvingInfo.SubjectCondition != null || effectEx.ResolvingInfo.TargetCondition != null)
                {
                    // need to check conditions later
                    this.CombatConditionSystem.AddWaitingEffect(effect);
                    effectEx.ExecutionStatus = Wrappers.ExecutionStatus.Shelved;
                    return SystemExecutionResult.Success;
                }
            }

            // Run effect
            SystemExecutionResult executionResult = effect.Execute(effect.Context);
            // AlreadyMaximumLevelFailure gets its own MaximumFailure status; every other result
            // maps to Success or Failure by its SuccessExecution flag.
            if (executionResult == SystemExecutionResult.AlreadyMaximumLevelFailure)
            {
                effectEx.ExecutionStatus = Wrappers.ExecutionStatus.MaximumFailure;
            }
            else
            {
                effectEx.ExecutionStatus = executionResult.SuccessExecution ? Wrappers.ExecutionStatus.Success : Wrappers.ExecutionStatus.Failure;
            }
            return executionResult;
        }

        /// <summary>
        /// Called on each update. Contexts whose condition was destroyed are dropped. Contexts that
        /// are due for a check and fail it are taken out of the started set and their condition is destroyed.
        /// </summary>
        public void Update()
        {
            // Get started and waiting contexts
            List<Storage.ExecutionContext> contextList = GetContextList(ContextState.Started, ContextState.Waiting);

            // Check contexts conditions
            foreach (Storage.ExecutionContext context in contextList)
            {
                if (context.Condition.IsDestroyed)
                {
                    RemoveContext(context);
                    continue;
                }

                if (context.Condition.NeedCheck(Storage.Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime))
                {
                    if (!context.Condition.Check())
                    {
                        RemoveContext(context, ContextState.Started);
                        context.Condition.Destroy();
                    }
                }
            }
        }

        /// <summary>
        /// Reads contexts from the game's shared effect system and keeps only effect contexts
        /// holding an effect wrapper and an effect condition whose resolved target entity equals
        /// target; effects with no resolved target are skipped.
        /// </summary>
        public List<Storage.EffectExecutionContext> GetContextList(PersistEntity target, params ContextState[] states)
        {
            List<Storage.EffectExecutionContext> result = new List<Storage.EffectExecutionContext>();
            foreach (Storage.ExecutionContext context in Storage.Repository.Game.EffectSystem.GetContextList(states))
            {
                if (context is Storage.EffectExecutionContext &&
                    context.CompiledContext is Wrappers.EffectEx &&
                    context.Condition is Effects.EffectCondition)
                {
					Wrappers.EffectEx effect = (Wrappers.EffectEx)context.CompiledContext;
					if(effect.ResolvingInfo.Target != null && effect.ResolvingInfo.Target.Entity == target)
                        result.Add((Storage.EffectExecutionContext)context);
                }
            }
            return result;
        }

        /// <summary>
        /// Both bounds are inclusive, so the start and end markers themselves count as modifier
        /// types.
        /// </summary>
        public bool IsModifyEffect(Effect effect)
        { 
            return effect.EffectType >= EffectType.TOTAL_ATTRIBUTE_MODIFIER_START &&
               effect.EffectType <= EffectType.TOTAL_ATTRIBUTE_MODIFIER_END; 
        }
    }
}
