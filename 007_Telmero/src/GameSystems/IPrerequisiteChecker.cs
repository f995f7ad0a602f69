using ContentModel;
using Telmero.Wrappers;

namespace Telmero.GameSystems
{
    /// <summary>
    /// Проверяет выполнение пререквизита для инициатора.
    /// </summary>
    public interface IPrerequisiteChecker
    {
        /// <summary>
        /// Returns whether the given prerequisite item holds for the initiator.
        /// </summary>
        bool Check(PersistEntity initiator, PrerequisiteItemEx prereqItem);
    }
}
