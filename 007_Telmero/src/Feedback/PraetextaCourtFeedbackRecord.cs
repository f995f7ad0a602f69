/*
 * Adds a fixed sentence about being summoned to the Praetexta Court to each of three feedback
 * sections, addressing the player in the first and naming the initiator in the other two, always
 * ahead of the base record's text.
 */
using System;
using System.Xml;

namespace Telmero.Feedback
{
    public class PraetextaCourtFeedbackRecord : ActionEntityBaseFeedbackRecord
    {
        public override void AppendFirstSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            // The sentence goes in before the base call, so it comes before any base content in
            // the element.
            element.InnerXml += FeedbackXmlHelper.WrapText(wrapType, "You were summoned to the Praetexta Court.");

            base.AppendFirstSectionFeedbackXml(wrapType, element, addImages);
        }

        public override void AppendSecondSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} was summoned to the Praetexta Court.",
                new String[] { GetInitiator(wrapType) });

            base.AppendSecondSectionFeedbackXml(wrapType, element, addImages);
        }

        public override void AppendThirdSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            // The third section uses the same wording as the second.
            element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} was summoned to the Praetexta Court.",
                new String[] { GetInitiator(wrapType) });

            base.AppendThirdSectionFeedbackXml(wrapType, element, addImages);
        }
    }
}
