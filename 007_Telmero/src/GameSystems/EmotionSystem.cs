/*
 * Keeps, for each character, the list of emotions it is in now, and saves and loads that map after
 * the base system's data. Entering walks every Emotion in the repository and adds those whose
 * Prerequisite passes and that are not already active. AddEmotionalState records the emotion,
 * creates an EmotionalStateCondition, runs the emotion through DeusExMachinaSystem and refreshes
 * the character's statistics. Exiting removes active emotions whose Exit prerequisite passes and
 * refreshes statistics once if anything was removed. ProcessEmotionalStates enters before it
 * exits, so an emotion whose exit prerequisite already holds can be added and removed in the same
 * call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telmero.Statistic;
using Telmero.Storage;
using ContentModel;

namespace Telmero.GameSystems
{
    [Serializable]
    public class EmotionSystem : BaseSystem
    {
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            // LoadFromStream reads the same map back in the same position, right after the base
            // data.
            PersistEntitySerializer.WriteDictionaryList(_emotionStates, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            PersistEntitySerializer.ReadDictionaryList(_emotionStates, stream);
        }

        public void EnterEmotionalStates()
        {
            foreach (PersistEntity entity in Repository.GetList(typeof(Character)))
            {
                // Each repository entry is converted with "as", so an entry that is not a
                // Character reaches the per-character method as null.
                EnterEmotionalStates(entity as Character);
            }
        }

        public void ExitEmotionalStates()
        {
            foreach (PersistEntity entity in Repository.GetList(typeof(Character)))
            {
                ExitEmotionalStates(entity as Character);
            }
        }

        public List<Emotion> GetEmotionalStates(Character character)
        {
            // Returns the stored list itself when one exists, so changes a caller makes to it
            // change the system's state; a character with no entry gets a new empty list that is
            // not stored.
            if (_emotionStates.ContainsKey(character))
                return _emotionStates[character];
            return new List<Emotion>();
        }

        public SystemExecutionResult AddEmotionalState(PersistEntity initiator, Character character, Emotion emotionState)
        {
            if (character == null || emotionState == null)
                return SystemExecutionResult.DefaultFailure;

            // The first emotion for a character creates its list; adding an emotion that is
            // already active fails without side effects.
            if (!_emotionStates.ContainsKey(character))
                _emotionStates[character] = new List<Emotion>();
            else if (_emotionStates[character].Contains(emotionState))
                return SystemExecutionResult.DefaultFailure;

            _emotionStates[character].Add(emotionState);
            // The condition is created and saved, then filled in, before DeusExMachinaSystem is
            // given it along with the initiator.
            var condition = Repository.Game.RootDB.CreateAndSaveObject<EmotionalStateCondition>();
            condition.Character = character;
            condition.EmotionState = emotionState;
            Repository.Game.DeusExMachinaSystem.ExecuteEmotion(initiator, emotionState, condition);
            // Statistics are refreshed after the list changes, so any values that depend on
            // emotions see the new state.
            Repository.Game.StatisticSystem.GetEntityStatistic(character).Update();
            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Removal only refreshes statistics; unlike adding, it creates no condition and makes no
        /// DeusExMachinaSystem call.
        /// </summary>
        public SystemExecutionResult RemoveEmotionalState(PersistEntity initiator, Character character, Emotion emotionState)
        {
            if (character == null || emotionState == null)
                return SystemExecutionResult.DefaultFailure;

            if (!_emotionStates.ContainsKey(character))
                return SystemExecutionResult.DefaultFailure;
            if (!_emotionStates[character].Contains(emotionState))
                return SystemExecutionResult.DefaultFailure;

            _emotionStates[character].Remove(emotionState);
            Repository.Game.StatisticSystem.GetEntityStatistic(character).Update();
            return SystemExecutionResult.Success;
        }

        public void ProcessEmotionalStates(Character character)
        {
            EnterEmotionalStates(character);
            ExitEmotionalStates(character);
        }

        private void EnterEmotionalStates(Character character)
        {
            foreach (PersistEntity entity in Repository.GetList(typeof(Emotion)))
            {
                // Emotions entered automatically use the character itself as the initiator.
                if (entity is Emotion && NeedApplayEmotion(character, (Emotion)entity))
                    AddEmotionalState(character, character, (Emotion)entity);
            }
        }

        private bool NeedApplayEmotion(Character character, Emotion emotion)
        {
            if (emotion == null)
                return false;
            if (!_emotionStates.ContainsKey(character))
                return Repository.Game.PrerequisiteSystem.CheckPrerequisite(character, emotion.Prerequisite);
            // Same as "not already active and Prerequisite passes"; for example, an active emotion
            // gives false without any prerequisite check being needed.
            return !(_emotionStates[character].Contains(emotion) || !Repository.Game.PrerequisiteSystem.CheckPrerequisite(character, emotion.Prerequisite));
        }

        private void ExitEmotionalStates(Character character)
        {
            if (character == null)
                return;
            if (_emotionStates.ContainsKey(character))
            {
                bool hasChanged = false;
                // Iterating backwards keeps RemoveAt from shifting entries that have not been
                // checked yet.
                for (int i = _emotionStates[character].Count - 1; i >= 0; i--)
                {
                    if (Repository.Game.PrerequisiteSystem.CheckPrerequisite(character, _emotionStates[character][i].Exit))
                    {
                        _emotionStates[character].RemoveAt(i);
                        hasChanged = true;
                    }
                }
                // Only one statistics refresh is made however many emotions were removed, and none
                // if nothing was removed.
                if (hasChanged)
                    Repository.Game.StatisticSystem.GetEntityStatistic(character).Update();
            }
        }

        /// <summary>
        /// Holds an entry only for characters that have had an emotion added; an entry can remain
        /// with an empty list after removals.
        /// </summary>
        private Dictionary<Character, List<Emotion>> _emotionStates = new Dictionary<Character, List<Emotion>>();
    }
}
