/*
 * Persistent record linking a character to a class with a level and an extra-credit count; it is
 * written to and read from a stream after the base entity's own data.
 */
using System;
using System.IO;
using ContentModel;

namespace ContentModel
{
	[Serializable]
	public class Study : PersistEntity
	{
		private Character _character;
		private Clazz _clazz;
		private Int32 _level;
		private Int32 _extraCredit;

		public Character Character
		{
			get { return _character; }
			set { _character = value; }
		}
		public Clazz Clazz
		{
			get { return _clazz; }
			set { _clazz = value; }
		}

		public Int32 Level
		{
			get { return _level; }
			set { _level = value; }
		}

		public Int32 ExtraCredit
		{
			get { return _extraCredit; }
			set { _extraCredit = value; }
		}

		/// <summary>
		/// Field order here must match LoadFromStream exactly: base data, character, class, level,
		/// extra credit. Reordering either side misreads every later value.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WritePersistEntity(_character, stream);
			PersistEntitySerializer.WritePersistEntity(_clazz, stream);
			PersistEntitySerializer.WriteInt32(_level, stream);
			PersistEntitySerializer.WriteInt32(_extraCredit, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			
			_character = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
			_clazz = PersistEntitySerializer.ReadPersistEntity<Clazz>(stream);
			_level = PersistEntitySerializer.ReadInt32(stream);
			_extraCredit = PersistEntitySerializer.ReadInt32(stream);
		}

	}
}
