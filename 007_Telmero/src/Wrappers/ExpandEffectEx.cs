/*
 * Expand effect wrapper that holds the wrapped effects of perks as a list of EffectEx, exposed
 * through IPerksEffectsWrapper. The list is persisted after the base wrapper data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telmero.Resolving;
using ContentModel;

namespace Telmero.Wrappers
{
    [Serializable]
    public class ExpandEffectEx : EffectEx, IPerksEffectsWrapper
    {
        private List<EffectEx> _perksEffects;

        public List<EffectEx> PerkEffects
        {
            // The list is created on first read, so callers can add perk effects without a null
            // check.
            get
            {
                if (_perksEffects == null)
                {
                    _perksEffects = new List<EffectEx>();
                }

                return _perksEffects;
            }
            set { _perksEffects = value; }
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            PersistEntitySerializer.WritePersistEntityList(_perksEffects, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            _perksEffects = PersistEntitySerializer.ReadPersistEntityList<EffectEx>(stream);
        }
    }
}
