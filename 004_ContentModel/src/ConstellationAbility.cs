/*
 * Pairs an ability with the threshold it needs and stores both after the base fields, threshold
 * first; LoadFromStream reads them back in that same order.
 */
using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// An ability a constellation grants when the astrology effect's magnitude reaches
	/// Threshold.
	/// </summary>
	[SerializableAttribute]
	public class ConstellationAbility : PersistEntity
	{
		private Ability		_ability;
		/// <summary>
		/// A plain integer with no range check in this class.
		/// </summary>
		private int			_threshold;

		public virtual Ability Ability
		{
			get { return _ability; }
			set { _ability = value; }
		}

		public virtual int Threshold
		{
			get { return _threshold; }
			set { _threshold = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteInt32(_threshold, stream);
			PersistEntitySerializer.WritePersistEntity(_ability, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			// The order matches SaveToStream: the integer threshold before the ability reference.
			_threshold	= PersistEntitySerializer.ReadInt32(stream);
			_ability	= PersistEntitySerializer.ReadPersistEntity<Ability>(stream);
		}
	}
}
