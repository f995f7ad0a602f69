/*
 * Feedback record for a merit award that keeps the rewarded college's Guid, the legate's Guid and
 * the Guids of the abilities gained. These are persisted in that order after the base record. The
 * second section writes one of two messages, depending on whether the rewarded college is the
 * player's own. The entity properties resolve their Guids through the Repository on every read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Telmero.Storage;
using ContentModel;
using Common;

namespace Telmero.Feedback
{
    using Ability = ContentModel.Ability;
    public class MeritFeedbackRecord:FeedbackRecord
    {
        private Guid _collegeGuid;
        private Guid _legateGuid;
        private List<Guid> _abilitiesGuids;
        
        /// <summary>
        /// Guid of rewarded college
        /// </summary>
        public Guid CollegeGuid
        {
            get { return _collegeGuid; }
            set { _collegeGuid = value; }
        }

        public College College
        {
            get { return Repository.GetObject(CollegeGuid) as College; }
        }

        /// <summary>
        /// Guid of legate instructor
        /// </summary>
        public Guid LegateGuid
        {
            get { return _legateGuid; }
            set { _legateGuid = value; }
        }

        public Instructor Legate
        {
            get { return Repository.GetObject(InitiatorGuid) as Instructor; }
        }


        /// <summary>
        /// The list is created empty on first read, so callers can add to it without a null check;
        /// a list loaded from a stream replaces it.
        /// </summary>
        public List<Guid> AbilitiesGuids
        {
            get
            {
                if (_abilitiesGuids == null)
                {
                    _abilitiesGuids = new List<Guid>();
                }

                return _abilitiesGuids;
            }
            set { _abilitiesGuids = value; }
        }

        public List<Ability> Abilities
        {
            get
            {
                // Guids that do not resolve to an Ability are dropped, so the result can be
                // shorter than AbilitiesGuids.
                return AbilitiesGuids.Select(guid => (Repository.GetObject(guid) as Ability)).Where(ability => ability != null).ToList();
            }
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            PersistEntitySerializer.WriteGuid(_collegeGuid, stream);
            PersistEntitySerializer.WriteGuid(_legateGuid, stream);
            // The order college, legate, abilities must match the reads in LoadFromStream.
            PersistEntitySerializer.WriteGuidList(_abilitiesGuids, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            _collegeGuid = PersistEntitySerializer.ReadGuid(stream);
            _legateGuid = PersistEntitySerializer.ReadGuid(stream);
            _abilitiesGuids = PersistEntitySerializer.ReadGuidList(stream);
        }

        public override void AppendSecondSectionFeedbackXml(Telmero.Feedback.FeedbackWrapTextType wrapType, System.Xml.XmlElement element, bool addImages)
        {
            // The player object is cast to Character and its College is dereferenced, so the
            // player must have a college here.
            if(((Character)Repository.Game.SystemObjects.Player).College.Guid == CollegeGuid)
            {
                // The {1} slot is empty when no abilities were gained. Otherwise it becomes " You
                // have gained: ...", with a leading space so it follows the exclamation mark, and
                // all the ability Guids are wrapped into that one sentence.
                element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "Legate {0} is pleased by your College’s dedication and spirit!{1}", new[]{FeedbackXmlHelper.WrapEntity(wrapType,  LegateGuid),  AbilitiesGuids.Count > 0 ? string.Format(" You have gained: {0}.", FeedbackXmlHelper.WrapEntities(wrapType, AbilitiesGuids)) : string.Empty});
            }
            else
            {
                element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} College has impressed Legate {1}, and he has awarded them with special privileges!", new[]{FeedbackXmlHelper.WrapEntity(wrapType, CollegeGuid), FeedbackXmlHelper.WrapEntity(wrapType, LegateGuid)});
            }

            base.AppendSecondSectionFeedbackXml(wrapType, element, addImages);
        }
    }
}
