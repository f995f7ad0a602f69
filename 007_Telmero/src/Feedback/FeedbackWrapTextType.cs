namespace Telmero.Feedback
{
    /// <summary>
    /// Типы оформления строк отчёта.
    /// </summary>
    public enum FeedbackWrapTextType
    {
        /// <summary>
        /// The tag forms come first at 0 to 2, followed by the plain forms and RedText.
        /// </summary>
        TextTag = 0,
        SubtextTag,
        SubSubtextTag,
        Text,
        Subtext,
        SubSubtext,
        RedText
    }
}
