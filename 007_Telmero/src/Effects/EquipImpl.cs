/*
 * Equips the subject item on every Character target. Before adding the item, it frees room so that
 * the number of equipped items of the same ItemType never goes above ItemType.Magnitude. Which
 * items are displaced is picked at random, and each one is moved from the paperdoll to the
 * backpack rather than dropped. Targets that are not Characters are skipped, and the effect still
 * reports Success.
 */
using Telmero.Effects;
using Telmero.GameSystems;
using Telmero.Inventory;
using Telmero.Roll;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;
using System;
using System.Collections.Generic;

namespace Telmero.Effects
{
    [Serializable]
    public class EquipImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            EffectEx effect = (EffectEx)innerContext.CompiledContext;

            // The effect is rejected when there is no subject, the subject is not an Item, it has
            // no ItemType, the ItemType allows fewer than one equipped copy, or no target was
            // resolved.
            if ((effect.ResolvingInfo.Subject == null) ||
                !(effect.ResolvingInfo.Subject.Entity is Item) ||
                (((Item)effect.ResolvingInfo.Subject.Entity).ItemType == null) ||
                (((Item)effect.ResolvingInfo.Subject.Entity).ItemType.Magnitude < 1) ||
                (effect.ResolvingInfo.Target == null))
                return SystemExecutionResult.DefaultFailure;

            Item itemToEquip = (Item)effect.ResolvingInfo.Subject.Entity;
            Inventory.Inventory targetInventory;
            List<ItemInstance> itemsInPaperdollList;
            ItemInstance itemInstanceToUnpaperdoll;

            foreach (PersistEntity target in effect.Targets)
            {
                if (target is Character)
                {
                    targetInventory = Storage.Repository.Game.InventorySystem.GetInventory((Character)target);

                    itemsInPaperdollList = new List<ItemInstance>();

                    // This collects the target's equipped instances whose template shares the new
                    // item's ItemType; these compete for the same Magnitude slots.
                    foreach (ItemInstance itemInstance in targetInventory.Paperdoll)
                    {
                        if (itemInstance.Template != null && itemInstance.Template.ItemType != null && itemInstance.Template.ItemType == itemToEquip.ItemType)
                            itemsInPaperdollList.Add(itemInstance);
                    }

                    // The paperdoll is trimmed to Magnitude - 1 items so the new one fits.
                    // Example: with Magnitude 2 and three matching items equipped, two are moved
                    // to the backpack, one stays, and adding the new item brings the count back to
                    // 2.
                    while (itemsInPaperdollList.Count > (itemToEquip.ItemType.Magnitude - 1))
                    {
                        itemInstanceToUnpaperdoll = (ItemInstance)RootDB.GetRandomObject(itemsInPaperdollList);
                        targetInventory.RemoveItemFromPaperdoll(itemInstanceToUnpaperdoll);
                        targetInventory.AddItemToBackpack(itemInstanceToUnpaperdoll);
                        // Dropping the moved instance from the local list is what lets the loop
                        // end and keeps the random pick from choosing it again.
                        itemsInPaperdollList.Remove(itemInstanceToUnpaperdoll);
                    }

                    // The new item goes on only after the slot limit has been enforced.
                    this.AddItemToCharacterPaperdoll((Item)effect.ResolvingInfo.Subject.Entity, (Character)target, 1);
                }
            }

            return SystemExecutionResult.Success;
        }
    }
}
