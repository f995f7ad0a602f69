/*
 * Builds feedback sentences for an "add" effect, one phrased for the acting player and one naming
 * the initiator. Each is appended after the base text. Both are skipped entirely when the first
 * subject entity is an AI effect, AI goal, AI table or memory.
 */
using System;
using Telmero.Statistic;
using Telmero.Resolving;
using ContentModel;

namespace Telmero.Feedback
{
	public class AddFeedbackRecordItem: CollectionFeedbackRecordItem
	{	
		/// <summary>
		/// Text appended after the base text: magnitude, subject description, mandatory target
		/// text, then perk effects.
		/// </summary>
		public override string GetFirstSectionEffectFeedbackText( FeedbackWrapTextType wrapType )
		{
			string feedbackitem = base.GetFirstSectionEffectFeedbackText( wrapType );

			if( !IsAddRestrictedEntity() )
			{
				feedbackitem += FeedbackXmlHelper.GetWrappedTextWithArgs( wrapType, "You have added {0} {1}{2}.",
				                                                         GetAddMagnitude(),
				                                                         SubjectInfo.GetEffectSectionInfoText( wrapType ),
					GetMandatoryToTargetSectionText( wrapType ) );
					
				feedbackitem += GetFirstSectionPerksEffectsFeedbackText( wrapType );
			}
			
			return feedbackitem;
		}
		
		public override string GetSecondSectionEffectFeedbackText( FeedbackWrapTextType wrapType )
		{
			string feedbackitem = base.GetSecondSectionEffectFeedbackText( wrapType );

			if( !IsAddRestrictedEntity() )
			{
				
				feedbackitem += FeedbackXmlHelper.GetWrappedTextWithArgs( wrapType, "{0} added {1} {2}{3}.",
				                                                         Owner.GetInitiator( wrapType ),
				                                                         GetAddMagnitude(),
				                                                         SubjectInfo.GetEffectSectionInfoText( wrapType ),
					GetMandatoryToTargetSectionText( wrapType ));
					
				feedbackitem += GetSecondSectionPerksEffectsFeedbackText( wrapType );
			}
			
			return feedbackitem;
		}
		
		/// <summary>
		/// Shows the number only for bonus and chance statistics, or when the first subject entity
		/// is an Item. In every other case it returns an empty string, so the sentence carries no
		/// count.
		/// </summary>
		private string GetAddMagnitude()
		{
			StatisticKey key = TerminalNodeHelper.GetStatisticKey( SubjectInfo.Title );
			
			switch( key )
			{
				case StatisticKey.Bonus:
				case StatisticKey.ChanceOfDiscovery:
				case StatisticKey.ChanceOfFailure:
				case StatisticKey.ChanceOfSuccess:
				case StatisticKey.ChanceOfSticky:
					return Magnitude.ToString();
			}
			
			var entities = SubjectInfo.GetEntities();
			
			if( entities.Count > 0 && entities[0] is Item )
			{
				return Magnitude.ToString();
			}
			
			return string.Empty;
		}
		
		/// <summary>
		/// Looks only at the first subject entity. An empty entity list is never restricted.
		/// </summary>
		private bool IsAddRestrictedEntity()
		{
			var entities = SubjectInfo.GetEntities();
			
			if( entities.Count > 0 )
			{
				if( entities[0] is AIEffect ||
				    entities[0] is AIGoal ||
				    entities[0] is IAITable ||
				    entities[0] is Memory
					)
				{
					return true;
				}
			}
			
			return false;
		}
	}
}
