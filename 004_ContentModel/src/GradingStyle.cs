using System;

namespace ContentModel
{
	/// <summary>
	/// How a class turns exam scores into grades.
	/// </summary>
	public enum GradingStyle
	{
		Distribution,
		HybridDistribution,
		Curve,
		HybridCurve,
		PassNotPass
	}
}
