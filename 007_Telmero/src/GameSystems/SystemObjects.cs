/*
 * Holds the game-wide single objects: the records room location, the player, the deus ex machina
 * object and one attribute entity for each of seven attribute types. Initialize builds them,
 * reusing an existing records room found by name, and the properties and GetAttributeEntity hand
 * them out. SaveToStream and LoadFromStream write and read the same fields in the same order, with
 * the records room and deus ex machina stored inline and the rest stored as entity references.
 */
using System;
using System.Collections.Generic;
using ContentModel;
using System.IO;
using Storage;
using Telmero.Storage;
using Attribute = ContentModel.Attribute;

namespace Telmero.GameSystems
{
    [Serializable]
    public class SystemObjects : BaseSystem
    {
        /// <summary>
        /// Unlike the player and attributes, this and the deus ex machina object are serialized
        /// inline with their own data rather than as entity references.
        /// </summary>
        private Location _recordsRoom;
        private Player _player;
        private DeusExMachina _deusExMachina;
        private Attribute _charmAttribute;
        private Attribute _finesseAttribute;
        private Attribute _fitnessAttribute;
        private Attribute _insightAttribute;
        private Attribute _intelligenceAttribute;
        private Attribute _luckAttribute;
        private Attribute _strengthAttribute;

        #region Public properties
        public Player Player
        {
            get { return this._player; }
        }

        public Location RecordsRoom
        {
            get { return this._recordsRoom; }
        }

        public DeusExMachina DeusExMachina
        {
            get { return _deusExMachina; }
        }

        public Attribute CharmAttribute
        {
            get { return _charmAttribute; }
        }
        public Attribute FinesseAttribute
        {
            get { return _finesseAttribute; }
        }
        public Attribute FitnessAttribute
        {
            get { return _fitnessAttribute; }
        }
        public Attribute InsightAttribute
        {
            get { return _insightAttribute; }
        }
        public Attribute IntelligenceAttribute
        {
            get { return _intelligenceAttribute; }
        }
        public Attribute LuckAttribute
        {
            get { return _luckAttribute; }
        }
        public Attribute StrengthAttribute
        {
            get { return _strengthAttribute; }
        }

        #endregion

        public override void Initialize()
        {
			// Searches every Location in the root database for one whose trimmed name matches
			// exactly; with several matches the first one in the list is used.
			List<PersistEntity> list = Repository.Game.RootDB.GetList(typeof(Location),
				delegate(PersistEntity entity)
				{
					return entity is Location && ((Location)entity).Name.Trim() == "The Room of Records";
				});
			if (list.Count > 0)
				_recordsRoom = (Location)list[0];

			// With no match a new location is created with that name; it is made with
			// CreateObject, not CreateAndSaveObject, and is persisted through this class's inline
			// save below.
			if (_recordsRoom == null)
			{
				_recordsRoom = Repository.Game.RootDB.CreateObject<Location>();
				_recordsRoom.Name = "The Room of Records";
			}

            // A new player is created on each call; a loaded game gets its player from
            // LoadFromStream instead.
            _player = Repository.Game.RootDB.CreateAndSaveObject<Player>();

            _deusExMachina = Repository.Game.RootDB.CreateObject<DeusExMachina>();

            _charmAttribute = CreateAttribute(AttributeType.Charm);
            _finesseAttribute = CreateAttribute(AttributeType.Finesse);
            _fitnessAttribute = CreateAttribute(AttributeType.Fitness);
            _insightAttribute = CreateAttribute(AttributeType.Insight);
            _intelligenceAttribute = CreateAttribute(AttributeType.Intelligence);
            _luckAttribute = CreateAttribute(AttributeType.Luck);
            _strengthAttribute = CreateAttribute(AttributeType.Strength);
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
			// Each inline object is written as its Guid followed by its own stream data;
			// LoadFromStream reads the Guid first and reapplies it after loading the object.
			PersistEntitySerializer.WriteGuid(_recordsRoom.Guid, stream);
			_recordsRoom.SaveToStream(stream);
            PersistEntitySerializer.WriteGuid(_deusExMachina.Guid, stream);
            _deusExMachina.SaveToStream(stream);
            PersistEntitySerializer.WritePersistEntity(_player, stream);
            PersistEntitySerializer.WritePersistEntity(_charmAttribute, stream);
            PersistEntitySerializer.WritePersistEntity(_finesseAttribute, stream);
            PersistEntitySerializer.WritePersistEntity(_fitnessAttribute, stream);
            PersistEntitySerializer.WritePersistEntity(_insightAttribute, stream);
            PersistEntitySerializer.WritePersistEntity(_intelligenceAttribute, stream);
            PersistEntitySerializer.WritePersistEntity(_luckAttribute, stream);
            PersistEntitySerializer.WritePersistEntity(_strengthAttribute, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
			Guid tmpGuide = PersistEntitySerializer.ReadGuid(stream);
			// These two objects are rebuilt with new rather than through the root database, and
			// their Guid is set after LoadFromStream so the stored identity is what remains.
			_recordsRoom = new Location();
			_recordsRoom.LoadFromStream(stream);
			_recordsRoom.Guid = tmpGuide;
			tmpGuide = PersistEntitySerializer.ReadGuid(stream);
			_deusExMachina = new DeusExMachina();
			_deusExMachina.LoadFromStream(stream);
			_deusExMachina.Guid = tmpGuide;
            // The remaining fields must be read in exactly the order SaveToStream wrote them:
            // player, then charm, finesse, fitness, insight, intelligence, luck and strength.
            _player = PersistEntitySerializer.ReadPersistEntity<Player>(stream);
            _charmAttribute = PersistEntitySerializer.ReadPersistEntity<Attribute>(stream);
            _finesseAttribute = PersistEntitySerializer.ReadPersistEntity<Attribute>(stream);
            _fitnessAttribute = PersistEntitySerializer.ReadPersistEntity<Attribute>(stream);
            _insightAttribute = PersistEntitySerializer.ReadPersistEntity<Attribute>(stream);
            _intelligenceAttribute = PersistEntitySerializer.ReadPersistEntity<Attribute>(stream);
            _luckAttribute = PersistEntitySerializer.ReadPersistEntity<Attribute>(stream);
            _strengthAttribute = PersistEntitySerializer.ReadPersistEntity<Attribute>(stream);
        }

        #region Utils
        /// <summary>
        /// Maps an attribute type to the entity built in Initialize or loaded from the stream; any
        /// type outside the seven handled cases returns null.
        /// </summary>
        public Attribute GetAttributeEntity(AttributeType type)
        {
            switch (type)
            {
                case AttributeType.Fitness:
                    return FitnessAttribute;
                case AttributeType.Finesse:
                    return FinesseAttribute;
                case AttributeType.Charm:
                    return CharmAttribute;
                case AttributeType.Strength:
                    return StrengthAttribute;
                case AttributeType.Intelligence:
                    return IntelligenceAttribute;
                case AttributeType.Insight:
                    return InsightAttribute;
                case AttributeType.Luck:
                    return LuckAttribute;
            }
            return null;
        }

        /// <summary>
        /// Each call creates and saves a separate attribute entity, so calling Initialize again
        /// produces new entities rather than reusing the old ones.
        /// </summary>
        private Attribute CreateAttribute(AttributeType attributeType)
        {
            Attribute result = Repository.Game.RootDB.CreateAndSaveObject<Attribute>();
            result.Type = attributeType;
            return result;
        }
        #endregion
    }
}
