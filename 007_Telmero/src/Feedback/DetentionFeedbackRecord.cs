/*
 * Keeps the guid of the instructor a detention was held with and saves it after the base record's
 * fields. Each of the three feedback sections gets one detention sentence before the base record
 * adds its own content.
 */
using System;
using System.Xml;
using System.IO;
using ContentModel;
using Telmero.Storage;

namespace Telmero.Feedback
{
    public class DetentionFeedbackRecord : ActionEntityBaseFeedbackRecord
    {
        /// <summary>
        /// Guid.Empty until set. Only the raw id is stored and serialized; the Instructor object is
        /// looked up from it when needed.
        /// </summary>
        private Guid _instructor = Guid.Empty;

        public Guid InstructorGuid
        {
            get { return _instructor; }
            set { _instructor = value; }
        }

        public Instructor Instructor
        {
            // Looked up in the repository on every read; gives null when the object found is not
            // an Instructor.
            get { return Repository.GetObject(_instructor) as Instructor; }
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            // Written after the base fields, so LoadFromStream must read it after the base load;
            // changing either order breaks streams written by the other.
            PersistEntitySerializer.WriteGuid(_instructor, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _instructor = PersistEntitySerializer.ReadGuid(stream);
        }

        public override void AppendFirstSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            // The sentence is appended to the element's existing inner XML before the base call,
            // so it comes ahead of the base content. The second and third sections name the
            // initiator instead of addressing the reader.
            element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
                "You attended Detention with {0}.", FeedbackXmlHelper.WrapEntity(wrapType, InstructorGuid));
            base.AppendFirstSectionFeedbackXml(wrapType, element, addImages);
        }

        public override void AppendSecondSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
                "{0} had Detention with {1}.", GetInitiator(wrapType), FeedbackXmlHelper.WrapEntity(wrapType, InstructorGuid));
            base.AppendSecondSectionFeedbackXml(wrapType, element, addImages);
        }

        public override void AppendThirdSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
                "{0} had Detention with {1}.", GetInitiator(wrapType), FeedbackXmlHelper.WrapEntity(wrapType, InstructorGuid));
            base.AppendThirdSectionFeedbackXml(wrapType, element, addImages);
        }
    }
}
