/*
 * An effect wrapper that carries a list of perk effects and saves that list after the base effect
 * data.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Common.Logger;

using Telmero.Resolving;
using Telmero.Resolving.Rules;
using Telmero.Storage;

using ContentModel;

namespace Telmero.Wrappers
{
    [Serializable]
    public class AddEffectEx : EffectEx, IPerksEffectsWrapper
    {
        private List<EffectEx> _perksEffects;
        /// <summary>
        /// The getter creates the list on first read so that it never returns null, but the setter
        /// accepts null.
        /// </summary>
        public List<EffectEx> PerkEffects
        {
            get
            {
                if (_perksEffects == null)
                {
                    _perksEffects = new List<EffectEx>();
                }
                return _perksEffects;
            }
            set
            {
                _perksEffects = value;
            }
        }
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            // Uses the field, so a list that was never read is passed as null; LoadFromStream
            // reads back in the same order, base data first, and replaces the field.
            PersistEntitySerializer.WritePersistEntityList(_perksEffects, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _perksEffects = PersistEntitySerializer.ReadPersistEntityList<EffectEx>(stream);
        }

        public AddEffectEx()
        {
        }
    }
}
