/*
 * A feedback record that carries a list of effect feedback items and serializes them after the
 * base record fields. It writes their texts into the second feedback XML section. Each item is
 * stored as one EffectType byte followed by its own data, and that byte drives the factory that
 * rebuilds items on load. Which text each item contributes depends on whether the record's
 * initiator is the player.
 */
using Telmero.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Telmero.Common;
using ContentModel;
using Storage;

namespace Telmero.Feedback
{
    public class DeusExMachinaFeedbackRecord : FeedbackRecord, ICollectionFeedbackRecord
    {
        private IList<EffectFeedbackRecordItem> _feedbackItems;

        /// <summary>
        /// Lazily created in the getter, so it returns an empty list rather than null, even after
        /// null is assigned.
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
            set { _feedbackItems = value; }
        }

        public override void SaveToStream(Stream stream)
        {
            // Base fields are written first, and LoadFromStream reads them back in the same order
            // before the item list.
            base.SaveToStream(stream);
            WriteFeedbackRecordItemList(FeedbackItems, stream);
        }


        private void WriteFeedbackRecordItemList(IList<EffectFeedbackRecordItem> value, Stream stream)
        {
            if (value != null)
            {
                // The layout is an Int32 count, then for each item one type byte plus the item's
                // own data. For example, two items write 4 bytes of count, then type byte,
                // payload, type byte, payload.
                PersistEntitySerializer.WriteInt32(value.Count, stream);

                for (int i = 0; i < value.Count; i++)
                {
                    // The cast keeps only the low 8 bits, so EffectType values must fit in a byte
                    // for the reader to pick the right item class.
                    PersistEntitySerializer.WriteByte((byte)value[i].EffectType, stream);
                    value[i].SaveToStream(stream);
                }
            }
            else
            {
                PersistEntitySerializer.WriteInt32(0, stream);
            }
        }


        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            FeedbackItems = ReadFeedbackRecordItemList(stream);
        }


        private List<EffectFeedbackRecordItem> ReadFeedbackRecordItemList(Stream stream)
        {
            int count = PersistEntitySerializer.ReadInt32(stream);
            var effectRecords = new List<EffectFeedbackRecordItem>();

            for (int i = 0; i < count; i++)
            {
                EffectType effectType = (EffectType)PersistEntitySerializer.ReadByte(stream);
                // The factory chooses the concrete item class from the type byte before the item
                // reads its own data.
                EffectFeedbackRecordItem item = EffectFeedbackRecordItemFactory.GetEffectFeedbackRecordItem(effectType);
                item.LoadFromStream(stream);
                // Loaded items get this record as their Owner.
                item.Owner = this;
                effectRecords.Add(item);
            }
            return effectRecords;
        }

        public override void AppendSecondSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            base.AppendSecondSectionFeedbackXml(wrapType, element, addImages);
            AppendEffects(wrapType, element);
        }

        private void AppendEffects(FeedbackWrapTextType wrapType, XmlElement element)
        {
            foreach (var item in FeedbackItems)
            {
                // Player-initiated records show each item's first-section text, and all others
                // show the second-section text.
                if (InitiatorGuid == Repository.Game.SystemObjects.Player.Guid)
                {
                    // Assigning InnerXml reparses the whole content each time, so every item text
                    // must form a valid XML fragment.
                    element.InnerXml += item.GetFirstSectionEffectFeedbackText(wrapType);
                }
                else
                {
                    element.InnerXml += item.GetSecondSectionEffectFeedbackText(wrapType);
                }
            }
        }


        public string GetInitiator(FeedbackWrapTextType wrapType)
        {
            // Returns "Somebody" when the deus ex machina object initiated the record or Initiator
            // is null. Otherwise it returns the initiator wrapped for the given text type.
            return InitiatorGuid == Repository.Game.SystemObjects.DeusExMachina.Guid || Initiator == null
                ? "Somebody"
                : FeedbackXmlHelper.WrapEntity(wrapType, InitiatorGuid);
        }
    }
}
