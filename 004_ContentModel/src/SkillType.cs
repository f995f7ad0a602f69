using System;

namespace ContentModel
{
	/// <summary>
	/// Special kind of a skill that systems look up: the familiar bond or the clique patrol. Other
	/// skills keep the value 0, which names no kind.
	/// </summary>
	public enum SkillType
	{
		Bond = 1,
		Patrol = 2
	}
}
