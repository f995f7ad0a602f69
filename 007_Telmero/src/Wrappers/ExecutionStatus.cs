namespace Telmero.Wrappers
{
    /// <summary>
    /// Статус выполнения.
    /// </summary>
    public enum ExecutionStatus : byte
    {
        /// <summary>
        /// Не выполнен.
        /// </summary>
        Unexecuted = 0,
        /// <summary>
        /// Успешный.
        /// </summary>
        Success,
        /// <summary>
        /// Неуспешный.
        /// </summary>
        Failure,
        /// <summary>
        /// Отложен.
        /// </summary>
        Shelved,
        /// <summary>
        /// Максимальный допустимый порог не достигнут.
        /// </summary>
        MaximumFailure
    }
}
