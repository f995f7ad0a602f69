using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// A goal held by a VendettaAITable, with its weight: Value is its default share when the AI
	/// picks from the table.
	/// </summary>
	[SerializableAttribute]
	public class VendettaAIGoal : AIGoal
	{
		private VendettaAITable		_vendettaAITable;
		private int					_value;

		/// <summary>
		/// The table that holds this goal.
		/// </summary>
		public	virtual VendettaAITable VendettaAITable
		{
			get { return _vendettaAITable; }
			set { _vendettaAITable = value; }
		}

		public	virtual int Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WritePersistEntity(_vendettaAITable, stream);
			PersistEntitySerializer.WriteInt32(_value, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_vendettaAITable	= PersistEntitySerializer.ReadPersistEntity<VendettaAITable>(stream);
			_value				= PersistEntitySerializer.ReadInt32(stream);
		}
	}
}
