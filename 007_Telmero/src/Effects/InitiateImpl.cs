/*
 * Effect that starts an encounter from a resolved subject. Execute refuses to act during combat or
 * rimbal. It hands subjects with a "Duel" terminal to the duel system. Otherwise, when no story is
 * running, it starts an Adventure or a non-complication Complication for the player or the
 * player's familiar. StartStory checks again that the actor kind matches the story's FamiliarStory
 * flag.
 */
using System;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;
using Telmero.GameSystems;
using Storage;

namespace Telmero.Effects
{
    using Story = ContentModel.Story;
    [Serializable]
    public class InitiateImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            EffectEx innerEffect = (EffectEx)innerContext.CompiledContext;

            PersistEntity subjectEntity;
            ISelectionTerminalNode terminalNode;

            // Target and subject must both be resolved, and nothing starts while combat or rimbal
            // is active.
            if (innerEffect.ResolvingInfo.Target == null || innerEffect.ResolvingInfo.Subject == null || Repository.Game.CombatSystem.IsCombat || Repository.Game.RimbalSystem.IsRimbal)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            subjectEntity = innerEffect.ResolvingInfo.Subject.Entity;

            terminalNode = (ISelectionTerminalNode)innerEffect.ResolvingInfo.Subject.TerminalNode;
            // The duel check comes before the story check, so a duel can start while a story is
            // running.
            if (terminalNode != null && terminalNode.TerminalType == "Duel")
            {
                return Repository.Game.DuelSystem.StartDuel(innerContext);
            }
            if (!Repository.Game.StorySystem.IsStory)
            {
                Story story = subjectEntity as Story;
                if (story == null)
                {
                    return SystemExecutionResult.DefaultFailure;
                }
                PersonalizedActor actor = Repository.Game.SystemObjects.Player;

                // A familiar story is run by the player's familiar. A player with no familiar
                // makes the effect fail.
                if (story.FamiliarStory)
                {
                    actor = ((Character)Repository.Game.SystemObjects.Player).Familiar;

                    if (actor == null)
                    {
                        return SystemExecutionResult.DefaultFailure;
                    }
                }
                // A Complication starts only when its IsComplication flag is false. An Adventure
                // always starts. Any other Story type falls through to failure.
                if (subjectEntity is Complication)
                {
                    if (((Complication)subjectEntity).IsComplication == false)
                    {
                        return StartStory(actor, story);
                    }
                }
                else if (subjectEntity is Adventure)
                {
                    return StartStory(actor, story);
                }
            }

            return SystemExecutionResult.DefaultFailure;
        }

        /// <summary>
        /// Allowed pairs are Familiar with a familiar story and Player with an ordinary one; any
        /// other pair returns DefaultFailure.
        /// </summary>
        private SystemExecutionResult StartStory(PersistEntity initiator, Story story)
        {
            if (initiator is PersonalizedActor)
            {
                if (story.FamiliarStory && initiator is Familiar)
                {
                    return Repository.Game.StorySystem.StartStory((PersonalizedActor)initiator, story);
                }

                if (!story.FamiliarStory && initiator is Player)
                {
                    return Repository.Game.StorySystem.StartStory((PersonalizedActor)initiator, story);
                }
            }

            return SystemExecutionResult.DefaultFailure;
        }
    }
}
