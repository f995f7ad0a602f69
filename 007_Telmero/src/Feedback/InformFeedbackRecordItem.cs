/*
 * Feedback item for an inform effect. It adds a blackmail flag to the base item's stored data and
 * writes taught or learned text for the first two feedback sections. CreateExtandedInfo copies the
 * flag from the effect, and the flag is saved right after the base data.
 */
#region

using System.IO;
using ContentModel;
using Telmero.Wrappers;

#endregion

namespace Telmero.Feedback
{
    public class InformFeedbackRecordItem : EffectFeedbackRecordItem
    {
        private bool _isBlackmail;

        public bool IsBlackmail { 
            get{ return _isBlackmail;}
            set{ _isBlackmail = value;}
        }

        #region Public methods

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            // The flag follows the base fields, so loading must read the base data first to stay
            // aligned with the stream.
            PersistEntitySerializer.WriteBoolean(_isBlackmail, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _isBlackmail = PersistEntitySerializer.ReadBoolean(stream);
        }

        public override void CreateExtandedInfo(ICollectionFeedbackRecord record, EffectEx effectEx)
        {
            // The cast throws unless effectEx is an InformEffectEx.
            IsBlackmail = ((InformEffectEx)effectEx).IsBlackmail;
        }

        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string text = base.GetFirstSectionEffectFeedbackText(wrapType);
            // When the player is the target, the text says the player learned the subject.
            // Otherwise the player taught it, so both the target and the subject are named.
            if (IsPlayerTarget)
            {
                text += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have learned about\n{0}.",
                                                                 SubjectInfo.GetEffectSectionInfoText(wrapType));
            } else
            {
                text += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have taught {0} about {1}.",
                                                                 new[]
                                                                     {
                                                                         TargetInfo.GetEffectSectionInfoText(wrapType),
                                                                         SubjectInfo.GetEffectSectionInfoText(wrapType)
                                                                     });
            }
            return text;
        }

        public override string GetSecondSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string text = base.GetSecondSectionEffectFeedbackText(wrapType);
            // The " by ..." part is added only when Initiator is not empty. This gives "S has been
            // taught to T by I." or "S has been taught to T."
            text += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} has been taught to {1}{2}.",
                                                             new[]
                                                                 {
                                                                     SubjectInfo.GetEffectSectionInfoText(wrapType),
                                                                     TargetInfo.GetEffectSectionInfoText(wrapType),
                                                                     Initiator == "" ? "" : " by " + Initiator
                                                                 });
            return text;
        }
        #endregion
    }
}
