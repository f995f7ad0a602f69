/*
 * Feedback record for an emotion that holds the emotion's GUID and a list of effect feedback
 * items. Items are saved as a count followed, for each item, by one byte of effect type and then
 * the item's own data. Loading reads that byte to create the right item through the factory before
 * the item reads its data, and then links each item back to this record as its Owner. The XML
 * output is a "You are feeling" line naming the emotion, then the base record's content, then each
 * item's second-section text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ContentModel;
using System.Linq;

namespace Telmero.Feedback
{
    public class EmotionFeedbackRecord : FeedbackRecord, ICollectionFeedbackRecord
    {
        /// <summary>
        /// Guid.Empty until it is set or loaded.
        /// </summary>
        private Guid _emotionGuid = Guid.Empty;
        public Guid EmotionGuid
        {
            set
            {
                _emotionGuid = value;
            }
            get
            {
                return _emotionGuid;
            }
        }

        private IList<EffectFeedbackRecordItem> _feedbackItems;
        /// <summary>
        /// The getter creates an empty list on demand, so reading through the property never yields
        /// null. Assigning null just causes the next read to replace it.
        /// </summary>
        public IList<EffectFeedbackRecordItem> FeedbackItems
        {
            get
            {
                if (_feedbackItems == null)
                {
                    _feedbackItems = new List<EffectFeedbackRecordItem>();
                }

                return _feedbackItems;
            }
            set
            {
                _feedbackItems = value;
            }
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            // The items are written before the GUID, and LoadFromStream reads them in that same
            // order.
            WriteFeedbackRecordItemList(this.FeedbackItems, stream);
            PersistEntitySerializer.WriteGuid(_emotionGuid, stream);
        }

        private void WriteFeedbackRecordItemList(IList<EffectFeedbackRecordItem> value, Stream stream)
        {
            if (value != null)
            {
                PersistEntitySerializer.WriteInt32(value.Count, stream);

                for (int i = 0; i < value.Count; i++)
                {
                    // The effect type is stored as a single byte, so only values from 0 to 255
                    // survive a save and load unchanged.
                    PersistEntitySerializer.WriteByte((byte)value[i].EffectType, stream);
                    value[i].SaveToStream(stream);
                }
            }
            else
            {
                // A null list is written as a count of zero and therefore loads back as an empty
                // list.
                PersistEntitySerializer.WriteInt32(0, stream);
            }
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            this.FeedbackItems = ReadFeedbackRecordItemList(stream);
            _emotionGuid = PersistEntitySerializer.ReadGuid(stream);
        }

        private List<EffectFeedbackRecordItem> ReadFeedbackRecordItemList(Stream stream)
        {
            int length = PersistEntitySerializer.ReadInt32(stream);

            List<EffectFeedbackRecordItem> result = new List<EffectFeedbackRecordItem>();

            for (int i = 0; i < length; i++)
            {
                EffectType effectType = (EffectType)PersistEntitySerializer.ReadByte(stream);

                EffectFeedbackRecordItem item = EffectFeedbackRecordItemFactory.GetEffectFeedbackRecordItem(effectType);
                item.LoadFromStream(stream);
                // Owner is set after the item's data is read, linking each loaded item back to
                // this record.
                item.Owner = this;

                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Returns the same fixed phrase for every wrap type.
        /// </summary>
        public string GetInitiator(FeedbackWrapTextType wrapType)
        {
            return "your emotional state";
        }

        public override void AppendSecondSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            // Appending to InnerXml re-parses the element's content, so the wrapped text must be
            // well-formed markup.
            element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(
                wrapType,
                "You are feeling {0}",
                new string[] { FeedbackXmlHelper.WrapEntity(wrapType, this._emotionGuid) });

            base.AppendSecondSectionFeedbackXml(wrapType, element, addImages);

            // Effect lines use Subtext when the output is plain Text, and SubtextTag for every
            // other wrap type.
            FeedbackWrapTextType subType = FeedbackWrapTextType.SubtextTag;
            if (wrapType == FeedbackWrapTextType.Text)
            {
                subType = FeedbackWrapTextType.Subtext;
            }
            AppendSecondSectionEffects(subType, element);
        }

        private void AppendSecondSectionEffects(FeedbackWrapTextType wrapType, XmlElement element)
        {
            foreach (EffectFeedbackRecordItem effect in FeedbackItems)
            {
                element.InnerXml += effect.GetSecondSectionEffectFeedbackText(wrapType);
            }
        }
    }
}
