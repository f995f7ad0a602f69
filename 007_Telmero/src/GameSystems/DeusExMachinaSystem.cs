/*
 * Runs game effects that have no ordinary acting source: daily effects, calendar-date effects,
 * perk effects and emotion effects. Each run loads effects into one of the ActionSystem's shared
 * special actions, wraps it for the initiator, attaches a condition and passes the context to
 * ActionSystem.Execute. When the caller gives no condition, a one-tick DurationCondition starting
 * at the current game time is used. Initialize gathers the effects flagged Everyday, and this
 * system persists that list.
 */
using System.Collections.Generic;
using System.IO;
using Telmero.DateAndTime;
using Telmero.Effects;
using Telmero.Resolving;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;
using Storage;

namespace Telmero.GameSystems
{
    [System.Serializable]
    public class DeusExMachinaSystem : BaseSystem
    {
        /// <summary>
        /// Effects flagged Everyday, cached by Initialize and run by ExecuteEverydayEffects.
        /// </summary>
        private List<ContentModel.Effect> _everydayEffects = new List<ContentModel.Effect>();
        public override void Initialize()
        {
            base.Initialize();
            _everydayEffects = Repository.GetList<ContentModel.Effect>(entity => ((ContentModel.Effect)entity).Everyday);
        }

        /// <summary>
        /// Writes only the effect list and skips the base save; LoadFromStream also skips the base
        /// read to stay in step.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            PersistEntitySerializer.WritePersistEntityList(_everydayEffects, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            _everydayEffects = PersistEntitySerializer.ReadPersistEntityList<ContentModel.Effect>(stream);
        }

        /// <summary>
        /// Wraps the single effect in a list with a one-tick condition that starts now.
        /// </summary>
        public SystemExecutionResult ExecutePerkEffect(PersistEntity initiator, ContentModel.Effect effect, IPerksEffectsWrapper wrapper)
        {
            DurationCondition condition = Repository.Game.RootDB.CreateAndSaveObject<DurationCondition>();
            condition.Ticks = 1;
            condition.Initialize(Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime);

            return ExecutePerkEffect(initiator, new List<ContentModel.Effect> { effect }, condition, wrapper);
        }

        /// <summary>
        /// Puts all effects into one context. The shared SpecialPerksEffects action is cleared and
        /// refilled on each call, so its earlier effects are replaced. When a wrapper is passed, it
        /// receives the wrapped effects before execution, and the ActionSystem result is returned.
        /// </summary>
        public SystemExecutionResult ExecutePerkEffect(PersistEntity initiator, IList<ContentModel.Effect> effects, ExistenceCondition condition, IPerksEffectsWrapper wrapper)
        {
            ExecutionContext result = Repository.Game.RootDB.CreateAndSaveObject<ExecutionContext>();
            result.Initiator = initiator;
            Action action = Repository.Game.ActionSystem.SpecialPerksEffects;
            action.Effects.Clear();

            foreach (ContentModel.Effect effect in effects)
            {
                action.Effects.Add(effect);
            }

            result.CompiledContext = WrapperProvider.WrapActionBaseEntity<SpecialActionPerksEffectsEx>(initiator, action);
            result.Condition = condition;

            if (wrapper != null)
            {
                wrapper.PerkEffects.AddRange(((SpecialActionPerksEffectsEx)result.CompiledContext).Effects);
            }

            return Repository.Game.ActionSystem.Execute(result);
        }

        /// <summary>
        /// Creates a one-tick condition that starts now, then delegates to the list overload.
        /// </summary>
        public SystemExecutionResult Execute(PersistEntity initiator, ContentModel.Effect effect)
        {
            DurationCondition condition = Repository.Game.RootDB.CreateAndSaveObject<DurationCondition>();
            condition.Ticks = 1;
            condition.Initialize(Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime);

            return Execute(initiator, new List<ContentModel.Effect> { effect }, condition);
        }

        public SystemExecutionResult Execute(PersistEntity initiator, IList<ContentModel.Effect> effects)
        {
            DurationCondition condition = Repository.Game.RootDB.CreateAndSaveObject<DurationCondition>();
            condition.Ticks = 1;
            condition.Initialize(Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime);

            return Execute(initiator, effects, condition);
        }

        /// <summary>
        /// Builds a separate context for each effect and refills the shared SpecialDeusExMachina
        /// action with just that effect each time, while every context shares the one condition
        /// object. Per-effect results are ignored, so this returns Success even for an empty list.
        /// </summary>
        public SystemExecutionResult Execute(PersistEntity initiator, IList<ContentModel.Effect> effects, ExistenceCondition condition)
        {
            foreach (ContentModel.Effect effect in effects)
            {
                ExecutionContext context = Repository.Game.RootDB.CreateAndSaveObject<ExecutionContext>();
                context.Initiator = initiator;
                Action action = Repository.Game.ActionSystem.SpecialDeusExMachina;
                action.Effects.Clear();
                action.Effects.Add(effect);
                context.CompiledContext = WrapperProvider.WrapActionBaseEntity<DeusExMachinaSpecialActionEx>(
                    initiator,
                    action);
                context.Condition = condition;

                Repository.Game.ActionSystem.Execute(context);
            }

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Runs all of the emotion's effects in one context under the caller's condition and sets
        /// Emotion on the wrapped context; no result is returned.
        /// </summary>
        public void ExecuteEmotion(PersistEntity initiator, ContentModel.Emotion emotionState, EmotionalStateCondition condition)
        {
            ExecutionContext result = Repository.Game.RootDB.CreateAndSaveObject<ExecutionContext>();
            result.Initiator = initiator;
            Action action = Repository.Game.ActionSystem.SpecialEmotion;
            action.Effects.Clear();

            foreach (ContentModel.Effect effect in emotionState.Effects)
            {
                action.Effects.Add(effect);
            }

            result.CompiledContext = WrapperProvider.WrapActionBaseEntity<SpecialEmotionActionEx>(
                initiator, action);
            ((SpecialEmotionActionEx)result.CompiledContext).Emotion = emotionState;
            result.Condition = condition;

            Repository.Game.ActionSystem.Execute(result);
        }

        /// <summary>
        /// Collects the effects of every calendar entry whose Date equals today's date and runs
        /// them as the DeusExMachina system object with a one-tick condition. Fails if no entry
        /// matches or the matched entries hold no effects.
        /// </summary>
        public SystemExecutionResult ExecuteCalendarEffects()
        {
            GeneralTime dateTime = Repository.Game.NowDateTime;
            IList<CalendarEffect> calendarEffects = Repository.GetList<CalendarEffect>(
                entity => ((CalendarEffect)entity).Date == dateTime.Date);
            if (calendarEffects.Count == 0)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            List<ContentModel.Effect> effects = new List<ContentModel.Effect>();
            foreach (CalendarEffect effect in calendarEffects)
            {
                effects.AddRange(effect.Effects);
            }

            if (effects.Count == 0)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            return Execute(Repository.Game.SystemObjects.DeusExMachina, effects);
        }

        /// <summary>
        /// Returns Success even when there are no everyday effects, since the list overload always
        /// does.
        /// </summary>
        public SystemExecutionResult ExecuteEverydayEffects()
        {
            return Execute(Repository.Game.SystemObjects.DeusExMachina, _everydayEffects);
        }
    }
}
