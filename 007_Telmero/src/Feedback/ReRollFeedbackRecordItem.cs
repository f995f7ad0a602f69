/*
 * A re-roll feedback item that adds nothing to the effect feedback item it extends.
 */
using Telmero.Wrappers;

using ContentModel;

namespace Telmero.Feedback
{
	public class ReRollFeedbackRecordItem : EffectFeedbackRecordItem
	{
	}
}
