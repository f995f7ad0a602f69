/*
 * Builds and queries a character's game state on top of the shared Repository.Game systems.
 * InitializeCharacter sets up a new character through the other systems, grants college and class
 * abilities, and splits study classes into morning and afternoon sets. GetValues is the main
 * query: it gathers abilities, actions, spells, AI options, items or visitation rights from the
 * character and the entities tied to it (familiar, classes, college, clique, locations, equipped
 * items), then screens the first four kinds through the prevent system. The only state held here
 * is a ControlSystem, created in Initialize or LoadFromStream and saved after the base data.
 */
namespace Telmero.GameSystems
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Telmero.Ability;


    using ContentModel;
    using Storage;
    using Statistic;
    using Wrappers;
    using Inventory;

    /// <summary>
    /// CharacterSystem class
    /// </summary>
    [Serializable]
    public class CharacterSystem : BaseSystem
    {
        /// <summary>
        /// Owned by this system and replaced with a fresh instance on Initialize and on load, so a
        /// reference taken earlier points to the old instance.
        /// </summary>
        private ControlSystem _controlSystem;
        /// <summary>
        /// Character system
        /// </summary>
        public ControlSystem ControlSystem
        {
            get { return _controlSystem; }
        }
        #region ISaveLoad Members
        /// <summary>
        /// <see cref="BaseSystem.SaveToStream"/>
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            // Base data is written first and the control system after it; LoadFromStream reads in
            // the same order, so the two methods must change together.
            base.SaveToStream(stream);
            _controlSystem.SaveToStream(stream);
        }

        /// <summary>
        /// <see cref="BaseSystem.LoadFromStream"/>
        /// </summary>
        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            // A new ControlSystem is built before reading, so loaded state never mixes with the
            // previous instance's state.
            _controlSystem = new ControlSystem();
            _controlSystem.LoadFromStream(stream);
        }
        #endregion
        /// <summary>
        /// Gets Character system adapter
        /// </summary>
        public CharacterSystemAdapter GetCharacterSystemAdapter(Character character)
        {
            // A null character gives a null adapter rather than an adapter over nothing, so
            // callers must check the result.
            if (character == null)
                return null;

            return new CharacterSystemAdapter(character, this);
        }
        /// <summary>
        /// Initializes character with given character system
        /// </summary>
        public void InitializeCharacter(Character character)
        {
            // These setups run before the class loop and the morning/afternoon split, which read
            // character.StudyClasses as it stands after them.
            Repository.Game.StatisticSystem.InitializeVitality(character);
            Repository.Game.ClazzSystem.InitializeCharacter(character);
            Repository.Game.SkillSystem.InitializeCharacter(character);
            Repository.Game.ExamSystem.StudySystem.InitializeCharacter(character);
            Repository.Game.RelationshipSystem.InitializeCharacter(character);

            // Characters that aren't Student give null here, which InitializePersonality ignores.
            InitializePersonality(character as Student);
            InitializeCollege(character);

            // Each study class grants its abilities under its own ClazzAbilityCondition.
            foreach (Clazz clazz in character.StudyClasses)
            {
                InitializeClazz(character, clazz);
            }

            // Works on a copy so removals don't touch StudyClasses. Classes are drawn at random
            // without replacement: the first count/2 go to the morning and the rest to the
            // afternoon. With 5 classes, 2 go to the morning and 3 to the afternoon; with 1, none
            // to the morning and 1 to the afternoon; with 0, neither loop runs.
            List<Clazz> list = new List<Clazz>(character.StudyClasses);
            int count = list.Count;
            int currentIndex;
            Clazz clazzValue;
            for (currentIndex = 0; currentIndex < count / 2; currentIndex++)
            {
                clazzValue = list[RandomGenerator.Next(list.Count)];
                character.MorningStudyClasses.Add(clazzValue);
                list.Remove(clazzValue);
            }
            // Continues from count/2 so the two loops together draw exactly count classes and
            // empty the copy.
            for (currentIndex = count / 2; currentIndex < count; currentIndex++)
            {
                clazzValue = list[RandomGenerator.Next(list.Count)];
                character.AfternoonStudyClasses.Add(clazzValue);
                list.Remove(clazzValue);
            }

            // Information and allowance setup run last, after the classes are split.
            Repository.Game.InformationSystem.InitializeCharacter(character);
            Repository.Game.AllowanceSystem.InitializeCharacter(character);
        }

        /// <summary>
        /// Initializes character with known abilities
        /// </summary>
        public void InitializeCollege(Character character)
        {
            // ReSharper disable JoinDeclarationAndInitializer
            List<PersistEntity> abilities;
            // ReSharper restore JoinDeclarationAndInitializer

            if (character == null)
                return;
            // No college means nothing is granted and no condition object is created.
            College college = character.College;
            if (college == null)
                return;

            // Reads the college's raw Abilities statistic, not the screened GetValues, so
            // prevention isn't applied when abilities are granted.
            abilities = Repository.Game.StatisticSystem.GetEntityStatistic(college).GetValues(StatisticKey.Abilities);
            // Each call creates and persists its own condition tying this grant to the character
            // and college.
            CollegeAbilityCondition condition = Repository.Game.RootDB.CreateAndSaveObject<CollegeAbilityCondition>();
            condition.Character = character;
            condition.College = college;

            Repository.Game.AbilitySystem.AddPersistentAbilitiesToStatistic(character, condition, abilities);
        }
        /// <summary>
        /// Initializes character with known abilities
        /// </summary>
        public void InitializeClazz(Character character, Clazz clazz)
        {
            List<PersistEntity> abilities;

            // Mirrors InitializeCollege for one class; nothing happens if either argument is null.
            if (character == null || clazz == null)
                return;

            abilities = Repository.Game.StatisticSystem.GetEntityStatistic(clazz).GetValues(StatisticKey.Abilities);
            ClazzAbilityCondition condition = Repository.Game.RootDB.CreateAndSaveObject<ClazzAbilityCondition>();
            condition.Character = character;
            condition.Clazz = clazz;

            Repository.Game.AbilitySystem.AddPersistentAbilitiesToStatistic(character, condition, abilities);
        }
        /// <summary>
        /// Gets persistence object number of given object on condition priority
        /// </summary>
        public int GetValue(PersistEntity entity, StatisticKey key)
        {
            // Reads the statistic store directly, without the gathering and prevent screening that
            // GetValues applies.
            return Repository.Game.StatisticSystem.GetEntityStatistic(entity).GetValue(key);
        }
        /// <summary>
        /// Gets persistence objects list of given object over condition priority
        /// </summary>
        public List<PersistEntity> GetValues(PersistEntity entity, StatisticKey key)
        {
            // ReSharper disable PossiblyMistakenUseOfParamsMethod
            List<PersistEntity> values;

            // Abilities, actions, spells and AI options are gathered from related entities and
            // then screened by CheckPrevent; item templates, item instances and visitation rights
            // are gathered but not screened; any other key reads the entity's own statistic as
            // stored.
            switch (key)
            {
                case StatisticKey.Abilities:
                    values = CheckPrevent(entity, GetAbilities(entity));
                    break;
                case StatisticKey.Actions:
                    values = CheckPrevent(entity, GetActions(entity));
                    break;
                case StatisticKey.Spells:
                    values = CheckPrevent(entity, GetSpells(entity));
                    break;
                case StatisticKey.AIOptions:
                    values = CheckPrevent(entity, GetAIOptions(entity));
                    break;
                case StatisticKey.ItemTemplates:
                    values = GetItemTemplates(entity);
                    break;
                case StatisticKey.ItemInstances:
                    values = GetItemInstances(entity);
                    break;
                case StatisticKey.VisitationRights:
                    values = GetVisitationRigths(entity);
                    break;
                default:
                    values = Repository.Game.StatisticSystem.GetEntityStatistic(entity).GetValues(key);
                    break;
            }
            // ReSharper restore PossiblyMistakenUseOfParamsMethod
            return values;
        }

        /// <summary>
        /// Only characters are screened; for any other entity the same list comes back unchanged.
        /// Entries that aren't ActionEntityBase are kept as they are. An action is dropped if it is
        /// prevented itself or any of its ActionTypes is. The result is a new list in input order.
        /// </summary>
        private List<PersistEntity> CheckPrevent(PersistEntity persistEntity, List<PersistEntity> entities)
        {
            if (!(persistEntity is Character))
                return entities;

            List<PersistEntity> returnEntities = new List<PersistEntity>();

            Character character = persistEntity as Character;
            PreventSystem preventSystem = Repository.Game.PreventSystem;
            ActionEntityBase action;

            for (int entityIndex = 0; entityIndex < entities.Count; entityIndex++)
            {

                action = entities[entityIndex] as ActionEntityBase;

                if (action != null)
                {
                    if (!preventSystem.IsPrevented(character, action) &&
                        !IsEntitiesPrevent(character, action.ActionTypes.OfType<PersistEntity>()))
                    {
                        // Non-spell actions pass straight through; a spell is kept only if none of
                        // its Types and none of its Phemes is prevented.
                        if (!(action is Spell) || (!IsEntitiesPrevent(character, ((Spell)action).Types.OfType<PersistEntity>()) && !IsEntitiesPrevent(character, ((Spell)action).Phemes.OfType<PersistEntity>())))
                            returnEntities.Add(action);
                    }
                }
                else
                {
                    returnEntities.Add(entities[entityIndex]);
                }
            }
            return returnEntities;
        }
        /// <summary>
        /// True as soon as one entry is prevented for the initiator; an empty sequence gives false.
        /// </summary>
        private bool IsEntitiesPrevent(Character initiator, IEnumerable<PersistEntity> actionTypes)
        {
            foreach (var actionType in actionTypes)
            {
                if (Repository.Game.PreventSystem.IsPrevented(initiator, actionType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets persistence object over condition priority
        /// </summary>
        public PersistEntity GetSingleValue(PersistEntity entity, StatisticKey key)
        {
            // First entry of the screened list, or null when it is empty; which entry comes first
            // follows the order in which GetValues gathered the values.
            return GetSingleValueFromList(GetValues(entity, key));
        }
        /// <summary>
        /// Returns list of all active persistent abilities
        /// </summary>
        public List<Ability> GetPersistentAbilities(Character initiator)
        {
            // Scans the ability system's started contexts for ones this initiator runs as an
            // AbilityExecutionContext with an AbilityExistenceCondition and an AbilityEx compiled
            // context, collecting each automatic ability once. These are the automatic abilities
            // that AddValue keeps out of the GetValues lists.
            List<Ability> abilities = new List<Ability>();

            foreach (ExecutionContext context in Repository.Game.AbilitySystem.GetContextList(new ContextState[] { ContextState.Started }))
            {
                if (context.Initiator == initiator && context is AbilityExecutionContext && context.Condition is AbilityExistenceCondition && context.CompiledContext is AbilityEx)
                {
                    if (((AbilityEx)context.CompiledContext).Ability.IsAutomatic && !abilities.Contains(((AbilityEx)context.CompiledContext).Ability))
                        abilities.Add(((AbilityEx)context.CompiledContext).Ability);
                }

            }
            return abilities;
        }

        /// <summary>
        /// Checks is combat conditions resolve
        /// </summary>
        public bool IsCombatContext(PersonalizedActor initiator)
        {
            // False for any actor that isn't a Character; a character counts only while a combat
            // is running and it is one of the combatants.
            return
                (initiator is Character) &&
                (Repository.Game.CombatSystem.IsCombat && Repository.Game.CombatSystem.IsCombatant((Character)initiator));
        }
        /// <summary>
        /// Checks is vendetta conditions resolve
        /// </summary>
        public bool IsVendettaContext(Character initiator)
        {
            return Repository.Game.VendettaSystem.IsCharacterInVendetta(initiator);
        }
        /// <summary>
        /// Checks is story conditions resolve
        /// </summary>
        public bool IsStoryContext(Character initiator)
        {
            // ReSharper disable PossiblyMistakenUseOfParamsMethod
            return Repository.Game.StorySystem.IsActorInStory(initiator);
            // ReSharper restore PossiblyMistakenUseOfParamsMethod
        }
        #region BaseSystem Members
        /// <summary>
        /// <see cref="BaseSystem.Initialize"/>
        /// </summary>
        public override void Initialize()
        {
            // The control system is created and initialised before the base class initialises.
            _controlSystem = new ControlSystem();
            _controlSystem.Initialize();

            base.Initialize();
        }
        #endregion
        #region Local Functions
        /// <summary>
        /// Copies the personality's prosecution chance onto the student; a null student or
        /// personality leaves Prosecution untouched.
        /// </summary>
        private void InitializePersonality(Student student)
        {
            if (student == null || student.Personality == null)
                return;

            student.Prosecution = student.Personality.ProsecutionChance;
        }

        /// <summary>
        /// Collects abilities, actions and spells, then adds abilities from every inventory item
        /// that the entity isn't already using. Item abilities are added directly, so they skip the
        /// duplicate and automatic-ability filtering that AddValue applies; GetValues then screens
        /// the whole result through CheckPrevent.
        /// </summary>
        private List<PersistEntity> GetAIOptions(PersistEntity entity)
        {
            List<PersistEntity> options = new List<PersistEntity>();

            options.AddRange(GetAbilities(entity));
            options.AddRange(GetActions(entity));
            options.AddRange(GetSpells(entity));
            // The entity is cast to Character with as, so a non-character entity passes null to
            // GetInventory. A missing inventory adds no item abilities.
            Telmero.Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory(entity as Character);
            if (inventory != null)
            for (int i = 0; i < inventory.InventoryItems.Count; i++)
            {
                ItemInstance itemInstance = inventory.InventoryItems[i];
                foreach (ItemAbility itemAbility in itemInstance.Abilities)
                {
                    if (!Repository.Game.AbilitySystem.IsAbilityInUse(entity, itemAbility.Ability))
                        options.Add(itemAbility.Ability);
                }
            }
            return options;
        }

        /// <summary>
        /// Gathers non-automatic abilities, each once, from the entity itself and, for a character,
        /// its familiar, classes, college, clique, locations from GetFullInformationLevelEntities
        /// and paperdoll items. The familiar, clique, each location and each item are skipped when
        /// prevented for the character; classes and college are not checked. Abilities already in
        /// use are then removed.
        /// </summary>
        private List<PersistEntity> GetAbilities(PersistEntity entity)
        {
            List<PersistEntity> abilities = new List<PersistEntity>();

            AddValues(abilities, Repository.Game.StatisticSystem.GetEntityStatistic(entity).GetValues(StatisticKey.Abilities));

            if (entity is Character)
            {
                Character character = (Character)entity;

                if (character.Familiar != null && !Repository.Game.PreventSystem.IsPrevented(character, character.Familiar))
                {
                    AddValues(abilities, Repository.Game.StatisticSystem.GetEntityStatistic(character.Familiar).GetValues(StatisticKey.Abilities));
                }

                foreach (var item in character.StudyClasses)
                {
                    AddValues(abilities, Repository.Game.StatisticSystem.GetEntityStatistic(item).GetValues(StatisticKey.Abilities));
                }

                if (character.College != null)
                {
                    AddValues(abilities, Repository.Game.StatisticSystem.GetEntityStatistic(character.College).GetValues(StatisticKey.Abilities));
                }
                if (character.Clique != null && !Repository.Game.PreventSystem.IsPrevented(character, character.Clique))
                {
                    AddValues(abilities, Repository.Game.StatisticSystem.GetEntityStatistic(character.Clique).GetValues(StatisticKey.Abilities));
                }
                foreach (var location in Repository.Game.InformationSystem.GetFullInformationLevelEntities<Location>(character))
                {
                    if (!Repository.Game.PreventSystem.IsPrevented(character, location))
                        AddValues(abilities, Repository.Game.StatisticSystem.GetEntityStatistic(location).GetValues(StatisticKey.Abilities));
                }
                // Only the paperdoll counts here; backpack items add no abilities. A missing
                // inventory adds none.
                var inventory = Repository.Game.InventorySystem.GetInventory(character);
                if (inventory != null)
                foreach (var itemInstance in inventory.Paperdoll)
                {
                    var preventSystem = Repository.Game.PreventSystem;
                    if (!preventSystem.IsItemPrevented(character, itemInstance))
                    {
                        AddValues(abilities, Repository.Game.StatisticSystem.GetEntityStatistic(itemInstance).GetValues(StatisticKey.Abilities));
                    }
                }
            }
            // Walks backwards so RemoveAt doesn't shift entries not yet checked; every gathered
            // entry is cast to Ability here, so all of them must be abilities.
            for (int i = abilities.Count - 1; i >= 0; i--)
                if (Repository.Game.AbilitySystem.IsAbilityInUse(entity, (Ability)abilities[i]))
                    abilities.RemoveAt(i);


            return abilities;
        }
        /// <summary>
        /// Uses the same sources as GetAbilities up to the college, without prevention checks and
        /// without clique, locations or items.
        /// </summary>
        private List<PersistEntity> GetActions(PersistEntity entity)
        {
            List<PersistEntity> actions = new List<PersistEntity>();

            AddValues(actions, Repository.Game.StatisticSystem.GetEntityStatistic(entity).GetValues(StatisticKey.Actions));

            if (entity is Character)
            {
                Character character = (Character)entity;

                if (character.Familiar != null)
                {
                    AddValues(actions, Repository.Game.StatisticSystem.GetEntityStatistic(character.Familiar).GetValues(StatisticKey.Actions));
                }

                foreach (var item in character.StudyClasses)
                {
                    AddValues(actions, Repository.Game.StatisticSystem.GetEntityStatistic(item).GetValues(StatisticKey.Actions));
                }

                if (character.College != null)
                {
                    AddValues(actions, Repository.Game.StatisticSystem.GetEntityStatistic(character.College).GetValues(StatisticKey.Actions));
                }
            }
            // Actions in use are removed only while a combat is running; outside combat they stay
            // listed.
            if (Repository.Game.CombatSystem.IsCombat)
            {
                for (int i = actions.Count - 1; i >= 0; i--)
                    if (Repository.Game.ActionSystem.IsActionInUse(entity, (ContentModel.Action)actions[i]))
                        actions.RemoveAt(i);
            }
            return actions;
        }
        /// <summary>
        /// Spells come only from the entity's own statistic; spells in use are removed only during
        /// combat.
        /// </summary>
        private List<PersistEntity> GetSpells(PersistEntity entity)
        {
            List<PersistEntity> spells = new List<PersistEntity>();

            AddValues(spells, Repository.Game.StatisticSystem.GetEntityStatistic(entity).GetValues(StatisticKey.Spells));

            if (Repository.Game.CombatSystem.IsCombat)
            {
                for (int i = spells.Count - 1; i >= 0; i--)
                    if (Repository.Game.SpellSystem.IsSpellInUse(entity, (Spell)spells[i]))
                        spells.RemoveAt(i);
            }
            return spells;
        }
        /// <summary>
        /// An entity that isn't a character gets an empty list.
        /// </summary>
        private List<PersistEntity> GetItemInstances(PersistEntity entity)
        {
            List<PersistEntity> itemInstances = new List<PersistEntity>();

            if (entity is Character)
            {
                Telmero.Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory((Character)entity);

                // Paperdoll items come before backpack items; an item in both would be listed
                // twice, since no duplicate check is made. A missing inventory gives none.
                if (inventory != null)
                {
                    itemInstances.AddRange(inventory.Paperdoll.ToArray());
                    itemInstances.AddRange(inventory.Backpack.ToArray());
                }
            }
            return itemInstances;
        }
        /// <summary>
        /// An entity that isn't a character gets an empty list.
        /// </summary>
        private List<PersistEntity> GetItemTemplates(PersistEntity entity)
        {
            List<PersistEntity> itemTemplates = new List<PersistEntity>();

            if (entity is Character)
            {
                Telmero.Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory((Character)entity);

                // Each template appears once even when several instances share it. A missing
                // inventory gives none.
                if (inventory != null)
                {
                    AddItemTemplatesToList(itemTemplates, inventory.Paperdoll);
                    AddItemTemplatesToList(itemTemplates, inventory.Backpack);
                }
            }
            return itemTemplates;
        }
        /// <summary>
        /// An entity that isn't a character gets an empty list.
        /// </summary>
        private List<PersistEntity> GetVisitationRigths(PersistEntity entity)
        {
            List<PersistEntity> visitationRigths = new List<PersistEntity>();

            if (entity is Character)
            {
                Character character = (Character)entity;

                // Rights come from every inventory item, the classes, the college and the clique,
                // none of them screened by prevention. A missing inventory adds none.
                var inventory = Repository.Game.InventorySystem.GetInventory(character);
                if (inventory != null)
                foreach (var item in inventory.InventoryItems)
                {
                    AddValues(visitationRigths, Repository.Game.StatisticSystem.GetEntityStatistic(item).GetValues(StatisticKey.VisitationRights));
                }
                foreach (var item in character.StudyClasses)
                {
                    AddValues(visitationRigths, Repository.Game.StatisticSystem.GetEntityStatistic(item).GetValues(StatisticKey.VisitationRights));
                }

                if (character.College != null)
                {
                    AddValues(visitationRigths, Repository.Game.StatisticSystem.GetEntityStatistic(character.College).GetValues(StatisticKey.VisitationRights));
                }

                if (character.Clique != null)
                {
                    AddValues(visitationRigths, Repository.Game.StatisticSystem.GetEntityStatistic(character.Clique).GetValues(StatisticKey.VisitationRights));
                }
            }
            return visitationRigths;
        }

        /// <summary>
        /// Adds each instance's template once, in order of first appearance.
        /// </summary>
        private void AddItemTemplatesToList(ICollection<PersistEntity> targetList, IEnumerable<ItemInstance> sourceList)
        {
            foreach (ItemInstance itemInstance in sourceList)
            {
                if (!targetList.Contains(itemInstance.Template))
                    targetList.Add(itemInstance.Template);
            }
        }
        private void AddValues(ICollection<PersistEntity> targetList, IEnumerable<PersistEntity> additionalList)
        {
            foreach (PersistEntity persistEntity in additionalList)
            {
                AddValue(targetList, persistEntity);
            }
        }

        /// <summary>
        /// Skips entries already in the target and any automatic ability, so every list built
        /// through AddValues holds each entity at most once and no automatic abilities.
        /// </summary>
        private void AddValue(ICollection<PersistEntity> targetList, PersistEntity additionalEntity)
        {
            if (!targetList.Contains(additionalEntity))
            {
                if (additionalEntity is Ability)
                {
                    if (!((Ability)additionalEntity).IsAutomatic)
                        targetList.Add(additionalEntity);
                }
                else
                {
                    targetList.Add(additionalEntity);
                }
            }
        }

        /// <summary>
        /// Null for an empty list, otherwise the first element.
        /// </summary>
        private PersistEntity GetSingleValueFromList(IList<PersistEntity> list)
        {
            if (list.Count > 0)
                return list[0];

            return null;
        }

        #endregion
    }
}
