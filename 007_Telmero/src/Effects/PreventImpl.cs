/*
 * Applies a prevent effect to the character resolved as the target, and the subject's terminal
 * node decides what is blocked. Effect-type nodes, Stress, Movement, Control and Ability go to the
 * prevent system together with the effect's condition. Any other terminal type, or a missing node,
 * falls back to preventing the resolved subject entity. Ability-node prevention also pauses
 * already started ability contexts that match. It keeps them in _paused and hooks the prevent
 * condition's Destroyed event, whose handler unpauses them again.
 */
using System;
using System.Collections.Generic;
using Telmero.Ability;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;
using Storage;
using Telmero.Prevent;
using Telmero.Resolving;
using Telmero.GameSystems;
using Telmero.Statistic;
using System.IO;

namespace Telmero.Effects
{
    [Serializable]
    public class PreventImpl : EffectImpl
    {
        /// <summary>
        /// Created lazily by AddPausedCondition, so it stays null until the first pause unless it
        /// was loaded from a stream.
        /// </summary>
        private List<AbilityExistenceCondition> _paused;
        /// <summary>
        /// Holds the GUIDs of the ability conditions paused by this effect, with one entry added
        /// per matching context.
        /// </summary>
        private List<Guid> _eventContexts = new List<Guid>();

        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            EffectEx effectEx = (EffectEx)innerContext.CompiledContext;
            // The initiator only has to be some Character; the character being prevented is taken
            // from the resolved target.
            if (effectEx.Initiator == null || !(effectEx.Initiator is Character) || effectEx.ResolvingInfo.Target == null || effectEx.ResolvingInfo.Subject == null)
                return SystemExecutionResult.DefaultFailure;

            Character character = effectEx.ResolvingInfo.Target.Entity as Character;
            if (character == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // A null terminal node skips the whole switch and goes straight to PreventCommon.
            ISelectionTerminalNode terminalNode = effectEx.ResolvingInfo.Subject.TerminalNode;
            if (terminalNode != null)
            {
                if (TerminalNodeHelper.IsEffectTerminalNode(terminalNode.TerminalType))
                {
                    Repository.Game.PreventSystem.Prevent(character, TerminalNodeHelper.GetEffectType(terminalNode.TerminalType), innerContext.Condition);
                }
                else
                {
                    switch (terminalNode.TerminalType)
                    {
                        case "Stress":
                            Repository.Game.PreventSystem.Prevent(character, PreventSubject.Stress, innerContext.Condition);
                            break;
                        case "Movement":
                            Repository.Game.PreventSystem.Prevent(character, PreventSubject.Movement, innerContext.Condition);
                            break;
                        case "Control":
                            {
                                // Covers the character's effect contexts that are Started,
                                // ReadyToStart or Waiting. The cast assumes each one carries an
                                // EffectCondition. Setting ForceStop makes that condition's Check
                                // return false before the context is removed.
                                foreach (EffectExecutionContext ec in Repository.Game.EffectSystem.GetContextList(character, ContextState.Started, ContextState.ReadyToStart, ContextState.Waiting))
                                {
                                    ((EffectCondition)ec.Condition).ForceStop = true;
                                    Repository.Game.EffectSystem.RemoveContext(ec);
                                }
                                Repository.Game.PreventSystem.Prevent(character, PreventSubject.Control, innerContext.Condition);
                                break;
                            }
                        case "Ability":
                            {
                                PersistEntity persistEntity = effectEx.ResolvingInfo.Subject.Entity;
                                if (persistEntity is ContentModel.Ability)
                                {
                                    Repository.Game.PreventSystem.Prevent(character, persistEntity, innerContext.Condition);

                                    ContentModel.Ability preventedAbility = (ContentModel.Ability)persistEntity;

                                    // Only contexts initiated by this same character whose
                                    // compiled ability is the prevented ability are paused.
                                    foreach (ExecutionContext ec in Repository.Game.AbilitySystem.GetContextList(ContextState.Started))
                                    {
                                        if (ec.Initiator == character &&
                                            ec is AbilityExecutionContext &&
                                            ec.Condition is AbilityExistenceCondition &&
                                            ec.CompiledContext is AbilityEx &&
                                            ((AbilityEx)ec.CompiledContext).Ability == preventedAbility)
                                        {
                                            ((AbilityExistenceCondition)ec.Condition).Pause = true;
                                            AddPausedCondition((AbilityExistenceCondition)ec.Condition);
                                            _eventContexts.Add(ec.Condition.Guid);
                                            // The handler is subscribed once for every match. With
                                            // two matching contexts, it therefore runs twice when
                                            // the prevent condition is destroyed.
                                            innerContext.Condition.Destroyed += new EventHandler(this.PreventConditionDestroyed);
                                        }
                                    }
                                }
                                else if (persistEntity is ActionType)
                                {
                                    Repository.Game.PreventSystem.Prevent(character, persistEntity, innerContext.Condition);

                                    // Unlike the Ability branch, this loop does not filter on the
                                    // initiator. Any started ability context whose ability lists
                                    // the prevented action type is paused.
                                    foreach (ExecutionContext ec in Repository.Game.AbilitySystem.GetContextList(ContextState.Started))
                                    {
                                        if (ec is AbilityExecutionContext &&
                                            ec.Condition is AbilityExistenceCondition &&
                                            ec.CompiledContext is AbilityEx &&
                                            ((AbilityEx)ec.CompiledContext).Ability.ActionTypes != null)
                                        {
                                            foreach (ActionType actionType in ((AbilityEx)ec.CompiledContext).Ability.ActionTypes)
                                            {
                                                if (actionType == (ActionType)persistEntity)
                                                {
                                                    ((AbilityExistenceCondition)ec.Condition).Pause = true;
                                                    AddPausedCondition((AbilityExistenceCondition)ec.Condition);
                                                    _eventContexts.Add(ec.Condition.Guid);
                                                    innerContext.Condition.Destroyed += new EventHandler(PreventConditionDestroyed);
                                                    // The break stops at the first matching action type,
                                                    // so each context is paused and recorded at most
                                                    // once.
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                } 
                                else
                                {
                                    // An Ability node whose entity is neither an Ability nor an
                                    // ActionType fails, and nothing is prevented.
                                    return SystemExecutionResult.DefaultFailure;
                                }

                                break;
                            }
                        default:
                            {
                                // Unrecognised terminal type names fall back to preventing the
                                // resolved subject entity directly.
                                if (!PreventCommon(character, effectEx.ResolvingInfo.Subject, innerContext.Condition))
                                {
                                    return SystemExecutionResult.DefaultFailure;
                                }
                                break;
                            }
                    }
                }
            }
            else if (!PreventCommon(character, effectEx.ResolvingInfo.Subject, innerContext.Condition))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Prevents the resolved entity on the character and returns false only when there is no
        /// entity to prevent.
        /// </summary>
        private bool PreventCommon(Character character, SelectionItemResolveInfo resolveInfo, ExistenceCondition condition)
        {
            PersistEntity entity = resolveInfo.Entity;
            if (entity == null)
            {
                return false;
            }

            Repository.Game.PreventSystem.Prevent(character, entity, condition);
            return true;
        }

        /// <summary>
        /// Writes the paused list, then the GUID count, then each GUID. LoadFromStream reads them
        /// back in the same order.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WritePersistEntityList<AbilityExistenceCondition>(_paused, stream);
            PersistEntitySerializer.WriteInt32(_eventContexts.Count, stream);
            for (int i = 0; i < _eventContexts.Count; i++)
            {
                PersistEntitySerializer.WriteGuid(_eventContexts[i], stream);
            }
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _paused = PersistEntitySerializer.ReadPersistEntityList<AbilityExistenceCondition>(stream);
            var contextCount = PersistEntitySerializer.ReadInt32(stream);

            // The list is replaced rather than appended to, so loading discards any GUIDs already
            // held.
            _eventContexts = new List<Guid>();
            for (var i = 0; i < contextCount; i++)
            {
                _eventContexts.Add(PersistEntitySerializer.ReadGuid(stream));
            }
        }

        private void AddPausedCondition(AbilityExistenceCondition abilityExistenceCondition)
        {
            if (_paused == null)
            {
                _paused = new List<AbilityExistenceCondition>();
            }
            _paused.Add(abilityExistenceCondition);
        }

        /// <summary>
        /// Every paused ability from all matches is unpaused and the list is cleared. Delegate
        /// invocation lists are fixed once an event is raised, so removing one registration here
        /// does not stop the remaining ones from running. Those later runs find _paused already
        /// empty.
        /// </summary>
        private void PreventConditionDestroyed(object sender, EventArgs e)
        {
            foreach (AbilityExistenceCondition condition in _paused)
            {
                condition.Pause = false;
            }
            _paused.Clear();
            _eventContexts.Remove(((ExistenceCondition)sender).Guid);
            ((ExistenceCondition)sender).Destroyed -= new EventHandler(this.PreventConditionDestroyed);
        }
    }
}
