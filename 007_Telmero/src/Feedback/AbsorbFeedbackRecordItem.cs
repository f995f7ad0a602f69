using Telmero.Wrappers;

namespace Telmero.Feedback
{
    /// <summary>
    /// Provides information about the Absorb effect.
    /// </summary>
    public class AbsorbFeedbackRecordItem : EffectFeedbackRecordItem
    {
        #region * Methods *

        /// <summary>
        /// Returns feedback describing the <see cref="AbsorbFeedbackRecordItem"/>'s effect on its target from the player's perspective or context.
        /// </summary>
        /// <param name="wrapType">The context in which to wrap entities in.</param>
        /// <returns>Feedback describing the <see cref="AbsorbFeedbackRecordItem"/>'s effect on its target from the player's perspective or context.</returns>
        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string text = string.Empty;
            // The base text is put first, and the Absorb sentence is added after it.
            text = text + (base.GetFirstSectionEffectFeedbackText(wrapType));
            // When the player is the target, the sentence is worded in the second person.
            // Otherwise the target is named.
            if (IsPlayerTarget)
            {
                text += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, 
                    "You will now Absorb up to {0} {1}.",
                    Magnitude.ToString(), SubjectInfo.GetEffectSectionInfoText(wrapType));
            }
            else
            {
                text += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, 
                    "{0} will now Absorb up to {1} {2}.", 
                    GetMandatoryTargetSectionText(wrapType), Magnitude.ToString(), 
                    SubjectInfo.GetEffectSectionInfoText(wrapType));
            }
            return text;
        }

        /// <summary>
        /// Returns feedback describing the <see cref="AbsorbFeedbackRecordItem"/>'s effect on its target from the initiator's perspective or context.
        /// </summary>
        /// <param name="wrapType">The context in which to wrap entities in.</param>
        /// <returns>Feedback describing the <see cref="AbsorbFeedbackRecordItem"/>'s effect on its target from the initiator's perspective or context.</returns>
        public override string GetSecondSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string text = string.Empty;
            text = text + (base.GetSecondSectionEffectFeedbackText(wrapType));
            // This sentence is always addressed to "you", whoever the target is.
            text += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, 
                "{0} has given you the ability to Absorb up to {1} {2}.", Owner.GetInitiator(wrapType), Magnitude.ToString(), 
                SubjectInfo.GetEffectSectionInfoText(wrapType));
            return text;
        }

        #endregion
    }
}
