/*
 * Runs the story flow for the player or the player's familiar: it decides which stories may start,
 * then plays one by repeatedly offering exits and investigations through StoryStep commands until
 * one resolves it. StartStory checks the general pool, pending continuances or a force flag,
 * resolves the story's actors, and hands off to StartStoryEx. StartStoryEx calls StartExit and
 * StartInvestigation, which may recurse into complications and immediate continuances. Throughout,
 * _currentStory and _initiator name the step being played and are saved and restored around each
 * nested step. The class also builds actor display text by reflecting over EditorUsageAttribute
 * properties, and saves its dictionaries in a fixed order that LoadFromStream reads back in the
 * same sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Telmero.Common.Commands;
using Telmero.DateAndTime;
using Telmero.Statistic;
using Telmero.Story;
using Telmero.Storage;
using ContentModel;
using global::Common;
using global::Storage;

namespace Telmero.GameSystems
{
    using Story = ContentModel.Story;
    using Roll = ContentModel.Roll;

    /// <summary>
    /// Per-game story state: which stories are still available, which are scheduled as
    /// continuances, which investigations have succeeded, and how each story's actors were
    /// resolved.
    /// </summary>
    [Serializable]
    public class StorySystem : BaseSystem
    {
        /// <summary>
        /// Returns the live dictionary, not a copy. Each adventure maps to the chain of adventures
        /// that led to it, nearest first, as built in GetImmediateStories.
        /// </summary>
        public Dictionary<Adventure, List<Adventure>> AdventureStack { get { return _adventureStack; } }

        /// <summary>
        /// True while a step is being played. StartStoryEx and its helpers restore the previous
        /// value when they return, and End clears it outright.
        /// </summary>
        public bool IsStory { get { return (_currentStory != null); } }

        /// <summary>
        /// Builds the pool of freely startable adventures. The first pass must run before the
        /// second: it marks every adventure that some Continuance points at, so the second pass
        /// keeps those adventures out of _generalStories. They can then only be reached through a
        /// scheduled continuance or a forced start.
        /// </summary>
        public override void Initialize()
        {
            foreach (Continuance continuance in Repository.GetList<Continuance>(null))
            {
                if (continuance.Adventure != null)
                {
                    continuance.Adventure.IsContinuance = true;
                }
            }

            foreach (Adventure adventure in Repository.GetList<Adventure>(null))
            {
                if (adventure.IsContinuance == false)
                {
                    _generalStories.Add(adventure);
                }
            }
        }

        /// <summary>
        /// Clears the current story and initiator in one step, whatever nesting is in progress.
        /// Resolved actors, continuances and the investigation record are left as they are.
        /// </summary>
        public void End()
        {
            _currentStory = null;
            _initiator = null;
        }

        public bool IsActorInStory(PersonalizedActor initiator)
        {
            // True only for the actor recorded as _initiator while a story is current.
            return (GetCurrentStory(initiator) != null);
        }

        public Story GetCurrentStory(PersonalizedActor initiator)
        {
            // _initiator is set only while StartAdventure or StartEvent is running. At any other
            // time, any non-null actor gets null here.
            if (initiator != _initiator)
            {
                return null;
            }

            return _currentStory;
        }

        /// <summary>
        /// Non-forced start: the story must be in the general pool or be a pending continuance.
        /// </summary>
        public SystemExecutionResult StartStory(PersonalizedActor initiator, Story story)
        {
            return StartStory(initiator, story, false);
        }

        /// <summary>
        /// Starts a story and reports only success or failure. A story counts as allowed if it is
        /// in _generalStories, if it is an adventure with a pending continuance, or if force is
        /// true. Court and end stories reach this method only through the forced path. Outcomes of
        /// Success or Sacrifice count as success and remove the story from the general pool. A
        /// Failure outcome leaves the story in the pool, so it can be offered again.
        /// </summary>
        public SystemExecutionResult StartStory(PersonalizedActor initiator, Story story, bool force)
        {
            var sacrifice = story as Adventure;
            bool isContinuance = false;

            if (sacrifice != null)
            {
                // Only adventures can be pending continuances, so any other story type keeps
                // isContinuance false.
                isContinuance = _continuances.ContainsKey(sacrifice);
            }

            if (!force && !_generalStories.Contains(story) && !isContinuance)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Drops any earlier actor mapping so that ResolveStoryActors below builds a fresh one.
            // This runs before the null and initiator checks, so a start that is refused
            // afterwards still loses the old mapping.
            if (_storyActors.ContainsKey(story))
            {
                _storyActors.Remove(story);
            }

            if ((initiator == null) || (story == null))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Only the player may start ordinary stories, and only the player's familiar may start
            // familiar stories. Any other pairing falls through to failure without playing
            // anything.
            if ((initiator == Repository.Game.SystemObjects.Player && story.FamiliarStory == false) ||
                (initiator == Repository.Game.SystemObjects.Player.Familiar && story.FamiliarStory == true))
            {
                // Actors must be resolved before play starts, because actor text and slave lookups
                // during the run read _storyActors.
                ResolveStoryActors(story);

                var storyResult = StoryResult.Default;
                var complication = story as Complication;

                // A Complication whose IsComplication flag is false is played as an event. Other
                // stories take the adventure branch only if they are Adventures; for anything else
                // storyResult stays Default, which counts as failure below.
                if ((complication != null) && (complication.IsComplication == false))
                {
                    storyResult = StartEvent(initiator, complication);
                }
                else if (story is Adventure)
                {
                    // A pending continuance is used up once it is started, so it no longer appears
                    // in GetPossibleStoriesForCurrentDate.
                    if (_continuances.ContainsKey((Adventure) story))
                    {
                        _continuances.Remove((Adventure) story);
                    }

                    storyResult = StartAdventure(initiator, (Adventure) story);
                }

                // Sacrifice counts as success here, because the exit was still passed through a
                // clique member.
                if ((storyResult == StoryResult.Success) || (storyResult == StoryResult.Sacrifice))
                {
                    if (_generalStories.Contains(story))
                    {
                        _generalStories.Remove(story);
                    }

                    return SystemExecutionResult.Success;
                }
            }

            return SystemExecutionResult.DefaultFailure;
        }

        public SystemExecutionResult StartCourtSuccessStory()
        {
            // The court outcome stories are built on demand and are never in _generalStories, so
            // force is needed to get them past the pool check.
            return StartStory(Repository.Game.SystemObjects.Player, GetCourtSuccessStory(), true);
        }

        public SystemExecutionResult StartCourtFailureStory()
        {
            return StartStory(Repository.Game.SystemObjects.Player, GetCourtFailureStory(), true);
        }

        /// <summary>
        /// Requires a Player initiator and an Adventure marked as the court type; if either is
        /// missing the call fails without touching state.
        /// </summary>
        public SystemExecutionResult StartCourtStory(PersonalizedActor initiator)
        {
            Story story = GetCourtStory();
            if ((initiator is Player == false) ||
                (story == null))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Forced, so the court adventure does not have to be in the general pool.
            return StartStory(initiator, story, true);
        }

        public SystemExecutionResult StartEndStory(PersonalizedActor initiator)
        {
            Story story = GetEndStory();
            if ((initiator is Player == false) ||
                (story == null))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            return StartStory(initiator, story, true);
        }

        public SystemExecutionResult StartInitiateStory(PersonalizedActor initiator)
        {
            // Unlike the court and end stories, this start is not forced, so the initiate
            // adventure must still be in _generalStories. After one successful run it has been
            // removed and cannot start again.
            Story story = GetInitiateStory();
            if ((initiator is Player == false) ||
                (story == null))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            return StartStory(initiator, story);
        }

        /// <summary>
        /// Narrows the current candidates to plain adventures. Complications are excluded even
        /// though they pass the Adventure type check.
        /// </summary>
        public List<Adventure> GetPossibleAdventuresForCurrentDate(PersonalizedActor initiator)
        {
            var list = new List<Adventure>();
            var possibleStories = GetPossibleStoriesForCurrentDate(initiator);

            for (int i = 0; i < possibleStories.Count; i++)
            {
                if ((possibleStories[i] is Complication == false) && 
                    (possibleStories[i] is Adventure))
                {
                    list.Add((Adventure) possibleStories[i]);
                }
            }

            return list;
        }

        /// <summary>
        /// Collects the startable stories for the current date. These are general stories whose
        /// prerequisite the initiator meets, plus continuances whose start date has been reached
        /// and whose prerequisite passes. Continuances past their end date are removed from
        /// _continuances as a side effect.
        /// </summary>
        public List<Story> GetPossibleStoriesForCurrentDate(PersonalizedActor initiator)
        {
            var list = new List<Story>();
            foreach (Story story in _generalStories)
            {
                if (Repository.Game.PrerequisiteSystem.CheckPrerequisite(initiator, story.Prerequisite))
                {
                    list.Add(story);
                }
            }

            // Expired continuances are collected first so the dictionary is not modified while enumerating it.
            var removeAdventureList = new List<Adventure>();
            foreach (var pair in _continuances)
            {
                // An expired entry is queued for removal. There is no continue after this check,
                // so in this one call the entry can still be listed if its start date has passed
                // and its prerequisite holds.
                if (pair.Value.EndDate < Repository.Game.DateAndTimeSystem.CurrentDateTime)
                {
                    removeAdventureList.Add(pair.Key);
                }

                // A continuance whose window has not opened yet is skipped but kept for later
                // calls.
                if (pair.Value.StartDate > Repository.Game.DateAndTimeSystem.CurrentDateTime)
                {
                    continue;
                }

                if (Repository.Game.PrerequisiteSystem.CheckPrerequisite(initiator, pair.Key.Prerequisite))
                {
                    list.Add(pair.Key);
                }
            }

            foreach (Adventure removeAdventure in removeAdventureList)
            {
                _continuances.Remove(removeAdventure);
            }

            return list;
        }

        /// <summary>
        /// Sacrifice is offered only when the current initiator is a character in a clique and the
        /// chosen option is a real Exit, not an Investigation. Complications flagged IsComplication
        /// and plain adventures qualify. Events, meaning complications with the flag off, do not.
        /// </summary>
        public bool CanSacrifyForExit(Story story, Story exit)
        {
            if ((_initiator is Character) && 
                (((Character) _initiator).Clique != null) && 
                (exit is Exit))
            {
                var complication = story as Complication;
                if ((complication != null) && (complication.IsComplication))
                {
                    return true;
                }

                if (complication == null && (story is Adventure))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rates an exit by its hardest roll: it keeps the smallest ExitDifficult value across all
        /// rolls. A null exit, or an exit with no rolls, stays Automatic. pfGetSkillLevel is passed
        /// through to GetRollDifficult and may be null.
        /// </summary>
        public ExitDifficult GetExitDifficult(IStoryExit exit, GetSkillLevel pfGetSkillLevel)
        {
            ExitDifficult difficult = ExitDifficult.Automatic;

            if (exit != null)
            {
                ExitDifficult rollDifficult;
                foreach (Roll roll in exit.Rolls)
                {
                    rollDifficult = GetRollDifficult(roll, pfGetSkillLevel);
                    if (difficult > rollDifficult)
                    {
                        difficult = rollDifficult;
                    }
                }
            }

            return difficult;
        }

        /// <summary>
        /// Investigations and exits keep their actors on the owning adventure, so they are
        /// redirected there. Actors are resolved lazily the first time the adventure is asked
        /// about.
        /// </summary>
        public PersistEntity GetResolvedActor(Story story, StoryActor actor)
        {
            Story resolvedStory = story;
            if (story is IStoryExit)
            {
                resolvedStory = ((IStoryExit) story).Adventure;
            }

            if (!IsStoryActorsResolved(resolvedStory))
            {
                ResolveStoryActors(resolvedStory);
            }

            return GetStoryResolvedActor(resolvedStory, actor);
        }

        /// <summary>
        /// Throws when the link or its actor is missing. Manual links join chosen properties,
        /// Random links pick one property at random, and any other link type gets a fixed
        /// placeholder string.
        /// </summary>
        public string GetActorText(Story story, StoryActorLink actorLink)
        {
            if ((actorLink == null) || (actorLink.Actor == null))
            {
                throw new ArgumentNullException("actorLink");
            }

            PersistEntity resolvedActor = GetResolvedActor(story, actorLink.Actor);

            if (actorLink.LinkType == StoryActorLinkType.Manual)
            {
                return GetManualText(resolvedActor, actorLink);
            }
            
            if (actorLink.LinkType == StoryActorLinkType.Random)
            {
                return GetRandomText(resolvedActor, actorLink);
            }

            return "Unknown actor";
        }

        /// <summary>
        /// Write order: resolved actors, investigated pairs, continuances, general pool, current
        /// story, initiator, continuance counter, played events, then the adventure stack.
        /// LoadFromStream and LoadFromStreamMore read in exactly this order. The court outcome
        /// stories are not written, so after a load they are rebuilt on demand by their getters.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            // Each story's actor map is written as a count followed by key/value pairs, so the
            // reader knows how many entries to read back.
            PersistEntitySerializer.WriteInt32(_storyActors.Count, stream);
            foreach (KeyValuePair<Story, Dictionary<StoryActor, PersistEntity>> pair in _storyActors)
            {
                PersistEntitySerializer.WritePersistEntity(pair.Key, stream);
                PersistEntitySerializer.WriteInt32(pair.Value.Count, stream);
                foreach( KeyValuePair<StoryActor, PersistEntity> pair2 in pair.Value)
                {
                    PersistEntitySerializer.WritePersistEntity(pair2.Key, stream);
                    PersistEntitySerializer.WritePersistEntity(pair2.Value, stream);
                }
            }

            PersistEntitySerializer.WriteInt32(_investigatedStories.Count, stream);
            foreach (KeyValuePair<TwoObjectKey, bool> pair in _investigatedStories)
            {
                PersistEntitySerializer.WritePersistEntity(pair.Key, stream);
                PersistEntitySerializer.WriteBoolean(pair.Value, stream);
            }
            
            PersistEntitySerializer.WriteDictionary(_continuances, stream);
            
            PersistEntitySerializer.WritePersistEntityList(_generalStories, stream);

            PersistEntitySerializer.WritePersistEntity(_currentStory, stream);
            
            PersistEntitySerializer.WritePersistEntity(_initiator, stream);

            PersistEntitySerializer.WriteInt32(_storyContinuanceCount, stream);

            PersistEntitySerializer.WriteGuidList(_playedEvents, stream);

            // The adventure stack is the last section of the stream. It is read back separately in
            // LoadFromStreamMore.
            PersistEntitySerializer.WriteInt32(_adventureStack.Count, stream);
            foreach (var pair in _adventureStack)
            {
                PersistEntitySerializer.WritePersistEntity(pair.Key, stream);
                PersistEntitySerializer.WritePersistEntityList(pair.Value, stream);
            }
        }

        /// <summary>
        /// Rebuilds state from a stream written by SaveToStream. The dictionaries are cleared first
        /// so that entries from the previous game do not survive; the two lists are replaced
        /// outright.
        /// </summary>
        public override void LoadFromStream(Stream stream)
        {
            _storyActors.Clear();

            int count = PersistEntitySerializer.ReadInt32(stream);
            for (int i = 0; i < count; i++)
            {
                var storyTree = PersistEntitySerializer.ReadPersistEntity<Story>(stream);
                var storyActors = new Dictionary<StoryActor, PersistEntity>();
                // The inner dictionary is stored before it is filled, so it becomes visible as
                // soon as its entries are read.
                _storyActors[storyTree] = storyActors;

                int actorCount = PersistEntitySerializer.ReadInt32(stream);
                for(int j = 0; j < actorCount; j++)
                {
                    var key = PersistEntitySerializer.ReadPersistEntity<StoryActor>(stream);
                    var actor = PersistEntitySerializer.ReadPersistEntity<PersistEntity>(stream);
                    storyActors[key] = actor;
                }
            }

            _investigatedStories.Clear();

            int investigatedCount = PersistEntitySerializer.ReadInt32(stream);
            for (int i = 0; i < investigatedCount; i++)
            {
                var key = PersistEntitySerializer.ReadPersistEntity<TwoObjectKey>(stream);
                var isInvestigated = PersistEntitySerializer.ReadBoolean(stream);
                _investigatedStories[key] = isInvestigated;
            }

            PersistEntitySerializer.ReadDictionary(_continuances, stream);

            _generalStories = PersistEntitySerializer.ReadPersistEntityList<Story>(stream);
            _currentStory = PersistEntitySerializer.ReadPersistEntity<Story>(stream);
            _initiator = PersistEntitySerializer.ReadPersistEntity<PersonalizedActor>(stream);
            _storyContinuanceCount = PersistEntitySerializer.ReadInt32(stream);
            _playedEvents = PersistEntitySerializer.ReadGuidList(stream);

            // Reads the trailing adventure-stack section, which is gated on the game logic
            // version.
            LoadFromStreamMore(stream);
        }

        /// <summary>
        /// Grades a single roll for sorting exits. An ImaginaryBase roll compares its own Power
        /// with its Threshold. A PersonalSkill roll compares the initiator's skill level and
        /// attribute against the Threshold. Any other roll type, or a case that no check catches,
        /// gives Automatic. The PersonalSkill path reads _initiator, so its result depends on a
        /// story being in progress.
        /// </summary>
        private ExitDifficult GetRollDifficult(Roll roll, GetSkillLevel pfGetSkillLevel)
        {
            if (roll.RollType == RollType.ImaginaryBase)
            {
                // Fixed-power roll: it either beats the threshold (Trivial) or it does not
                // (Impossible). The two conditions together cover every pair of values.
                if (roll.Power > roll.Threshold)
                {
                    return ExitDifficult.Trivial;
                }

                if (roll.Power <= roll.Threshold)
                {
                    return ExitDifficult.Impossible;
                }
            }
            else if (roll.RollType == RollType.PersonalSkill)
            {
                // A personal-skill roll with no initiator or skill defined cannot be graded, so it
                // is treated as Impossible.
                if (roll.Initiator == null || roll.Initiator.Skill == null)
                {
                    return ExitDifficult.Impossible;
                }

                EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(_initiator);
                StatisticKey attributeStatisticKey = StatisticKeyHelper.GetAttributeStatisticKey(roll.Initiator.Attribute);
                int attributeValue = entityStatistic.GetValue(attributeStatisticKey);

                int skillLevel = 0;
                Skill skill = roll.Initiator.Skill;
                // Without a custom lookup, the initiator's own skill level from SkillSystem is
                // used.
                if (pfGetSkillLevel == null)
                {
                    skillLevel = Repository.Game.SkillSystem.GetActorSkillLevel(_initiator, skill);
                }
                else
                {
                    skillLevel = pfGetSkillLevel(_initiator, skill);
                }

                // The checks run in order and the first match wins. Example with attribute 3,
                // skill 5: at threshold 12, 5+6=11<12 gives Impossible. At threshold 10, 11 is not
                // below 10 but 5+3=8<10 gives Hard. At threshold 8 the sum is equal, giving
                // Normal. At threshold 5, 5+1=6>5 gives Trivial. At threshold 6, 6>6 fails but 8>6
                // gives Easy.
                if ((skillLevel + attributeValue * 2) < roll.Threshold)
                {
                    return ExitDifficult.Impossible;
                }

                if ((skillLevel + attributeValue) < roll.Threshold)
                {
                    return ExitDifficult.Hard;
                }

                if ((skillLevel + attributeValue) == roll.Threshold)
                {
                    return ExitDifficult.Normal;
                }

                if ((skillLevel + 1) > roll.Threshold)
                {
                    return ExitDifficult.Trivial;
                }

                if ((skillLevel + attributeValue) > roll.Threshold)
                {
                    return ExitDifficult.Easy;
                }
            }

            return ExitDifficult.Automatic;
        }
 
        /// <summary>
        /// Records the initiator only for the duration of the run, so rolls and effects inside it
        /// have an actor. It is cleared to null afterwards, whatever the result.
        /// </summary>
        private StoryResult StartAdventure(PersonalizedActor initiator, Adventure adventure)
        {
            _initiator = initiator;
            var result = StartStoryEx(adventure);
            _initiator = null;

            return result;
        }

        /// <summary>
        /// Same wrapper as StartAdventure, used for events, meaning complications whose
        /// IsComplication flag is false.
        /// </summary>
        private StoryResult StartEvent(PersonalizedActor initiator, Complication eventStory)
        {
            _initiator = initiator;
            var result = StartStoryEx(eventStory);
            _initiator = null;

            return result;
        } 

        /// <summary>
        /// Core play loop for any story step. On each pass it recomputes the available exits, drops
        /// the ones already tried in this run, and lets command handlers choose one. An
        /// Investigation leaves the result at Default, so the loop continues. An Exit produces the
        /// loop's result. A null choice gives Failure. _currentStory is restored at the end, so
        /// nested steps return to their caller's story.
        /// </summary>
        private StoryResult StartStoryEx(Story story)
        {
            Story prevCurrentStory = _currentStory;
            _currentStory = story;
            List<IStoryExit> possibilityExits;
            var excludeFromProbationExits = new List<IStoryExit>();
            var storyResult = StoryResult.Default;
            while (storyResult == StoryResult.Default)
            {
                possibilityExits = GetPossibleExits(story);
                // Each exit or investigation is offered at most once per run;
                // excludeFromProbationExits collects every one that has been picked.
                possibilityExits = possibilityExits.Except(excludeFromProbationExits).ToList();

                // With nothing left to offer, SelectExit is still called with the empty list so
                // handlers receive a final StoryStep. The story then ends as Success and that
                // selection is ignored.
                if (possibilityExits.Count == 0)
                {
                    Character sacrificedCharacter;
                    SelectExit(story, possibilityExits, out sacrificedCharacter);
                    storyResult = StoryResult.Success;
                    break;
                }

                Character sacrifyCharacter; 
                var exit = SelectExit(story, possibilityExits, out sacrifyCharacter);
                if (exit != null)
                {
                    excludeFromProbationExits.Add(exit);
                }

                // Only an Exit ends the loop, unless StartExit returns Default. Investigations
                // just change state and let the player pick again.
                if (exit is Exit)
                {
                    storyResult = StartExit((Exit) exit, sacrifyCharacter);
                }
                else if (exit is Investigation)
                {
                    StartInvestigation((Investigation) exit);
                }

                if (exit == null)
                {
                    storyResult = StoryResult.Failure;
                }
            }

            _currentStory = prevCurrentStory;

            return storyResult;
        }

        /// <summary>
        /// Plays one investigation as the current step, using the enclosing story as context for
        /// the roll and the investigated record. It then broadcasts the result in a StoryStep
        /// command.
        /// </summary>
        private void StartInvestigation(Story investigation)
        {
            Story prevCurrentStory = _currentStory;
            _currentStory = investigation;
            // prevCurrentStory is the story being investigated. It picks the roll rules and
            // becomes the first half of the investigated key.
            StoryResult investigationResult = ExecuteInvestigation((Investigation) investigation, prevCurrentStory);
            
            var param = new CommandParam();
            param.SetValue("Story", investigation);
            param.SetValue("StoryResult", investigationResult);
            CommandDispatcher.Instance.SendCommand(null, new Command(CommandEnum.StoryStep, param), true);

            _currentStory = prevCurrentStory;
        }

        /// <summary>
        /// Resolves a chosen exit along one of three paths. A sacrifice skips the roll. With
        /// complications, the exit is announced, one random complication is played first, and the
        /// exit is only executed if that complication ends in Success or Sacrifice. Otherwise the
        /// exit is executed directly. The outcome is broadcast, and then any immediate continuances
        /// are played in order.
        /// </summary>
        private StoryResult StartExit(Story exit, Character sacrificedCharacter)
        {
            Story prevCurrentStory = _currentStory;
            _currentStory = exit;

            List<Complication> complications = GetComplications((Exit) exit);
            StoryResult exitResult;
            StoryExitResult storyExitResult = null;

            // With a sacrificed character the roll is skipped entirely. ExecuteExit decides
            // whether the sacrifice applies.
            if (sacrificedCharacter != null)
            {
                storyExitResult = ExecuteExit((Exit) exit, sacrificedCharacter, prevCurrentStory);
                exitResult = storyExitResult.StoryResult;
            }
            else if (complications.Count > 0)
            {
                var param = new CommandParam();
                param.SetValue("Story", exit);
                param.SetValue("StoryResult", StoryResult.Default);
                CommandDispatcher.Instance.SendCommand(null, new Command(CommandEnum.StoryStep, param), true);

                // If the complication fails, storyExitResult stays null. The exit's own effects
                // are then not applied and no immediate continuances start.
                exitResult = StartComplication(RootDB.GetRandomObject(complications) as Complication);

                if ((exitResult == StoryResult.Success) ||
                    (exitResult == StoryResult.Sacrifice))
                {
                    storyExitResult = ExecuteExit((Exit) exit, null, prevCurrentStory);
                    exitResult = storyExitResult.StoryResult;
                }
            }
            else
            {
                storyExitResult = ExecuteExit((Exit) exit, null, prevCurrentStory);
                exitResult = storyExitResult.StoryResult;
            }

            // The broadcast includes the sacrificed character, which may be null, so handlers can
            // show who was given up.
            var commandParam = new CommandParam();
            commandParam.SetValue("Story", exit);
            commandParam.SetValue("StoryResult", exitResult);
            commandParam.SetValue("StorySacrifice", sacrificedCharacter);

            CommandDispatcher.Instance.SendCommand(null, new Command(CommandEnum.StoryStep, commandParam), true);

            // Immediate continuances start only after the exit result has been broadcast. Their
            // results are not used, and _currentStory is still the exit while they run.
            if (storyExitResult != null)
            {
                foreach (Story immediateCountinance in storyExitResult.ImmediateContinuance)
                {
                    if (immediateCountinance != null)
                    {
                        StartContinuance(immediateCountinance);
                    }
                }
            }

            _currentStory = prevCurrentStory;

            return exitResult;
        }

        /// <summary>
        /// Plays a complication as a nested story with the same loop as any other step, then
        /// applies the complication's effects according to the result.
        /// </summary>
        private StoryResult StartComplication(Story complication)
        {
            StoryResult exitResult = StartStoryEx(complication);

            if ((exitResult == StoryResult.Sacrifice) ||
                (exitResult == StoryResult.Success))
            {
                ApplyEffects(((Complication) complication).Benefits);
            }
            else if (exitResult == StoryResult.Failure)
            {
                ApplyEffects(((Complication) complication).Benefits);
            }

            return exitResult;
        }

        private StoryResult StartContinuance(Story continuence)
        {
            return StartStoryEx(continuence);
        }

        /// <summary>
        /// Asks command handlers for a choice. They receive the story, the candidate exits and an
        /// empty sacrifice slot. After SendCommand returns, the chosen exit and optional sacrificed
        /// character are read back from the same param object. The chosen exit is removed from the
        /// passed list. A missing or wrongly typed selection returns null, which the caller treats
        /// as Failure.
        /// </summary>
        private IStoryExit SelectExit(Story story, List<IStoryExit> exits, out Character sacrificedCharacter)
        {
            var param = new CommandParam();
            param.SetValue("Story", story);
            param.SetValue("StoryResult", StoryResult.Default);
            param.SetValue("StoryExits", exits);
            param.SetValue("StorySacrifice", null);

            CommandDispatcher.Instance.SendCommand(null, new Command(CommandEnum.StoryStep, param), true);

            sacrificedCharacter = param.GetValue("StorySacrifice") as Character;
            var selectedExit = param.GetValue("StorySelectedExit") as IStoryExit;

            if (selectedExit != null)
            {
                exits.Remove(selectedExit);
            }
            
            return selectedExit;
        }

        /// <summary>
        /// After a failed roll, the player is informed of each skill that a skill-based roll used.
        /// A parent skill is replaced by one of its children chosen at random, and it is skipped if
        /// that yields nothing. Rolls of other types, or rolls without an initiator or skill,
        /// inform nothing.
        /// </summary>
        private void InformRollSkill(IList<Roll> rolls)
        {
            Player player = (Player) Repository.Game.SystemObjects.Player;
            DeusExMachina dem = Repository.Game.SystemObjects.DeusExMachina;
            foreach (Roll roll in rolls)
            {
                if ((roll.RollType == RollType.EntitySkill) ||
                    (roll.RollType == RollType.PersonalSkill))
                {
                    if ((roll.Initiator != null) && (roll.Initiator.Skill != null))
                    {
                        Skill skill = roll.Initiator.Skill;
                        if (skill.IsParent)
                        {
                            skill = RootDB.GetRandomObject(skill.ChildSkills) as Skill;
                        }

                        if (skill != null)
                        {
                            Repository.Game.InformationSystem.Inform(dem, player, skill);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rolls the investigation using the rules of the enclosing story. On success it applies
        /// benefits and records the (story, investigation) pair, and GetPossibleExits then hides
        /// that investigation for the story. On failure it informs the player of the skills
        /// involved and applies drawbacks, and the investigation stays available.
        /// </summary>
        private StoryResult ExecuteInvestigation(Investigation investigation, Story prevStory)
        {
            StoryResult investigationResult;
            if (IsRollSuccess(_initiator, investigation.Rolls, prevStory))
            {
                ApplySuccessInvestigation(investigation);
                investigationResult = StoryResult.Success;

                var key = Repository.Game.RootDB.CreateAndSaveObject<TwoObjectKey>();
                key.FirstObject = prevStory;
                key.SecondObject = investigation;
                _investigatedStories[key] = true;
            }
            else
            {
                InformRollSkill(investigation.Rolls);
                ApplyFailInvestigation(investigation);
                investigationResult = StoryResult.Failure;
            }

            return investigationResult;
        }

        /// <summary>
        /// Applies an exit and collects the continuances it starts at once. A sacrifice is honoured
        /// only when the initiator is a Player: the character is moved via MakeSacrificeMember and
        /// the exit succeeds with result Sacrifice. Otherwise the exit's rolls decide between the
        /// success and failure branches. Each branch returns its own immediate continuances.
        /// </summary>
        private StoryExitResult ExecuteExit(Exit exit, Character sacrifyCharacter, Story story)
        {
            var result = new StoryExitResult();
            
            if ((sacrifyCharacter != null) && (_initiator is Player))
            {
                Repository.Game.CliqueSystem.MakeSacrificeMember(sacrifyCharacter, ((Character)_initiator).Clique);
                result.ImmediateContinuance = ApplySuccessExit(exit);
                result.StoryResult = StoryResult.Sacrifice;
            }
            else if (IsRollSuccess(_initiator, exit.Rolls, story))
            {
                result.ImmediateContinuance = ApplySuccessExit(exit);
                result.StoryResult = StoryResult.Success;
            }
            else
            {
                InformRollSkill(exit.Rolls);
                result.ImmediateContinuance = ApplyFailExit(exit);
                result.StoryResult = StoryResult.Failure;
            }

            return result;
        }

        private List<Complication> GetComplications(Exit exit)
        {
            return new List<Complication>();
        }

        /// <summary>
        /// Lists the options for a story step. Only adventures have any: investigations not yet
        /// succeeded whose prerequisite passes, and exits whose prerequisite passes. For any other
        /// story type the list is empty, so StartStoryEx ends the step at once with Success. The
        /// list is sorted by descending ExitDifficult value, using default skill levels.
        /// </summary>
        private List<IStoryExit> GetPossibleExits(Story story)
        {
            var exits = new List<IStoryExit>();

            if (story is Adventure)
            {
                foreach (Investigation investigation in ((Adventure) story).Investigations)
                {
                    if ((!IsAlreadyInvestigated(story, investigation)) &&  
                        (Repository.Game.PrerequisiteSystem.CheckPrerequisite(_initiator, investigation.Prerequisite)))
                    {
                        exits.Add(investigation);
                    }
                }

                foreach (Exit exit in ((Adventure) story).Exits)
                {
                    if (Repository.Game.PrerequisiteSystem.CheckPrerequisite(_initiator, exit.Prerequisite))
                    {
                        exits.Add(exit);
                    }
                }
            }

            exits.Sort(new ExitDifficultComparer(null));
            return exits;
        }

        /// <summary>
        /// Splits an exit's continuances into those to play now and those to schedule, and records
        /// the adventure chain for each. Every follow-on adventure gets the parent's stack with the
        /// parent placed in front. For example, if A has stack [P], a continuation B gets [A, P].
        /// Suspended continuances are added to _continuances with their date window. The whole step
        /// runs under a lock on this instance.
        /// </summary>
        private List<Story> GetImmediateStories(Adventure adventure, IEnumerable<Continuance> continuances)
        {
            List<Story> immediateList;
            List<KeyValuePair<StoryContinuance, Continuance>> suspendedList;
            lock (this)
            {
                immediateList = new List<Story>();
                suspendedList = new List<KeyValuePair<StoryContinuance, Continuance>>();

                FillContinuance(continuances, immediateList, suspendedList);

                // Makes sure the parent adventure has a stack entry, so top-level adventures get
                // an empty chain.
                if (!_adventureStack.ContainsKey(adventure))
                {
                    _adventureStack[adventure] = new List<Adventure>();
                }

                var parentStack = _adventureStack[adventure];
                // Guards against a null list stored for the adventure. The replacement list is
                // used only locally and is not written back.
                if (parentStack == null)
                {
                    parentStack = new List<Adventure>();
                }

                foreach (Story immediateStory in immediateList)
                {
                    var immediateAdventure = immediateStory as Adventure;
                    if (immediateAdventure != null)
                    {
                        // Each child gets its own copy of the chain, so later changes to one stack
                        // do not affect another.
                        var childStack = new List<Adventure>(parentStack);
                        childStack.Insert(0, adventure);
                        _adventureStack[immediateAdventure] = childStack;
                    }
                }

                foreach (var pair in suspendedList)
                {
                    var continuanceAdventure = pair.Value.Adventure;
                    if (continuanceAdventure != null)
                    {
                        var childStack = new List<Adventure>(parentStack);
                        childStack.Insert(0, adventure);
                        _adventureStack[continuanceAdventure] = childStack;
                    }
                }

                // Need to keep two cicles in order to prevent influence of children story 
                // for correct working.
                foreach (var pair in suspendedList)
                {
                    if (pair.Value.Adventure != null)
                    {
                        // Scheduling replaces any pending window for the same adventure. The new
                        // dates win.
                        _continuances[pair.Value.Adventure] = pair.Key;
                    }
                }
            }

            return immediateList;
        }

        private void ApplySuccessInvestigation(Investigation investigation)
        {
            ApplyBenefits(investigation.Rolls, investigation.Benefits);
        }

        private void ApplyFailInvestigation(Investigation investigation)
        {
            ApplyEffects(investigation.Drawbacks);
        }

        private List<Story> ApplySuccessExit(Exit exit)
        {
            ApplyBenefits(exit.Rolls, exit.Benefits);
            return GetImmediateStories(exit.Adventure, exit.SuccessContinuance);
        }

        private List<Story> ApplyFailExit(Exit exit)
        {
            ApplyEffects(exit.Drawbacks);
            return GetImmediateStories(exit.Adventure, exit.FailureContinuance);
        }

        /// <summary>
        /// Applies benefits according to how well the initiator rolled. The best power among the
        /// successful rolls is compared with each benefit's threshold. Example: with power 7,
        /// benefits with thresholds 0 and 5 apply, but one with threshold 7 does not, because the
        /// comparison is strict. Threshold 0 applies even when no roll succeeded.
        /// </summary>
        private void ApplyBenefits(IEnumerable<Roll> rolls, IEnumerable<Benefit> benefits)
        {
            int rollPower = GetMaxRollPower(_initiator, rolls);
            foreach (Benefit benefit in benefits)
            {
                if ((rollPower > benefit.Threshold) || 
                    (benefit.Threshold == 0))
                {
                    // Effects land on the initiator if it is a Character, and otherwise on the
                    // player.
                    Repository.Game.DeusExMachinaSystem.Execute(_initiator as Character ?? Repository.Game.SystemObjects.Player, benefit.Effect);
                }
            }
        }

        /// <summary>
        /// Applies a whole effect list to the same target rule as ApplyBenefits, with no roll
        /// check.
        /// </summary>
        private void ApplyEffects(IList<Effect> effects)
        {
            Repository.Game.DeusExMachinaSystem.Execute(_initiator as Character ?? Repository.Game.SystemObjects.Player, effects);
        }

        /// <summary>
        /// Gives each continuance a dated StoryContinuance, which also advances the counter, even
        /// when it turns out to be immediate. A continuance plays immediately only if it is
        /// zero-delay and its prerequisite passes for the current initiator. Otherwise it is
        /// scheduled rather than dropped. An immediate continuance is added as its Adventure, which
        /// may be null; StartExit skips nulls.
        /// </summary>
        private void FillContinuance(IEnumerable<Continuance> continuances, ICollection<Story> immediateList, ICollection<KeyValuePair<StoryContinuance, Continuance>> suspendedList)
        {
            StoryContinuance startDate;
            foreach (Continuance continuance in continuances)
            {
                startDate = CalculateContinuanceDate(continuance);
                startDate.Adventure = continuance.Adventure;

                if ((IsImmediateContinuance(continuance)) &&
                    (Repository.Game.PrerequisiteSystem.CheckPrerequisite(_initiator, continuance.Prerequisite)))
                {
                    immediateList.Add(continuance.Adventure);
                }
                else
                {
                    var continuanceAire = new KeyValuePair<StoryContinuance, Continuance>(startDate, continuance);
                    if (!suspendedList.Contains(continuanceAire))
                    {
                        suspendedList.Add(continuanceAire);
                    }
                }
            }
        }

        /// <summary>
        /// A continuance is immediate only when it uses the context date and its offset, duration
        /// and variance are all zero.
        /// </summary>
        private bool IsImmediateContinuance(Continuance continuance)
        {
            if ((continuance.UseContextDate) &&
                (continuance.ContextDateOffset == 0) &&
                (continuance.ContextDateDuration == 0) &&
                (continuance.ContextDateVariance == 0))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Computes the date window for a scheduled continuance and numbers it with the next
        /// counter value. In context-date mode, offset and duration are measured in days from now,
        /// and each gets an independent random variance drawn from the bounds -|v| and |v|+1.
        /// Negative results are clamped to 0. Example: offset 2 with variance 3: a variance draw of
        /// -3 gives offset -1, clamped to 0, so the window starts today. A draw of 1 starts it in 3
        /// days.
        /// </summary>
        private StoryContinuance CalculateContinuanceDate(Continuance continuance)
        {
            var storyContinuance = Repository.Game.RootDB.CreateAndSaveObject<StoryContinuance>();

            storyContinuance.Count = ++_storyContinuanceCount;

            if (continuance.UseContextDate)
            {
                int offsetVariance = 0;
                if (continuance.ContextDateVariance != 0)
                {
                    offsetVariance = RandomGenerator.Next(-Math.Abs(continuance.ContextDateVariance), Math.Abs(continuance.ContextDateVariance) + 1);
                }

                int offset = continuance.ContextDateOffset + offsetVariance;
                if (offset < 0)
                {
                    offset = 0;
                }

                storyContinuance.StartDate = DateAndTimeHelper.AddDays(Repository.Game.DateAndTimeSystem.CurrentDateTime, offset);

                int durationVariance = 0;
                if (continuance.ContextDateVariance != 0)
                {
                    durationVariance = RandomGenerator.Next(-Math.Abs(continuance.ContextDateVariance), Math.Abs(continuance.ContextDateVariance) + 1);

                    // A negative duration draw is clamped to zero, so the window never ends before
                    // it starts; with no variance, start and end fall on the same day.
                    if (durationVariance < 0)
                    {
                        durationVariance = 0;
                    }
                }

                storyContinuance.EndDate = DateAndTimeHelper.AddDays(storyContinuance.StartDate, durationVariance);
            }
            else
            {
                // In absolute mode, the configured begin and end dates are each varied. The start
                // is moved forward to now if it is already past, and the end is clamped so it is
                // never earlier than the start.
                storyContinuance.StartDate = DateAndTimeHelper.GetVariatedDate(DateAndTimeHelper.GetGeneralTime(continuance.BeginDate), continuance.DateVariance);

                if (storyContinuance.StartDate < Repository.Game.DateAndTimeSystem.CurrentDateTime)
                {
                    storyContinuance.StartDate = Repository.Game.DateAndTimeSystem.CurrentDateTime;
                }

                storyContinuance.EndDate = DateAndTimeHelper.GetVariatedDate(DateAndTimeHelper.GetGeneralTime(continuance.EndDate), continuance.DateVariance);

                if (storyContinuance.EndDate < storyContinuance.StartDate)
                {
                    storyContinuance.EndDate = storyContinuance.StartDate;
                }
            }

            return storyContinuance;
        }

        /// <summary>
        /// Checks the record that ExecuteInvestigation writes after a successful investigation of
        /// this story.
        /// </summary>
        private bool IsAlreadyInvestigated(Story story, Investigation investigation)
        {
            return _investigatedStories.ContainsKey(new TwoObjectKey(story, investigation));
        }

        private Story GetCourtStory()
        {
            return GetStory(AdventureType.Court);
        }

        private Story GetEndStory()
        {
            return GetStory(AdventureType.End);
        }

        private Story GetInitiateStory()
        {
            return GetStory(AdventureType.Initiate);
        }

        /// <summary>
        /// Returns the first adventure in RootDB with the given type, or null if there is none. The
        /// court, end and initiate starters depend on that null to fail early.
        /// </summary>
        private Story GetStory(AdventureType adventureType)
        {
            IList<PersistEntity> adventureList = Repository.Game.RootDB.GetList(typeof(Adventure));
            foreach (Adventure adventure in adventureList)
            {
                if (adventure.AdventureType == adventureType)
                {
                    return adventure;
                }
            }

            return null;
        }

        /// <summary>
        /// Best power among the successful rolls only. It is 0 when there are no rolls or none
        /// succeed, and then only zero-threshold benefits apply.
        /// </summary>
        private int GetMaxRollPower(PersonalizedActor initiator, IEnumerable<Roll> rolls)
        {
            int power = 0;
            foreach (Roll roll in rolls)
            {
                var result = Repository.Game.RollSystem.CalculateRoll(initiator, null, roll);
                if (result.IsSuccess && result.Power > power)
                {
                    power = result.Power;
                }
            }

            return power;
        }

        /// <summary>
        /// Chooses the roll rules from the story in which the roll happens. An empty roll list
        /// always succeeds. Familiar stories use plain rolls. Complications flagged IsComplication
        /// and ordinary adventures use the clique-wide skill lookup. Events use the character's own
        /// skill plus familiar. Any other story type fails.
        /// </summary>
        private bool IsRollSuccess(PersonalizedActor initiator, ICollection<Roll> rolls, Story story)
        {
            if (rolls.Count == 0)
            {
                return true;
            }

            if (story.FamiliarStory)
            {
                return IsFamiliarRollSuccess(initiator, rolls);
            }

            var complication = story as Complication;
            if (complication != null)
            {
                if (complication.IsComplication)
                {
                    return IsAdventureRollSuccess(initiator, rolls);
                }
                else
                {
                    return IsEventRollSuccess(initiator, rolls);
                }
            }

            if (story is Adventure)
            {
                return IsAdventureRollSuccess(initiator, rolls);
            }
            
            return false;
        }

        /// <summary>
        /// An event succeeds if any single roll succeeds. Skill levels count the character plus
        /// familiar only.
        /// </summary>
        private bool IsEventRollSuccess(PersonalizedActor initiator, ICollection<Roll> rolls)
        {
            foreach (Roll roll in rolls)
            {
                var result = Repository.Game.RollSystem.CalculateRoll(initiator, null, roll, GetSkillLevelSimple);
                if (result.IsSuccess)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Like the event check, but each roll may use the best skill level in the character's
        /// clique.
        /// </summary>
        private bool IsAdventureRollSuccess(PersonalizedActor initiator, ICollection<Roll> rolls)
        {
            foreach (Roll roll in rolls)
            {
                var result = Repository.Game.RollSystem.CalculateRoll(initiator, null, roll, GetSkillLevelClique);
                if (result.IsSuccess)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses RollSystem's default skill handling with no custom lookup. Any single success is
        /// enough.
        /// </summary>
        private bool IsFamiliarRollSuccess(PersonalizedActor initiator, ICollection<Roll> rolls)
        {
            foreach (Roll roll in rolls)
            {
                var result = Repository.Game.RollSystem.CalculateRoll(initiator, null, roll);
                if (result.IsSuccess)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Skill lookup for adventure rolls. It returns the best character-plus-familiar level
        /// among the actor and every clique member. Example: actor 2 plus familiar 1 is 3, and a
        /// member with 4 and no familiar gives 4, so 4 is used. Non-characters get 0.
        /// </summary>
        public static int GetSkillLevelClique(AttributedActor actor, Skill skill)
        {
            var character = actor as Character;
            if (character == null)
            {
                return 0;
            }

            var skillLevelList = new List<int> { GetCharacterPlusFamiliarSkillLevelValue(character, skill) };
            if (character.Clique != null)
            {
                foreach (Character memberCharacter in character.Clique.Characters)
                {
                    skillLevelList.Add(GetCharacterPlusFamiliarSkillLevelValue(memberCharacter, skill));
                }
            }

            return skillLevelList.Max();
        }

        public static int GetSkillLevelSimple(AttributedActor actor, Skill skill)
        {
            var character = actor as Character;
            if (character == null)
            {
                return 0;
            }

            return GetCharacterPlusFamiliarSkillLevelValue(character, skill);
        }

        /// <summary>
        /// Adds the familiar's level to the character's own level, or adds 0 when there is no
        /// familiar.
        /// </summary>
        public static int GetCharacterPlusFamiliarSkillLevelValue(Character character, Skill skill)
        {
            int skillLevel = Repository.Game.SkillSystem.GetActorSkillLevel(character, skill);
            skillLevel += character.Familiar == null ? 0 : Repository.Game.SkillSystem.GetActorSkillLevel(character.Familiar, skill);
            return skillLevel;
        }

        /// <summary>
        /// Picks one editor-visible property of the resolved actor at random, reads it as a string,
        /// and wraps it in the link's prefix and postfix. An actor with no such properties yields
        /// an empty string, with no prefix or postfix.
        /// </summary>
        private string GetRandomText(PersistEntity resolvedActor, StoryActorLink actorLink)
        {
            List<PropertyDescription> actorProperties = GetFullEditorPropertiesList(resolvedActor);
            if (actorProperties.Count > 0)
            {
                PropertyDescription property = actorProperties[RandomGenerator.Next(0, actorProperties.Count)];
                // The property value is cast to string, so only string-typed editor properties can
                // be read here.
                var text = (string) property.Property.GetValue(resolvedActor, null);
                return GetFullText(text, actorLink);
            }

            return string.Empty;
        }

        private string GetFullText(string text, StoryActorLink actorLink)
        {
            // Concatenates in the order prefix, text, postfix; null parts format as empty.
            return string.Format("{0}{1}{2}", actorLink.Prefix, text, actorLink.Postfix);
        }

        /// <summary>
        /// Joins the properties named in the link's DisplayPropertyList with single spaces, in list
        /// order. Names that match no editor property, and empty values, are skipped. For example,
        /// values "a", "" and "b" give "a b" plus prefix and postfix. If the actor has no editor
        /// properties at all, the result is empty.
        /// </summary>
        private string GetManualText(PersistEntity resolvedActor, StoryActorLink actorLink)
        {
            List<PropertyDescription> actorProperties = GetFullEditorPropertiesList(resolvedActor);
            var texts = new List<string>();

            if (actorProperties.Count > 0)
            {
                foreach (string propertyName in actorLink.DisplayPropertyList)
                {
                    PropertyDescription description = GetDescription(actorProperties, propertyName);
                    if (description != null)
                    {
                        var text = (string) description.Property.GetValue(resolvedActor, null);
                        if (!string.IsNullOrEmpty(text))
                        {
                            texts.Add(text);
                        }
                    }
                }

                return GetFullText(string.Join(" ", texts.ToArray()), actorLink);
            }
            
            return string.Empty;
        }

        /// <summary>
        /// First property whose name matches, or null if none does.
        /// </summary>
        private PropertyDescription GetDescription(IEnumerable<PropertyDescription> fullPropertyList, string propertyName)
        {
            foreach (PropertyDescription description in fullPropertyList)
            {
                if ((description.Property != null) && (description.Property.Name == propertyName))
                {
                    return description;
                }
            }

            return null;
        }

        /// <summary>
        /// Collects the non-slave EditorUsageAttribute properties from the actor's type and its
        /// base types, up to but not including PersistEntity, then orders them by the attribute's
        /// Order.
        /// </summary>
        private List<PropertyDescription> GetFullEditorPropertiesList(PersistEntity resolvedActor)
        {
            List<PropertyDescription> actorProperties = new List<PropertyDescription>();
            GetFullEditorPropertiesList(actorProperties, resolvedActor, resolvedActor.GetType());
            actorProperties.Sort(new PropertyDescriptionComparer());
            return actorProperties;
        }

        private void GetFullEditorPropertiesList(ICollection<PropertyDescription> propertyList, PersistEntity resolvedActor, Type objectType)
        {
            // PersistEntity is where the recursion stops, so its own properties are never
            // collected.
            if (objectType == typeof(PersistEntity))
            {
                return;
            }

            PropertyInfo[] properties = objectType.GetProperties();
            foreach (PropertyInfo propertyInfo in properties)
            {
                object[] descriptions = propertyInfo.GetCustomAttributes(typeof(EditorUsageAttribute), true);
                if ((descriptions.Length > 0) && (descriptions[0] is EditorUsageAttribute))
                {
                    var description = (EditorUsageAttribute) descriptions[0];
                    if (!description.SlaveActor)
                    {
                        bool isCanceled = false;
                        // Detects a property name already collected on an earlier, more derived
                        // pass, since GetProperties also returns inherited members.
                        foreach (PropertyDescription propertyDescription in propertyList)
                        {
                            if (propertyDescription.Property.Name == propertyInfo.Name)
                            {
                                isCanceled = true;
                                break;
                            }
                        }
                        
                        if (isCanceled)
                        {
                            break;
                        }

                        propertyList.Add(new PropertyDescription(description.Order, propertyInfo, description.HumanName));
                    }
                }
            }

            GetFullEditorPropertiesList(propertyList, resolvedActor, objectType.BaseType);
        }

        /// <summary>
        /// Null when the story has no actor map or the actor is not in it, for example a court
        /// story, or an unresolved parent for a slave.
        /// </summary>
        private PersistEntity GetStoryResolvedActor(Story story, StoryActor actor)
        {
            if (_storyActors.ContainsKey(story) && _storyActors[story].ContainsKey(actor))
            {
                return _storyActors[story][actor];
            }

            return null;
        }

        private bool IsStoryActorsResolved(Story story)
        {
            return _storyActors.ContainsKey(story);
        }

        /// <summary>
        /// Builds the actor map for a story. The court outcome stories are skipped and get no map.
        /// The empty map is stored before resolving, so ResolveSlave can read parents that are
        /// already placed in it. Actors are processed masters first, then slaves by depth, so each
        /// parent is resolved before its children. Each master also receives the entities chosen so
        /// far for this story.
        /// </summary>
        private void ResolveStoryActors(Story story)
        {
            if ((story == _courtSuccessStory) || (story == _courtFailureStory))
            {
                return;
            }

            var actors = new Dictionary<StoryActor, PersistEntity>();
            _storyActors[story] = actors;

            List<StoryActor> sortedActorList = GetSortedActorList(story.AllActors);

            foreach( StoryActor storyActor in sortedActorList)
            {
                List<PersistEntity> resolvedEntities = actors.Values.ToList();
                actors[storyActor] = ResolveActor(story, storyActor, resolvedEntities);
            }
        }

        /// <summary>
        /// Masters are resolved from the database by ItemResolvingHelper. Slaves are read from
        /// their resolved parent. Any other actor type resolves to null.
        /// </summary>
        private PersistEntity ResolveActor(Story story, StoryActor actor, List<PersistEntity> resolvedEntities)
        {
            if (actor.ActorType == StoryActorType.Master)
            {
                return ResolveMaster(actor, resolvedEntities);
            }
            else if (actor.ActorType == StoryActorType.Slave)
            {
                return ResolveSlave(story, actor);
            }

            return null;
        }

        private PersistEntity ResolveMaster(SelectionItem actor, List<PersistEntity> resolvedEntities)
        {
            return Telmero.Resolving.ItemResolvingHelper.ResolveActor(actor, resolvedEntities);
        }

        /// <summary>
        /// Resolves a slave actor by reading a property of its already-resolved parent. The first
        /// entry of Path is matched against the Order of a SlaveActor-marked property. A single
        /// value is returned as the entity. A generic collection yields either the preset entity
        /// named by the path's guids or a random element. It returns null if the parent, the path
        /// or the property is missing.
        /// </summary>
        private PersistEntity ResolveSlave(Story story, StoryActor actor)
        {
            if (actor.Parent == null)
            {
                return null;
            }

            PersistEntity parentActor = GetStoryResolvedActor(story, actor.Parent);
            if (parentActor == null)
            {
                return null;
            }

            if (actor.Path.Count == 0)
            {
                return null;
            }

            int position = actor.Path[0];
            object obj = GetProperty(parentActor, position);
            // Any generic type counts as a collection here, so a non-generic list would be
            // returned as a single value and usually become null after the cast.
            if (!IsPropertyCollection(obj))
            {
                return obj as PersistEntity;
            }
            else
            {
                if ((actor.SelectionMode == StoryActorSelectionMode.Preset) && (actor.Path.Count > 0) && (actor.Guids.Count > 0))
                {
                    return Repository.GetObject(SelectionTreeHelper.GetLastEntityGuidByPath(actor));
                }
                
                return RootDB.GetRandomObject(obj);
            }
        }
        
        /// <summary>
        /// Reads the parent's property whose slave-editor Order matches the given number, or
        /// returns null when no such property exists.
        /// </summary>
        private object GetProperty(PersistEntity parentActor, int editorPropertyOrder)
        {
            string propertyName = GetAttributeName(parentActor.GetType(), editorPropertyOrder);
            if (!string.IsNullOrEmpty(propertyName))
            {
                return ReflectionHelper.GetValue(parentActor, propertyName);
            }

            return null;
        }

        /// <summary>
        /// Walks from the concrete type up to PersistEntity and returns the first SlaveActor
        /// property with the requested Order. Properties on more derived types are seen first.
        /// </summary>
        private string GetAttributeName(Type objectType, int editorPropertyOrder)
        {
            if (objectType == typeof(PersistEntity))
            {
                return null;
            }

            PropertyInfo[] properties = objectType.GetProperties();
            foreach (PropertyInfo propertyInfo in properties)
            {
                object[] descriptions = propertyInfo.GetCustomAttributes(typeof(EditorUsageAttribute), true);
                if ((descriptions.Length > 0) && (descriptions[0] is EditorUsageAttribute))
                {
                    var description = (EditorUsageAttribute)descriptions[0];
                    if ((description.SlaveActor) && (description.Order == editorPropertyOrder))
                    {
                        return propertyInfo.Name;
                    }
                }
            }

            return GetAttributeName(objectType.BaseType, editorPropertyOrder);
        }

        private static bool IsPropertyCollection(object obj)
        {
            return ((obj != null) && (obj.GetType().IsGenericType));
        }

        private List<StoryActor> GetSortedActorList(IEnumerable<StoryActor> actors)
        {
            var list = new List<StoryActor>();
            list.AddRange(actors);
            list.Sort(new StoryActorComparer());
            return list;
        }

        /// <summary>
        /// Orders actors so parents resolve before children. Masters are level 0. A slave's level
        /// is 1 plus the number of non-master ancestors above it. Example: slave S1 under master M
        /// is level 1, and S2 under S1 is level 2. List.Sort is not stable, so actors on the same
        /// level may come out in any order.
        /// </summary>
        [Serializable]
        class StoryActorComparer : IComparer<StoryActor>
        {
            int IComparer<StoryActor>.Compare(StoryActor x, StoryActor y)
            {
                return GetLevel(x).CompareTo(GetLevel(y));
            }

            private int GetLevel(StoryActor actor)
            {
                if (actor.ActorType == StoryActorType.Master)
                {
                    return 0;
                }

                int level = 1;
                // The walk stops at the first master or at the root, so a slave chain with no
                // master still gets a finite level.
                for (StoryActor parent = actor.Parent; (parent != null) && (parent.ActorType != StoryActorType.Master); parent = parent.Parent)
                {
                    level++;
                }

                return level;
            }
        }

        /// <summary>
        /// One editor-visible property together with the attribute's sort order and display name.
        /// </summary>
        [Serializable]
        class PropertyDescription
        {
            public readonly float Order;
            public readonly PropertyInfo Property;
            public string HumanName;

            public PropertyDescription(float order, PropertyInfo property, string humanName)
            {
                Order = order;
                Property = property;
                HumanName = humanName;
            }
        }

        /// <summary>
        /// Ascending by Order, so properties listed with a lower order come first in the random and
        /// manual text.
        /// </summary>
        [Serializable]
        class PropertyDescriptionComparer : IComparer<PropertyDescription>
        {
            public int Compare(PropertyDescription x, PropertyDescription y)
            {
                return x.Order.CompareTo(y.Order);
            }
        }

        /// <summary>
        /// Sorts exits by descending ExitDifficult value. It goes through the game's StorySystem
        /// instance, so grades read that instance's current initiator. Every comparison recomputes
        /// both grades.
        /// </summary>
        [Serializable]
        public class ExitDifficultComparer : IComparer<IStoryExit>
        {
            /// <summary>
            /// Optional skill-level lookup passed on to GetExitDifficult; null means SkillSystem
            /// levels.
            /// </summary>
            private GetSkillLevel _pfGetSkillLevel;
            
            public ExitDifficultComparer(GetSkillLevel pfGetSkillLevel)
            {
                _pfGetSkillLevel = pfGetSkillLevel;
            }

            public int Compare(IStoryExit x, IStoryExit y)
            {
                var xDifficult = Repository.Game.StorySystem.GetExitDifficult(x, _pfGetSkillLevel);
                var yDifficult = Repository.Game.StorySystem.GetExitDifficult(y, _pfGetSkillLevel);

                return yDifficult.CompareTo(xDifficult);
            }
        }

        /// <summary>
        /// The step being played: an adventure, an event, an exit, an investigation or a
        /// continuance. It is swapped in and restored by each nested step.
        /// </summary>
        private Story _currentStory;
        /// <summary>
        /// Actor whose rolls and effects apply. It is non-null only inside StartAdventure or
        /// StartEvent.
        /// </summary>
        private PersonalizedActor _initiator;
        /// <summary>
        /// Running sequence number handed to each StoryContinuance. It is saved so numbering
        /// continues after a load.
        /// </summary>
        private int _storyContinuanceCount;
        /// <summary>
        /// Built lazily by their getters and not saved. ResolveStoryActors skips them.
        /// </summary>
        private Story _courtSuccessStory;
        private Story _courtFailureStory;
        /// <summary>
        /// Per story, the entity chosen for each of its actors. Used by actor text and slave
        /// resolution.
        /// </summary>
        private Dictionary<Story, Dictionary<StoryActor, PersistEntity>> _storyActors = new Dictionary<Story, Dictionary<StoryActor, PersistEntity>>();
        /// <summary>
        /// Pairs of (enclosing story, investigation) that have already succeeded. Such
        /// investigations are no longer offered.
        /// </summary>
        private Dictionary<TwoObjectKey, bool> _investigatedStories = new Dictionary<TwoObjectKey, bool>();
        /// <summary>
        /// Adventures scheduled as continuances, each with its start and end date window.
        /// </summary>
        private Dictionary<Adventure, StoryContinuance> _continuances = new Dictionary<Adventure, StoryContinuance>();
        /// <summary>
        /// Stories that may still be started without force. Successful runs remove their story.
        /// </summary>
        private List<Story> _generalStories = new List<Story>();
        /// <summary>
        /// Guids of events already handed out by GetStoryEvent, so they are not picked twice.
        /// </summary>
        private List<Guid> _playedEvents = new List<Guid>();
        /// <summary>
        /// For each adventure, the chain of adventures whose exits led to it, nearest first.
        /// </summary>
        private Dictionary<Adventure, List<Adventure>> _adventureStack = new Dictionary<Adventure, List<Adventure>>();

        /// <summary>
        /// Saves from a game logic version below this one do not include the adventure-stack
        /// section, so it is not read for them.
        /// </summary>
        public static readonly Version MinumumVersionAdventureStack = new Version(1, 1, 4);
        public static readonly Version MinimumVersionCourtAdditionalStories = new Version(1, 4, 6);

        /// <summary>
        /// Picks a random event for the player. Candidates are complications with IsComplication
        /// off, that are not familiar stories, whose prerequisite the player meets, and which have
        /// not been played yet. The pick is recorded in _playedEvents, so it is not offered again
        /// while it stays there. Returns null when no candidate remains.
        /// </summary>
        public Story GetStoryEvent()
        {
            var complications = Repository.GetList<Complication>(delegate(PersistEntity entity)
            {
                Complication complication = (Complication) entity;
                if ((complication.IsComplication == false) && (complication.FamiliarStory == false))
                {
                    return true;
                }

                return false;
            }).Where(delegate(Complication complication)
            {
                return (Repository.Game.PrerequisiteSystem.CheckPrerequisite(Repository.Game.SystemObjects.Player, complication.Prerequisite) && (_playedEvents.Contains(complication.Guid) == false));
            }).ToList();

            Story story = RootDB.GetRandomObject(complications) as Story;
            if (story == null)
            {
                return null;
            }

            _playedEvents.Add(story.Guid);
            return story;
        }

        /// <summary>
        /// Reads the trailing adventure-stack section written by SaveToStream, but only when the
        /// game logic version includes it. If the gate fails, _adventureStack is neither cleared
        /// nor read.
        /// </summary>
        public override void LoadFromStreamMore(Stream stream)
        {
            if (Repository.Game.GameLogicVersion >= MinumumVersionAdventureStack)
            {
                _adventureStack.Clear();
                int size = PersistEntitySerializer.ReadInt32(stream);
                for (int i = 0; i < size; ++i)
                {
                    var adventure = PersistEntitySerializer.ReadPersistEntity<Adventure>(stream);
                    var adventureList = PersistEntitySerializer.ReadPersistEntityList<Adventure>(stream);
                    _adventureStack[adventure] = adventureList;
                }
            }
        }

        /// <summary>
        /// Builds the court failure adventure once and caches it in the field. It is not saved, so
        /// it is recreated after a load. It gets a fixed location looked up by Guid and embedded
        /// HTML text. It has no exits, so playing it ends immediately with Success.
        /// </summary>
        private Story GetCourtFailureStory()
        {
            if (_courtFailureStory == null)
            {
                _courtFailureStory = Repository.Game.RootDB.CreateObject<Adventure>();
                _courtFailureStory.Location = Repository.Game.RootDB.GetObject(new Guid("09365307-a8e2-4dbc-a4b8-57ea24fef31a")) as Location;
                _courtFailureStory.Text =
@"<content>
	<title></title>
	<monogram></monogram>
	<html>
		<![CDATA[<!DOCTYPE HTML PUBLIC '-//W3C//DTD HTML 4.0 Transitional//EN'>
<HTML>
  <HEAD/>
  <BODY>

<span>After a very long wait, the Praetexta Court reassembles.  You've been on edge throughout this whole proceeding, and now that it's finally almost done - now that you're finally seeing them take those big seats in the semi-circle before you - you feel like you might finally throw up.</span>
<p>The thing is, as soon as they take their seats, they stand back up.  It's very theatrical - they all proceed in a line toward you, then turn their backs, and walk out of the room.  You think Professor Badcrumble is actually crying.</p>
<p>Well.  So much for your career at the Telmero.  So much for feeling like vomiting, too.  Now, you just feel like you've been kicked.</p>
<p>You stagger out of the building and into the light, where upperclassmen from your College - your old College - are already gathering the things from your room.  They're not making eye contact with you, and the teachers are already nowhere to be seen; maybe they ran away.</p>
<p>Fine, then.  You look at your Familiar, and your Familiar nods at you.  You may not be a student anymore, but you're still a wizard.</p>
<p>And maybe, one day, the people here will decide that they should have kept you around.</p>

  </BODY>
</HTML>]]>
	</html>
</content>";
            }

            return _courtFailureStory;
        }

        /// <summary>
        /// Builds the court success adventure once, the same way as the failure story. It differs
        /// only in its text.
        /// </summary>
        private Story GetCourtSuccessStory()
        {
            if (_courtSuccessStory == null)
            {
                _courtSuccessStory = Repository.Game.RootDB.CreateObject<Adventure>();
                _courtSuccessStory.Location = Repository.Game.RootDB.GetObject(new Guid("09365307-a8e2-4dbc-a4b8-57ea24fef31a")) as Location;
                _courtSuccessStory.Text = 
@"<content>
	<title></title>
	<monogram></monogram>
	<html>
		<![CDATA[<!DOCTYPE HTML PUBLIC '-//W3C//DTD HTML 4.0 Transitional//EN'>
    <HTML>

        <HEAD/>
        <BODY>

<span>After a very long wait, the Praetexta Court reassembles.  You've been on edge throughout this whole proceeding, and now that it's finally almost done - now that you're finally seeing them take those big seats in the semi-circle before you - you feel like you might finally throw up.</span>
<p>You're in the clear, though, right?  You remember hearing that they just turn their backs to you and walk out if you're expelled.  You find your stuff on the road outside the Great Gate.  Or maybe that's just a myth - nobody else has gotten expelled this year.  Not even Marchant.</p>
<p>How could you get expelled from a school that would keep Philippe?</p>
<p>Just when you think you might collapse from the strain, Professor Valenta winks at you.</p>
<p>Oh, thank the gods.</p>
<p>You smile in relief, and most of the instructors do as well.  The Legate has a speech to give, though: you're on thin ice, he tells you.  There is no second trip to the Court; if you're in trouble again, you're simply gone.</p>
<p>'And a number of the people here would miss you', he says. So be good'.</p>
<p>'Or at least careful', Professor Sido adds.</p>
<p>And that's it.  You're free to go back to your dorm!</p>

        </BODY>
</HTML>]]>
	</html>
</content>";
            }

            return _courtSuccessStory;
        }
    }
}
