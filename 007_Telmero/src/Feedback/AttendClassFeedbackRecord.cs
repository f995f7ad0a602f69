/*
 * Keeps the effect feedback items produced by a class's perks, grouped by the attended class's
 * Guid. It stores them after the base record's data and renders them into the three feedback
 * sections. FillClazzPerksEffectFeedbackItems builds each entry: it runs the factory for every
 * effect, copies the inherited FeedbackItems list under the class Guid, then clears that list.
 * This keeps items for different classes apart.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Telmero.Effects;
using Telmero.Wrappers;
using Common;
using ContentModel;
using Storage;

#endregion

namespace Telmero.Feedback
{
    public class AttendClassFeedbackRecord : ActionEntityBaseFeedbackRecord
    {
        #region Private fields

        /// <summary>
        /// A class filled twice keeps only its latest list of items.
        /// </summary>
        private readonly Dictionary<Guid, List<EffectFeedbackRecordItem>> _clazzPerksEffects =
            new Dictionary<Guid, List<EffectFeedbackRecordItem>>();

        #endregion

        #region Public base methods

        /// <summary>
        /// Сохранение в поток
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            // Layout: the class count, then for each class its Guid and item count, then for each
            // item an effect-type byte followed by the item's own data. LoadFromStream reads
            // exactly this sequence.
            PersistEntitySerializer.WriteInt32(_clazzPerksEffects.Count, stream);
            foreach (var keyValue in _clazzPerksEffects)
            {
                PersistEntitySerializer.WriteGuid(keyValue.Key, stream);
                PersistEntitySerializer.WriteInt32(keyValue.Value.Count, stream);

                foreach (EffectFeedbackRecordItem effectFeedbackRecordItem in keyValue.Value)
                {
                    // The type byte comes before the item data so that loading can ask the factory
                    // for the matching item subclass before reading that item.
                    PersistEntitySerializer.WriteByte((byte) effectFeedbackRecordItem.EffectType, stream);
                    effectFeedbackRecordItem.SaveToStream(stream);
                }
            }
        }

        /// <summary>
        /// Чтение из потока
        /// </summary>
        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            // Clearing first means a load replaces any entries already held instead of merging
            // with them.
            _clazzPerksEffects.Clear();
            int clazzPerksEffectsCount = PersistEntitySerializer.ReadInt32(stream);

            for (int i = 0; i < clazzPerksEffectsCount; i++)
            {
                var valGuid = PersistEntitySerializer.ReadGuid(stream);

                int effectFeedbackRecordItemsCount = PersistEntitySerializer.ReadInt32(stream);

                var effectFeedbackRecordItems = new List<EffectFeedbackRecordItem>();

                for (int j = 0; j < effectFeedbackRecordItemsCount; j++)
                {
                    var effectType = (EffectType) PersistEntitySerializer.ReadByte(stream);

                    EffectFeedbackRecordItem effectFeedbackRecordItem = EffectFeedbackRecordItemFactory.GetEffectFeedbackRecordItem(effectType);

                    effectFeedbackRecordItem.LoadFromStream(stream);

                    // Each loaded item is attached to this record as its owner.
                    effectFeedbackRecordItem.Owner = this;

                    effectFeedbackRecordItems.Add(effectFeedbackRecordItem);
                }

                _clazzPerksEffects[valGuid] = effectFeedbackRecordItems;
            }
        }

        public override void AppendFirstSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            foreach (var keyValue in _clazzPerksEffects)
            {
                // Each class produces a header line followed by its effect lines, in the
                // dictionary's enumeration order. The base section text is appended after all
                // classes.
                element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You attend class {0}.",
                    FeedbackXmlHelper.WrapEntity(wrapType, keyValue.Key));
                
                // Effect lines use the subtext form of the caller's wrapping: Subtext when the
                // section is plain Text, SubtextTag otherwise.
                FeedbackWrapTextType effectFeedbackWrapType = FeedbackWrapTextType.SubtextTag;
                if (wrapType == FeedbackWrapTextType.Text)
                {
                    effectFeedbackWrapType = FeedbackWrapTextType.Subtext;
                }

                foreach (EffectFeedbackRecordItem effectFeedbackRecordItem in keyValue.Value)
                {
                    element.InnerXml += effectFeedbackRecordItem.GetFirstSectionEffectFeedbackText(effectFeedbackWrapType);
                }
            }
            base.AppendFirstSectionFeedbackXml(wrapType, element, addImages);
        }

        public override void AppendSecondSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            foreach (var keyValue in _clazzPerksEffects)
            {
                element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} attended class {1}.",
                    GetInitiator(wrapType), FeedbackXmlHelper.WrapEntity(wrapType, keyValue.Key));

                FeedbackWrapTextType effectFeedbackWrapType = FeedbackWrapTextType.SubtextTag;
                if (wrapType == FeedbackWrapTextType.Text)
                {
                    effectFeedbackWrapType = FeedbackWrapTextType.Subtext;
                }

                foreach (EffectFeedbackRecordItem effectFeedbackRecordItem in keyValue.Value)
                {
                    element.InnerXml += effectFeedbackRecordItem.GetSecondSectionEffectFeedbackText(effectFeedbackWrapType);
                }
            }
            base.AppendSecondSectionFeedbackXml(wrapType, element, addImages);
        }

        public override void AppendThirdSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            foreach (var keyValue in _clazzPerksEffects)
            {
                // The third section lists only the attended classes, without their effect lines.
                element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} attended class {1}.",
                    GetInitiator(wrapType), FeedbackXmlHelper.WrapEntity(wrapType, keyValue.Key));
            }
            base.AppendThirdSectionFeedbackXml(wrapType, element, addImages);
        }

        #endregion

        #region Custom members

        public void FillClazzPerksEffectFeedbackItems(Clazz clazz, List<EffectEx> effects)
        {
            foreach (EffectEx effect in effects)
            {
                // The factory is given this record for each effect. Whatever FeedbackItems holds
                // after the loop is what gets stored for this class.
                EffectFeedbackRecordItemFactory.GetEffectFeedbackRecordItem(this, effect);
            }

            // The copy is taken before FeedbackItems is cleared, so the stored list keeps the
            // items. Anything already in FeedbackItems before the call is stored under this class
            // too.
            _clazzPerksEffects[clazz.Guid] = new List<EffectFeedbackRecordItem>(FeedbackItems);

            // Leaves FeedbackItems empty for the next class.
            FeedbackItems.Clear();
        }

        #endregion
    }
}
