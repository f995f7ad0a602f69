using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// A goal held by a GoalAITable.
	/// </summary>
	[SerializableAttribute]
	public class GoalAIGoal : AIGoal
	{
		private GoalAITable		_goalAITable;

		/// <summary>
		/// The table that holds this goal.
		/// </summary>
		public	virtual GoalAITable GoalAITable
		{
			get { return _goalAITable; }
			set { _goalAITable = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WritePersistEntity(_goalAITable, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_goalAITable = PersistEntitySerializer.ReadPersistEntity<GoalAITable>(stream);
		}
	}
}
