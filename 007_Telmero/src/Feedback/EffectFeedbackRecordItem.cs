/*
 * Holds one effect's feedback data (effect type, subject, object and target section infos,
 * magnitude, value and an initiator string) and writes and reads it in a fixed binary order. It
 * also builds target phrases such as "You", "Yourself" or "Goblin's" for feedback text. Subclasses
 * supply the section texts by overriding the two virtual text methods, which return empty here.
 * CollectionFeedbackRecordItem nests a list of these items, writes a type byte before each so the
 * factory can rebuild the right subclass on load, sets itself as each loaded item's Owner, and
 * joins the children's section texts. IsInitiatorInTargets, and GetMandatoryTarget when the player
 * is the sole target, read Owner.Initiator, so Owner has to be set before they are used.
 */
using System;
using System.Collections.Generic;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.Feedback
{
    public class EffectFeedbackRecordItem
    {
        /// <summary>
        /// The collection record this item belongs to; ReadFeedbackRecordItemList sets it on load,
        /// and it is not itself written to the stream.
        /// </summary>
        private ICollectionFeedbackRecord _owner;

        private EffectType _effectType;
        /// <summary>
        /// Initiator kept as plain text; it is the last field in the stream, after magnitude and
        /// value.
        /// </summary>
        private String _initiator;
        /// <summary>
        /// Each of the three section infos may be null; ReadSectionInfo gives null back when the
        /// stored section type is None.
        /// </summary>
        private EffectSectionInfo _subjectInfo;
        private EffectSectionInfo _objectInfo;
        private EffectSectionInfo _targetInfo;
        private Int32 _magnitude;
        private Int32 _value;



        #region Properties

        public ICollectionFeedbackRecord Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        public EffectType EffectType
        {
            get { return _effectType; }
            set { _effectType = value; }
        }

        public String Initiator
        {
            get { return _initiator; }
            set { _initiator = value; }
        }

        public EffectSectionInfo SubjectInfo
        {
            get { return _subjectInfo; }
            set { _subjectInfo = value; }
        }

        public EffectSectionInfo ObjectInfo
        {
            get { return _objectInfo; }
            set { _objectInfo = value; }
        }

        public EffectSectionInfo TargetInfo
        {
            get { return _targetInfo; }
            set { _targetInfo = value; }
        }

        public Int32 Magnitude
        {
            get { return _magnitude; }
            set { _magnitude = value; }
        }

        public int Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public bool IsPlayerTarget
        {
            get
            {
                // No target info means no targets, so the player cannot be one.
                if (TargetInfo == null)
                {
                    return false;
                }
                List<PersistEntity> actors = TargetInfo.GetEntities();
                // True only when the player is the single target: [Player] gives true, while
                // [Player, Goblin] gives false even though IsPlayerInTargets is true for both.
                return actors.Contains(Repository.Game.SystemObjects.Player) && actors.Count == 1;
            }
        }

        public bool IsPlayerInTargets
        {
            get
            {
                if (TargetInfo == null)
                {
                    return false;
                }
                List<PersistEntity> actors = TargetInfo.GetEntities();
                return actors.Contains(Repository.Game.SystemObjects.Player);
            }
        }

        public bool IsInitiatorInTargets
        {
            get
            {
                if (TargetInfo == null)
                {
                    return false;
                }
                List<PersistEntity> list = TargetInfo.GetEntities();
                // Compares against the owning collection's initiator entity, not the Initiator
                // string held on this item.
                return list.Contains(Owner.Initiator);
            }
        }

        #endregion Properties


        #region Serialization

        public virtual void SaveToStream(System.IO.Stream stream)
        {
            // The order here is the stream format: effect type, subject, object, target,
            // magnitude, value, initiator. LoadFromStream reads the same order, so changing one
            // side without the other misaligns every later field.
            PersistEntitySerializer.WriteByte((byte)_effectType, stream);
            WriteSectionInfo(_subjectInfo, stream);
            WriteSectionInfo(_objectInfo, stream);
            WriteSectionInfo(_targetInfo, stream);
            PersistEntitySerializer.WriteInt32(_magnitude, stream);
            PersistEntitySerializer.WriteInt32(_value, stream);
            PersistEntitySerializer.WriteString(_initiator, stream);
        }

        public virtual void LoadFromStream(System.IO.Stream stream)
        {
            // Reads back in the SaveToStream order; this effect-type byte is read here even when a
            // collection list has already read a type byte just before this item.
            _effectType = (EffectType)PersistEntitySerializer.ReadByte(stream);
            _subjectInfo = ReadSectionInfo(stream);
            _objectInfo = ReadSectionInfo(stream);
            _targetInfo = ReadSectionInfo(stream);
            _magnitude = PersistEntitySerializer.ReadInt32(stream);
            _value = PersistEntitySerializer.ReadInt32(stream);
            _initiator = PersistEntitySerializer.ReadString(stream);
        }

        private void WriteSectionInfo(EffectSectionInfo sectionInfo, System.IO.Stream stream)
        {
            // The type byte is written even for a null section, so the reader always finds one
            // byte per slot; only non-null sections write a body after it.
            PersistEntitySerializer.WriteByte((byte)EffectSectionInfoFactory.GetSectionInfoType(sectionInfo), stream);
            if (sectionInfo != null)
            {
                sectionInfo.SaveToStream(stream);
            }
        }

        private EffectSectionInfo ReadSectionInfo(System.IO.Stream stream)
        {
            EffectSectionInfoType sectionInfoType = (EffectSectionInfoType)PersistEntitySerializer.ReadByte(stream);
            // None marks an absent section: no body follows the byte, so null is returned without
            // reading further.
            if (sectionInfoType != EffectSectionInfoType.None)
            {
                // The factory builds an instance of the stored section type, which then reads its
                // own body from the stream.
                EffectSectionInfo sectionInfo = EffectSectionInfoFactory.GetEffectSectionInfo(sectionInfoType);
                sectionInfo.LoadFromStream(stream);
                return sectionInfo;
            }
            return null;
        }

        #endregion Serialization
        #region Methods

        /// <summary>
        /// Empty hook; CollectionFeedbackRecordItem overrides it to walk perk effects.
        /// </summary>
        public virtual void CreateExtandedInfo(ICollectionFeedbackRecord record, EffectEx effectEx) { }

        public virtual string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            return string.Empty;
        }

        public virtual string GetSecondSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            return string.Empty;
        }

        protected string GetMandatoryTargetsSectionText(FeedbackWrapTextType wrapType)
        {
            // Turns the target phrase into a possessive: any phrase containing "You", including
            // "Yourself", becomes "Your"; for an entity section "Goblin" becomes "Goblin's"; other
            // phrases pass through unchanged.
            string target = GetMandatoryTargetSectionText(wrapType);
            if (target.Contains("You"))
            {
                target = "Your";
            }
            else if (TargetInfo is EntityEffectSectionInfo)
            {
                target = string.Format("{0}'s", target);
            }
            return target;
        }

        protected string GetMandatoryTargetSectionText(FeedbackWrapTextType wrapType)
        {
            return GetMandatoryTarget(wrapType, "{0}");
        }

        protected string GetMandatoryToTargetSectionText(FeedbackWrapTextType wrapType)
        {
            // Two-entity sections get only a leading space before the phrase, while other sections
            // get " to " before it, for example " to Goblin".
            if (TargetInfo is TwoEntitiesEffectSectionInfo)
            {
                return GetMandatoryTarget(wrapType, " {0}");
            }
            return GetMandatoryTarget(wrapType, " to {0}");
        }

        protected string GetMandatoryTarget(FeedbackWrapTextType wrapType, string formatString)
        {
            // Falls back to "Somebody" when there is no target info or when its text is null or
            // empty.
            string target = TargetInfo != null ? TargetInfo.GetEffectSectionInfoText(wrapType) : null;
            if (string.IsNullOrEmpty(target))
            {
                target = "Somebody";
            }
            if (TargetInfo == null)
            {
                target = "Somebody";
            }

            // The player as sole target overrides any section text: "Yourself" when the owning
            // collection's initiator is also the player, otherwise "You".
            if (IsPlayerTarget)
            {
                if (Owner.Initiator == Repository.Game.SystemObjects.Player)
                {
                    target = "Yourself";
                }
                else
                {
                    target = "You";
                }
            }
            // formatString has one slot, so " to {0}" with "You" gives " to You".
            return string.Format(formatString, target);
        }

        #endregion Methods
    }

    /// <summary>
    /// An effect item that also owns nested items and passes initiator queries up to its own Owner.
    /// </summary>
    public class CollectionFeedbackRecordItem : EffectFeedbackRecordItem, ICollectionFeedbackRecord
    {
        private IList<EffectFeedbackRecordItem> _feedbackItems;

        #region Properties

        public IList<EffectFeedbackRecordItem> FeedbackItems
        {
            get
            {
                if (_feedbackItems == null)
                {
                    // Created on first read, so the getter never returns null, even after null was
                    // assigned through the setter.
                    _feedbackItems = new List<EffectFeedbackRecordItem>();
                }
                return _feedbackItems;
            }
            set
            {
                _feedbackItems = value;
            }
        }

        #endregion Properties

        #region PersistEntity

        /// <summary>
        /// Hides the inherited string Initiator with the owner's PersistEntity; which one a caller
        /// gets depends on the static type it uses.
        /// </summary>
        public new PersistEntity Initiator
        {
            get
            {
                return Owner.Initiator;
            }
        }

        public string GetInitiator(FeedbackWrapTextType wrapType)
        {
            // Delegates to Owner, so the initiator text comes from the record that owns this
            // collection.
            return Owner.GetInitiator(wrapType);
        }

        #endregion PersistEntity

        #region Serialization

        public override void SaveToStream(System.IO.Stream stream)
        {
            base.SaveToStream(stream);
            // The child list follows the base fields, so LoadFromStream reads the base fields
            // first.
            WriteFeedbackRecordItemList(FeedbackItems, stream);
        }

        private void WriteFeedbackRecordItemList(IList<EffectFeedbackRecordItem> value, System.IO.Stream stream)
        {
            if (value != null)
            {
                // Writes a count, then each item's effect-type byte and its own data; a null list
                // is stored as count 0 and loads back as an empty list.
                PersistEntitySerializer.WriteInt32(value.Count, stream);
                for (int i = 0; i < value.Count; i++)
                {
                    // This byte lets ReadFeedbackRecordItemList pick the subclass before the item
                    // reads its fields, and those fields start with the effect type again.
                    PersistEntitySerializer.WriteByte((byte)value[i].EffectType, stream);
                    value[i].SaveToStream(stream);
                }
            }
            else
            {
                PersistEntitySerializer.WriteInt32(0, stream);
            }
        }

        public override void LoadFromStream(System.IO.Stream stream)
        {
            base.LoadFromStream(stream);
            FeedbackItems = ReadFeedbackRecordItemList(stream);
        }

        private List<EffectFeedbackRecordItem> ReadFeedbackRecordItemList(System.IO.Stream stream)
        {
            int count = PersistEntitySerializer.ReadInt32(stream);
            List<EffectFeedbackRecordItem> list = new List<EffectFeedbackRecordItem>();
            for (int i = 0; i < count; i++)
            {
                EffectType type = (EffectType)PersistEntitySerializer.ReadByte(stream);
                // The factory picks the item class from the effect type; the item then loads its
                // own fields and is bound to this collection as Owner.
                EffectFeedbackRecordItem record = EffectFeedbackRecordItemFactory.GetEffectFeedbackRecordItem(type);
                record.LoadFromStream(stream);
                record.Owner = this;
                list.Add(record);
            }
            return list;
        }

        #endregion Serialization

        #region Methods

        public override void CreateExtandedInfo(ICollectionFeedbackRecord record, EffectEx effectEx)
        {
            // Only wrappers that expose perk effects contribute; any other effect leaves the
            // collection untouched here.
            IPerksEffectsWrapper collectionWrapper = effectEx as IPerksEffectsWrapper;
            if (collectionWrapper != null)
            {
                foreach (EffectEx perkEffectEx in collectionWrapper.PerkEffects)
                {
                    // Passes this collection and each perk effect to the factory; the returned
                    // item is not kept here.
                    EffectFeedbackRecordItemFactory.GetEffectFeedbackRecordItem(this, perkEffectEx);
                }
            }
        }

        protected string GetFirstSectionPerksEffectsFeedbackText(FeedbackWrapTextType wrapType)
        {
            String result = string.Empty;
            // Children render one level deeper: Subtext or SubSubtext becomes SubSubtext, and any
            // other wrap type becomes SubSubtextTag.
            FeedbackWrapTextType textType = FeedbackWrapTextType.SubSubtextTag;
            if ((wrapType == FeedbackWrapTextType.Subtext) || (wrapType == FeedbackWrapTextType.SubSubtext))
            {
                textType = FeedbackWrapTextType.SubSubtext;
            }

            // Child texts are joined in list order with no separator; an empty list gives an empty
            // string.
            foreach (EffectFeedbackRecordItem feedbackRecord in FeedbackItems)
            {
                result += feedbackRecord.GetFirstSectionEffectFeedbackText(textType);
            }
            return result;
        }

        protected string GetSecondSectionPerksEffectsFeedbackText(FeedbackWrapTextType wrapType)
        {
            String result = string.Empty;
            FeedbackWrapTextType textType = FeedbackWrapTextType.SubSubtextTag;
            // Same wrap mapping and joining as the first section, but using each child's
            // second-section text.
            if ((wrapType == FeedbackWrapTextType.Subtext) || (wrapType == FeedbackWrapTextType.SubSubtext))
            {
                textType = FeedbackWrapTextType.SubSubtext;
            }

            foreach (EffectFeedbackRecordItem feedbackRecord in FeedbackItems)
            {
                result += feedbackRecord.GetSecondSectionEffectFeedbackText(textType);
            }
            return result;
        }

        #endregion Methods
    }
}
