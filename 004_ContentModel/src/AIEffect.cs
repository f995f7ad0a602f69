using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// An effect in an AI table with its weight: Value is the effect's default share when the AI
	/// picks from the table.
	/// </summary>
	[SerializableAttribute]
	public class AIEffect : PersistEntity
	{
		private Effect		_effect;
		private AITable		_aiTable;
		private int			_value;
		private ActionType	_actionType;
		private bool		_allButNotThisActionType;

		public	virtual Effect Effect
		{
			get { return _effect; }
			set { _effect = value; }
		}

		/// <summary>
		/// The table that holds this entry.
		/// </summary>
		public	virtual AITable AITable
		{
			get { return _aiTable; }
			set { _aiTable = value; }
		}

		public	virtual int Value
		{
			get { return _value; }
			set { _value = value; }
		}

		/// <summary>
		/// With a type set, the AI keeps only actions of this type for the effect, or, with
		/// AllButNotThisActionType, only actions not of it.
		/// </summary>
		public	virtual ActionType ActionType
		{
			get { return _actionType; }
			set { _actionType = value; }
		}

		public	virtual bool AllButNotThisActionType
		{
			get { return _allButNotThisActionType; }
			set { _allButNotThisActionType = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WritePersistEntity(_effect, stream);
			PersistEntitySerializer.WritePersistEntity(_aiTable, stream);
			PersistEntitySerializer.WriteInt32(_value, stream);
			PersistEntitySerializer.WritePersistEntity(_actionType, stream);
			PersistEntitySerializer.WriteBoolean(_allButNotThisActionType, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_effect		= PersistEntitySerializer.ReadPersistEntity<Effect>(stream);
			_aiTable	= PersistEntitySerializer.ReadPersistEntity<AITable>(stream);
			_value		= PersistEntitySerializer.ReadInt32(stream);
			_actionType	= PersistEntitySerializer.ReadPersistEntity<ActionType>(stream);
			_allButNotThisActionType = PersistEntitySerializer.ReadBoolean(stream);
		}
	}
}
