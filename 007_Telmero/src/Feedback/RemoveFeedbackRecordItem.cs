/*
 * Appends remove-effect sentences for the acting player and for observers. Both are suppressed
 * when the first removed subject is an internal AI or memory object, and in that case only the
 * base text is returned.
 */
using System.Collections.Generic;
using ContentModel;


namespace Telmero.Feedback
{
    public class RemoveFeedbackRecordItem : EffectFeedbackRecordItem
    {

        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string result = base.GetFirstSectionEffectFeedbackText(wrapType);

            if (!IsRemoveRestrictedEntity())
            {
                result += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have removed {0} from {1}.", SubjectInfo.GetEffectSectionInfoText(wrapType), GetMandatoryTargetSectionText(wrapType));
            }
            return result;
        }

        public override string GetSecondSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string result = base.GetSecondSectionEffectFeedbackText(wrapType);

            if (!IsRemoveRestrictedEntity())
            {
                result += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} has removed {1} from {2}.", Owner.GetInitiator(wrapType), SubjectInfo.GetEffectSectionInfoText(wrapType), GetMandatoryTargetSectionText(wrapType));
            }
            return result;
        }

        #region Help methods

        private bool IsRemoveRestrictedEntity()
        {
            // Only the first subject entity is examined. An empty list counts as not restricted,
            // so the remove text is still produced.
            List<PersistEntity> list = SubjectInfo.GetEntities();
            if (list.Count > 0)
            {
                // These four kinds of subject are hidden from feedback; any other type, or a null
                // first entry, returns false.
                if(list[0] is AIEffect || list[0] is AIGoal
                    || list[0] is IAITable || list[0] is Memory)
                    return true;
            }
            return false;
        }

        #endregion
    }
}
