/*
 * Feedback record listing the entities a character gained and lost, kept as two Guid lists. The
 * lists are stored in the stream after the base record and rendered into the second feedback
 * section as one sentence per Guid. Entity objects are resolved from the repository only when the
 * list properties are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentModel;
using System.IO;
using Telmero.Storage;
using System.Xml;

namespace Telmero.Feedback
{
    public class GainedLostEntitiesFeedbackRecord:FeedbackRecord
    {
        private List<Guid> _gainedEntitiesGuids;
        private List<Guid> _lostEntitiesGuids;

        /// <summary>
        /// The getter creates an empty list on first read, so callers can add to it directly; the
        /// setter can still store null, which the next read replaces with a new list.
        /// </summary>
        public List<Guid> GainedEntitiesGuids
        {
            get
            {
                if (_gainedEntitiesGuids == null)
                {
                    _gainedEntitiesGuids = new List<Guid>();
                }
                return _gainedEntitiesGuids;
            }
            set
            {
                _gainedEntitiesGuids = value;
            }
        }

        /// <summary>
        /// Guids the repository cannot resolve are dropped, so this list can be shorter than
        /// GainedEntitiesGuids.
        /// </summary>
        public List<PersistEntity> GainedEntities
        {
            get
            {
                return GainedEntitiesGuids.Select(guid => Repository.GetObject(guid)).Where(entity => entity != null).ToList();
            }
        }

        public List<Guid> LostEntitiesGuids
        {
            get
            {
                if (_lostEntitiesGuids == null)
                {
                    _lostEntitiesGuids = new List<Guid>();
                }
                return _lostEntitiesGuids;
            }
            set
            {
                _lostEntitiesGuids = value;
            }
        }

        public List<PersistEntity> LostEntities
        {
            get
            {
                return LostEntitiesGuids.Select(guid => Repository.GetObject(guid)).Where(entity => entity != null).ToList();
            }
        }

        #region RepositoryObject and PersistEntity Members...
        /// <summary>
        /// The gained list is written before the lost list, and LoadFromStream reads them back in
        /// the same order; swapping either side would mix up the two lists.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteGuidList(_gainedEntitiesGuids, stream);
            PersistEntitySerializer.WriteGuidList(_lostEntitiesGuids, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _gainedEntitiesGuids = PersistEntitySerializer.ReadGuidList(stream);
            _lostEntitiesGuids = PersistEntitySerializer.ReadGuidList(stream);
        }
        #endregion

        /// <summary>
        /// Base text comes first, then every gained entity, then every lost one, each appended to
        /// the element's inner XML; with two gained Guids and one lost Guid the element ends with
        /// three sentences.
        /// </summary>
        public override void AppendSecondSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            base.AppendSecondSectionFeedbackXml(wrapType, element, addImages);
            foreach (Guid guid in GainedEntitiesGuids)
            {
                element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have gained {0}", FeedbackXmlHelper.WrapEntity(wrapType, guid));
            }
            foreach (Guid guid in LostEntitiesGuids)
            {
                element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have lost {0}", FeedbackXmlHelper.WrapEntity(wrapType, guid));
            }
        }
    }
}
