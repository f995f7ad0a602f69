/*
 * Feedback record for an item use, keeping the item instance by Guid after the base action data in
 * the stream. The first section speaks to the user in the first person. The second and third
 * sections share one third-person text built by AppendSecondThirdSectionsFeedbackXml. Each section
 * adds its own text before the base class text.
 */
using System;
using System.Xml;
using ContentModel;
using Telmero.Storage;
using Telmero.Wrappers;
using System.IO;

namespace Telmero.Feedback
{
    public class UseItemFeedbackRecord:ActionEntityBaseFeedbackRecord
    {
        private Guid _itemInstance = Guid.Empty;

        public Guid ItemInstanceGuid
        {
            get
            {
                return _itemInstance;
            }
            set
            {
                _itemInstance = value;
            }
        }
        /// <summary>
        /// Null when the Guid is unknown, or when it resolves to an object that is not an
        /// ItemInstance, because of the as cast.
        /// </summary>
        public ItemInstance ItemInstance
        {
            get
            {
                return Repository.GetObject(_itemInstance) as ItemInstance;
            }
        }

        #region RepositoryObject and PersistEntity Members...
        /// <summary>
        /// The item Guid comes after the base data on save, and LoadFromStream reads it back at the
        /// same point.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteGuid(_itemInstance, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _itemInstance = PersistEntitySerializer.ReadGuid(stream);
        }
        #endregion

        /// <summary>
        /// Success and failure each append an item sentence and then a target sentence from
        /// GetActionEntityBaseOnTarget; the base text follows both.
        /// </summary>
        public override void AppendFirstSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            if (ExecutionStatus == ExecutionStatus.Success)
            {
                // Replace removes every occurrence of " on You" from the formatted text, including
                // any inside the wrapped item or target markup.
                element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You used {0} {1} successfully.", FeedbackXmlHelper.WrapEntity(wrapType, ItemInstanceGuid), GetOptionalOnTargetSectionText(wrapType)).Replace(" on You","");
                element.InnerXml += GetActionEntityBaseOnTarget(wrapType, "You succeeded at using {0}{1}.", true);
            }
            else
            {
                element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You did not succeed in using {0} {1}.", FeedbackXmlHelper.WrapEntity(wrapType, ItemInstanceGuid), GetOptionalOnTargetSectionText(wrapType)).Replace(" on You", "");
                element.InnerXml += GetActionEntityBaseOnTarget(wrapType, "You did not succeed at using {0}{1}.", true);
            }

            base.AppendFirstSectionFeedbackXml(wrapType, element, addImages);
        }

        public override void AppendSecondSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            AppendSecondThirdSectionsFeedbackXml(wrapType, element);

            base.AppendSecondSectionFeedbackXml(wrapType, element, addImages);
        }

        public override void AppendThirdSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            AppendSecondThirdSectionsFeedbackXml(wrapType, element);

            base.AppendThirdSectionFeedbackXml(wrapType, element, addImages);
        }

        /// <summary>
        /// Same wording as the first section, but led by the initiator instead of "You" and without
        /// the " on You" removal.
        /// </summary>
        private void AppendSecondThirdSectionsFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element)
        {
            if (ExecutionStatus == ExecutionStatus.Success)
            {
                element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} used {1} {2} successfully.", GetInitiator(wrapType), FeedbackXmlHelper.WrapEntity(wrapType, ItemInstanceGuid), GetOptionalOnTargetSectionText(wrapType));
                element.InnerXml += GetActionEntityBaseOnTarget(wrapType,"{0} succeeded at using {1}{2}", false);
            }
            else
            {
                element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} did not succeed in using {1} {2}.", GetInitiator(wrapType), FeedbackXmlHelper.WrapEntity(wrapType, ItemInstanceGuid), GetOptionalOnTargetSectionText(wrapType));
                element.InnerXml += GetActionEntityBaseOnTarget(wrapType, "{0} did not succeed at using {1}{2}", false);
            }
        }
    }
}
