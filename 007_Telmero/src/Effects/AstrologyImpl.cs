/*
 * Runs an astrology effect for a character and records the resulting dominant constellations on
 * the effect. Execute fails unless the initiator is a Character. The strength is the roll's power
 * when a roll was made, and otherwise the effect's fixed magnitude. Inner conditions are new saved
 * objects that share the parent's timer and point back to the parent.
 */
using System;
using Telmero.Statistic;
using ContentModel;
using Telmero.GameSystems;
using Telmero.Storage;
using Telmero.Wrappers;

namespace Telmero.Effects
{
    [Serializable]
    public class AstrologyImpl : EffectImpl
    {
        #region EffectImpl

        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            AstrologyEffectEx ex = (AstrologyEffectEx)innerContext.CompiledContext;
            if (ex.Initiator == null || !(ex.Initiator is Character))
                return SystemExecutionResult.DefaultFailure;

            int magnitude;
            if (innerContext.RollResult != null)
                magnitude = innerContext.RollResult.Power;
            else
                magnitude = ex.Magnitude;

            Repository.Game.AstrologySystem.AstrologyExecute((Character)ex.Initiator, magnitude, innerContext.Condition);
            // Read after AstrologyExecute so the stored constellations reflect this execution.
            ex.DomenantConstellations = Repository.Game.AstrologySystem.GetDominantConstellations();
            return SystemExecutionResult.Success;
        }

        protected override ExistenceCondition CreateInnerCondition(ExistenceCondition parentCondition) 
        {
            AstrologyEffectCondition condition = Telmero.Storage.Repository.Game.RootDB.CreateAndSaveObject<AstrologyEffectCondition>();
            condition.Timer = parentCondition.Timer;
            condition.ParentCondition = parentCondition;
            return condition;
        }

        #endregion
    }
}
