/*
 * Rumor feedback adds nothing and keeps the inherited effect wording.
 */
using ContentModel;
using Telmero.GameSystems;
using Telmero.Storage;
using Telmero.Wrappers;

namespace Telmero.Feedback
{
    public class RumorFeedbackRecordItem : EffectFeedbackRecordItem
    {
    }
}
