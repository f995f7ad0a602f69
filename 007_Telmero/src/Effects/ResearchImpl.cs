/*
 * Carries out a research effect: a character initiator researches each topic among the effect's
 * subjects with the context's power, acting both as researcher and as the one gaining the skill.
 */
using System;
using Telmero.Wrappers;
using Telmero.GameSystems;
using Telmero.Storage;
using Storage;
using ContentModel;

namespace Telmero.Effects
{
    [Serializable]
    public class ResearchImpl : EffectImpl
    {
        #region IEffectImpl Members
    
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            ResearchEffectEx researchContext = (ResearchEffectEx)innerContext.CompiledContext;

            if (researchContext.Initiator == null || !(researchContext.Initiator is Character))
                return SystemExecutionResult.DefaultFailure;

            Character initiator = researchContext.Initiator as Character;

            SystemExecutionResult result = SystemExecutionResult.Success;
            int necessaryPoints;

            foreach(PersistEntity subject in researchContext.Subjects)
            {
                // Subjects that are not topics are skipped, so a list with no topics returns
                // Success.
                if (subject is Topic)
                {
                    // The gained-level flag and needed points are written into the compiled
                    // context for each topic, so after several topics they hold the last topic's
                    // values.
                    researchContext.IsGainedLevel = Repository.Game.ResearchSystem.ResearchSkill(initiator, initiator, (Skill)(Topic)subject, innerContext.Power, researchContext, out necessaryPoints);
                    researchContext.NecessaryPoints = necessaryPoints;
                    
                    // The first topic that gains no level stops the loop with DefaultFailure;
                    // topics handled before it are not undone here.
                    if (!researchContext.IsGainedLevel)
                        return SystemExecutionResult.DefaultFailure;
                }
            }

            return result;
        }
    
        #endregion
    }
}
