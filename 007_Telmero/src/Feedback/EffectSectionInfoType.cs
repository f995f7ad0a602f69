namespace Telmero.Feedback
{
    /// <summary>
    /// Информативность о сущностях в EffectFeedbackRecordItem.
    /// </summary>
    public enum EffectSectionInfoType
    {
        /// <summary>
        /// Explicit values fix each kind's number independently of the declaration order.
        /// </summary>
        None = 0,
        EntitySectionInfo = 1,
        TwoEntitiesSectionInfo = 2,
        PresenceEntitiesSectionInfo = 3
    }
}
