/*
 * Special action whose Description is a fixed explanatory paragraph about the Praetexta Court.
 */
using System;
using ContentModel;
using Telmero.Storage;

namespace Telmero.Wrappers
{
	[Serializable]
	public class SpecialActionPraetextaCourtEx: SpecialActionBaseEx
	{
		public override string Description
		{
			get
			{
				// The three literals join into one paragraph with no separators added, so each
				// break relies on the spaces inside the strings.
				return
					"This Action compels you to attend the Praetexta Court. You have received a lot of Detention and Hall Sessions, and now the time has come for the Instructors to determine if you are still worthy of attending " +
					"the Telmero. Good grades can really help you here- and if you do not have them, well, you've have to rely on a good relationship with the Instructors. You only can appear one time before the Court, " +
					"so if you are re-admitted, make certain not to appear again!";
			}
		}
	}
}
