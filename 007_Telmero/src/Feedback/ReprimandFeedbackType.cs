namespace Telmero.Feedback
{
    /// <summary>
    /// Типы реакции на нарушение законов академии
    /// </summary>
    public enum ReprimandFeedbackType : byte
    {
        /// <summary>
        /// Tespassing is zero, so it is the default. Member names are used as they stand.
        /// </summary>
        Tespassing = 0,
        BrinningTooManyThings,
        SkippingClass,
        SkippingDetention,
        SkippingHallSession,
        AbilityReprimand
    }
}
