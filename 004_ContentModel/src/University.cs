/*
 * Gives a named entity an instructor as its legate and writes that instructor to the stream after
 * the named-entity data.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// The university, with the instructor who acts as its legate.
	/// </summary>
	[SerializableAttribute]
	public class University : NamedEntity
	{
		private Instructor							_legate;

		public virtual Instructor Legate
		{
			get { return _legate; }
			set { _legate = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WritePersistEntity(_legate, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			// This must read in the same order SaveToStream writes, base data first, or the legate
			// would be read from the wrong position.
			_legate = PersistEntitySerializer.ReadPersistEntity<Instructor>(stream);
		}
	}
}
