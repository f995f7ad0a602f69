/*
 * Hands an item from a character to another actor and adjusts their relationship. Give dispatches
 * on the receiver's type to one of three handlers. Each handler checks whether the gift matches
 * the receiver's gift preferences, which can name an item type or a specific item, resolved
 * through ItemResolvingHelper. RemoveGift then takes the item from the giver's backpack or,
 * failing that, from the paperdoll. Only the character path also puts the gift into the receiver's
 * backpack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentModel;
using Telmero;
using Telmero.Resolving;
using Telmero.Storage;
using Telmero.DateAndTime;
using Telmero.Wrappers;
using Telmero.Inventory;
using Telmero.Roll;
using Telmero.Statistic;

namespace Telmero.GameSystems {
    [Serializable]
    public class GiftSystem : BaseSystem {
        #region Поля, методы и свойства реализующие дарения предметов
        /// <summary>
        /// Any other actor type returns DefaultFailure without touching inventories.
        /// </summary>
        public SystemExecutionResult Give(Character initiator, AttributedActor actor, ItemInstance gift) {
            if (actor is Character)
                return GiveToCharacter(initiator, (Student)actor, gift);
            else if (actor is Instructor)
                return GiveToInstructor(initiator, (Instructor)actor, gift);
            else if (actor is Monster)
                return GiveToMonster(initiator, (Monster)actor, gift);
            return SystemExecutionResult.DefaultFailure;
        }
        /// <summary>
        /// Accepts only items in the giver's backpack, not the paperdoll. With relationship level
        /// L, a preferred gift fails when L &lt; -5 and otherwise adds 2. An unpreferred gift adds
        /// -1 when L &lt; -5 and fails when -5 ≤ L &lt; 0. When L ≥ 0 it adds 1 only if the item's
        /// Worth is at least the receiver's ParentalApproval: Worth 10 against 8 adds 1, while
        /// against 12 the gift is still given but adds nothing.
        /// </summary>
        public SystemExecutionResult GiveToCharacter(Character initiator, Character character, ItemInstance gift) {
            bool satisfyPreference = IsSatisfyGiftPreference(character, gift);
            int parentalApproval = Repository.Game.CharacterSystem.GetValue(character, StatisticKey.ParentalApproval);
            int characterRelationshipLevel = Repository.Game.RelationshipSystem.GetRelationshipLevel(initiator, character);
            Inventory.Inventory iventory = Repository.Game.InventorySystem.GetInventory(initiator);
            if (!iventory.InventoryItems.Contains(gift))
                return SystemExecutionResult.DefaultFailure;
            if (satisfyPreference) {
                if (characterRelationshipLevel < -5)
                    return SystemExecutionResult.DefaultFailure;
                Repository.Game.RelationshipSystem.ExpandRelationshipLevel(initiator, character, 2);
            } else {
                if (characterRelationshipLevel < -5) {
                    Repository.Game.RelationshipSystem.ExpandRelationshipLevel(initiator, character, -1);
                } else {
                    if (characterRelationshipLevel >= -5 && characterRelationshipLevel < 0)
                        return SystemExecutionResult.DefaultFailure;
                    if (gift.Template.Worth >= parentalApproval) {
                        Repository.Game.RelationshipSystem.ExpandRelationshipLevel(initiator, character, 1);
                    }
                }
            }
            // Adds the item to the receiver before removing it from the giver.
            Repository.Game.InventorySystem.GetInventory(character).AddItemToBackpack(gift);
            return RemoveGift(initiator, gift);
        }
        public SystemExecutionResult GiveToInstructor(Character initiator, Instructor instructor, ItemInstance gift) {
            // Removes the gift first. A preference match only decides whether the relationship
            // rises by 1, and success is returned either way.
            if (RemoveGift(initiator, gift).SuccessExecution) {

                if (IsSatisfyGiftPreference(instructor, gift))
                    Repository.Game.RelationshipSystem.ExpandRelationshipLevel(initiator, instructor, 1);

                return SystemExecutionResult.Success;
            }
            return SystemExecutionResult.DefaultFailure;
        }

        public SystemExecutionResult GiveToMonster(Character initiator, Monster monster, ItemInstance gift) {
            // Consumes the item even when the monster does not prefer it, and that case returns
            // DefaultFailure.
            if (RemoveGift(initiator, gift).SuccessExecution)
                if (IsSatisfyGiftPreference(monster, gift))
                    return SystemExecutionResult.Success;

            return SystemExecutionResult.DefaultFailure;
        }

        /// <summary>
        /// Checks item types before specific items; a match in either list is enough.
        /// </summary>
        private bool IsSatisfyGiftPreference(AttributedActor actor, ItemInstance gift) {
            foreach (ItemType itemType in GetItemTypeGiftPreference(actor))
                if (itemType == gift.Template.ItemType)
                    return true;

            foreach (Item item in GetItemGiftPreference(actor))
                if (item == gift.Template)
                    return true;

            return false;
        }
        /// <summary>
        /// Searches the backpack before the paperdoll; if the item is in neither, nothing changes
        /// and failure is returned.
        /// </summary>
        private SystemExecutionResult RemoveGift(Character initiator, ItemInstance gift) {
            Inventory.Inventory iventory = Repository.Game.InventorySystem.GetInventory(initiator);
            if (iventory.InventoryItems.Contains(gift))
                iventory.RemoveItemFromBackpack(gift);
            else if (iventory.Paperdoll.Contains(gift))
                iventory.RemoveItemFromPaperdoll(gift);
            else return SystemExecutionResult.DefaultFailure;
            return SystemExecutionResult.Success;
        }

        private List<ItemType> GetItemTypeGiftPreference(AttributedActor actor) {
            List<ItemType> itemTypes = new List<ItemType>();
            IList<GiftPreference> giftPreferences = GetGiftPreferences(actor);
            foreach (var gp in giftPreferences) {
                // Each helper resolves every preference again, so one IsSatisfyGiftPreference call
                // can resolve the same entry twice.
                PersistEntity pe = ItemResolvingHelper.Resolve(gp.Gift);
                if (pe is ItemType)
                    itemTypes.Add((ItemType)pe);
            }
            return itemTypes;
        }
        private List<Item> GetItemGiftPreference(AttributedActor actor) {
            List<Item> items = new List<Item>();
            IList<GiftPreference> giftPreferences = GetGiftPreferences(actor);
            foreach (var gp in giftPreferences) {
                PersistEntity pe = ItemResolvingHelper.Resolve(gp.Gift);
                if (pe is Item) {
                    items.Add((Item)pe);
                }
            }
            return items;
        }

        /// <summary>
        /// Other actor types get an empty list, so they never match any gift.
        /// </summary>
        private IList<GiftPreference> GetGiftPreferences(AttributedActor actor) {
            IList<GiftPreference> giftPreferences;
            if (actor is Monster)
                giftPreferences = ((Monster)actor).GiftPreferences;
            else if (actor is Instructor)
                giftPreferences = ((Instructor)actor).GiftPreferences;
            else if (actor is Student)
                giftPreferences = ((Student)actor).GiftPreferences;
            else
                giftPreferences = new List<GiftPreference>();
            return giftPreferences;
        }

        #endregion
    }
}
