/*
 * Carries out a purchase effect by opening the shop inventory for each player among the targets.
 * Afterwards it folds the traded items into the effect's cost and bought-item list. The command
 * and this method share data through a CommandParam: the SellItems and BuyItems lists placed in it
 * are read back after the command returns. PurchaseSystem.IsShop is raised only while the command
 * runs.
 */
using System;
using System.Collections.Generic;

using ContentModel;
using Telmero.Statistic;
using Telmero.Resolving;
using Telmero.GameSystems;
using Telmero.Common.Commands;
using Telmero.Storage;
using Telmero.Wrappers;
using Telmero.Common.View;

namespace Telmero.Effects
{
    /// <summary>
    /// Impl: Purchase
    /// </summary>
    [Serializable]
    public class PurchaseImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            PurchaseEffectEx purchaseEx = (PurchaseEffectEx)innerContext.CompiledContext;

            // The initiator must be a Character. There must be exactly one subject, which is
            // passed as the merchant. No Rimbal or combat may be in progress, or the effect fails.
            if (purchaseEx.Initiator != null && purchaseEx.Initiator is Character && purchaseEx.Subjects.Count == 1 && !Repository.Game.RimbalSystem.IsRimbal && !Repository.Game.CombatSystem.IsCombat)
            {
                // The foreach casts every target to Character, so a target of another type throws.
                // Characters that are not the Player are skipped.
                foreach (Character target in purchaseEx.Targets)
                {
                    if (target is Player)
                    {
                        CommandParam param = new CommandParam();

                        param.SetValue("Mode", Param.InventoryMode.Shop);
                        param.SetValue("Merchant", purchaseEx.Subjects[0]);
                        param.SetValue("SellItems", new List<ItemInstance>());
                        param.SetValue("BuyItems", new List<ItemInstance>());

                        // The finally block resets IsShop even when the command throws.
                        try
                        {
                            Repository.Game.PurchaseSystem.IsShop = true;
                            CommandDispatcher.Instance.SendCommand((IView)null, new Command(CommandEnum.Purchase, param), true);
                        }
                        finally
                        {
                            Repository.Game.PurchaseSystem.IsShop = false;
                        }

                        // The values are read back with as, so an entry that is no longer an
                        // IList<ItemInstance> becomes null and is skipped.
                        IList<ItemInstance> sellItems = param.GetValue("SellItems") as IList<ItemInstance>;
                        IList<ItemInstance> buyItems = param.GetValue("BuyItems") as IList<ItemInstance>;

                        if (sellItems != null)
                        {
                            foreach (ItemInstance item in sellItems)
                            {
                                // Sales raise Cost and purchases lower it, starting from the
                                // existing value. For example, selling an item worth 10 and buying
                                // one worth 25 changes Cost by -15.
                                purchaseEx.Cost += item.Worth;
                            }
                        }
                        if (buyItems != null)
                        {
                            foreach (ItemInstance item in buyItems)
                            {
                                purchaseEx.Cost -= item.Worth;
                                purchaseEx.BoughtItems.Add(item);
                            }
                        }
                    }
                }

                // Success is returned even when no target was the Player.
                return SystemExecutionResult.Success;
            }

            return SystemExecutionResult.DefaultFailure;
        }
    }
}
