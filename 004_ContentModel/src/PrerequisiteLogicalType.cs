using System;

namespace ContentModel
{
	/// <summary>
	/// How a prerequisite joins its items: Bitwise_OR passes when any item passes; any other value
	/// needs every item to pass. Stored as one byte.
	/// </summary>
	public enum PrerequisiteLogicalType
	{
		Bitwise_OR
	}
}
