/*
 * Effect wrapper that refers to one other selected EffectEx. It persists that wrapper as a nested
 * persist entity after the base wrapper data and reads it back at the same point.
 */
using System;
using System.IO;
using Telmero.Resolving;
using ContentModel;

namespace Telmero.Wrappers
{
    [Serializable]
    public class ReferenceEffectEx : EffectEx
    {
        private EffectEx _effect;

        public EffectEx SelectedEffect
        {
            get { return _effect; }
            set { _effect = value; }
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            PersistEntitySerializer.WritePersistEntity(_effect, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            _effect = PersistEntitySerializer.ReadPersistEntity<EffectEx>(stream);
        }
    }
}
