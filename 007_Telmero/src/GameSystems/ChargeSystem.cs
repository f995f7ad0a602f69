/*
 * Tracks limited-use charges for each owner and action pair, along with a charge ceiling and a
 * usage count. Charges and ceilings are each stored as a list of ChargeCondition entries whose
 * values are summed. The first entry is a permanent basis that InitializeCharge creates lazily,
 * and later entries are bonuses that carry the caller's condition. The selection-based overloads
 * turn a target into owner and action pairs and forward them to the pair-based overloads. Reads,
 * use checks and the Expand methods initialize the pair first, while IncreaseCharge and
 * IncreaseChargeMaximum fail for a pair that has never been read or used.
 */
using System.Collections.Generic;
using System.IO;
using Telmero.Resolving;
using Telmero.Statistic;
using Telmero.Storage;
using Storage;
using ContentModel;

namespace Telmero.GameSystems
{
    [System.Serializable]
    public class ChargeSystem : BaseSystem
    {
        /// <summary>
        /// Starting ceiling for every newly initialized pair, whatever the action's own Charge is;
        /// an action with Charge 20 therefore starts with 20 charges against a ceiling of 15.
        /// </summary>
        private const int DefaultMax = 15;
        /// <summary>
        /// Charge entries per owner/action pair; the summed Value of a pair's entries is its
        /// current charge.
        /// </summary>
        private InUseExistenceConditionDictionarySystem<TwoObjectKey> _charges = new InUseExistenceConditionDictionarySystem<TwoObjectKey>();
        /// <summary>
        /// Ceiling entries per pair, summed the same way by GetChargeMaximum.
        /// </summary>
        private InUseExistenceConditionDictionarySystem<TwoObjectKey> _chargeMaximums = new InUseExistenceConditionDictionarySystem<TwoObjectKey>();

        /// <summary>
        /// Number of times each pair has been used; InitializeCharge seeds a zero entry for every
        /// pair it sees, including pairs whose action has Charge 0.
        /// </summary>
        private Dictionary<TwoObjectKey, int> _usages = new Dictionary<TwoObjectKey, int>();

        /// <summary>
        /// Delegates the periodic update to both condition dictionaries; the usage counts have no
        /// update step.
        /// </summary>
        public void Update()
        {
            _charges.Update();
            _chargeMaximums.Update();
        }

        /// <summary>
        /// An action is paired with the last entry of OwnerEntityList as its owner, while an item
        /// applies the change to each of its abilities with the item itself as owner. The item
        /// branch ignores the per-ability results and reports Success even when the item has no
        /// abilities or every ability fails.
        /// </summary>
        public SystemExecutionResult ExpandCharge(PersistEntity initiator, SelectionItemResolveInfo target, int points)
        {
            if (target == null || target.OwnerEntityList == null || target.OwnerEntityList.Count == 0)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            if (target.Entity is ActionEntityBase)
            {
                return ExpandCharge(
                    initiator,
                    target.OwnerEntityList[target.OwnerEntityList.Count - 1],
                    (ActionEntityBase)target.Entity,
                    points);
            }

            if (target.Entity is ItemInstance)
            {
                foreach (ItemAbility ability in ((ItemInstance)target.Entity).Abilities)
                {
                    ExpandCharge(initiator, target.Entity, ability.Ability, points);
                }

                return SystemExecutionResult.Success;
            }

            return SystemExecutionResult.DefaultFailure;
        }

        /// <summary>
        /// Adjusts only the basis entry, keeping it between 0 and the summed ceiling. With basis 3
        /// and ceiling 15, points 20 gives 23, which is cut to 15, and points -5 gives -2, which is
        /// raised to 0. The ceiling cut applies only to positive points, so a basis of 18 with
        /// points -2 becomes 16. Bonus entries are not touched.
        /// </summary>
        public SystemExecutionResult ExpandCharge(PersistEntity initiator, PersistEntity owner, ActionEntityBase entity, int points)
        {
            if (entity == null || owner == null || entity.Charge == 0)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // GetChargeMaximum initializes the pair, so the charge key below exists for any action
            // with a nonzero Charge. A ceiling of 0 or less skips the change but still returns
            // Success.
            int max = GetChargeMaximum(owner, entity);
            if (max > 0)
            {
                TwoObjectKey key = new TwoObjectKey(owner, entity);
                if (!_charges.ContainsKey(key))
                {
                    return SystemExecutionResult.DefaultFailure;
                }

                // Index 0 is the basis entry that InitializeValue created.
                int value = ((ChargeCondition)_charges[key][0]).Value;
                int result = value + points;
                if (result > max && points > 0)
                {
                    result = max;
                }
                ((ChargeCondition)_charges[key][0]).Value = result < 0 ? 0 : result;
            }

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Uses the same resolution rules as the selection-based ExpandCharge and forwards to the
        /// ceiling overload.
        /// </summary>
        public SystemExecutionResult ExpandChargeMaximum(PersistEntity initiator, SelectionItemResolveInfo target, int points)
        {
            if (target == null || target.OwnerEntityList == null || target.OwnerEntityList.Count == 0)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            if (target.Entity is ActionEntityBase)
            {
                return ExpandChargeMaximum(
                    initiator,
                    target.OwnerEntityList[target.OwnerEntityList.Count - 1],
                    (ActionEntityBase)target.Entity,
                    points);
            }

            if (target.Entity is ItemInstance)
            {
                foreach (ItemAbility ability in ((ItemInstance)target.Entity).Abilities)
                {
                    ExpandChargeMaximum(initiator, target.Entity, ability.Ability, points);
                }

                return SystemExecutionResult.Success;
            }

            return SystemExecutionResult.DefaultFailure;
        }

        /// <summary>
        /// Adds points to the basis ceiling entry and floors it at 0, with no upper bound.
        /// InitializeCharge creates a ceiling entry only when Charge is nonzero, so for an action
        /// with Charge 0 the lookup normally fails.
        /// </summary>
        public SystemExecutionResult ExpandChargeMaximum(PersistEntity initiator, PersistEntity owner, ActionEntityBase entity, int points)
        {
            if (entity == null || owner == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            InitializeCharge(owner, entity);
            TwoObjectKey key = new TwoObjectKey(owner, entity);
            if (!_chargeMaximums.ContainsKey(key))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            ((ChargeCondition)_chargeMaximums[key][0]).Value += points;
            if (((ChargeCondition)_chargeMaximums[key][0]).Value < 0)
            {
                ((ChargeCondition)_chargeMaximums[key][0]).Value = 0;
            }

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Uses the same resolution rules as ExpandCharge and passes the caller's condition along
        /// with each pair.
        /// </summary>
        public SystemExecutionResult IncreaseCharge(PersistEntity initiator, SelectionItemResolveInfo target, ExistenceCondition condition, int points)
        {
            if (target == null || target.OwnerEntityList == null || target.OwnerEntityList.Count == 0)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            if (target.Entity is ActionEntityBase)
            {
                return IncreaseCharge(
                    initiator,
                    target.OwnerEntityList[target.OwnerEntityList.Count - 1],
                    (ActionEntityBase)target.Entity,
                    condition,
                    points);
            }

            if (target.Entity is ItemInstance)
            {
                foreach (ItemAbility ability in ((ItemInstance)target.Entity).Abilities)
                {
                    IncreaseCharge(initiator, target.Entity, ability.Ability, condition, points);
                }

                return SystemExecutionResult.Success;
            }

            return SystemExecutionResult.DefaultFailure;
        }

        /// <summary>
        /// Appends a non-basis entry worth points that carries the given condition. It counts
        /// toward GetCharge alongside the basis and is not clamped to the ceiling. The pair is not
        /// initialized here, so the call fails until something such as GetCharge or
        /// CanUseActionEntity has created the basis entry.
        /// </summary>
        public SystemExecutionResult IncreaseCharge(PersistEntity initiator, PersistEntity owner, ActionEntityBase entity, ExistenceCondition condition, int points)
        {
            if (entity == null || owner == null || entity.Charge == 0)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            TwoObjectKey key = new TwoObjectKey(owner, entity);
            if (!_charges.ContainsKey(key))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            ChargeCondition itemCondition = Repository.Game.RootDB.CreateAndSaveObject<ChargeCondition>();
            itemCondition.IsBasis = false;
            itemCondition.Value = points;
            itemCondition.Condition = condition;
            _charges.Add(key, itemCondition);

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Selection-based entry point for ceiling bonuses, resolved the same way as ExpandCharge.
        /// </summary>
        public SystemExecutionResult IncreaseChargeMaximum(PersistEntity initiator, SelectionItemResolveInfo target, ExistenceCondition condition, int points)
        {
            if (target == null || target.OwnerEntityList == null || target.OwnerEntityList.Count == 0)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            if (target.Entity is ActionEntityBase)
            {
                return IncreaseChargeMaximum(
                    initiator,
                    target.OwnerEntityList[target.OwnerEntityList.Count - 1],
                    (ActionEntityBase)target.Entity,
                    condition,
                    points);
            }

            if (target.Entity is ItemInstance)
            {
                foreach (ItemAbility ability in ((ItemInstance)target.Entity).Abilities)
                {
                    IncreaseChargeMaximum(initiator, target.Entity, ability.Ability, condition, points);
                }

                return SystemExecutionResult.Success;
            }

            return SystemExecutionResult.DefaultFailure;
        }

        /// <summary>
        /// Appends a non-basis ceiling entry carrying the given condition and, like IncreaseCharge,
        /// needs the pair initialized beforehand. It does not reject actions with Charge 0, but
        /// such pairs normally have no ceiling entry to extend.
        /// </summary>
        public SystemExecutionResult IncreaseChargeMaximum(PersistEntity initiator, PersistEntity owner, ActionEntityBase entity, ExistenceCondition condition, int points)
        {
            if (entity == null || owner == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            TwoObjectKey key = new TwoObjectKey(owner, entity);
            if (!_chargeMaximums.ContainsKey(key))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            ChargeCondition itemCondition = Repository.Game.RootDB.CreateAndSaveObject<ChargeCondition>();
            itemCondition.IsBasis = false;
            itemCondition.Value = points;
            itemCondition.Condition = condition;
            _chargeMaximums.Add(key, itemCondition);

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Charge 0 marks an action with unlimited uses, so it returns true before any lookup;
        /// otherwise the summed charge must be positive.
        /// </summary>
        public bool CanUseActionEntity(PersistEntity owner, ActionEntityBase actionEntity)
        {
            if (actionEntity.Charge == 0)
            {
                return true;
            }

            InitializeCharge(owner, actionEntity);
            return GetCharge(owner, actionEntity) > 0;
        }

        /// <summary>
        /// Consumes one charge and counts the use. It does not call CanUseActionEntity itself; at
        /// zero charge DecreaseValue leaves the basis at 0 instead of going negative.
        /// </summary>
        public void UseActionEntity(PersistEntity owner, ActionEntityBase actionEntity)
        {
            // Must run first because it guarantees the usage entry exists, and the ++ below would
            // throw KeyNotFoundException on a missing Dictionary key. The lookup only finds that
            // entry if TwoObjectKey instances built from the same pair compare equal.
            InitializeCharge(owner, actionEntity);
            // DecreaseValue returns at once for Charge 0, so unlimited actions still get their use
            // counted.
            DecreaseValue(owner, actionEntity, 1, _charges);
            _usages[new TwoObjectKey(owner, actionEntity)]++;
        }

        /// <summary>
        /// Like GetCharge, this initializes the pair as a side effect and persists new basis
        /// entries on first read.
        /// </summary>
        public int GetChargeMaximum(PersistEntity owner, ActionEntityBase actionEntity)
        {
            return GetValue(owner, actionEntity, _chargeMaximums);
        }

        /// <summary>
        /// Returns 0 for an action with Charge 0, since no charge entry is ever created for one.
        /// </summary>
        public int GetCharge(PersistEntity owner, ActionEntityBase actionEntity)
        {
            return GetValue(owner, actionEntity, _charges);
        }

        /// <summary>
        /// Does not initialize the pair, so an unseen pair reads 0 without anything being created.
        /// </summary>
        public int GetUsageTimes(PersistEntity owner, ActionEntityBase actionEntity)
        {
            TwoObjectKey key = new TwoObjectKey(owner, actionEntity);
            if (_usages.ContainsKey(key))
            {
                return _usages[key];
            }

            return 0;
        }

        /// <summary>
        /// Takes value from a pair's entries, newest first, down to the basis at index 0. Spent
        /// non-basis entries are removed, and the basis is never removed and stops at 0. With
        /// entries [basis 2, bonus 1] and value 3, the bonus pays 1 and is removed, leaving 2; the
        /// basis then pays 2 and is set to 0, leaving [0].
        /// </summary>
        private void DecreaseValue(PersistEntity owner, ActionEntityBase actionEntity, int value, InUseExistenceConditionDictionarySystem<TwoObjectKey> system)
        {
            if (value <= 0 || actionEntity.Charge == 0)
            {
                return;
            }

            TwoObjectKey key = new TwoObjectKey(owner, actionEntity);
            if (system.ContainsKey(key))
            {
                List<ExistenceCondition> chargeList = system[key];
                // Walking backwards keeps RemoveAt from shifting the entries that are still to be
                // visited.
                for (int i = chargeList.Count - 1; i >= 0; i--)
                {
                    int charge = ((ChargeCondition)chargeList[i]).Value;
                    // Drops empty or negative bonus entries without letting them reduce the amount
                    // still owed.
                    if (charge <= 0 && i > 0)
                    {
                        chargeList.RemoveAt(i);
                        continue;
                    }
                    // This entry covers the rest, so subtract and stop, removing a bonus that
                    // reaches exactly 0.
                    if (charge >= value)
                    {
                        charge -= value;
                        if (charge == 0 && i > 0)
                        {
                            chargeList.RemoveAt(i);
                            break;
                        }
                        ((ChargeCondition)chargeList[i]).Value = charge;
                        break;
                    }
                    // This entry falls short, so take all of it and carry the remainder to the
                    // next older entry.
                    value -= charge;
                    ((ChargeCondition)chargeList[i]).Value = 0;
                    if (i > 0)
                    {
                        chargeList.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Sums Value across every entry for the pair, and a pair with no entry yields 0. The typed
        /// foreach casts each entry, so every entry must be a ChargeCondition.
        /// </summary>
        private int GetValue(PersistEntity owner, ActionEntityBase actionEntity, InUseExistenceConditionDictionarySystem<TwoObjectKey> system)
        {
            InitializeCharge(owner, actionEntity);

            TwoObjectKey key = new TwoObjectKey(owner, actionEntity);
            if (system.ContainsKey(key))
            {
                int result = 0;
                foreach (ChargeCondition charge in system[key])
                {
                    result += charge.Value;
                }

                return result;
            }

            return 0;
        }

        /// <summary>
        /// Creates the permanent basis entries the first time a pair is seen: the charge starts at
        /// the action's Charge and the ceiling at DefaultMax. Actions with Charge 0 get only a
        /// usage entry. Once the entries exist, repeated calls change nothing.
        /// </summary>
        private void InitializeCharge(PersistEntity owner, ActionEntityBase actionEntity)
        {
            if (actionEntity.Charge != 0)
            {
                InitializeValue(owner, actionEntity, actionEntity.Charge, _charges);
                InitializeValue(owner, actionEntity, DefaultMax, _chargeMaximums);
            }

            // The key is built with CreateObject and saved only when the pair is new, so repeated
            // calls do not persist duplicate keys.
            TwoObjectKey usageKey = Repository.Game.RootDB.CreateObject<TwoObjectKey>();
            usageKey.FirstObject = owner;
            usageKey.SecondObject = actionEntity;
            if (!_usages.ContainsKey(usageKey))
            {
                Repository.Game.RootDB.SaveObject(usageKey);
                _usages[usageKey] = 0;
            }
        }

        /// <summary>
        /// Adds a basis ChargeCondition, with IsBasis true and a PermanentDurationCondition started
        /// at the current game time, only when the pair has no entry in this dictionary yet. It
        /// becomes the pair's first entry, which ExpandCharge and DecreaseValue treat as the basis
        /// at index 0.
        /// </summary>
        private void InitializeValue(PersistEntity owner, ActionEntityBase actionEntity, int value, InUseExistenceConditionDictionarySystem<TwoObjectKey> system)
        {
            TwoObjectKey key = Repository.Game.RootDB.CreateObject<TwoObjectKey>();
            key.FirstObject = owner;
            key.SecondObject = actionEntity;
            if (!system.ContainsKey(key))
            {
                ChargeCondition initialCondition = Repository.Game.RootDB.CreateAndSaveObject<ChargeCondition>();
                initialCondition.IsBasis = true;
                initialCondition.Condition = Repository.Game.RootDB.CreateAndSaveObject<PermanentDurationCondition>();
                initialCondition.Condition.Initialize(Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime);
                initialCondition.Value = value;
                Repository.Game.RootDB.SaveObject(key);
                system.Add(key, initialCondition);
            }
        }

        /// <summary>
        /// Writes the base data, then the usages, charges and ceilings; LoadFromStream must read
        /// them in the same order.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteDictionary(_usages, stream);
            _charges.SaveToStream(stream);
            _chargeMaximums.SaveToStream(stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            PersistEntitySerializer.ReadDictionary(_usages, stream);
            // Both condition dictionaries are replaced with fresh instances before loading, while
            // _usages is read into the existing dictionary.
            _charges = new InUseExistenceConditionDictionarySystem<TwoObjectKey>();
            _charges.LoadFromStream(stream);
            _chargeMaximums = new InUseExistenceConditionDictionarySystem<TwoObjectKey>();
            _chargeMaximums.LoadFromStream(stream);
        }
    }

    /// <summary>
    /// One charge or ceiling entry: an amount plus the condition that governs whether it still
    /// holds. IsBasis marks the permanent starting entry.
    /// </summary>
    [System.Serializable]
    public class ChargeCondition : ExistenceCondition
    {
        public bool IsBasis;
        public int Value;
        public ExistenceCondition Condition;

        /// <summary>
        /// Needs checking only when both the base rules and the wrapped Condition say so. Condition
        /// must be set, or this throws NullReferenceException.
        /// </summary>
        public override bool NeedCheck(Telmero.DateAndTime.TimeBasePointer checkHour)
        {
            return base.NeedCheck(checkHour) && Condition.NeedCheck(checkHour);
        }

        /// <summary>
        /// Holds only while both the base check and the wrapped Condition hold.
        /// </summary>
        public override bool Check()
        {
            return base.Check() && Condition.Check();
        }

        /// <summary>
        /// After the base data the fields go in the order IsBasis, Value, Condition, and
        /// LoadFromStream reads them in that order.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteBoolean(IsBasis, stream);
            PersistEntitySerializer.WriteInt32(Value, stream);
            PersistEntitySerializer.WritePersistEntity(Condition, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            IsBasis = PersistEntitySerializer.ReadBoolean(stream);
            Value = PersistEntitySerializer.ReadInt32(stream);
            Condition = PersistEntitySerializer.ReadPersistEntity<ExistenceCondition>(stream);
        }
    }
}
