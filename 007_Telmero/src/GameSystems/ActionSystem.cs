/*
 * Routes the execution of a compiled ActionEx taken from an ExecutionContext. For characters it
 * first applies reprimand penalties for skipped detentions and hall sessions and visits the
 * action's location. It then branches on which built-in special Action the action is: spells go to
 * the spell system, abilities and items to the ability system, duel moves to the current combat,
 * and everything else to the generic execution helper. Afterwards it leaves the visited location,
 * posts feedback and shifts relationships with the target. Initialize creates the special Action
 * objects, SaveToStream and LoadFromStream persist them in one fixed order, and the
 * GetExecutionDifficult overloads rate rolls without performing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ContentModel;
using Telmero;
using Telmero.Ability;
using Telmero.CombatAndDuel;
using Telmero.Common;
using Telmero.Reprimand;
using Telmero.Resolving;
using Telmero.Roll;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.Wrappers;
using Telmero.Scheduler;
using Telmero.Feedback;
using Telmero.DateAndTime;
using Action = ContentModel.Action;

namespace Telmero.GameSystems
{
    /// <summary>
    /// The special Action fields are compared by reference in Execute, so they must be the very
    /// instances Initialize created or LoadFromStream restored. Contexts registered as Started by
    /// the generic path are what Update expires and IsActionInUse queries.
    /// </summary>
    [Serializable]
    public class ActionSystem : FirstLevelSystem
    {
        /// <summary>
        /// Each Special property exposes the instance created in Initialize or restored by
        /// LoadFromStream, and is null before either has run.
        /// </summary>
        public Action SpecialRest { get { return this._specialRest; } }

        public Action SpecialDetention { get { return this._specialDetention; } }

        public Action SpecialEmotion { get { return this._specialEmotion; } }

        public Action SpecialAttendDuel { get { return this._specialAttendDuel; } }

        public Action SpecialCourt { get { return this._specialCourt; } }

        public Action SpecialHallSession { get { return this._specialHallSession; } }

        public Action SpecialUseItem { get { return this._specialUseItem; } }

        public Action SpecialUseAbility { get { return this._specialUseAbility; } }

        public Action SpecialCastSpell { get { return this._specialCastSpell; } }

        public Action SpecialExam { get { return this._specialExam; } }

        public Action SpecialAttendClass { get { return this._specialAttendClass; } }

        public Action SpecialDeusExMachina { get { return this._specialDeusExMachina; } }

        public Action SpecialShelvedEffects { get { return this._specialShelvedEffects; } }

        public Action SpecialPerksEffects { get { return this._specialPerksEffects; } }

        public Action SpecialTrain { get { return this._specialTrain; } }

        public Action SpecialDuelPace { get { return this._specialDuelPace; } }

        public Action SpecialDuelSalute { get { return this._specialDuelSalute; } }

        public Action SpecialDuelEscape { get { return this._specialDuelEscape; } }

        public Action SpecialDuelBreakCircle { get { return this._specialDuelBreakCircle; } }

        public Action SpecialDuelDefend { get { return this._specialDuelDefend; } }

        /// <summary>
        /// Set in Initialize to the last ActionType in the database whose type is Hostile, or left
        /// null if there is none.
        /// </summary>
        public ActionType HostleActionType { get { return this._hostleActionType; } }
        /// <summary>
        /// Set in Initialize to the last ActionType whose type is Beneficiary, or left null if
        /// there is none.
        /// </summary>
        public ActionType BeneficialActionType { get { return this._beneficialActionType; } }

        #region Data:

        private ActionType _beneficialActionType = null;
        private ActionType _hostleActionType = null;

        // special Actions
        private Action _specialRest = null;
        private Action _specialDetention = null;
        private Action _specialAttendDuel = null;
        private Action _specialCourt = null;
        private Action _specialHallSession = null;
        private Action _specialUseItem = null;
        private Action _specialUseAbility = null;
        private Action _specialCastSpell = null;
        private Action _specialExam = null;
        private Action _specialAttendClass = null;
        private Action _specialDeusExMachina = null;
        private Action _specialShelvedEffects = null;
        private Action _specialPerksEffects = null;
        private Action _specialTrain = null;

        private Action _specialDuelPace = null;
        private Action _specialDuelSalute = null;
        private Action _specialDuelEscape = null;
        private Action _specialDuelBreakCircle = null;
        private Action _specialDuelDefend = null;

        private Action _specialEmotion = null;

        /// <summary>
        /// True while a detention or hall session action is inside Execute. While set, the Saturday
        /// hall-session skip check does not penalise the character.
        /// </summary>
        private bool _reprimandActionProcessing = false;

        #endregion

       #region Execution:

        /// <summary>
        /// Returns DefaultFailure for a null context, a compiled context that is not an ActionEx,
        /// an initiator that is not a PersonalizedActor, or an ActionEx without an Action.
        /// Otherwise it returns the failed visit result, or else the result of the branch picked by
        /// comparing the Action with the special instances.
        /// </summary>
        public override SystemExecutionResult Execute(ExecutionContext context)
        {
            if (context == null || !(context.CompiledContext is ActionEx))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            if (!(context.Initiator is PersonalizedActor))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Familiars take the default path, except for Defend, whose branch below gives the
            // familiar's character its bonus. None of the reprimand, visit or relationship
            // handling below applies to them.
            if(context.Initiator is Familiar && ((ActionEx)context.CompiledContext).Action != SpecialDuelDefend)
            {
                // default actions:
                return ExecutionHelper.Execute(context);
            }

            ActionEx actionEx = context.CompiledContext as ActionEx;
            Action action = actionEx.Action;
            if (action == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            SystemExecutionResult executionResult;
            // Starts as Success, so an action with no location, or one at the initiator's own
            // location, goes straight to dispatch.
            SystemExecutionResult visitPointResult = SystemExecutionResult.Success;


            /////////////////////////////////////////////////////////////////////////
            // here, we start a process, which checks: we skipped some reprimands' actions or not
            /////////////////////////////////////////////////////////////////////////

            if (actionEx is SpecialActionDetentionEx || actionEx is SpecialActionHallSessionsEx)
            {
                // Marks that a reprimand action itself is running, so the Saturday hall-session
                // check below does not count it as skipping.
                _reprimandActionProcessing = true;
            }

            // Ill characters are exempt from both skip penalties.
            if (context.Initiator is Character && !(context.Initiator as Character).IsIll)
            {
                Reprimand.Reprimand reprimand = Repository.Game.ReprimandSystem.GetReprimand(context.Initiator as Character);

                List<Detention> detentions = reprimand.GetDetentions(Repository.Game.NowDateTime.Date.DayOfWeek);
                // A detention counts as skipped only on a workday evening when the character does
                // something other than the detention itself or perks effects. Detentions are
                // looked up for today's weekday.
                if(detentions.Count > 0 && DateAndTimeHelper.IsWorkday(Repository.Game.NowDateTime) && Repository.Game.NowDateTime.Phase == PhaseAM.Evening &&
                    !(actionEx is SpecialActionDetentionEx) && !(actionEx is SpecialActionPerksEffectsEx))
                {
                    foreach (var d in detentions)
                    {
                        // A detention without a date can never be overdue, so it is ignored.
                        if(d.DetentionDate == null)
                            continue;

                        if (d.DetentionDate < Repository.Game.NowDateTime)
                        {
                            // Each overdue detention calls ReprimandConduct once, always passing
                            // the instructor of the first detention in the list and the value 2.
                            // Feedback goes only to the player, and only when the call returns
                            // true.
                            if ((Repository.Game.ReprimandSystem.ReprimandConduct(context.Initiator as Character, detentions[0].Instructor,
                                2)))
                            {
                                if (context.Initiator is Player)
                                {
                                    FeedbackRecord record = FeedbackRecordFactory.GetReprimandFeedbackRecord(ReprimandFeedbackType.SkippingDetention);
                                    Repository.Game.FeedbackSystem.SetSystemFeedbackToSecondSection(record);
                                }
                            }
                        }
                    }
                }

                // A hall session counts as skipped when, on a Saturday morning or afternoon, the
                // character does anything other than a hall session while no reprimand action is
                // being processed.
                if (reprimand.HallSession != null
                    && Repository.Game.NowDateTime.Date.DayOfWeek == DayOfWeekAM.Saturday)
                {
                    if (Repository.Game.NowDateTime.Phase == PhaseAM.Morning ||
                        Repository.Game.NowDateTime.Phase == PhaseAM.Afternoon)
                    {
                        if (!(actionEx is SpecialActionHallSessionsEx) && !_reprimandActionProcessing && Repository.Game.ReprimandSystem.ReprimandConduct(context.Initiator as Character,
                            reprimand.HallSession.Instructor, 2))
                        {
                            if (context.Initiator is Player)
                            {
                                FeedbackRecord record = FeedbackRecordFactory.GetReprimandFeedbackRecord(ReprimandFeedbackType.SkippingHallSession);
                                Repository.Game.FeedbackSystem.SetSystemFeedbackToSecondSection(record);
                            }
                        }
                    }
                }
            }
            /////////////////////////////////////////////////////////////////////////

            if (actionEx.Location != null && context.Initiator is Character && !(context.Initiator is DeusExMachina)
                && actionEx.Location != Repository.Game.VisitSystem.GetOwnerLocation(context.Initiator as Character))
            {
                // A character other than DeusExMachina visits the action's location when it is not
                // the character's own. A non-Success result skips all dispatch below and becomes
                // the method's result.
                visitPointResult = Repository.Game.VisitSystem.Visit(actionEx.Location, context.Initiator as Character, false);
            }


            // Dispatch runs only after a successful visit or when no visit was needed.
            if (visitPointResult == SystemExecutionResult.Success)
            {
                // Rest recovers illness and damage and then strips affliction abilities. It
                // reports Success even for an initiator that is not a character, which simply gets
                // nothing.
                if (action == SpecialRest)
                {
                    if (actionEx.Initiator is Character)
                    {
                        Repository.Game.StressSystem.IllnessRecovery((Character)actionEx.Initiator);
                        Repository.Game.StressSystem.DamageRecovery((Character)actionEx.Initiator);
                        this.RemoveAfflictionTypeAbility((Character)actionEx.Initiator);
                    }

                    executionResult = SystemExecutionResult.Success;
                }
                else if (action == SpecialCastSpell)
                {

                    // Without a wrapped entity there is nothing to cast, so the action fails
                    // before any stress or blackmail setting is copied onto the wrapper.
                    if (((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper == null)
                    {
                        return SystemExecutionResult.DefaultFailure;
                    }

                    ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper.StressBonus = actionEx.StressBonus;
                    ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper.UseBlackmail = actionEx.UseBlackmail;

                    List<PhemeEx> additionalPhemes = new List<PhemeEx>();
                    SpellEx spell = ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper as SpellEx;
                    if (spell != null)
                    {
                        // If the wrapped entity is not a SpellEx, spell stays null and the list of
                        // extra phemes stays empty.
                        additionalPhemes = spell.AllPhemes;
                    }

                    SpellExecutionContext spellExecutionContext =
                            SpellExecutionContext.Create(context, spell, additionalPhemes);

                    // Rolls are calculated on the spell context before the spell system runs, so
                    // the context's Power comes from the first roll.
                    this.CalculateRolls(spellExecutionContext, ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper);

                    executionResult = Repository.Game.SpellSystem.Execute(spellExecutionContext);
                }
                else if (action == SpecialUseAbility || action == SpecialUseItem)
                {
                    if (((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper == null)
                    {
                        return SystemExecutionResult.DefaultFailure;
                    }

                    ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper.StressBonus = actionEx.StressBonus;
                    ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper.UseBlackmail = actionEx.UseBlackmail;

                    // Items and abilities both go through the ability system; the wrapper carries
                    // which of the two it is.
                    AbilityExecutionContext abilityExecutionContext =
                       AbilityExecutionContext.Create(context, ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper);

                    this.CalculateRolls(abilityExecutionContext, ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper);

                    executionResult = Repository.Game.AbilitySystem.Execute(abilityExecutionContext);

                }
                else if (action == SpecialAttendClass)
                {
                    Character initiator = actionEx.Initiator as Character;
                    if (initiator != null)
                    {
                        IList<Clazz> clazzes;
                            
                        // Only the morning and afternoon phases have class lists. In any other
                        // phase no class is attended, but the action still reports Success.
                        if (Repository.Game.NowDateTime.Phase == PhaseAM.Morning)
                        {
                            clazzes = initiator.MorningStudyClasses;
                        }
                        else if (Repository.Game.NowDateTime.Phase == PhaseAM.Afternoon)
                        {
                            clazzes = initiator.AfternoonStudyClasses;
                        }
                        else
                        {
                            clazzes = new List<Clazz>();
                        }

                        foreach (Clazz clazz in clazzes)
                        {
                            // Each class in the current phase's list grants its skill through
                            // ClazzSystem.
                            Repository.Game.ClazzSystem.ObtainClazzSkill(initiator, clazz, (SpecialActionAttendClassEx)actionEx);
                        }
                    }
                    executionResult = SystemExecutionResult.Success;

                }
                else if (action == SpecialAttendDuel)
                {
                    // The duel found for the initiator is stored on the ActionEx and used
                    // directly, so the initiator must already belong to a duel here.
                    var duel = Repository.Game.DuelSystem.GetDuelForMember(context.Initiator as Character);
                    ((SpecialActionAttendDuelEx)actionEx).Duel = duel;

                    duel.AttendDuel(context.Initiator as Character);
                    executionResult = SystemExecutionResult.Success;
                    
                }
                else if (action == SpecialCourt)
                {
                    if (context.Initiator is Player)
                    {
                        // Only the player gets the court story, but every character gets the court
                        // reprimand, after which the scheduler's court flag is cleared.
                        Repository.Game.StorySystem.StartCourtStory(Repository.Game.SystemObjects.Player);
                    }
                    Repository.Game.ReprimandSystem.MakePraetextaCourt(context.Initiator as Character);
                    Repository.Game.ActionScheduler.IsPraetextaCourtSeted = false;

                    executionResult = SystemExecutionResult.Success;
                }
                else if (action == SpecialDetention)
                {
                    if (context.Initiator is Character)
                    {
                        // Uses the first detention for today's weekday. With none, or with one
                        // that has no instructor, the action fails.
                        Detention detention = null;
                        var detentions = Repository.Game.ReprimandSystem.GetDetentions(context.Initiator as Character,
                            Repository.Game.NowDateTime.Date.DayOfWeek);
                        if (detentions.Count > 0)
                        {
                            detention = detentions[0];
                        }

                        if (detention != null && detention.Instructor != null)
                        {
                            (actionEx as SpecialActionDetentionEx).Instructor = detention.Instructor;


                            // The instructor is stored on the action before the excuse attempt,
                            // which receives that same action object.
                            Repository.Game.ReprimandSystem.TryExcuseFromDetention(detention, actionEx as SpecialActionDetentionEx);

                            executionResult = SystemExecutionResult.Success;
                        }
                        else
                        {
                            executionResult = SystemExecutionResult.DefaultFailure;
                        }
                    }
                    else
                    {
                        executionResult = SystemExecutionResult.DefaultFailure;
                    }
                }
                else if (action == SpecialExam)
                {
                    // Runs the exam system once. It then records a midterm score for each examined
                    // class whose midterm date is today, and a final score for every other
                    // examined class.
                    Repository.Game.ExamSystem.Exam();

                    foreach (var clazz in Repository.Game.ExamSystem.GetExaminedClasses(Repository.Game.NowDateTime, context.Initiator as Character))
                    {
                        if (Repository.Game.NowDateTime.Date == clazz.MidtermDate)
                        {
                            (actionEx as SpecialActionExamEx).AddScore(clazz,
                                Repository.Game.ExamSystem.MidtermScore(context.Initiator as Character, clazz));
                        }
                        else
                        {
                            (actionEx as SpecialActionExamEx).AddScore(clazz,
                                Repository.Game.ExamSystem.FinalScore(context.Initiator as Character, clazz));
                        }
                    }

                    executionResult = SystemExecutionResult.Success;
                }
                else if (action == SpecialHallSession)
                {
                    if (context.Initiator is Character)
                    {
                        // Success or failure follows the result of TryAttendHallSession.
                        if (Repository.Game.ReprimandSystem.TryAttendHallSession(context.Initiator as Character,
                            actionEx as SpecialActionHallSessionsEx))
                        {
                            executionResult = SystemExecutionResult.Success;
                        }
                        else
                        {
                            executionResult = SystemExecutionResult.DefaultFailure;
                        }
                    }
                    else
                    {
                        executionResult = SystemExecutionResult.DefaultFailure;
                    }
                }   
                else if (action == SpecialDuelPace)
                {
                    // A duel action needs an active combat and a combatant for the initiator;
                    // without either it fails.
                    if (Repository.Game.CombatSystem.IsCombat)
                    {
                        var combatant = Repository.Game.CombatSystem.CurrentCombat.GetCombatant(context.Initiator as AttributedActor);
                        if (combatant != null)
                        {
                            // A pace counts only when it is the next step of the combatant's duel
                            // cycle. An out-of-order pace still reports Success but changes
                            // nothing.
                            if (combatant.DuelCycle.Count > 0 && combatant.DuelCycle[0] == CombatSpecialActionType.Pace)
                            {
                                combatant.DuelCycle.RemoveAt(0);
                                Repository.Game.CombatSystem.CurrentCombat.PacePoints++;
                                // Every second counted pace in the combat widens the range by one.
                                // The first pace leaves PacePoints at 1; the second reaches 2,
                                // calls ExpandRange(1) and resets it to 0.
                                if (Repository.Game.CombatSystem.CurrentCombat.PacePoints == 2)
                                {
                                    Repository.Game.CombatSystem.ExpandRange(1);
                                    Repository.Game.CombatSystem.CurrentCombat.PacePoints = 0;
                                }
                            }

                            executionResult = SystemExecutionResult.Success;
                        }
                        else
                        {
                            executionResult = SystemExecutionResult.DefaultFailure;
                        }
                    }
                    else
                    {
                        executionResult = SystemExecutionResult.DefaultFailure;
                    }

                    // Records the outcome on the ActionEx as well as returning it, mapping
                    // DefaultFailure to Failure and every other result to Success.
                    actionEx.ExecutionStatus = executionResult ==
                                               SystemExecutionResult.DefaultFailure
                                                   ? ExecutionStatus.Failure
                                                   : ExecutionStatus.Success;
                }
                else if (action == SpecialDuelSalute)
                {
                    if (Repository.Game.CombatSystem.IsCombat)
                    {
                        var combatant = Repository.Game.CombatSystem.CurrentCombat.GetCombatant(context.Initiator as AttributedActor);
                        if (combatant != null)
                        {
                            // A salute only advances the duel cycle when it is the expected next
                            // step; it has no other effect here.
                            if (combatant.DuelCycle.Count > 0 && combatant.DuelCycle[0] == CombatSpecialActionType.Salute)
                            {
                                combatant.DuelCycle.RemoveAt(0);
                            }

                            executionResult = SystemExecutionResult.Success;
                        }
                        else
                        {
                            executionResult = SystemExecutionResult.DefaultFailure;
                        }
                    }
                    else
                    {
                        executionResult = SystemExecutionResult.DefaultFailure;
                    }
                    actionEx.ExecutionStatus = executionResult ==
                                               SystemExecutionResult.DefaultFailure
                                                   ? ExecutionStatus.Failure
                                                   : ExecutionStatus.Success;
                }
                else if (action == SpecialDuelEscape)
                {
                    // Any character may try to escape, and the current combat decides the result.
                    if (!Repository.Game.CombatSystem.IsCombat || !(context.Initiator is Character))
                    {
                        executionResult = SystemExecutionResult.DefaultFailure;
                    }
                    else
                    {
                        executionResult = Repository.Game.CombatSystem.CurrentCombat.Escape((AttributedActor)context.Initiator);
                    }
                    actionEx.ExecutionStatus = executionResult ==
                                               SystemExecutionResult.DefaultFailure
                                                   ? ExecutionStatus.Failure
                                                   : ExecutionStatus.Success;
                }
                else if (action == SpecialDuelBreakCircle)
                {
                    // Only the player can break the duelling circle; any other initiator fails.
                    if (!Repository.Game.CombatSystem.IsCombat || !(context.Initiator is Player))
                    {
                        executionResult = SystemExecutionResult.DefaultFailure;
                    }
                    else
                    {
                        executionResult = Repository.Game.CombatSystem.CurrentCombat.BreakCircle((AttributedActor)context.Initiator);
                    }
                    actionEx.ExecutionStatus = executionResult ==
                                               SystemExecutionResult.DefaultFailure
                                                   ? ExecutionStatus.Failure
                                                   : ExecutionStatus.Success;
                }
                else if (action == SpecialDuelDefend)
                {
                    // Defend is the only branch a familiar reaches. The bonus is given to the
                    // familiar's character, not to the familiar itself.
                    if (!Repository.Game.CombatSystem.IsCombat || !(context.Initiator is Familiar))
                    {
                        executionResult = SystemExecutionResult.DefaultFailure;
                    }
                    else
                    {
                        Familiar actor = (Familiar)context.Initiator;
                        int bondLevel = Repository.Game.FamiliarSystem.GetBondSkillLevel(actor);
                        int value = 0;
                        // Bond level maps to the bonus as follows: 1 to 3 gives 1, 4 to 9 gives 2,
                        // 10 or more gives 4, and 0 or below gives 0. For example, level 5 adds 2.
                        if (bondLevel >= 1 && bondLevel <= 3)
                            value = 1;
                        else if (bondLevel >= 4 && bondLevel <= 6)
                            value = 2;
                        else if (bondLevel >= 7 && bondLevel <= 9)
                            value = 2;
                        else if (bondLevel >= 10)
                            value = 4;

                        // The bonus lasts under a DurationCondition of 1 that starts at the
                        // current timer time.
                        var condition = DurationCondition.Create(1, Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime);
                        Repository.Game.RollSystem.BonusSystem.AddDefendBonus(actor.Character, value, condition);

                        executionResult = SystemExecutionResult.Success;
                    }
                }
                else
                {
                    // Rolls are calculated before the charge check, so they are computed even when
                    // the action then fails for lack of charge.
                    this.CalculateRolls(context, actionEx);

                    // Here we use action:
                    if (!this.CanExecuteByCharge(context.Initiator as Actor, actionEx.Action))
                    {
                        executionResult = SystemExecutionResult.DefaultFailure;
                    }
                    else
                    {
                        // DeusExMachina and perks-effects actions neither spend a charge nor
                        // register a Started context. Every other generic action does both, which
                        // is what Update and IsActionInUse later see.
                        if (!(actionEx is DeusExMachinaSpecialActionEx) && !(actionEx is SpecialActionPerksEffectsEx))
                        {
                            this.DecrementCharge(context.Initiator as Actor, actionEx.Action);

                            this.DeflectContext(context.Initiator, context);
                            this.AddContext(context, ContextState.Started);
                        } 

                        executionResult = ExecutionHelper.Execute(context);
                    }
                }

                // During combat, effects waiting on this action are started after every branch,
                // failed ones included.
                if (Repository.Game.CombatSystem.IsCombat)
                {
                    Repository.Game.EffectSystem.CombatConditionSystem.StartWaitingEffects(actionEx);
                }
            }
            else
            {
                executionResult = visitPointResult;
            }

            // Leaves whenever the action's location differs from the initiator's owner location,
            // including after a failed visit.
            if (context.Initiator is Character && !(context.Initiator is DeusExMachina)
                && actionEx.Location != Repository.Game.VisitSystem.GetOwnerLocation(context.Initiator as Character))
            {
                Repository.Game.VisitSystem.Leave(context.Initiator as Character);
            }

            /////////////////////////////////////////////////////////////////////////
            // here, we end a process, which checks: we skipped some reprimands' actions or not
            /////////////////////////////////////////////////////////////////////////
            if (actionEx is SpecialActionDetentionEx || actionEx is SpecialActionHallSessionsEx)
            {
                _reprimandActionProcessing = false;
            }

            // Feedback is posted for every outcome that gets this far; the early returns above
            // skip it.
            Repository.Game.FeedbackSystem.SetFeedback(context.Initiator, actionEx);

            if (context.Initiator is Character)
            {
                // For items, abilities and spells the relationship check uses the wrapped entity,
                // whose default target and action types describe what was actually used.
                PrerequisiteWrapperBase usedEntity = actionEx;
                if (actionEx is SpecialActionUseAbilitySpellEx)
                {
                    usedEntity = ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper;
                }

                Actor target = this.GetTargetActor((Character)context.Initiator, usedEntity.DefaultTarget);
                if (target != null)
                {
                    // A beneficiary type raises the initiator's relationship with the target by 1
                    // and a hostile type lowers it by 1. An entity with both types changes it
                    // twice, so the net change is zero.
                    if (usedEntity.RealActionEntity.ActionTypes.Where(
                        p => p.ActionTypeType == ActionTypeType.Beneficiary).Count() > 0)
                    {
                        Repository.Game.RelationshipSystem.ExpandRelationshipLevel(context.Initiator as Actor, target, 1);
                    }
                    if (usedEntity.RealActionEntity.ActionTypes.Where(
                       p => p.ActionTypeType == ActionTypeType.Hostile).Count() > 0)
                    {
                        Repository.Game.RelationshipSystem.ExpandRelationshipLevel(context.Initiator as Actor, target, -1);
                    }
                }
            }

            return executionResult;
        }

        /// <summary>
        /// Picks the single character a relationship change applies to, never the initiator. For
        /// Dual targets the first entity wins over the second, and None or any other type gives
        /// null.
        /// </summary>
        private Actor GetTargetActor(Character initiator, DefaultTarget defaultTarget)
        {
            switch (defaultTarget.TargetType)
            {
                case DefaultTarget.DefaultTargetType.None:
                    {
                        return null;
                    }
                case DefaultTarget.DefaultTargetType.Single:
                    {
                        Character target = defaultTarget.ResolveInfo.Entity as Character;
                        if (target == null || target == initiator)
                        {
                            return null;
                        }

                        return target;
                    }
                case DefaultTarget.DefaultTargetType.Dual:
                    {
                        // A Dual target whose resolve info is not a relation selection has no
                        // target.
                        SelectionRelationItemResolveInfo selection = defaultTarget.ResolveInfo as SelectionRelationItemResolveInfo;
                        if (selection == null)
                        {
                            return null;
                        }

                        Character target1 = selection.Entity as Character;
                        Character target2 = selection.SecondEntity as Character;
                        if (target1 != null && target1 != initiator)
                        {
                            return target1;
                        }
                        if (target2 != null && target2 != initiator)
                        {
                            return target2;
                        }
                        return null;
                    }
                default:
                    return null;
            }
        }
        #endregion

        #region Init data:

        /// <summary>
        /// Must run before Execute. Every call creates and saves new Action objects in the root
        /// database rather than reusing existing ones.
        /// </summary>
        public override void Initialize()
        {
            //special Action:
            foreach (ActionType action in Repository.Game.RootDB.GetList(typeof(ActionType)))
            {
                // If several ActionTypes share a type, the last one enumerated is the one kept.
                if (action.ActionTypeType == ActionTypeType.Hostile)
                {
                    this._hostleActionType = action;
                }
                if (action.ActionTypeType == ActionTypeType.Beneficiary)
                {
                    this._beneficialActionType = action;
                }
            }

            // Plain special actions carry only a name.
            _specialRest = CreateSpecialAction("Rest", "");
            _specialDetention = CreateSpecialAction("Detention", "");
            _specialCourt = CreateSpecialAction("Proextra Court", "");
            _specialHallSession = CreateSpecialAction("Hall Session", "");
            _specialAttendDuel = CreateSpecialAction("Attend Duel", "");
            _specialAttendClass = CreateSpecialAction("Attend Class", "");
            _specialExam = CreateSpecialAction("Exam", "");

            _specialEmotion = CreateSpecialAction("Emotion", "");
            _specialUseItem = CreateSpecialAction("Use Item", "Use Item");
            _specialUseAbility = CreateSpecialAction("Use Ability", "Use Ability");
            _specialCastSpell = CreateSpecialAction("Cast Spell", "Cast Spell");
            _specialDeusExMachina = CreateSpecialAction("Deus Ex Machina", "Deus Ex Machina");
            _specialShelvedEffects = CreateSpecialAction("Shelved Effects", "Shelved Effects");
            _specialPerksEffects = CreateSpecialAction("Perks Effects", "Perks Effects");
            _specialTrain = CreateSpecialAction("Train", "Train");

            // special duel actions.
            _specialDuelPace = CreateDuelSpecialAction("Pace", "Pace", 2);
            // Duel actions last one turn and are flagged for duel use. Pace and Salute cost 2, and
            // Escape, Break Dueling Circle and Defend cost 1.
            _specialDuelSalute = CreateDuelSpecialAction("Salute", "Salute", 2);
            _specialDuelEscape = CreateDuelSpecialAction("Escape", "Escape", 1);
            _specialDuelBreakCircle = CreateDuelSpecialAction("Break Dueling Circle", "Break Dueling Circle", 1);
            _specialDuelDefend = CreateDuelSpecialAction("Defend", "Defend", 1);


        }

        /// <summary>
        /// Writes the two ActionTypes and then the special actions in a fixed order, with Train and
        /// Emotion last. LoadFromStream reads them back one for one, so adding or reordering an
        /// entry needs the same change in both methods, or every later field loads the wrong
        /// entity.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            PersistEntitySerializer.WritePersistEntity(this._hostleActionType, stream);
            PersistEntitySerializer.WritePersistEntity(this._beneficialActionType, stream);

            PersistEntitySerializer.WritePersistEntity(this._specialRest, stream);
            PersistEntitySerializer.WritePersistEntity(this._specialDetention, stream);
            PersistEntitySerializer.WritePersistEntity(this._specialAttendDuel, stream);
            PersistEntitySerializer.WritePersistEntity(this._specialCourt, stream);
            PersistEntitySerializer.WritePersistEntity(this._specialHallSession, stream);
            PersistEntitySerializer.WritePersistEntity(this._specialUseItem, stream);
            PersistEntitySerializer.WritePersistEntity(this._specialUseAbility, stream);
            PersistEntitySerializer.WritePersistEntity(this._specialCastSpell, stream);
            PersistEntitySerializer.WritePersistEntity(this._specialExam, stream);
            PersistEntitySerializer.WritePersistEntity(this._specialAttendClass, stream);
            PersistEntitySerializer.WritePersistEntity(this._specialDeusExMachina, stream);
            PersistEntitySerializer.WritePersistEntity(this._specialShelvedEffects, stream);
            PersistEntitySerializer.WritePersistEntity(this._specialPerksEffects, stream);

            PersistEntitySerializer.WritePersistEntity(this._specialDuelPace, stream);
            PersistEntitySerializer.WritePersistEntity(this._specialDuelSalute, stream);
            PersistEntitySerializer.WritePersistEntity(this._specialDuelEscape, stream);
            PersistEntitySerializer.WritePersistEntity(this._specialDuelBreakCircle, stream);
            PersistEntitySerializer.WritePersistEntity(this._specialDuelDefend, stream);

            PersistEntitySerializer.WritePersistEntity(this._specialTrain, stream);
            PersistEntitySerializer.WritePersistEntity(this._specialEmotion, stream);
        }

        /// <summary>
        /// Reads in exactly the order SaveToStream writes.
        /// </summary>
        public override void LoadFromStream(Stream stream)
        {
            this._hostleActionType = PersistEntitySerializer.ReadPersistEntity<ActionType>(stream);
            this._beneficialActionType = PersistEntitySerializer.ReadPersistEntity<ActionType>(stream);

            this._specialRest = PersistEntitySerializer.ReadPersistEntity<Action>(stream);
            this._specialDetention = PersistEntitySerializer.ReadPersistEntity<Action>(stream);
            this._specialAttendDuel = PersistEntitySerializer.ReadPersistEntity<Action>(stream);
            this._specialCourt = PersistEntitySerializer.ReadPersistEntity<Action>(stream);
            this._specialHallSession = PersistEntitySerializer.ReadPersistEntity<Action>(stream);
            this._specialUseItem = PersistEntitySerializer.ReadPersistEntity<Action>(stream);
            this._specialUseAbility = PersistEntitySerializer.ReadPersistEntity<Action>(stream);
            this._specialCastSpell = PersistEntitySerializer.ReadPersistEntity<Action>(stream);
            this._specialExam = PersistEntitySerializer.ReadPersistEntity<Action>(stream);
            this._specialAttendClass = PersistEntitySerializer.ReadPersistEntity<Action>(stream);
            this._specialDeusExMachina = PersistEntitySerializer.ReadPersistEntity<Action>(stream);
            this._specialShelvedEffects = PersistEntitySerializer.ReadPersistEntity<Action>(stream);
            this._specialPerksEffects = PersistEntitySerializer.ReadPersistEntity<Action>(stream);

            this._specialDuelPace = PersistEntitySerializer.ReadPersistEntity<Action>(stream);
            this._specialDuelSalute = PersistEntitySerializer.ReadPersistEntity<Action>(stream);
            this._specialDuelEscape = PersistEntitySerializer.ReadPersistEntity<Action>(stream);
            this._specialDuelBreakCircle = PersistEntitySerializer.ReadPersistEntity<Action>(stream);
            this._specialDuelDefend = PersistEntitySerializer.ReadPersistEntity<Action>(stream);

            this._specialTrain = PersistEntitySerializer.ReadPersistEntity<Action>(stream);
            this._specialEmotion = PersistEntitySerializer.ReadPersistEntity<Action>(stream);
        }

        #endregion

        #region Execution's management:

        /// <summary>
        /// Only Started contexts whose condition says a check is due at the current time are
        /// tested. Those whose check fails are removed from the Started list and destroyed.
        /// </summary>
        public void Update()
        {
            //Each action execution is limited by time:
            var contexts = this.GetContextList(ContextState.Started);
            foreach (var context in contexts)
            {
                if (context.Condition.NeedCheck(Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime))
                {
                    if (!context.Condition.Check())
                    {
                        this.RemoveContext(context, ContextState.Started);
                        context.Destroy();
                    }
                }
            }
        }

        /// <summary>
        /// True if the initiator has a Started context compiled from this exact Action; both
        /// initiator and action are compared by reference.
        /// </summary>
        public bool IsActionInUse(PersistEntity initiator, Action action)
        {
            List<ExecutionContext> contexts = this.GetContextList(ContextState.Started);
            foreach (ExecutionContext context in contexts)
            {
                if (context.Initiator == initiator
                    && context.CompiledContext.Entity == action)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Checks whether the action's types include the Hostile type chosen in Initialize.
        /// </summary>
        public bool IsHostleAction(ActionEntityBase action)
        {
            return action.ActionTypes.Contains(this._hostleActionType);
        }

        /// <summary>
        /// Called by Rest. Removes every ability tagged with the Affliction action type from the
        /// character's statistics, then ends the character's running automatic affliction
        /// abilities. Does nothing if no ActionType named Affliction exists.
        /// </summary>
        private void RemoveAfflictionTypeAbility(Character initiator)
        {
            ActionType actionTypeAffliction = Repository.FindObject<ActionType>(p => ((ActionType)p).Name == "Affliction");
            if (actionTypeAffliction == null)
            {
                return;
            }

            EntityStatistic initiatorEntityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(initiator);
            var abilities = initiatorEntityStatistic.GetValues(StatisticKey.Abilities);
            foreach (PersistEntity item in abilities)
            {
                if (item is ContentModel.Ability && ((ContentModel.Ability)item).ActionTypes.Contains(actionTypeAffliction))
                {
                    initiatorEntityStatistic.RemoveValue(StatisticKey.Abilities, item);
                }
            }

            AbilitySystem abilitySystem = Repository.Game.AbilitySystem;
            // A context is ended only if it belongs to this character, runs under an
            // AbilityExistenceCondition and wraps an automatic ability of the Affliction type. Its
            // condition is destroyed before the context is removed.
            foreach (ExecutionContext context in abilitySystem.GetContextList(ContextState.Started))
            {
                if (context.Initiator == initiator
                    && context is AbilityExecutionContext
                    && context.Condition is AbilityExistenceCondition
                    && (context.CompiledContext is AbilityEx)
                    && ((AbilityEx)context.CompiledContext).Ability.IsAutomatic
                    && ((AbilityEx)context.CompiledContext).Ability.ActionTypes.Contains(actionTypeAffliction))
                {
                    context.Condition.Destroy();
                    Repository.Game.AbilitySystem.RemoveContext(context);
                }
            }
        }

        /// <summary>
        /// Rolls every roll relation of the compiled entity with its stress and blackmail settings
        /// and stores each result on its relation. The context's Power takes the first roll's power
        /// and is left untouched when there are no rolls.
        /// </summary>
        private void CalculateRolls(ExecutionContext context, PrerequisiteWrapperBase compiledContext)
        {
            bool power = false;
            foreach (RollEffectRelationEx item in compiledContext.Rolls)
            {
                RollExecutionContext rollExecutionContext = RollExecutionContext.Create(context, item);
                rollExecutionContext.StressBonus = compiledContext.StressBonus;
                rollExecutionContext.UseBlackmail = compiledContext.UseBlackmail;
                RollResult result = Repository.Game.RollSystem.CalculateRoll(rollExecutionContext, compiledContext);

                if (!power)
                {
                    power = true;
                    context.Power = result.Power;
                }
                item.RollResult = result;
            }
        }

        /// <summary>
        /// Creates and saves a new Action in the root database with the given name.
        /// </summary>
        private Action CreateSpecialAction(string displayName, string description)
        {
            Action action = Repository.Game.RootDB.CreateAndSaveObject<Action>();
            action.Name = displayName;
            return action;
        }

        /// <summary>
        /// Creates and saves a one-turn Action usable in duels, with its name, description and duel
        /// cost.
        /// </summary>
        private Action CreateDuelSpecialAction(string displayName, string description, int duelCost)
        {
            Action action = Repository.Game.RootDB.CreateAndSaveObject<Action>();
            action.Name = displayName;
            action.Description = description;
            action.DurationType = DurationType.OneTurn;
            action.DuelUse = true;
            action.DuelCost = duelCost;
            return action;

        }

        /// <summary>
        /// Rates the one roll tied to the chosen step's effect, passing the step choice so that
        /// ActionResist rolls can find their target. Returns Automatic when that effect has no
        /// roll.
        /// </summary>
        public ActionDifficult GetExecutionDifficult(ActionEx actionEx, PlayerStepChoice playerStepChoice, ActionSchedulerItem schedulerItem)
        {
            PrerequisiteWrapperBase usedEntity = actionEx;
            if (actionEx is SpecialActionUseAbilitySpellEx)
            {
                usedEntity = ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper;
            }
            var useEntity = usedEntity.ActionEntity;

            RollEffectRelation roll = useEntity.GetRoll(playerStepChoice.EffectEx.Effect);
            if (roll != null)
            {
                return this.GetRollDifficult(roll.Roll, playerStepChoice, this.GetPhemes(usedEntity, schedulerItem));
            }

            return ActionDifficult.Automatic;
        }

        /// <summary>
        /// Works like the overload above but without a step choice, so an ActionResist roll always
        /// rates Impossible. Special actions and entities without an ActionEntity rate Automatic.
        /// </summary>
        public ActionDifficult GetExecutionDifficult(PrerequisiteWrapperBase actionEx, EffectEx effectEx, ActionSchedulerItem schedulerItem)
        {
            PrerequisiteWrapperBase usedEntity = actionEx;
            if (actionEx is SpecialActionUseAbilitySpellEx)
            {
                usedEntity = ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper;
            }
            if (usedEntity is SpecialActionBaseEx)
            {
                return ActionDifficult.Automatic;
            }

            ActionDifficult result = ActionDifficult.Automatic;
            var useEntity = usedEntity.ActionEntity;

            if (useEntity != null)
            {
                RollEffectRelation roll = useEntity.GetRoll(effectEx.Effect);
                if (roll != null)
                {
                    result = this.GetRollDifficult(roll.Roll, null, this.GetPhemes(usedEntity, schedulerItem));
                }
            }

            return result;
        }

        /// <summary>
        /// For an entity with no effects, returns the smallest ActionDifficult value among all its
        /// rolls, starting from Automatic. An entity that has effects rates Automatic.
        /// </summary>
        public ActionDifficult GetExecutionDifficult(PrerequisiteWrapperBase actionEx, ActionSchedulerItem schedulerItem)
        {
            PrerequisiteWrapperBase usedEntity = actionEx;
            if (actionEx is SpecialActionUseAbilitySpellEx)
            {
                usedEntity = ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper;
            }
            if (usedEntity is SpecialActionBaseEx)
            {
                return ActionDifficult.Automatic;
            }

            ActionDifficult result = ActionDifficult.Automatic;
            var useEntity = usedEntity.ActionEntity;

            if (useEntity != null && useEntity.Effects.Count == 0)
            {
                foreach (RollEffectRelation roll in useEntity.Rolls)
                {
                    var difficult = this.GetRollDifficult(roll.Roll, null, this.GetPhemes(usedEntity, schedulerItem));
                    if (result > difficult)
                    {
                        result = difficult;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Extra phemes count only when both the rated entity and the scheduled action are spells.
        /// Otherwise it returns null, which means no pheme bonus.
        /// </summary>
        private IEnumerable<PhemeEx> GetPhemes(PrerequisiteWrapperBase ratedWrapper, ActionSchedulerItem schedulerItem)
        {
            if (schedulerItem == null)
            {
                return null;
            }

            if ((ratedWrapper as SpellEx) == null)
            {
                return null;
            }

            var action = this.GetAction(schedulerItem);
            if (action is SpellEx)
            {
                return schedulerItem.AdditionalPhemes;
            }

            return null;
        }

        /// <summary>
        /// Unwraps an item, ability or spell action to the entity it uses.
        /// </summary>
        private PrerequisiteWrapperBase GetAction(ActionSchedulerItem schedulerItem)
        {
            if (schedulerItem.Action is SpecialActionUseAbilitySpellEx)
            {
                return ((SpecialActionUseAbilitySpellEx)schedulerItem.Action).UseEntityWrapper;
            }
            return schedulerItem.Action;
        }

        /// <summary>
        /// Rates a roll without rolling it. The thresholds of all pheme effects are summed into
        /// phemeBonus, which raises every bar to beat. ActionResist and SingleResist always score
        /// the current player, whichever actor will actually perform the action.
        /// </summary>
        private ActionDifficult GetRollDifficult(ContentModel.Roll roll, PlayerStepChoice playerStepChoice, IEnumerable<PhemeEx> phemes)
        {
            int phemeBonus = 0;
            if (phemes != null)
            {
                phemeBonus = phemes.SelectMany(additionalPheme => additionalPheme.PhemeEffects).Sum(phemeEffectEx => phemeEffectEx.PhemeEffect.Threshold);
            }

            // Threshold rolls are all or nothing. For example, power 5 against threshold 3 plus
            // bonus 1 is 5 > 4, which gives Trivial; power 4 would give Impossible.
            if (roll.RollType == RollType.Threshold)
            {
                if (roll.Power > roll.Threshold + phemeBonus)
                {
                    return ActionDifficult.Trivial;
                }

                if (roll.Power <= roll.Threshold + phemeBonus)
                {
                    return ActionDifficult.Impossible;
                }
            }

            if (roll.RollType == RollType.ActionResist)
            {
                // Without a target character, or without a target skill on the roll, an
                // ActionResist roll rates Impossible.
                Character target = this.GetTargetAsCharacter(playerStepChoice);
                if (target == null || roll.Target == null || roll.Target.Skill == null)
                {
                    return ActionDifficult.Impossible;
                }

                EntityStatistic statistikTarget = Repository.Game.StatisticSystem.GetEntityStatistic(target);
                StatisticKey attributeTarget = Telmero.Statistic.StatisticKeyHelper.GetAttributeStatisticKey(roll.Target.Attribute);

                int attributeTargeValue = statistikTarget.GetValue(attributeTarget);

                int targetSkillLevel = 2;
                Skill targetSkill = roll.Target.Skill;
                targetSkillLevel = Repository.Game.SkillSystem.GetActorSkillLevel(target, targetSkill);

                // The target's score is its skill level plus its attribute plus the pheme bonus.
                int targetScore = targetSkillLevel + attributeTargeValue + phemeBonus;

                Player initiator = Repository.Game.SystemObjects.Player;
                if (roll.Initiator == null || roll.Initiator.Skill == null)
                {
                    return ActionDifficult.Impossible;
                }

                EntityStatistic statistikInitiator = Repository.Game.StatisticSystem.GetEntityStatistic(initiator);
                StatisticKey attributeInitiator = Telmero.Statistic.StatisticKeyHelper.GetAttributeStatisticKey(roll.Initiator.Attribute);

                int attributeInitiatorValue = statistikInitiator.GetValue(attributeInitiator);

                int initiatorSkillLevel = 0;
                Skill initiatorSkill = roll.Initiator.Skill;
                initiatorSkillLevel = Repository.Game.SkillSystem.GetActorSkillLevel(initiator, initiatorSkill);

                // The best case counts the attribute twice, and the checks below run in order. For
                // skill 3, attribute 2 and target 4: best 7 is not below 4, 5 is neither below nor
                // equal to 4, and 3 + 1 is not above 4, so 5 > 4 gives Easy. For skill 4,
                // attribute 1 and target 3, 4 + 1 already exceeds 3, which gives Trivial.
                int initiatorBestScore = initiatorSkillLevel + (attributeInitiatorValue * 2);

                if (initiatorBestScore < targetScore)
                {
                    return ActionDifficult.Impossible;
                }

                if (initiatorSkillLevel + attributeInitiatorValue < targetScore)
                {
                    return ActionDifficult.Hard;
                }

                if (initiatorSkillLevel + attributeInitiatorValue == targetScore)
                {
                    return ActionDifficult.Normal;
                }

                if (initiatorSkillLevel + 1 > targetScore)
                {
                    return ActionDifficult.Trivial;
                }

                if (initiatorSkillLevel + attributeInitiatorValue > targetScore)
                {
                    return ActionDifficult.Easy;
                }
            }

            // SingleResist uses the same ladder as ActionResist, with the roll's threshold plus
            // the pheme bonus in place of a target's score.
            if (roll.RollType == RollType.SingleResist)
            {
                Player initiator = Repository.Game.SystemObjects.Player;
                if (roll.Initiator == null || roll.Initiator.Skill == null)
                {
                    return ActionDifficult.Impossible;
                }

                EntityStatistic statistikInitiator = Repository.Game.StatisticSystem.GetEntityStatistic(initiator);
                StatisticKey attributeInitiator = Telmero.Statistic.StatisticKeyHelper.GetAttributeStatisticKey(roll.Initiator.Attribute);

                int attributeInitiatorValue = statistikInitiator.GetValue(attributeInitiator);

                int initiatorSkillLevel = 0;
                Skill initiatorSkill = roll.Initiator.Skill;
                initiatorSkillLevel = Repository.Game.SkillSystem.GetActorSkillLevel(initiator, initiatorSkill);

                int initiatorBestScore = initiatorSkillLevel + (attributeInitiatorValue * 2);

                if (initiatorBestScore < roll.Threshold + phemeBonus)
                {
                    return ActionDifficult.Impossible;
                }

                if (initiatorSkillLevel + attributeInitiatorValue < roll.Threshold + phemeBonus)
                {
                    return ActionDifficult.Hard;
                }

                if (initiatorSkillLevel + attributeInitiatorValue == roll.Threshold + phemeBonus)
                {
                    return ActionDifficult.Normal;
                }

                if (initiatorSkillLevel + 1 > roll.Threshold + phemeBonus)
                {
                    return ActionDifficult.Trivial;
                }

                if (initiatorSkillLevel + attributeInitiatorValue > roll.Threshold + phemeBonus)
                {
                    return ActionDifficult.Easy;
                }
            }

            // Also reached for roll types not handled above.
            return ActionDifficult.Automatic;
        }

        /// <summary>
        /// Returns the first character other than the player among the step's target selections. A
        /// missing step choice and presence selections give null.
        /// </summary>
        private Character GetTargetAsCharacter(PlayerStepChoice playerStepChoice)
        {
            if (playerStepChoice == null)
            {
                return null;
            }
            SelectionItemResolveInfo si = playerStepChoice.EffectEx.ResolvingInfo.Target;

            if (si is SelectionPresenceItemResolveInfo)
            {
                return null;
            }

            List<PersistEntity> entities = new List<PersistEntity>();
            {
                // Index 0 is always read, and index 1 only for relation selections.
                entities.Add(playerStepChoice.GetSectionTargetEx(0, ResolveSection.Target));
            }
            if (si is SelectionRelationItemResolveInfo)
            {
                entities.Add(playerStepChoice.GetSectionTargetEx(1, ResolveSection.Target));
            }

            // OfType drops entities that are not characters, nulls included, before the player is
            // excluded.
            return entities.OfType<Character>().Except(new Character[] { Repository.Game.SystemObjects.Player }).FirstOrDefault();
        }
    }
}
