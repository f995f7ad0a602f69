using System;
using System.IO;
using ContentModel;
using Telmero.DateAndTime;

namespace Telmero.Reprimand
{
	/// <summary>
	/// 	A detention entity.
	/// </summary>
	[Serializable]
	public class Detention : PersistEntity
	{
		/// <summary>
		/// A detention links a character to an instructor at a given time, and it writes both links
		/// to its own stream.
		/// </summary>
		private Instructor _instructor;
		private Character _character;
		private GeneralTime _detentionDate;

		/// <summary>
		/// 	Gets / Sets the character.
		/// </summary>
		public Character Character
		{
			get { return _character; }
			set
			{
				_character = value;
			}
		}

		/// <summary>
		/// 	Gets / Sets the instructor.
		/// </summary>
		public Instructor Instructor
		{
			get { return _instructor; }
			set
			{
				_instructor = value;
			}
		}

		/// <summary>
		///		Gets / Sets the time of the detention.
		/// </summary>
		public GeneralTime DetentionDate
		{
			get { return _detentionDate; }
			set
			{
				_detentionDate = value;
			}
		}

		/// <summary>
		/// 	Returns the day of the week when the detenion takes place.
		/// </summary>
		public DayOfWeekAM DetentionDayOfWeek
		{
			get 
			{
				// The day comes from the instructor, not from DetentionDate, so an instructor must
				// be set before this is read.
				return _instructor.DetentionDayOfWeek;
				
			}
		}

		/// <summary>
		/// 	Disposes the object.
		/// </summary>
		public override void Dispose()
		{
			// Only drops the references so the linked entities are not held; they are not disposed
			// here.
			_character = null;
			_instructor = null;
		}

		/// <summary>
		/// 	Saves this instance to the given stream.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			// Base data goes first, matching LoadFromStream, which reads the base before the two
			// entities.
			base.SaveToStream(stream);
			// instructor must be saved first because the order when reading needs to be the same
			PersistEntitySerializer.WritePersistEntity(_instructor, stream);
			PersistEntitySerializer.WritePersistEntity(_character, stream);

		}

		/// <summary>
		/// 	Loads this instance from the given stream.
		/// </summary>
		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			// instructor must be loaded first because the order when writing needs to be the same
			_instructor = PersistEntitySerializer.ReadPersistEntity<Instructor>(stream);
			_character = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
			// Reads whatever data follows the two entities, after both links have been restored.
			LoadFromStreamMore(stream);
		}
	}
}
