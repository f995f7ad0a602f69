/*
 * Computes an entity's statistics as its stored base value or list plus an ordered set of timed
 * modifiers, and caches the result per statistic key. SetValue, ChangeValue, AddValue, RemoveValue
 * and RemoveValues wrap each request in a StatKey with a rising order number and an initialized
 * condition. The StatKey goes into a sorted set for its key, and that key is recomputed at once.
 * Update recomputes every key and also discards modifiers whose conditions fail or whose timer
 * doesn't match. Integer keys fold set, forced and additive modifiers into one number, and
 * reference keys fold add and remove modifiers into a list of entities. The static timers shared
 * by all instances must be set by UpdateTimers before any recomputation runs.
 */
using System;
#region MultiThreading
using System.Collections.Generic;
using System.IO;
using System.Threading;   //Interloker

using Telmero.DateAndTime;
using Telmero.Storage;
using Telmero.Effects;
using ContentModel;
using System.Linq;
#endregion MultiThreading

namespace Telmero.Statistic
{
    using EffectCondition = Telmero.Effects.EffectCondition;
    /// <summary>
    /// Represents statistic object associated witch a particular entity.
    /// This class encapusulates the logic for calculating statistics characteristics
    /// that includes the logic of base charateristic and its modifications.
    /// </summary>
    [Serializable]
    public class EntityStatistic : PersistEntity
    {
        /// <summary>
        /// The entity whose base properties StatisticKeyHelper reads and, for set and remove
        /// modifiers, writes back.
        /// </summary>
        private PersistEntity _entity;
        /// <summary>
        /// Cached computed list per reference key; a missing entry makes GetValues fall back to the
        /// entity's stored list.
        /// </summary>
        private Dictionary<StatisticKey, List<PersistEntity>> _statValueList = new Dictionary<StatisticKey, List<PersistEntity>>();
        /// <summary>
        /// Cached computed number per integer key; Update clears it and refills it key by key.
        /// </summary>
        private Dictionary<StatisticKey, int> _statValues = new Dictionary<StatisticKey, int>();
        /// <summary>
        /// Active modifiers per key, ordered by StatKey.CompareTo; each StatKey is stored as both
        /// key and value.
        /// </summary>
        private Dictionary<StatisticKey, SortedDictionary<StatKey, StatKey>> _statKeys = new Dictionary<StatisticKey, SortedDictionary<StatKey, StatKey>>();
        /// <summary>
        /// Last order number handed out; it is saved and restored, so modifiers added after a load
        /// sort after the loaded ones.
        /// </summary>
        private long _order;
        /// <summary>
        /// A single modifier, holding either an integer Value (IsIntKey true) or an Entity, plus
        /// the condition that decides how long it lasts and how it is applied.
        /// </summary>
        [Serializable]
        [System.Diagnostics.DebuggerDisplay("{DebuggerDisplayName}")]
        class StatKey : IComparable<StatKey>
        {
            /// <summary>
            /// On an ordinary integer modifier, true makes Value replace the running result, and
            /// later non-forced additions in the same pass are ignored.
            /// </summary>
            public bool Force;
            public StatisticKey Key;
            /// <summary>
            /// Comes from GetNextOrder, so modifiers added since the last reset never share an
            /// order and the sorted set never sees two of them as equal.
            /// </summary>
            public long Order;
            public int Value;
            public PersistEntity Entity;
            public ExistenceCondition Condition;
            public bool IsIntKey;
            public StatKey(bool force, long order, StatisticKey key, PersistEntity entity, ExistenceCondition condition)
            {
                Force = force;
                Key = key;
                Order = order;
                Value = 0;
                Condition = condition;
                Entity = entity;
                IsIntKey = false;
            }

            public StatKey(bool force, long order, StatisticKey key, int value, ExistenceCondition condition)
            {
                Force = force;
                Key = key;
                Order = order;
                Value = value;
                Condition = condition;
                Entity = null;
                IsIntKey = true;
            }

            /// <summary>
            /// Used by EntityStatistic.LoadFromStream, which then fills every field.
            /// </summary>
            public StatKey() { }

            public string DebuggerDisplayName { get { return String.Format("{0}", Entity.DebuggerDisplayName); } }

            /// <summary>
            /// Compares current instance with a k`s instance.
            /// Keys with a SetValueCondition come first, otherwise
            /// the Order field is used in comparison.
            /// </summary>
            /// <param name="other">StatKey to compare with current instance.</param>
            /// <returns>Standard comparison result, below zero if current instance is less then 
            /// one that passed in as argument, above zero if current instance is greater then
            /// argument one, zero otherwise.</returns>
            public int CompareTo(StatKey other)
            {
                // Example: a SetValueCondition modifier with order 9 sorts before an ordinary one
                // with order 2, so sets are applied before any addition in a pass.
                if (!(Condition is SetValueCondition) && other.Condition is SetValueCondition)
                    return 1;

                if ((Condition is SetValueCondition) && !(other.Condition is SetValueCondition))
                    return -1;

                return Order.CompareTo(other.Order);
            }

            public void SaveToStream(Stream stream)
            {
                // Key is stored as one byte; the field order here must match LoadFromStream.
                PersistEntitySerializer.WriteBoolean(Force, stream);
                PersistEntitySerializer.WriteByte((byte)Key, stream);
                PersistEntitySerializer.WriteInt64(Order, stream);
                PersistEntitySerializer.WriteInt32(Value, stream);
                PersistEntitySerializer.WriteBoolean(IsIntKey, stream);
                PersistEntitySerializer.WritePersistEntity(Entity, stream);
                PersistEntitySerializer.WritePersistEntity(Condition, stream);
            }

            public void LoadFromStream(Stream stream)
            {
                Force = PersistEntitySerializer.ReadBoolean(stream);
                Key = (StatisticKey)PersistEntitySerializer.ReadByte(stream);
                Order = PersistEntitySerializer.ReadInt64(stream);
                Value = PersistEntitySerializer.ReadInt32(stream);
                IsIntKey = PersistEntitySerializer.ReadBoolean(stream);
                Entity = PersistEntitySerializer.ReadPersistEntity<PersistEntity>(stream);
                Condition = PersistEntitySerializer.ReadPersistEntity<ExistenceCondition>(stream);
            }
        }

        #region Statics

        /// <summary>
        /// Shared by every instance and read by IsRemovedFromCollection and NeedCheckCondition;
        /// they stay unset until UpdateTimers runs.
        /// </summary>
        static DateAndTime.GeneralTimer _generalTimer;
        static TimerBase _currentTimer;

        /// <summary>
        /// Update(true) calls this; it must also have run before any modifier is added, because
        /// every recomputation reads _currentTimer.
        /// </summary>
        public static void UpdateTimers()
        {
            _generalTimer = Repository.Game.DateAndTimeSystem.GeneralTimer;
            _currentTimer = Repository.Game.DateAndTimeSystem.CurrentTimer;
        }

        #endregion Statics

        /// <summary>
        /// Initializes a new instance of EntityStatistic class.
        /// </summary>
        public EntityStatistic()
        {
        }

        /// <summary>
        /// Gets/Sets object associated with this EntityStatistic.
        /// Its statistic characteristics will be calculated upon on
        /// its base characteristics and its modifiers.
        /// </summary>
        public PersistEntity Entity
        {
            get { return _entity; }
            set
            {
                _entity = value;
            }
        }

        /// <summary>
        /// Updates values object characteristics referring to all modifications
        /// that are currently taken in effect. This method also updates the timer properties.
        /// </summary>
        public void Update()
        {
            Update(true);
        }

        /// <summary>
        /// Updates values object characteristics referring to all modifications
        /// that are currently taken in effect.
        /// </summary>
        public void Update(bool updateTimers)
        {
            // Both caches are emptied first, so a key without modifiers ends up uncached, and
            // GetValue or GetValues then return the entity's base data.
            _statValues.Clear();
            _statValueList.Clear();

            if (updateTimers)
            {
                UpdateTimers();
            }

            // for each stat key we update their relative characteristics including modifiers
            foreach (StatisticKey key in StatisticKeyHelper.Keys)
            {
                // Passing true makes this the pass that discards failed or timer-mismatched
                // modifiers; adding a modifier recomputes with false.
                UpdateKey(key, true);
            }
        }

        /// <summary>
        /// A new SetValueCondition is created in the root database; when applied, the value
        /// overwrites the entity's base property and the modifier is discarded, so the change is
        /// permanent.
        /// </summary>
        public void SetValue(StatisticKey key, int value)
        {
            ValidateIntKey(key);
            AddToStatKeys(key, true, value, null, true, Repository.Game.RootDB.CreateAndSaveObject<SetValueCondition>());
        }

        /// <summary>
        /// With a caller-supplied condition, only a SetValueCondition writes the base property; a
        /// condition of another kind other than RemoveValueCondition makes this a forced override
        /// of the running result.
        /// </summary>
        public void SetValue(StatisticKey key, ExistenceCondition condition, int value)
        {
            ValidateIntKeyAndCondition(key, condition);
            AddToStatKeys(key, true, value, null, true, condition);
        }

        /// <summary>
        /// Additive modifier: Value is added to the running result unless a forced modifier earlier
        /// in order has already fixed it.
        /// </summary>
        public void ChangeValue(StatisticKey key, ExistenceCondition condition, int value)
        {
            ValidateIntKeyAndCondition(key, condition);
            AddToStatKeys(key, false, value, null, true, condition);
        }

        /// <summary>
        /// Gets value referring to current modifications.
        /// </summary>
        /// <param name="key">StatisticKey constant which stands for value to calulate.</param>
        /// <returns>Int32, value of value referring to current modifications including base value.</returns>
        public int GetValue(StatisticKey key)
        {
            int res;

            // A miss reads the base property and caches it, so that result stays until Update,
            // Cleanout or a new modifier on this key recomputes it.
            if (!_statValues.TryGetValue(key, out res))
            {
                res = StatisticKeyHelper.GetActorBasePropertyValue(key, _entity);
                _statValues[key] = res;
            }

            return res;
        }

        /// <summary>
        /// Recomputed on each call rather than cached: the base value plus every
        /// InfinityDurationCondition modifier that needs checking at the game's current time and
        /// passes its check. Example: base 10 with two such modifiers, +3 and -1, gives 12;
        /// modifiers with other condition types are not counted.
        /// </summary>
        public int GetBaseValue(StatisticKey key)
        {
            int res = StatisticKeyHelper.GetActorBasePropertyValue(key, _entity);
            SortedDictionary<StatKey, StatKey> keyList;
            if (_statKeys.TryGetValue(key, out keyList) && (keyList.Count > 0))
            {
                foreach (var k in keyList.Keys)
                {
                    if ((k.Condition is InfinityDurationCondition) && k.Condition.NeedCheck(Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime) && k.Condition.Check())
                    {
                        res += k.Value;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// CalculateListValue puts the entity into the computed list once, however many modifiers
        /// name it.
        /// </summary>
        public void AddValue(StatisticKey key, ExistenceCondition condition, PersistEntity entity)
        {
            ValidateObjectKeyAndCondition(key, condition);
            if (entity == null) throw new ArgumentNullException("entity");
            
            AddToStatKeys(key, false, 0, entity, false, condition);
        }

        /// <summary>
        /// The target travels inside the RemoveValueCondition; the StatKey itself carries no entity
        /// and is built as an integer modifier with value 0.
        /// </summary>
        public void RemoveValue(StatisticKey key, PersistEntity entity)
        {
            ValidateObjectKey(key);
            if (entity == null) throw new ArgumentNullException("entity");
            var res = Repository.Game.RootDB.CreateAndSaveObject<RemoveValueCondition>();
            res.RemoveAll = false;
            res.Entity = entity;
            AddToStatKeys(key, false, 0, null, true, res);
        }

        /// <summary>
        /// Unlike RemoveValue this does no key-type check; on an integer key, CalculateIntValue
        /// drops all earlier modifiers and resets the result to the base value.
        /// </summary>
        public void RemoveValues(StatisticKey key)
        {
            var res = Repository.Game.RootDB.CreateAndSaveObject<RemoveValueCondition>();
            res.RemoveAll = true;
            res.Entity = null;
            AddToStatKeys(key, false, 0, null, true, res);
        }

        public List<PersistEntity> GetValues(StatisticKey key)
        {
            List<PersistEntity> res;

            if (!_statValueList.TryGetValue(key, out res))
            {
                // A miss takes the entity's stored list as the result and caches it.
                res = StatisticKeyHelper.GetActorBasePropertyValueList(key, _entity);
                _statValueList[key] = res;
            }

            return res;
        }

        public PersistEntity GetSingleValue(StatisticKey key)
        {
            // Returns the first entry, or null when the list is empty.
            return GetSingleValueFromList(GetValues(key));
        }

        /// <summary>
        /// The modifiers are cleared without running their condition finalizers. Resetting _order
        /// to 0 gives the next modifier order 1, and Update then refreshes the timers and, with no
        /// modifiers left, caches nothing.
        /// </summary>
        public void Cleanout()
        {
            _statValueList.Clear();
            _statValues.Clear();
            _statKeys.Clear();

            _order = 0;

            Update();
        }

        public void Cleanout(StatisticKey key)
        {
            // With this key's modifiers gone, UpdateKey has nothing to compute, so later reads
            // return the base value or list.
            _statValueList.Remove(key);
            _statValues.Remove(key);
            _statKeys.Remove(key);

            UpdateKey(key, true);
        }

        public override void Dispose()
        {
            // Cleanout's Update finds no modifiers, so the cleared entity is never read during
            // that pass.
            _entity = null;

            Cleanout();
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            // Only _order, the entity and the modifiers are written; the caches are not saved, and
            // LoadFromStream does not rebuild them, so call Update after loading to recompute.
            PersistEntitySerializer.WriteInt64(_order, stream);
            PersistEntitySerializer.WritePersistEntity(_entity, stream);

            PersistEntitySerializer.WriteInt32(_statKeys.Count, stream);
            foreach (var k in _statKeys)
            {
                // For each key: one byte for the key, the modifier count, then each modifier in
                // sorted order.
                PersistEntitySerializer.WriteByte((byte)k.Key, stream);
                PersistEntitySerializer.WriteInt32(k.Value.Count, stream);
                foreach (var kl in k.Value.Keys)
                {
                    kl.SaveToStream(stream);
                }
            }
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            _order = PersistEntitySerializer.ReadInt64(stream);
            _entity = PersistEntitySerializer.ReadPersistEntity<PersistEntity>(stream);

            // Existing modifiers are discarded without running their finalizers, and the two
            // caches are left as they are.
            _statKeys.Clear();
            int statKeyCount = PersistEntitySerializer.ReadInt32(stream);

            for (int i = 0; i < statKeyCount; i++)
            {
                StatisticKey key = (StatisticKey)PersistEntitySerializer.ReadByte(stream);
                SortedDictionary<StatKey, StatKey> tempKeyList = new SortedDictionary<StatKey, StatKey>();
                _statKeys[key] = tempKeyList;
                int keysCount = PersistEntitySerializer.ReadInt32(stream);
                for (int j = 0; j < keysCount; j++)
                {
                    StatKey sKey = new StatKey();
                    sKey.LoadFromStream(stream);
                    // Add places each modifier by CompareTo, so set modifiers return to the front
                    // whatever order the stream had.
                    tempKeyList.Add(sKey, sKey);
                }
            }
        }

        private void ValidateIntKey(StatisticKey key)
        {
            if (!StatisticKeyHelper.IsIntKey(key))
                throw new ArgumentException("Statistic key should be value key.", "key");
        }

        /// <summary>
        /// The condition is checked before the key, so a null condition raises
        /// ArgumentNullException even when the key type is also wrong.
        /// </summary>
        private void ValidateIntKeyAndCondition(StatisticKey key, ExistenceCondition condition)
        {
            if (condition == null)
                throw new ArgumentNullException("condition");

            ValidateIntKey(key);
        }

        private void ValidateObjectKey(StatisticKey key)
        {
            if (StatisticKeyHelper.IsIntKey(key))
                throw new ArgumentException("Statistic key should be reference key.", "key");
        }

        private void ValidateObjectKeyAndCondition(StatisticKey key, ExistenceCondition condition)
        {
            if (condition == null)
                throw new ArgumentNullException("condition");

            ValidateObjectKey(key);
        }

        private long GetNextOrder()
        {
            // An atomic increment that returns the new value, so after a reset the first modifier
            // gets order 1.
            return Interlocked.Increment(ref _order);
        }

        private void AddToStatKeys(StatisticKey key,
            bool force, int value, PersistEntity entity, bool isInteger, ExistenceCondition condition)
        {
            // get list of modifier of currently modified value characteristict of object
            SortedDictionary<StatKey, StatKey> keyList = null;

            // The sorted set for a key is created the first time a modifier is added for it.
            if (!_statKeys.TryGetValue(key, out keyList))
            {
                keyList = new SortedDictionary<StatKey, StatKey>();
                _statKeys[key] = keyList;
            }

            // initializing of object calculation characteristics
            if (!condition.Initialized)
            {
                // A condition with its own timer starts from that timer's time, otherwise from the
                // game's current timer; a condition that is already initialized keeps its start.
                if (condition.Timer != null)
                {
                    condition.Initialize(condition.Timer.CurrentTime);
                }
                else
                {
                    condition.Initialize(Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime);
                }
            }

            // add modification object to the end of modifications list to be calculated later
            StatKey statKey;
            // isInteger picks the StatKey constructor independently of the key type; RemoveValue
            // passes true with value 0.
            if (isInteger)
            {
                statKey = new StatKey(force, GetNextOrder(), key, value, condition);
            }
            else
            {
                statKey = new StatKey(force, GetNextOrder(), key, entity, condition);
            }

            // Add throws on a key that compares equal to one already present; each new modifier
            // gets a fresh order, so that does not happen among modifiers added since the last
            // reset.
            keyList.Add(statKey, statKey);

            // calculate value characteristic
            UpdateKey(key, false);
        }

        /// <summary>
        /// With removeModificators false, due modifiers are only applied; with true,
        /// IsRemovedFromCollection may also discard them first.
        /// </summary>
        private void UpdateKey(StatisticKey key, bool removeModificators)
        {
            // get base value object characteristic
            // from object to modify
            if (StatisticKeyHelper.IsIntKey(key))
            {
                UpdateIntKey(key, removeModificators);
            }
            else
            {
                UpdateObjectKey(key, removeModificators);
            }
        }

        private void UpdateObjectKey(StatisticKey statisticKey, bool removeModificators)
        {
            CalculateListValue(statisticKey, removeModificators);
        }

        private void UpdateIntKey(StatisticKey statisticKey, bool removeModificators)
        {
            CalculateIntValue(statisticKey,  removeModificators);
        }

        // Determines  is statKey need to be removed from list.
        // If it does, removes statKey from list.
        private bool IsRemovedFromCollection(SortedDictionary<StatKey, StatKey> keyList, StatKey statKey)
        {
            // A modifier without a condition or timer can't be evaluated, so it is dropped.
            if ((statKey.Condition == null) || (statKey.Condition.Timer == null))
            {
                RemoveKeyFromCollection(keyList, statKey);
                return true;
            }

            // Back on the general timer, modifiers tied to any other timer are dropped.
            if ((_currentTimer == _generalTimer) && (statKey.Condition.Timer != _generalTimer))
            {
                RemoveKeyFromCollection(keyList, statKey);
                return true;
            }

            // On another timer, general-timer modifiers are kept without checking, so they stay in
            // force unchanged.
            if ((_currentTimer != _generalTimer) && (statKey.Condition.Timer == _generalTimer))
            {
                return false;
            }

            // Same timer on both sides: the modifier is dropped once its condition fails.
            if (!statKey.Condition.Check())
            {
                RemoveKeyFromCollection(keyList, statKey);
                return true;
            }

            return false;
        }

        private bool NeedCheckCondition(ExistenceCondition condition)
        {
            // A timer mismatch in either direction always counts as due; otherwise the condition
            // decides from the current time. A false result skips the modifier for this pass
            // without removing it.
            if ((_currentTimer == _generalTimer) && (condition.Timer != _generalTimer))
            {
                return true;
            }

            if ((_currentTimer != _generalTimer) && (condition.Timer == _generalTimer))
            {
                return true;
            }

            return condition.NeedCheck(_currentTimer.CurrentTime);
        }

        private void RemoveKeyFromCollection(SortedDictionary<StatKey, StatKey> keyList, StatKey statKey)
        {
            // The finalizer and Destroy run only when the modifier was actually present, so
            // removing the same modifier twice runs them once.
            if (keyList.Remove(statKey) && (statKey.Condition != null))
            {
                if (statKey.Condition.Finalizer != null)
                {
                    statKey.Condition.Finalizer.Invoke();
                }
                statKey.Condition.Destroy();
            }
        }

        private void AddToList(List<PersistEntity> result, PersistEntity additional)
        {
            // Null entities and duplicates are skipped, so the list holds each entity at most
            // once.
            if ((additional != null) && (!result.Contains(additional)))
                result.Add(additional);
        }

        private PersistEntity GetSingleValueFromList(IList<PersistEntity> list)
        {
            if (list.Count > 0)
                return list[0];

            return null;
        }

        private void CalculateIntValue(StatisticKey statisticKey, bool removeModificators)
        {
            SortedDictionary<StatKey, StatKey> keyList;

            if (_statKeys.TryGetValue(statisticKey, out keyList))
            {
                int res = StatisticKeyHelper.GetActorBasePropertyValue(statisticKey, _entity);
                if (keyList.Count > 0)
                {
                    bool force = false;
                    // Iterates over a copy because modifiers are removed from keyList during the
                    // loop.
                    foreach (StatKey sKey in new List<StatKey>(keyList.Keys))
                    {
                        if (!NeedCheckCondition(sKey.Condition))
                            continue;

                        // condition check code
                        if (removeModificators)
                        {
                            // Only Update-driven passes discard modifiers here.
                            if (IsRemovedFromCollection(keyList, sKey))
                            {
                                continue;
                            }
                        }

                        // condition check code
                        if (sKey.Condition is SetValueCondition)
                        {
                            // Set modifiers sort first, so this overwrites the base before any
                            // addition; writing it into the entity makes it persist, and the
                            // modifier is then discarded.
                            res = sKey.Value;
                            StatisticKeyHelper.SetActorBasePropertyValue(statisticKey, _entity, res);
                            RemoveKeyFromCollection(keyList, sKey);
                        }
                        else if (sKey.Condition is RemoveValueCondition)
                        {
                            if (((RemoveValueCondition)sKey.Condition).RemoveAll)
                            {
                                // Removes every modifier ordered before this marker; modifiers
                                // after it survive.
                                foreach (StatKey innerKey in new List<StatKey>(keyList.Keys))
                                {
                                    if (innerKey == sKey)
                                        break;
                                    else
                                        RemoveKeyFromCollection(keyList, innerKey);
                                }
                            }
                            RemoveKeyFromCollection(keyList, sKey);
                            // The result restarts from the base property, dropping additions
                            // already applied in this pass; the base may already include a set
                            // applied earlier in the pass.
                            res = StatisticKeyHelper.GetActorBasePropertyValue(statisticKey, _entity);
                        }
                        else
                        {
                            // Example: base 10 with +2, forced 5 and +3 in that order gives 12,
                            // then 5, then +3 is ignored, so the result is 5; a later forced
                            // modifier still replaces an earlier one.
                            if (sKey.Force)
                            {
                                res = sKey.Value;
                                force = true;
                            }
                            else if (!force)
                            {
                                res += sKey.Value;
                            }
                        }
                    }
                }


                // The final number passes through StatisticHardLevelsHelper.GetLevel before it is
                // cached.
                _statValues[statisticKey] = StatisticHardLevelsHelper.GetLevel(statisticKey, res);
            }
        }

        private void CalculateListValue(StatisticKey statisticKey, bool removeModificators)
        {
            SortedDictionary<StatKey, StatKey> keyList;

            if (_statKeys.TryGetValue(statisticKey, out keyList))
            {
                // Starts from the entity's stored list; add modifiers append to it and remove
                // markers take entries out.
                List<PersistEntity> result = StatisticKeyHelper.GetActorBasePropertyValueList(statisticKey, _entity);

                if (keyList.Count > 0)
                {
                    // Maps each entity to the add modifiers seen for it so far in this pass, so a
                    // later remove marker can discard them.
                    Dictionary<PersistEntity, List<StatKey>> entityKeyPairs = new Dictionary<PersistEntity,List<StatKey>>();
                    foreach (StatKey sKey in new List<StatKey>(keyList.Keys))
                    {
                        if (!NeedCheckCondition(sKey.Condition))
                            continue;

                        // condition check code
                        if (removeModificators)
                        {
                            if (IsRemovedFromCollection(keyList, sKey))
                            {
                                continue;
                            }
                        }

                        // condition check code
                        if (sKey.Condition is RemoveValueCondition)
                        {
                            // Only modifiers ordered before the marker are affected: all of them
                            // for RemoveAll, otherwise those naming the target entity.
                            foreach (StatKey innerKey in new List<StatKey>(keyList.Keys))
                            {
                                if (innerKey == sKey)
                                    break;

                                if (((RemoveValueCondition)sKey.Condition).RemoveAll)
                                {
                                    RemoveKeyFromCollection(keyList, innerKey);
                                }
                                else
                                {
                                    if (((RemoveValueCondition)sKey.Condition).Entity == innerKey.Entity)
                                    {
                                        RemoveKeyFromCollection(keyList, innerKey);
                                    }
                                }
                            }
                            RemoveKeyFromCollection(keyList, sKey);
                            if (((RemoveValueCondition)sKey.Condition).RemoveAll)
                            {
                                // The gathered add modifiers all precede the marker and were
                                // already removed above, so these removals are no-ops.
                                foreach (List<StatKey> Key in entityKeyPairs.Values)
                                {
                                    foreach (StatKey innerKey in Key)
                                        RemoveKeyFromCollection(keyList, innerKey);
                                }
                                // Every entry in the result is removed from the entity's stored
                                // list before the result is cleared, so the removal persists
                                // beyond this pass.
                                for (int i = result.Count - 1; i >= 0; i--)
                                    StatisticKeyHelper.RemoveActorBasePropertyValueFromList(statisticKey, _entity, result[i]);
                                result.Clear();
                                entityKeyPairs.Clear();
                            }
                            else
                            {
                                // A single removal discards that entity's gathered add modifiers
                                // and takes it out of both the result and the entity's stored
                                // list.
                                if (entityKeyPairs.ContainsKey(((RemoveValueCondition)sKey.Condition).Entity))
                                {
                                    foreach (StatKey innerKey in entityKeyPairs[((RemoveValueCondition)sKey.Condition).Entity])
                                        RemoveKeyFromCollection(keyList, innerKey);
                                    entityKeyPairs.Remove(((RemoveValueCondition)sKey.Condition).Entity);
                                }
                                result.Remove(((RemoveValueCondition)sKey.Condition).Entity);
                                StatisticKeyHelper.RemoveActorBasePropertyValueFromList(statisticKey, _entity, ((RemoveValueCondition)sKey.Condition).Entity);
                            }
                        }
                        else
                        {
                            // Add modifier: the entity is included once, and the modifier is
                            // recorded under it for later removals.
                            AddToList(result, sKey.Entity);
                            List<StatKey> keysList;
                            if (entityKeyPairs.ContainsKey(sKey.Entity))
                                keysList = entityKeyPairs[sKey.Entity];
                            else
                            {
                                keysList = new List<StatKey>();
                                entityKeyPairs[sKey.Entity] = keysList;
                            }
                            keysList.Add(sKey);
                        }
                    }
                }

                // The computed list replaces any cached one for this key.
                _statValueList[statisticKey] = result;
            }
        }

        /// <summary>
        /// Returns all EffectConditions from sequence, which stores in current instance
        /// under key <paramref name="key"/> and have EffectType
        /// who is equal to effectType.
        /// </summary>
        /// <param name="key">Key to search EffectConditions for.</param>
        /// <param name="effectType">EffectType to check for.</param>
        /// <returns>Sequence of Telmero.Effects.EffectCondition.</returns>
        public IEnumerable<EffectCondition> GetEffectConditions(StatisticKey key, EffectType effectType)
        {
            // A key without modifiers yields an empty list.
            if (!_statKeys.ContainsKey(key))
            {
                return new List<EffectCondition>();
            }
            SortedDictionary<StatKey, StatKey> keyList;

            if (_statKeys.TryGetValue(key, out keyList))
            {
                // A deferred LINQ query that reads keyList when it is enumerated, so changes made
                // before then show up. It yields only EffectCondition conditions whose nested
                // effect type matches.
                var effectConditions =
                    keyList.Select(p => p.Key.Condition)
                        .OfType<EffectCondition>()
                        .Where(e => e.Effect.Effect.Effect.EffectType == effectType);
                return effectConditions;
            }
            return null;
        }
    }
}
