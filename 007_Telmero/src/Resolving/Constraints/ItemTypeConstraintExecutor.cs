/*
 * Narrows a list of candidate entities to item types linked to the originating character.
 * OwnedEntities keeps types held in the originator's inventory. CombatEntities also accepts the
 * current opponent's types: from a character's inventory in duel combat, or from a monster's
 * ItemInstances statistic otherwise. Results are distinct and follow the candidate list's order.
 */
using System.Collections.Generic;
using System.Linq;
using Telmero.Inventory;
using Telmero.Storage;
using ContentModel;
using Storage;

namespace Telmero.Resolving.Constraints
{
    public class ItemTypeConstraintExecutor : OwnedTypeConstraintExecutor
    {
        public ItemTypeConstraintExecutor(Character originator, EntityConstraint constraint,
                                          EffectType effectType, SelectionNode selectionNode)
            : base(originator, constraint, effectType, selectionNode)
        {
        }

        protected override List<PersistEntity> CombatEntities(
            List<PersistEntity> entityList)
        {
            List<PersistEntity> itemTypes = GetCharacterItemTypes(_originator);

            var oppItemTypes = new List<PersistEntity>();

            // Duels look for a Character opponent and other combats for a Monster, so an opponent
            // of the other kind adds no types.
            if (Repository.Game.CombatSystem.CurrentCombat.IsDuelCombat)
            {
                Character opponent = Repository.Game.CombatSystem.CurrentCombat.GetOpponent(_originator) as Character;
                if (opponent != null)
                {
                    oppItemTypes = GetCharacterItemTypes(opponent);
                }
            }
            else
            {
                Monster monster = Repository.Game.CombatSystem.CurrentCombat.GetOpponent(_originator) as Monster;
                if (monster != null)
                {
                    oppItemTypes = GetMonsterItemTypes(monster);
                }
            }

            // For example, candidates [Sword, Bow, Axe] with own [Bow] and opponent [Axe] give
            // [Bow, Axe].
            return entityList.Intersect(itemTypes.Union(oppItemTypes)).ToList();
        }


        protected override List<PersistEntity> OwnedEntities(
            List<PersistEntity> entityList)
        {
            List<PersistEntity> itemTypes = GetCharacterItemTypes(_originator);
            return entityList.Intersect(itemTypes).ToList();
        }

        private List<PersistEntity> GetCharacterItemTypes(Character originator)
        {
            Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory(originator);

            // A missing inventory or an empty one gives no item types.
            if (inventory == null)
            {
                return EmptyList;
            }

            if ((inventory.InventoryItems == null) || inventory.InventoryItems.Count == 0)
            {
                return EmptyList;
            }

            // Distinct types of all held items. OfType drops null item types.
            return (from p in inventory.InventoryItems select p.Template.ItemType).Distinct().OfType
                <PersistEntity>().ToList();
        }

        private List<PersistEntity> GetMonsterItemTypes(Monster monster)
        {
            // Each statistic value is cast to ItemInstance, so a value of another type throws
            // InvalidCastException.
            return (from p in Repository.Game.StatisticSystem.GetEntityStatistic(monster).GetValues(Statistic.StatisticKey.ItemInstances) select ((ItemInstance)p).Template.ItemType).Distinct().OfType<PersistEntity>()
                    .ToList();
        }
    }
}
