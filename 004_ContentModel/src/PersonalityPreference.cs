using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// How much a student likes effects that match a given effect: the value is added to the
	/// preference of each matching effect.
	/// </summary>
	[SerializableAttribute]
	public class PersonalityPreference : PersistEntity
	{
		private Effect								_effect;
		private int									_value;

		public virtual Effect Effect
		{
			get { return _effect; }
			set { _effect = value; }
		}

		public virtual int Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WritePersistEntity(_effect, stream);
			PersistEntitySerializer.WriteInt32(_value, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_effect = PersistEntitySerializer.ReadPersistEntity<Effect>(stream);
			_value = PersistEntitySerializer.ReadInt32(stream);
		}
	}
}
