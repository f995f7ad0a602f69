/*
 * Records feedback for an attended duel: the rival, the place and, when the initiator acted as a
 * second, the duelist they supported. Each is kept as a Guid and resolved through Repository on
 * demand. SaveToStream and LoadFromStream add the three Guids after the base record's data, in one
 * fixed order. Each Append...FeedbackXml method adds one sentence to the element and then hands
 * over to the base class. An empty duelist Guid selects the wording for fighting the duel oneself,
 * and any other value selects the wording for acting as a second.
 */
using System;

using System.Xml;
using System.IO;

using ContentModel;

using Telmero.Wrappers;
using Telmero.Storage;

namespace Telmero.Feedback
{
    public class AttendDuelFeedbackRecord : ActionEntityBaseFeedbackRecord
    {
        #region private fields

            /// <summary>
            /// Identifies the opponent in the duel; stays Guid.Empty until set or loaded from a
            /// stream.
            /// </summary>
            private Guid _rival = Guid.Empty;

            private Guid _location = Guid.Empty;

            /// <summary>
            /// Guid.Empty carries meaning here: it marks a duel the initiator fought personally
            /// rather than as a second, and every section method branches on it.
            /// </summary>
            private Guid _duelist = Guid.Empty;

        #endregion

        #region public properties

            public Guid RivalGuid
            {
                get
                {
                    return _rival;
                }
                set
                {
                    _rival = value;
                }
            }
            
            /// <summary>
            /// Looked up again on every read; the as cast yields null when the stored object is not
            /// a Character, and the same holds for Location and Duelist below.
            /// </summary>
            public Character Rival
            {
                get
                {
                    return Repository.GetObject(RivalGuid) as Character;
                }
            }
            
            public Guid LocationGuid
            {
                get
                {
                    return _location;
                }
                set
                {
                    _location = value;
                }
            }
            
            public Location Location
            {
                get
                {
                    return Repository.GetObject(LocationGuid) as Location;
                }
            }

            public Guid DuelistGuid
            {
                get
                {
                    return _duelist;
                }
                set
                {
                    _duelist = value;
                }
            }

            public Character Duelist
            {
                get
                {
                    return Repository.GetObject(DuelistGuid) as Character;
                }
            }
 
        #endregion

        #region public methods

            /// <summary>
            /// Writes base data first, then rival, location and duelist; LoadFromStream must read
            /// them back in exactly this order, so a new field has to go in the same position in
            /// both methods.
            /// </summary>
            public override void SaveToStream(Stream stream)
            {
                base.SaveToStream(stream);
                PersistEntitySerializer.WriteGuid(_rival, stream);
                PersistEntitySerializer.WriteGuid(_location, stream);
                PersistEntitySerializer.WriteGuid(_duelist, stream);
            }

            /// <summary>
            /// Mirror of SaveToStream: the base reads its own data first, which leaves the stream
            /// positioned at the rival Guid.
            /// </summary>
            public override void LoadFromStream(Stream stream)
            {
                base.LoadFromStream(stream);
                _rival = PersistEntitySerializer.ReadGuid(stream);
                _location = PersistEntitySerializer.ReadGuid(stream);
                _duelist = PersistEntitySerializer.ReadGuid(stream);
            }

            /// <summary>
            /// Uses second-person wording with the player as the actor; with a duelist set, the
            /// template gets three arguments (duelist, rival, location) in that order, matching {0}
            /// to {2}.
            /// </summary>
            public override void AppendFirstSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
            {
                if (DuelistGuid == Guid.Empty)
                    element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have attended a Duel against {0} at {1}.", new string[] 
                    { 
                        FeedbackXmlHelper.WrapEntity(wrapType, RivalGuid),
                        FeedbackXmlHelper.WrapEntity(wrapType, LocationGuid)
                    });
                else
                    element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have supported {0} as a second in a Duel against {1} at {2}. ", new string[] 
                    { 
                        FeedbackXmlHelper.WrapEntity(wrapType, DuelistGuid),
                        FeedbackXmlHelper.WrapEntity(wrapType, RivalGuid),
                        FeedbackXmlHelper.WrapEntity(wrapType, LocationGuid)
                    });
                // Runs after this record's sentence, so whatever the base adds follows it in the
                // element.
                base.AppendFirstSectionFeedbackXml(wrapType, element, addImages);
            }
            
            /// <summary>
            /// Third-person wording with the initiator text from GetInitiator as {0}, which moves
            /// each entity argument one position later than in the first section.
            /// </summary>
            public override void AppendSecondSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
            {
                if (DuelistGuid == Guid.Empty)
                    element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} attended a Duel against {1} at {2}.", new string[] 
                    { 
                        GetInitiator(wrapType), 
                        FeedbackXmlHelper.WrapEntity(wrapType, RivalGuid),
                        FeedbackXmlHelper.WrapEntity(wrapType, LocationGuid)
                    });
                else
                    element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} has supported {1} as a second in a Duel against {2} at {3}.", new string[] 
                    { 
                        GetInitiator(wrapType), 
                        FeedbackXmlHelper.WrapEntity(wrapType, DuelistGuid), 
                        FeedbackXmlHelper.WrapEntity(wrapType, RivalGuid),
                        FeedbackXmlHelper.WrapEntity(wrapType, LocationGuid)
                    });
                base.AppendSecondSectionFeedbackXml(wrapType, element, addImages);
            }

            /// <summary>
            /// Produces the same sentences as the second section.
            /// </summary>
            public override void AppendThirdSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
            {
                if (DuelistGuid == Guid.Empty)
                    element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} attended a Duel against {1} at {2}.", new string[] 
                    { 
                        GetInitiator(wrapType), 
                        FeedbackXmlHelper.WrapEntity(wrapType, RivalGuid),
                        FeedbackXmlHelper.WrapEntity(wrapType, LocationGuid)
                    });
                else
                    element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} has supported {1} as a second in a Duel against {2} at {3}.", new string[] 
                    { 
                        GetInitiator(wrapType), 
                        FeedbackXmlHelper.WrapEntity(wrapType, DuelistGuid), 
                        FeedbackXmlHelper.WrapEntity(wrapType, RivalGuid),
                        FeedbackXmlHelper.WrapEntity(wrapType, LocationGuid)
                    });
                base.AppendThirdSectionFeedbackXml(wrapType, element, addImages);
            }

        #endregion
    }
}
