/*
 * Feedback record for favor effects. It stores how the favor was used, the targeted character's
 * Guid and, optionally, the feedback record of the effect the favor selected. CreateExtandedInfo
 * fills these from a FavorEffectEx, and the stream methods persist them after the base data. When
 * rewards were obtained, the first-section text adds the nested record's text after its own
 * sentence.
 */
using System;
using System.IO;
using Telmero.Favor;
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
    public class FavorFeedbackRecordItem : EffectFeedbackRecordItem
    {
        private FavorWay _way = FavorWay.ObtainRewards;
        /// <summary>
        /// Guid.Empty means no target has been recorded. TargetCharacter resolves the Guid through
        /// the repository on every read and yields null whenever the object found is not a
        /// Character.
        /// </summary>
        private Guid _targetCharacter = Guid.Empty;
        private EffectFeedbackRecordItem _innerFeedbackRecordItem;

        public FavorWay FavorWay
        {
            get { return _way; }
            set { _way = value; }
        }

        public Guid TargetCharacterGuid
        {
            get { return _targetCharacter; }
            set { _targetCharacter = value; }
        }

        public ContentModel.Character TargetCharacter
        {
            get { return Repository.GetObject(TargetCharacterGuid) as ContentModel.Character; }
        }

        public EffectFeedbackRecordItem InnerFeedbackRecordItem
        {
            get { return _innerFeedbackRecordItem; }
            set { _innerFeedbackRecordItem = value; }
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            PersistEntitySerializer.WriteGuid(_targetCharacter, stream);
            PersistEntitySerializer.WritePersistEntity(_way, stream);

            // After the base data the layout is: target Guid, way, a presence flag, then, only
            // when a nested record exists, its effect type as one byte followed by the record's
            // own data.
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

            _targetCharacter = PersistEntitySerializer.ReadGuid(stream);
            _way = PersistEntitySerializer.ReadPersistEntity<FavorWay>(stream);

            bool hasChild = PersistEntitySerializer.ReadBoolean(stream);
            if (hasChild)
            {
                // The stored type byte picks the concrete record class from the factory before
                // that record loads itself. An EffectType value above 255 would not survive the
                // byte cast.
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
            FavorEffectEx favorEffect = effectEx as FavorEffectEx;

            if (effectEx == null)
            {
                return;
            }

            FavorWay = favorEffect.Way;

            // A missing target leaves the Guid unchanged, which is Guid.Empty for a new record.
            if (favorEffect.Target != null)
            {
                TargetCharacterGuid = favorEffect.Target.Guid;
            }

            if (favorEffect.SelectedEffect != null)
            {
                // The effect the favor selected gets its own record, so its text can follow this
                // record's sentence.
                InnerFeedbackRecordItem = EffectFeedbackRecordItemFactory.GetEffectFeedbackRecordItem(record, favorEffect.SelectedEffect, false);
            }
        }

        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string text = base.GetFirstSectionEffectFeedbackText(wrapType);

            // Only ObtainRewards and CancelDuel add text; any other way leaves the base text as it
            // is. The nested record's text is shown only for ObtainRewards.
            if (FavorWay == FavorWay.ObtainRewards)
            {
                text += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You requested a favor of {0}.", TargetInfo.GetEffectSectionInfoText(wrapType));
                if (InnerFeedbackRecordItem != null)
                {
                    text += InnerFeedbackRecordItem.GetFirstSectionEffectFeedbackText(wrapType);
                }
            }
            else if (FavorWay == FavorWay.CancelDuel)
            {
                text += FeedbackXmlHelper.WrapText(wrapType, "You used a Favor to get your Rival into trouble!");
            }

            return text;
        }
    }
}
