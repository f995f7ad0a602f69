/*
 * Builds the feedback XML for a use action and picks success or failure wording from
 * ExecutionStatus. The first section uses second-person templates. The second and third sections
 * share one helper that uses third-person templates. Each override appends its own text and then
 * calls the base, so the base content always comes after it.
 */
using System.Xml;

using Telmero.Wrappers;

using ContentModel;

namespace Telmero.Feedback
{
    public class UseActionFeedbackRecord : ActionEntityBaseFeedbackRecord
    {
        public override void AppendFirstSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            if (ExecutionStatus == ExecutionStatus.Success)
            {
                // This template has two slots, while the third-person ones have three and start
                // with the subject in {0}; each passes a different flag to
                // GetActionEntityBaseOnTarget.
                element.InnerXml += GetActionEntityBaseOnTarget(wrapType, "You succeeded at using {0}{1}.", true);
            }
            else
            {
                element.InnerXml += GetActionEntityBaseOnTarget(wrapType, "You did not succeed at using {0}{1}.", true);
            }
            base.AppendFirstSectionFeedbackXml(wrapType, element, addImages);
        }

        public override void AppendSecondSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            this.AppendSecondThirdSectionsFeedbackXml(wrapType, element);
            base.AppendSecondSectionFeedbackXml(wrapType, element, addImages);
        }

        public override void AppendThirdSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            this.AppendSecondThirdSectionsFeedbackXml(wrapType, element);
            base.AppendThirdSectionFeedbackXml(wrapType, element, addImages);
        }

        /// <summary>
        /// Any status other than Success takes the "did not succeed" wording, not only an explicit
        /// failure.
        /// </summary>
        private void AppendSecondThirdSectionsFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element)
        {
            if (ExecutionStatus == ExecutionStatus.Success)
            {
                element.InnerXml += GetActionEntityBaseOnTarget(wrapType, "{0} succeeded at using {1}{2}", false);
            }
            else
            {
                element.InnerXml += GetActionEntityBaseOnTarget(wrapType, "{0} did not succeed at using {1}{2}", false);
            }
        }
    }
}
