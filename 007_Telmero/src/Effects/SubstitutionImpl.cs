/*
 * Performs a substitution effect. The resolved subject and object are turned into skills or
 * attribute types and passed, with each target and its owner, to the roll system's Substitution.
 * The initiator must be a Character, and both the subject and object sections must be resolved. A
 * target resolved only as an attribute terminal node is rolled once against the initiator.
 * Resolved target entities are rolled one by one.
 */
#region

using System;
using Telmero.GameSystems;
using Telmero.Resolving;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;

#endregion

namespace Telmero.Effects
{
    [Serializable]
    public class SubstitutionImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            EffectEx effectEx = (EffectEx) innerContext.CompiledContext;
            if (effectEx.Initiator == null || effectEx.Initiator == Repository.Game.SystemObjects.DeusExMachina ||
                !(effectEx.Initiator is Character))
            {
                return SystemExecutionResult.DefaultFailure;
            }
            Character initiator = (Character) effectEx.Initiator;

            // A missing subject section fails. A subject that matches none of the cases below
            // leaves subjectValue null, and that null is still passed to the roll.
            if (effectEx.ResolvingInfo.Subject == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }
            PersistEntity subjectEntity = effectEx.ResolvingInfo.Subject.Entity;
            object subjectValue = null;
            // A Skill is used as it is, and an ActorSkill gives its Skill. An Attribute or an
            // attribute terminal node gives its AttributeType, so the roll receives a Skill, an
            // AttributeType or null.
            if (subjectEntity is Skill)
            {
                subjectValue = subjectEntity;
            }
            else if (subjectEntity is ActorSkill)
            {
                subjectValue = ((ActorSkill) subjectEntity).Skill;
            }
            else if (subjectEntity is ContentModel.Attribute)
            {
                subjectValue = ((ContentModel.Attribute) subjectEntity).Type;
            }
            else if (effectEx.ResolvingInfo.Subject.TerminalNode != null)
            {
                subjectValue = TerminalNodeHelper.GetAttributeType(effectEx.ResolvingInfo.Subject.TerminalNode.TerminalType);
            }

            // A missing object section fails; otherwise the object is mapped exactly as the
            // subject was.
            if (effectEx.ResolvingInfo.Object == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }
            PersistEntity objectEntity = effectEx.ResolvingInfo.Object.Entity;
            object objectValue = null;
            if (objectEntity is Skill)
            {
                objectValue = objectEntity;
            }
            else if (objectEntity is ActorSkill)
            {
                objectValue = ((ActorSkill) objectEntity).Skill;
            }
            else if (objectEntity is ContentModel.Attribute)
            {
                objectValue = ((ContentModel.Attribute) objectEntity).Type;
            }
            else if (effectEx.ResolvingInfo.Object.TerminalNode != null)
            {
                objectValue = TerminalNodeHelper.GetAttributeType(effectEx.ResolvingInfo.Object.TerminalNode.TerminalType);
            }

            PersistEntity targetEntity = null;
            PersistEntity targetOwner = null;
            // With no target entity, only an attribute terminal node is handled. The initiator
            // becomes the owner, and the system attribute entity for that type is used as the
            // target.
            if (effectEx.ResolvingInfo.Target.Entity == null)
            {
                if (effectEx.ResolvingInfo.Target.TerminalNode != null &&
                    TerminalNodeHelper.IsAttributeTerminalNode(effectEx.ResolvingInfo.Target.TerminalNode.TerminalType))
                {
                    targetOwner = initiator;
                    AttributeType attributeType =
                        TerminalNodeHelper.GetAttributeType(effectEx.ResolvingInfo.Target.TerminalNode.TerminalType);
                    targetEntity = Repository.Game.SystemObjects.GetAttributeEntity(attributeType);
                    return Repository.Game.RollSystem.Substitution(initiator, objectValue, subjectValue, targetEntity,
                                                                   targetOwner, innerContext.Condition);
                }
            }
            else
            {
                SystemExecutionResult result = SystemExecutionResult.DefaultFailure;
                foreach (PersistEntity target in effectEx.Targets)
                {
                    targetEntity = target;
                    // An action entity takes as owner the last entry of the target's owner list,
                    // provided the list is not empty. An Attribute target becomes the initiator's
                    // system attribute entity. An ActorSkill target splits into its actor as owner
                    // and its skill as target.
                    if (target is ActionEntityBase && effectEx.ResolvingInfo.Target.OwnerEntityList.Count > 0)
                    {
                        targetOwner =
                            effectEx.ResolvingInfo.Target.OwnerEntityList[effectEx.ResolvingInfo.Target.OwnerEntityList.Count - 1];
                    }
                    else if (target is ContentModel.Attribute)
                    {
                        targetOwner = initiator;
                        targetEntity = Repository.Game.SystemObjects.GetAttributeEntity(((ContentModel.Attribute) target).Type);
                    }
                    else if (target is ActorSkill)
                    {
                        targetOwner = ((ActorSkill) target).Actor;
                        targetEntity = ((ActorSkill) target).Skill;
                    }

                    SystemExecutionResult targetResult = Repository.Game.RollSystem.Substitution(initiator, objectValue,
                                                                                                 subjectValue, targetEntity,
                                                                                                 targetOwner,
                                                                                                 innerContext.Condition);
                    // Any result other than DefaultFailure replaces the total, so the last
                    // successful roll is returned. The method fails only when every target fails
                    // or none exist.
                    if (targetResult != SystemExecutionResult.DefaultFailure)
                    {
                        result = targetResult;
                    }
                }
                return result;
            }
            // Reached when there is no target entity and the terminal node is missing or is not an
            // attribute node.
            return SystemExecutionResult.DefaultFailure;
        }
    }
}
