/*
 * Holds the data for one prerequisite test: its kind and comparator, the selections compared, a
 * constant value, a date window and an occurrence chance. No evaluation happens in this class; it
 * only stores these values and round-trips them through a stream. SaveToStream and LoadFromStream
 * handle all nine fields in one fixed order after the base data, so any new field must go in at
 * the same position in both.
 */
using System;

namespace ContentModel
{
	/// <summary>
	/// One test of a prerequisite. A Value item compares the left selection with the right
	/// selection, or with Value when there is no right side; a DataCheck item tests the current
	/// date against the window from LeftDate to RightDate. OccurenceValue is a pass chance in
	/// percent.
	/// </summary>
	[SerializableAttribute]
	public class PrerequisiteItem : PersistEntity
	{
		private PrerequisiteItemType	_itemType;
		private PrerequisiteComparator	_comparator;
		/// <summary>
		/// Both sides are stored selection paths into the selection tree, kept as persisted
		/// entities rather than inline text.
		/// </summary>
		private SelectionItem			_leftPrerequisite;
		private SelectionItem			_rightPrerequisite;
		private int						_value;
		/// <summary>
		/// The date bounds are entities too, so they are saved with WritePersistEntity just like
		/// the selections.
		/// </summary>
		private DateAM					_leftDate;
		private DateAM					_rightDate;
		private bool					_isOccurence;
		private int						_occurenceValue;

		public	virtual PrerequisiteItemType ItemType
		{
			get { return _itemType; }
			set { _itemType = value; }
		}

		public	virtual PrerequisiteComparator Comparator
		{
			get { return _comparator; }
			set { _comparator = value; }
		}

		public	virtual SelectionItem LeftPrerequisite
		{
			get { return _leftPrerequisite; }
			set { _leftPrerequisite = value; }
		}

		public	virtual SelectionItem RightPrerequisite
		{
			get { return _rightPrerequisite; }
			set { _rightPrerequisite = value; }
		}

		public	virtual int Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public	virtual DateAM LeftDate
		{
			get { return _leftDate; }
			set { _leftDate = value; }
		}

		public	virtual DateAM RightDate
		{
			get { return _rightDate; }
			set { _rightDate = value; }
		}

		public	virtual bool IsOccurence
		{
			get { return _isOccurence; }
			set { _isOccurence = value; }
		}

		public	virtual int OccurenceValue
		{
			get { return _occurenceValue; }
			set { _occurenceValue = value; }
		}

		public override void SaveToStream(System.IO.Stream stream)
		{
			base.SaveToStream(stream);

			// Item type and comparator take one byte each, which holds every member of both enums.
			PersistEntitySerializer.WriteByte((byte)_itemType, stream);
			PersistEntitySerializer.WriteByte((byte)_comparator, stream);
			PersistEntitySerializer.WritePersistEntity(_leftPrerequisite, stream);
			PersistEntitySerializer.WritePersistEntity(_rightPrerequisite, stream);
			PersistEntitySerializer.WriteInt32(_value, stream);
			PersistEntitySerializer.WritePersistEntity(_leftDate, stream);
			PersistEntitySerializer.WritePersistEntity(_rightDate, stream);
			PersistEntitySerializer.WriteBoolean(_isOccurence, stream);
			PersistEntitySerializer.WriteInt32(_occurenceValue, stream);
		}

		public override void LoadFromStream(System.IO.Stream stream)
		{
			base.LoadFromStream(stream);

			// Each read mirrors the matching write in SaveToStream; one field out of order would
			// shift every read after it.
			_itemType			= (PrerequisiteItemType)PersistEntitySerializer.ReadByte(stream);
			_comparator			= (PrerequisiteComparator)PersistEntitySerializer.ReadByte(stream);
			_leftPrerequisite	= PersistEntitySerializer.ReadPersistEntity<SelectionItem>(stream);
			_rightPrerequisite	= PersistEntitySerializer.ReadPersistEntity<SelectionItem>(stream);
			_value				= PersistEntitySerializer.ReadInt32(stream);
			_leftDate			= PersistEntitySerializer.ReadPersistEntity<DateAM>(stream);
			_rightDate			= PersistEntitySerializer.ReadPersistEntity<DateAM>(stream);
			_isOccurence		= PersistEntitySerializer.ReadBoolean(stream);
			_occurenceValue		= PersistEntitySerializer.ReadInt32(stream);
		}
	}
}
