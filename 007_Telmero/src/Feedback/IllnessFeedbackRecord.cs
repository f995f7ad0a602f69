/*
 * Feedback record for an illness or injury. One persisted flag chooses between a bedridden message
 * and an infirmary message, in both the player's section and the section naming the initiator.
 */
using System.IO;
using System.Xml;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.Feedback
{
	public class IllnessFeedbackRecord: FeedbackRecord
	{
		/// <summary>
		/// False selects the illness wording and true selects the injury wording. It is persisted
		/// after the base record data.
		/// </summary>
		private bool _isDamaged;
		
		public bool IsDamaged
		{
			get{ return _isDamaged; }
			set{ _isDamaged = value; }
		}
		
		public override void SaveToStream( Stream stream )
		{
			base.SaveToStream(stream);
			
			PersistEntitySerializer.WriteBoolean( _isDamaged, stream );
		}
		
		public override void LoadFromStream( System.IO.Stream stream )
		{
			base.LoadFromStream( stream );
			
			_isDamaged = PersistEntitySerializer.ReadBoolean( stream );
		}
		
		/// <summary>
		/// The message is appended before the base call, so it comes ahead of whatever the base
		/// adds to the element.
		/// </summary>
		public override void AppendFirstSectionFeedbackXml( FeedbackWrapTextType wrapType, XmlElement element, bool addImages )
		{
			if( IsDamaged == false )
			{
				element.InnerXml += FeedbackXmlHelper.WrapText( wrapType, "You were bedridden due to illness.");
			}
			else
			{
				element.InnerXml += FeedbackXmlHelper.WrapText( wrapType, "You were sent to the infirmary due to injuries.");
			}
			
			base.AppendFirstSectionFeedbackXml( wrapType, element, addImages );
		}
		
		/// <summary>
		/// Same choice as the first section, but the sentence starts with the initiator entity
		/// taken from InitiatorGuid.
		/// </summary>
		public override void AppendThirdSectionFeedbackXml( FeedbackWrapTextType wrapType, XmlElement element, bool addImages )
		{
			if( IsDamaged == false  )
			{
				element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs( wrapType,
			                                                 "{0} were bedridden due to illness.",
			                                                   FeedbackXmlHelper.WrapEntity( wrapType, InitiatorGuid ) );
			}
			else
			{
				element.InnerXml += FeedbackXmlHelper.GetWrappedTextWithArgs( wrapType,
			                                                 "{0} were sent to the infirmary due to injuries.",
			                                                   FeedbackXmlHelper.WrapEntity( wrapType, InitiatorGuid ) );
			}
			
			
			
			base.AppendThirdSectionFeedbackXml( wrapType, element, addImages );
		}
	}
}
