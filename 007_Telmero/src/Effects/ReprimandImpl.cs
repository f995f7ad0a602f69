/*
 * Reprimands the target characters on behalf of the Instructor resolved as the effect's object.
 * The subject's terminal type picks the kind of reprimand: "Academic" or "Conduct", both passing
 * the effect's magnitude. Any other terminal type fails, as does a missing object, target, subject
 * or terminal node, or an object that is not an Instructor.
 */
using System;
using ContentModel;
using Telmero.Ability;
using Telmero.Wrappers;
using Telmero.Storage;
using Storage;
using Telmero.Resolving;
using Telmero.GameSystems;

namespace Telmero.Effects
{
    [Serializable]
    public class ReprimandImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            EffectEx effectEx = (EffectEx)innerContext.CompiledContext;
            if (effectEx.ResolvingInfo.Object == null || 
                !(effectEx.ResolvingInfo.Object.Entity is Instructor) || 
                effectEx.ResolvingInfo.Target == null || 
                effectEx.ResolvingInfo.Subject == null ||
                effectEx.ResolvingInfo.Subject.TerminalNode == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }
            
            Instructor instructor = (Instructor)effectEx.ResolvingInfo.Object.Entity;
            // The targets come from the effect's Targets list, not from the single resolved target
            // checked above. Entries that are not Characters are skipped, and Success is returned
            // even when none of the entries is a Character.
            var targets = effectEx.Targets;
            switch (effectEx.ResolvingInfo.Subject.TerminalNode.TerminalType)
            {
                case "Academic":
                    foreach (PersistEntity target in targets)
                    {
                        if (target is Character)
                        {
                            Repository.Game.ReprimandSystem.ReprimandAcademic((Character)target, instructor, effectEx.Magnitude);
                        }
                    }
                    return SystemExecutionResult.Success;
                case "Conduct":
                    foreach (PersistEntity target in targets)
                    {
                        if (target is Character)
                        {
                            Repository.Game.ReprimandSystem.ReprimandConduct((Character)target, instructor, effectEx.Magnitude);
                        }
                    }
                    return SystemExecutionResult.Success;
            }

            return SystemExecutionResult.DefaultFailure;
        }
    }
}
