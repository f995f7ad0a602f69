/*
 * Supplies fixed feedback text for attending Hall Sessions in all three feedback sections: the
 * first section addresses the player directly, while the second and third name the initiator. Each
 * override appends its sentence before calling the base implementation, so the sentence comes
 * ahead of whatever the base adds to the element.
 */
using System.Xml;
using Telmero.Resolving;
using Telmero.Storage;
using Common;
using ContentModel;

namespace Telmero.Feedback
{
    public class HallSessionsFeedbackRecord : ActionEntityBaseFeedbackRecord
    {
        public override void AppendFirstSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            element.InnerXml += FeedbackXmlHelper.WrapText(wrapType, "You went to the Great Hall to sit at Hall Sessions.");
            base.AppendFirstSectionFeedbackXml(wrapType, element, addImages);
        }

        public override void AppendSecondSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} sat at Hall Sessions.", new[] { GetInitiator(wrapType) });
            base.AppendSecondSectionFeedbackXml(wrapType, element, addImages);
        }

        
        public override void AppendThirdSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} sat at Hall Sessions.", new[] { GetInitiator(wrapType) });
            base.AppendThirdSectionFeedbackXml(wrapType, element, addImages);
        }
    }
}
