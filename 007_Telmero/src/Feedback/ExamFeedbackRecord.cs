/*
 * Keeps per-class exam scores for one feedback record, stores them after the base record's data,
 * and turns them into a sentence per class in each of three feedback sections. AddScores fills the
 * map, keyed by class Guid. SaveToStream and LoadFromStream must keep the same field order. Each
 * Append method walks the study classes of a Character initiator, looks up that class's score, and
 * skips classes with no score before handing over to the base. Because the exam lines are added
 * first, they come before the base record's text in the element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Telmero.Storage;
using ContentModel;

namespace Telmero.Feedback
{
    public class ExamFeedbackRecord : ActionEntityBaseFeedbackRecord
    {
        public override void SaveToStream(Stream stream)
        {
            // The base data comes first in the stream, so LoadFromStream has to read the base
            // before reading the score block.
            base.SaveToStream(stream);
            // Stream layout is a count followed by that many Guid/Int32 pairs; an empty map writes
            // only a zero count.
            PersistEntitySerializer.WriteInt32(_scores.Count, stream);
            foreach (var pair in _scores)
            {
                PersistEntitySerializer.WriteGuid(pair.Key, stream);
                PersistEntitySerializer.WriteInt32(pair.Value, stream);
            }
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            // Clearing first makes loading replace any scores already held rather than merging
            // with them.
            _scores.Clear();

            int count = PersistEntitySerializer.ReadInt32(stream);
            Guid classGuid;
            int score;
            for (int i = 0; i < count; ++i)
            {
                classGuid = PersistEntitySerializer.ReadGuid(stream);
                score = PersistEntitySerializer.ReadInt32(stream);
                // Indexer assignment means a repeated Guid in the stream keeps the last score
                // read.
                _scores[classGuid] = score;
            }
        }

        public override void AppendFirstSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            // Initiators that are not a Character get no exam lines, only the base text.
            if (Initiator is Character)
            {
                int score;
                foreach (Clazz clazz in (Initiator as Character).StudyClasses)
                {
                    score = GetScore(clazz.Guid);
                    // A negative result is treated as "no score", so classes the record never
                    // scored are skipped, and so is any stored negative score.
                    if (score < 0)
                        continue;

                    // The first section speaks to the player directly; the other two name the
                    // initiator through GetInitiator.
                    element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You attended an examination on {0}, and scored {1}.",
                        new String[] { FeedbackXmlHelper.WrapEntity(wrapType, clazz.Guid), score.ToString() });
                }
            }

            base.AppendFirstSectionFeedbackXml(wrapType, element, addImages);
        }

        public override void AppendSecondSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            if (Initiator is Character)
            {
                int score;
                foreach (Clazz clazz in (Initiator as Character).StudyClasses)
                {
                    score = GetScore(clazz.Guid);
                    if (score < 0)
                        continue;

                    element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} attended an examination on {1}, and scored {2}.",
                        new String[] { GetInitiator(wrapType), FeedbackXmlHelper.WrapEntity(wrapType, clazz.Guid), score.ToString() });
                }
            }

            base.AppendSecondSectionFeedbackXml(wrapType, element, addImages);
        }

        public override void AppendThirdSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            if (Initiator is Character)
            {
                int score;
                foreach (Clazz clazz in (Initiator as Character).StudyClasses)
                {
                    score = GetScore(clazz.Guid);
                    if (score < 0)
                        continue;

                    element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} attended an examination on {1}, and scored {2}.",
                        new String[] { GetInitiator(wrapType), FeedbackXmlHelper.WrapEntity(wrapType, clazz.Guid), score.ToString() });
                }
            }

            base.AppendThirdSectionFeedbackXml(wrapType, element, addImages);
        }

        /// <summary>
        /// Merges into the existing map: a class already present has its score overwritten, and
        /// other entries are left as they are.
        /// </summary>
        public void AddScores(Dictionary<Clazz, int> scores)
        {
            foreach (KeyValuePair<Clazz, int> pair in scores)
            {
                _scores[pair.Key.Guid] = pair.Value;
            }
        }

        /// <summary>
        /// Returns -1 for a class with no entry, which the Append methods take as "skip this
        /// class".
        /// </summary>
        private int GetScore(Guid classGuid)
        {
            int score;
            if (_scores.TryGetValue(classGuid, out score))
                return score;
            return -1;
        }

        /// <summary>
        /// Keyed by the class Guid rather than the Clazz object, so only Guids and ints have to be
        /// written to the stream.
        /// </summary>
        private Dictionary<Guid, int> _scores = new Dictionary<Guid, int>();
    }
}
