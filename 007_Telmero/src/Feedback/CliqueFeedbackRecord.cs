/*
 * Feedback record whose second section reports that the player's Clique broke apart.
 */
using System.Xml;

using ContentModel;

namespace Telmero.Feedback
{
    public class CliqueFeedbackRecord : FeedbackRecord
    {
        #region public methods

            public override void AppendSecondSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
            {
                 base.AppendSecondSectionFeedbackXml(wrapType, element, addImages);
                // The assignment replaces anything the base call wrote into the element, so only
                // this sentence remains.
                element.InnerXml = FeedbackXmlHelper.WrapText(wrapType, "Your Clique broke apart due to infighting!");
            }

        #endregion
    }
}
