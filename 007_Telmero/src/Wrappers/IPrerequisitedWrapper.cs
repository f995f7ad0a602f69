namespace Telmero.Wrappers
{
    /// <summary>
    /// Выполняет разрешение для всей иерархии пререквизитов в пределах экземпляра объекта
    /// </summary>
    public interface IPrerequisitedWrapper
    {
        /// <summary>
        /// Works across the whole prerequisite hierarchy of one instance.
        /// </summary>
        void ResolvePrerequisite();
    }
}
