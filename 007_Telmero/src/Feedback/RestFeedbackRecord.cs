/*
 * A rest feedback record whose first section gets a fixed rested message, followed by whatever the
 * base record appends.
 */
using System.Xml;

namespace Telmero.Feedback
{
    public class RestFeedbackRecord : ActionEntityBaseFeedbackRecord
    {
        public override void AppendFirstSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            element.InnerXml += FeedbackXmlHelper.WrapText(wrapType, "You have Rested.");
            base.AppendFirstSectionFeedbackXml(wrapType, element, addImages);
        }
    }
}
