/*
 * Keeps the learned state of one AI option: the action it wraps, a confidence value, success and
 * failure counts, a dirty flag and a map of source effects tied to the action. Create makes and
 * saves the object through the root database before initialising it. SetExecutionResult counts
 * outcomes, and RenewState and ReleaseState reset or flag the state. UpdateState pulls matching
 * effects from a student's AI components into the map. SaveToStream and LoadFromStream handle the
 * fields in one fixed order, ending with the map written as a count followed by key and entity
 * pairs.
 */
using System;
using System.Collections.Generic;
using Telmero.Wrappers;
using Telmero.Storage;
using System.IO;
using ContentModel;

namespace Telmero.AI
{
    [Serializable]
    public class AIOptionState : PersistEntity
    {
        #region Поля и свойства

        /// <summary>
        /// Action that every candidate effect is matched against in CheckSourceEffect.
        /// </summary>
        private ActionEntityBase _action;

        private int _confidence;
        private int _successUse;
        private int _failureUse;

        /// <summary>
        /// Set by ReleaseState and cleared by Setup and RenewState; no other method in this class
        /// reads it.
        /// </summary>
        private bool _isDirty;

        #endregion

        #region Методы

        /// <summary>
        /// Order here must match LoadFromStream exactly, since the stream carries no names: base
        /// data, action, confidence, success count, failure count, dirty flag, then the effects.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WritePersistEntity(_action, stream);
            PersistEntitySerializer.WriteInt32(_confidence, stream);
            PersistEntitySerializer.WriteInt32(_successUse, stream);
            PersistEntitySerializer.WriteInt32(_failureUse, stream);
            PersistEntitySerializer.WriteBoolean(_isDirty, stream);

            // The count goes first so LoadFromStream knows how many Guid and Effect pairs follow;
            // an empty map writes only a zero.
            PersistEntitySerializer.WriteInt32(_assotiatedEffects.Count, stream);
            foreach (var pair in _assotiatedEffects)
            {
                PersistEntitySerializer.WriteGuid(pair.Key, stream);
                PersistEntitySerializer.WritePersistEntity(pair.Value, stream);
            }
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _action = PersistEntitySerializer.ReadPersistEntity<ActionEntityBase>(stream);
            _confidence = PersistEntitySerializer.ReadInt32(stream);
            _successUse = PersistEntitySerializer.ReadInt32(stream);
            _failureUse = PersistEntitySerializer.ReadInt32(stream);
            _isDirty = PersistEntitySerializer.ReadBoolean(stream);

            // Cleared first so effects held before loading are not kept alongside the loaded ones;
            // a count of zero leaves the map empty.
            _assotiatedEffects.Clear();
            int effectsCount = PersistEntitySerializer.ReadInt32(stream);
            for (int i = 0; i < effectsCount; i++)
            {
                Guid guid = PersistEntitySerializer.ReadGuid(stream);
                Effect effect = PersistEntitySerializer.ReadPersistEntity<Effect>(stream);
                // Indexer assignment, so a repeated Guid in the stream keeps the last effect
                // instead of throwing.
                _assotiatedEffects[guid] = effect;
            }
        }

        /// <summary>
        /// The object is created and saved through RootDB before Setup fills it, so callers get a
        /// registered instance whose effect map starts empty.
        /// </summary>
        public static AIOptionState Create(ActionEntityBase option, int confidence)
        {
            AIOptionState state = Repository.Game.RootDB.CreateAndSaveObject<AIOptionState>();
            state.Setup(option, confidence);
            return state;
        }

        private void Setup(ActionEntityBase option, int confidence)
        {
            _action = option;
            _confidence = confidence;
            _failureUse = _successUse = 0;
            _isDirty = false;
        }

        public ActionEntityBase Action
        {
            get { return _action; }
            set { _action = value; }
        }

        public int Confidence
        {
            get { return _confidence; }
            set { _confidence = value; }
        }

        public int SuccessUse
        {
            get { return _successUse; }
            set { _successUse = value; }
        }

        public int FailureUse
        {
            get { return _failureUse; }
            set { _failureUse = value; }
        }

        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        public Dictionary<Guid, Effect> AssotiatedEffects
        {
            get { return _assotiatedEffects; }
            set { _assotiatedEffects = value; }
        }

        /// <summary>
        /// Keyed by effect Guid, so one effect is stored once however many sources lead to it.
        /// </summary>
        private Dictionary<Guid, Effect> _assotiatedEffects = new Dictionary<Guid, Effect>();

        /// <summary>
        /// Only ExecutionStatus.Success counts as a success; every other status increments the
        /// failure count.
        /// </summary>
        public void SetExecutionResult(ExecutionStatus status)
        {
            if (status == ExecutionStatus.Success) _successUse++;
            else _failureUse++;
        }

        /// <summary>
        /// Counters and the dirty flag are reset, but the collected effects are kept.
        /// </summary>
        public void RenewState(int confidence)
        {
            _isDirty = false;
            _confidence = confidence;
            _failureUse = 0;
            _successUse = 0;
        }

        public void ReleaseState()
        {
            _isDirty = true;
        }

        /// <summary>
        /// Scans six sources in turn (interests, studies, personal, goal effects, vendetta effects,
        /// vendetta goal effects). Each effect that is not yet in the map and passes
        /// CheckSourceEffect is added; no entry is ever removed here.
        /// </summary>
        public void UpdateState(Student student)
        {
            // Интересы
            foreach (AIEffect aie in student.InterestsAI.Effects)
            {
                // Presence is checked first so AIHelper is not consulted for effects that are
                // already stored.
                if (!ContainsSourceEffect(aie.Effect))
                {
                    if (CheckSourceEffect(aie.Effect))
                    {
                        _assotiatedEffects[aie.Effect.Guid] = aie.Effect;
                    }
                }
            }
            // Учеба
            foreach (AIEffect aie in student.StudiesAI.Effects)
            {
                if (!ContainsSourceEffect(aie.Effect))
                {
                    if (CheckSourceEffect(aie.Effect))
                    {
                        _assotiatedEffects[aie.Effect.Guid] = aie.Effect;
                    }
                }
            }
            // Личные
            foreach (AIEffect aie in student.PersonalAI.Effects)
            {
                if (!ContainsSourceEffect(aie.Effect))
                {
                    if (CheckSourceEffect(aie.Effect))
                    {
                        _assotiatedEffects[aie.Effect.Guid] = aie.Effect;
                    }
                }
            }
            // По целям
            foreach (AIGoal goal in student.GoalAI.Goals)
            {
                // Goals hold plain Effect lists rather than AIEffect wrappers, hence the nested
                // loop.
                foreach (Effect effect in goal.Effects)
                {
                    if (!ContainsSourceEffect(effect))
                    {
                        if (CheckSourceEffect(effect))
                        {
                            _assotiatedEffects[effect.Guid] = effect;
                        }
                    }
                }
            }
            // По вендеттам
            foreach (AIEffect aie in student.VendettaAI.Effects)
            {
                if (!ContainsSourceEffect(aie.Effect))
                {
                    if (CheckSourceEffect(aie.Effect))
                    {
                        _assotiatedEffects[aie.Effect.Guid] = aie.Effect;
                    }
                }
            }
            // По вендетным целям
            foreach (AIGoal goal in student.VendettaAI.Goals)
            {
                foreach (Effect effect in goal.Effects)
                {
                    if (!ContainsSourceEffect(effect))
                    {
                        if (CheckSourceEffect(effect))
                        {
                            _assotiatedEffects[effect.Guid] = effect;
                        }
                    }
                }
            }
        }

        public bool ContainsSourceEffect(Effect effect)
        {
            return _assotiatedEffects.ContainsKey(effect.Guid);
        }

        private bool CheckSourceEffect(Effect effect)
        {
            // Matching uses the current Action, so changing Action affects which later effects
            // qualify but not those already stored.
            return AIHelper.CheckSourceEffect(Action, effect);
        }

        public void RemoveSourceEffect(Effect effect)
        {
            // An effect that is not in the map is ignored rather than treated as an error.
            if (ContainsSourceEffect(effect))
                _assotiatedEffects.Remove(effect.Guid);
        }

        public void AppendSourceEffect(Effect effect)
        {
            // Same guard as UpdateState; the presence check also keeps Dictionary.Add from
            // throwing on a duplicate Guid.
            if (!ContainsSourceEffect(effect) && CheckSourceEffect(effect))
                _assotiatedEffects.Add(effect.Guid, effect);
        }

        #endregion
    }
}
