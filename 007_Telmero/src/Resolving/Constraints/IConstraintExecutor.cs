using System.Collections.Generic;
using ContentModel;

namespace Telmero.Resolving.Constraints
{
    /// <summary>
    /// Применяет ограничение к списку сущностей.
    /// </summary>
    public interface IConstraintExecutor
    {
        /// <summary>
        /// Takes a list of entities and returns the entities that remain after the constraint is
        /// applied.
        /// </summary>
        List<PersistEntity> ApplyConstraint(List<PersistEntity> entityList);
    }
}
