using System;

namespace ContentModel
{
	/// <summary>
	/// Gender of an actor or a portrait. MALE and FEMALE are other names for Male and Female.
	/// </summary>
	public enum GenderType : byte
	{
		Male,
		Female,
		MALE = Male,
		FEMALE = Female,
	}
}
