using System;

namespace ContentModel
{
	/// <summary>
	/// AI table of a student's personal; AITable with no fields of its own.
	/// </summary>
	[SerializableAttribute]
	public class PersonalAITable : AITable
	{
	}
}
