/*
 * Writes a fixed suspension notice into the second feedback section: a red heading followed by a
 * plain-text sentence. It ignores wrapType and addImages and does not call the base class.
 */
using System.Xml;
using Telmero.Storage;
using ContentModel;
using Telmero.Resolving;

namespace Telmero.Feedback
{
	public class SuspendFeedbackRecord : FeedbackRecord
	{
        public override void AppendSecondSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            element.InnerXml += FeedbackXmlHelper.WrapText(FeedbackWrapTextType.RedText, "You have been Suspended!");
            element.InnerXml += FeedbackXmlHelper.WrapText(FeedbackWrapTextType.Text, "Until the Instructors are satisfied, you may take no actions except Attending Class, Detention and Hall Sessions.");
        }
    }
}
