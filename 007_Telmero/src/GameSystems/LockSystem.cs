/*
 * Decides whether a location is barred by lock items. InitializeEnchantment turns an enchantment's
 * Key selection into a concrete LockKey entity through the resolving helper. Both checks read that
 * resolved key: an item counts as a lock as soon as any enchantment of its template has a non-null
 * LockKey. Lock only places the item in the location, so the enchantments must be initialized
 * beforehand for the item to affect either check.
 */
using System;
using Telmero.Inventory;
using Telmero.Resolving;
using Telmero.Storage;
using ContentModel;


namespace Telmero.GameSystems
{
    [Serializable]
    public class LockSystem: BaseSystem
    {
        public void InitializeEnchantment(Enchantment enchantment)
        {
            // Resolve may yield null, and then this enchantment does not make its item a lock.
            enchantment.LockKey = ItemResolvingHelper.Resolve(enchantment.Key);
        }

        /// <summary>
        /// Character-independent check that is true when the location holds any lock item, whatever
        /// keys anyone carries.
        /// </summary>
        public bool IsLocationLocked(Location location)
        {
            foreach (ItemInstance item in location.Items)
            {
                if (IsItemLock(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A location is locked for the character when some key enchantment on a lock item names a
        /// key that nothing in the character's inventory satisfies. Each satisfied key moves on to
        /// the next enchantment. A LockKey that is neither ItemType nor Item is skipped.
        /// </summary>
        public bool IsLocationLocked(Location location, Character character)
        {
            foreach (ItemInstance item in location.Items)
            {
                if (IsItemLock(item))
                {
                    foreach (Enchantment enchantment in item.Template.Enchantments)
                    {
                        if (enchantment.LockKey != null)
                        {
                            Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory(character);
                            if (enchantment.LockKey is ItemType)
                            {
                                bool found = false;
                                foreach (ItemInstance itemInstance in inventory.InventoryItems)
                                {
                                    // An ItemType key accepts any carried instance whose
                                    // template's ItemType matches it. Instances without a template
                                    // are passed over.
                                    if (itemInstance.Template != null && itemInstance.Template.ItemType == (ItemType)enchantment.LockKey)
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                               if (found)
                               {
                                   continue;
                               }
                               return true;
                           }
                           else if (enchantment.LockKey is Item)
                           {
                               bool found = false;
                               foreach (ItemInstance itemInstance in inventory.InventoryItems)
                               {
                                   // An Item key needs an instance of exactly that template,
                                   // compared with ==.
                                   if (itemInstance.Template == (Item)enchantment.LockKey)
                                   {
                                       found = true;
                                       break;
                                   }
                               }
                               if (found)
                               {
                                   continue;
                               }
                               return true;
                           }
                        }
                    }
                }
            }
            return false;
        }

        public void Lock(Location location, ItemInstance item)
        {
            location.Items.Add(item);
        }

        private bool IsItemLock(ItemInstance item)
        {
            if (item.Template != null)
            {
                foreach (Enchantment enchantment in item.Template.Enchantments)
                {
                    if (enchantment.LockKey != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
