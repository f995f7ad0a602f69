using System;

namespace ContentModel
{
	/// <summary>
	/// Kind of a prerequisite item: a Value comparison of two selections, or a DataCheck of the
	/// current date against a date window. Stored as one byte.
	/// </summary>
	public enum PrerequisiteItemType
	{
		Value,
		DataCheck
	}
}
