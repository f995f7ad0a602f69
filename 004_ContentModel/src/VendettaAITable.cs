using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// AI table for vendettas: weighted AI effects, as any AITable, and weighted vendetta goals.
	/// </summary>
	[SerializableAttribute]
	public class VendettaAITable : AITable
	{
		private IList<VendettaAIGoal>	_goals;

		public	virtual IList<VendettaAIGoal> Goals
		{
			get
			{
				if (_goals == null)
				{
					_goals = new List<VendettaAIGoal>();
				}
				return _goals;
			}
			set { _goals = value; }
		}

		/// <summary>
		/// The goals follow the AITable data.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WritePersistEntityList<VendettaAIGoal>(_goals, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_goals = PersistEntitySerializer.ReadPersistEntityList<VendettaAIGoal>(stream);
		}
	}
}
