/*
 * Implements two effects that start game activities from a compiled effect context. Combat refuses
 * to start when subject or target is missing or when a combat or rimbal is already running, and
 * otherwise succeeds only if ProcessCombat reports success. Artifice needs a Character initiator
 * other than DeusExMachina, which is checked before the cast below. A player picks an item through
 * a dispatched command, while the artificing system chooses and crafts for other characters. On
 * failure, the AI's confidence is fed back into a student's option state.
 */
using System;
using ContentModel;
using Telmero.Ability;
using Telmero.Storage;
using Telmero.Wrappers;
using Telmero.GameSystems;
using Telmero.Common.Commands;
using Telmero.Statistic;
using Telmero.Objects;
using Telmero.CombatAndDuel;
using Telmero.AI;
using Telmero.Rimbal;

namespace Telmero.Effects
{
    /// <summary>
    /// "Combat"
    /// </summary>
    [Serializable]
    public class CombatImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            CombatEffectEx combatEffEx = (CombatEffectEx)innerContext.CompiledContext;
            if (combatEffEx.ResolvingInfo.Target == null ||
                combatEffEx.ResolvingInfo.Subject == null ||
                Repository.Game.CombatSystem.IsCombat ||
                Repository.Game.RimbalSystem.IsRimbal)
                return SystemExecutionResult.DefaultFailure;

            CombatStatus combatStatus
                = Repository.Game.CombatSystem.ProcessCombat(innerContext);

            // Any status other than Success is reported as the default failure.
            if (combatStatus == CombatStatus.Success)
                return SystemExecutionResult.Success;

            return SystemExecutionResult.DefaultFailure;
        }
    }

    /// <summary>
    /// "Artifice"
    /// </summary>
    [Serializable]
    public class ArtificeImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            ArtificeEffectEx artificeEffEx = (ArtificeEffectEx)innerContext.CompiledContext;
            if (artificeEffEx.Initiator == null ||
                artificeEffEx.Initiator == Repository.Game.SystemObjects.DeusExMachina ||
                !(artificeEffEx.Initiator is Character) ||
                Repository.Game.CombatSystem.IsCombat ||
                Repository.Game.RimbalSystem.IsRimbal)
                return SystemExecutionResult.DefaultFailure;

            Character character = (Character)artificeEffEx.Initiator;
            // Only the AI branch sets this; for a player it stays 0, so the confidence update
            // below adds nothing.
            int confidence = 0;
            if (character is Player)
            {
                CommandParam param = new CommandParam { Identity = "Artifice" };
                CommandDispatcher.Instance.SendCommand(null, new Command
                {
                    CommandKey = CommandEnum.ShowArtificeItemList,
                    Param = param
                });

                // The choice is read back from the same param under the key given as its Identity;
                // a missing or non-ItemInstance value becomes null through `as` and makes the
                // effect fail.
                artificeEffEx.ItemInstance = param.GetValue("Artifice") as ItemInstance;
            }
            else
            {
                ItemEx type = Repository.Game.ArtificingSystem.GetItemSelectByAI(character, out confidence);
                artificeEffEx.ItemInstance = Repository.Game.ArtificingSystem.ArtificeItem(character, type);
            }

            if (artificeEffEx.ItemInstance != null)
                return SystemExecutionResult.Success;
            else
            {
                if (character is Student)
                {
                    AIStateBag stateBag = Repository.Game.AISystem.GetAIStateBag((Student)character);
                    AIOptionState optionState = stateBag.GetAIOptionState(artificeEffEx.Owner.ActionEntity);
                    // A failed artifice adds the confidence reported by GetItemSelectByAI to the
                    // state of the option this effect belongs to, for example 2 plus 3 gives 5.
                    optionState.Confidence += confidence;
                }

                return SystemExecutionResult.DefaultFailure;
            }
        }
    }
}
