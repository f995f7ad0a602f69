/*
 * Pairs a skill with a calendar date and a day variance. It streams the skill reference, the date
 * reference and the variance in that order, and LoadFromStream reads them back in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Skill taught in a class, on a calendar day that may shift by up to Variance days.
	/// </summary>
	[SerializableAttribute]
	public class ClazzSkill : PersistEntity
	{
		private Skill								_skill;
		private DateAM								_skillCalendar;
		private int									_variance;

		public virtual Skill Skill
		{
			get { return _skill; }
			set { _skill = value; }
		}

		public virtual DateAM SkillCalendar
		{
			get { return _skillCalendar; }
			set { _skillCalendar = value; }
		}

		/// <summary>
		/// No range or sign check is made here, so a negative Variance is stored and streamed as
		/// given.
		/// </summary>
		public virtual int Variance
		{
			get { return _variance; }
			set { _variance = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			// Skill and date are written as entity references through WritePersistEntity, while
			// the variance is a raw Int32.
			PersistEntitySerializer.WritePersistEntity(_skill, stream);
			PersistEntitySerializer.WritePersistEntity(_skillCalendar, stream);
			PersistEntitySerializer.WriteInt32(_variance, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_skill = PersistEntitySerializer.ReadPersistEntity<Skill>(stream);
			_skillCalendar = PersistEntitySerializer.ReadPersistEntity<DateAM>(stream);
			_variance = PersistEntitySerializer.ReadInt32(stream);
		}
	}
}
