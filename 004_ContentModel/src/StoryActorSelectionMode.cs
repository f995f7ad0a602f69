using System;

namespace ContentModel
{
	/// <summary>
	/// With Preset, a slave actor taken from a collection is the entity stored in its path
	/// rather than a random one. The default 0 means no preset choice.
	/// </summary>
	public enum StoryActorSelectionMode
	{
		Preset = 1,
	}
}
