using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Perk of a class: its effect runs once for a character whose study of the class reaches the
	/// level given by Magnitude.
	/// </summary>
	[SerializableAttribute]
	public class ClazzPerk : PersistEntity
	{
		private int									_magnitude;
		private Effect								_effect;

		public virtual int Magnitude
		{
			get { return _magnitude; }
			set { _magnitude = value; }
		}

		public virtual Effect Effect
		{
			get { return _effect; }
			set { _effect = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WriteInt32(_magnitude, stream);
			PersistEntitySerializer.WritePersistEntity(_effect, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_magnitude = PersistEntitySerializer.ReadInt32(stream);
			_effect = PersistEntitySerializer.ReadPersistEntity<Effect>(stream);
		}
	}
}
