using System;

namespace ContentModel
{
	/// <summary>
	/// Kind of an action type: whether using it on someone harms or helps that someone.
	/// </summary>
	public enum ActionTypeType
	{
		Hostile,
		Beneficiary
	}
}
