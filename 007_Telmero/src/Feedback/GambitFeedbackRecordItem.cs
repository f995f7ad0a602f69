/*
 * Feedback record for gambit effects that can carry a nested record of the effect the gambit
 * selected. After the base data it persists that record as a presence flag, an effect type byte
 * and the record's own data. On load it rebuilds the right subclass through the factory. Its
 * first-section text names the gambit and then appends the nested record's text.
 */
using System.IO;
using ContentModel;
using Telmero.Wrappers;
using Telmero.Resolving;
using Telmero.GameSystems;
using Telmero.Statistic;
using Telmero.Effects;
using Telmero.Roll;
using Telmero.Storage;

namespace Telmero.Feedback
{
    public class GambitFeedbackRecordItem : EffectFeedbackRecordItem
    {
        private EffectFeedbackRecordItem _innerFeedbackRecordItem;

        public EffectFeedbackRecordItem InnerFeedbackRecordItem
        {
            get { return _innerFeedbackRecordItem; }
            set { _innerFeedbackRecordItem = value; }
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            // Writing false and returning keeps loading in step: LoadFromStream reads the flag and
            // stops there when no child was saved.
            if (_innerFeedbackRecordItem == null)
            {
                PersistEntitySerializer.WriteBoolean(false, stream);
                return;
            }

            PersistEntitySerializer.WriteBoolean(true, stream);
            PersistEntitySerializer.WriteByte((byte)_innerFeedbackRecordItem.EffectType, stream);
            _innerFeedbackRecordItem.SaveToStream(stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            bool hasChild = PersistEntitySerializer.ReadBoolean(stream);
            if (hasChild)
            {
                // The type byte must be read before the child's data, because the factory needs it
                // to choose which record class parses the rest.
                EffectType childType = (EffectType)PersistEntitySerializer.ReadByte(stream);
                _innerFeedbackRecordItem = EffectFeedbackRecordItemFactory.GetEffectFeedbackRecordItem(childType);
                _innerFeedbackRecordItem.LoadFromStream(stream);
            }
            else
            {
                _innerFeedbackRecordItem = null;
            }
        }

        public override void CreateExtandedInfo(ICollectionFeedbackRecord record, EffectEx effectEx)
        {
            GambitEffectEx gEffect = effectEx as GambitEffectEx;

            // Without a GambitEffectEx or a selected effect, the nested record keeps its current
            // value, which is null for a new record.
            if (gEffect != null && gEffect.SelectedEffect != null)
            {
                InnerFeedbackRecordItem = EffectFeedbackRecordItemFactory.GetEffectFeedbackRecordItem(record, gEffect.SelectedEffect, false);
            }
        }

        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string text = base.GetFirstSectionEffectFeedbackText(wrapType);

            text += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You used a {0} gambit!", TargetInfo.GetEffectSectionInfoText(wrapType));

            // The nested record's first-section text comes straight after the gambit sentence, so
            // the reader sees the gambit first and then the effect it chose.
            if (InnerFeedbackRecordItem != null)
            {
                text += InnerFeedbackRecordItem.GetFirstSectionEffectFeedbackText(wrapType);
            }

            return text;
        }
    }
}
