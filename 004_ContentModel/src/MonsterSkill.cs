/*
 * Pairs a skill reference with an integer level and persists them after the PersistEntity fields.
 * The skill is written as its Guid and the level as four bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Starting skill of an actor with its level value.
	/// </summary>
	[SerializableAttribute]
	public class MonsterSkill : PersistEntity
	{
		private Skill								_skill;
		private int									_value;

		public virtual Skill Skill
		{
			get { return _skill; }
			set { _skill = value; }
		}

		public virtual int Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WritePersistEntity(_skill, stream);
			PersistEntitySerializer.WriteInt32(_value, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			// If the skill's Guid is not in PersistentRepository, Skill reads back as null. Value
			// is still read, so the stream stays aligned.
			_skill = PersistEntitySerializer.ReadPersistEntity<Skill>(stream);
			_value = PersistEntitySerializer.ReadInt32(stream);
		}
	}
}
