/*
 * Effect wrapper that also holds the Location reached by an explore effect (ExploreImpl sets it
 * for the player) and persists it after the base effect data.
 */
using System;
using System.IO;
using ContentModel;

namespace Telmero.Wrappers
{
    [Serializable]
    public class ExploreEffectEx : EffectEx
    {
        public Location Location
        {
            get { return _location; }
            set { _location = value; }
        }

        private Location _location;

        public override void SaveToStream( Stream stream )
        {
            base.SaveToStream( stream );

            ContentModel.PersistEntitySerializer.WritePersistEntity( _location, stream );
        }

        public override void LoadFromStream( Stream stream )
        {
            base.LoadFromStream( stream );

            // The location is read back from the same position it was written to, after the base
            // data.
            _location = ContentModel.PersistEntitySerializer.ReadPersistEntity<Location>( stream );
        }
    }
}
