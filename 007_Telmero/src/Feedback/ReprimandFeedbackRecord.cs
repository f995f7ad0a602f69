/*
 * Feedback record for a reprimand that stores its reason as a ReprimandFeedbackType, persisted as
 * a single byte after the base record. The second section picks one fixed sentence per known
 * reason and falls back to a generic unjust-reprimand sentence for any other value.
 */
using System.IO;
using System.Xml;
using ContentModel;
using Common;
using Telmero.Storage;

namespace Telmero.Feedback
{
    public class ReprimandFeedbackRecord : FeedbackRecord
    {
        private ReprimandFeedbackType _reprimandType;
        public ReprimandFeedbackType ReprimandType
        {
            get { return _reprimandType; }
            set { _reprimandType = value; }
        }
        
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            // The cast keeps only the low byte, so the enum values in use must lie between 0 and
            // 255 to round-trip through LoadFromStream.
            PersistEntitySerializer.WriteByte((byte)_reprimandType, stream);

        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            _reprimandType = (ReprimandFeedbackType)PersistEntitySerializer.ReadByte(stream);
        }


        public override void AppendSecondSectionFeedbackXml(FeedbackWrapTextType wrapType, System.Xml.XmlElement element, bool addImages)
        {
            // This default text is kept when _reprimandType matches none of the cases below.
            string reprimandText = "You have been reprimanded unjustly by a suspicious instructor!";

            switch (_reprimandType)
            {
                case ReprimandFeedbackType.BrinningTooManyThings: reprimandText = "You have been reprimanded for carrying too many items around campus!";
                    break;
                case ReprimandFeedbackType.SkippingClass: reprimandText = "You have been reprimanded for skipping class!";
                    break;
                case ReprimandFeedbackType.SkippingDetention: reprimandText = "You have been reprimanded for skipping detention!";
                    break;
                case ReprimandFeedbackType.SkippingHallSession: reprimandText = "You have been reprimanded for skipping hall sessions!";
                    break;
                case ReprimandFeedbackType.Tespassing: reprimandText = "You have been reprimanded for trespassing!";
                    break;
            }

            // This assigns rather than appends, so any content already in the element is replaced.
            // The texts have no placeholders, so the single empty argument never shows.
            element.InnerXml = FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, reprimandText, new[]
                                                                           {
                                                                               string.Empty
                                                                           });

            base.AppendSecondSectionFeedbackXml(wrapType, element, addImages);
        }
    }
}
