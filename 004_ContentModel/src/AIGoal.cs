using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// A goal of the AI: effects that a student pursues one step after another, in list order.
	/// </summary>
	[SerializableAttribute]
	public class AIGoal : NamedEntity
	{
		private IList<Effect>	_effects;

		public	virtual IList<Effect> Effects
		{
			get
			{
				if (_effects == null)
				{
					_effects = new List<Effect>();
				}
				return _effects;
			}
			set { _effects = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WritePersistEntityList<Effect>(_effects, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_effects = PersistEntitySerializer.ReadPersistEntityList<Effect>(stream);
		}
	}
}
