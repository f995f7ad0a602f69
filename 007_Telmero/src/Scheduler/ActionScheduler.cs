/*
 * ActionScheduler keeps a schedule day for each character and date, with a morning, afternoon and
 * evening item. It builds the lists of actions, spells, abilities and item abilities a character
 * can pick for a phase, and saves or restores the player's plan for the next day in numbered
 * slots. The four pick lists are cached per character and rebuilt together when the game date
 * moves past the date of the last fill. Saving writes schedule days and then slots. Loading reads
 * schedule days, then reads slots only for saves whose game logic version is recent enough.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ContentModel;
using Telmero.Common.Commands;
using Telmero.CombatAndDuel;
using Telmero.DateAndTime;
using Telmero.GameSystems;
using Telmero.Inventory;
using Telmero.Objects;
using Telmero.Reprimand;
using Telmero.Storage;
using Telmero.Wrappers;
using Action=ContentModel.Action;
using Ability=ContentModel.Ability;
using System.Linq;

namespace Telmero.Scheduler
{
    using Ability = ContentModel.Ability;
    /// <summary>
    /// Game system that owns the schedule days and the pick-list caches, and takes part in saving,
    /// loading and date cleanout through its BaseSystem overrides.
    /// </summary>
    [Serializable]
    public class ActionScheduler : BaseSystem
    {
        /// <summary>
        /// Saved player plans, keyed by slot index. SaveSlot writes them, LoadSlot reads them, and
        /// they are persisted after the schedule days.
        /// </summary>
        private Dictionary<int, Slot> _slots = new Dictionary<int, Slot>();

        #region Private Variables
        /// <summary>
        /// Date of the last cache fill. One value is shared by all characters and all four caches,
        /// so once the day changes, the next request from any character rebuilds that character's
        /// lists.
        /// </summary>
        private GeneralTime _actionsDateTime;
        /// <summary>
        /// These four caches are always rebuilt together by FillAvailabledActionsExLists, so their
        /// lists for a character come from the same fill.
        /// </summary>
        private readonly Dictionary<Character, List<ActionEx>> _avaliableAbilities = new Dictionary<Character, List<ActionEx>>();
        private readonly Dictionary<Character, List<ActionEx>> _avaliableActions = new Dictionary<Character, List<ActionEx>>();
        private readonly Dictionary<Character, List<ActionEx>> _avaliableItemAbilities = new Dictionary<Character, List<ActionEx>>();
        private readonly Dictionary<Character, List<ActionEx>> _avaliableSpells = new Dictionary<Character, List<ActionEx>>();
        /// <summary>
        /// Schedule days keyed by character and the date part of the day. A new key object is built
        /// on each lookup in GetDaySchedule.
        /// </summary>
        private readonly Dictionary<TwoObjectKey, ActionScheduleDay> _scheduleDays = new Dictionary<TwoObjectKey, ActionScheduleDay>();
        #endregion

        /// <summary>
        /// Slots are read only when the game logic version is at least
        /// PhaseSlotItem.MinimumVersion. For older saves _slots is left as it is. This must run
        /// after the schedule days are read, the order SaveToStream writes them in.
        /// </summary>
        public override void LoadFromStreamMore(System.IO.Stream stream)
        {
            if (Repository.Game.GameLogicVersion >= PhaseSlotItem.MinimumVersion)
                PersistEntitySerializer.ReadDictionary(_slots, stream);
        }

        public Dictionary<int, Slot> Slots
        {
            get { return _slots; }
        }

        /// <summary>
        /// Snapshots the player's schedule for tomorrow (current date plus one day) into a new Slot
        /// and replaces any slot already at slotIndex. If the player is ill, the slot is stored
        /// with no phase items set.
        /// </summary>
        public void SaveSlot(int slotIndex)
        {
            ActionScheduleDay playerActionScheduleDay = GetDaySchedule(Repository.Game.SystemObjects.Player, Repository.Game.DateAndTimeSystem.CurrentDateTime.AddDays(1));
            Slot newSlot = Repository.Game.RootDB.CreateAndSaveObject<Slot>();
            if (!playerActionScheduleDay.Owner.IsIll)
            {
                // GetPhaseSlotItem yields null for the fixed special actions, so such a phase is
                // left empty in the slot.
                newSlot.MorningPhaseSlotItem = GetPhaseSlotItem(PhaseAM.Morning, playerActionScheduleDay.MorningAction);
                newSlot.AfternoonPhaseSlotItem = GetPhaseSlotItem(PhaseAM.Afternoon, playerActionScheduleDay.AfternoonAction);
                newSlot.EveningPhaseSlotItem = GetPhaseSlotItem(PhaseAM.Evening, playerActionScheduleDay.EveningAction);
            }
            _slots[slotIndex] = newSlot;
        }

        /// <summary>
        /// A missing or null slot, or an ill player, makes this return early without sending
        /// SlotLoaded. The command is sent only after all three phases have been offered to
        /// SetPhaseSlot.
        /// </summary>
        public void LoadSlot(int slotIndex)
        {
            if (!_slots.ContainsKey(slotIndex))
                return;
            Slot slot = _slots[slotIndex];
            if (slot == null)
                return;

            ActionScheduleDay playerActionScheduleDay = GetDaySchedule(Repository.Game.SystemObjects.Player, Repository.Game.DateAndTimeSystem.CurrentDateTime.AddDays(1));
            if (playerActionScheduleDay.Owner.IsIll)
                return;
            SetPhaseSlot(playerActionScheduleDay.MorningAction, slot.MorningPhaseSlotItem);
            SetPhaseSlot(playerActionScheduleDay.AfternoonAction, slot.AfternoonPhaseSlotItem);
            SetPhaseSlot(playerActionScheduleDay.EveningAction, slot.EveningPhaseSlotItem);
            CommandDispatcher.Instance.SendCommand(null, new Command(CommandEnum.SlotLoaded,
                new SlotLoadedParams { SlotIndex = slotIndex }));
        }

        /// <summary>
        /// Does nothing when the saved item or its action is empty, or when the phase currently
        /// holds exam, hall session, court, detention or attend class. This keeps a loaded slot
        /// from replacing those fixed actions.
        /// </summary>
        private void SetPhaseSlot(ActionSchedulerItem actionSchedulerItem, PhaseSlotItem slotItem)
        {
            if (slotItem == null || slotItem.Action == null)
                return;
            ActionEx oldAction = actionSchedulerItem.Action;
            if (oldAction is SpecialActionExamEx || oldAction is SpecialActionHallSessionsEx
                || oldAction is SpecialActionPraetextaCourtEx || oldAction is SpecialActionDetentionEx
                || oldAction is SpecialActionAttendClassEx)
                return;
            // When a spell cast comes in, the phemes of the outgoing action are cleared before it
            // is replaced.
            if (slotItem.Action is SpecialActionUseAbilitySpellEx && ((SpecialActionUseAbilitySpellEx)slotItem.Action).UseEntityWrapper is SpellEx)
                actionSchedulerItem.ClearAllPhemes(oldAction);
            actionSchedulerItem.Action = (ActionEx)slotItem.Action;
        }

        /// <summary>
        /// Returns null for the same five fixed special actions that SetPhaseSlot refuses to
        /// overwrite, so slots never record them.
        /// </summary>
        private PhaseSlotItem GetPhaseSlotItem(PhaseAM phase, ActionSchedulerItem scheduleItem)
        {
            if (scheduleItem.Action is SpecialActionExamEx || scheduleItem.Action is SpecialActionHallSessionsEx
                || scheduleItem.Action is SpecialActionPraetextaCourtEx || scheduleItem.Action is SpecialActionDetentionEx
                || scheduleItem.Action is SpecialActionAttendClassEx)
                return null;
            return PhaseSlotItem.CreateInstance(phase, scheduleItem.Action);
        }

        #region Public Properties
        public bool IsPraetextaCourtSeted { get; set; }
        #endregion

        #region Public Functions
        /// <summary>
        /// Empties the four caches but keeps _actionsDateTime. The next request then finds no list
        /// for the owner and refills.
        /// </summary>
        public void Reset()
        {
            _avaliableActions.Clear();
            _avaliableSpells.Clear();
            _avaliableAbilities.Clear();
            _avaliableItemAbilities.Clear();
        }

        /// <summary>
        /// Reacts only to a GeneralTime. It removes every schedule day dated at or before it; for
        /// example, a cleanout at the 10th drops the days dated the 10th and earlier. The keys are
        /// copied first because removing from a dictionary while enumerating it throws.
        /// </summary>
        public override void CleanoutObject(object cleanoutObject)
        {
            if (!(cleanoutObject is GeneralTime))
                return;
            foreach (TwoObjectKey key in new List<TwoObjectKey>(_scheduleDays.Keys)) {
                if ((GeneralTime) key.SecondObject <= ((GeneralTime) cleanoutObject))
                    _scheduleDays.Remove(key);
            }
        }

        /// <summary>
        /// The order (schedule days, then slots) must match LoadFromStream and LoadFromStreamMore.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            PersistEntitySerializer.WriteDictionary(_scheduleDays, stream);
            PersistEntitySerializer.WriteDictionary(_slots, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            PersistEntitySerializer.ReadDictionary(_scheduleDays, stream);
            LoadFromStreamMore(stream);
        }
        #endregion

        #region AvaliableActions

        /// <summary>
        /// Passes extend as true, so the result is a new list of the cached actions plus the
        /// special actions for this day and phase.
        /// </summary>
        public List<ActionEx> GetAvaliableActions(Character owner, ActionScheduleDay schedulerDay, PhaseAM phase)
        {
            return GetAvaliableActionsByDictionary(_avaliableActions, owner, schedulerDay, phase, true);
        }

        /// <summary>
        /// Like the ability and item-ability getters, this returns the cached list itself and not a
        /// copy.
        /// </summary>
        public List<ActionEx> GetAvailableSpell(Character owner, ActionScheduleDay schedulerDay, PhaseAM phase)
        {
            return GetAvaliableActionsByDictionary(_avaliableSpells, owner, schedulerDay, phase, false);
        }

        public List<ActionEx> GetAvailableAbility(Character owner, ActionScheduleDay schedulerDay, PhaseAM phase)
        {
            return GetAvaliableActionsByDictionary(_avaliableAbilities, owner, schedulerDay, phase, false);
        }

        public List<ActionEx> GetAvailableItemAbilities(Character owner, ActionScheduleDay schedulerDay, PhaseAM phase)
        {
            return GetAvaliableActionsByDictionary(_avaliableItemAbilities, owner, schedulerDay, phase, false);
        }

        /// <summary>
        /// The date is cut to its day part, so any time on the same day finds the same entry. A
        /// missing day is created with its three phase items linked back to it and given default
        /// actions, and its key is saved with it. On every call, a day in the current week gets
        /// CheckDetention; any other day gets SetChecked(false).
        /// </summary>
        public ActionScheduleDay GetDaySchedule(Character character, GeneralTime dateTime)
        {
            GeneralTime time = DateAndTimeHelper.GetGeneralTime(dateTime.Date);
            TwoObjectKey key = Repository.Game.RootDB.CreateObject<TwoObjectKey>();
            key.FirstObject = character;
            key.SecondObject = time;
            ActionScheduleDay day;
            if (!_scheduleDays.TryGetValue(key, out day))
            {
                day = Repository.Game.RootDB.CreateAndSaveObject<ActionScheduleDay>();
                day.Owner = character;
                day.Date = time;
                day.MorningAction = Repository.Game.RootDB.CreateAndSaveObject<ActionSchedulerItem>();
                day.MorningAction.ScheduleDay = day;
                day.MorningAction.Phase = PhaseAM.Morning;
                day.AfternoonAction = Repository.Game.RootDB.CreateAndSaveObject<ActionSchedulerItem>();
                day.AfternoonAction.ScheduleDay = day;
                day.AfternoonAction.Phase = PhaseAM.Afternoon;
                day.EveningAction = Repository.Game.RootDB.CreateAndSaveObject<ActionSchedulerItem>();
                day.EveningAction.ScheduleDay = day;
                day.EveningAction.Phase = PhaseAM.Evening;
                day.SetDefaultActions();
                Repository.Game.RootDB.SaveObject(key);
                _scheduleDays[key] = day;
            }
            
            if (DateAndTimeHelper.IsInCurrentWeek(day.Date))
                day.CheckDetention();
            else
                day.SetChecked(false);
            return day;
        }

        public ActionSchedulerItem GetScheduleItem(PhaseAM phase)
        {
            // Tomorrow is worked out here from NowDateTime, while SaveSlot and LoadSlot use
            // DateAndTimeSystem.CurrentDateTime.
            GeneralTime dateTime = DateAndTimeHelper.GetGeneralTime(Repository.Game.NowDateTime.AddDays(1).Date);
            return GetDaySchedule(Repository.Game.SystemObjects.Player, dateTime).GetSchedulerItem(phase);
        }

        /// <summary>
        /// Only player days dated after now are reset. Each is told whether its date is one of the
        /// current week's days.
        /// </summary>
        public void ResetDefaultActions()
        {
            List<GeneralTime> weekDays = DateAndTimeHelper.GetWeekDays(Repository.Game.DateAndTimeSystem.CurrentDateTime);
            foreach (ActionScheduleDay day in _scheduleDays.Values)
            {
                if (day.Owner is Player && day.Date > Repository.Game.NowDateTime)
                    day.ResetDefaultActions(weekDays.Contains(day.Date));
            }
        }
        #endregion
        #region Private Functions

        /// <summary>
        /// The caches are refilled when the owner has no list, when no fill date is set, or when
        /// the fill date differs from today. A refill fills all four caches at once. Both branches
        /// then make the phase's chosen action match an entry of the offered lists, or fall back to
        /// rest.
        /// </summary>
        private List<ActionEx> GetAvaliableActionsByDictionary(Dictionary<Character, List<ActionEx>> actions, Character owner, ActionScheduleDay schedulerDay, PhaseAM phase, bool extend)
        {
            List<ActionEx> actionList = GetActionList(actions, owner);
            if (((actionList == null) || (_actionsDateTime == null)) || (_actionsDateTime != DateAndTimeHelper.GetGeneralTime(Repository.Game.NowDateTime.Date)))
            {
                FillAvailabledActionsExLists(actions, owner, schedulerDay, phase);
                _actionsDateTime = DateAndTimeHelper.GetGeneralTime(Repository.Game.NowDateTime.Date);
                actionList = GetActionList(actions, owner);
            }
            // With extend, the caller gets a fresh copy that includes special actions. Without it,
            // the cached list is returned after reconciling against a freshly built current list.
            if (extend)
            {
                List<ActionEx> currentAvaliableActions = GetCurrentAvaliableActions(owner, schedulerDay, phase);
                ChangeSelectedAction(owner, schedulerDay, phase, currentAvaliableActions);
                return currentAvaliableActions;
            }
            ChangeSelectedAction(owner, schedulerDay, phase);
            return actionList;
        }

        /// <summary>
        /// Builds all four lists and stores them in the caches before any filtering, so the
        /// clearing and removal below change the cached lists too.
        /// </summary>
        private void FillAvailabledActionsExLists(Dictionary<Character, List<ActionEx>> actions, Character owner, ActionScheduleDay schedulerDay, PhaseAM phase)
        {
            List<ActionEx> fullActionList = GetFullActionList(owner, schedulerDay, phase);
            SetActionList(_avaliableActions, fullActionList, owner);
            List<ActionEx> fullSpellList = GetFullSpellList(owner, schedulerDay, phase);
            SetActionList(_avaliableSpells, fullSpellList, owner);
            List<ActionEx> fullAbilityList = GetFullAbilityList(owner, schedulerDay, phase);
            SetActionList(_avaliableAbilities, fullAbilityList, owner);
            List<ActionEx> fullItemAbilityList = GetFullItemAbilityList(owner, schedulerDay, phase);
            SetActionList(_avaliableItemAbilities, fullItemAbilityList, owner);

            Reprimand.Reprimand reprimand = Repository.Game.ReprimandSystem.GetReprimand(owner);
            // At full academic or conduct reprimand level, spells and abilities are emptied and
            // only attend class, detention, hall session, court and rest remain as actions.
            if (reprimand.Academic.IsFullLevel || reprimand.Conduct.IsFullLevel)
            {
                fullSpellList.Clear();
                fullAbilityList.Clear();
                fullItemAbilityList.Clear();
                // The loop runs backwards so that RemoveAt does not shift entries that are still
                // to be checked.
                for (int i = fullActionList.Count - 1; i >= 0; i--)
                {
                    Action item = fullActionList[i].Action;
                    if ((((item != Repository.Game.ActionSystem.SpecialAttendClass) && (item != Repository.Game.ActionSystem.SpecialDetention)) && ((item != Repository.Game.ActionSystem.SpecialHallSession) && (item != Repository.Game.ActionSystem.SpecialCourt))) && (item != Repository.Game.ActionSystem.SpecialRest))
                    {
                        fullActionList.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the cached action list so that adding special actions leaves the cache untouched.
        /// The owner's list must already be cached, since a null source makes the List constructor
        /// throw.
        /// </summary>
        private List<ActionEx> GetCurrentAvaliableActions(Character owner, ActionScheduleDay schedulerDay, PhaseAM phase)
        {
            List<ActionEx> actionList = new List<ActionEx>(GetActionList(_avaliableActions, owner));
            AddSpecialActions(owner, schedulerDay, phase, actionList);
            return actionList;
        }

        private void ChangeSelectedAction(Character owner, ActionScheduleDay schedulerDay, PhaseAM phase)
        {
            ChangeSelectedAction(owner, schedulerDay, phase, GetCurrentAvaliableActions(owner, schedulerDay, phase));
        }

        /// <summary>
        /// The phase's chosen action is looked up in the current actions, then in spells, abilities
        /// and item abilities. If none match, the phase is set to the rest action picked from the
        /// cached actions.
        /// </summary>
        private void ChangeSelectedAction(Character owner, ActionScheduleDay schedulerDay, PhaseAM phase, List<ActionEx> currentAvaliableActions)
        {
            ActionEx action = schedulerDay.GetSchedulerItem(phase).Action;
            if (((!ChangeSelectedAction(currentAvaliableActions, action) && !ChangeSelectedAction(GetActionList(_avaliableSpells, owner), action))
                && !ChangeSelectedAction(GetActionList(_avaliableAbilities, owner), action)) && !ChangeSelectedAction(GetActionList(_avaliableItemAbilities, owner), action))
            {
                schedulerDay.GetSchedulerItem(phase).Action = schedulerDay.GetRestAction(GetActionList(_avaliableActions, owner));
            }
        }

        /// <summary>
        /// Scans from the end and replaces the first equal entry it finds with the selected
        /// instance itself, so the list and the schedule hold the same object. A null list counts
        /// as no match.
        /// </summary>
        private bool ChangeSelectedAction(IList<ActionEx> actionList, ActionEx selectedAction)
        {
            if (actionList == null) return false;

            for (int i = actionList.Count - 1; i >= 0; i--)
            {
                if (ActionHelper.IsEqual(actionList[i], selectedAction))
                {
                    actionList.RemoveAt(i);
                    actionList.Insert(i, selectedAction);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rest is always first. The character's other actions are kept only if usable in normal
        /// mode, fully known, chargeable and passing their prerequisites.
        /// </summary>
        private List<ActionEx> GetFullActionList(Character owner, ActionScheduleDay schedulerDay, PhaseAM phase)
        {
            List<ActionEx> list = new List<ActionEx>();
            PrerequisiteSystem prerequisiteSystem = Repository.Game.PrerequisiteSystem;

            list.Add(WrapperProvider.WrapActionBaseEntity<SpecialActionRestEx>(
                    owner, Repository.Game.ActionSystem.SpecialRest, false));
            
            foreach (Action action in Repository.Game.CharacterSystem.GetCharacterSystemAdapter(owner)
                .GetActionList())
            {
                if (action.CanUseInNormal() &&
                    Repository.Game.InformationSystem.GetInformationLevel(owner, action) == InformationLevel.Full
                    && Repository.Game.ChargeSystem.CanUseActionEntity(owner, action))
                {
                    ActionEx item = WrapperProvider.WrapActionBaseEntity<ActionEx>(
                        owner, action, false);

                    if (prerequisiteSystem.CheckPrerequisite(owner, item.Prerequisite))
                        list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Besides being fully known itself, a spell needs every one of its phemes fully known.
        /// Accepted spells are offered wrapped in the cast-spell special action.
        /// </summary>
        private List<ActionEx> GetFullSpellList(Character owner, ActionScheduleDay schedulerDay, PhaseAM phase)
        {
            List<ActionEx> list = new List<ActionEx>();
            foreach (Spell spell in Repository.Game.CharacterSystem.GetValues(owner, Statistic.StatisticKey.Spells))
            {
                if (spell.CanUseInNormal() && Repository.Game.InformationSystem.GetInformationLevel(owner, spell) == InformationLevel.Full
                    && !spell.Phemes.Any(pheme => (Repository.Game.InformationSystem.GetInformationLevel(
                    owner, pheme) != InformationLevel.Full)) &&
                    Repository.Game.ChargeSystem.CanUseActionEntity(owner, spell))
                {
                    SpellEx spellEx = WrapperProvider.WrapActionBaseEntity<SpellEx>(
                        owner, spell, false);
                    if (Repository.Game.PrerequisiteSystem.CheckPrerequisite(owner, spellEx.Prerequisite))
                    {
                        SpecialActionUseAbilitySpellEx ability = WrapperProvider.WrapActionBaseEntity<SpecialActionUseAbilitySpellEx>(
                            owner, Repository.Game.ActionSystem.SpecialCastSpell);
                        ability.UseEntityWrapper = spellEx;
                        list.Add(ability);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Unlike spells and item abilities, abilities have no information-level check; usable in
        /// normal mode, chargeable and meeting prerequisites is enough.
        /// </summary>
        private List<ActionEx> GetFullAbilityList(Character owner, ActionScheduleDay day, PhaseAM phase)
        {
            List<ActionEx> actionList = new List<ActionEx>();
            foreach (Ability ability in
                Repository.Game.CharacterSystem.GetValues(owner, Statistic.StatisticKey.Abilities))
            {
                if (ability.CanUseInNormal() &&
                    Repository.Game.ChargeSystem.CanUseActionEntity(owner, ability))
                {
                    AbilityEx abilityEx = WrapperProvider.WrapActionBaseEntity<AbilityEx>(
                        owner, ability, false);

                    if (Repository.Game.PrerequisiteSystem.CheckPrerequisite(owner, abilityEx.Prerequisite))
                    {
                        SpecialActionUseAbilitySpellEx abilityWrapper = WrapperProvider.WrapActionBaseEntity<SpecialActionUseAbilitySpellEx>(
                            owner, Repository.Game.ActionSystem.SpecialUseAbility);
                        abilityWrapper.UseEntityWrapper = abilityEx;
                        actionList.Add(abilityWrapper);
                    }
                }
            }
            return actionList;
        }

        /// <summary>
        /// Only fully known inventory items are searched. Each of their abilities must be usable in
        /// normal mode, fully known and chargeable, and is wrapped in the use-item special action.
        /// </summary>
        private List<ActionEx> GetFullItemAbilityList(Character owner, ActionScheduleDay schedulerDay, PhaseAM phase)
        {
            List<ActionEx> actionList = new List<ActionEx>();
            Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory(owner);
            for (int i = 0; i < inventory.InventoryItems.Count; i++)
            {
                ItemInstance item = inventory.InventoryItems[i];
                if (Repository.Game.InformationSystem.GetInformationLevel(
                    owner, item) == InformationLevel.Full)
                {
                    foreach (ItemAbility itemAbility in item.Abilities)
                    {
                        if (itemAbility.Ability.CanUseInNormal() &&
                            Repository.Game.InformationSystem.GetInformationLevel(
                            owner, itemAbility.Ability) == InformationLevel.Full
                            && Repository.Game.ChargeSystem.CanUseActionEntity(owner, itemAbility.Ability))
                        {
                            AbilityEx ability = WrapperProvider.WrapActionBaseEntity<AbilityEx>(
                                owner, itemAbility.Ability, false);
                            // The item is attached to the ability wrapper before the prerequisite
                            // check runs.
                            ability.ItemInstance = item;
                            if (Repository.Game.PrerequisiteSystem.CheckPrerequisite(owner, ability.Prerequisite))
                            {
                                SpecialActionUseAbilitySpellEx itemAbilityWrapper = WrapperProvider.WrapActionBaseEntity<SpecialActionUseAbilitySpellEx>(
                                    owner, Repository.Game.ActionSystem.SpecialUseItem);
                                itemAbilityWrapper.UseEntityWrapper = ability;
                                actionList.Add(itemAbilityWrapper);
                            }
                        }
                    }
                }
            }
            return actionList;
        }
        
        /// <summary>
        /// Appends the date-bound actions: attend class on workday mornings and afternoons, a duel
        /// in its combat phase, detention on workday evenings with detentions that weekday, hall
        /// session on Saturday mornings and afternoons, and an exam on exam-date mornings.
        /// </summary>
        private void AddSpecialActions(Character owner, ActionScheduleDay schedulerDay, PhaseAM phase, ICollection<ActionEx> actionList)
        {
            if (DateAndTimeHelper.IsWorkday(schedulerDay.Date) &&
                (phase == PhaseAM.Morning || phase == PhaseAM.Afternoon))
            {
                    actionList.Add(WrapperProvider.WrapActionBaseEntity<SpecialActionAttendClassEx>(
                        owner, Repository.Game.ActionSystem.SpecialAttendClass, false));
            }

            if (Repository.Game.DuelSystem.GetDuelForMember(owner) != null)
            {
                Duel duel = Repository.Game.DuelSystem.GetDuelForMember(owner);
                    // This condition guards the Add after the blank line. The duel is offered only
                    // when its combat date and phase match this day and phase.
                    if ((DateAndTimeHelper.GetGeneralTime(duel.CombatTime.Date) == schedulerDay.Date) && (phase == duel.CombatTime.Phase))

                    actionList.Add(WrapperProvider.WrapActionBaseEntity<SpecialActionAttendDuelEx>(owner, Repository.Game.ActionSystem.SpecialAttendDuel, false));
            }

            if (((Repository.Game.ReprimandSystem.GetDetentions(owner, schedulerDay.Date.Date.DayOfWeek).Count > 0) && DateAndTimeHelper.IsWorkday(schedulerDay.Date)) && (phase == PhaseAM.Evening))
            {
                actionList.Add(WrapperProvider.WrapActionBaseEntity<SpecialActionDetentionEx>(
                    owner, Repository.Game.ActionSystem.SpecialDetention, false));
            }

            if (Repository.Game.ReprimandSystem.IsCharacterHallSession(owner))
            {
                if ((schedulerDay.Date.Date.DayOfWeek == DayOfWeekAM.Saturday) &&
                    ((phase == PhaseAM.Morning) || (phase == PhaseAM.Afternoon)))
                {
                    actionList.Add(WrapperProvider.WrapActionBaseEntity<SpecialActionHallSessionsEx>(
                        owner, Repository.Game.ActionSystem.SpecialHallSession, false));
                }
            }
            if (Repository.Game.ExamSystem.IsExamDate(schedulerDay.Date, owner) && (phase == PhaseAM.Morning))
            {
                    actionList.Add(WrapperProvider.WrapActionBaseEntity<SpecialActionExamEx>
                        (owner, Repository.Game.ActionSystem.SpecialExam, false));
            }

            // Court is offered only on a Sunday morning and only when that phase already holds the
            // court action, so it is never added as a new choice.
            if (Repository.Game.ReprimandSystem.IsCharacterPraetextaCourt(owner)
                && (schedulerDay.Date.Date.DayOfWeek == DayOfWeekAM.Sunday)
                && (phase == PhaseAM.Morning) && (schedulerDay.GetSchedulerItem(phase).Action.Action == Repository.Game.ActionSystem.SpecialCourt))
            {
                actionList.Add(WrapperProvider.WrapActionBaseEntity<SpecialActionPraetextaCourtEx>(
                    owner, Repository.Game.ActionSystem.SpecialCourt, false));
            }
        }

        /// <summary>
        /// Returns null when the owner has no cached list. Callers use this to decide whether a
        /// refill is needed.
        /// </summary>
        private List<ActionEx> GetActionList(Dictionary<Character, List<ActionEx>> dictionary, Character owner)
        {
            List<ActionEx> list;
            if (!dictionary.TryGetValue(owner, out list))
                return null;
            return list;
        }

        /// <summary>
        /// Replaces any earlier list for the owner, which keeps the four caches in step on each
        /// refill.
        /// </summary>
        private void SetActionList(Dictionary<Character, List<ActionEx>> dictionary, List<ActionEx> list, Character owner)
        {
            dictionary[owner] = list;
        }
        #endregion
    }
}
