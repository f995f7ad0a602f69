/*
 * Records the outcome of an explore effect for feedback. When the record is built,
 * CreateExtandedInfo copies the explored location's Guid from the ExploreEffectEx, or Guid.Empty
 * when there is none. That Guid is persisted after the base record's fields. The first-section
 * text either reports the player's own exploration and what was found, or reports the player
 * instigating another character to explore. Location is looked up from the Repository on every
 * read.
 */
using System;
using System.IO;
using ContentModel;
using Common;
using Telmero.Storage;
using Telmero.Wrappers;

namespace Telmero.Feedback
{
    public class ExploreFeedbackRecordItem : EffectFeedbackRecordItem
    {
        /// <summary>
        /// Guid.Empty means nothing was discovered, and GetExploredLocationText relies on that.
        /// </summary>
        private Guid _location = Guid.Empty;

        public Guid LocationGuid
        {
            get { return _location; }
            set { _location = value; }
        }

        public Location Location
        {
            get { return Repository.GetObject(LocationGuid) as Location; }
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            // This is written after the base fields, so LoadFromStream must read it back at the
            // same point.
            PersistEntitySerializer.WriteGuid(_location, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            _location = PersistEntitySerializer.ReadGuid(stream);
        }

        public override void CreateExtandedInfo(ICollectionFeedbackRecord record, EffectEx effectEx)
        {
            // The cast throws InvalidCastException if any other EffectEx subtype is passed.
            if (((ExploreEffectEx) effectEx).Location == null)
            {
                LocationGuid = Guid.Empty;

            }
            else
            {
                LocationGuid = ((ExploreEffectEx)effectEx).Location.Guid;
            }

        }

        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string result = base.GetFirstSectionEffectFeedbackText(wrapType);

            if (IsPlayerTarget)
            {
                // The {1} text brings its own leading space and closing period, for example " and
                // did not discover anything." when LocationGuid is empty, so this template ends
                // without one.
                result += (FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have explored {0}{1}", new[]
                                                               {
                                                                   SubjectInfo.GetEffectSectionInfoText(wrapType), GetExploredLocationText(wrapType)
                                                               }));

            }
            else
            {
                result += (FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have instigated {0} to explore {1}.", new[]
                                                               {
                                                                   TargetInfo.GetEffectSectionInfoText(wrapType), SubjectInfo.GetEffectSectionInfoText(wrapType)
                                                               }));
            }


            return result;
        }

        private string GetExploredLocationText(FeedbackWrapTextType wrapType)
        {
            return LocationGuid == Guid.Empty
                       ? " and did not discover anything."
                       : string.Format(" and discovered {0}.",
                                       FeedbackXmlHelper.WrapEntity(wrapType, LocationGuid));
        }
    }
}
