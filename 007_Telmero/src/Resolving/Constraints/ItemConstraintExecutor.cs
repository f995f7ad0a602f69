/*
 * Narrows a list of candidate entities to what the originating character's inventory holds. Item
 * instances are matched directly, and other entities are matched against the templates of the
 * inventory items.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Telmero.Inventory;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;
using Storage;

#endregion

namespace Telmero.Resolving.Constraints
{
    public class ItemConstraintExecutor : OwnedTypeConstraintExecutor
    {
        public ItemConstraintExecutor(Character originator, EntityConstraint constraint, EffectType effectType,
                                      SelectionNode selectionNode)
            : base(originator, constraint, effectType, selectionNode)
        {
        }

        /// <summary>
        /// Get item entities owned by character
        /// </summary>
        protected override List<PersistEntity> OwnedEntities(List<PersistEntity> entityList)
        {
            // Empty or null candidates, a missing inventory and an empty inventory all give
            // EmptyList.
            if (entityList == null || entityList.Count == 0)
            {
                return EmptyList;
            }

            Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory(_originator);

            if (inventory == null)
            {
                return EmptyList;
            }

            if (inventory.InventoryItems == null || inventory.InventoryItems.Count == 0)
            {
                return EmptyList;
            }

            // Only the first candidate's type is checked, and it decides how the whole list is
            // matched: against inventory items when it is an ItemInstance, against their templates
            // otherwise.
            if (entityList[0] is ItemInstance)
            {
                return entityList.Intersect(inventory.InventoryItems.OfType<PersistEntity>()).ToList();
            }
            // Several inventory items may share a template, but Intersect returns each matching
            // candidate only once.
            return
                entityList.Intersect(inventory.InventoryItems.Select(p => p.Template).OfType<PersistEntity>()).ToList();
        }
    }
}
