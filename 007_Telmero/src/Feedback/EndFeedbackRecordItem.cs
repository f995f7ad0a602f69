/*
 * Feedback record for the end effect; it uses the base record's behavior unchanged.
 */
using Telmero.Inventory;
using ContentModel;
using Telmero.Wrappers;
using Telmero.Storage;

namespace Telmero.Feedback
{
    public class EndFeedbackRecordItem : EffectFeedbackRecordItem
    {
    }
}
