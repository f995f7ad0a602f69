using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// A skill an instructor competes with, and the value a challenger's roll in it must beat.
	/// </summary>
	[SerializableAttribute]
	public class CompeteSkill : NamedEntity
	{
		private Skill				_skill;
		private int					_value;

		public virtual Skill Skill
		{
			get { return _skill; }
			set { _skill = value; }
		}

		public	virtual int Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WriteInt32(_value, stream);
			PersistEntitySerializer.WritePersistEntity(_skill, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_value			= PersistEntitySerializer.ReadInt32(stream);
			_skill			= PersistEntitySerializer.ReadPersistEntity<Skill>(stream);
		}
	}
}
