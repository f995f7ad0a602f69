/*
 * Feedback record for crafting an item. It stores the created item's guid and the guids of its
 * abilities, and persists both after the base record. The ids are captured from the effect when
 * the record is built. Item and ability objects are looked up in Repository only when they are
 * read.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ContentModel;
using Telmero.Storage;
using Telmero.Wrappers;

namespace Telmero.Feedback
{
    using Ability = ContentModel.Ability;
		public class ArtificeFeedbackRecordItem : EffectFeedbackRecordItem
	{
		private Guid _item = Guid.Empty;
		/// <summary>
		/// Created on first access through AbilitiesGuids, so callers never see null.
		/// </summary>
		private List< Guid > _abilities = null;
		
		public Guid ItemGuid
		{
			get { return _item; }
			set { _item = value; }
		}
		
		public ItemInstance Item
		{
			get { return Repository.GetObject( ItemGuid ) as ItemInstance; }
		}
		
		public List< Guid > AbilitiesGuids
		{
			get
			{
				if( _abilities == null )
					_abilities = new List< Guid >();
					
				return _abilities;
			}
			set { _abilities = value; }
		}
		
		/// <summary>
		/// Resolves each stored guid anew on every read. Guids that no longer resolve to an Ability
		/// are skipped, so the result can be shorter than AbilitiesGuids.
		/// </summary>
		public List< Ability > Abilities
		{
			get
			{
				List< Ability > list = new List< Ability >();
				
				{
					foreach( Guid guid in AbilitiesGuids )
					{
						Ability ability = Repository.GetObject( guid ) as Ability;
						
						if( ability != null )
							list.Add( ability );
					}
				}
				
				return list;
			}
		}
		
		public override void SaveToStream( Stream stream )
		{
			base.SaveToStream(stream);
			
			// The item guid is written before the ability list, and LoadFromStream must read them
			// in that same order.
			PersistEntitySerializer.WriteGuid( _item, stream );
			PersistEntitySerializer.WriteGuidList( AbilitiesGuids, stream );
		}
		
		public override void LoadFromStream( Stream stream )
		{
			base.LoadFromStream( stream );
			
			_item = PersistEntitySerializer.ReadGuid( stream );
			AbilitiesGuids = PersistEntitySerializer.ReadGuidList( stream );
		}
		
		/// <summary>
		/// effectEx must be an ArtificeEffectEx, because any other type throws InvalidCastException
		/// at the cast. The ability guids are added to any already held.
		/// </summary>
		public override void CreateExtandedInfo( ICollectionFeedbackRecord record, EffectEx effectEx )
		{
			ItemGuid = ((ArtificeEffectEx)effectEx).ItemInstance.Guid;
			
			foreach( ItemAbility ability in ((ArtificeEffectEx)effectEx).ItemInstance.Abilities )
			{
				AbilitiesGuids.Add( ability.Ability.Guid );
			}
		}
		
		public override string GetFirstSectionEffectFeedbackText( FeedbackWrapTextType wrapType )
		{
			string feedbackitem = base.GetFirstSectionEffectFeedbackText( wrapType );
			
			feedbackitem += FeedbackXmlHelper.GetWrappedTextWithArgs( wrapType, "You have created {0}{1}.",
			                                                         FeedbackXmlHelper.WrapEntity( wrapType, ItemGuid ),
			                 GetArtificeAbilities( wrapType ) );
			                                                                      
			
			return feedbackitem;
		}
		
		/// <summary>
		/// The leading space lets the phrase follow the item name directly, as in "created X with
		/// Y". With no abilities the sentence ends right after the item.
		/// </summary>
		private string GetArtificeAbilities( FeedbackWrapTextType wrapType )
		{
			if( AbilitiesGuids.Count > 0 )
			{
				return string.Format( " with {0}", FeedbackXmlHelper.WrapEntities( wrapType, AbilitiesGuids ) );
			}
			else
			{
				return string.Empty;
			}
		}
	}
}
