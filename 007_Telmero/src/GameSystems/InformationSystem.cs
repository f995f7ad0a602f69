/*
 * Tracks what each character knows about other game entities and decides which of their properties
 * that character may see. Knowledge is keyed by a (character, entity) pair: permanent grants sit
 * in one dictionary at the Full level, and grants limited by an existence condition sit in a
 * separate condition store that Update advances. Setting knowledge of an entity also grants its
 * related type entities, and informing about a location or item also informs about its abilities
 * and topics. Informing about a character who is already fully known goes to the blackmail system
 * instead. Initialize must run before InitializeCharacter, because it fills the public location
 * list that character setup iterates; all state is written and read back in one fixed stream
 * order.
 */
using System.Collections.Generic;

using Telmero.DateAndTime;
using Telmero.Objects;
using Telmero.Statistic;
using Telmero.Storage;

using ContentModel;

using IOStream = System.IO.Stream;

namespace Telmero.GameSystems
{
    /// <summary>
    /// System holding information about avaialable data.
    /// </summary>
    [System.Serializable]
    public class InformationSystem : BaseSystem
    {
        /// <summary>
        /// Owned sub-system; it is initialized, saved, reset and loaded together with this one.
        /// </summary>
        private BlackmailSystem               _blackmailSystem        = new BlackmailSystem();
        /// <summary>
        /// Permanent knowledge; SetInformationLevel only ever stores Full here, and loading
        /// restores whatever byte values were saved.
        /// </summary>
        private Dictionary<TwoObjectKey, InformationLevel>     _informations           = new Dictionary<TwoObjectKey, InformationLevel>();
        /// <summary>
        /// Time of the last direct grant per pair; only the main key of SetInformationLevel gets an
        /// entry, not the cascaded type keys.
        /// </summary>
        private Dictionary<TwoObjectKey, GeneralTime>          _lastDates              = new Dictionary<TwoObjectKey, GeneralTime>();
        /// <summary>
        /// Condition-limited knowledge; each key holds a list of conditions, and only the last one
        /// is read by GetInformationLevel.
        /// </summary>
        private InUseExistenceConditionDictionarySystem<TwoObjectKey>     _temporaryInformations  = new InUseExistenceConditionDictionarySystem<TwoObjectKey>();

        /// <summary>
        /// Stays null until Initialize or LoadFromStream runs.
        /// </summary>
        private IList<Location> _publicLocations;

        /// <summary>
        /// Gets blackmail system.
        /// </summary>
        public BlackmailSystem BlackmailSystem
        {
            get { return _blackmailSystem; }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            _blackmailSystem.Initialize();

            // Only location types named exactly "Public" match, and only the first match is used
            // below.
            IList<LocationType> publicLocationType = Repository.GetList<LocationType>(entity => ((LocationType)entity).Name == "Public");
            if (publicLocationType.Count > 0)
            {
                _publicLocations = Repository.GetList<Location>(entity => ((Location)entity).LocationType == publicLocationType[0]);
            }
            else
            {
                // An empty list keeps the loop in InitializeCharacter valid when no public
                // location type exists.
                _publicLocations = new List<Location>();
            }
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        public void Update()
        {
            _temporaryInformations.Update();
        }

        /// <summary>
        /// Initializes the character.
        /// </summary>
        /// <param name="character">The character.</param>
        public void InitializeCharacter(Character character)
        {
            // Familiars, spells and phemes the character already owns become fully known.
            InitializeEntities(character, StatisticKey.Familiars);
            InitializeEntities(character, StatisticKey.Spells);
            InitializeEntities(character, StatisticKey.Phemes);

            // Only wardrobe items are granted here; paperdoll and backpack instances are reached
            // only through SetInformationLevel on an Item template.
            IList<ItemInstance> items = Repository.Game.InventorySystem.GetInventory(character).Wardrobe;
            for (int i = 0; i < items.Count; i++)
            {
                SetInformationLevel(character, items[i]);
            }
            // A null owner location is ignored by the guard in SetInformationLevel.
            SetInformationLevel(character, Repository.Game.VisitSystem.GetOwnerLocation(character));
            for (int i = 0; i < _publicLocations.Count; i++)
            {
                // Goes through Inform rather than SetInformationLevel, so the abilities and topics
                // of each public location are granted too.
                Inform(character, character, _publicLocations[i]);
            }
            InitializeEntities(character, StatisticKey.Abilities);
            InitializeEntities(character, StatisticKey.Actions);

            IList<Skill> skills = Repository.Game.SkillSystem.GetSkills(character);
            for (int i = 0; i < skills.Count; i++)
            {
                SetInformationLevel(character, skills[i]);
            }
        }

        /// <summary>
        /// Determines whether [is property available] [the specified who].
        /// </summary>
        /// <param name="who">Who.</param>
        /// <param name="about">About.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        public bool IsPropertyAvailable(Character who, PersistEntity about, string propertyName)
        {
            // The about argument must be non-null, since its runtime type is read on the next line
            // even though a null entity would rate as Full.
            var level = GetInformationLevel(who, about);
            return IsPropertyAvailable(about.GetType(), level, propertyName);
        }

        /// <summary>
        /// Determines whether [is property available] [the specified about].
        /// </summary>
        /// <param name="about">About.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        public bool IsPropertyAvailable(PersistEntity about, string propertyName)
        {
            // Uses the player as the viewer; the player object is cast to Character.
            return IsPropertyAvailable((Character)Repository.Game.SystemObjects.Player, about, propertyName);
        }

        /// <summary>
        /// Determines whether [is property available] [the specified level].
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="level">The level.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        public bool IsPropertyAvailable(System.Type type, InformationLevel level, string propertyName)
        {
            // Properties are found by reflection on the runtime type, so a name that does not
            // exist on the type is never available, even at Full.
            var info = type.GetProperty(propertyName);
            if (level == InformationLevel.Full)
            {
                return info != null;
            }
            else if (info != null)
            {
                // At any level below Full these names are visible for every type. The test is a
                // substring search in the semicolon-joined list, so a name occurring inside an
                // entry also passes, for example Story or Sur.
                if ("Name;FirstName;Surname;Gender;DisplayName;Description".Contains(propertyName))
                {
                    return true;
                }
                // Exact type comparison: a subclass of Character, Instructor or Familiar gets only
                // the common list above.
                if (type == typeof(Character))
                {
                    if ("Description;StoryPhysicalDescription;StoryActionDescription;StoryAnecdotalDescription;College;Clazzes;Familiar".Contains(propertyName))
                    {
                        return true;
                    }
                }
                else if (type == typeof(Instructor))
                {
                    if ("Description;StoryPhysicalDescription;StoryActionDescription;StoryAnecdotalDescription;College;Clazzes".Contains(propertyName))
                    {
                        return true;
                    }
                }
                else if (type == typeof(Familiar))
                {
                    if ("Description;StoryPhysicalDescription;StoryActionDescription;StoryAnecdotalDescription;Type;BreedType;Character".Contains(propertyName))
                    {
                        return true;
                    }
                }
            }
            // Reached when the property is missing, or when a non-Full level meets a name outside
            // every list.
            return false;
        }

        /// <summary>
        /// Informs the specified initiator.
        /// </summary>
        /// <param name="initiator">The initiator.</param>
        /// <param name="target">The target.</param>
        /// <param name="subject">The subject.</param>
        /// <returns></returns>
        public SystemExecutionResult Inform(PersistEntity initiator, Character target, PersistEntity subject)
        {
            // Convenience overload that discards the blackmail flag.
            bool dummy;
            return Inform(initiator, target, subject, out dummy);
        }

        /// <summary>
        /// Informs the specified initiator.
        /// </summary>
        /// <param name="initiator">The initiator.</param>
        /// <param name="target">The target.</param>
        /// <param name="subject">The subject.</param>
        /// <param name="isBlackmail">If set to <c>true</c> [is blackmail].</param>
        /// <returns></returns>
        public SystemExecutionResult Inform(PersistEntity initiator, Character target, PersistEntity subject, out bool isBlackmail)
        {
            isBlackmail = false;
            // A character subject that the target already knows in full is not granted again; the
            // blackmail system is notified and the flag is set instead, skipping the ownership
            // steps below.
            if (subject is Character && GetInformationLevel(target, subject) == InformationLevel.Full)
            {
                BlackmailSystem.InformBlackmail(target, (Character)subject);
                isBlackmail = true;
            }
            else
            {
                // Knowledge is granted first; the branches below then add the subject to the
                // target's own collections where it is something the target can hold.
                SetInformationLevel(target, subject);

                if (subject is Pheme)
                {
                    // Phemes and spells are added to the target's statistics with a new
                    // permanent-duration condition, so they do not expire.
                    Repository.Game.StatisticSystem.GetEntityStatistic(target).AddValue(StatisticKey.Phemes, Repository.Game.RootDB.CreateAndSaveObject<PermanentDurationCondition>(), subject);
                }
                else if (subject is Skill)
                {
                    // A skill goes through the skill system with the initiator recorded, passing 0
                    // and null for the remaining arguments.
                    Repository.Game.SkillSystem.AddSkill(initiator, target, (Skill)subject, 0, null);
                }
                else if (subject is Spell)
                {
                    Repository.Game.StatisticSystem.GetEntityStatistic(target).AddValue(StatisticKey.Spells, Repository.Game.RootDB.CreateAndSaveObject<PermanentDurationCondition>(), subject);
                }
                else if (subject is Location)
                {
                    Location location = (Location)subject;
                    // Recursion passes the same initiator and target, so a location's abilities
                    // and topics follow the same Inform rules as the location itself.
                    foreach (var item in location.Abilities)
                    {
                        Inform(initiator, target, item);
                    }
                    foreach (var topic in location.Topics)
                    {
                        Inform(initiator, target, topic);
                    }
                }
                else if (subject is ItemInstance)
                {
                    foreach (var itemAbiilities in ((ItemInstance)subject).Abilities)
                    {
                        // Only the Ability of each item ability entry is informed, not the entry
                        // object.
                        Inform(initiator, target, itemAbiilities.Ability);
                    }
                }
            }
            // The result is Success on every path, including the blackmail path.
            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Gets the level of the data available to character about an <paramref name="entity"/>.
        /// </summary>
        /// <param name="character">The character.</param>
        /// <param name="entity">The entity.</param>
        /// <returns>
        /// Amount of available information.
        /// </returns>
        public InformationLevel GetInformationLevel(Character character, PersistEntity entity)
        {
            // These cases rate as Full without a lookup: no viewer, the system's DeusExMachina
            // object, no entity, universities, colleges, classes, the player, and the viewer's own
            // familiar. The null check on character comes before character.Familiar is read.
            if (character == null || character == Repository.Game.SystemObjects.DeusExMachina || entity == null
                || entity is University || entity is College || entity is Clazz || entity is Player || entity == character.Familiar)
            {
                return InformationLevel.Full;
            }

            // An item instance with a template is rated by its template, so knowing an Item covers
            // all of its instances.
            if (entity is ItemInstance && ((ItemInstance)entity).Template != null)
            {
                entity = ((ItemInstance)entity).Template;
            }

            // This key is a new object, so the lookup finds entries made by CreateKey only through
            // TwoObjectKey's equality.
            TwoObjectKey key = new TwoObjectKey(character, entity);
            
            InformationLevel level;
            // Permanent knowledge wins over any temporary grant for the same pair.
            if (_informations.TryGetValue(key, out level))
            {
                return level;
            }
            else if (_temporaryInformations.ContainsKey(key))
            {
                List<ExistenceCondition> list = _temporaryInformations[key];
                // The last condition in the key's list decides the level; earlier entries are not
                // consulted.
                return ((InformationLevelCondition)list[list.Count - 1]).InformationLevel;
            }

            return InformationLevel.None;
        }

        /// <summary>
        /// Gets the information level.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        public InformationLevel GetInformationLevel(PersistEntity entity)
        {
            return GetInformationLevel((Character)Repository.Game.SystemObjects.Player, entity);
        }

        /// <summary>
        /// Gets the character available entities.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="initiator">The initiator.</param>
        /// <returns></returns>
        public IList<T> GetFullInformationLevelEntities<T>(Character initiator)
            where T : PersistEntity
        {
            // Scans every repository entity of type T and keeps those the initiator knows in full,
            // so cost grows with the size of the repository.
            return Repository.GetList<T>(entity => GetInformationLevel(initiator, entity) == InformationLevel.Full);
        }

        /// <summary>
        /// Adds the information about entity.
        /// </summary>
        /// <param name="character">The character.</param>
        /// <param name="entity">The entity.</param>
        public void SetInformationLevel(Character character, PersistEntity entity)
        {
            // Same guard as GetInformationLevel, but here it means no grant is stored for these
            // cases.
            if (character == null || character == Repository.Game.SystemObjects.DeusExMachina || entity == null)
            {
                return;
            }

            TwoObjectKey key = CreateKey(character, entity);
            _informations[key] = InformationLevel.Full;
            // Only the main pair gets a timestamp; the related type keys below get just the level.
            _lastDates[key] = Repository.Game.NowDateTime;

            // Related types become known along with the entity; for example, granting a Spell also
            // grants its action types and then its spell types, because Spell is checked inside
            // the ActionEntityBase branch.
            if (entity is ActionEntityBase)
            {
                foreach (var actionType in ((ActionEntityBase)entity).ActionTypes)
                {
                    TwoObjectKey actionTypeKey = CreateKey(character, actionType);
                    _informations[actionTypeKey] = InformationLevel.Full;
                }

                if (entity is Spell)
                {
                    foreach (var spellType in ((Spell)entity).Types)
                    {
                        TwoObjectKey spellTypeKey = CreateKey(character, spellType);
                        _informations[spellTypeKey] = InformationLevel.Full;
                    }
                }
            }
            else if (entity is Familiar)
            {
                var familiarKey = CreateKey(character, ((Familiar)entity).Type);
                _informations[familiarKey] = InformationLevel.Full;
                familiarKey = CreateKey(character, ((Familiar)entity).BreedType);
                _informations[familiarKey] = InformationLevel.Full;
            }
            else if (entity is Item)
            {
                // Granting an Item template also grants its item type and every instance of it
                // that the character currently holds.
                var itemTypeKey = CreateKey(character, ((Item)entity).ItemType);
                _informations[itemTypeKey] = InformationLevel.Full;

                var inventory = Repository.Game.InventorySystem.GetInventory(character);

                // Paperdoll, backpack and wardrobe are merged so all three are searched in one
                // pass.
                List<ItemInstance> allItems = new List<ItemInstance>();
                allItems.AddRange(inventory.Paperdoll);
                allItems.AddRange(inventory.Backpack);
                allItems.AddRange(inventory.Wardrobe);

                foreach (var item in allItems)
                {
                    if (item.Template == entity)
                    {
                        TwoObjectKey itemKey = CreateKey(character, item);
                        _informations[itemKey] = InformationLevel.Full;
                    }
                }
            }
            else if (entity is ItemInstance)
            {
                // Granting an instance also grants its template, which is the entity
                // GetInformationLevel reads for instances.
                var itemTypeKey = CreateKey(character, ((ItemInstance)entity).Template);
                _informations[itemTypeKey] = InformationLevel.Full;
            }
            else if (entity is Location)
            {
                var itemTypeKey = CreateKey(character, ((Location)entity).LocationType);
                _informations[itemTypeKey] = InformationLevel.Full;
            }
            else if (entity is Monster)
            {
                var itemTypeKey = CreateKey(character, ((Monster)entity).MonsterType);
                _informations[itemTypeKey] = InformationLevel.Full;
            }
        }

        /// <summary>
        /// Adds information about entity.
        /// </summary>
        /// <param name="character">The character.</param>
        /// <param name="entity">The entity.</param>
        /// <param name="condition">The existence condition.</param>
        public void SetInformationLevel(Character character, PersistEntity entity, ExistenceCondition condition)
        {
            if (character == null || character == Repository.Game.SystemObjects.DeusExMachina || entity == null)
            {
                return;
            }

            // A permanent condition or a duration of zero ticks counts as a permanent grant and
            // takes the full path, including timestamps and related types.
            if (condition is PermanentDurationCondition || (condition is DurationCondition && ((DurationCondition)condition).Ticks == 0))
            {
                SetInformationLevel(character, entity);
                return;
            }

            TwoObjectKey key = CreateKey(character, entity);
            // Temporary grants are wrapped in an InformationLevelCondition carrying Full; unlike
            // permanent grants they cover only this pair and no related types.
            InformationLevelCondition levelCondition = Repository.Game.RootDB.CreateAndSaveObject<InformationLevelCondition>();
            levelCondition.ExistenceCondition = condition;
            levelCondition.InformationLevel = InformationLevel.Full;
            _temporaryInformations.Add(key, levelCondition);
        }

        /// <summary>
        /// Gets a named lore.
        /// </summary>
        /// <param name="loreName">Name of the lore.</param>
        /// <returns>
        /// Returns a named lore.
        /// </returns>
        public Lore GetNamedLore(string loreName)
        {
            // Linear scan of all Lore objects; the first one with a matching name is returned.
            foreach (Lore lore in Repository.Game.RootDB.GetList(typeof(Lore)))
            {
                if (lore.Name == loreName)
                {
                    return lore;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets named lore text.
        /// </summary>
        /// <param name="loreName">Name of the lore.</param>
        /// <returns>
        /// Returns a named lore text.
        /// </returns>
        public string GetNamedLoreText(string loreName)
        {
            Lore lore = GetNamedLore(loreName);
            if (lore != null)
            {
                return lore.Text;
            }

            // A missing lore yields an empty string instead of null.
            return string.Empty;
        }

        private TwoObjectKey CreateKey(Character character, PersistEntity entity)
        {
            // Keys come from the root database factory, so they are persistent entities that
            // SaveToStream writes with WritePersistEntity.
            TwoObjectKey key = Repository.Game.RootDB.CreateAndSaveObject<TwoObjectKey>();
            key.FirstObject = character;
            key.SecondObject = entity;
            return key;
        }

        /// <summary>
        /// Инициализирует сущности.
        /// </summary>
        /// <param name="character">Character.</param>
        /// <param name="key">Ключ.</param>
        private void InitializeEntities(Character character, StatisticKey key)
        {
            // The entities stored under the given statistic key for this character each become
            // fully known.
            List<PersistEntity> entities = Repository.Game.CharacterSystem.GetValues(character, key);
            for (int i = 0; i < entities.Count; i++)
            {
                SetInformationLevel(character, entities[i]);
            }
        }

#region ISerializationImplementor implementation.

        /// <summary>
        /// Saves from stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public override void SaveToStream(IOStream stream)
        {
            // The write order here must match LoadFromStream exactly: base, dates, blackmail,
            // levels, temporary store, public locations.
            base.SaveToStream(stream);
            // Each dictionary is written as a count followed by that many key and value records.
            PersistEntitySerializer.WriteInt32(_lastDates.Count, stream);
            foreach (KeyValuePair<TwoObjectKey, GeneralTime> pair in _lastDates)
            {
                PersistEntitySerializer.WritePersistEntity(pair.Key, stream);
                pair.Value.SaveToStream(stream);
            }

            _blackmailSystem.SaveToStream(stream);

            PersistEntitySerializer.WriteInt32(_informations.Count, stream);
            foreach (KeyValuePair<TwoObjectKey, InformationLevel> pair in _informations)
            {
                PersistEntitySerializer.WritePersistEntity(pair.Key, stream);
                // Levels are stored as single bytes, so InformationLevel values must fit in a
                // byte.
                PersistEntitySerializer.WriteByte((byte)pair.Value, stream);
            }
            _temporaryInformations.SaveToStream(stream);

            PersistEntitySerializer.WritePersistEntityList<Location>(_publicLocations, stream);
        }

        /// <summary>
        /// Loads from stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public override void LoadFromStream(IOStream stream)
        {
            base.LoadFromStream(stream);
            // Dictionaries are cleared before reading, so a load replaces the current state rather
            // than merging into it.
            _lastDates.Clear();
            int count = PersistEntitySerializer.ReadInt32(stream);
            for (int i = 0; i < count; i++)
            {
                TwoObjectKey key = PersistEntitySerializer.ReadPersistEntity<TwoObjectKey>(stream);
                // The time object is created first and then filled from the stream in place.
                _lastDates[key] = new GeneralTime();
                _lastDates[key].LoadFromStream(stream);
            }

            // Reset runs before loading so no earlier blackmail state survives the load.
            _blackmailSystem.Reset();
            _blackmailSystem.LoadFromStream(stream);

            _informations.Clear();
            count = PersistEntitySerializer.ReadInt32(stream);
            for (int i = 0; i < count; i++)
            {
                TwoObjectKey key = PersistEntitySerializer.ReadPersistEntity<TwoObjectKey>(stream);
                _informations[key] = (InformationLevel)PersistEntitySerializer.ReadByte(stream);
            }
            _temporaryInformations.LoadFromStream(stream);

            // The saved list replaces the one built in Initialize, so loading does not require
            // Initialize to have run.
            _publicLocations = PersistEntitySerializer.ReadPersistEntityList<Location>(stream);
        }

#endregion // ISerializationImplementor implementation.
    }
}
