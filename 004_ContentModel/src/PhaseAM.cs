using System;

namespace ContentModel
{
	/// <summary>
	/// Phase of a game day. Morning to Night run 1 to 4, so phase arithmetic wraps from Night to
	/// the next Morning; None stands for a whole day, without a phase. DnevPered is the night
	/// before a day, where the study year starts.
	/// </summary>
	public enum PhaseAM
	{
		None		= 0,
		Morning		= 1,
		Afternoon	= 2,
		Evening		= 3,
		Night		= 4,
		DnevPered	= Night
	}
}
