/*
 * Base feedback record holding an initiator Guid, an execution status and a phase, with a fixed
 * three-field binary format and three empty XML-append hooks for subclasses to fill. The initiator
 * entity is not stored; it is looked up from the repository each time Initiator is read.
 */
using System;
using Telmero.Wrappers;
using System.Xml;
using System.IO;
using ContentModel;
using Telmero.Storage;
using ExecutionStatus = Telmero.Wrappers.ExecutionStatus;
using LocationType = ContentModel.LocationType;

namespace Telmero.Feedback
{
    /// <summary>
    ///     Base class for all feedback records.
    /// </summary>
    public class FeedbackRecord
    {
        #region Constants and Fields

        /// <summary>
        /// Guid.Empty until it is set or loaded.
        /// </summary>
        private Guid _initiator = Guid.Empty;

        private PhaseAM _phase = PhaseAM.None;

        #endregion

        #region Properties

        public ExecutionStatus ExecutionStatus
        {
            get { return _status; }
            set { _status = value; }
        }

        public virtual Guid InitiatorGuid
        {
            get { return _initiator; }
            set { _initiator = value; }
        }

        public PersistEntity Initiator
        {
            // Resolved through Repository.GetObject on each access, so the result follows whatever
            // the repository holds for that Guid at that moment.
            get { return Repository.GetObject(InitiatorGuid); }
        }

        public PhaseAM Phase
        {
            get { return _phase; }
            set { _phase = value; }
        }

        #endregion Properties

        #region Serialization

        public virtual void SaveToStream(Stream stream)
        {
            // The stream order is initiator Guid, then status and phase as single bytes;
            // LoadFromStream reads them back in the same order.
            PersistEntitySerializer.WriteGuid(_initiator, stream);
            PersistEntitySerializer.WriteByte((byte)_status, stream);
            PersistEntitySerializer.WriteByte((byte)_phase, stream);
        }

        public virtual void LoadFromStream(Stream stream)
        {
            _initiator = PersistEntitySerializer.ReadGuid(stream);
            _status = (ExecutionStatus)PersistEntitySerializer.ReadByte(stream);
            _phase = (PhaseAM)PersistEntitySerializer.ReadByte(stream);
        }

        #endregion Serialization

        #region Methods

        /// <summary>
        /// Empty hooks; subclasses override them to add their own section XML under element.
        /// </summary>
        public virtual void AppendFirstSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages) { }
        public virtual void AppendSecondSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages) { }
        public virtual void AppendThirdSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages) { }

        #endregion Methods

        private ExecutionStatus _status;
    }
}
