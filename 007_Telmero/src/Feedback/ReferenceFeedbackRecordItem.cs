/*
 * Adds nothing to the base item. The factory uses it for Reference effects.
 */
using Telmero.Statistic;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.Feedback
{
	public class ReferenceFeedbackRecordItem : EffectFeedbackRecordItem
	{
	}
}
