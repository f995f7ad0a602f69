/*
 * Holds a college with its description, merit total, regent, member lists and the four pictures of
 * its crest and decoration, and its list properties create empty lists on first read.
 * PersistentRepository.UseStringCache decides the description's route: with the flag off it
 * travels inside the stream written by SaveToStream and read by LoadFromStream, and with it on,
 * Serialize stores it through SaveFileText and the getter reads it back through GetFileText, both
 * under the key "Description". The flag must have the same value when a stream is written and when
 * it is read, or every later field is read from the wrong position.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// College of the university, with its regent, students, instructors, classes, abilities and
	/// merit total.
	/// </summary>
	[SerializableAttribute]
	public class College : NamedEntity
	{
		/// <summary>
		/// With the string cache on, this field is only a source for Serialize; the Description
		/// getter does not return it.
		/// </summary>
		private string								_description;
		private int									_meritTotal;
		private Instructor							_regent;
		private IList<Character>					_students;
		private IList<Instructor>					_instructors;
		private IList<Clazz>						_classes;
		private IList<Ability>						_abilities;
		private Visualization						_blazonCentralPanel;
		private Visualization						_blazonRightPanel;
		private Visualization						_blazonColor;
		private Visualization						_decoration;

		public virtual string Description
		{
			get
			{
				// With the cache on, setting Description and reading it back gives the cached
				// text, not the value just set.
				if (PersistentRepository.UseStringCache)
					return GetFileText("Description");
				else
					return _description;
			}
			set { _description = value; }
		}

		public virtual int MeritTotal
		{
			get { return _meritTotal; }
			set { _meritTotal = value; }
		}

		public virtual Instructor Regent
		{
			get { return _regent; }
			set { _regent = value; }
		}

		public virtual IList<Character> Students
		{
			get
			{
				// Same lazy creation as the other list properties: a null field becomes a new
				// empty list that is kept for later reads.
				if (_students == null)
				{
					_students = new List<Character>();
				}
				return _students;
			}
			set { _students = value; }
		}

		public virtual IList<Instructor> Instructors
		{
			get
			{
				if (_instructors == null)
				{
					_instructors = new List<Instructor>();
				}
				return _instructors;
			}
			set { _instructors = value; }
		}

		public virtual IList<Clazz> Classes
		{
			get
			{
				if (_classes == null)
				{
					_classes = new List<Clazz>();
				}
				return _classes;
			}
			set { _classes = value; }
		}

		public virtual IList<Ability> Abilities
		{
			get
			{
				if (_abilities == null)
				{
					_abilities = new List<Ability>();
				}
				return _abilities;
			}
			set { _abilities = value; }
		}

		/// <summary>
		/// Pictures of the college's crest (central and right panel, colour) and its decoration.
		/// </summary>
		public virtual Visualization BlazonCentralPanel
		{
			get { return _blazonCentralPanel; }
			set { _blazonCentralPanel = value; }
		}

		public virtual Visualization BlazonRightPanel
		{
			get { return _blazonRightPanel; }
			set { _blazonRightPanel = value; }
		}

		public virtual Visualization BlazonColor
		{
			get { return _blazonColor; }
			set { _blazonColor = value; }
		}

		public virtual Visualization Decoration
		{
			get { return _decoration; }
			set { _decoration = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			// Skipped when the cache is on, so the merit total then comes right after the base
			// fields.
			if (!PersistentRepository.UseStringCache)
				PersistEntitySerializer.WriteString(_description, stream);
			PersistEntitySerializer.WriteInt32(_meritTotal, stream);
			PersistEntitySerializer.WritePersistEntity(_regent, stream);
			PersistEntitySerializer.WritePersistEntityList<Character>(_students, stream);
			PersistEntitySerializer.WritePersistEntityList<Instructor>(_instructors, stream);
			PersistEntitySerializer.WritePersistEntityList<Clazz>(_classes, stream);
			PersistEntitySerializer.WritePersistEntityList<Ability>(_abilities, stream);
			PersistEntitySerializer.WritePersistEntity(_blazonCentralPanel, stream);
			PersistEntitySerializer.WritePersistEntity(_blazonRightPanel, stream);
			PersistEntitySerializer.WritePersistEntity(_blazonColor, stream);
			PersistEntitySerializer.WritePersistEntity(_decoration, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			// Must test the same flag as SaveToStream; a mismatch would read the merit total from
			// the bytes of the description, or the reverse.
			if (!PersistentRepository.UseStringCache)
				_description = PersistEntitySerializer.ReadString(stream);
			_meritTotal = PersistEntitySerializer.ReadInt32(stream);
			_regent = PersistEntitySerializer.ReadPersistEntity<Instructor>(stream);
			_students = PersistEntitySerializer.ReadPersistEntityList<Character>(stream);
			_instructors = PersistEntitySerializer.ReadPersistEntityList<Instructor>(stream);
			_classes = PersistEntitySerializer.ReadPersistEntityList<Clazz>(stream);
			_abilities = PersistEntitySerializer.ReadPersistEntityList<Ability>(stream);
			_blazonCentralPanel = PersistEntitySerializer.ReadPersistEntity<Visualization>(stream);
			_blazonRightPanel = PersistEntitySerializer.ReadPersistEntity<Visualization>(stream);
			_blazonColor = PersistEntitySerializer.ReadPersistEntity<Visualization>(stream);
			_decoration = PersistEntitySerializer.ReadPersistEntity<Visualization>(stream);
		}

		/// <summary>
		/// With the cache on, long texts are saved to the cache here instead of into the stream.
		/// </summary>
		public override void Serialize(Stream stream)
		{
			base.Serialize(stream);

			if (PersistentRepository.UseStringCache)
			{
				// The field is passed by reference, so SaveFileText may change it.
				SaveFileText(ref _description, "Description");
			}
		}
	}
}
