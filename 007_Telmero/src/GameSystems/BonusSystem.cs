/*
 * Keeps per-owner bonuses in three stores. Permanent sums are keyed by owner and effect type or
 * entity. Conditional bonuses are held with an existence condition. Defend bonuses are keyed by
 * the owner paired with itself. Every add, remove and lookup builds a new key object, so a lookup
 * can only find an earlier entry if the key types compare by their two objects. GetBonus adds the
 * permanent sum to each conditional value for the pair, Update forwards to both condition stores,
 * and all three stores are saved and loaded in one fixed order.
 */
using System;
using System.Collections.Generic;
using ContentModel;
using Telmero.Storage;
using Telmero.Statistic;

namespace Telmero.GameSystems
{
    [Serializable]
    public class BonusSystem : BaseSystem
    {
        #region Overrides of BaseSystem

        /// <summary>
        /// The order is dictionary, temporary, then defend, and it must match LoadFromStream
        /// exactly.
        /// </summary>
        public override void SaveToStream(System.IO.Stream stream)
        {
            PersistEntitySerializer.WriteDictionary(_bonuses, stream);
            _temporaryBonuses.SaveToStream(stream);
            _defendBonuses.SaveToStream(stream);
        }

        public override void LoadFromStream(System.IO.Stream stream)
        {
            PersistEntitySerializer.ReadDictionary(_bonuses, stream);
            _temporaryBonuses.LoadFromStream(stream);
            _defendBonuses.LoadFromStream(stream);
        }

        #endregion

        #region Bonus System

        public void AddBonus(PersistEntity owner, object bonusEntity, int value)
        {
            BaseTwoObjectKey key;

            // EffectType is tested before PersistEntity. Any other bonusEntity, including null,
            // makes the call do nothing.
            if (bonusEntity is EffectType)
            {
                EffectTypeTwoObjectKey effectTypeKey = Repository.Game.RootDB.CreateAndSaveObject<EffectTypeTwoObjectKey>();
                effectTypeKey.FirstObject = owner;
                effectTypeKey.SecondObject = (EffectType) bonusEntity;
                key = effectTypeKey;
            }
            else if (bonusEntity is PersistEntity)
            {
                TwoObjectKey entityKey = Repository.Game.RootDB.CreateAndSaveObject<TwoObjectKey>();
                entityKey.FirstObject = owner;
                entityKey.SecondObject = (PersistEntity) bonusEntity;
                key = entityKey;
            }
            else return;

            // Permanent bonuses accumulate. Adding 2 and then 3 for the same owner and entity
            // leaves 5, and a negative value lowers the total.
            if(!_bonuses.ContainsKey(key))
            {
                _bonuses[key] = 0;
            }
            _bonuses[key] += value;
        }

        /// <summary>
        /// In the conditional variant, the value is wrapped in a BonusCondition and added to
        /// _temporaryBonuses instead of being summed, so several conditional bonuses can sit under
        /// one key.
        /// </summary>
        public void AddBonus(PersistEntity owner, object bonusEntity, int value, ExistenceCondition condition)
        {
            BaseTwoObjectKey key;

            if(bonusEntity is EffectType)
            {
                EffectTypeTwoObjectKey effectTypeKey = Repository.Game.RootDB.CreateAndSaveObject<EffectTypeTwoObjectKey>();
                effectTypeKey.FirstObject = owner;
                effectTypeKey.SecondObject = (EffectType)bonusEntity;
                key = effectTypeKey;
            }
            else if(bonusEntity is PersistEntity)
            {
                TwoObjectKey entityKey = Repository.Game.RootDB.CreateAndSaveObject<TwoObjectKey>();
                entityKey.FirstObject = owner;
                entityKey.SecondObject = (PersistEntity) bonusEntity;
                key = entityKey;
            }
            else return;

            BonusCondition bonusCondition = Repository.Game.RootDB.CreateAndSaveObject<BonusCondition>();
            bonusCondition.ExistenceCondition = condition;
            bonusCondition.Bonus = value;
            _temporaryBonuses.Add(key, bonusCondition);
        }

        /// <summary>
        /// Drops the permanent total and all conditional bonuses for the pair; defend bonuses are
        /// left untouched.
        /// </summary>
        public void RemoveBonus(PersistEntity owner, object bonusEntity)
        {
            BaseTwoObjectKey key;

            if (bonusEntity is EffectType)
            {
                EffectTypeTwoObjectKey effectTypeKey = Repository.Game.RootDB.CreateAndSaveObject<EffectTypeTwoObjectKey>();
                effectTypeKey.FirstObject = owner;
                effectTypeKey.SecondObject = (EffectType)bonusEntity;
                key = effectTypeKey;
            }
            else if (bonusEntity is PersistEntity)
            {
                TwoObjectKey entityKey = Repository.Game.RootDB.CreateAndSaveObject<TwoObjectKey>();
                entityKey.FirstObject = owner;
                entityKey.SecondObject = (PersistEntity)bonusEntity;
                key = entityKey;
            }
            else return;

            // Dictionary.Remove returns false for an absent key rather than throwing, so no
            // presence check is needed here.
            _bonuses.Remove(key);
            if (_temporaryBonuses.ContainsKey(key))
            {
                _temporaryBonuses.Remove(key);
            }
        }

        public int GetBonus(PersistEntity owner, object bonusEntity)
        {
            int result = 0;
            
            BaseTwoObjectKey key;

            if (bonusEntity is EffectType)
            {
                EffectTypeTwoObjectKey effectTypeKey = Repository.Game.RootDB.CreateAndSaveObject<EffectTypeTwoObjectKey>();
                effectTypeKey.FirstObject = owner;
                effectTypeKey.SecondObject = (EffectType)bonusEntity;
                key = effectTypeKey;
            }
            else if (bonusEntity is PersistEntity)
            {
                TwoObjectKey entityKey = Repository.Game.RootDB.CreateAndSaveObject<TwoObjectKey>();
                entityKey.FirstObject = owner;
                entityKey.SecondObject = (PersistEntity)bonusEntity;
                key = entityKey;
            }
            else return result;

            // For example, a permanent 5 plus conditional bonuses of 2 and -1 gives 6. A pair with
            // no entries gives 0.
            if (_bonuses.ContainsKey(key))
            {
                result += _bonuses[key];
            }
            if (_temporaryBonuses.ContainsKey(key))
            {
                foreach(ExistenceCondition condition in _temporaryBonuses[key])
                {
                    // Only BonusCondition entries carry a value; any other condition in the list
                    // is skipped.
                    if(condition is BonusCondition)
                    {
                        result += ((BonusCondition) condition).Bonus;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Because the owner is used as both halves of the key, each owner has one slot that can
        /// hold any number of conditional defend values.
        /// </summary>
        public void AddDefendBonus(PersistEntity owner, int value, ExistenceCondition condition)
        {
            TwoObjectKey key = Repository.Game.RootDB.CreateAndSaveObject<TwoObjectKey>();
            key.FirstObject = owner;
            key.SecondObject = owner;

            BonusCondition bonusCondition = Repository.Game.RootDB.CreateAndSaveObject<BonusCondition>();
            bonusCondition.ExistenceCondition = condition;
            bonusCondition.Bonus = value;

            _defendBonuses.Add(key, bonusCondition);
        }

        public int GetDefendBonus(PersistEntity owner)
        {
            int result = 0;
            
            // This key is built with the constructor rather than through RootDB. Matching entries
            // added by AddDefendBonus relies on TwoObjectKey comparing by its two objects.
            TwoObjectKey key = new TwoObjectKey(owner, owner);

            if (_defendBonuses.ContainsKey(key))
            {
                foreach (ExistenceCondition condition in _defendBonuses[key])
                {
                    if (condition is BonusCondition)
                    {
                        result += ((BonusCondition) condition).Bonus;
                    }
                }
            }

            return result;
        }
       
        #endregion

        #region Update method
        /// <summary>
        /// Both conditional stores are refreshed; permanent bonuses carry no condition and are left
        /// alone.
        /// </summary>
        public void Update()
        {
            _temporaryBonuses.Update();
            _defendBonuses.Update();            
        }
        #endregion

        /// <summary>
        /// Holds the permanent totals. A key is present once an unconditional AddBonus has run for
        /// that pair, even if the total has come back to 0.
        /// </summary>
        private Dictionary<BaseTwoObjectKey, int> _bonuses
            = new Dictionary<BaseTwoObjectKey, int>(); // Effect Bonuses
        private InUseExistenceConditionDictionarySystem<BaseTwoObjectKey> _temporaryBonuses = new InUseExistenceConditionDictionarySystem<BaseTwoObjectKey>();
        private InUseExistenceConditionDictionarySystem<TwoObjectKey> _defendBonuses = new InUseExistenceConditionDictionarySystem<TwoObjectKey>();

    }
}
