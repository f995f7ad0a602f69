/*
 * Records how a duel ended for one participant: whether they won, and the rival's Guid. Each of
 * the three feedback sections picks a victory or a defeat sentence from IsWinner and wraps the
 * rival by Guid. The first section addresses the player, while the second and third name the
 * initiator and use identical text. Each section writes its own sentence first and then lets the
 * base class add its content. The two fields are persisted after the base record's data.
 */
using System;
using System.IO;
using System.Xml;
using Telmero.Storage;
using ContentModel;

namespace Telmero.Feedback
{
	public class DuelConclusionFeedbackRecord : ActionEntityBaseFeedbackRecord 
	{
		#region Fields
		
		/// <summary>
		/// Guid.Empty until it is set or loaded.
		/// </summary>
		private Guid _rival = Guid.Empty;
		
		bool _isWinner;
		
		#endregion
		
		#region Properties
		
		public bool IsWinner {
			get { return _isWinner; }
			set { _isWinner = value; }
		}
		
		public Guid RivalGuid {
			get { return _rival; }
			set { _rival = value; }
		}
		
		/// <summary>
		/// Looked up in the repository on every read, not cached. It is null when the object found
		/// is not a Character.
		/// </summary>
		public Character Rival {
			get { return Repository.GetObject(this.RivalGuid) as Character; }
		}
		
		#endregion
		
		#region UI
		
        public override void AppendFirstSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            // InnerXml is extended with +=, so existing element content is kept. The base content
            // is then added after this sentence.
            element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, this.IsWinner ? string.Format("Your victory has settled the matter between you and {0}. You have learned from your experience.", FeedbackXmlHelper.WrapEntity(wrapType, this.RivalGuid)) : string.Format("Your defeat has settled the matter between you and {0}. You have learned from your experience.", FeedbackXmlHelper.WrapEntity(wrapType, this.RivalGuid)));

            base.AppendFirstSectionFeedbackXml(wrapType, element, addImages);
        }
		
        public override void AppendSecondSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            // The initiator is formatted into the sentence before it is wrapped. Only the rival is
            // wrapped as an entity by Guid.
            element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, this.IsWinner ? string.Format("{0} has defeated {1} in a Duel. The matter is now settled between them.", GetInitiator(wrapType), FeedbackXmlHelper.WrapEntity(wrapType, this.RivalGuid)) : string.Format("{0} has been defeated by {1} in a Duel. The matter is now settled between them.", GetInitiator(wrapType), FeedbackXmlHelper.WrapEntity(wrapType, this.RivalGuid)));

            base.AppendSecondSectionFeedbackXml(wrapType, element, addImages);
        }

        public override void AppendThirdSectionFeedbackXml(FeedbackWrapTextType wrapType, XmlElement element, bool addImages)
        {
            // Same sentences as the second section.
            element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, this.IsWinner ? string.Format("{0} has defeated {1} in a Duel. The matter is now settled between them.", GetInitiator(wrapType), FeedbackXmlHelper.WrapEntity(wrapType, this.RivalGuid)) : string.Format("{0} has been defeated by {1} in a Duel. The matter is now settled between them.", GetInitiator(wrapType), FeedbackXmlHelper.WrapEntity(wrapType, this.RivalGuid)));

            base.AppendThirdSectionFeedbackXml(wrapType, element, addImages);
        }
        
        #endregion
        
        #region Write / Read
		
		public override void SaveToStream(Stream stream) {
			base.SaveToStream(stream);
			
			// The boolean is written before the Guid, and LoadFromStream must read them in this
			// same order.
			PersistEntitySerializer.WriteBoolean(_isWinner, stream);

            PersistEntitySerializer.WriteGuid(_rival, stream);
		}
		
        public override void LoadFromStream(Stream stream) {
            base.LoadFromStream(stream);

            _isWinner = PersistEntitySerializer.ReadBoolean(stream);

            _rival = PersistEntitySerializer.ReadGuid(stream);
        }
        #endregion
    }
}
