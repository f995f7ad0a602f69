namespace Telmero.GameSystems
{
    /// <summary>
    /// Состояние аудиопотока.
    /// </summary>
    public enum AudioStreamState
    {
        /// <summary>
        /// AwaitingInitialization is zero, so a new stream starts in that state.
        /// </summary>
        AwaitingInitialization = 0,
        Corrupted,
        Initialized
    }
}
