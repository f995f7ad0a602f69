/*
 * Keeps an instructor's college, classes, compete skills, detention day and skills, favor table
 * and gift preferences, all as plain read-write properties. SaveToStream and LoadFromStream carry
 * them after the PersonalizedActor fields in one fixed order. Each list property creates an empty
 * list on first read.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// College instructor: teaches classes, holds detention on one day of the week, competes in
	/// skills and grants favors from a reference table.
	/// </summary>
	[SerializableAttribute]
	public class Instructor : PersonalizedActor
	{
		private College								_college;
		private IList<Clazz>						_clazzes;
		private IList<CompeteSkill>					_competeSkills;
		/// <summary>
		/// Stored in the stream as a single byte, so every DayOfWeekAM value it holds must fit in 0
		/// to 255.
		/// </summary>
		private DayOfWeekAM							_detentionDayOfWeek;
		private IList<Skill>						_detentionSkills;
		private ReferenceTable						_favorTable;
		private IList<GiftPreference>				_giftPreferences;

		public virtual College College
		{
			get { return _college; }
			set { _college = value; }
		}

		/// <summary>
		/// The getter returns the stored list, not a copy, so callers change the instructor's
		/// classes through it.
		/// </summary>
		public virtual IList<Clazz> Clazzes
		{
			get
			{
				if (_clazzes == null)
				{
					_clazzes = new List<Clazz>();
				}
				return _clazzes;
			}
			set { _clazzes = value; }
		}

		public virtual IList<CompeteSkill> CompeteSkills
		{
			get
			{
				if (_competeSkills == null)
				{
					_competeSkills = new List<CompeteSkill>();
				}
				return _competeSkills;
			}
			set { _competeSkills = value; }
		}

		public virtual DayOfWeekAM DetentionDayOfWeek
		{
			get { return _detentionDayOfWeek; }
			set { _detentionDayOfWeek = value; }
		}

		public virtual IList<Skill> DetentionSkills
		{
			get
			{
				if (_detentionSkills == null)
				{
					_detentionSkills = new List<Skill>();
				}
				return _detentionSkills;
			}
			set { _detentionSkills = value; }
		}

		public virtual ReferenceTable FavorTable
		{
			get { return _favorTable; }
			set { _favorTable = value; }
		}

		public virtual IList<GiftPreference> GiftPreferences
		{
			get
			{
				if (_giftPreferences == null)
				{
					_giftPreferences = new List<GiftPreference>();
				}
				return _giftPreferences;
			}
			set { _giftPreferences = value; }
		}

		/// <summary>
		/// The order of writes here is the stream format: LoadFromStream reads the same fields in
		/// the same order, so a field added or moved in one must be added or moved in the other.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WritePersistEntity(_college, stream);
			// Lists go out straight from their fields, so one never read or set through its
			// property is passed on as null.
			PersistEntitySerializer.WritePersistEntityList<Clazz>(_clazzes, stream);
			PersistEntitySerializer.WritePersistEntityList<CompeteSkill>(_competeSkills, stream);
			PersistEntitySerializer.WriteByte((byte)_detentionDayOfWeek, stream);
			PersistEntitySerializer.WritePersistEntityList<Skill>(_detentionSkills, stream);
			PersistEntitySerializer.WritePersistEntity(_favorTable, stream);
			PersistEntitySerializer.WritePersistEntityList<GiftPreference>(_giftPreferences, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_college = PersistEntitySerializer.ReadPersistEntity<College>(stream);
			_clazzes = PersistEntitySerializer.ReadPersistEntityList<Clazz>(stream);
			_competeSkills = PersistEntitySerializer.ReadPersistEntityList<CompeteSkill>(stream);
			// The byte is cast back with no range check, so a byte outside the enum's named values
			// loads as that raw number.
			_detentionDayOfWeek = (DayOfWeekAM)PersistEntitySerializer.ReadByte(stream);
			_detentionSkills = PersistEntitySerializer.ReadPersistEntityList<Skill>(stream);
			_favorTable = PersistEntitySerializer.ReadPersistEntity<ReferenceTable>(stream);
			_giftPreferences = PersistEntitySerializer.ReadPersistEntityList<GiftPreference>(stream);
		}
	}
}
