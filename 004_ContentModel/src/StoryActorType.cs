using System;

namespace ContentModel
{
	/// <summary>
	/// A master actor is chosen by its own selection; a slave actor is read from a property of
	/// its parent actor.
	/// </summary>
	public enum StoryActorType
	{
		Master,
		Slave,
	}
}
