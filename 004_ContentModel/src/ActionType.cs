using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Named dictionary entry that groups actions and abilities, for example hostile or
	/// beneficial ones.
	/// </summary>
	[SerializableAttribute]
	public class ActionType : NamedEntity
	{
		private ActionTypeType					_actionTypeType;
		private IList<ActionEntityBase>			_actionEntities;

		public	virtual ActionTypeType ActionTypeType
		{
			get { return _actionTypeType; }
			set { _actionTypeType = value; }
		}

		/// <summary>
		/// The actions and abilities of this type; it can hold both kinds.
		/// </summary>
		public virtual IList<ActionEntityBase> ActionEntities
		{
			get
			{
				if (_actionEntities == null)
				{
					_actionEntities = new List<ActionEntityBase>();
				}
				return _actionEntities;
			}
			set { _actionEntities = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteByte((byte)_actionTypeType, stream);
			PersistEntitySerializer.WritePersistEntityList<ActionEntityBase>(_actionEntities, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_actionTypeType		= (ActionTypeType)PersistEntitySerializer.ReadByte(stream);
			_actionEntities		= PersistEntitySerializer.ReadPersistEntityList<ActionEntityBase>(stream);
		}
	}
}
