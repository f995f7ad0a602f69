/*
 * A feedback record whose display name says that the initiator guarded against the threat of a Key
 * Play.
 */
using Telmero.Wrappers;

using ContentModel;

namespace Telmero.Feedback
{
	public class GuardFeedbackRecord : RimbalFeedbackRecord
	{
		protected override string GetDisplayName()
		{
			return string.Format("{0} has guarded against the threat of a Key Play.", Initiator.DisplayName);
		}
	}
}
