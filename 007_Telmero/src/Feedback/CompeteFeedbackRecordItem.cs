/*
 * Feedback record for a compete effect. It copies the college totals, the earned points and the
 * relationship level from a CompeteEffectEx and persists them as three Int32 values after the base
 * data. It then turns them into a sentence whose wording depends on whether the first subject is a
 * College or an Instructor, and on the sign of Magnitude.
 */
using System;
using System.IO;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.Feedback
{
    public class CompeteFeedbackRecordItem : EffectFeedbackRecordItem
    {
        /// <summary>
        /// The three values below are snapshots taken in CreateExtandedInfo; after that they are
        /// only changed through their setters or by loading.
        /// </summary>
        private int _collegeTotals;
        private int _earnedPoints;
        private int _relationshipLevel;

        #region Properties

        public int CollegeTotals
        {
            get{ return _collegeTotals; }
            set{ _collegeTotals = value; }
        }

        public int EarnedPoints
        {
            get { return _earnedPoints; }
            set { _earnedPoints = value; }
        }

        public int RelationshipLevel
        {
            get { return _relationshipLevel; }
            set { _relationshipLevel = value; }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The write order is totals, points, relationship. LoadFromStream reads them in exactly
        /// this order, so the two methods must change together.
        /// </summary>
        public override void SaveToStream( Stream stream )
        {
            base.SaveToStream( stream );

            PersistEntitySerializer.WriteInt32( _collegeTotals, stream );
            PersistEntitySerializer.WriteInt32( _earnedPoints, stream );
            PersistEntitySerializer.WriteInt32( _relationshipLevel, stream );
        }

        public override void LoadFromStream( Stream stream )
        {
            base.LoadFromStream( stream );

            _collegeTotals = PersistEntitySerializer.ReadInt32(stream);
            _earnedPoints = PersistEntitySerializer.ReadInt32(stream);
            _relationshipLevel = PersistEntitySerializer.ReadInt32(stream);
        }

        /// <summary>
        /// The cast throws if effectEx is not a CompeteEffectEx. The record argument is not read
        /// here.
        /// </summary>
        public override void CreateExtandedInfo( ICollectionFeedbackRecord record, EffectEx effectEx )
        {
            CompeteEffectEx effect = ( CompeteEffectEx )effectEx;

            this.CollegeTotals = effect.CollegeTotals;
            this.EarnedPoints = effect.EarnedPoints;
            this.RelationshipLevel = effect.RelationshipLevel;
        }

        public override string GetFirstSectionEffectFeedbackText( FeedbackWrapTextType wrapType )
        {
            string feedback = base.GetFirstSectionEffectFeedbackText( wrapType );

            // Only the first subject decides which text is produced. With no subjects, or with a
            // subject that is neither a College nor an Instructor, only the base text is returned.
            var subjects = SubjectInfo.GetEntities();

            if( subjects.Count > 0 )
            {
                if( subjects[0] is College )
                {
                    // A Magnitude of zero matches neither branch here or below, so no extra
                    // sentence is added. Example: Magnitude 3, EarnedPoints 5 and CollegeTotals 40
                    // give "You have won 5 points for <college>. The College Totals are now: 40."
                    if( Magnitude > 0 )
                    {
                        feedback += FeedbackXmlHelper.GetWrappedTextWithArgs( wrapType,
                            "You have won {0} points for {1}. The College Totals are now: {2}.",
                            EarnedPoints.ToString(),
                            SubjectInfo.GetEffectSectionInfoText( wrapType ),
                            CollegeTotals.ToString() );
                    }
                    if( Magnitude < 0 )
                    {
                        // For a negative Magnitude, EarnedPoints is inserted as stored, with no
                        // sign change, as the amount the college's points were lowered by.
                        feedback += FeedbackXmlHelper.GetWrappedTextWithArgs( wrapType,
                            "You have lowered the points of {0} by {1}. The College Totals are now: {2}.",
                            SubjectInfo.GetEffectSectionInfoText( wrapType ),
                            EarnedPoints.ToString(),
                            CollegeTotals.ToString() );
                    }
                }
                else if( subjects[0] is Instructor )
                {
                    if( Magnitude > 0 )
                    {
                        // The relationship change is always shown as the literal "1", whatever the
                        // Magnitude; only the resulting level comes from stored data.
                        feedback += FeedbackXmlHelper.GetWrappedTextWithArgs( wrapType,
                            "You impressed {0}, and gained {1} Relationship. Your Relationship is now {2}.",
                            SubjectInfo.GetEffectSectionInfoText( wrapType ), 
                            "1", 
                            RelationshipLevel.ToString() );
                    }
                    if( Magnitude < 0 )
                    {
                        // Math.Abs(-1) yields "1", so a loss is also always reported as one point.
                        feedback += FeedbackXmlHelper.GetWrappedTextWithArgs( wrapType,
                            "You did not impress {0} and lost {1} Relationship. Your Relationship is now {2}.",
                            SubjectInfo.GetEffectSectionInfoText( wrapType ),
                            Math.Abs( -1 ).ToString(),
                            RelationshipLevel.ToString() );
                    }
                }
            }

            return feedback;
        }

        #endregion

    }
}
