namespace Telmero.Objects
{
    /// <summary>
    /// Уровни информированности
    /// </summary>
    public enum InformationLevel : byte
    {
        /// <summary>
        /// None is zero, so unset fields default to no information.
        /// </summary>
        None = 0,
        Full
    }
}
