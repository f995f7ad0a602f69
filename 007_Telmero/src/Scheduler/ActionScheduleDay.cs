/*
 * Holds one character's plan for a single game day as three slots: morning, afternoon and evening.
 * Each slot is an ActionSchedulerItem whose Action is the chosen activity. SetDefaultActions
 * rebuilds all slots, while ResetDefaultActions and CheckDetention adjust existing slots against
 * the duel, exam, reprimand and illness state read from ExtStorage.Repository.Game. In each of
 * these, rules run in a fixed order and a later rule overwrites an earlier one, so the last
 * matching rule decides a slot. CanChangeAction and GetCurrentSelectionPhase tell which slots may
 * still be edited, and ChangeAction keeps the Saturday hall session paired across morning and
 * afternoon.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using Telmero.Storage;
using ContentModel;
using Telmero.Wrappers;
using Telmero.DateAndTime;
using ExtStorage = Telmero.Storage;

namespace Telmero.Scheduler
{
    [Serializable]
    public class ActionScheduleDay : PersistEntity
    {
        /// <summary>
        /// Character the day belongs to; every rule below queries the game systems with this owner.
        /// </summary>
        private Character _owner;
        /// <summary>
        /// Calendar day the slots are for; it is compared by value with tomorrow's date, duel dates
        /// and exam dates.
        /// </summary>
        private GeneralTime _date;
        /// <summary>
        /// Slots must be set before the rule methods run, since all of them except GetSetUpActions
        /// read the slot's Action without a null check.
        /// </summary>
        private ActionSchedulerItem _morningAction;
        private ActionSchedulerItem _afternoonAction;
        private ActionSchedulerItem _eveningAction;
        /// <summary>
        /// Guards CheckDetention so the per-phase detention pass runs once until SetChecked(false)
        /// clears it; it is not part of the stream format.
        /// </summary>
        private bool _checked;
        private bool _needCheckingDetention = true;

        public Character Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        public GeneralTime Date
        {
            get { return _date; }
            set { _date = value; }
        }

        public ActionSchedulerItem MorningAction
        {
            get { return _morningAction; }
            set { _morningAction = value; }
        }

        public ActionSchedulerItem AfternoonAction
        {
            get { return _afternoonAction; }
            set { _afternoonAction = value; }
        }

        public ActionSchedulerItem EveningAction
        {
            get { return _eveningAction; }
            set { _eveningAction = value; }
        }

        #region Load

        /// <summary>
        /// Writes base data, date, owner, then the morning, afternoon and evening slots;
        /// LoadFromStream reads them back in exactly this order, so both must change together.
        /// _date must be non-null here.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            _date.SaveToStream(stream);

            PersistEntitySerializer.WritePersistEntity(_owner, stream);

            PersistEntitySerializer.WritePersistEntity(_morningAction, stream);
            PersistEntitySerializer.WritePersistEntity(_afternoonAction, stream);
            PersistEntitySerializer.WritePersistEntity(_eveningAction, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            // The date is written with its own SaveToStream rather than through
            // PersistEntitySerializer, so it is read back into a newly created instance.
            _date = new GeneralTime();
            _date.LoadFromStream(stream);

            _owner = PersistEntitySerializer.ReadPersistEntity<Character>(stream);

            _morningAction = PersistEntitySerializer.ReadPersistEntity<ActionSchedulerItem>(stream);
            _afternoonAction = PersistEntitySerializer.ReadPersistEntity<ActionSchedulerItem>(stream);
            _eveningAction = PersistEntitySerializer.ReadPersistEntity<ActionSchedulerItem>(stream);
        }

        #endregion

        #region Check Action

        /// <summary>
        /// Returns false for a slot holding an exam or court action, and for any slot of tomorrow's
        /// day while that day's owner is ill; otherwise true. The phase must name a real slot: for
        /// PhaseAM.None, GetSchedulerItem returns null and reading item.Action throws
        /// NullReferenceException.
        /// </summary>
        public bool CanChangeAction(PhaseAM phase)
        {
            ActionSchedulerItem item = GetSchedulerItem(phase);

            if (item.Action is SpecialActionExamEx || item.Action is SpecialActionPraetextaCourtEx)
            {
                return false;
            }

            // Tomorrow is today's game date converted to GeneralTime plus one day; e.g. on a game
            // Monday only Tuesday's day matches, and only while Owner.IsIll is true.
            if (item.ScheduleDay.Date == DateAndTimeHelper.GetGeneralTime(ExtStorage.Repository.Game.NowDateTime.Date).AddDays(1) && item.ScheduleDay.Owner.IsIll)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region List Actions

        /// <summary>
        /// Collects the action entities of the filled slots in morning, afternoon, evening order,
        /// skipping slots that are null or have no action, so the list holds zero to three entries.
        /// Spell-use actions contribute the entity they use (see GetActionEntityBase).
        /// </summary>
        public List<ActionEntityBase> GetSetUpActions()
        {
            List<ActionEntityBase> list = new List<ActionEntityBase>();

            if (_morningAction != null && _morningAction.Action != null)
            {
                list.Add(GetActionEntityBase(_morningAction.Action));
            }

            if (_afternoonAction != null && _afternoonAction.Action != null)
            {
                list.Add(GetActionEntityBase(_afternoonAction.Action));
            }

            if (_eveningAction != null && _eveningAction.Action != null)
            {
                list.Add(GetActionEntityBase(_eveningAction.Action));
            }

            return list;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Maps a phase to its slot; any other value, such as PhaseAM.None, yields null.
        /// </summary>
        public ActionSchedulerItem GetSchedulerItem(PhaseAM phase)
        {
            switch (phase)
            {
                case PhaseAM.Morning:
                    return MorningAction;
                case PhaseAM.Afternoon:
                    return AfternoonAction;
                case PhaseAM.Evening:
                    return EveningAction;
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// The phase the player is choosing an action for on this day: the first of morning,
        /// afternoon and evening whose slot exists and can still be changed (see
        /// CanChangeAction). None when every slot is fixed.
        /// </summary>
        public PhaseAM GetCurrentSelectionPhase()
        {
            PhaseAM[] phases = new PhaseAM[] { PhaseAM.Morning, PhaseAM.Afternoon, PhaseAM.Evening };
            foreach (PhaseAM phase in phases)
            {
                // The null check comes first because CanChangeAction reads the slot's Action
                // without checking it.
                if (GetSchedulerItem(phase) != null && CanChangeAction(phase))
                {
                    return phase;
                }
            }
            return PhaseAM.None;
        }

        /// <summary>
        /// Applies the per-phase reset to morning, afternoon and evening in that order;
        /// setDetention is passed through and decides whether Saturday hall sessions are placed.
        /// </summary>
        public void ResetDefaultActions(bool setDetention)
        {
            ResetDefaultActions(PhaseAM.Morning, setDetention);
            ResetDefaultActions(PhaseAM.Afternoon, setDetention);
            ResetDefaultActions(PhaseAM.Evening, setDetention);
        }

        /// <summary>
        /// The per-phase pass runs only while _checked is false, and the flag is set afterwards
        /// either way, so repeated calls do nothing until SetChecked(false).
        /// </summary>
        public void CheckDetention()
        {
            if( !_checked )
            {
                CheckDetention(PhaseAM.Morning);
                CheckDetention(PhaseAM.Afternoon);
                CheckDetention(PhaseAM.Evening);
            }
            
            _checked = true;
        }

        /// <summary>
        /// Skips an ill owner. Otherwise it puts detention into the evening slot of a workday when
        /// the reprimand system lists detentions for this weekday, and puts hall sessions into
        /// Saturday's morning and afternoon. Wrappers are built with autoResolve false, so they are
        /// not resolved here.
        /// </summary>
        private void CheckDetention( PhaseAM phase )
        {
            ActionSchedulerItem item = GetSchedulerItem(phase);

            if (item.ScheduleDay.Owner.IsIll)
            {
                return;
            }

            // Detentions whose DetentionDate equals the current game time exactly are dropped, so
            // only the others count toward the evening slot.
            var detentions = ExtStorage.Repository.Game.ReprimandSystem.GetDetentions(Owner, Date.Date.DayOfWeek)
                .Where(p => p.DetentionDate != ExtStorage.Repository.Game.NowDateTime).ToList();

            // The detention list is fetched for every phase but only the evening slot uses it; a
            // non-workday evening is left as it is.
            if (detentions.Count() > 0 && DateAndTimeHelper.IsWorkday(Date) && phase == PhaseAM.Evening)
            {
                item.Action = WrapperProvider.WrapActionBaseEntity<SpecialActionDetentionEx>(Owner, ExtStorage.Repository.Game.ActionSystem.SpecialDetention, false);
            }


            // On a Saturday with a hall session, only morning and afternoon change; the evening is
            // untouched.
            if (ExtStorage.Repository.Game.ReprimandSystem.IsCharacterHallSession(Owner) && Date.Date.DayOfWeek == DayOfWeekAM.Saturday)
            {
                if (phase == PhaseAM.Morning || phase == PhaseAM.Afternoon)
                {
                    item.Action = WrapperProvider.WrapActionBaseEntity<SpecialActionHallSessionsEx>(Owner, ExtStorage.Repository.Game.ActionSystem.SpecialHallSession, false);
                }
            }
        }

        /// <summary>
        /// Adjusts one existing slot through a chain of rules in which later rules overwrite
        /// earlier ones: illness for tomorrow, or else class and duel; then hall session, exam and
        /// court. E.g. if tomorrow is Sunday and the owner is ill, the morning first becomes rest.
        /// It then turns into court if the owner is due in court and no court is set yet, because
        /// the last three rules run regardless of illness.
        /// </summary>
        public void ResetDefaultActions(PhaseAM phase, bool setDetention)
        {
            // Only the actions available for this phase are searched for the rest action below.
            List<ActionEx> actions = ExtStorage.Repository.Game.ActionScheduler.GetAvaliableActions(Owner, this, phase);

            ActionSchedulerItem item = GetSchedulerItem(phase);

            // Tomorrow's slot of an ill owner becomes rest unless it holds an exam or court
            // action; if the available list has no rest action, GetRestAction returns null and the
            // slot's action becomes null.
            if (item.ScheduleDay.Date == DateAndTimeHelper.GetGeneralTime(ExtStorage.Repository.Game.NowDateTime.Date).AddDays(1) && item.ScheduleDay.Owner.IsIll)
            {
                if (!(item.Action is SpecialActionPraetextaCourtEx) && !(item.Action is SpecialActionExamEx))
                {   
                    item.Action = item.ScheduleDay.GetRestAction(actions);
                }
            }
            else
            {
                // A slot still equal to the rest action becomes attend-class on workday mornings
                // and afternoons; any other chosen action is kept.
                if (ActionHelper.IsEqual(item.Action, GetRestAction(actions)))
                {
                    if (DateAndTimeHelper.IsWorkday(Date))
                    {
                        if (phase == PhaseAM.Morning || phase == PhaseAM.Afternoon)
                        {
                            item.Action = WrapperProvider.WrapActionBaseEntity<SpecialActionAttendClassEx>(Owner,
                                                                                                           ExtStorage.
                                                                                                               Repository
                                                                                                               .Game
                                                                                                               .
                                                                                                               ActionSystem
                                                                                                               .
                                                                                                               SpecialAttendClass, false);
                        }
                    }
                }

                // A duel overrides the slot only when its combat date, converted to GeneralTime,
                // matches this day and its combat phase matches this phase.
                if (ExtStorage.Repository.Game.DuelSystem.GetDuelForMember(Owner) != null)
                {
                    var duel = ExtStorage.Repository.Game.DuelSystem.GetDuelForMember(Owner);

                    if (DateAndTimeHelper.GetGeneralTime(duel.CombatTime.Date) == Date &&
                        phase == duel.CombatTime.Phase)
                    {
                        item.Action = WrapperProvider.WrapActionBaseEntity<SpecialActionAttendDuelEx>(Owner,
                                                                                                      ExtStorage.
                                                                                                          Repository.
                                                                                                          Game.
                                                                                                          ActionSystem.
                                                                                                          SpecialAttendDuel, false);
                    }
                }
            }

            // Hall session is applied only when the caller asks for it through setDetention, and
            // it applies even when the owner is ill.
            if (setDetention && ExtStorage.Repository.Game.ReprimandSystem.IsCharacterHallSession(Owner) && Date.Date.DayOfWeek == DayOfWeekAM.Saturday)
            {
                if (phase == PhaseAM.Morning || phase == PhaseAM.Afternoon)
                {
                    item.Action = WrapperProvider.WrapActionBaseEntity<SpecialActionHallSessionsEx>(Owner, ExtStorage.Repository.Game.ActionSystem.SpecialHallSession, false);
                }
            }

            // On an exam date the exam takes the morning, overriding the rules above.
            if (!(item.Action is SpecialActionExamEx) && ExtStorage.Repository.Game.ExamSystem.IsExamDate(Date, Owner) && phase == PhaseAM.Morning)
            {
                item.Action = WrapperProvider.WrapActionBaseEntity<SpecialActionExamEx>(Owner, ExtStorage.Repository.Game.ActionSystem.SpecialExam, false);
            }

            // The court is set on a Sunday morning only while the scheduler-wide
            // IsPraetextaCourtSeted flag is false; setting it to true here keeps later calls, for
            // this or any other day, from placing another court while the flag stays true.
            if (!(item.Action is SpecialActionPraetextaCourtEx) &&  ExtStorage.Repository.Game.ReprimandSystem.IsCharacterPraetextaCourt(Owner) && Date.Date.DayOfWeek == DayOfWeekAM.Sunday && phase == PhaseAM.Morning && !ExtStorage.Repository.Game.ActionScheduler.IsPraetextaCourtSeted)
            {
                item.Action = WrapperProvider.WrapActionBaseEntity<SpecialActionPraetextaCourtEx>(Owner, ExtStorage.Repository.Game.ActionSystem.SpecialCourt, false);
                ExtStorage.Repository.Game.ActionScheduler.IsPraetextaCourtSeted = true;
            }
        }

        /// <summary>
        /// Rebuilds all three slots: rest everywhere, then class, duel, hall session, exam and
        /// court, each overwriting earlier choices. Class, duel and hall session are skipped for an
        /// ill owner, but exam and court are not. E.g. a Saturday exam date with a hall session
        /// ends with exam in the morning and hall session in the afternoon, and the evening stays
        /// rest unless a duel falls there.
        /// </summary>
        public void SetDefaultActions()
        {
            MorningAction.Action = WrapperProvider.WrapActionBaseEntity<SpecialActionRestEx>(Owner, ExtStorage.Repository.Game.ActionSystem.SpecialRest, false);
            AfternoonAction.Action = WrapperProvider.WrapActionBaseEntity<SpecialActionRestEx>(Owner, ExtStorage.Repository.Game.ActionSystem.SpecialRest, false);
            EveningAction.Action = WrapperProvider.WrapActionBaseEntity<SpecialActionRestEx>(Owner, ExtStorage.Repository.Game.ActionSystem.SpecialRest, false);

            if (DateAndTimeHelper.IsWorkday(Date) && !Owner.IsIll)
            {
                MorningAction.Action = WrapperProvider.WrapActionBaseEntity<SpecialActionAttendClassEx>(Owner, ExtStorage.Repository.Game.ActionSystem.SpecialAttendClass, false);
                AfternoonAction.Action = WrapperProvider.WrapActionBaseEntity<SpecialActionAttendClassEx>(Owner, ExtStorage.Repository.Game.ActionSystem.SpecialAttendClass, false);
            }

            if (ExtStorage.Repository.Game.DuelSystem.GetDuelForMember(Owner) != null && !Owner.IsIll)
            {
                var duel = ExtStorage.Repository.Game.DuelSystem.GetDuelForMember(Owner);

                // Only the slot matching the duel's combat phase changes; a phase outside the
                // three leaves the day as it is.
                if (DateAndTimeHelper.GetGeneralTime(duel.CombatTime.Date) == Date)
                {
                    switch (duel.CombatTime.Phase)
                    {
                        case PhaseAM.Morning:
                            MorningAction.Action = WrapperProvider.WrapActionBaseEntity<SpecialActionAttendDuelEx>(Owner, ExtStorage.Repository.Game.ActionSystem.SpecialAttendDuel, false);
                            break;
                        case PhaseAM.Afternoon:
                            AfternoonAction.Action = WrapperProvider.WrapActionBaseEntity<SpecialActionAttendDuelEx>(Owner, ExtStorage.Repository.Game.ActionSystem.SpecialAttendDuel, false);
                            break;
                        case PhaseAM.Evening:
                            EveningAction.Action = WrapperProvider.WrapActionBaseEntity<SpecialActionAttendDuelEx>(Owner, ExtStorage.Repository.Game.ActionSystem.SpecialAttendDuel, false);
                            break;
                        default:
                            break;
                    }
                } 
            }

            if (ExtStorage.Repository.Game.ReprimandSystem.IsCharacterHallSession(Owner) && Date.Date.DayOfWeek == DayOfWeekAM.Saturday && !Owner.IsIll)
            {
                MorningAction.Action = WrapperProvider.WrapActionBaseEntity<SpecialActionHallSessionsEx>(Owner, ExtStorage.Repository.Game.ActionSystem.SpecialHallSession, false);
                AfternoonAction.Action = WrapperProvider.WrapActionBaseEntity<SpecialActionHallSessionsEx>(Owner, ExtStorage.Repository.Game.ActionSystem.SpecialHallSession, false);
            }

            if (ExtStorage.Repository.Game.ExamSystem.IsExamDate(Date, Owner))
            {
                MorningAction.Action = WrapperProvider.WrapActionBaseEntity<SpecialActionExamEx>(Owner, ExtStorage.Repository.Game.ActionSystem.SpecialExam, false);
            }

            // Shares the court flag with ResetDefaultActions, so while the flag stays true neither
            // method places a court on another Sunday.
            if (ExtStorage.Repository.Game.ReprimandSystem.IsCharacterPraetextaCourt(Owner) && Date.Date.DayOfWeek == DayOfWeekAM.Sunday && !ExtStorage.Repository.Game.ActionScheduler.IsPraetextaCourtSeted)
            {
                MorningAction.Action = WrapperProvider.WrapActionBaseEntity<SpecialActionPraetextaCourtEx>(Owner, ExtStorage.Repository.Game.ActionSystem.SpecialCourt, false);
                ExtStorage.Repository.Game.ActionScheduler.IsPraetextaCourtSeted = true;
            }
        }

        /// <summary>
        /// Looks up the rest action among the actions available for the morning phase.
        /// </summary>
        public ActionEx GetRestAction()
        {
            return GetRestAction(ExtStorage.Repository.Game.ActionScheduler.GetAvaliableActions(Owner, this, PhaseAM.Morning));
        }

        /// <summary>
        /// Returns the first SpecialActionRestEx in the list, or null when the list has none or is
        /// empty; the loop condition stops at the first match.
        /// </summary>
        public ActionEx GetRestAction(List<ActionEx> actions)
        {
            ActionEx ret = null;

            for (int i = 0; ret == null && i < actions.Count; i++)
            {
                if (actions[i] is SpecialActionRestEx)
                {
                    ret = actions[i];
                }
            }

            return ret;
        }

        /// <summary>
        /// Keeps the Saturday hall session spanning morning and afternoon. Switching one of those
        /// slots to a hall session puts the same newAction instance into the other slot, unless
        /// that slot already holds a hall session. Switching away from a hall session turns the
        /// other slot to rest. Evening changes do nothing, and the changed slot itself is not
        /// assigned here.
        /// </summary>
        internal void ChangeAction(PhaseAM phase, ActionEx oldAction, ActionEx newAction)
        {
            if (newAction is SpecialActionHallSessionsEx && !(oldAction is SpecialActionHallSessionsEx))
            {
                if (phase == PhaseAM.Morning && !(AfternoonAction.Action is SpecialActionHallSessionsEx))
                {
                    AfternoonAction.Action = newAction;
                }

                if (phase == PhaseAM.Afternoon && !(MorningAction.Action is SpecialActionHallSessionsEx))
                {
                    MorningAction.Action = newAction;
                }
            }
            else if (!(newAction is SpecialActionHallSessionsEx) && oldAction is SpecialActionHallSessionsEx)
            {
                if (phase == PhaseAM.Morning && AfternoonAction.Action is SpecialActionHallSessionsEx)
                {
                    // For either partner slot, the rest action is taken from the afternoon's
                    // available actions.
                    AfternoonAction.Action = GetRestAction(ExtStorage.Repository.Game.ActionScheduler.GetAvaliableActions(Owner, this, PhaseAM.Afternoon));
                }

                if (phase == PhaseAM.Afternoon && MorningAction.Action is SpecialActionHallSessionsEx)
                {
                    MorningAction.Action = GetRestAction(ExtStorage.Repository.Game.ActionScheduler.GetAvaliableActions(Owner, this, PhaseAM.Afternoon));
                }
            }
        }

        /// <summary>
        /// Spell-use actions return the entity of their UseEntityWrapper; other actions return
        /// their own ActionEntity.
        /// </summary>
        private ActionEntityBase GetActionEntityBase(ActionEx actionEx)
        {
            if (actionEx is SpecialActionUseAbilitySpellEx)
            {
                return (actionEx as SpecialActionUseAbilitySpellEx).UseEntityWrapper.ActionEntity;
            }

            return actionEx.ActionEntity;
        }

        /// <summary>
        /// Sets the flag read by CheckDetention: false lets the detention pass run again, and true
        /// makes it skip.
        /// </summary>
        public void SetChecked(bool checkedValue)
        {
            _checked = checkedValue;
        }
        #endregion
    }
}
