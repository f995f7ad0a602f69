/*
 * Collects the plays of one Rimbal exchange into four slots: a team play and a key-character play
 * for the first side, and the same pair for the second side. Each SetFeedback method builds a
 * record of the matching subclass and tags it with play type, status and initiator.
 * SetFeedbackToSection then picks the slot from the current game's ball possession and from
 * whether a key character acted. A later record for the same slot replaces the earlier one.
 * DisplayName joins the filled slots into quoted lines, and the win record clears every slot
 * except the first team slot.
 */
using System;
using System.Linq;
using System.Text;
using Telmero.Wrappers;
using Telmero.Rimbal;
using Telmero.Objects;
using Telmero.Storage;
using ContentModel;

namespace Telmero.Feedback
{
    public class RimbalFeedbackInfo : FeedbackInfo
    {
        /// <summary>
        /// Only stored and exposed here; slot choice reads possession from the current game, not
        /// from this field.
        /// </summary>
        private RimbalPossessionType _ballPossessionType;

        /// <summary>
        /// First-side slots hold the player team under neutral possession, or the team holding the
        /// ball; second-side slots hold the other team. A play goes in a TeamPlay slot when no key
        /// character is given, otherwise in a KeyPlay slot.
        /// </summary>
        private RimbalFeedbackRecord _firstTeamPlay;
        private RimbalFeedbackRecord _firstKeyPlay;
        private RimbalFeedbackRecord _secondTeamPlay;
        private RimbalFeedbackRecord _secondKeyPlay;

        /// <summary>
        /// Lines come out in slot order: first team, first key, second team, second key. A slot
        /// that is null, or whose record has an empty name, adds nothing. With only the two
        /// first-side slots filled, named A and B, the result is "A", a newline, "B", a newline.
        /// </summary>
        public string DisplayName
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                AppendRecord(sb, FirstTeamPlay);
                AppendRecord(sb, FirstKeyPlay);
                AppendRecord(sb, SecondTeamPlay);
                AppendRecord(sb, SecondKeyPlay);
                return sb.ToString();
            }
        }

        public RimbalFeedbackRecord FirstTeamPlay
        {
            get
            {
                return _firstTeamPlay;
            }
            set
            {
                _firstTeamPlay = value;
            }
        }

        public RimbalFeedbackRecord FirstKeyPlay
        {
            get
            {
                return _firstKeyPlay;
            }
            set
            {
                _firstKeyPlay = value;
            }
        }

        public RimbalFeedbackRecord SecondTeamPlay
        {
            get
            {
                return _secondTeamPlay;
            }
            set
            {
                _secondTeamPlay = value;
            }
        }

        public RimbalFeedbackRecord SecondKeyPlay
        {
            get
            {
                return _secondKeyPlay;
            }
            set
            {
                _secondKeyPlay = value;
            }
        }
        
        public RimbalPossessionType BallPossessionType
        {
            get
            {
                return _ballPossessionType;
            }
            set
            {
                _ballPossessionType = value;
            }
        }

        /// <summary>
        /// Passes no target and no spell; for Strike, Fatigue and Check the full overload reads
        /// target.Guid, so those play types need the five-argument form with a non-null target.
        /// </summary>
        public void SetFeedbackFailPlay(PersistEntity keyPlayCharacter, RimbalTeam team, RimbalTeamPlayType playType)
        {
            SetFeedbackFailPlay(keyPlayCharacter, team, playType, null, null);
        }

        /// <summary>
        /// Records a failed play, then fills the part specific to the subclass. For Spell this is a
        /// failed spell record whose initiator is the key character or, without one, the team. For
        /// Strike, Fatigue and Check it is the target's Guid. Other play types keep only the base
        /// fields.
        /// </summary>
        public void SetFeedbackFailPlay(PersistEntity keyPlayCharacter, RimbalTeam team, RimbalTeamPlayType playType, Character target, Spell spell)
        {
            RimbalFeedbackRecord feedbackRecord = CreateAndSetRimbalFeedbackRecord(playType, ExecutionStatus.Failure, keyPlayCharacter, team);

            switch (playType)
            {
                case RimbalTeamPlayType.Spell:
                    // Without a spell, SpellRecord is left null.
                    if(spell != null)
                    ((SpellFeedbackRecord)feedbackRecord).SpellRecord = FeedbackRecordFactory.GetRimbalSpellFeedbackRecord(keyPlayCharacter == null ? team.Guid : keyPlayCharacter.Guid, spell.Guid, ExecutionStatus.Failure);
                    break;
                case RimbalTeamPlayType.Strike:
                    ((StrikeFeedbackRecord)feedbackRecord).StrikedCharacterGuid = target.Guid;
                    break;
                case RimbalTeamPlayType.Fatigue:
                    ((FatigueFeedbackRecord)feedbackRecord).TargetGuid = target.Guid;
                    break;
                case RimbalTeamPlayType.Check:
                    ((CheckFeedbackRecord)feedbackRecord).TargetGuid = target.Guid;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Does nothing when team or spellEx is null. Only Spell maps to SpellFeedbackRecord in
        /// CreateRimbalFeedbackRecord, so any other playType makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public void SetFeedbackFailPlay(PersistEntity keyPlayCharacter, RimbalTeam team, RimbalTeamPlayType playType, SpellEx spellEx)
        {
            if (team == null || spellEx == null)
                return;

            SpellFeedbackRecord feedbackRecord = (SpellFeedbackRecord)CreateAndSetRimbalFeedbackRecord(playType, ExecutionStatus.Failure, keyPlayCharacter, team);
            // The spell record is built from the spell's own initiator and the current game phase;
            // the factory result is then forced to Failure, whatever status it came with.
            feedbackRecord.SpellRecord = (UseSpellFeedbackRecord)FeedbackRecordFactory.GetFeedbackRecord(spellEx.Initiator, spellEx, Repository.Game.NowDateTime.Phase);
            feedbackRecord.SpellRecord.ExecutionStatus = ExecutionStatus.Failure;
        }

        /// <summary>
        /// The cast holds because CreateRimbalFeedbackRecord maps Move to MoveFeedbackRecord; the
        /// same pairing backs the casts in the other SetFeedback methods.
        /// </summary>
        public void SetFeedbackMove(PersistEntity keyPlayCharacter, RimbalTeam team, RimbalBallPosition ballPosition)
        {
            MoveFeedbackRecord feedbackRecord = (MoveFeedbackRecord)CreateAndSetRimbalFeedbackRecord(RimbalTeamPlayType.Move, ExecutionStatus.Success, keyPlayCharacter, team);
            feedbackRecord.BallPosition = ballPosition;
        }

        public void SetFeedbackScore(PersistEntity keyPlayCharacter, RimbalTeam team, int score)
        {
            ScoreFeedbackRecord feedbackRecord = (ScoreFeedbackRecord)CreateAndSetRimbalFeedbackRecord(RimbalTeamPlayType.Score, ExecutionStatus.Success, keyPlayCharacter, team);
            feedbackRecord.Score = score;
        }

        public void SetFeedbackCast(PersistEntity keyPlayCharacter, RimbalTeam team, int points, int score)
        {
            CastFeedbackRecord feedbackRecord = (CastFeedbackRecord)CreateAndSetRimbalFeedbackRecord(RimbalTeamPlayType.Cast, ExecutionStatus.Success, keyPlayCharacter, team);
            feedbackRecord.Points = points;
            feedbackRecord.Score = score;
        }

        /// <summary>
        /// With no key character, the spell record is built for the team, matching the team Guid
        /// used as initiator; the effect items are then filled from the same spell.
        /// </summary>
        public void SetFeedbackSpell(PersistEntity keyPlayCharacter, RimbalTeam team, SpellEx spell)
        {
            SpellFeedbackRecord feedbackRecord = (SpellFeedbackRecord)CreateAndSetRimbalFeedbackRecord(RimbalTeamPlayType.Spell, ExecutionStatus.Success, keyPlayCharacter, team);
            if (keyPlayCharacter == null)
            {
                feedbackRecord.SpellRecord = (UseSpellFeedbackRecord)FeedbackRecordFactory.GetFeedbackRecord(team, spell, Repository.Game.NowDateTime.Phase);
            }
            else
            {
                feedbackRecord.SpellRecord = (UseSpellFeedbackRecord)FeedbackRecordFactory.GetFeedbackRecord(keyPlayCharacter, spell, Repository.Game.NowDateTime.Phase);
            }
            EffectFeedbackRecordItemFactory.FillFeedbackRecordItems(feedbackRecord.SpellRecord, spell);
        }

        /// <summary>
        /// strikedCharacter must be non-null, since its Guid is read.
        /// </summary>
        public void SetFeedbackStrike(PersistEntity keyPlayCharacter, RimbalTeam team, Character strikedCharacter)
        {
            StrikeFeedbackRecord feedbackRecord = (StrikeFeedbackRecord)CreateAndSetRimbalFeedbackRecord(RimbalTeamPlayType.Strike, ExecutionStatus.Success, keyPlayCharacter, team);
            feedbackRecord.StrikedCharacterGuid = strikedCharacter.Guid;
        }

        public void SetFeedbackInterfere(PersistEntity keyPlayCharacter, RimbalTeam team)
        {
            CreateAndSetRimbalFeedbackRecord(RimbalTeamPlayType.Interfere, ExecutionStatus.Success, keyPlayCharacter, team);
        }

        public void SetFeedbackControl(PersistEntity keyPlayCharacter, RimbalTeam team)
        {
            CreateAndSetRimbalFeedbackRecord(RimbalTeamPlayType.Control, ExecutionStatus.Success, keyPlayCharacter, team);
        }

        /// <summary>
        /// target must be non-null; damagePoints is stored as given.
        /// </summary>
        public void SetFeedbackCheck(PersistEntity keyPlayCharacter, RimbalTeam team, Character target, int damagePoints)
        {
            CheckFeedbackRecord feedbackRecord = (CheckFeedbackRecord)CreateAndSetRimbalFeedbackRecord(RimbalTeamPlayType.Check, ExecutionStatus.Success, keyPlayCharacter, team);
            feedbackRecord.TargetGuid = target.Guid;
            feedbackRecord.Damage = damagePoints;
        }

        public void SetFeedbackFoul(PersistEntity keyPlayCharacter, RimbalTeam team)
        {
            CreateAndSetRimbalFeedbackRecord(RimbalTeamPlayType.Foul, ExecutionStatus.Success, keyPlayCharacter, team);
        }

        public void SetFeedbackGuard(PersistEntity keyPlayCharacter, RimbalTeam team)
        {
            CreateAndSetRimbalFeedbackRecord(RimbalTeamPlayType.Guard, ExecutionStatus.Success, keyPlayCharacter, team);
        }

        public void SetFeedbackFatigue(PersistEntity keyPlayCharacter, RimbalTeam team, Character fatigueCharacter)
        {
            FatigueFeedbackRecord feedbackRecord = (FatigueFeedbackRecord)CreateAndSetRimbalFeedbackRecord(RimbalTeamPlayType.Fatigue, ExecutionStatus.Success, keyPlayCharacter, team);
            feedbackRecord.TargetGuid = fatigueCharacter.Guid;
        }

        /// <summary>
        /// Unlike the other plays, the tie record gets no play type or status here, and its
        /// initiator is left at its default when keyCharacter is null.
        /// </summary>
        public void SetFeedbackTie(RimbalTeam team, Character keyCharacter)
        {
            CreateAndSetRimbalTieFeedbackRecord(team, keyCharacter);
        }

        /// <summary>
        /// score1 is stored as the winner's score and score2 as the beaten score.
        /// </summary>
        public void SetFeedbackWin(RimbalTeam team, int score1, int score2)
        {
            CreateAndSetRimbalWinFeedbackRecord(team, score1, score2);   
        }

        private void CreateAndSetRimbalTieFeedbackRecord(RimbalTeam team, Character keyCharacter)
        {
            TieFeedbackRecord feedbackRecord = new TieFeedbackRecord();
            feedbackRecord.Team = team;
            if (keyCharacter != null)
            {
                feedbackRecord.InitiatorGuid = keyCharacter.Guid;
            }

            // The slot follows the usual rule, so a tie with a key character lands in a key-play
            // slot.
            SetFeedbackToSection(feedbackRecord, keyCharacter, team);
        }

        /// <summary>
        /// A win bypasses SetFeedbackToSection: it always takes the first team slot and clears the
        /// other three, so DisplayName then shows only the win.
        /// </summary>
        private void CreateAndSetRimbalWinFeedbackRecord(RimbalTeam team, int score1, int score2)
        {
            WinFeedbackRecord feedbackRecord = new WinFeedbackRecord();
            feedbackRecord.Team = team;
            feedbackRecord.WinnerScore = score1;
            feedbackRecord.BeatenScore = score2;

            _firstTeamPlay = feedbackRecord;
            _firstKeyPlay = null;
            _secondTeamPlay = null;
            _secondKeyPlay = null;
        }

        /// <summary>
        /// Returns the record so callers can fill subclass fields after it is already in its slot;
        /// those later changes still show, because the slot holds the same object.
        /// </summary>
        private RimbalFeedbackRecord CreateAndSetRimbalFeedbackRecord(RimbalTeamPlayType playType, ExecutionStatus status, PersistEntity keyPlayCharacter, RimbalTeam team)
        {
            RimbalFeedbackRecord feedbackRecord = CreateRimbalFeedbackRecord(playType, status, keyPlayCharacter, team);

            SetFeedbackToSection(feedbackRecord, keyPlayCharacter, team);

            return feedbackRecord;
        }

        /// <summary>
        /// Any play type without its own case gets a plain RimbalFeedbackRecord. The initiator is
        /// the key character's Guid, or the team's when no key character acted; only the team's
        /// Guid is read here.
        /// </summary>
        private RimbalFeedbackRecord CreateRimbalFeedbackRecord(RimbalTeamPlayType playType, ExecutionStatus status, PersistEntity keyPlayCharacter, PersistEntity team)
        {
            RimbalFeedbackRecord feedbackRecord;

            switch (playType)
            {
                case RimbalTeamPlayType.Move:
                    feedbackRecord = new MoveFeedbackRecord();
                    break;
                case RimbalTeamPlayType.Score:
                    feedbackRecord = new ScoreFeedbackRecord();
                    break;
                case RimbalTeamPlayType.Cast:
                    feedbackRecord = new CastFeedbackRecord();
                    break;
                case RimbalTeamPlayType.Spell:
                    feedbackRecord = new SpellFeedbackRecord();
                    break;
                case RimbalTeamPlayType.Strike:
                    feedbackRecord = new StrikeFeedbackRecord();
                    break;
                case RimbalTeamPlayType.Interfere:
                    feedbackRecord = new InterfereFeedbackRecord();
                    break;
                case RimbalTeamPlayType.Control:
                    feedbackRecord = new ControlFeedbackRecord();
                    break;
                case RimbalTeamPlayType.Check:
                    feedbackRecord = new CheckFeedbackRecord();
                    break;
                case RimbalTeamPlayType.Foul:
                    feedbackRecord = new FoulFeedbackRecord();
                    break;
                case RimbalTeamPlayType.Fatigue:
                    feedbackRecord = new FatigueFeedbackRecord();
                    break;
                case RimbalTeamPlayType.Guard:
                    feedbackRecord = new GuardFeedbackRecord();
                    break;
                default:
                    feedbackRecord = new RimbalFeedbackRecord();
                    break;

            }
            feedbackRecord.PlayType = playType;
            feedbackRecord.ExecutionStatus = status;
            if (keyPlayCharacter != null)
            {
                feedbackRecord.InitiatorGuid = keyPlayCharacter.Guid;
            }
            else
            {
                feedbackRecord.InitiatorGuid = team.Guid;
            }

            return feedbackRecord;
        }

        /// <summary>
        /// Under neutral possession, the game's player team fills the first side and any other team
        /// fills the second. Under team possession, the team holding the ball fills the first side.
        /// Within a side, a key character selects the KeyPlay slot. For any other possession type
        /// no slot changes. Example: with the ball held by team B, a key play by a B character goes
        /// to _firstKeyPlay, and a team play by A goes to _secondTeamPlay.
        /// </summary>
        private void SetFeedbackToSection(RimbalFeedbackRecord record, PersistEntity keyPlayCharacter, RimbalTeam team)
        {
            // CurrentGame must be non-null here; every record-setting call except the win goes
            // through this lookup.
            RimbalGame game = Repository.Game.RimbalSystem.CurrentGame;
            if (game.BallPossession.PossessionType == RimbalPossessionType.Neutral)
            {
                // Teams are compared with ==, which is a reference comparison unless RimbalTeam
                // overloads the operator.
                if (game.PlayerTeam == team)
                {
                    if (keyPlayCharacter != null)
                    {
                        _firstKeyPlay = record;
                    }
                    else
                    {
                        _firstTeamPlay = record;
                    }
                }
                else
                {
                    if (keyPlayCharacter != null)
                    {
                        _secondKeyPlay = record;
                    }
                    else
                    {
                        _secondTeamPlay = record;
                    }
                }
            }
            else if (game.BallPossession.PossessionType == RimbalPossessionType.Team)
            {
                if (game.BallPossession.Team == team)
                {
                    if (keyPlayCharacter != null)
                    {
                        _firstKeyPlay = record;
                    }
                    else
                    {
                        _firstTeamPlay = record;
                    }
                }
                else
                {
                    if (keyPlayCharacter != null)
                    {
                        _secondKeyPlay = record;
                    }
                    else
                    {
                        _secondTeamPlay = record;
                    }
                }
            }
        }

        /// <summary>
        /// Skips null records and empty names; the name is wrapped in double quotes and ended with
        /// Environment.NewLine.
        /// </summary>
        private void AppendRecord(StringBuilder sb, RimbalFeedbackRecord record)
        {
            if (record != null && !String.IsNullOrEmpty(record.DisplayName))
            {
                sb.Append('\"');
                sb.Append(record.DisplayName);
                sb.AppendLine("\"");
            }
        }
    }
}
