/*
 * Runs an enchant effect for a character initiator, but only outside combat and outside rimbal
 * matches. For the player it sends a SelectForEnchant command and reads the chosen item and
 * abilities back from the same parameter object. For any other character the enchant system picks
 * abilities for the item already on the effect. The result is a success only when an item ends up
 * set on the effect.
 */
namespace Telmero.Effects
{
    using Telmero.Common.Commands;
    using Telmero.GameSystems;
    using Telmero.Storage;
    using Telmero.Wrappers;
    using ContentModel;
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class EnchantImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            EnchantEffectEx effect = (EnchantEffectEx) innerContext.CompiledContext;
            if (((effect.Initiator == null) || (effect.Initiator == Repository.Game.SystemObjects.DeusExMachina)) || !(effect.Initiator is Character))
            {
                return SystemExecutionResult.DefaultFailure;
            }
            if (Repository.Game.CombatSystem.IsCombat || Repository.Game.RimbalSystem.IsRimbal)
            {
                return SystemExecutionResult.DefaultFailure;
            }
            Character initator = effect.Initiator as Character;
            if (initator == Repository.Game.SystemObjects.Player)
            {
                // The parameter is pre-filled with a null item and an empty list. If the command
                // leaves them unchanged, the item reads back as null and the method fails.
                CommandParam p1 = new CommandParam();
                p1.SetValue("EnchantItem", null);
                p1.SetValue("EnchantAbilities", new List<Ability>());
                Telmero.Common.Commands.CommandDispatcher.Instance.SendCommand(null, new Telmero.Common.Commands.Command(CommandEnum.SelectForEnchant) { Param = p1 });
                effect.Item = p1.GetValue("EnchantItem") as ItemInstance;
                List<Ability> list = p1.GetValue("EnchantAbilities") as List<Ability>;
                // A value under EnchantAbilities that is not a List of Ability reads as null and
                // adds nothing.
                if (list != null)
                {
                    foreach (Ability ability in list)
                    {
                        effect.Abilities.Add(ability);
                    }
                }
                return ((effect.Item == null) ? SystemExecutionResult.DefaultFailure : SystemExecutionResult.Success);
            }
            // The AI path keeps effect.Item as it was before this call and appends the returned
            // abilities. The result then depends only on whether that item is null.
            effect.Abilities.AddRange(Repository.Game.EnchantSystem.EnchantItemByAI(initator, effect.Item));
            return ((effect.Item == null) ? SystemExecutionResult.DefaultFailure : SystemExecutionResult.Success);
        }
    }
}
