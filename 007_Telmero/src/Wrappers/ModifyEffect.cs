/*
 * Pairs an Effect with an integer magnitude and persists both after the base PersistEntity data.
 */
using System;
using System.IO;
using ContentModel;

namespace Telmero.Wrappers
{
    [Serializable]
    public class ModifyEffect : PersistEntity
    {
        private Effect _effect;
        private int _magnitude;

        public Effect Effect
        {
            get { return _effect; }
            set { _effect = value; }
        }

        public int Magnitude
        {
            get { return _magnitude; }
            set { _magnitude = value; }
        }

        public override void SaveToStream(Stream stream)
        {
            // The effect comes before the magnitude in the stream; LoadFromStream reads them in
            // that order, so changing one side needs the same change on the other.
            base.SaveToStream(stream);

            PersistEntitySerializer.WritePersistEntity(_effect, stream);
            PersistEntitySerializer.WriteInt32(_magnitude, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            _effect = PersistEntitySerializer.ReadPersistEntity<Effect>(stream);
            _magnitude = PersistEntitySerializer.ReadInt32(stream);
        }
    }
}
