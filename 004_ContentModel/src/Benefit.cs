using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// An effect an exit or investigation grants on success when the best roll power is above
	/// Threshold; a Threshold of 0 always grants it.
	/// </summary>
	[SerializableAttribute]
	public class Benefit : PersistEntity
	{
		private int			_threshold;
		private Effect		_effect;

		public virtual int Threshold
		{
			get { return _threshold; }
			set { _threshold = value; }
		}

		public virtual Effect Effect
		{
			get { return _effect; }
			set { _effect = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteInt32(_threshold, stream);
			PersistEntitySerializer.WritePersistEntity(_effect, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_threshold	= PersistEntitySerializer.ReadInt32(stream);
			_effect		= PersistEntitySerializer.ReadPersistEntity<Effect>(stream);
		}
	}
}
