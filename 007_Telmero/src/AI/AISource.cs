namespace Telmero.AI
{
    /// <summary>
    /// Represents the type of instantiation of an AISource.
    /// </summary>
    public enum AISourceType : byte
    {
        /// <summary>
        /// The instance of class AISource creates from an entity AIEffect
        /// </summary>
        AIEffect = 0,
        /// <summary>
        /// The instance of class AISource creates from an entity AIGoal
        /// </summary>
        AIGoal,
        /// <summary>
        /// The instance of class AISource creates from an entity StandaloneAction
        /// </summary>
        StandaloneAction
    }
}
