/*
 * Feedback record for an astrology effect. When it is created, it stores the Guids of the effect's
 * dominant constellations. It persists them after the base record data and resolves them back to
 * Constellation objects on demand. It also appends a sentence naming those constellations to the
 * first feedback section.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.Feedback
{
    public class AstrologyFeedbackRecordItem : EffectFeedbackRecordItem
    {
        private List<Guid> _constelations;

        #region Properties

        /// <summary>
        /// The list is created lazily, so this getter never returns null; assigning null only makes
        /// the next read start a new, empty list.
        /// </summary>
        public List<Guid> ConstelationsGuids
        {
            get
            {
                if (this._constelations == null)
                {
                    this._constelations = new List<Guid>();
                }

                return this._constelations;
            }
            set { _constelations = value; }
        }

        /// <summary>
        /// A new list is built on every read. Guids that the repository no longer resolves to a
        /// Constellation are silently left out.
        /// </summary>
        public List<Constellation> Constelations
        {
            get
            {
                List<Constellation> list = new List<Constellation>();

                Constellation constellation;

                foreach (Guid guid in this.ConstelationsGuids)
                {
                    constellation = (Storage.Repository.GetObject(guid) as Constellation);

                    if (constellation != null)
                    {
                        list.Add(constellation);
                    }
                }

                return list;
            }
        }

        #endregion

        #region Overrides

        public override void SaveToStream( Stream stream )
        {
            base.SaveToStream( stream );

            // The Guid list is written after the base fields, and LoadFromStream must read it back
            // in the same position.
            PersistEntitySerializer.WriteGuidList( ConstelationsGuids, stream );
        }

        public override void LoadFromStream( Stream stream )
        {
            base.LoadFromStream( stream );

            this.ConstelationsGuids = PersistEntitySerializer.ReadGuidList( stream );
        }

        /// <summary>
        /// Guids are appended without clearing the list first, so calling this twice records each
        /// constellation twice. The cast throws if effectEx is not an AstrologyEffectEx.
        /// </summary>
        public override void CreateExtandedInfo( ICollectionFeedbackRecord record, EffectEx effectEx )
        {
            AstrologyEffectEx effect = (AstrologyEffectEx)effectEx;

            foreach (Constellation constellation in effect.DomenantConstellations)
            {
                this.ConstelationsGuids.Add(constellation.Guid);
            }
        }

        public override string GetFirstSectionEffectFeedbackText( FeedbackWrapTextType wrapType )
        {
            string feedback = base.GetFirstSectionEffectFeedbackText( wrapType );

            // The stored Guids are wrapped as entity references for the chosen wrap type and
            // substituted into {0}.
            feedback += FeedbackXmlHelper.GetWrappedTextWithArgs( wrapType,
                    "You have charted the Stars, and the {0} constellations are now influencing your destiny.",
                    FeedbackXmlHelper.WrapEntities( wrapType, this.ConstelationsGuids ) );

            return feedback;
        }

        #endregion

        
    }
}
