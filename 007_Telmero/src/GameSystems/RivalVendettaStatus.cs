namespace Telmero.GameSystems
{
    /// <summary>
    /// Состояние вендетты с соперником.
    /// </summary>
    public enum RivalVendettaStatus : byte
    {
        /// <summary>
        /// Process is zero and is the default. None comes last, at 3.
        /// </summary>
        Process = 0,
        Winner,
        Looser,
        None
    }
}
