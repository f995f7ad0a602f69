/*
 * Records which college and gender a portrait is offered for, saving both after the base entity
 * data and reading them back in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Portrait picture (its Visualization) offered to a new player of the given college and gender.
	/// </summary>
	[SerializableAttribute]
	public class Portrait : PersistEntity
	{
		private College								_college;
		private GenderType							_gender;

		public virtual College College
		{
			get { return _college; }
			set { _college = value; }
		}

		public virtual GenderType Gender
		{
			get { return _gender; }
			set { _gender = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WritePersistEntity(_college, stream);
			// Gender is stored as a single byte and cast back to GenderType when loaded.
			PersistEntitySerializer.WriteByte((byte)_gender, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			// Reads follow the write order exactly; swapping them would misread the stream.
			_college = PersistEntitySerializer.ReadPersistEntity<College>(stream);
			_gender = (GenderType)PersistEntitySerializer.ReadByte(stream);
		}
	}
}
