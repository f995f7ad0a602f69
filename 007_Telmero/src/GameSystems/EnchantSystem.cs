/*
 * Tracks enchanting for item instances, keyed per item: phemes queued as potential, phemes already
 * enchanted, and phemes used up by item abilities, plus an energy remainder worked out from the
 * item's quality and its template affinities. Players move potential phemes to enchanted through
 * EnchantPhemes, which rolls each pheme against an enchant chance. They turn a known spell whose
 * phemes are all enchanted into an item Ability through EnchantSpell. EnchantItemByAI runs the
 * same steps for an AI character in a loop until no spell fits. Pheme changes made with
 * recalculation are undone when energy would drop below zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telmero.AI;
using Telmero.Inventory;
using Telmero.Objects;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;
using Storage;

namespace Telmero.GameSystems
{
    using Ability = ContentModel.Ability;
    /// <summary>
    /// Game system that holds the per-item enchant state in the dictionaries declared at the end of
    /// the class; all keys are ItemInstance objects, so lookups follow the dictionary's key
    /// equality for that type.
    /// </summary>
    [Serializable]
    public class EnchantSystem : BaseSystem
    {
        /// <summary>
        /// Set by Initialize or by LoadFromStream; stays null if no skill named "Enchant" exists in
        /// the root database.
        /// </summary>
        private ContentModel.Skill _enchantSkill;

        public ContentModel.Skill EnchantSkill
        {
            get
            {
                return _enchantSkill;
            }
        }

        /// <summary>
        /// Scans the root database's Skill list and keeps the first entry named exactly "Enchant";
        /// the comparison is case-sensitive and later matches are ignored because of the break.
        /// </summary>
        public override void Initialize()
        {
            foreach (ContentModel.Skill skill in Repository.Game.RootDB.GetList(typeof (ContentModel.Skill)))
            {
                if ((skill).Name == "Enchant")
                {
                    _enchantSkill = skill;
                    break;
                }
            }
        }

        /// <summary>
        /// The write order here (base data, enchanted phemes, ability phemes, skill) must match the
        /// read order in LoadFromStream. Potential phemes and the energy remainder are not written.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteDictionaryList(_enchantedPhemes, stream);
            PersistEntitySerializer.WriteDictionaryList(_enchantedAbilityPhemes, stream);
            PersistEntitySerializer.WritePersistEntity(_enchantSkill, stream);
        }

        /// <summary>
        /// Reads back in the same order SaveToStream wrote: enchanted phemes, then ability phemes,
        /// then the skill. The two dictionaries are filled in place, which is why they can be
        /// readonly.
        /// </summary>
        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            PersistEntitySerializer.ReadDictionaryList(_enchantedPhemes, stream);
            PersistEntitySerializer.ReadDictionaryList(_enchantedAbilityPhemes, stream);
            _enchantSkill = PersistEntitySerializer.ReadPersistEntity<ContentModel.Skill>(stream);
        }

        /// <summary>
        /// Returns the inventory's InventoryItems list itself rather than a copy. The wardrobe is
        /// not included here, unlike the AI item choice in GetItemInstanceByAI.
        /// </summary>
        public List<ItemInstance> GetItemIntstancesForEnchant(Character initiator)
        {
            return Repository.Game.InventorySystem.GetInventory(initiator).InventoryItems;
        }

        /// <summary>
        /// Candidate phemes are those the initiator has full information about, as reported by the
        /// information system.
        /// </summary>
        public IList<Pheme> GetPhemesForEnchant(Character initiator)
        {
            return Repository.Game.InformationSystem.GetFullInformationLevelEntities<Pheme>(initiator);
        }

        /// <summary>
        /// Player-side enchant: every queued potential pheme for the item is rolled, all of them
        /// leave the potential list, and only the ones returned by the chance filter are added as
        /// enchanted. Both moves recompute energy and can be undone one by one if energy would go
        /// negative.
        /// </summary>
        public List<Pheme> EnchantPhemes(Character initiator, ItemInstance itemInstance)
        {
            List<Pheme> potentialPhemes = GetPotentialPhemes(itemInstance);
            List<Pheme> realPhemesToEnchant = FilterPhemesByEnchanteChance(initiator, itemInstance, potentialPhemes);
            // GetPotentialPhemes returns the live stored list and RemovePotentialPheme removes
            // from that same list, so iterating a copy avoids changing the collection while it is
            // enumerated.
            foreach (Pheme pheme in new List<Pheme>(potentialPhemes))
                RemovePotentialPheme(pheme, itemInstance, true);

            foreach (Pheme pheme in realPhemesToEnchant)
                AddEnchantedPheme(pheme, itemInstance, true);

            return realPhemesToEnchant;
        }

        /// <summary>
        /// Consumes the spell's phemes on the item and attaches a new Ability built from the spell.
        /// Returns null on any null argument, with nothing changed.
        /// </summary>
        public Ability EnchantSpell(Character initiator, ItemInstance itemInstance, Spell spell)
        {
            if (initiator == null || itemInstance == null || spell == null)
                return null;

            // Each pheme is moved from enchanted to ability phemes, so the total pheme count used
            // in the energy sum stays the same. Ability phemes are never removed afterwards and
            // keep counting against the item's quality.
            for (int i = 0; i < spell.Phemes.Count; i++)
            {
                RemoveEnchantedPheme(spell.Phemes[i], itemInstance);
                AddEnchantedAbilityPheme(itemInstance, spell.Phemes[i]);
            }

            Ability ability = CreateAbility(initiator, itemInstance, spell);

            // The ItemAbility links the new ability to the item's template with threshold 0 and is
            // added to this instance's Abilities list. IsValidTarget later reads the first entry
            // of that list.
            ItemAbility itemAbility = Repository.Game.RootDB.CreateAndSaveObject<ItemAbility>();
            itemAbility.Ability = ability;
            itemAbility.Item = itemInstance.Template;
            itemAbility.Threshold = 0;
            itemInstance.Abilities.Add(itemAbility);
            return ability;
        }

        /// <summary>
        /// Lists the initiator's spells whose every pheme is currently enchanted on the item.
        /// Matching uses Contains, so a spell listing the same pheme twice needs only one enchanted
        /// copy. Spells with no phemes never qualify.
        /// </summary>
        public List<Spell> GetPotentiallySpells(PersistEntity initiator, ItemInstance itemInstance)
        {
            if (initiator == null || itemInstance == null)
                return new List<Spell>();

            List<Spell> potentiallySpells = new List<Spell>();
            // Statistic values can hold other entity types; only entries that cast to Spell are
            // considered.
            List<PersistEntity> spells = Repository.Game.CharacterSystem.GetValues(initiator, StatisticKey.Spells);
            for (int i = 0; i < spells.Count; i++)
            {
                Spell spell = spells[i] as Spell;
                if (spell != null)
                {
                    bool success = true;
                    if (spell.Phemes.Count == 0)
                        success = false;

                    for (int j = 0; j < spell.Phemes.Count; j++)
                        if (!_enchantedPhemes.ContainsKey(itemInstance) || !_enchantedPhemes[itemInstance].Contains(spell.Phemes[j]))
                        {
                            success = false;
                            break;
                        }

                    if (success)
                        potentiallySpells.Add(spell);
                }
            }

            return potentiallySpells;
        }

        /// <summary>
        /// AI-driven enchant. The item is picked by GetItemInstanceByAI, and an empty list comes
        /// back when no item can be found or moved into the backpack. Each pass ranks spells,
        /// queues phemes for the best one, rolls them, and converts the first preferred spell that
        /// is now fully enchanted. The loop ends on the first pass where no spell can be converted.
        /// </summary>
        public List<Ability> EnchantItemByAI(Character initiator, ItemInstance itemInstance)
        {
            List<Ability> abilities = new List<Ability>();
            itemInstance = GetItemInstanceByAI(initiator);
            if (itemInstance == null)
                return abilities;

            // Stores the item's current energy before the loop so that EnergyReminder reads an
            // up-to-date value in GetValidSpells and SelectPhemesByAI.
            SetEnergyReminder(itemInstance);
            Spell spell;
            do
            {
                IList<Spell> preferredSpells = GetPreferredSpells(initiator, itemInstance);
                IList<Pheme> desiredPhemes = SelectPhemesByAI(itemInstance, preferredSpells);
                IList<Pheme> realPhemesToEnchant = FilterPhemesByEnchanteChance(initiator, itemInstance, desiredPhemes);

                // desiredPhemes is the live potential list from GetPotentialPhemes, so a copy is
                // iterated while entries are removed from it.
                foreach (Pheme pheme in new List<Pheme>(desiredPhemes))
                    RemovePotentialPheme(pheme, itemInstance, true);

                foreach (Pheme pheme in realPhemesToEnchant)
                    AddEnchantedPheme(pheme, itemInstance, true);

                // Picks the highest-ranked preferred spell that GetPotentiallySpells reports as
                // fully enchanted on the item.
                spell = SelectSpellByAI(GetPotentiallySpells(initiator, itemInstance), preferredSpells);
                if (spell != null)
                {
                    for (int i = 0; i < spell.Phemes.Count; i++)
                    {
                        RemoveEnchantedPheme(spell.Phemes[i], itemInstance);
                        AddEnchantedAbilityPheme(itemInstance, spell.Phemes[i]);
                    }

                    Ability ability = CreateAbility(initiator, itemInstance, spell);
                    ItemAbility itemAbility = Repository.Game.RootDB.CreateAndSaveObject<ItemAbility>();
                    itemAbility.Ability = ability;
                    itemAbility.Item = itemInstance.Template;
                    itemAbility.Threshold = 0;
                    itemInstance.Abilities.Add(itemAbility);
                    abilities.Add(ability);
                }
            } while (spell != null);

            return abilities;
        }

        /// <summary>
        /// Returns the stored list, not a copy, when the item has entries. Otherwise, or for a null
        /// item, it returns a new empty list that is not stored.
        /// </summary>
        public List<Pheme> GetPotentialPhemes(ItemInstance itemInstance)
        {
            if (itemInstance == null)
                return new List<Pheme>();

            if (_potentialPhemes.ContainsKey(itemInstance))
                return _potentialPhemes[itemInstance];
            return new List<Pheme>();
        }

        /// <summary>
        /// Public entry that guards against nulls and always recomputes energy, so the add is
        /// undone if the item has no energy left for it.
        /// </summary>
        public void AddPotentialPheme(Pheme pheme, ItemInstance itemInstance)
        {
            if (pheme == null || itemInstance == null)
                return;

            AddPotentialPheme(pheme, itemInstance, true);
        }

        /// <summary>
        /// Public entry that guards against nulls and removes with an energy recomputation.
        /// </summary>
        public void RemovePotentialPheme(Pheme pheme, ItemInstance itemInstance)
        {
            if (pheme == null || itemInstance == null)
                return;

            RemovePotentialPheme(pheme, itemInstance, true);
        }

        /// <summary>
        /// Same contract as GetPotentialPhemes: the live stored list if present, otherwise a fresh
        /// unstored empty list.
        /// </summary>
        public List<Pheme> GetEnchantedPhemes(ItemInstance itemInstance)
        {
            if (itemInstance == null)
                return new List<Pheme>();

            if (_enchantedPhemes.ContainsKey(itemInstance))
                return _enchantedPhemes[itemInstance];
            return new List<Pheme>();
        }

        /// <summary>
        /// Public entry that guards against nulls and removes with an energy recomputation.
        /// EnchantSpell and SelectPhemesByAI use it to drop enchanted phemes.
        /// </summary>
        public void RemoveEnchantedPheme(Pheme pheme, ItemInstance itemInstance)
        {
            if (pheme == null || itemInstance == null)
                return;

            RemoveEnchantedPheme(pheme, itemInstance, true);
        }

        /// <summary>
        /// Reads the last stored energy value and inserts 0 for an item not yet seen, so an unknown
        /// item reports no spare energy.
        /// </summary>
        private int EnergyReminder(ItemInstance itemInstance)
        {
            if (itemInstance == null)
                return 0;

            if (!_energyReminder.ContainsKey(itemInstance))
                _energyReminder[itemInstance] = 0;

            return _energyReminder[itemInstance];
        }

        /// <summary>
        /// Filters the initiator's spells to those that fit the item and are fully known. A spell
        /// fits when its pheme count is at most the spare energy plus the enchanted count and its
        /// target matches. For example, with 2 energy and 1 enchanted pheme, spells of up to 3
        /// phemes pass. If nothing remains, the AI character is made to act instead.
        /// </summary>
        private List<Spell> GetValidSpells(Character initiator, ItemInstance itemInstance)
        {
            List<PersistEntity> spells = Repository.Game.CharacterSystem.GetValues(initiator, StatisticKey.Spells);
            List<Spell> knownSpells = new List<Spell>();
            foreach (PersistEntity spell in spells)
                if (spell is Spell && (spell as Spell).Phemes.Count <= EnergyReminder(itemInstance) + GetEnchantedPhemes(itemInstance).Count && IsValidTarget(initiator, itemInstance, (Spell) spell))
                    knownSpells.Add((Spell) spell);

            // Iterates backwards so RemoveAt does not shift entries that are still to be checked.
            for (int i = knownSpells.Count - 1; i >= 0; i--)
            {
                bool isAble = true;
                if (Repository.Game.InformationSystem.GetInformationLevel(initiator, knownSpells[i]) != InformationLevel.Full)
                    isAble = false;

                foreach (Pheme pheme in knownSpells[i].Phemes)
                    if (Repository.Game.InformationSystem.GetInformationLevel(initiator, pheme) != InformationLevel.Full)
                    {
                        isAble = false;
                        break;
                    }

                if (!isAble)
                    knownSpells.RemoveAt(i);
            }

            // Fallback order when no spell is usable: raise the enchant skill if it is below its
            // maximum. Otherwise raise the first best school still below its maximum. If none is,
            // let the AI system pick another action. These calls act on the character; the
            // returned list is still empty.
            if (knownSpells.Count == 0)
            {
                if (Repository.Game.SkillSystem.GetActorSkillLevel(initiator, _enchantSkill) < Repository.Game.SkillSystem.GetActorSkillMaximum(initiator, _enchantSkill))
                    ExecuteExpandEnchantSkill(initiator);
                else
                {
                    bool hasExpanded = false;
                    foreach (ContentModel.Skill bestSchool in Repository.Game.SkillSystem.GetBestSchools(initiator))
                    {
                        if (Repository.Game.SkillSystem.GetActorSkillLevel(initiator, bestSchool) < Repository.Game.SkillSystem.GetActorSkillMaximum(initiator, bestSchool))
                        {
                            ExecuteExpandBestSkill(initiator, bestSchool);
                            hasExpanded = true;
                            break;
                        }
                    }
                    if (!hasExpanded)
                        ExecuteDifferentAction(initiator);
                }
            }
            return knownSpells;
        }

        /// <summary>
        /// Scores each valid spell for the AI and returns the spells in the order set by the
        /// comparer after personality preferences are added. Spells with no AI option state for
        /// this student are left out.
        /// </summary>
        private List<Spell> GetPreferredSpells(Character initiator, ItemInstance itemInstance)
        {
            List<PreferencedSpell> preferencedSpells = new List<PreferencedSpell>();
            IList<ContentModel.Skill> bestSchools = Repository.Game.SkillSystem.GetBestSchools(initiator);
            // One best school is picked at random, so the skill malus below compares against that
            // school's level and can differ between calls when several schools tie.
            int bestSkillLevel = Repository.Game.SkillSystem.GetActorSkillLevel(initiator, RootDB.GetRandomObject(bestSchools) as ContentModel.Skill);
            foreach (Spell spell in GetValidSpells(initiator, itemInstance))
            {
                AIOptionState aiOptionState = Repository.Game.AISystem.GetAIStateBag(initiator as Student).GetAIOptionState(spell);
                if (aiOptionState != null)
                {
                    // The expression 10 - (10 - Confidence) reduces to Confidence, so the base
                    // score is the option state's confidence.
                    PreferencedSpell preferencedSpell = new PreferencedSpell(spell, 10 - (10 - aiOptionState.Confidence));
                    preferencedSpell.PreferenceValue += GetAffinityMatchBonus(spell, itemInstance.Template.Affinities);
                    if ((spell).Rolls.Count > 0)
                        preferencedSpell.PreferenceValue -= GetSkillPreferenceMalus(initiator, spell, bestSkillLevel);
                    preferencedSpells.Add(preferencedSpell);
                }
            }

            if (preferencedSpells.Count == 0)
                return new List<Spell>();
            return GetPreferencedSpells(initiator, preferencedSpells);
        }

        /// <summary>
        /// Adds +2 for each affinity whose pheme is in the spell or whose spell type is among the
        /// spell's types when the affinity value is positive. Adds -2 when the value is zero or
        /// negative. Example: one positive pheme match and one negative type match give 0.
        /// </summary>
        private int GetAffinityMatchBonus(Spell spell, IEnumerable<Affinity> affinities)
        {
            int result = 0;
            foreach (Affinity affinity in affinities)
            {
                if (affinity.AffinityType == AffinityType.Pheme)
                {
                    if (spell.Phemes.Contains(affinity.Pheme))
                        result += affinity.Value > 0 ? 2 : -2;
                }
                else if (affinity.AffinityType == AffinityType.SpellType)
                {
                    if (spell.Types.Contains(affinity.SpellType))
                        result += affinity.Value > 0 ? 2 : -2;
                }
            }
            return result;
        }

        /// <summary>
        /// Only the first roll is looked at. For Uncertain or Success rolls the malus is how far
        /// the roll's skill trails the best-school level. For example, best 7 and roll skill 4 give
        /// 3 subtracted from the preference. A stronger roll skill gives a negative malus, which
        /// raises the preference.
        /// </summary>
        private int GetSkillPreferenceMalus(Character initiator, Spell spell, int bestSkillLevel)
        {
            int result = 0;
            if (spell.Rolls.Count == 0)
                return result;
            ContentModel.Roll roll = spell.Rolls[0].Roll;
            if (roll.RollType == RollType.Uncertain || roll.RollType == RollType.Success)
            {
                ContentModel.Skill skill = roll.Initiator.Skill;
                int rollSkillLevel = Repository.Game.SkillSystem.GetActorSkillLevel(initiator, skill);
                result = bestSkillLevel - rollSkillLevel;
            }
            return result;
        }

        /// <summary>
        /// Replaces the list with the scored and sorted one, then strips it down to the spells in
        /// that order.
        /// </summary>
        private List<Spell> GetPreferencedSpells(Character initiator, List<PreferencedSpell> preferencedSpells)
        {
            preferencedSpells = CalculatePreference(preferencedSpells, initiator as Student);
            List<Spell> spells = new List<Spell>();
            for (int i = 0; i < preferencedSpells.Count; i++)
                spells.Add(preferencedSpells[i].Spell);

            return spells;
        }

        /// <summary>
        /// Adds the personality preference value of every direct effect and every roll effect of
        /// each spell, then sorts in place with PreferencedSpellValueComparer. The student argument
        /// comes from an 'as' cast in the caller.
        /// </summary>
        private List<PreferencedSpell> CalculatePreference(List<PreferencedSpell> preferencedSpells, Student student)
        {
            IList<PersonalityPreference> preferences = student.Personality.Preferences;
            foreach (PreferencedSpell preferencedSpell in preferencedSpells)
            {
                foreach (Effect effect in ((ContentModel.ActionEntityBase) preferencedSpell.Spell).Effects)
                {
                    preferencedSpell.PreferenceValue += AIHelper.CalculateEffectPreference(effect, preferences);
                }
                foreach (RollEffectRelation roll in ((ContentModel.ActionEntityBase) preferencedSpell.Spell).Rolls)
                {
                    foreach (Effect effect in roll.Effects)
                    {
                        preferencedSpell.PreferenceValue += AIHelper.CalculateEffectPreference(effect, preferences);
                    }
                }
            }

            preferencedSpells.Sort(new PreferencedSpellValueComparer());
            return preferencedSpells;
        }

        private void ExecuteExpandBestSkill(Character initiator, ContentModel.Skill bestSchool)
        {
            AIHelper.ExecuteExpandSkill(initiator, bestSchool);
        }

        private void ExecuteExpandEnchantSkill(Character initiator)
        {
            AIHelper.ExecuteExpandSkill(initiator, EnchantSkill);
        }

        private void ExecuteDifferentAction(Character initiator)
        {
            ActionEx action = Repository.Game.AISystem.GetAIAction(initiator as Student);
            if (action != null)
                AIHelper.ExecuteAction(initiator, action);
        }

        /// <summary>
        /// A spell targets correctly when its first effect's target matches the first effect target
        /// of the item's first ability. Failing that, the spell's first effect must match the
        /// initiator itself. Only the first ability of the item is checked.
        /// </summary>
        private bool IsValidTarget(Character initiator, ItemInstance instance, Spell spell)
        {
            if (instance == null || spell == null || initiator == null)
                return false;

            Effect targetEffect = ((ContentModel.ActionEntityBase) spell).FirstEffect;
            Ability ability = null;
            if (instance.Abilities.Count > 0)
                ability = instance.Abilities[0].Ability;
            if (ability != null)
            {
                Effect abilityEffect = ((ContentModel.ActionEntityBase) ability).FirstEffect;
                if (abilityEffect != null && AIEffectMatchHelper.IsMatch(abilityEffect.Target, targetEffect.Target))
                    return true;
            }

            return AIEffectMatchHelper.IsMatch(targetEffect, initiator.Guid, initiator);
        }
        
        /// <summary>
        /// Pools the inventory items and the wardrobe, then keeps the items with the highest
        /// quality plus enchanted-pheme count. Among those it keeps the ones with the most
        /// enchanted phemes and picks one at random. Example: quality 5 with 1 enchanted and
        /// quality 6 with none both score 6, and the second step keeps the first item.
        /// </summary>
        private ItemInstance GetItemInstanceByAI(Character initiator)
        {
            List<ItemInstance> itemInstances = new List<ItemInstance>(Repository.Game.InventorySystem.GetInventory(initiator).InventoryItems);
            itemInstances.AddRange(Repository.Game.InventorySystem.GetInventory(initiator).Wardrobe);
            ItemInstance itemInstance;
            do
            {
                IList<ItemInstance> bestItems = GetBestEntitiesByCondition(itemInstances, delegate(object obj)
                {
                    return ((ItemInstance)obj).Quality + GetEnchantedPhemes((ItemInstance)obj).Count;
                });
                IList<ItemInstance> bestItemsWithEnchantSkill = GetBestEntitiesByCondition(bestItems, delegate(object obj)
                {
                    return GetEnchantedPhemes((ItemInstance)obj).Count;
                });

                if (bestItemsWithEnchantSkill.Count > 0)
                    itemInstance = bestItemsWithEnchantSkill[RandomGenerator.Next(bestItemsWithEnchantSkill.Count)];
                else
                    itemInstance = null;

                // A wardrobe item must reach the backpack before it is used. If the move fails,
                // that item is dropped from the pool and the selection repeats on the rest. The
                // loop stops once an item is chosen or the pool is empty.
                if (Repository.Game.InventorySystem.GetInventory(initiator).Wardrobe.Contains(itemInstance))
                {
                    MoveItemInstanceFromWardrobeToBackpack(initiator, itemInstance);
                    if (!Repository.Game.InventorySystem.GetInventory(initiator).InventoryItems.Contains(itemInstance))
                    {
                        itemInstances.Remove(itemInstance);
                        itemInstance = null;
                    }
                }
            } while (itemInstance == null && itemInstances.Count > 0);

            return itemInstance;
        }

        /// <summary>
        /// When the item does not fit, the whole backpack is moved into the wardrobe to make room.
        /// The item is then moved only if the inventory now accepts it; otherwise it stays in the
        /// wardrobe, and the caller detects that.
        /// </summary>
        private void MoveItemInstanceFromWardrobeToBackpack(Character initiator, ItemInstance itemInstance)
        {
            Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory(initiator);
            if (!inventory.IsPossibleAddItemToBackpack(itemInstance))
                foreach (ItemInstance inventoryInstance in inventory.Backpack)
                {
                    inventory.RemoveItemFromBackpack(inventoryInstance);
                    inventory.AddItemToWardrobe(inventoryInstance);
                }

            if (inventory.IsPossibleAddItemToBackpack(itemInstance))
            {
                inventory.RemoveItemFromWardrobe(itemInstance);
                inventory.AddItemToBackpack(itemInstance);
            }
        }

        /// <summary>
        /// Returns every element tied for the highest value of the condition. Starting at
        /// Int32.MinValue makes the first element always count as best. An empty input gives an
        /// empty list.
        /// </summary>
        private IList<T> GetBestEntitiesByCondition<T>(IEnumerable<T> collection, GetItemInstanceValueDelegate condition) where T : PersistEntity
        {
            IList<T> bestCharacters = new List<T>();
            int bestValue = Int32.MinValue;
            foreach (T character in collection)
            {
                int tmpStat = condition(character);
                if (tmpStat > bestValue)
                {
                    bestValue = tmpStat;
                    bestCharacters.Clear();
                }
                if (tmpStat == bestValue)
                    bestCharacters.Add(character);
            }
            return bestCharacters;
        }

        /// <summary>
        /// Rolls each desired pheme against one shared chance. A failed roll does not simply lose
        /// the pheme: a random pheme sharing one of its spell types is tried as a substitute. The
        /// substitute is kept only if the initiator fully knows it. Returns an empty list for a
        /// null initiator or item.
        /// </summary>
        private List<Pheme> FilterPhemesByEnchanteChance(Character initiator, ItemInstance itemInstance, IList<Pheme> desiredPhemes)
        {
            if (initiator == null || itemInstance == null)
                return new List<Pheme>();

            // Chance = roll power with the enchant skill and Cunning, plus the initiator's level
            // in the item template's enchant skill, plus bonuses for that skill. For example, 40 +
            // 30 + 35 = 105 is capped to 99, so success is never certain. There is no lower bound
            // here.
            int chance = Repository.Game.RollSystem.Power(initiator, EnchantSkill, AttributeType.Cunning) +
                Repository.Game.SkillSystem.GetActorSkillLevel(initiator, itemInstance.Template.EnchantSkill) +
                Repository.Game.RollSystem.BonusSystem.GetBonus(initiator, itemInstance.Template.EnchantSkill);

            if (chance > 99)
                chance = 99;

            List<Pheme> realPhemesToEnchant = new List<Pheme>();
            for (int i = 0; i < desiredPhemes.Count; i++)
            {
                if (ChanceGenerator.ChanceLessOrEqualRealized(chance))
                    realPhemesToEnchant.Add(desiredPhemes[i]);
                else
                {
                    List<PersistEntity> sameTypesPheme = new List<PersistEntity>();
                    // Collects, without duplicates or nulls, every pheme whose real spell types
                    // include any of the failed pheme's spell types. The failed pheme itself can
                    // be among them.
                    foreach (PhemeSpellType spellType in desiredPhemes[i].SpellTypes)
                        AddValues(sameTypesPheme, Repository.GetList(typeof (Pheme),
                                                                     entity =>
                                                                     ((Pheme) entity).RealSpellTypes.Contains(spellType.SpellType)));

                    Pheme pheme = (Pheme) RootDB.GetRandomObject(sameTypesPheme);
                    if (Repository.Game.InformationSystem.GetInformationLevel(initiator, pheme) == InformationLevel.Full && pheme != null)
                        realPhemesToEnchant.Add(pheme);
                }
            }
            return realPhemesToEnchant;
        }

        /// <summary>
        /// Walks the preferred spells in rank order and returns the first that is also in the list
        /// of enchantable spells, compared by reference. Returns null when none overlap, which ends
        /// the AI loop.
        /// </summary>
        private Spell SelectSpellByAI(IList<Spell> spells, IList<Spell> preferredSpells)
        {
            for (int i = 0; i < preferredSpells.Count; i++)
                for (int k = 0; k < spells.Count; k++)
                    if (spells[k] == preferredSpells[i])
                        return spells[k];
            return null;
        }

        /// <summary>
        /// Tries preferred spells in rank order to plan phemes for one of them. Enchanted phemes
        /// the spell does not use are removed from the item for good. Missing phemes are queued as
        /// potential while energy allows. If the queued and kept phemes cover the spell, leftover
        /// energy is filled with random phemes of that spell. Otherwise the queue is cleared and
        /// the next spell is tried.
        /// </summary>
        private IList<Pheme> SelectPhemesByAI(ItemInstance itemInstance, IList<Spell> preferredSpells)
        {
            for (int i = 0; preferredSpells.Count > 0 && i < preferredSpells.Count; i++)
            {
                Spell spell = preferredSpells[i];
                // This is a copy of the list from _enchantedPhemes, so RemoveAt below keeps it in step
                // with RemoveEnchantedPheme; enchanted phemes not used by this spell are dropped.
                List<Pheme> chosenPhemes = new List<Pheme>(GetEnchantedPhemes(itemInstance));
                int j;
                if (chosenPhemes.Count > 0)
                    for (j = chosenPhemes.Count - 1; j >= 0; j--)
                        if (!spell.Phemes.Contains(chosenPhemes[j]))
                        {
                            RemoveEnchantedPheme(chosenPhemes[j], itemInstance);
                            chosenPhemes.RemoveAt(j);
                        }

                // GetPhemeReminder changes its second argument, so it gets a copy to keep
                // chosenPhemes intact for the coverage check below.
                List<Pheme> phemesReminder = GetPhemeReminder(spell.Phemes, new List<Pheme>(chosenPhemes));
                foreach (Pheme pheme in phemesReminder)
                    if (EnergyReminder(itemInstance) > 0)
                        AddPotentialPheme(pheme, itemInstance);
                List<Pheme> potentialPhemes = new List<Pheme>(GetPotentialPhemes(itemInstance));
                List<Pheme> complete = new List<Pheme>(potentialPhemes);
                complete.AddRange(chosenPhemes);
                // The combined list is a fresh copy used only for this check, since
                // GetPhemeReminder removes matched entries from it.
                if (GetPhemeReminder(spell.Phemes, complete).Count == 0)
                {
                    while (EnergyReminder(itemInstance) > 0)
                        AddPotentialPheme(RootDB.GetRandomObject(spell.Phemes) as Pheme, itemInstance);
                    break;
                }
                else
                {
                    // Potential phemes are removed without an energy check so the whole queue is
                    // cleared even where single removals could fail the check.
                    for (j = potentialPhemes.Count - 1; j >= 0; j--)
                    {
                        RemovePotentialPheme(potentialPhemes[j], itemInstance, false);
                        potentialPhemes.RemoveAt(j);
                    }
                    RecalculateEnergyRemainder(itemInstance);
                }
            }
            return GetPotentialPhemes(itemInstance);
        }

        /// <summary>
        /// Multiset difference: each pheme in the first sequence that has an unused copy in the
        /// list consumes that copy, and the rest are returned. Example: spell phemes A, A, B
        /// against list A give A, B. The list argument is emptied of matched entries.
        /// </summary>
        private List<Pheme> GetPhemeReminder(IEnumerable<Pheme> phemes, ICollection<Pheme> list)
        {
            List<Pheme> absentPhemes = new List<Pheme>();
            foreach (Pheme p in phemes)
                if (!list.Contains(p))
                    absentPhemes.Add(p);
                else
                    list.Remove(p);
            return absentPhemes;
        }

        /// <summary>
        /// Adds the pheme to the item's potential list, creating the list if needed. With
        /// recalculation on, a result below zero energy removes the pheme again and recomputes, so
        /// the stored energy never goes negative.
        /// </summary>
        private void AddPotentialPheme(Pheme pheme, ItemInstance itemInstance, bool needCalculateQuality)
        {
            if (itemInstance == null)
                return;

            if (!_potentialPhemes.ContainsKey(itemInstance))
                _potentialPhemes[itemInstance] = new List<Pheme>();

            _potentialPhemes[itemInstance].Add(pheme);
            if (needCalculateQuality && !SetEnergyReminder(itemInstance))
            {
                _potentialPhemes[itemInstance].Remove(pheme);
                SetEnergyReminder(itemInstance);
            }
        }

        /// <summary>
        /// Same add-then-undo rule as AddPotentialPheme, applied to the enchanted list.
        /// </summary>
        private void AddEnchantedPheme(Pheme pheme, ItemInstance itemInstance, bool needCalculateQuality)
        {
            if (itemInstance == null)
                return;

            if (!_enchantedPhemes.ContainsKey(itemInstance))
                _enchantedPhemes[itemInstance] = new List<Pheme>();

            _enchantedPhemes[itemInstance].Add(pheme);
            if (needCalculateQuality && !SetEnergyReminder(itemInstance))
            {
                _enchantedPhemes[itemInstance].Remove(pheme);
                SetEnergyReminder(itemInstance);
            }
        }

        /// <summary>
        /// Removes one matching entry from the potential list. With recalculation on, the pheme is
        /// added back if energy would be negative afterwards.
        /// </summary>
        private void RemovePotentialPheme(Pheme pheme, ItemInstance itemInstance, bool needCalculateQuality)
        {
            if (itemInstance == null)
                return;

            if (_potentialPhemes.ContainsKey(itemInstance))
                _potentialPhemes[itemInstance].Remove(pheme);
            if (needCalculateQuality && !SetEnergyReminder(itemInstance))
            {
                _potentialPhemes[itemInstance].Add(pheme);
                SetEnergyReminder(itemInstance);
            }
        }

        /// <summary>
        /// Removes one matching entry from the enchanted list, with the same
        /// restore-on-negative-energy rule as RemovePotentialPheme.
        /// </summary>
        private void RemoveEnchantedPheme(Pheme pheme, ItemInstance itemInstance, bool needCalculateQuality)
        {
            if (itemInstance == null)
                return;

            if (_enchantedPhemes.ContainsKey(itemInstance))
                _enchantedPhemes[itemInstance].Remove(pheme);
            if (needCalculateQuality && !SetEnergyReminder(itemInstance))
            {
                _enchantedPhemes[itemInstance].Add(pheme);
                SetEnergyReminder(itemInstance);
            }
        }

        /// <summary>
        /// Ability phemes are appended without any energy check. The caller removes the same pheme
        /// from the enchanted list first, so the total count is unchanged.
        /// </summary>
        private void AddEnchantedAbilityPheme(ItemInstance itemInstance, Pheme pheme)
        {
            if (!_enchantedAbilityPhemes.ContainsKey(itemInstance))
                _enchantedAbilityPhemes[itemInstance] = new List<Pheme>();

            _enchantedAbilityPhemes[itemInstance].Add(pheme);
        }

        /// <summary>
        /// Builds a saved Ability copying the spell's descriptive, duel, chance and duration data.
        /// Its charge equals the item's quality. The ability is registered with each of its action
        /// types. New list objects are made for action types, rumors, effects and rolls, but the
        /// effect and rumor entries inside them are the spell's own objects.
        /// </summary>
        private Ability CreateAbility(Character initiator, ItemInstance itemInstance, ActionEntityBase spell)
        {
            Ability ability = Repository.Game.RootDB.CreateAndSaveObject<Ability>();
            (ability).Name = (spell).Name;
            ((ContentModel.ActionEntityBase) ability).Visualization = ((ContentModel.ActionEntityBase) spell).Visualization;
            ability.Duration = spell.Duration;
            ability.Description = spell.Description;
            ability.Method = spell.Method;
            ability.Practice = spell.Practice;
            ability.StoryActionDescription = spell.StoryActionDescription;
            ability.StoryAnecdotalDescription = spell.StoryAnecdotalDescription;
            ability.Charge = itemInstance.Quality;
            ability.DuelUse = spell.DuelUse;
            ability.DuelCost = spell.DuelCost;
            ability.SuccessChance = spell.SuccessChance;
            ability.SuccessChanceMagnitude = spell.SuccessChanceMagnitude;
            ability.FailureChance = spell.FailureChance;
            ability.FailureChanceMagnitude = spell.FailureChanceMagnitude;
            ability.Prerequisite = Repository.Game.RootDB.CreateObject<Prerequisite>();
            ability.DurationType = spell.DurationType;
            ability.ActionTypes = new List<ActionType>(spell.ActionTypes);
            foreach (ActionType type in ability.ActionTypes)
                type.ActionEntities.Add(ability);
            ability.RumorDescriptions = new List<RumorDescription>(spell.RumorDescriptions);
            ability.Effects = new List<Effect>(spell.Effects);
            ability.Rolls = new List<RollEffectRelation>();
            for (int i = 0; i < spell.Rolls.Count; i++)
            {
                RollEffectRelation rollEffect = Repository.Game.RootDB.CreateAndSaveObject<RollEffectRelation>();
                rollEffect.ActionBase = ability;
                rollEffect.Effects = new List<Effect>(spell.Rolls[i].Effects);
                ContentModel.Roll roll = spell.Rolls[i].Roll;
                ContentModel.Roll specialCase = null;
                // Uncertain rolls become Confirmed rolls, and Success rolls become Failure rolls
                // keeping the threshold. Both store the power the initiator has at enchant time,
                // so the item's ability keeps that strength. Other roll types reuse the spell's
                // roll object unchanged.
                switch (roll.RollType)
                {
                    case RollType.Uncertain:
                        int uncertainPower = Repository.Game.RollSystem.Power(initiator, roll.Initiator.Skill, roll.Initiator.Attribute);
                        specialCase = Repository.Game.RootDB.CreateAndSaveObject<ContentModel.Roll>();
                        specialCase.RollType = RollType.Confirmed;
                        specialCase.Power = uncertainPower;
                        specialCase.Target = roll.Target;
                        specialCase.Initiator = roll.Initiator;
                        break;
                    case RollType.Success:
                        int successPower = Repository.Game.RollSystem.Power(initiator, roll.Initiator.Skill, roll.Initiator.Attribute);
                        specialCase = Repository.Game.RootDB.CreateAndSaveObject<ContentModel.Roll>();
                        specialCase.RollType = RollType.Failure;
                        specialCase.Power = successPower;
                        specialCase.Threshold = roll.Threshold;
                        specialCase.Target = roll.Target;
                        specialCase.Initiator = roll.Initiator;
                        break;
                }
                rollEffect.Roll = specialCase ?? roll;
                ability.Rolls.Add(rollEffect);
            }
            return ability;
        }

        /// <summary>
        /// Stores the recomputed energy only when it is zero or more, so a failed change leaves the
        /// previous value in place. The return value tells callers whether to undo their change.
        /// </summary>
        private bool SetEnergyReminder(ItemInstance itemInstance)
        {
            int energyLeft = RecalculateEnergyRemainder(itemInstance);
            if (energyLeft >= 0)
                _energyReminder[itemInstance] = energyLeft;
            return energyLeft >= 0;
        }

        /// <summary>
        /// Energy = item quality minus the count of ability, enchanted and potential phemes, then
        /// adjusted by template affinities. Negative affinities apply first on the full list: a
        /// pheme affinity counts if the pheme is present, and a spell-type affinity counts once if
        /// any pheme has that type. Then each positive affinity refunds 1 per matching pheme, up to
        /// its value.
        /// </summary>
        private int RecalculateEnergyRemainder(ItemInstance itemInstance)
        {
            int energyLeft = 0;
            if (itemInstance == null)
                return energyLeft;

            int quality = itemInstance.Quality;
            List<Pheme> potentialPhemes = new List<Pheme>();
            if (_enchantedAbilityPhemes.ContainsKey(itemInstance))
                potentialPhemes.AddRange(_enchantedAbilityPhemes[itemInstance]);
            if (_enchantedPhemes.ContainsKey(itemInstance))
                potentialPhemes.AddRange(_enchantedPhemes[itemInstance]);
            if (_potentialPhemes.ContainsKey(itemInstance))
                potentialPhemes.AddRange(_potentialPhemes[itemInstance]);

            // Example: quality 5 with three phemes gives 2. A pheme affinity of -2 on a present
            // pheme brings it to 0. A +1 affinity on another present pheme raises it to 1.
            energyLeft = quality - potentialPhemes.Count;
            foreach (Affinity affinity in itemInstance.Template.Affinities)
                if (affinity.Value < 0)
                {
                    if (affinity.AffinityType == AffinityType.Pheme)
                    {
                        if (potentialPhemes.Contains(affinity.Pheme))
                        {
                            energyLeft += affinity.Value;
                        }
                    }
                    else if (affinity.AffinityType == AffinityType.SpellType)
                        for (int i = 0; i < potentialPhemes.Count; i++)
                            if (potentialPhemes[i].RealSpellTypes.Contains(affinity.SpellType))
                            {
                                energyLeft += affinity.Value;
                                break;
                            }
                }
            // Refunded phemes are removed from the working list, so two positive affinities cannot
            // both refund the same pheme. A spell-type refund takes matching phemes from the end
            // of the list.
            foreach (Affinity affinity in itemInstance.Template.Affinities)
                if (affinity.Value > 0)
                {
                    if (affinity.AffinityType == AffinityType.Pheme)
                    {
                        for (int i = 0; i < affinity.Value; i++)
                            if (potentialPhemes.Remove(affinity.Pheme))
                                energyLeft += 1;
                    }
                    else if (affinity.AffinityType == AffinityType.SpellType)
                        for (int i = 0; i < affinity.Value; i++)
                        {
                            int j = potentialPhemes.Count - 1;
                            for (; j >= 0 && !potentialPhemes[j].RealSpellTypes.Contains(affinity.SpellType); j--)
                            {
                            }
                            if (j >= 0)
                            {
                                potentialPhemes.RemoveAt(j);
                                energyLeft += 1;
                            }
                        }
                }

            return energyLeft;
        }

        /// <summary>
        /// Appends each non-null value not already in the target, so the target stays free of
        /// duplicates.
        /// </summary>
        private void AddValues(ICollection<PersistEntity> targetList, IEnumerable<PersistEntity> additionalList)
        {
            foreach (PersistEntity val in additionalList)
                if (!targetList.Contains(val) && val != null)
                    targetList.Add(val);
        }

        /// <summary>
        /// Last non-negative energy per item, written by SetEnergyReminder. EnergyReminder adds a 0
        /// entry for items not yet seen.
        /// </summary>
        private readonly Dictionary<ItemInstance, int> _energyReminder = new Dictionary<ItemInstance, int>();
        /// <summary>
        /// Phemes queued for an item but not yet rolled. EnchantPhemes and the AI loop empty this
        /// list after each roll.
        /// </summary>
        private readonly Dictionary<ItemInstance, List<Pheme>> _potentialPhemes = new Dictionary<ItemInstance, List<Pheme>>();
        /// <summary>
        /// Phemes successfully enchanted onto an item and not yet used by a spell;
        /// GetPotentiallySpells checks spells against this list.
        /// </summary>
        private readonly Dictionary<ItemInstance, List<Pheme>> _enchantedPhemes = new Dictionary<ItemInstance, List<Pheme>>();
        /// <summary>
        /// Phemes already used to create item abilities; they still count against the item's
        /// quality in the energy sum.
        /// </summary>
        private readonly Dictionary<ItemInstance, List<Pheme>> _enchantedAbilityPhemes = new Dictionary<ItemInstance, List<Pheme>>();

        /// <summary>
        /// Takes object rather than a typed item, so the conditions in GetItemInstanceByAI cast
        /// their argument back to ItemInstance.
        /// </summary>
        public delegate int GetItemInstanceValueDelegate(Object obj);
    }
}
