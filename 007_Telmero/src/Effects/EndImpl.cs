/*
 * Ends the game mode named by the effect subject's terminal node: a duel (or the combat running
 * inside it), a Rimbal session or a story. It fails when there is no subject, the subject has no
 * terminal node, or the terminal type is none of the three strings compared here.
 */
using Telmero.GameSystems;
using Telmero.Roll;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;
using System;
using Telmero.CombatAndDuel;

namespace Telmero.Effects
{
    [Serializable]
    public class EndImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            EffectEx ex = (EffectEx)innerContext.CompiledContext;

            if (ex.ResolvingInfo.Subject == null)
                return SystemExecutionResult.DefaultFailure;

            var terminalNode = ex.ResolvingInfo.Subject.TerminalNode;
            if (terminalNode!=null)
            {
                // Terminal types are matched as exact, case-sensitive strings, so any other
                // spelling falls through to the failure at the end.
                if (terminalNode.TerminalType == "Duel")
                {
                    
                        // While a combat is running, the combat is stopped instead of the duel
                        // being ended. Both outcomes of StopCombat lead to Success, whether
                        // through the early return or the return after this block.
                        if (Storage.Repository.Game.CombatSystem.IsCombat)
                        {
                            CombatStatus cs = Storage.Repository.Game.CombatSystem.StopCombat(null);
                            if (cs == CombatStatus.None)
                                return SystemExecutionResult.Success;
                        }
                        else
                        {
                            // The initiator is converted with "as", so a non-Character initiator
                            // reaches DuelSystem.End as null. Whatever End returns becomes this
                            // effect's result.
                            return Repository.Game.DuelSystem.End((innerContext.Initiator as Character));
                        }
                    return SystemExecutionResult.Success;
                }
                else if (terminalNode.TerminalType == "Rimbal")
                {
                    Storage.Repository.Game.RimbalSystem.End();
                    return SystemExecutionResult.Success;
                }
                else if (terminalNode.TerminalType == "Story")
                {
                    Storage.Repository.Game.StorySystem.End();
                    return SystemExecutionResult.Success;
                }
            }

            return SystemExecutionResult.DefaultFailure;
        }
    }
}
