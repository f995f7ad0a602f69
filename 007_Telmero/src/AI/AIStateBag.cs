/*
 * Keeps one student's persistent AI state: wrappers around the student's personal, studies,
 * interests, vendetta and goal tables, a state object per offered action, the source behind each
 * of today's actions, adjusted weights for effects and vendetta goals, progress through each
 * goal's effects, and the characters who acted hostilely toward the student. Create registers the
 * object in the root database and then builds the wrappers and goal states from the student. The
 * UpdateAIOptions overloads keep option states in step with the actions on offer and with effects
 * and goals being added or removed. LogExecutionResult feeds outcomes back into confidence,
 * weights, goal steps and the student's Prosecution value. SaveToStream and LoadFromStream must
 * handle the fields in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;


using Telmero.Storage;
using Telmero.Wrappers;
using Telmero.Vendetta;
using ContentModel;

namespace Telmero.AI
{
    [Serializable]
    public class AIStateBag : PersistEntity
    {
        /// <summary>
        /// Lower bound for effect and vendetta-goal weights while they are being lowered. A
        /// decrease that would take the source below 5 is dropped. The decrease spreading skips
        /// entries already at 5 among the first ten sorted positions.
        /// </summary>
        private const int c_MinEffectValue = 5;

        private Student _student;

        private AITableEx _interestsAI;
        private AITableEx _personalAI;
        private AITableEx _studiesAI;

        private GoalAITableEx _goalAI;
        private VendettaAITableEx _vendettaAI;

        /// <summary>
        /// Source that proposed each of today's actions. Keyed by action, so adding a second source
        /// for the same action replaces the first. Reset clears it, and LogExecutionResult needs an
        /// entry here before it changes any weights.
        /// </summary>
        private Dictionary<ActionEntityBase, AIOptionSource> _dailyOptions = new Dictionary<ActionEntityBase, AIOptionSource>();
        /// <summary>
        /// Stored weights that override AIEffect.Value. An effect with no entry reads as its own
        /// Value in GetEffectValue.
        /// </summary>
        private Dictionary<AIEffect, int> _effectValues = new Dictionary<AIEffect, int>();
        /// <summary>
        /// Stored weights that override VendettaAIGoal.Value. UpdateGoalState drops a goal's entry
        /// when the goal is removed, so a re-added goal starts again from its own Value.
        /// </summary>
        private Dictionary<VendettaAIGoal, int> _goalValues = new Dictionary<VendettaAIGoal, int>();        
        /// <summary>
        /// Progress through each goal's Effects list, found by reference comparison on Goal. Setup
        /// adds one entry per goal, and UpdateGoalState adds or removes entries as tables change.
        /// </summary>
        private List<AIGoalState> _goalStates = new List<AIGoalState>();
        /// <summary>
        /// Option state per action. States of actions no longer offered are released but kept.
        /// Entries with a null value are purged at the start of UpdateAIOptions.
        /// </summary>
        private Dictionary<ActionEntityBase, AIOptionState> _states = new Dictionary<ActionEntityBase, AIOptionState>();
        /// <summary>
        /// Characters whose hostile action targeted the student and who are linked to a vendetta
        /// rival. They drive RecalculateProsecutionChance.
        /// </summary>
        private List<Character> _rivalHostileInitiators = new List<Character>();
        /// <summary>
        /// Characters whose hostile action targeted the student and who have no vendetta rival
        /// link. Only this list decides WereHostileActions.
        /// </summary>
        private List<Character> _validHostileInitiators = new List<Character>();

        #region Save / Load

        /// <summary>
        /// Writes the base entity first, then every field in the exact order LoadFromStream reads
        /// them back. The two weight dictionaries are written as a count followed by key/value
        /// pairs, so any change here must be mirrored in the loader.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            PersistEntitySerializer.WritePersistEntity(_student, stream);
            
            PersistEntitySerializer.WritePersistEntityList(_validHostileInitiators, stream);
            PersistEntitySerializer.WritePersistEntityList(_rivalHostileInitiators, stream);

            PersistEntitySerializer.WritePersistEntityList(_goalStates, stream);
            PersistEntitySerializer.WriteDictionary(_states, stream);
            PersistEntitySerializer.WriteDictionary(_dailyOptions, stream);
            PersistEntitySerializer.WritePersistEntity(_personalAI, stream);
            PersistEntitySerializer.WritePersistEntity(_interestsAI, stream);
            PersistEntitySerializer.WritePersistEntity(_vendettaAI, stream);
            PersistEntitySerializer.WritePersistEntity(_studiesAI, stream);
            PersistEntitySerializer.WritePersistEntity(_goalAI, stream);
            PersistEntitySerializer.WriteInt32(_effectValues.Count, stream);
            foreach (KeyValuePair<AIEffect, int> item in _effectValues)
            {
                PersistEntitySerializer.WritePersistEntity((PersistEntity)item.Key, stream);
                PersistEntitySerializer.WriteInt32(item.Value, stream);
            }
            PersistEntitySerializer.WriteInt32(_goalValues.Count, stream);
            foreach (KeyValuePair<VendettaAIGoal, int> item in _goalValues)
            {
                PersistEntitySerializer.WritePersistEntity((PersistEntity)item.Key, stream);
                PersistEntitySerializer.WriteInt32(item.Value, stream);
            }
        }

        /// <summary>
        /// Reads the fields in the same order SaveToStream wrote them. _states and _dailyOptions
        /// are filled through their existing dictionary instances, while the lists and table
        /// wrappers are replaced by newly read objects.
        /// </summary>
        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            _student = PersistEntitySerializer.ReadPersistEntity<Student>(stream);           

            _validHostileInitiators = PersistEntitySerializer.ReadPersistEntityList<Character>(stream);
            _rivalHostileInitiators = PersistEntitySerializer.ReadPersistEntityList<Character>(stream);

            _goalStates = PersistEntitySerializer.ReadPersistEntityList<AIGoalState>(stream);
            PersistEntitySerializer.ReadDictionary(_states, stream);
            PersistEntitySerializer.ReadDictionary(_dailyOptions, stream);
            _personalAI = PersistEntitySerializer.ReadPersistEntity<AITableEx>(stream);
            _interestsAI = PersistEntitySerializer.ReadPersistEntity<AITableEx>(stream);
            _vendettaAI = PersistEntitySerializer.ReadPersistEntity<VendettaAITableEx>(stream);
            _studiesAI = PersistEntitySerializer.ReadPersistEntity<AITableEx>(stream);
            _goalAI = PersistEntitySerializer.ReadPersistEntity<GoalAITableEx>(stream);
            // Clearing first keeps weights set before the load from surviving it. The indexer
            // assignment means a key repeated in the stream keeps its last value.
            _effectValues.Clear();
            int count = PersistEntitySerializer.ReadInt32(stream);
            for (int i = 0; i < count; i++)
            {
                AIEffect effect = PersistEntitySerializer.ReadPersistEntity<AIEffect>(stream);
                int value = PersistEntitySerializer.ReadInt32(stream);
                _effectValues[effect] = value;
            }
            _goalValues.Clear();
            count = PersistEntitySerializer.ReadInt32(stream);
            for (int i = 0; i < count; i++)
            {
                VendettaAIGoal goal = PersistEntitySerializer.ReadPersistEntity<VendettaAIGoal>(stream);
                int value = PersistEntitySerializer.ReadInt32(stream);
                _goalValues[goal] = value;
            }
        }

        #endregion

        /// <summary>
        /// The object is created and saved through the root database before Setup fills it, so
        /// callers receive an already registered instance with its wrappers built.
        /// </summary>
        public static AIStateBag Create(ContentModel.Student student)
        {
            AIStateBag obj = Repository.Game.RootDB.CreateAndSaveObject<AIStateBag>();
            obj.Setup(student);
            return obj;
        }

        /// <summary>
        /// Wraps each of the student's five tables with this bag as owner. It then adds a goal
        /// state for every vendetta goal followed by every goal-table goal. It relies on
        /// _goalStates being empty, as it is on a new instance.
        /// </summary>
        private void Setup(ContentModel.Student student)
        {
            _student = student;
                        
            _personalAI = AITableEx.Create(_student.PersonalAI, this);
            _studiesAI = AITableEx.Create(_student.StudiesAI, this);
            _interestsAI = AITableEx.Create(_student.InterestsAI, this);

            _vendettaAI = VendettaAITableEx.Create(_student.VendettaAI, this);
            _goalAI = GoalAITableEx.Create(_student.GoalAI, this);
            foreach (var goal in _vendettaAI.Goals)
            {
                _goalStates.Add(AIGoalState.Create(goal));
            }
            foreach (var goal in _goalAI.Goals)
            {
                _goalStates.Add(AIGoalState.Create(goal));
            }
        }

        public ContentModel.Student Student
        {
            get { return _student; }
            // Replacing the student does not rebuild the table wrappers or goal states created
            // from the previous student in Setup.
            set { _student = value; }
        }

        public List<Character> ValidHostileInitiators
        {
            get { return _validHostileInitiators; }
        }
        public List<Character> RivalHostileInitiators
        {
            get { return _rivalHostileInitiators; }
        }

        /// <summary>
        /// Rival initiators do not count here. Only characters logged as valid initiators since the
        /// last Reset make this true.
        /// </summary>
        public bool WereHostileActions
        {
            get { return _validHostileInitiators.Count > 0; }
        }

        /// <summary>
        /// Records a hostile action only when ChanceMoreRealized(Prosecution / 10) is false. The
        /// division is integer division, so a Prosecution of 0 to 9 passes 0 and a Prosecution of
        /// 55 passes 5. The character lands in the valid or rival list, without duplicates, and
        /// only if one of the action's non-failed effects targets this student.
        /// </summary>
        public void LogHostileAction(Character character, PrerequisiteWrapperBase hostileAction)
        {
            if (!ChanceGenerator.ChanceMoreRealized(_student.Prosecution / 10))
            {                
                // ValidHostileInitiator runs before the self-target check and can raise
                // Prosecution as a side effect, even when the action did not target this student.
                if (ValidHostileInitiator(character))
                {
                    if (!_validHostileInitiators.Contains(character) && IsTargetSelf(hostileAction))
                    {
                        _validHostileInitiators.Add(character);
                    }
                }
                else
                {
                    if (!_rivalHostileInitiators.Contains(character) && IsTargetSelf(hostileAction))
                    {
                        _rivalHostileInitiators.Add(character);
                    }
                }
            }
        }

        /// <summary>
        /// Has no chance roll and records no character. Each hostile combat action that targets the
        /// student lowers the relationship from the character toward the student by one level.
        /// </summary>
        public void LogCombatHostileAction(Character character, PrerequisiteWrapperBase hostileAction)
        {
            if (IsTargetSelf(hostileAction))
            {
                Repository.Game.RelationshipSystem.ExpandRelationshipLevel(character, _student, -1);
            }
        }
        
        /// <summary>
        /// AI triggered on personal seed
        /// </summary>
        public AITableEx PersonalAI
        {
            get { return _personalAI; }
        }

        public GoalAITableEx GoalAI
        {
            get { return _goalAI; }
        }

        public AITableEx StudiesAI
        {
            get { return _studiesAI; }
        }
       
        public AITableEx InterestsAI
        {
            get { return _interestsAI; }
        }

        public VendettaAITableEx VendettaAI
        {
            get { return _vendettaAI; }
        }
        #region AIState
        /// <summary>
        /// Runs in three passes. The first collects actions that have no state yet or whose state
        /// is dirty. The second releases states whose action is no longer in the list, without
        /// removing them. The third renews or creates a state for each collected action from the
        /// student's Confidence and then updates it. The foreach casts every element to
        /// ActionEntityBase, so any other element type throws InvalidCastException.
        /// </summary>
        public void UpdateAIOptions(IList<PersistEntity> options)
        {
            CleanNullActions();
            List<ActionEntityBase> currentActions = new List<ActionEntityBase>();
            foreach (ActionEntityBase option in options)
            {
                if (!_states.ContainsKey(option) || _states[option].IsDirty)
                {
                    currentActions.Add(option);
                }
            }
            // Release runs only after the new and dirty actions have been picked out. Released
            // states stay in the dictionary, so a later offer of the same action renews its old
            // state instead of creating a new one.
            foreach (var item in _states.Keys)
            {
                if (!options.Contains(item))
                {
                    _states[item].ReleaseState();
                }
            }
            foreach (var item in currentActions)
            {
                if (_states.ContainsKey(item))
                {
                    _states[item].RenewState(_student.Personality.Confidence);
                }
                else
                {
                    _states[item] = AIOptionState.Create(item, _student.Personality.Confidence);
                }
                _states[item].UpdateState(_student);
            }
        }

        /// <summary>
        /// Takes a snapshot with ToList before removing, because removing entries while enumerating
        /// the dictionary itself would throw.
        /// </summary>
        private void CleanNullActions()
        {
            var nullOptions = _states.Where(p => p.Value == null).ToList();
            foreach (var para in nullOptions)
            {
                _states.Remove(para.Key);
            }
        }

        /// <summary>
        /// Applies the effect change to every stored option state, including released ones. It does
        /// not check whether a state relates to the effect.
        /// </summary>
        public void UpdateAIOptions(AIChangeItemStatus changeStatus, Effect effect)
        {
            foreach (var item in _states.Values)
            {
                if (changeStatus == AIChangeItemStatus.Removed)
                {
                    item.RemoveSourceEffect(effect);
                }
                else
                {
                    item.AppendSourceEffect(effect);
                }
            }
        }
        /// <summary>
        /// Updates the goal-state list first, which adds or drops the goal's progress entry. It
        /// then pushes each of the goal's effects to all option states.
        /// </summary>
        public void UpdateAIOptions(AIChangeItemStatus changeStatus, AIGoal goal)
        {
            UpdateGoalState(changeStatus, goal);

            foreach (Effect effect in goal.Effects)
            {
                UpdateAIOptions(changeStatus, effect);
            }
        }
        /// <summary>
        /// Pushes each table effect's inner Effect to the option states. Vendetta and goal tables
        /// also pass each of their goals through the goal overload, which adds or removes the
        /// matching goal states.
        /// </summary>
        public void UpdateAIOptions(AIChangeItemStatus changeStatus, AITableEx table)
        {
            foreach (AIEffect effect in table.Effects)
            {
                UpdateAIOptions(changeStatus, effect.Effect);
            }
            if (table is VendettaAITableEx)
            {
                VendettaAITableEx vendettaTable = (VendettaAITableEx)table;
                foreach (VendettaAIGoal goal in vendettaTable.Goals)
                {
                    UpdateAIOptions(changeStatus, goal);
                }
            }
            else if (table is GoalAITableEx)
            {
                GoalAITableEx goalTable = (GoalAITableEx)table;
                foreach (GoalAIGoal goal in goalTable.Goals)
                {
                    UpdateAIOptions(changeStatus, goal);
                }
            }
        }
        #endregion
        #region AI logic
        /// <summary>
        /// Swaps the wrapper for the table type given. The old wrapper's effects and goals are
        /// removed from option states before it is replaced, and the new wrapper's are added
        /// afterward, so the order of steps matters. Magnitude carries over to the new wrapper for
        /// every type except vendetta. A table of any other type changes nothing.
        /// </summary>
        public void ChangeAITable(IAITable aiTable)
        {
            if (aiTable is InterestsAITable)
            {
                UpdateAIOptions(AIChangeItemStatus.Removed, _interestsAI);
                AITableEx newInterestsAI = AITableEx.Create(aiTable, this);
                newInterestsAI.Magnitude = _interestsAI.Magnitude;
                _interestsAI = newInterestsAI;
                UpdateAIOptions(AIChangeItemStatus.Added, _interestsAI);
            }
            else if (aiTable is PersonalAITable)
            {
                UpdateAIOptions(AIChangeItemStatus.Removed, _personalAI);
                AITableEx newPersonalAI = AITableEx.Create(aiTable, this);
                newPersonalAI.Magnitude = _personalAI.Magnitude;
                _personalAI = newPersonalAI;
                UpdateAIOptions(AIChangeItemStatus.Added, _personalAI);
            }
            else if (aiTable is StudiesAITable)
            {
                UpdateAIOptions(AIChangeItemStatus.Removed, _studiesAI);
                AITableEx newStudiesAI = AITableEx.Create(aiTable, this);
                newStudiesAI.Magnitude = _studiesAI.Magnitude;
                _studiesAI = newStudiesAI;
                UpdateAIOptions(AIChangeItemStatus.Added, _studiesAI);
            }
            else if (aiTable is VendettaAITable)
            {
                UpdateAIOptions(AIChangeItemStatus.Removed, _vendettaAI);
                _vendettaAI = VendettaAITableEx.Create((VendettaAITable)aiTable, this);
                UpdateAIOptions(AIChangeItemStatus.Added, _vendettaAI);
            }
            else if (aiTable is GoalAITable)
            {
                UpdateAIOptions(AIChangeItemStatus.Removed, _goalAI);
                GoalAITableEx goalAI = GoalAITableEx.Create((GoalAITable)aiTable, this);
                goalAI.Magnitude = _goalAI.Magnitude;                
                _goalAI = goalAI;
                UpdateAIOptions(AIChangeItemStatus.Added, _goalAI);
            }
        }

        /// <summary>
        /// Clears only the per-day data: hostile initiators and option sources. Option states,
        /// weights and goal progress are kept.
        /// </summary>
        public void Reset()
        {
            _validHostileInitiators.Clear();
            _rivalHostileInitiators.Clear();
            _dailyOptions.Clear();
        }
        /// <summary>
        /// Makes one roll per rival initiator against the running value. A realized roll lowers it
        /// by 1 with a floor of 0, and a miss raises it by 2 with a cap of 100. For example, 40
        /// with three rivals rolling hit, miss, miss gives 39, 41, then 43. The result is written
        /// back once, and with no rivals the value is unchanged.
        /// </summary>
        public void RecalculateProsecutionChance()
        {
            int prosecution = _student.Prosecution;
            for (int i = 0; i < _rivalHostileInitiators.Count; i++)
            {
                if (ChanceGenerator.ChanceMoreRealized(prosecution))
                {
                    prosecution--;
                    if (prosecution < 0)
                    {
                        prosecution = 0;
                    }
                }
                else
                {
                    prosecution += 2;
                    if (prosecution > 100)
                    {
                        prosecution = 100;
                    }
                }
            }
            _student.Prosecution = prosecution;
        }

        /// <summary>
        /// Returns the effect at the goal's current step from the first matching state, or null
        /// when the goal has no state.
        /// </summary>
        public Effect GetGoalSourceEffect(AIGoal goal)
        {
            foreach (var state in _goalStates)
            {
                if (state.Goal == goal)
                {
                    return state.Goal.Effects[state.Step];
                }
            }
            return null;
        }

        /// <summary>
        /// Moves the first matching state to the goal's next effect. Past the last effect it wraps
        /// to 0 and advances the student's GoalStep, which in turn wraps to 0 once it reaches the
        /// number of goals in the student's GoalAI. For example, a goal with 3 effects at step 2
        /// reaches step 3 and so goes back to 0, and GoalStep rises by one.
        /// </summary>
        public void IncreaseGoalStep(AIGoal goal)
        {
            foreach (var state in _goalStates)
            {
                if (state.Goal == goal)
                {
                    state.Step++;
                    if (state.Step < goal.Effects.Count)
                    {
                        break;
                    }
                    state.Step = 0;
                    _student.GoalStep++;
                    if (_student.GoalStep < _student.GoalAI.Goals.Count)
                    {
                        break;
                    }
                    else
                    {
                        _student.GoalStep = 0;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Puts the first matching goal state back to its first effect. The student's GoalStep is
        /// left unchanged.
        /// </summary>
        private void ResetGoalStep(AIGoal goal)
        {
            foreach (var state in _goalStates)
            {
                if (state.Goal == goal)
                {
                    state.Step = 0;
                    break;
                }
            }
        }

        /// <summary>
        /// Returns null for an action that has never been offered. A released state is still
        /// returned.
        /// </summary>
        public AIOptionState GetAIOptionState(ActionEntityBase entity)
        {
            if (!_states.ContainsKey(entity))
            {
                return null;
            }
            return _states[entity];
        }

        /// <summary>
        /// Returns false when the action has no state. Otherwise the answer comes from the state's
        /// own source-effect check.
        /// </summary>
        public bool ContainsAISource(ActionEntityBase entity, Effect sourceEffect)
        {
            if (!_states.ContainsKey(entity))
            {
                return false;
            }
            return _states[entity].ContainsSourceEffect(sourceEffect);
        }

        /// <summary>
        /// Keyed by the source's Option, so a later source for the same action replaces the earlier
        /// one until Reset.
        /// </summary>
        public void AddOptionSource(AIOptionSource optionSource)
        {
            _dailyOptions[optionSource.Option] = optionSource;
        }

        public AIOptionSource GetOptionSource(ActionEntityBase action)
        {
            if (_dailyOptions.ContainsKey(action))
            {
                return _dailyOptions[action];
            }
            return null;
        }

        /// <summary>
        /// Returns the stored weight, or the effect's own Value if none has been stored.
        /// RecalculateEffects with Reset stores 0, which then overrides that default.
        /// </summary>
        public int GetEffectValue(AIEffect effect)
        {
            return GetDictionaryValue(_effectValues, effect, effect.Value);
        }
        public void SetEffectValue(AIEffect effect, int value)
        {
            SetDictionaryValue(_effectValues, effect, value);
        }

        public int GetGoalValue(VendettaAIGoal goal)
        {
            return GetDictionaryValue(_goalValues, goal, goal.Value);
        }
        public void SetGoalValue(VendettaAIGoal goal, int value)
        {
            SetDictionaryValue(_goalValues, goal, value);
        }

        /// <summary>
        /// Goal tables are ignored. Reset stores a weight of 0 for the effect. Otherwise the
        /// effect's current weight is spread over the other sorted effects of the same table, from
        /// position 1 up to a cap. The cap is 50 when there are more than 10 effects, otherwise 105
        /// - 5 × count, so 4 effects give 85 and 10 give 55. An empty list does nothing.
        /// </summary>
        public void RecalculateEffects(RecalculateType recalculateType, IAITable table, AIEffect effect)
        {
            if (table is GoalAITable)
            {
                return;
            }
            if (recalculateType == RecalculateType.Reset)
            {
                SetEffectValue(effect, 0);
            }
            else
            {
                List<AIEffect> effectList = AISelectionChanceHelper.GetSortedEffects(this, GetEffectList(effect));
                if (effectList.Count == 0)
                {
                    return;
                }
                NormalizeWeightIncrease(effectList, -1,
                    effectList.Count > 10 ? 50 : (105 - effectList.Count * 5),
                    GetEffectValue(effect));
            }
        }
        /// <summary>
        /// Acts only for vendetta tables. It works like RecalculateEffects but on goal weights over
        /// all of the vendetta wrapper's goals.
        /// </summary>
        public void RecalculateGoals(RecalculateType recalculateType, IAITable table, VendettaAIGoal goal)
        {
            if (table is VendettaAITable)
            {
                if (recalculateType == RecalculateType.Reset)
                {
                    SetGoalValue(goal, 0);
                }
                else
                {
                    List<VendettaAIGoal> goalList = AISelectionChanceHelper.GetSortedGoals(this, VendettaAI.Goals);
                    if (goalList.Count == 0)
                    {
                        return;
                    }
                    NormalizeGoalWeightIncrease(goalList, -1,
                        goalList.Count > 10 ? 50 : (105 - goalList.Count * 5),
                        GetGoalValue(goal));
                }
            }
        }

        #region Dictionary Get/Set

        private void SetDictionaryValue<T>(Dictionary<T, int> dict, T key, int value)
        {
            dict[key] = value;
        }
        private int GetDictionaryValue<T>(Dictionary<T, int> dict, T key, int defaultValue)
        {
            if (dict.ContainsKey(key))
            {
                return dict[key];
            }
            return defaultValue;
        }
        #endregion

        /// <summary>
        /// Looks through the character's vendetta list. If the character is a listed rival or
        /// belongs to that rival's clique, it returns false at the first such match. In that case,
        /// when ChanceLessRealized(Prosecution) holds, Prosecution rises by 1 but stops at 99. With
        /// no such match the character counts as valid.
        /// </summary>
        private bool ValidHostileInitiator(Character character)
        {
            List<VendettaDescription> vendettaList = Repository.Game.VendettaSystem.GetVendettaList(character);
            foreach (var item in vendettaList)
            {
                if (character == item.Rival || InRivalClique(item.Rival, character))
                {
                    int prosecution = _student.Prosecution;

                    if (ChanceGenerator.ChanceLessRealized(prosecution))
                    {
                        if (prosecution < 99)
                        {
                            prosecution++;
                        }
                        _student.Prosecution = prosecution;
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A rival without a clique has no members, so the check gives false instead of failing on
        /// null.
        /// </summary>
        private bool InRivalClique(Character rival, Character character)
        {   
            if (rival.Clique == null)
            {
                return false;
            }
            return rival.Clique.Contains(character);
        }

        /// <summary>
        /// Acts only when the action has both a daily source and an option state. Success raises
        /// confidence and the source's weight, and for vendetta sources it also lowers Prosecution.
        /// Failure lowers confidence, and only once confidence has dropped to 0 or below does it
        /// lower the weight and raise Prosecution for vendetta sources. The result is recorded in
        /// both cases.
        /// </summary>
        public void LogExecutionResult(ActionEntityBase action, ExecutionStatus actionStatus)
        {
            if (_dailyOptions.ContainsKey(action))
            {
                AIOptionSource optionSource = _dailyOptions[action];
                if (_states.ContainsKey(action))
                {
                    // optionState and _states[action] refer to the same object, so the confidence
                    // changes below are visible through both.
                    AIOptionState optionState = _states[action];
                    //NOTE: imposmil pt simplitate rezultatele actionirlor de grupe -> oricare e diferit de succes e eroare                    
                    if (actionStatus == ExecutionStatus.Success)
                    {
                        _states[action].Confidence++;

                        // Source types other than an effect or a goal only change confidence.
                        switch (optionSource.SourceType)
                        {
                            case AISourceType.AIEffect:
                                {
                                    IncreaseEffectSelectionChance(optionSource.AIEffect);
                                    if (optionSource.AIEffect.AITable is VendettaAITable)
                                    {
                                        DecreaseProsecutionChance();
                                    }
                                } break;
                            case AISourceType.AIGoal:
                                {
                                    IncreaseGoalSelectionChance(optionSource.AIGoal);
                                    if (optionSource.AIGoal is VendettaAIGoal)
                                    {
                                        DecreaseProsecutionChance();
                                    }
                                } break;
                        }
                    }
                    else
                    {
                        _states[action].Confidence--;

                        if (optionState.Confidence <= 0)
                        {
                            switch (optionSource.SourceType)
                            {
                                case AISourceType.AIEffect:
                                    {
                                        DescreaseEffectSelectionChance(optionSource.AIEffect);
                                        if (optionSource.AIEffect.AITable is VendettaAITable)
                                        {
                                            IncreaseProsecutionChance();
                                        }
                                    } break;
                                case AISourceType.AIGoal:
                                    {
                                        DescreaseGoalSelectionChance(optionSource.AIGoal);
                                        if (optionSource.AIGoal is VendettaAIGoal)
                                        {
                                            IncreaseProsecutionChance();
                                        }
                                    } break;
                            }
                        }
                    }
                    optionState.SetExecutionResult(actionStatus);
                }
            }
        }

        /// <summary>
        /// Needs no daily source. It changes only the option's confidence and its recorded result,
        /// never weights, goal steps or Prosecution.
        /// </summary>
        public void LogCombatExecutionResult(ActionEntityBase action, ExecutionStatus actionStatus)
        {
            if (_states.ContainsKey(action))
            {
                AIOptionState optionState = _states[action];
                //NOTE: imposmil pt simplitate rezultatele actionirlor de grupe -> oricare e diferit de succes e eroare
                if (actionStatus == ExecutionStatus.Success)
                {
                    optionState.Confidence++;
                }
                else
                {
                    optionState.Confidence--;
                }

                optionState.SetExecutionResult(actionStatus);
            }
        }

        /// <summary>
        /// Raises Prosecution by 1, capped at 100.
        /// </summary>
        private void IncreaseProsecutionChance()
        {            
            int prosecution = _student.Prosecution + 1;
            if (prosecution > 100)
            {
                prosecution = 100;
            }
            _student.Prosecution = prosecution;
        }

        /// <summary>
        /// Lowers Prosecution by 1 but never below the personality's ProsecutionChance. A value
        /// already under that floor is raised to it, so 10 with a floor of 20 becomes 20.
        /// </summary>
        private void DecreaseProsecutionChance()
        {
            int prosecution = _student.Prosecution - 1;
            if (prosecution < _student.Personality.ProsecutionChance)
            {
                prosecution = _student.Personality.ProsecutionChance;
            }
            _student.Prosecution = prosecution;
        }
        #region Recalculate logic
        /// <summary>
        /// Vendetta goals gain weight by 1 + ReinforcementBonus, and goal-table goals move on to
        /// their next effect. Either kind then raises the selection chance of its source table.
        /// </summary>
        private void IncreaseGoalSelectionChance(AIGoal goal)
        {
            if (goal is VendettaAIGoal)
            {
                ChangeGoalSelectionChance((VendettaAIGoal)goal, 1, 1 + _student.Personality.ReinforcementBonus);
            }
            else if (goal is GoalAIGoal)
            {
                IncreaseGoalStep(goal);
            }
            AISelectionChanceHelper.IncreaseTableSelectionChance(AISelectionChanceHelper.GetSourceTable(goal), this);

        }

        /// <summary>
        /// ChangeGoalSelectionChance uses only the sign of the direction, so -11 lowers the weight
        /// by the same 1 + ReinforcementBonus as any negative direction. The step reset applies to
        /// every goal type.
        /// </summary>
        private void DescreaseGoalSelectionChance(AIGoal goal)
        {
            if (goal is VendettaAIGoal)
            {
                ChangeGoalSelectionChance((VendettaAIGoal)goal, -11, 1 + _student.Personality.ReinforcementBonus);
            }
            ResetGoalStep(goal);

            AISelectionChanceHelper.DecreaseTableSelectionChance(AISelectionChanceHelper.GetSourceTable(goal), this);
        }

        /// <summary>
        /// Raises the effect's weight by 1 + ReinforcementBonus, taking the same total from the
        /// effects sorted after it.
        /// </summary>
        private void IncreaseEffectSelectionChance(AIEffect aiEffect)
        {            
            ChangeEffectSelectionChance(aiEffect, 1, 1 + _student.Personality.ReinforcementBonus);
        }

        /// <summary>
        /// Lowers the effect's weight by 1 + ReinforcementBonus and gives the amount to the effects
        /// sorted after it.
        /// </summary>
        private void DescreaseEffectSelectionChance(AIEffect aiEffect)
        {            
            ChangeEffectSelectionChance(aiEffect, -1, 1 + _student.Personality.ReinforcementBonus);
        }        

        /// <summary>
        /// Works on the vendetta goals sorted by AISelectionChanceHelper and does nothing when
        /// there is only one. The loop stops before the last position, so a goal sorted last is
        /// never changed. An increase is capped at the list cap, and only the amount actually added
        /// is taken from later goals. For example, with 4 goals the cap is 85, and a weight of 84
        /// plus 3 becomes 85, so a delta of 1 is taken. A decrease is skipped when it would go
        /// below 5.
        /// </summary>
        private void ChangeGoalSelectionChance(VendettaAIGoal sourceGoal, int direction, int chanceValue)
        {
            List<VendettaAIGoal> goalList = AISelectionChanceHelper.GetSortedGoals(this, VendettaAI.Goals);
            if (goalList.Count == 1)
            {
                return;
            }
            int maxValue = (goalList.Count > 10 ? 50 : (105 - goalList.Count * 5));

            for (int i = 0; i < goalList.Count - 1; i++)
            {
                if (sourceGoal == goalList[i])
                {

                    int value = GetGoalValue(sourceGoal);
                    int calculatedValue = value + (direction > 0 ? chanceValue : -chanceValue);

                    if (direction > 0)
                    {
                        int delta = (calculatedValue > maxValue ? maxValue - value : chanceValue);
                        if (calculatedValue > maxValue)
                        {
                            calculatedValue = maxValue;
                        }
                        SetGoalValue(sourceGoal, calculatedValue);
                        NormalizeGoalWeightDecrease(goalList, i, delta);

                        return;
                    }
                    else
                    {
                        if (calculatedValue < AIStateBag.c_MinEffectValue)
                        {
                            return;
                        }
                        SetGoalValue(sourceGoal, calculatedValue);
                        NormalizeGoalWeightIncrease(goalList, i, maxValue, chanceValue);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Same procedure as ChangeGoalSelectionChance, applied to the sorted effects of the source
        /// effect's own table. An effect from a goal table gets an empty list, so nothing changes.
        /// </summary>
        private void ChangeEffectSelectionChance(AIEffect sourceEffect, int direction, int chanceValue)
        {
            List<AIEffect> effectList = AISelectionChanceHelper.GetSortedEffects(this, GetEffectList(sourceEffect));
            if (effectList.Count == 1)
            {
                return;
            }
            int maxValue = (effectList.Count > 10 ? 50 : (105 - effectList.Count * 5));

            for (int i = 0; i < effectList.Count - 1; i++)
            {
                if (sourceEffect == effectList[i])
                {

                    int value = GetEffectValue(sourceEffect);
                    int calculatedValue = value + (direction > 0 ? chanceValue : -chanceValue);

                    if (direction > 0)
                    {
                        int delta = (calculatedValue > maxValue ? maxValue - value : chanceValue);
                        if (calculatedValue > maxValue)
                        {
                            calculatedValue = maxValue;
                        }
                        SetEffectValue(sourceEffect, calculatedValue);
                        NormalizeWeightDecrease(effectList, i, delta);

                        return;
                    }
                    else
                    {
                        if (calculatedValue < AIStateBag.c_MinEffectValue)
                        {
                            return;
                        }
                        SetEffectValue(sourceEffect, calculatedValue);
                        NormalizeWeightIncrease(effectList, i, maxValue, chanceValue);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Adds delta to one entry at a time, starting after the source (or at position 1 when
        /// index is -1 or 0). Whatever exceeds maxValue carries on to the next entry. Position 0
        /// and the last position never receive any. For example, with a cap of 85, delta 6 and
        /// weights 82 then 40, the first entry becomes 85, the remaining 3 go to the second, which
        /// becomes 43, and the loop stops.
        /// </summary>
        private void NormalizeWeightIncrease(List<AIEffect> effectList, int index, int maxValue, int delta)
        {
            for (int i = (index <= 0 ? 1 : index); i < effectList.Count - 1; i++)
            {
                if (i == index)
                {
                    continue;
                }
                int value = GetEffectValue(effectList[i]);
                int calculatedValue = value + delta;
                if (calculatedValue > maxValue)
                {
                    delta = calculatedValue - maxValue;
                    calculatedValue = maxValue;
                }
                else
                {
                    delta = 0;
                }
                SetEffectValue(effectList[i], calculatedValue);
                if (delta <= 0)
                {
                    return;
                }
            }
        }
        /// <summary>
        /// Same carry-forward spreading as NormalizeWeightIncrease, applied to vendetta goal
        /// weights.
        /// </summary>
        private void NormalizeGoalWeightIncrease(List<VendettaAIGoal> goalList, int index, int maxValue, int delta)
        {
            for (int i = (index <= 0 ? 1 : index); i < goalList.Count - 1; i++)
            {
                if (i == index)
                {
                    continue;
                }
                int value = GetGoalValue(goalList[i]);
                int calculatedValue = value + delta;
                if (calculatedValue > maxValue)
                {
                    delta = calculatedValue - maxValue;
                    calculatedValue = maxValue;
                }
                else
                {
                    delta = 0;
                }
                SetGoalValue(goalList[i], calculatedValue);
                if (delta <= 0)
                {
                    return;
                }
            }
        }
        /// <summary>
        /// Takes delta from the entries after the source. Within the first ten positions an entry
        /// is not taken below 5, and whatever it cannot give carries on to the next entry. From
        /// position 10 on, an entry absorbs the whole remainder without a floor. For example, delta
        /// 4 over weights 7 and 20 leaves 5, then takes the remaining 2 to give 18. Any remainder
        /// left when the loop ends is dropped.
        /// </summary>
        private void NormalizeWeightDecrease(List<AIEffect> effectList, int index, int delta)
        {
            for (int i = (index <= 0 ? 1 : index); i < effectList.Count - 1; i++)
            {
                if (i == index)
                {
                    continue;
                }
                int value = GetEffectValue(effectList[i]);

                // An entry already at the floor cannot give anything, so it is passed over and the
                // full delta moves on.
                if (value == AIStateBag.c_MinEffectValue && i < 10)
                {
                    continue;
                }

                int calculatedValue = value - AIStateBag.c_MinEffectValue;
                if (calculatedValue < delta && i < 10)
                {
                    delta -= calculatedValue;
                    calculatedValue = AIStateBag.c_MinEffectValue;
                }
                else
                {
                    calculatedValue = value - delta;
                    delta = 0;
                }
                
                SetEffectValue(effectList[i], calculatedValue);
                if (delta <= 0)
                {
                    return;
                }
                
            }
        }        

        /// <summary>
        /// Same floored, carry-forward taking as NormalizeWeightDecrease, applied to vendetta goal
        /// weights.
        /// </summary>
        private void NormalizeGoalWeightDecrease(List<VendettaAIGoal> goalList, int index, int delta)
        {
            for (int i = (index <= 0 ? 1 : index); i < goalList.Count - 1; i++)
            {
                if (i == index)
                {
                    continue;
                }
                int value = GetGoalValue(goalList[i]);

                if (value == AIStateBag.c_MinEffectValue && i < 10)
                {
                    continue;
                }

                int calculatedValue = value - AIStateBag.c_MinEffectValue;
                if (calculatedValue < delta && i < 10)
                {
                    delta -= calculatedValue;
                    calculatedValue = AIStateBag.c_MinEffectValue;
                }
                else
                {
                    calculatedValue = value - delta;
                    delta = 0;
                }

                SetGoalValue(goalList[i], calculatedValue);
                if (delta <= 0)
                {
                    return;
                }
            }
        }

        #endregion

        /// <summary>
        /// Picks the wrapper's effect list by the type of the effect's table. For any other table
        /// type, goal tables included, it returns a new empty list, which makes the
        /// selection-chance methods do nothing.
        /// </summary>
        private List<AIEffect> GetEffectList(AIEffect effect)
        {
            AITable aiTable = effect.AITable;
            if (aiTable is PersonalAITable)
            {
                return PersonalAI.Effects;
            }
            else if (aiTable is InterestsAITable)
            {
                return InterestsAI.Effects;
            }
            else if (aiTable is StudiesAITable)
            {
                return StudiesAI.Effects;
            }
            else if (aiTable is VendettaAITable)
            {
                return VendettaAI.Effects;
            }
            return new List<AIEffect>();
        }

        /// <summary>
        /// Checks the action's direct effects first and then each roll's effects, stopping at the
        /// first match.
        /// </summary>
        private bool IsTargetSelf(PrerequisiteWrapperBase action)
        {
            if (IsEqualTarget(action.Effects))
            {
                return true;
            }
            foreach (var roll in action.Rolls)
            {
                if (IsEqualTarget(roll.Effects))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Effects whose resolution failed are ignored. Any other effect counts when one of its
        /// targets is this student, compared by ==.
        /// </summary>
        private bool IsEqualTarget(List<EffectEx> effects)
        {
            foreach (var effect in effects)
            {
                if (effect.ResolveStatus != Resolving.ResolveStatus.Failure)
                {
                    foreach (var target in effect.Targets)
                    {
                        if (target == _student)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }        

        /// <summary>
        /// Removal deletes the first state for the goal, found by reference, and does nothing if
        /// the goal has none. For vendetta goals it also drops the stored weight. Adding appends a
        /// new state without checking for an existing one, so a goal added twice gets two states,
        /// and lookups use the first.
        /// </summary>
        private void UpdateGoalState(AIChangeItemStatus changeStatus, AIGoal goal)
        {
            if (changeStatus == AIChangeItemStatus.Removed)
            {
                int itemIndex = -1;
                for (int i = 0; i < _goalStates.Count; i++)
                {
                    if (_goalStates[i].Goal == goal)
                    {
                        itemIndex = i;
                        break;
                    }
                }
                if (itemIndex == -1)
                {
                    return;
                }
                VendettaAIGoal vendettaGoal = _goalStates[itemIndex].Goal as VendettaAIGoal;
                if (vendettaGoal != null)
                {
                    if (_goalValues.ContainsKey(vendettaGoal))
                    {
                        _goalValues.Remove(vendettaGoal);
                    }
                }
                
                _goalStates.RemoveAt(itemIndex);
            }
            else
            {
                _goalStates.Add(AIGoalState.Create(goal));                
            }
        }

        #endregion
    }
}
