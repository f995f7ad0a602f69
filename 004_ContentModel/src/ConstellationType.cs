using System;

namespace ContentModel
{
	/// <summary>
	/// Whether a constellation follows the major or the minor curve in the sky.
	/// </summary>
	public enum ConstellationType
	{
		Major,
		Minor,
	}
}
