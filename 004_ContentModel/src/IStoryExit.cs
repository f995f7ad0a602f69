using System;
using System.Collections.Generic;

namespace ContentModel
{
	/// <summary>
	/// A choice offered at the end of an adventure passage: an exit or an investigation. It
	/// belongs to an adventure, is decided by its rolls, and has a text for each outcome.
	/// </summary>
	public interface IStoryExit
	{
		Adventure Adventure { get; }

		IList<Roll> Rolls { get; }

		string GetSuccessText();

		string GetFailureText();
	}
}
