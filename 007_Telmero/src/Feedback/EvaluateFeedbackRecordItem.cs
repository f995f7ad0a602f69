/*
 * Effect feedback item that names an Instructor, picked at random when the item is created, and
 * saves that choice as a Guid after the base item's data. Its first and second section texts each
 * take the base text and append one sentence about the instructor and the target.
 */
using System;

using System.IO;

using ContentModel;

using Telmero.Wrappers;
using Telmero.Storage;

namespace Telmero.Feedback
{
    public class EvaluateFeedbackRecordItem : EffectFeedbackRecordItem
    {
        #region private fields
        
            /// <summary>
            /// Guid.Empty until CreateExtandedInfo or LoadFromStream sets it.
            /// </summary>
            Guid _instructor = Guid.Empty;

        #endregion

        #region public properties

            public Guid InstructorGuid
            {
                get
                {
                    return _instructor;
                }
                set
                {
                    _instructor = value;
                }
            }
            
            public Instructor Instructor
            {
                get
                {
                    return Repository.GetObject(InstructorGuid) as Instructor;
                }
            }

        #endregion

        #region public methods

            /// <summary>
            /// The instructor Guid follows the base data; LoadFromStream reads it back from the
            /// same position.
            /// </summary>
            public override void SaveToStream(Stream stream)
            {
                base.SaveToStream(stream);
                PersistEntitySerializer.WriteGuid(_instructor, stream);
            }

            public override void LoadFromStream(Stream stream)
            {
                base.LoadFromStream(stream);
                _instructor = PersistEntitySerializer.ReadGuid(stream);
            }

            /// <summary>
            /// Draws one object from the repository's list of Instructor instances via
            /// RootDB.GetRandomObject, so two items built for the same effect can name different
            /// instructors.
            /// </summary>
            public override void CreateExtandedInfo(ICollectionFeedbackRecord record, EffectEx effectEx)
            {
                InstructorGuid = RootDB.GetRandomObject(Repository.GetList(typeof(Instructor))).Guid;
            }

            /// <summary>
            /// The base text comes first and this sentence is appended to it, with the instructor
            /// as {0} and the mandatory target text as {1}.
            /// </summary>
            public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
            {
                string result = base.GetFirstSectionEffectFeedbackText(wrapType);
                result += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You mentioned to {0} that {1} was doing something suspicious.", new string[] 
                        { FeedbackXmlHelper.WrapEntity(wrapType, InstructorGuid),
                        GetMandatoryTargetSectionText(wrapType) });
                return result;
            } 

            /// <summary>
            /// {2} is the initiator text of the Owner record, so it names whoever performed the
            /// action rather than the instructor or the target.
            /// </summary>
            public override string GetSecondSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
            {
                string result = base.GetSecondSectionEffectFeedbackText(wrapType);
                result += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} gave {1} a lecture! You saw {2} laughing in the background.", new string[] 
                        {FeedbackXmlHelper.WrapEntity(wrapType, InstructorGuid),
                         GetMandatoryTargetSectionText(wrapType), 
                         Owner.GetInitiator(wrapType) });
                return result;
            }


        #endregion
    }
}
