/*
 * Wraps a pheme effect by wrapping its inner Effect for the same initiator, and takes that
 * wrapper's resolve status as its own. The inner wrapper is saved after the base state and read
 * back in the same order.
 */
using System;
using System.IO;
using Telmero.Resolving;
using ContentModel;
using Telmero.Statistic;
using Telmero.Storage;
using Storage;
using Telmero.GameSystems;
using Type = System.Type;

namespace Telmero.Wrappers
{
    [Serializable]
    public class PhemeEffectEx : WrapperBase
    {
        public PhemeEffect PhemeEffect
        {
            get
            {
                return Entity as PhemeEffect;
            }
        }


        private EffectEx _effect;

        public EffectEx EffectEx
        {
            get
            {
                return _effect;
            }
        }

        public override void Resolve()
        {
            // EffectEx stays null until Resolve or LoadFromStream runs.
            _effect = WrapperProvider.WrapEffect(Initiator, PhemeEffect.Effect, null);
            ResolveStatus = _effect.ResolveStatus;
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
