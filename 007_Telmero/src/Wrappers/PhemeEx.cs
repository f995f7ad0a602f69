/*
 * Wraps a Pheme entity and keeps one PhemeEffectEx wrapper per Pheme effect, built by Resolve or
 * restored from a stream.
 */
using System;
using System.Collections.Generic;
using ContentModel;

namespace Telmero.Wrappers
{
    [Serializable]
    public class PhemeEx : WrapperBase
    {
        private List<PhemeEffectEx> _phemeEffects = new List<PhemeEffectEx>();

        public Pheme Pheme
        {
            // Null when the wrapped entity is not a Pheme.
            get { return Entity as Pheme; }
        }

        public List<PhemeEffectEx> PhemeEffects
        {
            get { return _phemeEffects; }
        }

        public List<EffectEx> Effects
        {
            get
            {
                // Builds a new list on every read, holding each wrapper's EffectEx in the same
                // order as PhemeEffects.
                var effects = new List<EffectEx>();
                foreach (PhemeEffectEx phemeEffect in PhemeEffects)
                {
                    effects.Add(phemeEffect.EffectEx);
                }
                return effects;
            }
        }

        public override void Resolve()
        {
            // Appends without clearing, so each call adds one more wrapper per Pheme effect, all
            // created with this wrapper's Initiator.
            foreach (PhemeEffect phemeEffect in Pheme.Effects)
            {
                PhemeEffectEx phemeEffectEx = WrapperProvider.WrapOtherEntity<PhemeEffectEx>(Initiator, phemeEffect);
                _phemeEffects.Add(phemeEffectEx);
            }
        }


        public override void SaveToStream(System.IO.Stream stream)
        {
            base.SaveToStream(stream);

            PersistEntitySerializer.WritePersistEntityList(_phemeEffects, stream);
        }

        public override void LoadFromStream(System.IO.Stream stream)
        {
            base.LoadFromStream(stream);

            // Loading replaces the wrapper list from the stream instead of rebuilding it through
            // Resolve.
            _phemeEffects = PersistEntitySerializer.ReadPersistEntityList<PhemeEffectEx>(stream);
        }
    }
}
