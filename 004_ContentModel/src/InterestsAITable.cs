using System;

namespace ContentModel
{
	/// <summary>
	/// AI table of a student's interests; AITable with no fields of its own.
	/// </summary>
	[SerializableAttribute]
	public class InterestsAITable : AITable
	{
	}
}
