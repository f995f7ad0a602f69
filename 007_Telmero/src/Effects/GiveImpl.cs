/*
 * Has the initiating character give copies of the subject item from their own inventory to each
 * AttributedActor target. Each target receives up to Effect.Magnitude copies, and giving stops as
 * soon as the giver has no matching instance left. The result is the last non-failure result from
 * GiftSystem.Give, or DefaultFailure if no give succeeded.
 */
using Telmero.GameSystems;
using Telmero.Roll;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;
using System;

namespace Telmero.Effects
{
    [Serializable]
    public class GiveImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            EffectEx effect = (EffectEx)innerContext.CompiledContext;

            if( (effect.Initiator == null) || !(effect.Initiator is Character) )
                return SystemExecutionResult.DefaultFailure;
            
            // Despite its name, this variable holds the giving character; its inventory is the
            // source of every gift.
            Character region = (Character)effect.Initiator;
            var inventory = Storage.Repository.Game.InventorySystem.GetInventory(region);

            if (effect.ResolvingInfo.Subject == null)
                return SystemExecutionResult.DefaultFailure;

            PersistEntity giftPersistEntity = effect.ResolvingInfo.Subject.Entity;
            if (giftPersistEntity == null)
                return SystemExecutionResult.DefaultFailure;

            Item giftItem = null;
            // When the subject is an Item template, an instance of it is looked up in the giver's
            // inventory. When the subject is an instance that is not in that inventory, its
            // template is used for the same lookup. An instance that is already in the inventory
            // is used directly.
            if (giftPersistEntity is Item)
            {
                giftItem = (Item)giftPersistEntity;
            }
            else if (!inventory.IsItemInstanceInInventory(
                inventory.InventoryItems,
                giftPersistEntity as ItemInstance))
            {
                giftItem = ((ItemInstance)giftPersistEntity).Template;
            }

            if (giftItem != null)
            {
                giftPersistEntity = inventory.FindItemInstance(inventory.InventoryItems, giftItem);                
            }

            if (giftPersistEntity == null)
                return SystemExecutionResult.DefaultFailure;

            SystemExecutionResult powerResult = SystemExecutionResult.DefaultFailure;

            foreach (var target in effect.Targets)
            {
                // Power is reset for each target, so every target gets up to Magnitude copies.
                // Example: with Magnitude 2 and three instances owned, the first target receives
                // two, the second receives one, and the loop then stops because nothing is left.
                int power = effect.Effect.Magnitude;

                // A non-positive Magnitude gives nothing to anyone and returns DefaultFailure.
                if ((power <= 0)) break;

                if (target is AttributedActor)
                {
                    while ((power > 0) && (giftPersistEntity != null))
                    {
                        var res = Storage.Repository.Game.GiftSystem.Give(
                            region,
                            (AttributedActor)target,
                            (ItemInstance)giftPersistEntity);

                        // After each give, the next instance is looked up again, so the loop ends
                        // as soon as the inventory runs out.
                        giftPersistEntity = inventory.FindItemInstance(inventory.InventoryItems, giftItem);
                        power--;

                        if (res != SystemExecutionResult.DefaultFailure)
                            powerResult = res;
                    }
                }

                if (giftPersistEntity == null)
                    break;
            }

            return powerResult;
        }
    }
}
