/*
 * Turns resolved effects into feedback items on a feedback record. FillFeedbackRecordItems walks
 * an action's full resolved effect list. Each effect is first unwrapped from a reference to its
 * selected effect and then filtered by resolve and execution status. It is then mapped by type to
 * a concrete item class and filled with initiator, magnitude, success value and section infos.
 * Finally it gets type-specific data through CreateExtandedInfo and can be added to the record. A
 * failed effect yields feedback only when it is an Expand effect at maximum failure on certain
 * progression statistics.
 */
using System;
using Telmero.Common;
using ContentModel;
using Telmero.Resolving;
using Telmero.Wrappers;
using Telmero.Effects;
using Telmero.Storage;
using Telmero.Statistic;

namespace Telmero.Feedback
{
    using Ability = ContentModel.Ability;
	public static class EffectFeedbackRecordItemFactory
	{
		/// <summary>
		/// The returned items are discarded, because each one is added to the record through the
		/// overload with addToRecord set to true.
		/// </summary>
		public static void FillFeedbackRecordItems(ICollectionFeedbackRecord record, PrerequisiteWrapperBase wrapperAction) {
			#region Impl
			
			foreach (EffectEx effectEx in wrapperAction.FullResolvedEffectList) {
				GetEffectFeedbackRecordItem(record, effectEx);
			}
			
			#endregion
		}
		
		public static EffectFeedbackRecordItem GetEffectFeedbackRecordItem(ICollectionFeedbackRecord record, EffectEx effectEx) {
			return GetEffectFeedbackRecordItem(record, effectEx, true);
		}
		
		/// <summary>
		/// Returns null in any of these cases: the unwrapped effect is null or not resolved, it
		/// failed without qualifying, it is filtered out later, or its type has no item class.
		/// Passing false for addToRecord builds the item without adding it to the record.
		/// </summary>
		public static EffectFeedbackRecordItem GetEffectFeedbackRecordItem(ICollectionFeedbackRecord record, EffectEx effectEx, bool addToRecord) {
			EffectEx effect = effectEx;
            
            // A reference effect reports the effect it selected. A null selection returns null.
            if (effectEx is ReferenceEffectEx) {
                effect = ((ReferenceEffectEx)effectEx).SelectedEffect;
            }
			
			if (effect != null && (effect.ResolveStatus == ResolveStatus.Success)) {
				if (effect.ExecutionStatus == ExecutionStatus.Success ) {
					return GetRealEffectFeedbackRecordItem(record, effect, addToRecord);
				} else if (NeedFeedbackFailureEffect(effect)) {
                    return GetRealEffectFeedbackRecordItem(record, effect, addToRecord);
                }
			}
			
			return null;
        }

        /// <summary>
        /// Only an Expand effect at MaximumFailure qualifies, and only when its subject's title
        /// maps to SkillLevel, SkillStep, RelationshipLevel or StudyLevel. Other failure statuses
        /// and other keys give no feedback.
        /// </summary>
        private static bool NeedFeedbackFailureEffect(EffectEx effectEx)
        {
            bool needFeedback = false;

            if (effectEx.Effect.EffectType == EffectType.Expand) {

                if (effectEx.ExecutionStatus == ExecutionStatus.MaximumFailure) {

                    // The statistic key comes from the title of the subject's section info.
                    StatisticKey statKey = TerminalNodeHelper.GetStatisticKey(EffectSectionInfoFactory.GetEffectSectionInfo(effectEx.ResolvingInfo.Subject).Title);

                    switch (statKey) {
                        case StatisticKey.SkillLevel:
                        case StatisticKey.SkillStep:
                        case StatisticKey.RelationshipLevel:
                        case StatisticKey.StudyLevel:
                            needFeedback = true;
                            break;
                    }
                }

            }

            return needFeedback;
        }
		
		/// <summary>
		/// Maps each effect type to a new item and stamps the type on it. Some item names differ
		/// from their type: Computation maps to Astrology, Competition to Compete, Favorize to
		/// Favor, and Attack to Combat. A type not listed returns null.
		/// </summary>
		public static EffectFeedbackRecordItem GetEffectFeedbackRecordItem(EffectType type) {
			EffectFeedbackRecordItem item = null;
			
			switch(type) {
				case EffectType.Absorb:
					item = new AbsorbFeedbackRecordItem();
				break;
				case EffectType.Add:
					item = new AddFeedbackRecordItem();
				break;
                case EffectType.Artifice:
                    item = new ArtificeFeedbackRecordItem();
                break;
                case EffectType.Computation:
					item = new AstrologyFeedbackRecordItem();
				break;
				case EffectType.Attack:
					item = new CombatFeedbackRecordItem();
				break;
				case EffectType.Control:
					item = new ControlFeedbackRecordItem();
				break;
				case EffectType.Competition:
					item = new CompeteFeedbackRecordItem();
				break;
				case EffectType.Damage:
					item = new DamageFeedbackRecordItem();
				break;
				case EffectType.Deflect:
					item = new DeflectFeedbackRecordItem();
				break;
				case EffectType.Delay:
					item = new DelayFeedbackRecordItem();
				break;
				case EffectType.Dispel:
					item = new DispelFeedbackRecordItem();
				break;
				case EffectType.Display:
					item = new DisplayFeedbackRecordItem();
				break;
				case EffectType.Enchant:
					item = new EnchantFeedbackRecordItem();
				break;
				case EffectType.End:
					item = new EndFeedbackRecordItem();
				break;
				case EffectType.Equip:
					item = new EquipFeedbackRecordItem();
				break;
				case EffectType.Evaluate:
					item = new EvaluateFeedbackRecordItem();
				break;
				case EffectType.Explore:
					item = new ExploreFeedbackRecordItem();
				break;
				case EffectType.Favorize:
					item = new FavorFeedbackRecordItem();
				break;
				case EffectType.Gambit:
					item = new GambitFeedbackRecordItem();
				break;
				case EffectType.Give:
					item = new GiveFeedbackRecordItem();
				break;
				case EffectType.Increase:
					item = new IncreaseFeedbackRecordItem();
				break;
				case EffectType.Inform:
					item = new InformFeedbackRecordItem();
				break;
				case EffectType.Initiate:
					item = new InitiateFeedbackRecordItem();
				break;
				case EffectType.Music:
					item = new MusicFeedbackRecordItem();
				break;
				case EffectType.Prevent:
					item = new PreventFeedbackRecordItem();
				break;
				case EffectType.Purchase:
					item = new PurchaseFeedbackRecordItem();
				break;
                case EffectType.Reference:
                    item = new ReferenceFeedbackRecordItem();
                break;
                case EffectType.Remove:
                    item = new RemoveFeedbackRecordItem();
                break;
                case EffectType.Reprimand:
                    item = new ReprimandFeedbackRecordItem();
                break;
                case EffectType.ReRoll:
                    item = new ReRollFeedbackRecordItem();
                break;
                case EffectType.Rimbal:
                    item = new RimbalFeedbackRecordItem();
                break;
				case EffectType.Rumor:
					item = new RumorFeedbackRecordItem();
				break;
				case EffectType.Substitution:
					item = new SubstitutionFeedbackRecordItem();
				break;
                case EffectType.Set:
                    item = new SetFeedbackRecordItem();
                break;
                case EffectType.Transfer:
					item = new TransferFeedbackRecordItem();
				break;
                case EffectType.Expand:
                    item = new ExpandFeedbackRecordItem();
                break;
                case EffectType.Research:
                    item = new ResearchFeedbackRecordItem();
                break;
            }


            if (item != null)
            {
                item.EffectType = type;
            }
			
			return item;
		}
		
		private static EffectFeedbackRecordItem GetRealEffectFeedbackRecordItem(ICollectionFeedbackRecord record, EffectEx effectEx, bool addToRecord)
		{
            // An Add effect whose subject is an Ability with a Duration under 6 gets no feedback.
            // For example, Duration 5 returns null, while Duration 6 goes on. A subject that is
            // not an Ability is not filtered.
            if (effectEx.Effect.EffectType == EffectType.Add)
            {
                Ability ability = effectEx.ResolvingInfo.Subject.Entity as Ability;

                if (ability != null && ability.Duration < 6)
                {
                    return null;
                }
            }

            
			EffectFeedbackRecordItem item = GetEffectFeedbackRecordItem(effectEx.Effect.EffectType);
			
			if (item != null) {
				item.Owner = record;
				// An empty string stands in when there is no initiator.
				item.Initiator = (effectEx.Initiator == null)? "" : effectEx.Initiator.DisplayName;
				item.Magnitude = effectEx.Effect.Magnitude;
				// 1 for success. 0 for the failures let through by NeedFeedbackFailureEffect.
				item.Value = (effectEx.ExecutionStatus == ExecutionStatus.Success)? 1 : 0;
				
				item.SubjectInfo = EffectSectionInfoFactory.GetEffectSectionInfo(effectEx.ResolvingInfo.Subject);
				item.ObjectInfo = EffectSectionInfoFactory.GetEffectSectionInfo(effectEx.ResolvingInfo.Object);
				item.TargetInfo = EffectSectionInfoFactory.GetEffectSectionInfo(effectEx.ResolvingInfo.Target);
				
				// Runs after the common fields are set and before the item is added, so subclasses
				// can add their own data. PurchaseFeedbackRecordItem, for example, copies the cost
				// and the bought items here.
				item.CreateExtandedInfo(record, effectEx);
				
				if (addToRecord) {
					// Each call appends a new item, with no check for duplicates.
					record.FeedbackItems.Add(item);
				}
			}
			
			return item;
        }
	}
}
