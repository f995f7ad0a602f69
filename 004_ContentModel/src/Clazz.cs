/*
 * Describes a class with its instructor, main skill, enrolled characters, dated skills, perks,
 * exam dates, final weight and grading style, and persists them after the base entity.
 * PersistentRepository.UseStringCache chooses one of two paths for the Description text. With the
 * flag off, the text travels inside the stream. With it on, the text is read through GetFileText
 * and saved through SaveFileText during Serialize. The flag must have the same value when a stream
 * is written and when it is read back.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Class taught by an instructor: its students, the skills and perks it gives, and its midterm
	/// and final exams (FinalWeight is the final exam share of the grade, in percent).
	/// </summary>
	[SerializableAttribute]
	public class Clazz : NamedEntity
	{
		private string								_description;
		private Instructor							_instructor;
		private Skill								_classSkill;
		private IList<Character>					_characters;
		private IList<ClazzSkill>					_skills;
		private IList<ClazzPerk>					_clazzPerks;
		private DateAM								_midtermDate;
		private DateAM								_finalDate;
		private int									_finalWeight;
		private GradingStyle						_gradingStyle;

		public virtual string Description
		{
			get
			{
				// With the cache on, the getter ignores _description and returns the cached text
				// under the key "Description", so a value set through the setter is not what this
				// getter returns.
				if (PersistentRepository.UseStringCache)
					return GetFileText("Description");
				else
					return _description;
			}
			set { _description = value; }
		}

		public virtual Instructor Instructor
		{
			get { return _instructor; }
			set { _instructor = value; }
		}

		public virtual Skill ClassSkill
		{
			get { return _classSkill; }
			set { _classSkill = value; }
		}

		public virtual IList<Character> Characters
		{
			get
			{
				if (_characters == null)
				{
					_characters = new List<Character>();
				}
				return _characters;
			}
			set { _characters = value; }
		}

		public virtual IList<ClazzSkill> Skills
		{
			get
			{
				if (_skills == null)
				{
					_skills = new List<ClazzSkill>();
				}
				return _skills;
			}
			set { _skills = value; }
		}

		public virtual IList<ClazzPerk> ClazzPerks
		{
			get
			{
				if (_clazzPerks == null)
				{
					_clazzPerks = new List<ClazzPerk>();
				}
				return _clazzPerks;
			}
			set { _clazzPerks = value; }
		}

		public virtual DateAM MidtermDate
		{
			get { return _midtermDate; }
			set { _midtermDate = value; }
		}

		public virtual DateAM FinalDate
		{
			get { return _finalDate; }
			set { _finalDate = value; }
		}

		public virtual int FinalWeight
		{
			get { return _finalWeight; }
			set { _finalWeight = value; }
		}

		public virtual GradingStyle GradingStyle
		{
			get { return _gradingStyle; }
			set { _gradingStyle = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			// Skipping the description here and in LoadFromStream keeps the two methods in step.
			// If the flag differed between save and load, the reader would take the instructor
			// reference for a string, or the reverse, and every later field would be misread.
			if (!PersistentRepository.UseStringCache)
				PersistEntitySerializer.WriteString(_description, stream);
			PersistEntitySerializer.WritePersistEntity(_instructor, stream);
			PersistEntitySerializer.WritePersistEntity(_classSkill, stream);
			PersistEntitySerializer.WritePersistEntityList<Character>(_characters, stream);
			PersistEntitySerializer.WritePersistEntityList<ClazzSkill>(_skills, stream);
			PersistEntitySerializer.WritePersistEntityList<ClazzPerk>(_clazzPerks, stream);
			PersistEntitySerializer.WritePersistEntity(_midtermDate, stream);
			PersistEntitySerializer.WritePersistEntity(_finalDate, stream);
			PersistEntitySerializer.WriteInt32(_finalWeight, stream);
			// GradingStyle is cast to one byte here and cast back on load, so only values from 0
			// to 255 survive the round trip.
			PersistEntitySerializer.WriteByte((byte)_gradingStyle, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			if (!PersistentRepository.UseStringCache)
				_description = PersistEntitySerializer.ReadString(stream);
			_instructor = PersistEntitySerializer.ReadPersistEntity<Instructor>(stream);
			_classSkill = PersistEntitySerializer.ReadPersistEntity<Skill>(stream);
			_characters = PersistEntitySerializer.ReadPersistEntityList<Character>(stream);
			_skills = PersistEntitySerializer.ReadPersistEntityList<ClazzSkill>(stream);
			_clazzPerks = PersistEntitySerializer.ReadPersistEntityList<ClazzPerk>(stream);
			_midtermDate = PersistEntitySerializer.ReadPersistEntity<DateAM>(stream);
			_finalDate = PersistEntitySerializer.ReadPersistEntity<DateAM>(stream);
			_finalWeight = PersistEntitySerializer.ReadInt32(stream);
			_gradingStyle = (GradingStyle)PersistEntitySerializer.ReadByte(stream);
		}

		/// <summary>
		/// With the cache on, long texts are saved to the cache here instead of into the stream.
		/// </summary>
		public override void Serialize(Stream stream)
		{
			base.Serialize(stream);

			if (PersistentRepository.UseStringCache)
			{
				// Runs after the base Serialize and passes the field by reference, so SaveFileText
				// can change _description as well as store it.
				SaveFileText(ref _description, "Description");
			}
		}
	}
}
