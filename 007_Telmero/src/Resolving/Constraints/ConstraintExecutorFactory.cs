/*
 * Picks the constraint executor for a selection node. A null originator gets a
 * NullConstraintExecutor. Otherwise the constraint registered for the node's query resolve type is
 * looked up in ConstraintManager, and the simple name of that constraint's entity type selects the
 * executor class. Each executor receives the originator, constraint, effect type and node.
 */
using System;
using ContentModel;
using Storage;
using Telmero.Resolving.Strategy;

namespace Telmero.Resolving.Constraints
{
    public static class ConstraintExecutorFactory
    {
        public static IConstraintExecutor GetConstraintExecutor(Character originator, EffectType effectType, SelectionNode selectionNode, ResolveProcessingState processingState)
        {
            if (originator == null)
            {
                return new NullConstraintExecutor();
            }
            // Requires the node and its SelectionQuery and QueryResolveType to be non-null,
            // because the resolve type is the lookup key.
            EntityConstraint entityConstraint = ConstraintManager.GetEntityConstraint(selectionNode.SelectionQuery.QueryResolveType.Type);
            if (entityConstraint == null)
            {
                // This null differs from the NullConstraintExecutor returned above, so callers
                // have to handle a null result.
                return null;
            }
            return CreateExecutor(originator, entityConstraint, effectType, selectionNode, processingState);
        }

        private static IConstraintExecutor CreateExecutor(Character originator, EntityConstraint constraint, EffectType type, SelectionNode node, ResolveProcessingState processingState)
        {
            // The match uses the exact, case-sensitive type name. "Item" and "ItemInstance" share
            // one executor, only Skill also receives the processing state, and any unlisted name
            // falls back to OriginatorConstraintExecutor.
            switch (constraint.EntityType.Name)
            {
                case "Ability":
                    return new AbilityConstraintExecutor(originator, constraint, type, node);
                case "Action":
                    return new ActionConstraintExecutor(originator, constraint, type, node);
                case "Character":
                    return new CharacterConstraintExecutor(originator, constraint, type, node);
                case "Clazz":
                    return new ClazzConstraintExecutor(originator, constraint, type, node);
                case "Familiar":
                    return new FamiliarConstraintExecutor(originator, constraint, type, node);
                case "Item":
                case "ItemInstance":
                    return new ItemConstraintExecutor(originator, constraint, type, node);
                case "ItemType":
                    return new ItemTypeConstraintExecutor(originator, constraint, type, node);
                case "Location":
                    return new LocationConstraintExecutor(originator, constraint, type, node);
                case "Monster":
                    return new MonsterConstraintExecutor(originator, constraint, type, node);
                case "Spell":
                    return new SpellConstraintExecutor(originator, constraint, type, node);
                case "SpellType":
                    return new SpellTypeConstraintExecutor(originator, constraint, type, node);
                case "Skill":
                    return new SkillConstraintExecutor(originator, constraint, type, node, processingState);
                default:
                    return new OriginatorConstraintExecutor(originator, constraint, type, node);
            }
        }
    }
}
