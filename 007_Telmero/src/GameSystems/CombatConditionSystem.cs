/*
 * Holds effects that wait on a combat condition and fires them when a matching action happens.
 * AddWaitingEffect queues an effect with its context. Update prunes the queue on each tick and
 * empties it whenever no combat is running. StartWaitingEffects runs every queued effect whose
 * subject and target conditions the given action satisfies. The queue is part of the saved game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telmero.Effects;
using Telmero.Feedback;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.GameSystems
{
    public class CombatConditionSystem : BaseSystem
    {
        #region fields

        /// <summary>
        /// Each entry keeps its own execution context, which is reused when the effect finally
        /// executes.
        /// </summary>
        private List<EffectImpl> _waitingEffects = new List<EffectImpl>();
        #endregion

        #region Save/Load

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            // Written after the base state; LoadFromStream must read in the same order.
            PersistEntitySerializer.WritePersistEntityList(_waitingEffects, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            _waitingEffects = PersistEntitySerializer.ReadPersistEntityList<EffectImpl>(stream);
        }

        #endregion

        public void Update()
        {
            if (!Repository.Game.CombatSystem.IsCombat)
            {
                // Leaving combat drops all waiting effects without running them.
                _waitingEffects.Clear();
                return;
            }
            // Iterates a copy so entries can be removed from the live list inside the loop.
            foreach (EffectImpl effectImpl in new List<EffectImpl>(_waitingEffects))
            {
                EffectExecutionContext context = effectImpl.Context;
                if (context.Condition.IsDestroyed)
                {
                    _waitingEffects.Remove(effectImpl);
                    continue;
                }
                // A condition is re-checked only when it reports that it is due at the current
                // game time; a failed check removes the effect and destroys its condition.
                if (context.Condition.NeedCheck(Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime))
                    if (!context.Condition.Check())
                    {
                        _waitingEffects.Remove(effectImpl);
                        context.Condition.Destroy();
                    }
            }
        }

        public void AddWaitingEffect(EffectImpl effectImpl)
        {
            _waitingEffects.Add(effectImpl);
        }

        public void StartWaitingEffects(ActionEx actionEx)
        {
            foreach (EffectImpl effectImpl in new List<EffectImpl>(_waitingEffects))
            {
                if (IsConditionFulfill(effectImpl.Effect, actionEx))
                {
                    // Removed before executing, so the effect leaves the queue whether execution
                    // succeeds or fails.
                    _waitingEffects.Remove(effectImpl);

                    SystemExecutionResult result = effectImpl.Execute(effectImpl.Context);
                    // The outcome is recorded on the effect itself, and shelved-effect feedback is
                    // reported for its initiator either way.
                    effectImpl.Effect.ExecutionStatus = result == SystemExecutionResult.Success ? ExecutionStatus.Success : ExecutionStatus.Failure;

                    GeneralFeedbackInfo feedbackInfo = Repository.Game.FeedbackSystem.GetGeneralFeedbackInfo();
                    feedbackInfo.SetShelvedEffectFeedback(effectImpl.Context.Initiator, effectImpl.Effect);
                }
            }
        }

        /// <summary>
        /// A null subject or target condition means no restriction on that side. Subjects match
        /// when the action's initiator or its real action entity is among the allowed subjects.
        /// Targets match when any allowed target is in the action's full target list; a condition
        /// allowing targets A and B is met by an action whose targets are B and C.
        /// </summary>
        private bool IsConditionFulfill(EffectEx effectEx, ActionEx actionEx)
        {
            PersistEntity actionInitiator = actionEx.Initiator;
            List<PersistEntity> realActionTargets = actionEx.FullTargets;
            ActionEntityBase realAction = actionEx.RealActionEntity;

            List<PersistEntity> allowedSubjects = null;
            if (effectEx.ResolvingInfo.SubjectCondition != null)
                allowedSubjects = effectEx.ResolvingInfo.SubjectCondition.GetEntities();
            List<PersistEntity> allowedTargets = null;
            if (effectEx.ResolvingInfo.TargetCondition != null)
                allowedTargets = effectEx.ResolvingInfo.TargetCondition.GetEntities();

            bool subjectsReady = allowedSubjects == null;
            if (!subjectsReady)
                foreach (PersistEntity entity in allowedSubjects)
                    if (entity == actionInitiator)
                        subjectsReady = true;
                    else if (entity == realAction)
                        subjectsReady = true;

            bool targetsReady = allowedTargets == null;
            if (!targetsReady)
                foreach (PersistEntity entity in allowedTargets)
                    if (realActionTargets.Contains(entity))
                        targetsReady = true;

            return subjectsReady && targetsReady;
        }
    }
}
