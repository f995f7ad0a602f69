/*
 * Carries two extra research facts: whether a level was gained and how many points are still
 * needed. Both are copied from a ResearchEffectEx when the item is built and are persisted after
 * the base collection data. The first section chooses between the level-up and remaining-points
 * wordings, then appends perk text. The second section names the initiator and appends perk text.
 */
using System.IO;
using ContentModel;
using Telmero.Wrappers;  

namespace Telmero.Feedback
{
    public class ResearchFeedbackRecordItem : CollectionFeedbackRecordItem
    {
        #region Virtual properties
        /// <summary>
        /// This is the number of research points still needed for the next level. It appears in the
        /// text only when IsGainedLevel is false.
        /// </summary>
        public int NecessaryPoints
        {
            get
            {
                return _necessaryPoints;
            }
            set
            {
                _necessaryPoints = value;
            }
        }

        public bool IsGainedLevel
        {
            get
            {
                return _isGainedLevel;
            }
            set
            {
                _isGainedLevel = value;
            }
        }
        #endregion

        #region Implementation of ISaveable
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            // These are written after the base data, boolean first and then Int32. LoadFromStream
            // must read them in exactly this order, or every later value in the stream is misread.
            PersistEntitySerializer.WriteBoolean(_isGainedLevel, stream);
            PersistEntitySerializer.WriteInt32(_necessaryPoints, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _isGainedLevel = PersistEntitySerializer.ReadBoolean(stream);
            _necessaryPoints = PersistEntitySerializer.ReadInt32(stream);
        }
        #endregion

        #region Implementation of ICollectionFeedbackRecordItem

        public override void CreateExtandedInfo(ICollectionFeedbackRecord record, EffectEx effectEx)
        {
            base.CreateExtandedInfo(record, effectEx);
            // effectEx must be a ResearchEffectEx; any other EffectEx makes these casts throw
            // InvalidCastException.
            IsGainedLevel = ((ResearchEffectEx)effectEx).IsGainedLevel;
            NecessaryPoints = ((ResearchEffectEx)effectEx).NecessaryPoints;
        }

        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string result = base.GetFirstSectionEffectFeedbackText(wrapType);

            // For example, with IsGainedLevel false and NecessaryPoints 3, the text reads "You
            // need 3 more research to gain a level."
            result += IsGainedLevel
                       ? FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have researched {0} and gained a level!", SubjectInfo.GetEffectSectionInfoText(wrapType))
                       : FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have researched {0}. You need {1} more research to gain a level.",
                           SubjectInfo.GetEffectSectionInfoText(wrapType), NecessaryPoints.ToString());

            result += GetFirstSectionPerksEffectsFeedbackText(wrapType);
            
            return result;
        }

        public override string GetSecondSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string result = base.GetSecondSectionEffectFeedbackText(wrapType);

            // Observers get no level or points detail, only who researched what.
            result += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} has researched {1}.", Owner.GetInitiator(wrapType), SubjectInfo.GetEffectSectionInfoText(wrapType));

            result += GetSecondSectionPerksEffectsFeedbackText(wrapType);

            return result;
        }
        #endregion

        #region Private members
        private int _necessaryPoints;
        private bool _isGainedLevel;
        #endregion


    }
}
