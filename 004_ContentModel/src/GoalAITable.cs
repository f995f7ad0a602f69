using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// AI table of goals that a student works through in list order; unlike AITable it has no
	/// AI effects of its own.
	/// </summary>
	[SerializableAttribute]
	public class GoalAITable : NamedEntity, IAITable
	{
		private AITableType			_tableType;
		private IList<GoalAIGoal>	_goals;

		public	virtual AITableType TableType
		{
			get { return _tableType; }
			set { _tableType = value; }
		}

		public	virtual IList<GoalAIGoal> Goals
		{
			get
			{
				if (_goals == null)
				{
					_goals = new List<GoalAIGoal>();
				}
				return _goals;
			}
			set { _goals = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteByte((byte)_tableType, stream);
			PersistEntitySerializer.WritePersistEntityList<GoalAIGoal>(_goals, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_tableType	= (AITableType)PersistEntitySerializer.ReadByte(stream);
			_goals		= PersistEntitySerializer.ReadPersistEntityList<GoalAIGoal>(stream);
		}
	}
}
