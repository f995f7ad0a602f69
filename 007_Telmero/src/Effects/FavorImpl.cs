/*
 * Runs a favor effect from a character initiator against each target. For each target it either
 * obtains a reward effect and executes it through the effect system, or hands the favor way to the
 * favor system.
 */
#region

using System;
using Telmero.Favor;
using Telmero.GameSystems;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;

#endregion

namespace Telmero.Effects
{
    [Serializable]
    public class FavorImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            FavorEffectEx favorEffectEx = (FavorEffectEx) innerContext.CompiledContext;
            // The effect fails at once if the initiator is missing, is the system's DeusExMachina
            // object, or is not a Character.
            if (favorEffectEx.Initiator == null ||
                favorEffectEx.Initiator == Repository.Game.SystemObjects.DeusExMachina ||
                !(favorEffectEx.Initiator is Character))
            {
                return SystemExecutionResult.DefaultFailure;
            }
            Character initiator = (Character) favorEffectEx.Initiator;

            SystemExecutionResult result = SystemExecutionResult.DefaultFailure;
            foreach (PersistEntity target in favorEffectEx.Targets)
            {
                SystemExecutionResult targetResult = SystemExecutionResult.DefaultFailure;
                if (favorEffectEx.Way == FavorWay.ObtainRewards)
                {
                    Effect reward = Repository.Game.FavorSystem.ObtainRewards((Actor) initiator, (Instructor) target);
                    if (reward != null)
                    {
                        EffectEx rewardEffectEx = WrapperProvider.WrapEffect(favorEffectEx.Initiator, reward,
                                                                             favorEffectEx.Owner);
                        // The context's compiled context is replaced by the wrapped reward before
                        // it runs, so after the loop innerContext holds the last reward executed.
                        // SelectedEffect records the same reward.
                        innerContext.CompiledContext = rewardEffectEx;
                        targetResult = Repository.Game.EffectSystem.Execute(innerContext);
                        favorEffectEx.SelectedEffect = rewardEffectEx;
                    }
                }
                else
                {
                    targetResult = Repository.Game.FavorSystem.ExecuteFavor(initiator, (Instructor) target,
                                                                            favorEffectEx.Way, favorEffectEx.Target);
                }

                // Any result other than DefaultFailure overwrites the total, so the last
                // successful target result is returned. The method fails only when every target
                // fails or there are no targets.
                if (targetResult != SystemExecutionResult.DefaultFailure)
                {
                    result = targetResult;
                }
            }
            return result;
        }
    }
}
