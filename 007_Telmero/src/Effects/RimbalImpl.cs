/*
 * Plays a rimbal match between two different colleges, taken from the effect's resolved subject
 * and target. It then copies the outcome onto the effect from the player's point of view and ends
 * the match. When the first result calls for another round, it sends an AdvanceHour command before
 * reading the system's current game. Once the initial checks pass, the rimbal system is ended on
 * every path.
 */
namespace Telmero.Effects
{
    using Telmero.Common.Commands;
    using Telmero.GameSystems;
    using Telmero.Rimbal;
    using Telmero.Storage;
    using Telmero.Wrappers;
    using ContentModel;
    using System;

    [Serializable]
    public class RimbalImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            RimbalEffectEx effect = (RimbalEffectEx) innerContext.CompiledContext;
            // Fails unless the subject and target are both colleges and are not the same college.
            if (((((effect.ResolvingInfo.Subject == null) || !(effect.ResolvingInfo.Subject.Entity is College)) || ((effect.ResolvingInfo.Target == null) || !(effect.ResolvingInfo.Target.Entity is College))) || (effect.ResolvingInfo.Subject.Entity == effect.ResolvingInfo.Target.Entity)))
            {
                return SystemExecutionResult.DefaultFailure;
            }
            RimbalGameResult gameResult = Repository.Game.RimbalSystem.StartGame((College) effect.ResolvingInfo.Subject.Entity, (College) effect.ResolvingInfo.Target.Entity);
            if (gameResult.Result == Telmero.Rimbal.RimbalResult.NextRound)
            {
                // For a NextRound result the hour is advanced before the current game's last
                // result is read below.
                Telmero.Common.Commands.CommandDispatcher.Instance.SendCommand(null, new Telmero.Common.Commands.Command(CommandEnum.AdvanceHour), true);
            }
            if ((Repository.Game.RimbalSystem.CurrentGame != null) && (Repository.Game.RimbalSystem.CurrentGame.LastGameResult != null))
            {
                if (Repository.Game.RimbalSystem.CurrentGame.PlayerTeam != null)
                {
                    // The outcome is seen from the player's side. If the player's team won, its
                    // result is used. If the other side's result is Victory, the player is
                    // recorded as Beaten. Otherwise the stored result is copied unchanged.
                    if (Repository.Game.RimbalSystem.CurrentGame.LastGameResult.Winner == Repository.Game.RimbalSystem.CurrentGame.PlayerTeam)
                    {
                        effect.RimbalResult = Repository.Game.RimbalSystem.CurrentGame.LastGameResult.Result;
                    }
                    else if (Repository.Game.RimbalSystem.CurrentGame.LastGameResult.Result == Telmero.Rimbal.RimbalResult.Victory)
                    {
                        effect.RimbalResult = Telmero.Rimbal.RimbalResult.Beaten;
                    }
                    else
                    {
                        effect.RimbalResult = Repository.Game.RimbalSystem.CurrentGame.LastGameResult.Result;
                    }
                    effect.IsPlayerDeclined = false;
                    effect.PlayerScore = Repository.Game.RimbalSystem.CurrentGame.PlayerTeamScore;
                    effect.AiScore = Repository.Game.RimbalSystem.CurrentGame.AITeamScore;
                    // The rival is whichever of the two colleges is not the player's: the subject
                    // when the target is the player's college, otherwise the target.
                    effect.RivalCollege = effect.ResolvingInfo.Target.Entity == Repository.Game.SystemObjects.Player.College ? ((College) effect.ResolvingInfo.Subject.Entity) : ((College) effect.ResolvingInfo.Target.Entity);
                }
                else
                {
                    // With no player team in the current game, the player is marked as having
                    // declined, and the result and scores on the effect are left unchanged.
                    effect.IsPlayerDeclined = true;
                    effect.RivalCollege = effect.ResolvingInfo.Target.Entity == Repository.Game.SystemObjects.Player.College ? ((College) effect.ResolvingInfo.Subject.Entity) : ((College) effect.ResolvingInfo.Target.Entity);
                }
            }
            // Ends the match even when there was no current game or last result to read.
            Repository.Game.RimbalSystem.End();
            return SystemExecutionResult.Success;
        }
    }
}
