/*
 * Re-rolls a roll for a character initiator. From the resolved subject and object it works out
 * which entity's roll to redo, whose value that is, and whether to keep the best or the worst
 * result. Execute rejects effects whose initiator is missing, not a Character, or the
 * DeusExMachina system object, and effects whose subject or object is missing or whose subject has
 * an unsupported type. It then passes the initiator, target, source, re-roll type, the effect's
 * magnitude and the context's condition to the roll system and returns that system's result.
 */
using System;
using ContentModel;
using Telmero.GameSystems;
using Telmero.Resolving;
using Telmero.Wrappers;
using Telmero.Storage;
using Telmero.Roll;
using Telmero.Favor;
using Telmero.Statistic;
using Telmero.Feedback;

namespace Telmero.Effects
{
    [Serializable]
    public class ReRollImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            EffectEx innerEffect = (EffectEx)innerContext.CompiledContext;
            
            if (innerEffect.Initiator == null || innerEffect.Initiator == Repository.Game.SystemObjects.DeusExMachina
                || !(innerEffect.Initiator is ContentModel.Character))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            ContentModel.Character chInit = (ContentModel.Character)innerEffect.Initiator;

            if (innerEffect.ResolvingInfo.Subject == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            PersistEntity subject = innerEffect.ResolvingInfo.Subject.Entity;

            if (subject != null)
            {
                // Only these entity kinds can be re-rolled. A null entity passes this check and is
                // handled further down through its terminal node.
                if (!(subject is ContentModel.Ability) && !(subject is ContentModel.Action) && !(subject is ContentModel.Character) && !(subject is ContentModel.Familiar) && !(subject is ContentModel.ItemInstance) && !(subject is ContentModel.Monster) && !(subject is ContentModel.Skill) && !(subject is ContentModel.ActorSkill) && !(subject is ContentModel.Spell) && !(subject is ContentModel.Attribute))
                {
                    return SystemExecutionResult.DefaultFailure;
                }
            }

            // Best is the default. The object's terminal node changes it only when its text is
            // exactly Worst Type.
            ReRollType rrType = ReRollType.Best;
            
            if (innerEffect.ResolvingInfo.Object == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            global::Storage.ISelectionTerminalNode objNode = innerEffect.ResolvingInfo.Object.TerminalNode;

            if(objNode != null)
            {
                if (objNode.Text == "Worst Type")
                {
                    rrType = ReRollType.Worst;
                }

                if (objNode.Text == "Best Type")
                {
                    rrType = ReRollType.Best;
                }
            }

            PersistEntity attributeTarget = null;
            PersistEntity source = null;

            // With no subject entity, only an attribute terminal node yields a target: the
            // initiator becomes the source, and the target is the shared attribute entity of that
            // type. Any other node leaves both target and source null.
            if (innerEffect.ResolvingInfo.Subject.Entity == null)
            {
                if (innerEffect.ResolvingInfo.Subject.TerminalNode != null && TerminalNodeHelper.IsAttributeTerminalNode(innerEffect.ResolvingInfo.Subject.TerminalNode.TerminalType))
                {
                    source = chInit;
                    AttributeType attType = TerminalNodeHelper.GetAttributeType(innerEffect.ResolvingInfo.Subject.TerminalNode.TerminalType);
                    attributeTarget = Repository.Game.SystemObjects.GetAttributeEntity(attType);
                }
            }
            else
            {
                attributeTarget = innerEffect.ResolvingInfo.Subject.Entity;

                // An action entity is rolled for its last owner. An Attribute is swapped for the
                // shared attribute entity of its type, with the initiator as source. An ActorSkill
                // splits into its actor as source and its skill as target. Any other type keeps
                // the subject as target with a null source.
                if(innerEffect.ResolvingInfo.Subject.Entity is ActionEntityBase && innerEffect.ResolvingInfo.Subject.OwnerEntityList.Count > 0)
                {
                    source = innerEffect.ResolvingInfo.Subject.OwnerEntityList[innerEffect.ResolvingInfo.Subject.OwnerEntityList.Count - 1];
                }
                else if (innerEffect.ResolvingInfo.Subject.Entity is ContentModel.Attribute)
                {
                    source = chInit;
                    AttributeType attType = ((ContentModel.Attribute)innerEffect.ResolvingInfo.Subject.Entity).Type;
                    attributeTarget = Repository.Game.SystemObjects.GetAttributeEntity(attType);
                }
                else if (innerEffect.ResolvingInfo.Subject.Entity is ActorSkill)
                {
                    source = ((ActorSkill)innerEffect.ResolvingInfo.Subject.Entity).Actor;
                    attributeTarget = ((ActorSkill)innerEffect.ResolvingInfo.Subject.Entity).Skill;
                }
            }

            return Repository.Game.RollSystem.ReRoll(chInit, attributeTarget, source, rrType, innerEffect.Effect.Magnitude, innerContext.Condition);
        }
    }
}
