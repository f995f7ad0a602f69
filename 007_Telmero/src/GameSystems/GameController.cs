/*
 * Static day loop of the game. ResolveNextDay replaces tomorrow's three player actions with
 * resolved clones. NextDay resolves pending player choices, runs three phases of scheduled actions
 * for all characters in initiative order, advances one more phase, applies random and daily
 * effects, and records which abilities and actions the player gained or lost. It then resets the
 * scheduler and schedules AI student actions on a BackgroundWorker; AISyncEvent stays reset during
 * that pass, and the autosave in EndGame waits on it. Progress is signalled through
 * ShowWaitingWindow commands and the DayChanged and ActionCompleted events.
 */
namespace Telmero.GameSystems
{
    using System.Collections.Generic;
    using System;
    using Telmero.Resolving;
    using Telmero.Wrappers;
    using System.ComponentModel;
    using System.Threading;
    using Telmero.DateAndTime;
    using ContentModel;
    using Telmero.Storage;
    using System.Linq;
    using Telmero.Scheduler;
    using Telmero.Story;
    using Telmero.Feedback;
    using Telmero.Common;
    using Telmero.Common.Commands;
    using Telmero.Statistic;
    using System.IO;

    /// <summary>
    /// GameController for modification or extending a game areas provided by event of this controller.
    /// </summary>
    public static class GameController
    {
        /// <summary>
        /// Occurs when [action completed].
        /// </summary>
        public static event EventHandler ActionCompleted;

        /// <summary>
        /// Occurs when [day changed].
        /// </summary>
        public static event EventHandler DayChanged;

        /// <summary>
        /// The STEP choice selector
        /// </summary>
        private static readonly PlayerStepChoiceSelector _selector = new PlayerStepChoiceSelector();

        /// <summary>
        /// The worker
        /// </summary>
        private static readonly BackgroundWorker _worker = new BackgroundWorker();

        /// <summary>
        /// The synchronize event
        /// </summary>
        private static ManualResetEvent _syncEvent = new ManualResetEvent(false);

        /// <summary>
        /// Counts NextDay calls. On the eighth call it goes back to 0 and a full garbage collection
        /// is forced.
        /// </summary>
        public static int ROUND = 0;

        /// <summary>
        /// Gets a value indicating whether this instance is schedule AI actions running.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is schedule ai actions running; otherwise, <c>false</c>.
        /// </value>
        public static bool IsScheduleAIActionsRunning
        {
            // True from RunWorkerAsync until the worker has finished and its completion handler
            // runs.
            get { return _worker.IsBusy; }
        }

        /// <summary>
        /// Gets the AI synchronize event.
        /// </summary>
        /// <value>
        /// The AI synchronize event.
        /// </value>
        public static ManualResetEvent AISyncEvent
        {
            get
            {
                // Reset while AI scheduling runs and set when it finishes, even after an
                // exception; waiters such as DoAutoSave block until then.
                return _syncEvent;
            }
        }

        /// <summary>
        /// Initializes static members of the <see cref="GameController" /> class.
        /// </summary>
        static GameController()
        {
            // Handlers are attached once here, so every run of the shared worker schedules AI
            // actions and then raises ActionCompleted.
            _worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            _worker.DoWork += Worker_DoWork;
        }

        /// <summary>
        /// Gets the choice confirmation list for current day.
        /// </summary>
        /// <returns></returns>
        public static List<PlayerStepChoice> GetChoicesForResolve()
        {
            return _selector.GetChoicesForResolve();
        }

        public static List<ActionEx> GetActions()
        {
            var actions = new List<ActionEx>();
            // Reads tomorrow's player schedule. The list always holds three entries in morning,
            // afternoon, evening order, and an entry may be null.
            var schedule = Repository.Game.ActionScheduler.GetDaySchedule(Repository.Game.SystemObjects.Player,
                Repository.Game.NowDateTime.AddDays(1).Date.GetGeneralTime());

            actions.Add(schedule.MorningAction.Action);
            actions.Add(schedule.AfternoonAction.Action);
            actions.Add(schedule.EveningAction.Action);

            return actions;
        }

        /// <summary>
        /// Determines whether all day was resolved.
        /// </summary>
        /// <param name="confirmations">The confirmations.</param>
        /// <returns>
        ///   <c>true</c> if [is fully resolved] [the specified confirmations]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsFullyResolved(List<PlayerStepChoice> confirmations)
        {
            // An empty list counts as fully resolved.
            foreach (PlayerStepChoice confirmation in confirmations)
            {
                if (!confirmation.IsResolvedEx) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Resolves the next day.
        /// </summary>
        public static void ResolveNextDay()
        {
            // The selector is registered and cleared before the actions are resolved, so choices
            // raised while resolving go to a fresh selector that NextDay reads later.
            ChoiceSelectorFactory.SetPlayerChoiceOfSelector(_selector);
            _selector.Reset();

            var schedule = Repository.Game.ActionScheduler.GetDaySchedule(Repository.Game.SystemObjects.Player,
                Repository.Game.NowDateTime.AddDays(1).Date.GetGeneralTime());

            // Each slot is replaced by a resolved clone, so the wrapper that was scheduled stays
            // unresolved; a slot becomes null if cloning returns null.
            schedule.MorningAction.Action = CloneAndResolveAction(schedule.MorningAction);
            schedule.AfternoonAction.Action = CloneAndResolveAction(schedule.AfternoonAction);
            schedule.EveningAction.Action = CloneAndResolveAction(schedule.EveningAction);
        }

        /// <summary>
        /// Processes the next day.
        /// </summary>
        public static void NextDay()
        {
            // Logs the managed heap size before the day runs; the forced collection below logs it
            // again.
            global::Common.ExceptionManager.Log(String.Format("[ {0} ]", GC.GetTotalMemory(false)));

            ROUND++;

            if (ROUND > 7)
            {
                ROUND = 0;
                GC.Collect();

                global::Common.ExceptionManager.Log(String.Format("[= {0} ]", GC.GetTotalMemory(false)));
            }

            // To wait window with proper message
            SetWaitWindow(true);

            Repository.Game.StressSystem.ClearIllCharactersList();

            // Choices collected by the selector since ResolveNextDay. IsSecondStep is set before
            // they are resolved, and only when there is at least one.
            var choices = _selector.GetChoicesForResolve();

            if (choices.Count > 0)
            {
                _selector.IsSecondStep = true;

                foreach (var choice in choices)
                {
                    Repository.Game.ResolvingSystem.Resolve(choice);
                }
            }

            // Initiative is rerolled once per day, and this order is used for all three phases and
            // the daily updates.
            var characters = GetSortedCharacters();

            // FEEDBACK
            List<PersistEntity> beforeEntities = new List<PersistEntity>();

            // Collect spells and activatable abilities before
            beforeEntities.AddRange(Repository.Game.CharacterSystem.GetValues(Repository.Game.SystemObjects.Player, Statistic.StatisticKey.Abilities));
            // Snapshot taken before any phase runs: the player's abilities, then started automatic
            // abilities the player initiated under an existence condition, then the player's
            // actions. The same three sources are collected again afterwards for comparison.
            foreach (var context in Repository.Game.AbilitySystem.GetContextList(ContextState.Started))
            {
                if (context.Initiator == Repository.Game.SystemObjects.Player &&
                    context is AbilityExecutionContext &&
                    context.Condition is Telmero.Ability.AbilityExistenceCondition &&
                    context.CompiledContext is AbilityEx &&
                    ((AbilityEx)context.CompiledContext).Ability.IsAutomatic)
                {
                    beforeEntities.Add(((AbilityEx)context.CompiledContext).Ability);
                }
            }

            // Collect actions before
            beforeEntities.AddRange(Repository.Game.CharacterSystem.GetValues(Repository.Game.SystemObjects.Player, Statistic.StatisticKey.Actions));

            // Three phases of the day; each advances the phase before its actions execute.
            ProcessPhase(characters);
            ProcessPhase(characters);
            ProcessPhase(characters);

            // Advances a fourth time after the three phases, before random events and the everyday
            // and calendar effects apply.
            Repository.Game.DateAndTimeSystem.IncreaseCurrentPhase();

            ResolveRandomEvents(Repository.Game.SystemObjects.Player);

            Repository.Game.DeusExMachinaSystem.ExecuteEverydayEffects();
            Repository.Game.DeusExMachinaSystem.ExecuteCalendarEffects();

            // FEEDBACK
            List<PersistEntity> afterEntities = new List<PersistEntity>();

            // Collect spells and activatable abilities after
            afterEntities.AddRange(Repository.Game.CharacterSystem.GetValues(Repository.Game.SystemObjects.Player, Statistic.StatisticKey.Abilities));
            // Must collect the same way as the earlier snapshot, or unchanged entities would be
            // reported as gained or lost.
            foreach (var context in Repository.Game.AbilitySystem.GetContextList(ContextState.Started))
            {
                if (context.Initiator == Repository.Game.SystemObjects.Player &&
                    context is AbilityExecutionContext &&
                    context.Condition is Telmero.Ability.AbilityExistenceCondition &&
                    context.CompiledContext is AbilityEx &&
                    ((AbilityEx)context.CompiledContext).Ability.IsAutomatic)
                {
                    afterEntities.Add(((AbilityEx)context.CompiledContext).Ability);
                }
            }

            // Collect actions after
            afterEntities.AddRange(Repository.Game.CharacterSystem.GetValues(Repository.Game.SystemObjects.Player, Statistic.StatisticKey.Actions));

            SetEntitiesFeedback(beforeEntities, afterEntities);

            // Daily updates run after the feedback diff, so entities they add or remove are not
            // part of this day's gained and lost record.
            DailySystemUpdate(characters);

            Repository.Game.StatisticSystem.Update();

            // Default actions, memory reduction and the scheduler reset come after everything that
            // reads today's schedule, including the class absence check.
            Repository.Game.ActionScheduler.ResetDefaultActions();

            Repository.Game.RootDB.ReduceMemory();

            Repository.Game.ActionScheduler.Reset();

            // Starts AI scheduling on the background worker and resets AISyncEvent; NextDay
            // carries on without waiting for it.
            ScheduleAIActionsAsync();

            Repository.Game.AISystem.ResetFeedbackLog();

            var commandParam = new CommandParam();
            commandParam.SetValue("GeneralTime", Repository.Game.NowDateTime);
            commandParam.Identity = "GeneralTime";
            // Sends the current time, keyed as GeneralTime, with the UpdatePhaseProductivity
            // command to the dispatcher.
            CommandDispatcher.Instance.SendCommand(null, new Telmero.Common.Commands.Command { CommandKey = CommandEnum.UpdatePhaseProductivity, Param = commandParam });

            // Fire event
            if (DayChanged != null)
            {
                DayChanged(null, EventArgs.Empty);
            }

            // At the end of the game, save progress
            EndGame();
        }

        /// <summary>
        /// Ends game
        /// </summary>
        public static void EndGame()
        {
            // Acts only when the current date equals the fixed final date built from the MonthAM
            // and DaysAM values; on any other day the method does nothing.
            if (Repository.Game.DateAndTimeSystem.CurrentDateTime.Date == DateAndTimeHelper.GetDate(MonthAM.June, DaysAM.Days28))
            {
                Repository.Game.StorySystem.StartEndStory(Repository.Game.SystemObjects.Player);
                Repository.Game.StorySystem.End();

                // Saves after the end story has run, so the saved state includes it; the save
                // first waits for the AI scheduling that NextDay started.
                DoAutoSave();

                CommandDispatcher.Instance.SendCommand(null, new Telmero.Common.Commands.Command { CommandKey = CommandEnum.PrintFinalAchievements });
            }
        }

        private static void DoAutoSave()
        {
            // Blocks until AISyncEvent is set, so the save does not start while an AI scheduling
            // pass is in progress.
            _syncEvent.WaitOne();

            var player = Repository.Game.SystemObjects.Player;
            var gEnv = new RepositoryCache.GameEnvironment();
            int i = 1;
            // Ids take the form name_yyyyMMdd_n. n starts at 1 and rises past every existing .ams
            // file in UserDataLocation, so if _1 and _2 exist the save uses _3.
            string saveGameId = String.Format("{0}_{1}_{2}", player.DisplayName, DateTime.Now.ToString("yyyyMMdd"), i);

            while (File.Exists(Path.Combine(gEnv.UserDataLocation, String.Format("{0}.ams", saveGameId))))
            {
                i++;
                saveGameId = String.Format("{0}_{1}_{2}", player.DisplayName, DateTime.Now.ToString("yyyyMMdd"), i);
            }

            var repoSerializer = new RepositorySerializer();
            repoSerializer.SaveGame(String.Format("{0}.ams", saveGameId), saveGameId, "Autosaved game.");
        }

        /// <summary>
        /// Ends game
        /// </summary>
        public static void EndGame(Character character)
        {
            // Only the player triggers the end-game check. Every character passed in, the player
            // included, is marked destroyed afterwards.
            if (character == Repository.Game.SystemObjects.Player)
            {
                EndGame();
            }
            character.IsDestroyed = true;
        }

        /// <summary>
        /// Schedules the ai actions.
        /// </summary>
        public static void ScheduleAIActions()
        {
            // Reset before the student loop and Set after it, so anyone waiting on AISyncEvent
            // blocks for the whole pass. Set still runs if an exception is thrown inside the
            // loop.
            _syncEvent.Reset();

            try
            {
                // Sets tomorrow's schedule for every Student through the AI system; this runs on
                // the worker thread when started by ScheduleAIActionsAsync.
                foreach (Student student in Repository.GetList(typeof(Student)))
                {
                    Repository.Game.AISystem.SetSchedulerAction(Repository.Game.ActionScheduler.GetDaySchedule(student,
                        Repository.Game.NowDateTime.AddDays(1)));
                }
            }
            finally
            {
                _syncEvent.Set();
            }
        }

        /// <summary>
        /// Schedule AI actions asynchronously.
        /// </summary>
        public static void ScheduleAIActionsAsync()
        {
            // If the worker is already busy, the call does nothing, and the running pass keeps the
            // event reset until it ends.
            if (!_worker.IsBusy)
            {
                // Reset before starting, so a waiter cannot slip through in the gap before DoWork
                // reaches ScheduleAIActions.
                _syncEvent.Reset();
                _worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Firsts time system update.
        /// </summary>
        public static void FirstTimeSystemUpdate()
        {
            // Runs the per-phase updates plus the action, spell and purchase systems, then pays
            // allowance to every character. Statistics are updated last so they reflect all of
            // these.
            Repository.Game.ActionSystem.Update();
            Repository.Game.AbilitySystem.Update();
            Repository.Game.SpellSystem.Update();
            Repository.Game.CharacterSystem.ControlSystem.Update();
            Repository.Game.ChargeSystem.Update();
            Repository.Game.CliqueSystem.UpdateCliques();
            Repository.Game.InformationSystem.Update();
            Repository.Game.PreventSystem.Update();
            Repository.Game.RollSystem.Update();
            Repository.Game.EffectSystem.Update();
            Repository.Game.PurchaseSystem.Update();

            // Allowance for each Character
            foreach (Character character in Repository.GetList(typeof(Character)))
            {
                Repository.Game.AllowanceSystem.AllowanceExecute(character);
            }

            Repository.Game.StatisticSystem.Update();
        }

        /// <summary>
        /// Handles the RunWorkerCompleted event of the _worker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RunWorkerCompletedEventArgs" /> instance containing the event data.</param>
        private static void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after DoWork finishes. Because DoWork catches exceptions, this handler runs
            // even when scheduling failed, and it hides the wait window that NextDay showed.
            OnActionCompleted();

            SetWaitWindow(false);
        }

        /// <summary>
        /// Handles the DoWork event of the _worker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DoWorkEventArgs" /> instance containing the event data.</param>
        private static void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Exceptions are logged and swallowed, so the worker completes normally;
                // AISyncEvent is still set by the finally block in ScheduleAIActions.
                ScheduleAIActions();
            }
            catch (Exception ex)
            {
                global::Common.ExceptionManager.Log(ex);
            }
        }

        /// <summary>
        /// Called when [action completed].
        /// </summary>
        private static void OnActionCompleted()
        {
            if (ActionCompleted != null)
            {
                ActionCompleted(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Resolves the phase.
        /// </summary>
        /// <param name="characters">The characters.</param>
        private static void ProcessPhase(IEnumerable<Character> characters)
        {
            // Systems are refreshed first, then the phase advances, and then actions run for the
            // new NowDateTime phase.
            Repository.Game.ActionSystem.Update();
            Repository.Game.AbilitySystem.Update();
            Repository.Game.SpellSystem.Update();

            Repository.Game.DateAndTimeSystem.IncreaseCurrentPhase();

            ProcessPhaseActions(Repository.Game.NowDateTime, characters);

            // Sends the show command again after each phase.
            SetWaitWindow(true);
        }

        /// <summary>
        /// Clones the and resolve action.
        /// </summary>
        /// <param name="schedulerItem">The scheduler item.</param>
        /// <returns></returns>
        private static ActionEx CloneAndResolveAction(ActionSchedulerItem schedulerItem)
        {
            ActionEx actionWrapper = schedulerItem.Action;

            // For a spell-use action, the scheduler item's phemes are copied into the spell
            // wrapper before cloning, so the clone carries them. The list is cleared first so
            // earlier calls do not stack entries.
            if (actionWrapper is SpecialActionUseAbilitySpellEx)
            {
                SpecialActionUseAbilitySpellEx actionUseAbilitySpell = (SpecialActionUseAbilitySpellEx)actionWrapper;

                if (actionUseAbilitySpell.UseEntityWrapper is SpellEx)
                {
                    SpellEx spell = (SpellEx)actionUseAbilitySpell.UseEntityWrapper;
                    spell.AdditionalPhemes.Clear();
                    spell.AdditionalPhemes.AddRange(schedulerItem.AdditionalPhemes);
                }
            }

            ActionEx clonedWrapper = ActionHelper.CloneActionEx(actionWrapper);

            if (clonedWrapper != null)
            {
                // Only the clone is resolved; a null clone is returned as it is.
                clonedWrapper.Resolve();
            }

            return clonedWrapper;
        }

        private static void SetEntitiesFeedback(IEnumerable<PersistEntity> beforeEntities, IEnumerable<PersistEntity> afterEntities)
        {
            // Set differences use PersistEntity equality and also drop duplicates. Example: before
            // {A, B} and after {B, C} give gained [C] and lost [A].
            List<Guid> gainedEntities = afterEntities.Except(beforeEntities).Select(entity => entity.Guid).ToList();
            List<Guid> lostEntities = beforeEntities.Except(afterEntities).Select(entity => entity.Guid).ToList();

            // No record is created when nothing was gained or lost.
            if (gainedEntities.Count > 0 || lostEntities.Count > 0)
            {
                FeedbackRecord feedbackRecord = FeedbackRecordFactory.GetGainedLostFeedbackRecord(gainedEntities, lostEntities);
                Repository.Game.FeedbackSystem.SetSystemFeedbackToSecondSection(feedbackRecord);
            }
        }

        /// <summary>
        /// gets the list of all characters and it sorts by initiative..
        /// </summary>
        /// <returns></returns>
        private static List<Character> GetSortedCharacters()
        {
            var characters = Repository.GetList<Character>();

            foreach (var character in characters)
            {
                // Initiative is RandomGenerator.Next(100) plus Luck, so Luck counts both here and
                // as the comparer's first tie-breaker.
                var luckValue = Repository.Game.StatisticSystem.GetEntityValue(character, Statistic.StatisticKey.Luck);

                character.Initiative = RandomGenerator.Next(100) + luckValue;
            }

            // Sorted in place with the comparer, lower initiative first.
            characters.Sort(new CharacterInitiativeComparer());
            return characters;
        }

        /// <summary>
        /// Processes the phase actions.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <param name="characters">The characters.</param>
        private static void ProcessPhaseActions(GeneralTime dateTime, IEnumerable<Character> characters)
        {
            Repository.Game.InventorySystem.Update();

            // Actions run before duels, phase updates and statistics, so those see the results of
            // this phase's actions.
            ExecuteActions(dateTime, characters);

            StartAttendedDuels();
            PhaseSystemUpdate();

            // Must be after all system update!!
            Repository.Game.StatisticSystem.Update();
        }

        private static void StartAttendedDuels()
        {
            // Every duel attended at the current time is started as combat.
            List<Telmero.CombatAndDuel.Duel> attendedDuels = Repository.Game.DuelSystem.GetAttendedDuels(Repository.Game.NowDateTime);

            foreach (Telmero.CombatAndDuel.Duel duel in attendedDuels)
            {
                Repository.Game.DuelSystem.StartCombat(duel);
            }
        }

        private static void ExecuteActions(GeneralTime dateTime, IEnumerable<Character> characters)
        {
            ActionScheduleDay schedule;
            ActionSchedulerItem schedulerItem;
            Telmero.Storage.ExecutionContext context;

            foreach (Character character in characters)
            {
                // Takes each character's schedule for the date and the slot for the current phase;
                // an empty slot is skipped.
                schedule = Repository.Game.ActionScheduler.GetDaySchedule(character, dateTime.Date.GetGeneralTime());
                schedulerItem = schedule.GetSchedulerItem(dateTime.Phase);

                if (schedulerItem.Action != null)
                {
                    if (schedulerItem.Action is SpecialActionUseAbilitySpellEx)
                    {
                        // For ability or spell use, the duration comes from the used entity's
                        // ActionEntity; other actions use their own action's duration. Both start
                        // at the current timer time.
                        PrerequisiteWrapperBase entityWrapper = ((SpecialActionUseAbilitySpellEx)schedulerItem.Action).UseEntityWrapper;

                        context = Telmero.Storage.ExecutionContext.Create(character, schedulerItem.Action,
                            DurationCondition.Create(entityWrapper.ActionEntity.Duration, Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime));
                    }
                    else
                    {
                        context = Telmero.Storage.ExecutionContext.Create(character, schedulerItem.Action,
                            DurationCondition.Create(schedulerItem.Action.Action.Duration, Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime));
                    }

                    Repository.Game.ActionSystem.Execute(context);
                }
            }
        }

        /// <summary>
        /// Resolves the random events.
        /// </summary>
        /// <param name="player">The player.</param>
        private static void ResolveRandomEvents(Player player)
        {
            // An ill player gets no random event.
            if (player.IsIll)
                return;

            EntityStatistic playerStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(player);

            int luckValue = playerStatistic.GetValue(Statistic.StatisticKey.Luck);
            int randomEventValue = playerStatistic.GetValue(Statistic.StatisticKey.RandomEventChance);

            // The threshold is 49 plus Luck plus RandomEventChance; when ChanceMoreOrEqualRealized
            // returns true, the day has no random event. Example: Luck 5 and RandomEventChance 10
            // give 64.
            if (ChanceGenerator.ChanceMoreOrEqualRealized(49 + luckValue + randomEventValue))
                return;

            Story story = Repository.Game.StorySystem.GetStoryEvent();

            if (story != null)
            {
                // A story that is found is started and ended at once.
                Repository.Game.StorySystem.StartStory(player, story);
                Repository.Game.StorySystem.End();
            }
        }

        /// <summary>
        /// Phases the system update.
        /// </summary>
        private static void PhaseSystemUpdate()
        {
            // Per-phase updates. Unlike FirstTimeSystemUpdate this leaves out the action, spell
            // and purchase systems; ProcessPhase and DailySystemUpdate cover those.
            Repository.Game.AbilitySystem.Update();
            Repository.Game.CharacterSystem.ControlSystem.Update();
            Repository.Game.ChargeSystem.Update();
            Repository.Game.CliqueSystem.UpdateCliques();
            Repository.Game.InformationSystem.Update();
            Repository.Game.PreventSystem.Update();
            Repository.Game.RollSystem.Update();
            Repository.Game.EffectSystem.Update();
        }

        /// <summary>
        /// Dailies the system update.
        /// </summary>
        /// <param name="characters">The characters.</param>
        private static void DailySystemUpdate(IEnumerable<Character> characters)
        {
            // Emotion and stress checks come first, then class absence, cliques, competition
            // rewards, inventory, illegal items, purchases, reprimands, and allowance per
            // character.
            CheckEmotionalStates();
            CheckStressStatus();

            CheckClazzAbsence(characters);

            Repository.Game.CliqueSystem.UpdateInfighting();
            Repository.Game.CliqueSystem.UpdateCliques();
            Repository.Game.CompeteSystem.ApplyReward();

            // Inventory
            Repository.Game.InventorySystem.Update();

            // Illegals
            Repository.Game.InventorySystem.IllegalSystem.Update();

            // Purchases
            Repository.Game.PurchaseSystem.Update();

            // Reprimands
            Repository.Game.ReprimandSystem.Update();

            // Allowance
            foreach (Character character in characters)
            {
                Repository.Game.AllowanceSystem.AllowanceExecute(character);
            }
        }

        private static void CheckClazzAbsence(IEnumerable<Character> characters)
        {
            ActionScheduleDay schedule;

            foreach (Character character in characters)
            {
                schedule = Repository.Game.ActionScheduler.GetDaySchedule(character, Repository.Game.NowDateTime);
                // On a workday, an absence is recorded when the morning slot is empty or holds
                // anything other than attending class, an exam, court or a hall session.
                if (schedule.Date.IsWorkday() &&
                  (schedule.MorningAction.Action == null ||
                  (schedule.MorningAction.Action.Action != Repository.Game.ActionSystem.SpecialAttendClass &&
                  schedule.MorningAction.Action.Action != Repository.Game.ActionSystem.SpecialExam &&
                  schedule.MorningAction.Action.Action != Repository.Game.ActionSystem.SpecialCourt &&
                  schedule.MorningAction.Action.Action != Repository.Game.ActionSystem.SpecialHallSession)))
                {
                    Repository.Game.ClazzSystem.MakeAbsence(character);
                }
            }
        }

        /// <summary>
        /// Emotionals the states update.
        /// </summary>
        private static void CheckEmotionalStates()
        {
            // States are entered before states are exited.
            Repository.Game.EmotionSystem.EnterEmotionalStates();
            Repository.Game.EmotionSystem.ExitEmotionalStates();
        }

        /// <summary>
        /// Stresses the status.
        /// </summary>
        private static void CheckStressStatus()
        {
            // Illness status is updated before player stress and familiar illness recovery.
            Repository.Game.StressSystem.UpdateIllnessStatus();
            Repository.Game.StressSystem.UpdatePlayerStress();
            Repository.Game.FamiliarSystem.IllnessRecovery();
        }

        /// <summary>
        /// Sets the wait window to proper state.
        /// </summary>
        /// <param name="show">if set to <c>true</c> [show].</param>
        private static void SetWaitWindow(bool show)
        {
            // Sends ShowWaitingWindow with ShowWaitWindow set to the requested state and a null
            // sender.
            var command = new Telmero.Common.Commands.Command(CommandEnum.ShowWaitingWindow, new CommandParam());
            ((CommandParam)command.Param).SetValue("ShowWaitWindow", show);
            CommandDispatcher.Instance.SendCommand(null, command);
        }
    }
}
