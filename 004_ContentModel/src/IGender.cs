using System;

namespace ContentModel
{
	/// <summary>
	/// Something that has a gender, such as a character or a familiar.
	/// </summary>
	public interface IGender
	{
		GenderType Gender { get; }
	}
}
