using System;

namespace ContentModel
{
	/// <summary>
	/// What an affinity refers to: one pheme, or one spell type.
	/// </summary>
	public enum AffinityType
	{
		Pheme,
		SpellType,
	}
}
