/*
 * Moves money, items or monsters to the resolved target, taking the subject's owner to be the last
 * entry of its owner list. With a terminal node, only "Money" is handled, moving an amount from
 * the owner's statistic to a Character or Location target. Without a node, each subject is moved.
 * Monsters go between locations, and items go from an owner's location or inventory into the
 * target, unless a sticky-chance roll keeps the item in place.
 */
using System;
using ContentModel;
using Storage;
using Telmero.Ability;
using Telmero.Wrappers;
using Telmero.Storage;
using Telmero.Resolving;
using Telmero.Inventory;
using Telmero.GameSystems;
using Telmero.Statistic;

namespace Telmero.Effects
{
    [Serializable]
    public class TransferImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            EffectEx effectEx = (EffectEx)innerContext.CompiledContext;
            if (effectEx.ResolvingInfo.Target == null || effectEx.ResolvingInfo.Subject == null) return SystemExecutionResult.DefaultFailure;

            PersistEntity subjectOwner = null;
            if (effectEx.ResolvingInfo.Subject.OwnerEntityList != null && effectEx.ResolvingInfo.Subject.OwnerEntityList.Count > 0)
            {
                // For example, an owner list of [A, B] makes B the owner. An empty or null list
                // leaves the owner null, which blocks money and item transfers.
                subjectOwner = effectEx.ResolvingInfo.Subject.OwnerEntityList[effectEx.ResolvingInfo.Subject.OwnerEntityList.Count - 1];
            }

            ISelectionTerminalNode terminalNode = effectEx.ResolvingInfo.Subject.TerminalNode;
            if (terminalNode != null)
            {
                if (terminalNode.TerminalType == "Money" && subjectOwner != null)
                {
                    if (effectEx.ResolvingInfo.Target.Entity is Character ||
                        effectEx.ResolvingInfo.Target.Entity is Location)
                    {
                        PersistEntity transferee = effectEx.ResolvingInfo.Subject.OwnerEntityList[effectEx.ResolvingInfo.Subject.OwnerEntityList.Count - 1];
                        var money = Repository.Game.StatisticSystem.GetEntityValue(transferee, StatisticKey.Money);

                        // Money at zero or below moves nothing, yet Success is still returned.
                        // With 50 money, a Magnitude of 20 moves 20, a Magnitude of 80 moves 50,
                        // and a Magnitude of 0 moves all 50.
                        if (money > 0)
                        {
                            var amount = (effectEx.Magnitude == 0) ? money : Math.Min(money, effectEx.Magnitude);
                            // The debit and the credit each get their own newly created and saved
                            // PermanentDurationCondition.
                            Repository.Game.StatisticSystem.GetEntityStatistic(transferee).ChangeValue(StatisticKey.Money, Repository.Game.RootDB.CreateAndSaveObject<PermanentDurationCondition>(), -amount);
                            Repository.Game.StatisticSystem.GetEntityStatistic(effectEx.ResolvingInfo.Target.Entity).ChangeValue(StatisticKey.Money, Repository.Game.RootDB.CreateAndSaveObject<PermanentDurationCondition>(), amount);
                        }
                        return SystemExecutionResult.Success;
                    }
                }
                // Reached for any terminal type other than Money, when the owner is missing, or
                // when the target is neither a Character nor a Location.
                return SystemExecutionResult.DefaultFailure;
            }

            // Items whose owner is unknown are skipped without error, and the loop always ends in
            // Success.
            foreach (PersistEntity subject in effectEx.Subjects)
            {
                if (subject is Monster)
                {
                    TransferMonster((Monster)subject, effectEx.ResolvingInfo.Target.Entity);
                } 
                else if (subject is ItemInstance && subjectOwner != null)
                {
                    TransferItem((ItemInstance)subject, subjectOwner, effectEx.ResolvingInfo.Target.Entity);
                }
            }

            return SystemExecutionResult.Success;
        }

        private void TransferItem(ItemInstance itemInstance, PersistEntity owner, PersistEntity target)
        {
            // If either the item's ChanceOfSticky or the owner's ChanceOfSticky check is realized,
            // the method returns early and the item stays where it is.
            var stickyItemPercent = Repository.Game.StatisticSystem.GetEntityValue(itemInstance, StatisticKey.ChanceOfSticky);
            if (owner is Location)
            {
                var stickyPercentLocation = Repository.Game.StatisticSystem.GetEntityValue(owner, StatisticKey.ChanceOfSticky);
                if (ChanceGenerator.ChanceLessOrEqualRealized(stickyItemPercent) || ChanceGenerator.ChanceLessOrEqualRealized(stickyPercentLocation)) return;
                
                ((Location)owner).Items.Remove(itemInstance);
                this.TransferToCharOrLocation(itemInstance, target);
            }
            else if (owner is Character)
            {
                Inventory.Inventory ownerInventory = Repository.Game.InventorySystem.GetInventory((Character)owner);
                var stickyPercentChar = Repository.Game.StatisticSystem.GetEntityValue(owner, StatisticKey.ChanceOfSticky);
                if (ChanceGenerator.ChanceLessOrEqualRealized(stickyItemPercent) || ChanceGenerator.ChanceLessOrEqualRealized(stickyPercentChar)) return;

                // The paperdoll, backpack and wardrobe are checked in that order. An item found in
                // none of them is not moved.
                if (ownerInventory.Paperdoll.Contains(itemInstance))
                {
                    ownerInventory.RemoveItemFromPaperdoll(itemInstance);
                    this.TransferToCharOrLocation(itemInstance, target);
                }
                else if (ownerInventory.Backpack.Contains(itemInstance))
                {
                    ownerInventory.RemoveItemFromBackpack(itemInstance);
                    this.TransferToCharOrLocation(itemInstance, target);
                }
                else if (ownerInventory.Wardrobe.Contains(itemInstance))
                {
                    ownerInventory.RemoveItemFromWardrobe(itemInstance);
                    this.TransferToCharOrLocation(itemInstance, target);
                }
            }
        }

        /// <summary>
        /// A Character target always receives the item into its backpack, whichever slot it came
        /// from.
        /// </summary>
        private void TransferToCharOrLocation(ItemInstance itemInstance, PersistEntity target)
        {
            if (target is Character)
            {
                Inventory.Inventory targetInventory = Repository.Game.InventorySystem.GetInventory((Character)target);
                targetInventory.AddItemToBackpack(itemInstance);
            }
            else if (target is Location)
            {
                ((Location)target).Items.Add(itemInstance);
            }
        }

        /// <summary>
        /// Only Location targets are handled. The search runs through every Location for one whose
        /// AliveMonsters contains the monster, moves it out of that location's Monsters and stops
        /// at the first match. If no such location is found, nothing moves.
        /// </summary>
        private void TransferMonster(Monster monster, PersistEntity persistEntity)
        {
            if (persistEntity is Location)
            {
                foreach (Location location in Repository.Game.RootDB.GetList(typeof(Location)))
                {
                    if (location.AliveMonsters.Contains(monster))
                    {
                        location.Monsters.Remove(monster);
                        ((Location)persistEntity).Monsters.Add(monster);
                        break;
                    }
                }
            }
        }
    }
}
