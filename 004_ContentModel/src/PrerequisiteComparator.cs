using System;

namespace ContentModel
{
	/// <summary>
	/// How a prerequisite item compares its two sides. Existence checks know only NOT_EQUAL_TO;
	/// numeric checks use the others. Stored as one byte.
	/// </summary>
	public enum PrerequisiteComparator
	{
		Equal,
		Greater,
		GreaterOrEqual,
		Less,
		LessOrEqual,
		Not,
		NOT_EQUAL_TO
	}
}
