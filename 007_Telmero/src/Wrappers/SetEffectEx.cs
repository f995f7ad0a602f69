/*
 * Effect wrapper that also carries a list of perk effects, created empty on first read of
 * PerkEffects and persisted after the base effect data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ContentModel;
using Telmero.Storage;
using Telmero.Wrappers;

namespace Telmero.Wrappers
{
	[Serializable]
	public class SetEffectEx : EffectEx, IPerksEffectsWrapper
	{
		private List<EffectEx> _perksEffects;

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

			PersistEntitySerializer.WritePersistEntityList(_perksEffects, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			// Loading replaces the list with whatever was stored, reading it after the base fields
			// in the same order as saving.
			_perksEffects = PersistEntitySerializer.ReadPersistEntityList<EffectEx>(stream);
		}
	}
}
