/*
 * Holds the outcome of a purchase effect for feedback: the Guids of the bought items and the net
 * cost. Both are copied from the purchase effect in CreateExtandedInfo and saved after the base
 * data. Items are stored as Guids and resolved through the repository whenever BoughtItems is
 * read. First-section text is written only when the subject is a catalog entity. The wording
 * depends on whether anything was bought and whether the target is the player.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ContentModel;
using Telmero.Wrappers;
using Telmero.Storage;
using Telmero.Resolving;
using Telmero.Statistic;

namespace Telmero.Feedback
{
    /// <summary>
    /// Impl: Telmero.Effects.PurchaseImpl
    /// </summary>
    public class PurchaseFeedbackRecordItem : EffectFeedbackRecordItem
    {
		/// <summary>
		/// Stays null until BoughtItemsGuids is read, which creates an empty list. The setter may
		/// store null again, and the next read then makes a new empty list.
		/// </summary>
		List<Guid> _boughtItems;
		int _cost;
		
		public List<Guid> BoughtItemsGuids {
			get {
				if (_boughtItems == null) {
					_boughtItems = new List<Guid>();
				}
				
				return _boughtItems;
			}
			
			set {
				_boughtItems = value;
			}
		}
		
		/// <summary>
		/// Builds a new list on every read and drops any Guid that does not resolve to an
		/// ItemInstance. Changing the returned list does not change the stored Guids.
		/// </summary>
		public List<ItemInstance> BoughtItems {
			get {
				List<ItemInstance> items = new List<ItemInstance>();
				
				ItemInstance item;
				
				foreach (Guid guid in this.BoughtItemsGuids) {
					item = Repository.GetObject(guid) as ItemInstance;
					
					if (item != null) {
						items.Add(item);
					}
				}
				
				return items;
			}
		}
		
		/// <summary>
		/// Copied from the purchase effect. In PurchaseImpl, sales raise it and purchases lower it,
		/// so a net purchase is negative.
		/// </summary>
		public int Cost {
			get { return _cost; }
			set { _cost = value; }
		}

        #region Write / Read

        public override void SaveToStream(System.IO.Stream stream)
        {
            base.SaveToStream(stream);

            // Written through the getter, so a null list is saved as an empty one. The Guid list
            // comes before the Int32, and LoadFromStream reads them in that order.
            PersistEntitySerializer.WriteGuidList(this.BoughtItemsGuids, stream);
            PersistEntitySerializer.WriteInt32(_cost, stream);
        }

        public override void LoadFromStream(System.IO.Stream stream)
        {
            base.LoadFromStream(stream);

            this.BoughtItemsGuids = PersistEntitySerializer.ReadGuidList(stream);
            _cost = PersistEntitySerializer.ReadInt32(stream);
        }

        #endregion

        public override void CreateExtandedInfo(ICollectionFeedbackRecord record, EffectEx effectEx)
        {
			// The cast throws unless the effect is a PurchaseEffectEx. The Guids are appended
			// rather than replaced, so a second call adds duplicates.
			this.Cost = ((PurchaseEffectEx) effectEx).Cost;

			foreach (ItemInstance item in ((PurchaseEffectEx) effectEx).BoughtItems) {
                this.BoughtItemsGuids.Add(item.Guid);
            }
        }

        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string str = base.GetFirstSectionEffectFeedbackText(wrapType);

            // A subject that is not a catalog entity adds no purchase text, and only the base text
            // is returned.
            if (this.SubjectInfo is EntityEffectSectionInfo)
            {
                Catalog catalog = ((EntityEffectSectionInfo)this.SubjectInfo).Entity as Catalog;

                if (catalog != null)
                {
                    if (this.BoughtItemsGuids.Count > 0)
                    {
                        if (this.IsPlayerTarget)
                        {
                            // A Mail catalog adds a note about the arrival time.
                            str += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You purchased {0} from {1}. The total cost of your purchases were: {2}.{3}", FeedbackXmlHelper.WrapEntities(wrapType, this.BoughtItemsGuids), FeedbackXmlHelper.WrapEntity(wrapType, catalog.Guid), this.Cost.ToString(), catalog.Type == CatalogType.Mail ? " (Your items should arrive in 5-10 days.)" : string.Empty);
                        }
                        else
                        {
                            str += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} purchased {1} from {2}. The total cost of your purchases were: {3}.{4}", this.GetMandatoryTargetSectionText(wrapType), FeedbackXmlHelper.WrapEntities(wrapType, this.BoughtItemsGuids), FeedbackXmlHelper.WrapEntity(wrapType, catalog.Guid), this.Cost.ToString(), catalog.Type == CatalogType.Mail ? " (Your items should arrive in 5-10 days.)" : string.Empty);
                        }
                    }
                    else
                    {
                        if (this.IsPlayerTarget)
                        {
                            str += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You purchased nothing from {0}.", FeedbackXmlHelper.WrapEntity(wrapType, catalog.Guid));
                        }
                        else
                        {
                            str += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} purchased nothing from {1}.", this.GetMandatoryTargetSectionText(wrapType), FeedbackXmlHelper.WrapEntity(wrapType, catalog.Guid));
                        }
                    }
                }
            }

            return str;
        }
    }
}
