/*
 * Chooses and resolves daily actions for non-player students, keeping one AIStateBag per student
 * that records hostile actions, execution results, option confidence and the option sources
 * already used. Initialize or LoadFromStream must run first: they fill the state-bag dictionary
 * and the six shared template effects that the choosers and the public properties hand out.
 * SetSchedulerAction walks the morning, afternoon and evening slots of a day and sends each free,
 * overridable slot to SetAction. SetAction picks a source from one of three choosers (vendetta
 * response, retaliation against a logged hostile initiator, or a random AI-table roll), may swap
 * it for a generated training action, and resolves it with a scheduler selector that supplies that
 * source. The chosen source is then stored in the state bag so ResolveAIAction can supply the same
 * source again later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Telmero.DateAndTime;
using Telmero.GameSystems;
using Telmero.Resolving.Selectors;
using Telmero.Scheduler;
using Telmero.Storage;
using Telmero.Wrappers;
using Telmero.Vendetta;

using ContentModel;
using Telmero.Objects;

namespace Telmero.AI
{
	#region AISystem

    [Serializable]
    public class AISystem : BaseSystem
    {
        #region Class RelationshipComparer

        /// <summary>
        /// Orders relationships by Level from highest to lowest, so after Sort the strongest
        /// relationship sits at index 0.
        /// </summary>
        private class RelationshipComparer : IComparer<Relationship>
        {
            #region IComparer Members

            public int Compare(Relationship x, Relationship y)
            {
                // Arguments are compared in reverse (y against x) to get descending order; levels
                // 3, 7 and 5 sort to 7, 5, 3.
                return y.Level.CompareTo(x.Level);
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// One state bag per student, filled for every Student in the repository by Initialize and
        /// restored by LoadFromStream. SetSchedulerAction, ResolveAIAction and SetAction read it
        /// through the indexer, which throws KeyNotFoundException for a student without a bag;
        /// GetAIStateBag and LogExecutionResult check the key first.
        /// </summary>
        private Dictionary<Student, AIStateBag> _stateBags = new Dictionary<Student, AIStateBag>();

        /// <summary>
        /// The six template effects below are created and saved once in Initialize, persisted in
        /// this order by SaveToStream and read back in the same order by LoadFromStream; they stay
        /// null until one of those runs.
        /// </summary>
        private Effect _informEffect;
        private Effect _increaseVitalityEffect;
        private Effect _expandVitalityEffect;
        private Effect _addPhemeEffect;
        private Effect _decreaseRangeByExpandEffect;
        private Effect _decreaseRangeByIncreaseEffect;

        #region Train

        /// <summary>
        /// Returns a generated special training action in place of the chosen option, or null to
        /// keep the option. Only options whose state Confidence is below 10 and whose first roll is
        /// a ConfidenceSkill or CourageSkill roll qualify, and then only if the chance roll
        /// succeeds.
        /// </summary>
        public ActionEx Train(Student student, AIOptionSource optionSource, AIStateBag stateBag)
        {
            AIOptionState state = stateBag.GetAIOptionState(optionSource.Option);
            // Rolls is checked for null and emptiness before Rolls[0] is read, so options without
            // rolls fall through to null.
            if (state.Confidence < 10 && optionSource.Option.Rolls != null && optionSource.Option.Rolls.Count > 0)
            {
                RollEffectRelation rollEffect = optionSource.Option.Rolls[0];
                if (rollEffect.Roll.RollType == RollType.ConfidenceSkill ||
                    rollEffect.Roll.RollType == RollType.CourageSkill
                    )
                {
                    // Chance is (10 - personality Confidence) * 10 minus half the Courage,
                    // truncated to int and clamped to 0..100. Example: Confidence 7, Courage 20
                    // gives 30 - 10 = 20; Confidence 2, Courage 0 gives 80; Confidence 10 with any
                    // positive Courage goes negative and is clamped to 0.
                    if (ChanceGenerator.ChanceLessOrEqualRealized(Math.Max(Math.Min((int) (((10 - student.Personality.Confidence) * 10) - student.Courage / 2d), 100), 0)))
                    {
                        // The roll's Initiator is cast to RollContext to reach the skill being
                        // rolled, so a roll of these two types is expected to carry a RollContext
                        // initiator.
                        Skill skill = ((RollContext)rollEffect.Roll.Initiator).Skill;
                        string subjectStr;
                        // A child skill's path carries both its parent's Guid and its own; a
                        // parent skill's path carries only its own Guid, under a different node
                        // sequence.
                        if (!skill.IsParent)
                        {
                            subjectStr = string.Format("880001/880002/880036/250004/250005;{0}/250006;{1}",
                                skill.Parent.Guid, skill.Guid);
                        }
                        else
                        {
                            subjectStr = string.Format("880001/880002/880036/250008/250015/250016;{0}/250051",
                                skill.Guid);
                        }
                        string targetStr = "40001/40015/40136";
                        // Each call that reaches this point creates and saves a new Effect and two
                        // new SelectionItems in RootDB, with magnitude 1 and a target path spelled
                        // with the same nodes as _targetSelfPath.
                        Effect effect = Repository.Game.RootDB.CreateAndSaveObject<Effect>();
                        effect.EffectType = EffectType.SkillChange;
                        effect.Magnitude = 1;
                        effect.Subject = Repository.Game.RootDB.CreateAndSaveObject<SelectionItem>();
                        effect.Subject.SelectionPath = subjectStr;
                        effect.Target = Repository.Game.RootDB.CreateAndSaveObject<SelectionItem>();
                        effect.Target.SelectionPath = targetStr;

                        SpecialActionTrainEx wrapOption = WrapperProvider.WrapActionBaseEntity<SpecialActionTrainEx>(
                            student, Repository.Game.ActionSystem.SpecialTrain, false);
                        EffectEx effectEx = WrapperProvider.WrapEffect(student, effect, wrapOption);
                        // The new effect is attached to the wrapper only, so the shared
                        // SpecialTrain entity itself is not given the effect.
                        wrapOption.Effects.Add(effectEx);
                        // The caller's option source is mutated to point at SpecialTrain, so
                        // SetAction records SpecialTrain rather than the option originally picked
                        // when it calls AddOptionSource.
                        optionSource.Option = Repository.Game.ActionSystem.SpecialTrain;
                        return wrapOption;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Node prefix that an effect's Target must start with for the expand-skill checks below to
        /// accept it.
        /// </summary>
        private static readonly int[] _targetSelfPath = new int[] { 40001, 40015, 40136 };

        #region Expand Skill

        /// <summary>
        /// Node prefix of a skill-level expanding Subject; ConvertEffect2SkillStep rewrites its
        /// third node to _expandSkillStepNode.
        /// </summary>
        private static readonly int[] _expandSkillLevelPath = new int[] { 880001, 880002, 880033 };
        /// <summary>
        /// True only when all three hold: the effect is a SkillChange, its Target starts with
        /// _targetSelfPath, and its Subject starts with _expandSkillLevelPath; a null Target or
        /// Subject gives false.
        /// </summary>
        private bool IsExpandSelfSkillLevelEffect(Effect effect)
        {
            if (effect.EffectType != EffectType.SkillChange)
            {
                return false;
            }
            if (effect.Target == null || !effect.Target.StartsWith(_targetSelfPath))
            {
                return false;
            }
            if (effect.Subject == null)
            {
                return false;
            }
            return effect.Subject.StartsWith(_expandSkillLevelPath);
        }

        /// <summary>
        /// Replacement for the third node of _expandSkillLevelPath, used to turn a level-expanding
        /// subject into a step subject.
        /// </summary>
        private static readonly int _expandSkillStepNode = 880036;
        /// <summary>
        /// Repeats the IsExpandSelfSkillLevelEffect checks, then looks for any available action
        /// whose own effects or roll effects match the step version of the effect, and returns the
        /// first match as a StandaloneAction source; null when nothing matches.
        /// </summary>
        private AIOptionSource GetExpandSkillStepSource(Effect effect, List<PrerequisiteWrapperBase> actions)
        {
            if (effect.EffectType != EffectType.SkillChange)
            {
                return null;
            }
            if (effect.Target == null || !effect.Target.StartsWith(_targetSelfPath))
            {
                return null;
            }
            if (effect.Subject == null)
            {
                return null;
            }
            // An effect that does not expand the skill level is rejected here. Only skill-level
            // expanding effects on self reach the matching loop.
            if (!effect.Subject.StartsWith(_expandSkillLevelPath))
            {
                return null;
            }

            // Example: a subject path [880001, 880002, 880033, ...] is compared as [880001,
            // 880002, 880036, ...], while the source effect keeps its original path.
            Effect effectForCompare = ConvertEffect2SkillStep(effect);
            foreach (PrerequisiteWrapperBase wrapOption in actions)
            {
                // Direct action effects are searched before the effects of every roll relation,
                // and the outer loop follows list order, so the earliest matching action in the
                // list wins.
                foreach (Effect optionEffect in wrapOption.ActionEntity.Effects.Concat(wrapOption.Rolls.SelectMany(p=>p.RollEffectRelation.Effects)))
                {
                    if (AIEffectMatchHelper.IsMatch(effectForCompare, optionEffect))
                    {
                        return new AIOptionSource
                        {
                            SourceType = AISourceType.StandaloneAction,
                            Option = wrapOption.ActionEntity,
                        };
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Builds an in-memory copy with new rather than through RootDB.CreateAndSaveObject,
        /// copying type, magnitude and the Path and Guids of Subject, Object and Target into new
        /// lists.
        /// </summary>
        private Effect ConvertEffect2SkillStep(Effect effect)
        {
            Effect newEffect = new Effect();
            newEffect.EffectType = effect.EffectType;
            newEffect.Magnitude = effect.Magnitude;
            if (effect.Subject != null)
            {
                newEffect.Subject = new SelectionItem();
                // ToList gives the copy its own list, so the Path[2] rewrite below does not alter
                // the source effect's path; a null list becomes an empty one.
                newEffect.Subject.Path = effect.Subject.Path == null ? new List<int>() : effect.Subject.Path.ToList();
                newEffect.Subject.Guids = effect.Subject.Guids == null ? new List<Guid>() : effect.Subject.Guids.ToList();
                if (newEffect.Subject.StartsWith(_expandSkillLevelPath))
                {
                    // Only the Subject is rewritten; Object and Target are copied unchanged so the
                    // matcher still compares them against the original values.
                    newEffect.Subject.Path[2] = _expandSkillStepNode;
                }
            }
            if (effect.Object != null)
            {
                newEffect.Object = new SelectionItem();
                newEffect.Object.Path = effect.Object.Path == null ? new List<int>() : effect.Object.Path.ToList();
                newEffect.Object.Guids = effect.Object.Guids == null ? new List<Guid>() : effect.Object.Guids.ToList();
            }

            if (effect.Target != null)
            {
                newEffect.Target = new SelectionItem();
                newEffect.Target.Path = effect.Target.Path == null ? new List<int>() : effect.Target.Path.ToList();
                newEffect.Target.Guids = effect.Target.Guids == null ? new List<Guid>() : effect.Target.Guids.ToList();
            }
            return newEffect;
        }
        #endregion

        #endregion

        #region Interact with Ohters

        /// <summary>
        /// Creates a state bag for every Student currently in the repository and builds the six
        /// template effects; students added afterwards get no bag and are skipped or fail at the
        /// indexer lookups described on _stateBags.
        /// </summary>
        public override void Initialize()
        {
            IEnumerable<Student> students = Repository.GetList(typeof(Student)).Cast<Student>();
            foreach (Student student in students)
            {
                _stateBags[student] = AIStateBag.Create(student);
            }

            _informEffect = InitializeDefaultInformEffect();
            _increaseVitalityEffect = InitializeIncreaseVitalityEffect();
            _expandVitalityEffect = InitializeExpandVitalityEffect();
            _addPhemeEffect = InitializeAddPhemeEffect();
            _decreaseRangeByExpandEffect = InitializeDecreaseRangeByExpandEffect();
            _decreaseRangeByIncreaseEffect = InitializeDecreaseRangeByIncreaseEffect();
        }

        /// <summary>
        /// Each of the initializers below saves a new Effect and its SelectionItem(s) in RootDB;
        /// only the inform effect sets a Target, and only the two decrease effects set a Magnitude
        /// (-1).
        /// </summary>
        private Effect InitializeDecreaseRangeByIncreaseEffect()
        {
            Effect newEffect = Repository.Game.RootDB.CreateAndSaveObject<Effect>();
            newEffect.EffectType = EffectType.CharacteristicChange;
            newEffect.Magnitude = -1;
            newEffect.Subject = CreateSelectionItem("580001/580002/580028");
            return newEffect;
        }
        private Effect InitializeDecreaseRangeByExpandEffect()
        {
            Effect newEffect = Repository.Game.RootDB.CreateAndSaveObject<Effect>();
            newEffect.EffectType = EffectType.SkillChange;
            newEffect.Magnitude = -1;
            newEffect.Subject = CreateSelectionItem("880001/880002/880028");
            return newEffect;
        }
        private Effect InitializeAddPhemeEffect()
        {
            Effect newEffect = Repository.Game.RootDB.CreateAndSaveObject<Effect>();
            newEffect.EffectType = EffectType.Emotion;
            newEffect.Subject = CreateSelectionItem("430001/430002/430021");
            return newEffect;
        }
        private Effect InitializeDefaultInformEffect()
        {
            Effect newEffect = Repository.Game.RootDB.CreateAndSaveObject<Effect>();
            newEffect.EffectType = EffectType.InformationSharing;
            newEffect.Subject = CreateSelectionItem("120001/120002/120009/40131/40134/40604");
            newEffect.Target = CreateSelectionItem("40001/40015/40136");
            return newEffect;
        }
        private Effect InitializeIncreaseVitalityEffect()
        {
            Effect newEffect = Repository.Game.RootDB.CreateAndSaveObject<Effect>();
            newEffect.EffectType = EffectType.CharacteristicChange;
            newEffect.Subject = CreateSelectionItem("580001/580002/580041");
            return newEffect;
        }
        private Effect InitializeExpandVitalityEffect()
        {
            Effect newEffect = Repository.Game.RootDB.CreateAndSaveObject<Effect>();
            newEffect.EffectType = EffectType.SkillChange;
            newEffect.Subject = CreateSelectionItem("880001/880002/880041");
            return newEffect;
        }
        /// <summary>
        /// Creates and saves a SelectionItem in RootDB with the given slash-separated path string.
        /// </summary>
        private SelectionItem CreateSelectionItem(string selectionPath)
        {
            SelectionItem subject = Repository.Game.RootDB.CreateAndSaveObject<SelectionItem>();
            subject.SelectionPath = selectionPath;
            return subject;
        }

        /// <summary>
        /// The write order here is the read order in LoadFromStream; adding, removing or reordering
        /// a field in one method without the other misaligns every later read.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteDictionary(_stateBags, stream);
            PersistEntitySerializer.WritePersistEntity(_informEffect, stream);
            PersistEntitySerializer.WritePersistEntity(_increaseVitalityEffect, stream);
            PersistEntitySerializer.WritePersistEntity(_expandVitalityEffect, stream);
            PersistEntitySerializer.WritePersistEntity(_addPhemeEffect, stream);
            PersistEntitySerializer.WritePersistEntity(_decreaseRangeByExpandEffect, stream);
            PersistEntitySerializer.WritePersistEntity(_decreaseRangeByIncreaseEffect, stream);
        }

        /// <summary>
        /// Reads the state-bag dictionary back into the existing instance and then replaces the six
        /// effects in the same order SaveToStream wrote them.
        /// </summary>
        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            PersistEntitySerializer.ReadDictionary(_stateBags, stream);
            _informEffect = PersistEntitySerializer.ReadPersistEntity<Effect>(stream);
            _increaseVitalityEffect = PersistEntitySerializer.ReadPersistEntity<Effect>(stream);
            _expandVitalityEffect = PersistEntitySerializer.ReadPersistEntity<Effect>(stream);
            _addPhemeEffect = PersistEntitySerializer.ReadPersistEntity<Effect>(stream);
            _decreaseRangeByExpandEffect = PersistEntitySerializer.ReadPersistEntity<Effect>(stream);
            _decreaseRangeByIncreaseEffect = PersistEntitySerializer.ReadPersistEntity<Effect>(stream);
        }

        #endregion

        #region Log Methods

        /// <summary>
        /// Non-hostile actions are ignored; a hostile action is logged in every student's state
        /// bag, using the combat log while CombatSystem.IsCombat is set and the normal log
        /// otherwise.
        /// </summary>
        public void LogHostileAction(Character initiator, PrerequisiteWrapperBase hostileAction)
        {
            if (!hostileAction.ActionEntity.IsHostileType())
            {
                return;
            }
            foreach (KeyValuePair<Student, AIStateBag> pair in _stateBags)
            {
                // IsCombat is read again for each bag, so all bags get the same kind of entry
                // unless combat state changes during the loop.
                if (Repository.Game.CombatSystem.IsCombat)
                {
                    pair.Value.LogCombatHostileAction(initiator, hostileAction);
                }
                else
                {
                    pair.Value.LogHostileAction(initiator, hostileAction);
                }
            }
        }

        /// <summary>
        /// Students without a state bag are ignored; otherwise the result goes to the combat log or
        /// the normal log depending on CombatSystem.IsCombat.
        /// </summary>
        public void LogExecutionResult(Student aiCharacter, ActionEntityBase action, ExecutionStatus actionStatus)
        {
            if (!_stateBags.ContainsKey(aiCharacter))
            {
                return;
            }
            if (Repository.Game.CombatSystem.IsCombat)
            {
                _stateBags[aiCharacter].LogCombatExecutionResult(action, actionStatus);
                return;
            }
            _stateBags[aiCharacter].LogExecutionResult(action, actionStatus);
        }
        #endregion

        #region Get Methods

        public List<PrerequisiteWrapperBase> GetAvailableAIOptions(Student student)
        {
            return GetAvailableAIOptions(student, Repository.Game.CharacterSystem.GetCharacterSystemAdapter(student).GetAIOptions());
        }
        /// <summary>
        /// Keeps only actions that pass ExcludeDuelOptions, wrap to a non-null wrapper, and pass
        /// the student's prerequisite check, preserving the input order.
        /// </summary>
        private List<PrerequisiteWrapperBase> GetAvailableAIOptions(Student student, IList<PersistEntity> actions)
        {
            List<PrerequisiteWrapperBase> availableAIOptions = new List<PrerequisiteWrapperBase>();
            PrerequisiteSystem prerequisiteSys = Repository.Game.PrerequisiteSystem;
            foreach (ActionEntityBase action in ExcludeDuelOptions(actions))
            {
                PrerequisiteWrapperBase wrapOption = AIHelper.WrapAIOption(student, action);
                if (wrapOption != null)
                {
                    if (prerequisiteSys.CheckPrerequisite(student, wrapOption.Prerequisite))
                    {
                        availableAIOptions.Add(wrapOption);
                    }
                }
            }
            return availableAIOptions;
        }
        /// <summary>
        /// Keeps the actions for which CanUseInNormal is true. Each element must be an
        /// ActionEntityBase, since the foreach cast throws InvalidCastException otherwise.
        /// </summary>
        private IEnumerable ExcludeDuelOptions(IList<PersistEntity> actions)
        {
            IList<PersistEntity> newActions = new List<PersistEntity>();
            foreach (ActionEntityBase act in actions)
            {
                if (act.CanUseInNormal())
                {
                    newActions.Add(act);
                }
            }
            return newActions;
        }
        #endregion

        #region Misc
        /// <summary>
        /// Court, exam and attend-duel slots are never replaced by the AI; any other action,
        /// including rest, may be.
        /// </summary>
        private bool CanOverride(ActionEntityBase action)
        {
            if (action == Repository.Game.ActionSystem.SpecialCourt)
            {
                return false;
            }
            if (action == Repository.Game.ActionSystem.SpecialExam)
            {
                return false;
            }
            if (action == Repository.Game.ActionSystem.SpecialAttendDuel)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Prosecution

        /// <summary>
        /// Turns a prosecution value into a yes/no roll by negating
        /// ChanceGenerator.ChanceMoreRealized. When hasSetAction is true the chance is divided by
        /// 10 first, so a prosecution of 40 is rolled as 4; SetAction passes true when the slot
        /// holds no action.
        /// </summary>
        private bool IsVendettaChance(double chance, bool hasSetAction)
        {
            double normalPropsecution = chance;
            if (hasSetAction)
            {
                normalPropsecution /= 10;
            }
            return !ChanceGenerator.ChanceMoreRealized(normalPropsecution);
        }

        /// <summary>
        /// Filters the list down to actions whose entity reports IsHostileType, keeping their
        /// order.
        /// </summary>
        private List<PrerequisiteWrapperBase> GetValidHostileActions(List<PrerequisiteWrapperBase> actions)
        {
            List<PrerequisiteWrapperBase> validActions = new List<PrerequisiteWrapperBase>();
            foreach (PrerequisiteWrapperBase action in actions)
            {
                if (action.ActionEntity.IsHostileType())
                {
                    validActions.Add(action);
                }
            }
            return validActions;
        }
        #endregion

        #region Session Recovery

        /// <summary>
        /// Calls Reset on every state bag; the dictionary keeps the same students.
        /// </summary>
        public void ResetFeedbackLog()
        {
            foreach (AIStateBag stateBag in _stateBags.Values)
            {
                stateBag.Reset();
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// The six properties below return the template effects built by Initialize or read by
        /// LoadFromStream, and return null before either has run.
        /// </summary>
        public Effect InformEffect
        {
            get
            {
                return _informEffect;
            }
        }
        public Effect IncreaseVitalityEffect
        {
            get
            {
                return _increaseVitalityEffect;
            }
        }
        public Effect ExpandVitalityEffect
        {
            get
            {
                return _expandVitalityEffect;
            }
        }
        public Effect AddPhemeEffect
        {
            get
            {
                return _addPhemeEffect;
            }
        }
        public Effect DecreaseRangeByExpandEffect
        {
            get
            {
                return _decreaseRangeByExpandEffect;
            }
        }
        public Effect DecreaseRangeByIncreaseEffect
        {
            get
            {
                return _decreaseRangeByIncreaseEffect;
            }
        }
        #endregion

        #region AI's Action

        /// <summary>
        /// Ill students and owners that are not Students are skipped. Emotional states are
        /// processed before options are read, then the state bag's option list is refreshed and the
        /// usable options are computed once for the whole day; an empty list leaves all three slots
        /// untouched.
        /// </summary>
        public void SetSchedulerAction(ActionScheduleDay scheduleDay)
        {
            Student student = scheduleDay.Owner as Student;
            if (student == null || student.IsIll)
            {
                return;
            }
            GeneralTime morningTime = new GeneralTime(scheduleDay.Date.Year, scheduleDay.Date.Date, PhaseAM.Morning);
            GeneralTime afternoonTime = new GeneralTime(scheduleDay.Date.Year, scheduleDay.Date.Date, PhaseAM.Afternoon);
            GeneralTime eveningTime = new GeneralTime(scheduleDay.Date.Year, scheduleDay.Date.Date, PhaseAM.Night);
            ControlSystem controlSys = Repository.Game.CharacterSystem.ControlSystem;
            ActionSchedulerItem morningAction = scheduleDay.MorningAction;
            ActionSchedulerItem afternoonAction = scheduleDay.AfternoonAction;
            ActionSchedulerItem eveningAction = scheduleDay.EveningAction;
            AIStateBag stateBag = _stateBags[student];

            Repository.Game.EmotionSystem.ProcessEmotionalStates(student);
            List<PersistEntity> actions = Repository.Game.CharacterSystem.GetCharacterSystemAdapter(student).GetAIOptions();
            stateBag.UpdateAIOptions(actions);
            List<PrerequisiteWrapperBase> availableActions = GetAvailableAIOptions(student, actions);
            if (availableActions.Count == 0)
            {
                return;
            }
            ActionEx action;
            // A slot is filled only if the student is not under ControlSystem control at that
            // phase and the current action may be overridden; a null result from SetAction keeps
            // the existing action.
            if (!controlSys.IsControlled(student, morningTime) && CanOverride(morningAction.Action.ActionEntity))
            {
                action = SetAction(scheduleDay, morningAction, availableActions, stateBag);
                if (action != null)
                {
                    morningAction.Action = action;
                }
            }
            if (!controlSys.IsControlled(student, afternoonTime) && CanOverride(afternoonAction.Action.ActionEntity))
            {
                // The morning slot uses the full list; the afternoon and evening slots pass it
                // through AIHelper.ExcludeInstalledActions with this day's schedule first.
                action = SetAction(scheduleDay, afternoonAction, AIHelper.ExcludeInstalledActions(availableActions, scheduleDay), stateBag);
                if (action != null)
                {
                    afternoonAction.Action = action;
                }
            }
            if (!controlSys.IsControlled(student, eveningTime) && CanOverride(eveningAction.Action.ActionEntity))
            {
                action = SetAction(scheduleDay, eveningAction, AIHelper.ExcludeInstalledActions(availableActions, scheduleDay), stateBag);
                if (action != null)
                {
                    eveningAction.Action = action;
                }
            }
            // Recalculated once after all three slots, so the prosecution values used inside
            // SetAction for this day are the ones from before this call.
            stateBag.RecalculateProsecutionChance();
        }
        public AIStateBag GetAIStateBag(Student student)
        {
            if (_stateBags.ContainsKey(student))
            {
                return _stateBags[student];
            }
            return null;
        }
        /// <summary>
        /// Picks an action for the current phase of the student's schedule at
        /// Repository.Game.NowDateTime, using the full available option list.
        /// </summary>
        public ActionEx GetAIAction(Student student)
        {
            GeneralTime curTime = Repository.Game.NowDateTime;
            ActionScheduleDay scheduleDay = Repository.Game.ActionScheduler.GetDaySchedule(student, curTime);
            ActionSchedulerItem item = scheduleDay.GetSchedulerItem(curTime.Phase);
            return SetAction(scheduleDay, item, GetAvailableAIOptions(student), GetAIStateBag(student));
        }
        /// <summary>
        /// Re-resolves an action with the option source that SetAction recorded for it, so the
        /// choice selector sees the same source as when the action was chosen; actions whose
        /// initiator is not a Student are ignored.
        /// </summary>
        public void ResolveAIAction(ActionEx actionEx)
        {
            if (!(actionEx.Initiator is Student))
            {
                return;
            }
            // A fresh selector is installed on every call, and its GetSource callback is cleared
            // after Resolve so later resolutions do not receive this action's source.
            ChoiceSelectorFactory.SetSchedulerChoiceOfSelector(new SchedulerAIChoiceOfSelector());
            SchedulerAIChoiceOfSelector selector = ChoiceSelectorFactory.SchedulerSelector as SchedulerAIChoiceOfSelector;
            AIOptionSource optionSource = _stateBags[(Student)actionEx.Initiator].GetOptionSource(actionEx.Action);
            if (selector != null)
            {
                selector.GetSource = (args =>
                                          {
                                              args.OptionSource = optionSource;
                                          });
            }
            actionEx.Resolve();
            if (selector != null)
            {
                selector.GetSource = null;
            }
        }

        /// <summary>
        /// Chooses a source through one of three branches, each tried at most three times because
        /// the choosers are random and may return no option. The vendetta branch runs when the
        /// student is in a vendetta and the prosecution roll passes; otherwise, if hostile actions
        /// were logged, a retaliation is chosen only when the slot holds a rest action; otherwise a
        /// rest slot gets an AI-table pick. Any other slot returns null and keeps its action.
        /// </summary>
        private ActionEx SetAction(ActionScheduleDay scheduleDay, ActionSchedulerItem schedulerItem, List<PrerequisiteWrapperBase> actions, AIStateBag stateBag)
        {
            Student student = stateBag.Student;
            double originalProsecution = stateBag.Student.Prosecution;
            bool isInVendetta = Repository.Game.VendettaSystem.IsCharacterInVendetta(student);
            bool anyHostileAction = stateBag.WereHostileActions;
            AIOptionSource optionSource = null;
            int i;
            // IsVendettaChance receives true when the slot is empty, so an empty slot rolls
            // against a tenth of the prosecution value.
            if (isInVendetta && IsVendettaChance(originalProsecution, (schedulerItem.Action == null)))
            {
                for (i = 0; i < 3; i++)
                {
                    optionSource = GetVendettaResponseOption(stateBag, scheduleDay, actions);
                    if (optionSource != null && optionSource.Option != null)
                    {
                        break;
                    }
                }
            }
            else if (anyHostileAction && schedulerItem.Action != null)
            {
                // With hostile actions logged, only a rest slot is replaced, and the choice is
                // limited to hostile actions; any other existing action is kept by returning null.
                if (schedulerItem.Action is SpecialActionRestEx)
                {
                    for (i = 0; i < 3; i++)
                    {
                        optionSource = GetStudentResponseOption(stateBag, scheduleDay, GetValidHostileActions(actions));
                        if (optionSource != null && optionSource.Option != null)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    return null;
                }
            }
            else if (schedulerItem.Action is SpecialActionRestEx)
            {
                for (i = 0; i < 3; i++)
                {
                    optionSource = GetAITableOption(stateBag, scheduleDay, actions);
                    if (optionSource != null && optionSource.Option != null)
                    {
                        break;
                    }
                }
            }
            else
            {
                return null;
            }
            if (optionSource == null || optionSource.Option == null)
            {
                return null;
            }
            // Train may replace the chosen option with a generated training action; otherwise the
            // wrapper for the option is looked up in the available list.
            PrerequisiteWrapperBase wrapOption = Train(student, optionSource, stateBag);
            if (wrapOption == null)
            {
                wrapOption = AIHelper.GetAIOptionUsingAction(actions, optionSource.Option);
            }
            // The selector's GetSource callback feeds optionSource to choices made during Resolve
            // and is cleared afterwards, mirroring ResolveAIAction.
            ChoiceSelectorFactory.SetSchedulerChoiceOfSelector(new SchedulerAIChoiceOfSelector());
            SchedulerAIChoiceOfSelector selector = ChoiceSelectorFactory.SchedulerSelector as SchedulerAIChoiceOfSelector;
            if (selector != null)
            {
                selector.GetSource = (args =>
                                          {
                                              args.OptionSource = optionSource;
                                          });
            }
            wrapOption.Resolve();
            // For hostile options, characters returned by the vendetta observer's GetWinners for
            // this student are removed from the resolved effects before the callback is cleared.
            if (wrapOption.ActionEntity.IsHostileType())
            {
                RemoveAllWinnerFromTargets(wrapOption, student);
            }
            if (selector != null)
            {
                selector.GetSource = null;
            }
            // Recorded so ResolveAIAction can find the same source later through GetOptionSource.
            _stateBags[student].AddOptionSource(optionSource);
            ActionEx actionEx;
            // Spells and abilities are not actions themselves, so they are placed inside a
            // SpecialCastSpell or SpecialUseAbility action wrapper; every other wrapper is cast
            // directly to ActionEx.
            if (wrapOption is SpellEx)
            {
                actionEx = WrapperProvider.WrapActionBaseEntity<SpecialActionUseAbilitySpellEx>(student, Repository.Game.ActionSystem.SpecialCastSpell);
                ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper = wrapOption;
            }
            else if (wrapOption is AbilityEx)
            {
                actionEx = WrapperProvider.WrapActionBaseEntity<SpecialActionUseAbilitySpellEx>(student, Repository.Game.ActionSystem.SpecialUseAbility);
                ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper = wrapOption;
            }
            else
            {
                actionEx = (ActionEx)wrapOption;
            }
            return actionEx;
        }
        /// <summary>
        /// Does nothing if the student has no winners. If any full target of the option is a
        /// winner, the winners are removed from every resolved effect, not just from the matching
        /// target.
        /// </summary>
        private void RemoveAllWinnerFromTargets(PrerequisiteWrapperBase wrapOption, Student student)
        {
            List<Character> enemySquare = Repository.Game.VendettaSystem.Observer.GetWinners(student);
            if (enemySquare.Count == 0)
            {
                return;
            }
            IEnumerable<Character> targets = wrapOption.FullTargets.OfType<Character>();
            if (targets.Intersect(enemySquare).Count() > 0)
            {
                foreach (EffectEx effectEx in wrapOption.FullResolvedEffectList)
                {
                    effectEx.RemoveFromTarget(enemySquare);
                }
            }
        }

        /// <summary>
        /// If the rival is incognito and the inform roll passes, an inform action about the rival
        /// is tried first. The vendetta AI fallback runs only while optionSource is still null, so
        /// an inform source with a null Option is returned as is and left to SetAction's retry
        /// loop.
        /// </summary>
        private AIOptionSource GetVendettaResponseOption(AIStateBag stateBag, ActionScheduleDay scheduleDay, List<PrerequisiteWrapperBase> actions)
        {
            Student student = stateBag.Student;
            AIOptionSource optionSource = null;
            RivalInfo rivalInfo = GetRivalInfo(student);
            if (rivalInfo.IsIncognito && IsInformChance(student))
            {
                optionSource = GetInformActionAboutRival(rivalInfo, stateBag, actions);
            }

            if (optionSource == null)
            {

                // Actions already installed in the day are excluded only for the vendetta AI pick,
                // not for the inform pick above.
                optionSource = GetVendettaAction(stateBag, AIHelper.ExcludeInstalledActions(actions, scheduleDay));
                if (optionSource != null)
                {
                    optionSource.PossibleRival = rivalInfo.Rival;
                }
            }
            return optionSource;
        }

        /// <summary>
        /// Picks one logged hostile initiator uniformly at random and weighs the non-installed
        /// hostile actions that match that initiator; null when there is no initiator or no
        /// matching action.
        /// </summary>
        private AIOptionSource GetStudentResponseOption(AIStateBag stateBag, ActionScheduleDay scheduleDay, List<PrerequisiteWrapperBase> hostileActions)
        {
            if (stateBag.ValidHostileInitiators.Count == 0)
            {
                return null;
            }
            Character initiator = stateBag.ValidHostileInitiators[RandomGenerator.Next(stateBag.ValidHostileInitiators.Count)];
            List<PreferenceOption> options = new List<PreferenceOption>();
            AIOptionState state;
            foreach (PrerequisiteWrapperBase wrapOption in AIHelper.ExcludeInstalledActions(hostileActions, scheduleDay))
            {
                if (AIHelper.IsMatchHostileAction(wrapOption, initiator))
                {
                    state = stateBag.GetAIOptionState(wrapOption.ActionEntity);
                    // Weight is 5 - (10 - Confidence), which is Confidence - 5: Confidence 8 gives
                    // 3, Confidence 2 gives -3.
                    options.Add(new PreferenceOption(wrapOption, 5 - (10 - state.Confidence)));
                }
            }
            if (options.Count == 0)
            {
                return null;
            }
            // A source built from a null effect carries only the chosen option and the initiator
            // as PossibleRival.
            AIOptionSource optionSource = AIHelper.GetAISource((Effect)null);
            optionSource.Option = GetPreferencedOption(stateBag, options).ActionEntity;
            optionSource.PossibleRival = initiator;
            return optionSource;
        }

        /// <summary>
        /// Two separate 1..100 rolls are used: the first picks the AI table, the second picks an AI
        /// effect or goal from that table. The goal or effect yields a source effect; with none,
        /// nothing is chosen.
        /// </summary>
        private AIOptionSource GetAITableOption(AIStateBag stateBag, ActionScheduleDay scheduleDay, List<PrerequisiteWrapperBase> actions)
        {
            int value = RandomGenerator.Next(100) + 1;
            IAITableEx table = AIHelper.GetAITable(stateBag, value);
            if (table == null)
            {
                return null;
            }
            AIOptionSource optionSource = null;
            AIEffect aiEffect = null;
            optionSource = AIHelper.GetAISource(table, stateBag, RandomGenerator.Next(100) + 1);
            Effect sourceEffect = null;
            if (optionSource.SourceType == AISourceType.AIEffect)
            {
                aiEffect = optionSource.AIEffect;
                sourceEffect = optionSource.AIEffect.Effect;
                optionSource.SourceEffect = sourceEffect;
            }
            else if (optionSource.SourceType == AISourceType.AIGoal)
            {
                sourceEffect = stateBag.GetGoalSourceEffect(optionSource.AIGoal);
                optionSource.SourceEffect = sourceEffect;
            }
            if (sourceEffect == null)
            {
                return null;
            }
            // The Erraticity roll decides between a uniform random pick among options that carry
            // the source effect and a confidence-weighted pick; only the weighted pick applies the
            // AI effect's action-type filter.
            optionSource.Option = ChanceGenerator.ChanceLessOrEqualRealized(stateBag.Student.Personality.Erraticity) ? GetValidRandomAIOption(stateBag, actions, sourceEffect) : GetValidAIOption(stateBag, actions, aiEffect, sourceEffect);
            if (optionSource.Option == null)
            {
                // For a self skill-level expanding effect, the step source is returned instead.
                if (IsExpandSelfSkillLevelEffect(sourceEffect))
                {
                    optionSource = GetExpandSkillStepSource(sourceEffect, actions);
                    return optionSource;
                }
                return null;
            }
            return optionSource;
        }
        /// <summary>
        /// AIHelper.CalculatePreference adjusts the weights using the student, then
        /// AIHelper.GetValidOption picks from the adjusted list.
        /// </summary>
        private PrerequisiteWrapperBase GetPreferencedOption(AIStateBag stateBag, List<PreferenceOption> options)
        {
            options = AIHelper.CalculatePreference(options, stateBag.Student);
            return AIHelper.GetValidOption(options);
        }

        #region GetInformActionAboutRival

        /// <summary>
        /// Uses the shared inform template effect as the source, with no AIEffect so no action-type
        /// filter applies.
        /// </summary>
        private AIOptionSource GetInformActionAboutRival(RivalInfo rivalInfo, AIStateBag stateBag, List<PrerequisiteWrapperBase> actions)
        {
            AIOptionSource optionSource = AIHelper.GetAISource(_informEffect);
            optionSource.Option = GetValidAIOption(stateBag, actions, null, _informEffect);
            optionSource.PossibleRival = rivalInfo.Rival;
            return optionSource;
        }
        /// <summary>
        /// Inform chance is 25 plus Deception, negated through ChanceMoreRealized as in
        /// IsVendettaChance; Deception 10 gives 35.
        /// </summary>
        private bool IsInformChance(Student student)
        {
            return !ChanceGenerator.ChanceMoreRealized(25 + student.Deception);
        }
        /// <summary>
        /// Returns whichever actor of the relationship is not the student, checking SecondActor
        /// first.
        /// </summary>
        private Character GetRival(Student student, Relationship rel)
        {
            Character rival = (Character)rel.SecondActor;
            if (rival == student)
            {
                rival = (Character)rel.FirstActor;
            }
            return rival;
        }
        /// <summary>
        /// Relationships with each vendetta rival are sorted by level, highest first. If
        /// IsLowRelationship holds for the top relationship its rival is taken; otherwise a rival
        /// is picked uniformly at random from all of them. IsIncognito is set when the student has
        /// InformationLevel.None about that rival.
        /// </summary>
        private RivalInfo GetRivalInfo(Student student)
        {
            List<VendettaDescription> vendettaList = Repository.Game.VendettaSystem.GetVendettaList(student);
            List<Relationship> rivals = new List<Relationship>();
            foreach (VendettaDescription desc in vendettaList)
            {
                rivals.Add(Repository.Game.RelationshipSystem.GetRelationship(student, desc.Rival));
            }
            rivals.Sort(new RelationshipComparer());
            Character rival = null;
            if (rivals.Count > 0)
            {
                if (Repository.Game.RelationshipSystem.IsLowRelationship(rivals[0].FirstActor, rivals[0].SecondActor))
                {
                    rival = GetRival(student, rivals[0]);
                }
                else
                {
                    rival = GetRival(student, rivals[RandomGenerator.Next(rivals.Count)]);
                }
            }
            RivalInfo rivalInfo = new RivalInfo(student, rival);
            if (Repository.Game.InformationSystem.GetInformationLevel(student, rival) == InformationLevel.None)
            {
                rivalInfo.IsIncognito = true;
            }
            return rivalInfo;
        }
        #endregion

        #region GetVendettaAction

        /// <summary>
        /// Same source handling as GetAITableOption, but the source comes from the state bag's
        /// VendettaAI and is always resolved with the weighted pick, with no random or skill-step
        /// fallback.
        /// </summary>
        private AIOptionSource GetVendettaAction(AIStateBag stateBag, List<PrerequisiteWrapperBase> actions)
        {
            AIOptionSource optionSource = AIHelper.GetAISource(stateBag.VendettaAI, stateBag, RandomGenerator.Next(100) + 1);
            Effect sourceEffect = null;
            AIEffect aiEffect = null;
            if (optionSource.SourceType == AISourceType.AIEffect)
            {
                aiEffect = optionSource.AIEffect;
                sourceEffect = optionSource.AIEffect.Effect;
                optionSource.SourceEffect = sourceEffect;
            }
            else if (optionSource.SourceType == AISourceType.AIGoal)
            {
                sourceEffect = stateBag.GetGoalSourceEffect(optionSource.AIGoal);
                optionSource.SourceEffect = sourceEffect;
            }
            if (sourceEffect == null)
            {
                return null;
            }
            optionSource.Option = GetValidAIOption(stateBag, actions, aiEffect, sourceEffect);
            return optionSource;
        }
        #endregion


        /// <summary>
        /// Collects every action whose entity the state bag links to the source effect and returns
        /// one uniformly at random, or null when none qualifies.
        /// </summary>
        private ActionEntityBase GetValidRandomAIOption(AIStateBag stateBag, List<PrerequisiteWrapperBase> actions, Effect sourceEffect)
        {
            List<ActionEntityBase> availableActions = new List<ActionEntityBase>();
            foreach (PrerequisiteWrapperBase wrapOption in actions)
            {
                if (stateBag.ContainsAISource(wrapOption.ActionEntity, sourceEffect))
                {
                    availableActions.Add(wrapOption.ActionEntity);
                }
            }
            if (availableActions.Count == 0)
            {
                return null;
            }
            return availableActions[RandomGenerator.Next(availableActions.Count)];
        }

        /// <summary>
        /// Builds weighted options from the actions that survive the AIEffect action-type filter
        /// and that fit the source effect, then lets GetPreferencedOption pick one; null when
        /// nothing survives.
        /// </summary>
        private ActionEntityBase GetValidAIOption(AIStateBag stateBag, List<PrerequisiteWrapperBase> actions, AIEffect ai_effect, Effect sourceEffect)
        {
            List<PreferenceOption> options = new List<PreferenceOption>();
            ActionEntityBase aiOption;
            AIOptionState state;

            foreach (PrerequisiteWrapperBase wrapOption in actions)
            {
                if (ai_effect != null)
                {
                    if (ai_effect.ActionType != null)
                    {
                        // With AllButNotThisActionType, actions having the type are skipped;
                        // without it, actions lacking the type are skipped. A null AIEffect or
                        // ActionType disables the filter.
                        if (ai_effect.AllButNotThisActionType)
                        {
                            if (wrapOption.ActionEntity.ActionTypes.Where(p => p == ai_effect.ActionType).FirstOrDefault() != null)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (wrapOption.ActionEntity.ActionTypes.Where(p => p == ai_effect.ActionType).FirstOrDefault() == null)
                            {
                                continue;
                            }
                        }
                    }
                }
                aiOption = null;
                // Buff and Debuff sources accept any hostile or beneficial action without
                // consulting the state bag; other sources require the bag to link the action to
                // the source effect.
                if (sourceEffect.EffectType == EffectType.Buff || sourceEffect.EffectType == EffectType.Debuff)
                {
                    if (wrapOption.ActionEntity.IsHostileType() || wrapOption.ActionEntity.IsBeneficialType())
                    {
                        aiOption = wrapOption.ActionEntity;
                    }
                }
                else if (stateBag.ContainsAISource(wrapOption.ActionEntity, sourceEffect))
                {
                    aiOption = wrapOption.ActionEntity;
                }
                if (aiOption != null)
                {
                    state = stateBag.GetAIOptionState(wrapOption.ActionEntity);
                    // Actions without an option state are dropped; the rest get weight Confidence
                    // - 5, the same formula as GetStudentResponseOption.
                    if (state != null)
                    {
                        options.Add(new PreferenceOption(wrapOption, 5 - (10 - state.Confidence)));
                    }
                }
            }
            if (options.Count == 0)
            {
                return null;
            }
            return GetPreferencedOption(stateBag, options).ActionEntity;
        }


        #endregion
    }
    #endregion
}
