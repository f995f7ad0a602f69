using System;

namespace Storage.Publish
{
	/// <summary>
	/// Marks a class whose state is not written through the custom serializer.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class NonCustomSerializedAttribute : Attribute
	{
	}
}
