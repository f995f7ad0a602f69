/*
 * Two effect wrappers, each adding one value to the base EffectEx data: the dominant
 * constellations of an astrology effect, and the winner of a combat. Each SaveToStream writes the
 * base data before its own value, and LoadFromStream reads them back in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telmero.Storage;
using ContentModel;

namespace Telmero.Wrappers
{
	[Serializable]
	public class AstrologyEffectEx : EffectEx
	{
		private List<Constellation> _domenantConstellations;
		public List<Constellation> DomenantConstellations
		{
			get { return _domenantConstellations; }
			set { _domenantConstellations = value; }
		}

		#region SerialisationSupportOperations

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WritePersistEntityList(_domenantConstellations, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_domenantConstellations = PersistEntitySerializer.ReadPersistEntityList<Constellation>(stream);
		}

		#endregion
	}

	[Serializable]
	public class CombatEffectEx : EffectEx
	{
		private PersistEntity _winner;
		public PersistEntity Winner
		{
			get { return _winner; }
			set { _winner = value; }
		}

		#region SerialisationSupportOperations

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WritePersistEntity(_winner, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			// The winner is read back as a general PersistEntity, so it may be any kind of
			// persisted entity.
			_winner = PersistEntitySerializer.ReadPersistEntity<PersistEntity>(stream);
		}
		#endregion
	}
}
