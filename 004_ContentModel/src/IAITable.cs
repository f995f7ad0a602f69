using System;

namespace ContentModel
{
	/// <summary>
	/// An AI table, from which a student's AI picks what to do: a content table, or a student's
	/// own copy of one.
	/// </summary>
	public interface IAITable
	{
		AITableType TableType { get; }
	}
}
