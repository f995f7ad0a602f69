using System;

namespace ContentModel
{
	/// <summary>
	/// Use of a reference table; the vendetta system looks for the AwardTable. Stored as one byte.
	/// </summary>
	public enum ReferenceTableType
	{
		AwardTable
	}
}
