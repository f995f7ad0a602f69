/*
 * Builds the player-facing feedback text for Rimbal game outcomes and for dispel effects, and
 * saves and loads the Rimbal outcome data. RimbalFeedbackRecordItem is filled once from a
 * RimbalEffectEx in CreateExtandedInfo. It is written and read back through SaveToStream and
 * LoadFromStream in a fixed field order. Its first and second section methods then both append the
 * same outcome sentence to the base text. WinFeedbackRecord formats a short win announcement from
 * a team and two scores. DispelFeedbackRecordItem words its sentence differently depending on
 * whether the player was the target.
 */
using System.IO;
using ContentModel;

namespace Telmero.Feedback
{
    /// <summary>
    /// Display name built from Team, WinnerScore and BeatenScore; for example scores 5 and 3 give
    /// "&lt;team&gt; has won! The final score is: 5 - 3.", and Team has to be set first because its
    /// DisplayName is read.
    /// </summary>
    public class WinFeedbackRecord : RimbalFeedbackRecord
    {
        public Rimbal.RimbalTeam Team
        {
            get;
            set;
        }

        public int WinnerScore
        {
            get;
            set;
        }

        public int BeatenScore
        {
            get;
            set;
        }

        protected override string GetDisplayName()
        {
            return string.Format("{0} has won! The final score is: {1} - {2}.", Team.DisplayName,
                WinnerScore.ToString(), BeatenScore.ToString());
        }
    }

    public class RimbalFeedbackRecordItem : EffectFeedbackRecordItem
    {
        #region Properties

        private Rimbal.RimbalResult _gameResult;
        /// <summary>
        /// Guid.Empty here means no rival is known, and GetEffectFeedbackText then returns an empty
        /// string instead of an outcome sentence.
        /// </summary>
        private System.

            Guid _rivalCollege = System.Guid.Empty;
        private int _playerScore;
        private int _aiScore;
        /// <summary>
        /// True when the player turned down the invitation; it switches the outcome text to the
        /// declined wording, which omits the scores.
        /// </summary>
        private bool _isPlayerDeclined;

        public Rimbal.RimbalResult GameResult
        {
            get { return _gameResult; }
            set { _gameResult = value; }
        }

        public System.Guid RivalCollegeGuid
        {
            get { return _rivalCollege; }
            set { _rivalCollege = value; }
        }

        public int PlayerScore
        {
            get { return _playerScore; }
            set { _playerScore = value; }
        }

        public int AiScore
        {
            get { return _aiScore; }
            set { _aiScore = value; }
        }

        public bool IsPlayerDeclined
        {
            get { return _isPlayerDeclined; }
            set { _isPlayerDeclined = value; }
        }

        #endregion

        #region ISaveLoad implementation

        /// <summary>
        /// Write order is base data, result as a single byte, rival Guid, player score, AI score,
        /// declined flag; LoadFromStream reads in exactly this order. Only result values that fit
        /// in a byte survive the round trip.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            PersistEntitySerializer.WriteByte((byte)_gameResult, stream);
            PersistEntitySerializer.WriteGuid(_rivalCollege, stream);
            PersistEntitySerializer.WriteInt32(_playerScore, stream);
            PersistEntitySerializer.WriteInt32(_aiScore, stream);
            PersistEntitySerializer.WriteBoolean(_isPlayerDeclined, stream);
        }

        /// <summary>
        /// Must mirror SaveToStream field for field; reordering or dropping one read shifts every
        /// later field and corrupts the loaded record.
        /// </summary>
        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            _gameResult = (Rimbal.RimbalResult)PersistEntitySerializer.ReadByte(stream);
            _rivalCollege = PersistEntitySerializer.ReadGuid(stream);
            _playerScore = PersistEntitySerializer.ReadInt32(stream);
            _aiScore = PersistEntitySerializer.ReadInt32(stream);
            _isPlayerDeclined = PersistEntitySerializer.ReadBoolean(stream);
        }

        #endregion

        #region EffectFeedbackRecordItem implementation

        /// <summary>
        /// Treats effectEx as a RimbalEffectEx throughout and copies its outcome fields. The rival
        /// Guid is copied only when RivalCollege is present; otherwise it keeps its current value,
        /// Guid.Empty for a fresh item, which suppresses the outcome text.
        /// </summary>
        public override void CreateExtandedInfo(ICollectionFeedbackRecord record, Wrappers.EffectEx effectEx)
        {
            GameResult = (effectEx as Wrappers.RimbalEffectEx).RimbalResult;
            IsPlayerDeclined = (effectEx as Wrappers.RimbalEffectEx).IsPlayerDeclined;
            if ((effectEx as Wrappers.RimbalEffectEx).RivalCollege != null)
            {
                RivalCollegeGuid = (effectEx as Wrappers.RimbalEffectEx).RivalCollege.Guid;
            }
            PlayerScore = (effectEx as Wrappers.RimbalEffectEx).PlayerScore;
            AiScore = (effectEx as Wrappers.RimbalEffectEx).AiScore;
        }

        /// <summary>
        /// Base first-section text followed by the outcome sentence; with no rival recorded only
        /// the base text remains.
        /// </summary>
        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string text = base.GetFirstSectionEffectFeedbackText(wrapType);
            text += GetEffectFeedbackText(wrapType);
            return text;
        }

        /// <summary>
        /// Appends the same outcome sentence as the first section, so both sections describe the
        /// game identically.
        /// </summary>
        public override string GetSecondSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string text = base.GetSecondSectionEffectFeedbackText(wrapType);
            text += GetEffectFeedbackText(wrapType);
            return text;
        }

        /// <summary>
        /// Chooses one of six sentences from two inputs, the declined flag and the game result, and
        /// wraps the rival Guid as an entity reference through WrapEntity. For example, not
        /// declined, Victory, PlayerScore 7 and AiScore 4 gives "Your Team has won a game against
        /// &lt;rival&gt;! The final score was: 7 - 4." PlayerScore is always printed first, even on
        /// a loss.
        /// </summary>
        private string GetEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            if (RivalCollegeGuid == System.Guid.Empty)
            {
                return string.Empty;
            }

            if (IsPlayerDeclined == false)
            {
                switch (GameResult)
                {
                    case Rimbal.RimbalResult.Victory:
                        return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
                            "Your Team has won a game against {0}! The final score was: {1} - {2}.",
                            FeedbackXmlHelper.WrapEntity(wrapType, RivalCollegeGuid),
                            PlayerScore.ToString(), AiScore.ToString());
                    case Rimbal.RimbalResult.Beaten:
                        return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
                            "Your Team has lost a game against {0}! The final score was: {1} - {2}.",
                            FeedbackXmlHelper.WrapEntity(wrapType, RivalCollegeGuid),
                            PlayerScore.ToString(), AiScore.ToString());
                    case Rimbal.RimbalResult.Draw:
                        return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
                            "Your Team has had a tie game against {0}! The final score was: {1} - {2}.",
                            FeedbackXmlHelper.WrapEntity(wrapType, RivalCollegeGuid),
                            PlayerScore.ToString(), AiScore.ToString());
                }
            }
            else
            {
                switch (GameResult)
                {
                    case Rimbal.RimbalResult.Victory:
                        return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
                            "You were invited to a Rimbal game, but declined. Your College’s Team won against {0} without you.",
                            FeedbackXmlHelper.WrapEntity(wrapType, RivalCollegeGuid));
                    case Rimbal.RimbalResult.Beaten:
                        return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
                            "You were invited to a Rimbal game, but declined. Your College’s Team lost against {0} without you.",
                            FeedbackXmlHelper.WrapEntity(wrapType, RivalCollegeGuid));
                    case Rimbal.RimbalResult.Draw:
                        return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
                            "You were invited to a Rimbal game, but declined. Your College’s Team tied against {0} without you.",
                            FeedbackXmlHelper.WrapEntity(wrapType, RivalCollegeGuid));
                }
            }
            // Reached only for a result other than Victory, Beaten or Draw, which yields no
            // outcome text.
            return string.Empty;
        }

        #endregion
    }

    public class DispelFeedbackRecordItem : EffectFeedbackRecordItem
    {
        #region EffectFeedbackRecordItem implementation
        /// <summary>
        /// When the player is the target, the sentence refers to "your" spell. Otherwise the target
        /// is named through GetMandatoryTargetSectionText, and the spell comes from SubjectInfo in
        /// both cases.
        /// </summary>
        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string text = base.GetFirstSectionEffectFeedbackText(wrapType);
            if (IsPlayerTarget)
            {
                text += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
                    "You successfully dispelled your {0} Spell.", SubjectInfo.GetEffectSectionInfoText(wrapType));
            }
            else
            {
                text += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
                    "You successfully dispelled {0}’s {1} Spell.", GetMandatoryTargetSectionText(wrapType),
                    SubjectInfo.GetEffectSectionInfoText(wrapType));
            }
            return text;
        }

        /// <summary>
        /// Names the initiator from Owner and the targets through the plural
        /// GetMandatoryTargetsSectionText, whatever IsPlayerTarget says.
        /// </summary>
        public override string GetSecondSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string text = base.GetSecondSectionEffectFeedbackText(wrapType);
            text += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
                "{0} successfully dispelled {1} {2} Spell.",
                    Owner.GetInitiator(wrapType), GetMandatoryTargetsSectionText(wrapType), 
                    SubjectInfo.GetEffectSectionInfoText(wrapType));
            return text;
        }
        #endregion
    }
}
