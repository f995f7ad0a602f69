using System;

namespace ContentModel
{
	/// <summary>
	/// Attributed actor that acts as a person in the game (characters and familiars): the kind of
	/// actor that can initiate actions, stories and resolving.
	/// </summary>
	[SerializableAttribute]
	public class PersonalizedActor : AttributedActor
	{
	}
}
