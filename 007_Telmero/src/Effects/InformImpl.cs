/*
 * Runs an inform effect by pairing every subject with every target and asking the game's
 * information system to inform each target's character about that subject. A missing initiator
 * fails at once. The overall result is the last one that was not DefaultFailure.
 */
using System;
using Telmero.GameSystems;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.Effects
{
    [Serializable]
    public class InformImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            // A direct cast, so a compiled context of another type throws InvalidCastException.
            var informEffect = (InformEffectEx)innerContext.CompiledContext;

            var returnResult = SystemExecutionResult.DefaultFailure;

            if (informEffect.Initiator == null)
            {
                return returnResult;
            }

            foreach (PersistEntity subject in informEffect.Subjects)
            {
                foreach (PersistEntity target in informEffect.Targets)
                {
                    var character = target as Character;
                    // A Familiar is replaced by its Character, and targets that yield no character
                    // are skipped.
                    if (target is Familiar)
                    {
                        character = ((Familiar)target).Character;
                    }

                    if (character == null)
                    {
                        continue;
                    }

                    SystemExecutionResult result;
                    // Only character subjects report blackmail. With several pairs, IsBlackmail
                    // keeps the flag from the last character subject processed.
                    if (subject is Character)
                    {
                        bool isBlackmail;
                        result = Repository.Game.InformationSystem.Inform(innerContext.Initiator, character, subject,
                                                                      out isBlackmail);
                        informEffect.IsBlackmail = isBlackmail;
                    }
                    else
                    {
                        result = Repository.Game.InformationSystem.Inform(innerContext.Initiator, character, subject);
                    }

                    // Keeps the latest result that is not DefaultFailure. For example, results
                    // Fail, Success, Fail still return Success.
                    if (result != SystemExecutionResult.DefaultFailure)
                    {
                        returnResult = result;
                    }
                }
            }
            return returnResult;
        }
    }
}
