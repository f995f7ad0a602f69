namespace Telmero.Resolving.Rules
{
    /// <summary>
    /// Информативность эффекта.
    /// </summary>
    public enum EffectInformationLevel : byte
    {
        /// <summary>
        /// None is zero, so an unset level is None.
        /// </summary>
        None = 0,
        Full
    }
}
