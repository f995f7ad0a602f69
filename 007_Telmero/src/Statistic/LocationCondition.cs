/*
 * A statistic condition that holds while a given character's current location, as reported by the
 * visit system, is the stored location. It counts as always initialized and asks to be checked at
 * every hour. Its fields are written after the base data, character first and then location, and
 * loading reads them back in that same order.
 */
using System;
using System.IO;
using Telmero.DateAndTime;
using Telmero.Storage;
using ContentModel;

namespace Telmero.Statistic
{
    [Serializable]
    public class LocationCondition : ExistenceCondition
    {
        private Location _location;
        private Character _character;

        public Location Location
        {
            get { return _location; }
            set { _location = value; }
        }

        public Character Character
        {
            get { return _character; }
            set { _character = value; }
        }

        #region ICondition Members

        public override bool Initialized { get { return true; } }

        public override bool Check()
        {
            // Compares the location objects as references, so the result depends on the visit
            // system returning the same instance that was loaded.
            return Repository.Game.VisitSystem.GetCurrentLocation( _character ) == _location;
        }

        public override bool NeedCheck( TimeBasePointer checkHour )
        {
            // The check hour is ignored, because the location can change at any time.
            return true;
        }

        #endregion

        #region IStorable Members

        public override void SaveToStream( Stream stream )
        {
            base.SaveToStream( stream );
            PersistEntitySerializer.WritePersistEntity( _character, stream );
            PersistEntitySerializer.WritePersistEntity( _location, stream );
        }

        public override void LoadFromStream( Stream stream )
        {
            base.LoadFromStream( stream );
            _character = PersistEntitySerializer.ReadPersistEntity<Character>( stream );
            _location = PersistEntitySerializer.ReadPersistEntity<Location>( stream );
        }

        #endregion
    }
}
