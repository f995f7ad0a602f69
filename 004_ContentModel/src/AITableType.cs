using System;

namespace ContentModel
{
	/// <summary>
	/// Kind of an AI table, kept as a byte with the table. No value is named in code yet.
	/// </summary>
	public enum AITableType
	{
	}
}
