/*
 * Carries out a compete effect for an initiator that must be a non-null Character other than the
 * DeusExMachina system object. Each Instructor subject goes to the compete system's
 * ImpressInstructor, and each College subject goes to EarnMerit along with the effect's magnitude
 * and the context's power. The values those calls return through their out parameters are written
 * back onto the compiled effect.
 */
using System;
using ContentModel;
using Telmero.Wrappers;
using Telmero.Storage;
using Telmero.GameSystems;

namespace Telmero.Effects
{
    [Serializable]
    public class CompeteImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            CompeteEffectEx effectEx = (CompeteEffectEx)innerContext.CompiledContext;
            if (effectEx.Initiator == null || 
                effectEx.Initiator == Repository.Game.SystemObjects.DeusExMachina || 
                !(effectEx.Initiator is Character))
            {
                return SystemExecutionResult.DefaultFailure;
            }
            Character instructor = (Character)effectEx.Initiator;


            // The result starts as failure. It is returned unchanged when no subject is an
            // Instructor or College; when there are several such subjects, the last call's result
            // wins.
            var result = SystemExecutionResult.DefaultFailure;
            int currentProgress;
            int totalCollegePoints;
            foreach (PersistEntity subject in effectEx.Subjects)
            {
                if (subject is Instructor)
                {
                    result = Repository.Game.CompeteSystem.ImpressInstructor(instructor, (Instructor)subject, out currentProgress);
                    effectEx.RelationshipLevel = currentProgress;
                }
                if (subject is College)
                {
                    result = Repository.Game.CompeteSystem.EarnMerit(instructor, effectEx.Magnitude, innerContext.Power, (College)subject, out totalCollegePoints);
                    effectEx.CollegeTotals = totalCollegePoints;
                    // EarnedPoints records the context's power, not the total that EarnMerit
                    // reports.
                    effectEx.EarnedPoints = innerContext.Power;
                }
            }
            return result;
        }
    }
}
