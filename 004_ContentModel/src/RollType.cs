using System;

namespace ContentModel
{
	/// <summary>
	/// Shape of a roll. Type1 to Type4 are the editor's kinds (see RollTypeResolver); the others
	/// are the kinds the game systems test for. Stored as one byte.
	/// </summary>
	public enum RollType
	{
		Type1,
		Type2,
		Type3,
		Type4,
		Fixed,
		Static,
		Active,
		Complex,
		Threshold,
		ActionResist,
		SingleResist,
		Attack,
		Defence,
		ConfidenceSkill,
		CourageSkill,
		ImaginaryBase,
		PersonalSkill,
		EntitySkill,
		Uncertain,
		Confirmed,
		Success,
		Failure,
		Section
	}
}
