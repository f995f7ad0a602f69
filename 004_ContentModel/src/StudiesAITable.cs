using System;

namespace ContentModel
{
	/// <summary>
	/// AI table of a student's studies; AITable with no fields of its own.
	/// </summary>
	[SerializableAttribute]
	public class StudiesAITable : AITable
	{
	}
}
