/*
 * Narrows a list of candidate entities to those that appear among the originator's study classes;
 * the rest of the work is inherited from OwnedTypeConstraintExecutor.
 */
using System.Collections.Generic;
using ContentModel;
using Storage;
using System.Linq;

namespace Telmero.Resolving.Constraints
{
    public class ClazzConstraintExecutor : OwnedTypeConstraintExecutor
    {
        public ClazzConstraintExecutor(Character originator, EntityConstraint constraint, EffectType effectType, SelectionNode selectionNode)
            : base(originator, constraint, effectType, selectionNode)
        {

        }

        /// <summary>
        /// Intersect keeps the candidate order and drops duplicates. For example, [A, B, A, C] with
        /// classes {A, C} gives [A, C].
        /// </summary>
        protected override List<PersistEntity> OwnedEntities(List<PersistEntity> entityList)
        {
            return entityList.Intersect(_originator.StudyClasses.OfType<PersistEntity>()).ToList();
        }
    }
}
