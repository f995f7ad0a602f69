/*
 * Filters candidate entities for a skill constraint. A list of ActorSkill items is first mapped to
 * its skills for filtering, then the survivors are mapped back to the original ActorSkill items.
 * The constraint type comes from the matching Constraint, or from the entity constraint's random
 * type when there is none.
 */
using System;
using ContentModel;
using Storage;
using Telmero.Storage;
using Telmero.Resolving;
using Telmero.Resolving.Strategy;
using System.Collections.Generic;
using System.Linq;

namespace Telmero.Resolving.Constraints
{
    public class SkillConstraintExecutor : OriginatorConstraintExecutor
    {
        public SkillConstraintExecutor(Character originator, EntityConstraint constraint, EffectType effectType, SelectionNode selectionNode, ResolveProcessingState processingState)
            :base(originator, constraint, effectType, selectionNode, processingState)
        {
        }

        public override System.Collections.Generic.List<PersistEntity> ApplyConstraint(System.Collections.Generic.List<PersistEntity> entityList)
        {
            if(entityList.Count == 0)
                return entityList;

            List<PersistEntity> list;
            // Only the first element is checked, so the whole list is treated as ActorSkill items
            // or as none.
            if (entityList[0] is ActorSkill)
            {
                list = entityList.Cast<ActorSkill>().Select(p => p.Skill).OfType<PersistEntity>().ToList();
            }
            else
                list = entityList;

            Constraint constraint = GetConstraint();
            // A missing constraint on a First node gives an empty result. On other nodes,
            // filtering falls through to the entity default type.
            if(constraint == null && _selectionNode.NodeType == SelectionNodeType.First)
                return ConstraintExecutor.EmptyList;

            ConstraintType constraintType = _constraint.RandomConstraintType;
            if (constraint !=null)
                constraintType = constraint.GetConstraintType(_selectionNode);

            switch (constraintType)
            {
                case ConstraintType.Any:
                    // The restriction is applied to the original list, so ActorSkill items come
                    // back unchanged.
                    return ApplyRestriction(constraint, entityList);
                case ConstraintType.Informed:
                    // Example: ActorSkills A(s1) and B(s2), where only s1 passes the informed
                    // filter and the restriction, give the result [A].
                    list = ApplyRestriction(constraint, InformedEntities(list));
                    if (list.Count > 0)
                    {
                        if (entityList[0] is ActorSkill)
                        {
                            var result = new List<PersistEntity>();
                            foreach (ActorSkill actorSkill in entityList)
                            {
                                if (list.Contains(actorSkill.Skill))
                                    result.Add(actorSkill);
                            }
                            return result;
                        }
                        else
                            return entityList.Intersect(list).ToList();
                    }
                    else
                        return ConstraintExecutor.EmptyList;
                // InformedCombat and any type not handled above give an empty list.
                case ConstraintType.InformedCombat:
                default:
                    return ConstraintExecutor.EmptyList;
            }

        }
    }
}
