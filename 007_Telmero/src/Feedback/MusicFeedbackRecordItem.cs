/*
 * Feedback item for music effects; it adds nothing to the base item.
 */
#region

using ContentModel;

#endregion

namespace Telmero.Feedback
{
    public class MusicFeedbackRecordItem : EffectFeedbackRecordItem
    {
    }
}
