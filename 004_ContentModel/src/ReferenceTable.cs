using System;
using System.Collections.Generic;

namespace ContentModel
{
	/// <summary>
	/// Named table of effect columns, one column per magnitude; an effect picks a column by
	/// magnitude and runs a random effect from it.
	/// </summary>
	[SerializableAttribute]
	public class ReferenceTable : NamedEntity
	{
		private ReferenceTableType		_tableType;
		private IList<ReferenceColumn>	_columns;

		public	virtual ReferenceTableType TableType
		{
			get { return _tableType; }
			set { _tableType = value; }
		}

		public	virtual IList<ReferenceColumn> Columns
		{
			get
			{
				if (_columns == null)
				{
					_columns = new List<ReferenceColumn>();
				}
				// Destroyed columns are hidden from callers but stay in the stored list.
				return PersistEntity.FilterDestroyed<ReferenceColumn>(_columns);
			}
			set { _columns = value; }
		}

		public override void SaveToStream(System.IO.Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteByte((byte)_tableType, stream);
			PersistEntitySerializer.WritePersistEntityList<ReferenceColumn>(_columns, stream);
		}

		public override void LoadFromStream(System.IO.Stream stream)
		{
			base.LoadFromStream(stream);

			_tableType		= (ReferenceTableType)PersistEntitySerializer.ReadByte(stream);
			_columns		= PersistEntitySerializer.ReadPersistEntityList<ReferenceColumn>(stream);
		}
	}
}
