using System;

namespace ContentModel
{
	/// <summary>
	/// How the text of an actor link is made: from the listed properties (Manual) or from one
	/// property chosen at random (Random).
	/// </summary>
	public enum StoryActorLinkType
	{
		Manual,
		Random,
	}
}
