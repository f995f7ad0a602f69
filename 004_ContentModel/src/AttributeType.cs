using System;

namespace ContentModel
{
	/// <summary>
	/// Kind of an actor attribute. Unknown stands for no attribute. Values are stored as one byte.
	/// </summary>
	public enum AttributeType : byte
	{
		Unknown,
		Fitness,
		Finesse,
		Charm,
		Strength,
		Intelligence,
		Insight,
		Luck,
		Channel,
		Cunning,
		DuelСapability,
		Enviroment,
		Power,
		Resolve,
	}
}
