/*
 * Records that a character trained in a skill, storing the skill's Guid after the base record's
 * data. In the third section it writes "X trained in Y." with both names wrapped by the given wrap
 * type, and then lets the base class add its own content.
 */
using System;
using Storage;
using ContentModel;
using System.Xml;

namespace Telmero.Feedback
{
    public class TrainFeedbackRecord : ActionEntityBaseFeedbackRecord
    {
        private Guid _skillGuid = Guid.Empty;
        public Guid SkillGuid
        {
            get { return _skillGuid; }
            set { _skillGuid = value; }
        }
        public override void SaveToStream(System.IO.Stream stream)
        {
            base.SaveToStream(stream);
            // LoadFromStream reads the skill Guid back after the base data, so the write and read
            // orders must match.
            PersistEntitySerializer.WriteGuid(_skillGuid, stream);
        }
        public override void LoadFromStream(System.IO.Stream stream)
        {
            base.LoadFromStream(stream);
            _skillGuid = PersistEntitySerializer.ReadGuid(stream);
        }
        public override void AppendThirdSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            // Appending through InnerXml reparses the element's markup, so the wrapped sentence
            // must be well-formed XML when a tag wrap type is used. The sentence is added before
            // the base content.
            element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, 
                "{0} trained in {1}.", GetInitiator(wrapType), FeedbackXmlHelper.WrapEntity(wrapType, SkillGuid));
            base.AppendThirdSectionFeedbackXml(wrapType, element, addImages);
        }
    }
}
