/*
 * Holds two actors with a level and its maximum and minimum, and persists them through the storage
 * serializer after the base entity's own data.
 */
using System;
using System.IO;
using Telmero.Storage;

namespace ContentModel
{
    [Serializable]
	public class Relationship : PersistEntity
	{
        #region Private variables

        private Actor _firstActor;
        private Actor _secondActor;

        private int _level;
        private int _levelMaximum;
        private int _levelMinimum;

        #endregion //Private variables

        #region Properties

        /// <summary>
        /// The setter stores the value as given; nothing in this class checks it against
        /// LevelMinimum or LevelMaximum.
        /// </summary>
        public int Level
        { 
            get { return _level; }
            set {_level = value;}
        }

        public int LevelMaximum
        {
            get{ return _levelMaximum;}
            set { _levelMaximum = value; }
        }

        public int LevelMinimum
        {
            get { return _levelMinimum; }
            set { _levelMinimum = value; }
        }

        public Actor FirstActor
        {
            get { return _firstActor; }
            set { _firstActor = value; }
        }

        public Actor SecondActor
        {
            get { return _secondActor; }
            set { _secondActor = value; }
        }

        #endregion //Properties

        /// <summary>
        /// Only the actor references are dropped; the level fields keep their values, and the
        /// actors themselves are not disposed here.
        /// </summary>
        public override void Dispose()
        {
            FirstActor = null;
            SecondActor = null;
        }

        public override void SaveToStream(Stream stream)
        {
            // The base entity data goes first, then level, maximum and minimum, then both actors;
            // LoadFromStream reads in exactly this sequence, so changing the order in one method
            // breaks data saved by the other.
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteInt32(_level, stream);
            PersistEntitySerializer.WriteInt32(_levelMaximum, stream);
            PersistEntitySerializer.WriteInt32(_levelMinimum, stream);

            PersistEntitySerializer.WritePersistEntity(_firstActor, stream);
            PersistEntitySerializer.WritePersistEntity(_secondActor, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            
            _level = PersistEntitySerializer.ReadInt32(stream);
            _levelMaximum = PersistEntitySerializer.ReadInt32(stream);
            _levelMinimum = PersistEntitySerializer.ReadInt32(stream);

            // Actors are read back as entity references in the same order they were written.
            _firstActor = PersistEntitySerializer.ReadPersistEntity<Actor>(stream);
            _secondActor = PersistEntitySerializer.ReadPersistEntity<Actor>(stream);
        }
	}
}
