/*
 * Runs one Rimbal match between a player-controlled team and an AI team, or settles a match
 * between two non-player teams in a single power comparison. Start picks the sides, creates the
 * possession record, places the ball and switches the date-and-time system to the Rimbal timer.
 * Each later NextPlay call resolves one round: team plays are compared, then key plays, the
 * winner's play is applied, team sizes are checked, time advances and the game systems update. The
 * match ends by forfeit, by losing field players or by score in the final orders; ending applies
 * skill bonuses and memories and restores the general timer. Spells cast by the player's team can
 * send a command for player choices and finish later through IPlayerStepExecutor.Completed, with
 * state carried in the _spell fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;
using ContentModel;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.DateAndTime;
using Telmero.Wrappers;
using Telmero.Statistic;
using Telmero.GameSystems;
using Telmero.Storage;
using Telmero.Resolving;
using global::Storage;

namespace Telmero.Rimbal
{
	/// <summary>
	/// Holds the whole state of the current match: teams, ball position, possession, scores and the
	/// foul chance. The serializable fields are written and read in a fixed order by SaveToStream
	/// and LoadFromStream.
	/// </summary>
	[Serializable]
	public class RimbalGame : PersistEntity, IPlayerStepExecutor
	{
		/// <summary>
		/// Memory names given to players when a match ends. GetMemory picks one by the team's own
		/// college, by whether the opponent is that college's named rival (the two-college
		/// constants) or any other college (General), and by win, loss or draw.
		/// </summary>
		private const string AranazGeneralVictory = "Attention to Every Detail";
		private const string AranazGeneralDefeat = "The Price of Negligence";
		private const string AranazGeneralDraw = "There is a Price for Victory";
		private const string AranazDurandVictory = "Honor Reclaimed";
		private const string AranazDurandDefeat = "A Sincere Failing";
		private const string AranazDurandDraw = "The Fated Hour";
		private const string AvilaGeneralVictory = "Victory at the End";
		private const string AvilaGeneralDefeat = "The Malice of Many";
		private const string AvilaGeneralDraw = "Balance";
		private const string AvilaGodinaVictory = "Triumph of Wisdom";
		private const string AvilaGodinaDefeat = "Triumph of Rage";
		private const string AvilaGodinaDraw = "Fate put Aside";
		private const string DurandGeneralVictory = "The Honor of the Sport";
		private const string DurandGeneralDefeat = "Good Sportsmanship";
		private const string DurandGeneralDraw = "A Good Game";
		private const string DurandAranazVictory = "To the Victor, the Spoils";
		private const string DurandAranazDefeat = "Hope Never Fails";
		private const string DurandAranazDraw = "Distant Shores";
		private const string GodinaGeneralVictory = "In Strength, Victory";
		private const string GodinaGeneralDefeat = "A Learning Experience";
		private const string GodinaGeneralDraw = "Test of Mettle";
		private const string GodinaAvilaVictory = "Triumph of the Lenia";
		private const string GodinaAvilaDefeat = "The Cold Journey";
		private const string GodinaAvilaDraw = "Test of Heart";
		private const string HediGeneralVictory = "The Lure of Glory";
		private const string HediGeneralDefeat = "Choose Your Battles";
		private const string HediGeneralDraw = "All Things Measured";
		private const string MorvidusGeneralVictory = "Stand Together";
		private const string MorvidusGeneralDefeat = "Forget Not Your Friends";
		private const string MorvidusGeneralDraw = "Perservere";
		private const string MorvidusVerninVictory = "Loyalty and Strength";
		private const string MorvidusVerninDefeat = "The Bitterness of Envy";
		private const string MorvidusVerninDraw = "Joyous in Work";
		private const string VerninGeneralVictory = "Reap as You Sow";
		private const string VerninGeneralDefeat = "An Insight";
		private const string VerninGeneralDraw = "This is a Victory";
		private const string VerninMorvidusVictory = "The River Runs its Course";
		private const string VerninMorvidusDefeat = "Prepare for the Future";
		private const string VerninMorvidusDraw = "A Watchful Peace";
		/// <summary>
		/// Percent chance, per team and per round, of a personal foul in PersonalFoulTeam. It
		/// starts at 1 and each resolved Check raises it by 1, up to _maxFoulPercent.
		/// </summary>
		private int _foulPercent = 1;
		private int _maxFoulPercent = 15;
		/// <summary>
		/// Set to false only while Foul runs its statistic update, and read back through
		/// IsValidSpells.
		/// </summary>
		private bool _isValidSpells = true;
		/// <summary>
		/// Collects player choices while a player-team spell resolves; it is reset for each such
		/// spell and read again in Completed.
		/// </summary>
		private PlayerStepChoiceSelector _selector = new PlayerStepChoiceSelector();

		/// <summary>
		/// Raised by Spell before the choice command is sent, and by Completed when a spell is
		/// finished.
		/// </summary>
		public event EventHandler ChoiceSelectionStarted;
		public event EventHandler ChoiceSelectionCompleted;

		/// <summary>
		/// Team that held the ball at the start of the match; _unthrowInTeam is the other one.
		/// NextTime swaps possession between them by order and round.
		/// </summary>
		private RimbalTeam _throwInTeam;
		private RimbalTeam _unthrowInTeam;
		/// <summary>
		/// Chooses the AI side's play each round; created in Start for whichever team is not the
		/// player's.
		/// </summary>
		private RimbalAITeam _rimbalAITeam;

		private RimbalTeam _playerTeam;
		public RimbalTeam PlayerTeam
		{
			get { return _playerTeam; }
			set { _playerTeam = value; }
		}
		private RimbalTeam _aiTeam;
		public RimbalTeam AITeam
		{
			get { return _aiTeam; }
			set { _aiTeam = value; }
		}
		private RimbalBallPosition _ballPosition;
		public RimbalBallPosition BallPosition
		{
			get { return _ballPosition; }
			set { _ballPosition = value; }
		}
		private RimbalPossession _ballPossession;
		public RimbalPossession BallPossession
		{
			get { return _ballPossession; }
			set { _ballPossession = value; }
		}
		/// <summary>
		/// Scores change only in Cast, which can add a negative amount, and in Score, which adds
		/// 10.
		/// </summary>
		public int PlayerTeamScore;
		public int AITeamScore;
		/// <summary>
		/// Current match time read from the Rimbal timer; Start and End both set it back to (1, 1).
		/// </summary>
		public Telmero.DateAndTime.RimbalTime Time
		{
			get { return (Telmero.DateAndTime.RimbalTime)(Repository.Game.DateAndTimeSystem.RimbalTimer.CurrentTime); }
		}
		private RimbalGameResult _lastGameResult;
		public RimbalGameResult LastGameResult
		{
			get { return _lastGameResult; }
			set { _lastGameResult = value; }
		}

		#region Save & Load

		/// <summary>
		/// The write order here must match LoadFromStream exactly. The ball position is stored as a
		/// single byte. The last game result, the selector and the _spell fields are not saved.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WritePersistEntity(_throwInTeam, stream);
			PersistEntitySerializer.WritePersistEntity(_unthrowInTeam, stream);
			PersistEntitySerializer.WritePersistEntity(_playerTeam, stream);
			PersistEntitySerializer.WritePersistEntity(_aiTeam, stream);
			PersistEntitySerializer.WritePersistEntity(_rimbalAITeam, stream);
			PersistEntitySerializer.WriteByte((byte)_ballPosition, stream);
			PersistEntitySerializer.WritePersistEntity(_ballPossession, stream);
			PersistEntitySerializer.WriteInt32(_foulPercent, stream);
			PersistEntitySerializer.WriteInt32(_maxFoulPercent, stream);
			PersistEntitySerializer.WriteInt32(PlayerTeamScore, stream);
			PersistEntitySerializer.WriteInt32(AITeamScore, stream);
			PersistEntitySerializer.WriteBoolean(_isValidSpells, stream);
		}

		/// <summary>
		/// Reads the fields in the same order SaveToStream writes them.
		/// </summary>
		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_throwInTeam = PersistEntitySerializer.ReadPersistEntity<RimbalTeam>(stream);
			_unthrowInTeam = PersistEntitySerializer.ReadPersistEntity<RimbalTeam>(stream);
			_playerTeam = PersistEntitySerializer.ReadPersistEntity<RimbalTeam>(stream);
			_aiTeam = PersistEntitySerializer.ReadPersistEntity<RimbalTeam>(stream);
			_rimbalAITeam = PersistEntitySerializer.ReadPersistEntity<RimbalAITeam>(stream);
			_ballPosition = (RimbalBallPosition)PersistEntitySerializer.ReadByte(stream);
			_ballPossession = PersistEntitySerializer.ReadPersistEntity<RimbalPossession>(stream);
			_foulPercent = PersistEntitySerializer.ReadInt32(stream);
			_maxFoulPercent = PersistEntitySerializer.ReadInt32(stream);
			PlayerTeamScore = PersistEntitySerializer.ReadInt32(stream);
			AITeamScore = PersistEntitySerializer.ReadInt32(stream);
			_isValidSpells = PersistEntitySerializer.ReadBoolean(stream);
		}
		#endregion Save & Load

		/// <summary>
		/// True except during the statistic update inside Foul.
		/// </summary>
		public bool IsValidSpells()
		{
			return _isValidSpells;
		}
		/// <summary>
		/// Key plays for the player's team: the team play list without the spell check, plus Guard.
		/// </summary>
		public List<RimbalTeamPlay> GetPossiblePlayerKeyPlayList()
		{
			return GetPossibleKeyPlayList(_playerTeam);
		}
		public List<RimbalTeamPlay> GetPossiblePlayerTeamPlayList()
		{
			return GetPossibleTeamPlayList(_playerTeam);
		}
		public List<RimbalTeamPlay> GetPossibleTeamPlayList(RimbalTeam team)
		{
			return GetPossibleTeamPlayList(team, true);
		}
		/// <summary>
		/// Spell is always included because checkTeamSpells is false, and Guard is added here
		/// because the team list never contains it.
		/// </summary>
		public List<RimbalTeamPlay> GetPossibleKeyPlayList(RimbalTeam team)
		{
			List<RimbalTeamPlay> result = GetPossibleTeamPlayList(team, false);
			AddTeamPlay(result, RimbalTeamPlayType.Guard);
			return result;
		}
		/// <summary>
		/// Sets up a match, or ends it at once. Null teams or two teams of the same college give
		/// Fail. A side with fewer than 8 field players facing more than 8 loses by EndGame(loser,
		/// winner); for example 7 against 9 makes team2 the winner. Both sides under 8 gives Fail.
		/// When neither captain is the player, AutoGame decides the match. Otherwise the player's
		/// side is found by college, and the result NextRound tells the caller to start calling
		/// NextPlay.
		/// </summary>
		public RimbalGameResult Start(RimbalTeam team1, RimbalTeam team2)
		{
			if (team1 != null && team2 != null &&
				(team1.College != team2.College))
			{
				if (team1.GetFieldPlayers(true).Count < 8 && team2.GetFieldPlayers(true).Count > 8)
				{
					_lastGameResult = this.EndGame(team1, team2);
					return _lastGameResult;
				}
				if (team1.GetFieldPlayers(true).Count > 8 && team2.GetFieldPlayers(true).Count < 8)
				{
					_lastGameResult = this.EndGame(team2, team1);
					return _lastGameResult;
				}
				if (team1.GetFieldPlayers(true).Count < 8 && team2.GetFieldPlayers(true).Count < 8)
				{
					_lastGameResult = new RimbalGameResult(null, RimbalResult.Fail);
					return _lastGameResult;
				}
				// No player captain on either side: the match is decided in one step, without
				// timer or possession setup.
				if (team1.Captain != Repository.Game.SystemObjects.Player && team2.Captain != Repository.Game.SystemObjects.Player)
				{
					_lastGameResult = AutoGame(team1, team2);
					return _lastGameResult;
				}


				// The player's side is the team whose captain shares the player's college; the
				// other becomes the AI team and gets its own RimbalAITeam.
				if (team1.Captain.College == Repository.Game.SystemObjects.Player.College)
				{
					_playerTeam = team1;
					_aiTeam = team2;
					_rimbalAITeam = RimbalAITeam.Create(this, team2);
				}
				else if (team2.Captain.College == Repository.Game.SystemObjects.Player.College)
				{
					_playerTeam = team2;
					_aiTeam = team1;
					_rimbalAITeam = RimbalAITeam.Create(this, team1);
				}

				// Possession starts as Team, held by the winner of a captain power contest in
				// GetInitialPossessionTeam.
				_ballPossession = Repository.Game.RootDB.CreateAndSaveObject<RimbalPossession>();
				_ballPossession.PossessionType = RimbalPossessionType.Team;
				_ballPossession.Team = GetInitialPossessionTeam(_playerTeam, _aiTeam);

				// The ball starts at Isle, the Rimbal timer becomes current at (1, 1), and
				// feedback from any earlier match is cleared.
				ResetBallPosition();
				Repository.Game.DateAndTimeSystem.CurrentTimer = Repository.Game.DateAndTimeSystem.RimbalTimer;
				Repository.Game.DateAndTimeSystem.RimbalTimer.CurrentTime = new Telmero.DateAndTime.RimbalTime(1, 1);
				Repository.Game.FeedbackSystem.RimbalFeedbacks.Clear();

				// The opening possessor is stored so that NextTime can give the ball back and
				// forth between the two teams over the match.
				this._throwInTeam = this._ballPossession.Team;
				if (this._throwInTeam == this._playerTeam)
				{
					this._unthrowInTeam = this._aiTeam;
				}
				else
				{
					this._unthrowInTeam = this._playerTeam;
				}

				// The AI is initialized only after teams, possession and ball position are in
				// place.
				_rimbalAITeam.Initialize();

				_lastGameResult = new RimbalGameResult(null, RimbalResult.NextRound);
				return _lastGameResult;
			}

			_lastGameResult = new RimbalGameResult(null, RimbalResult.Fail);
			return _lastGameResult;
		}
		/// <summary>
		/// Plays one round with the player's chosen plays and returns NextRound to continue, or
		/// Victory, Draw or Fail. Order inside the round: the AI picks its play, random targets are
		/// filled, team plays are compared and applied, key plays are compared and applied, the
		/// field player counts are checked, time advances, systems update, and the final orders are
		/// checked for an end by score.
		/// </summary>
		public RimbalGameResult NextPlay(RimbalRoundPlay playerRoundPlay)
		{
			if (this._playerTeam == null || this._aiTeam == null)
			{
				_lastGameResult = new RimbalGameResult(null, RimbalResult.Fail);
				return _lastGameResult;
			}


			// A player forfeit ends the match with the player's team as the loser.
			if (playerRoundPlay.Forfeiture == true)
			{
				this._lastGameResult = this.EndGame(this._playerTeam, this._aiTeam);
				return this._lastGameResult;
			}

			// The AI picks its play before targets are filled, so its choice does not see the
			// player's resolved targets.
			RimbalRoundPlay aiRoundPlay = this._rimbalAITeam.GetRoundPlay();

			if (playerRoundPlay.Team == null)
			{
				playerRoundPlay.Team = this._playerTeam;
			}

			// Any Check, Fatigue or Strike play without a target gets a random field player of the
			// opposing team.
			ResolveTargets(playerRoundPlay, this._aiTeam);
			ResolveTargets(aiRoundPlay, this._playerTeam);

			// The team play result decides whether time advances by round or by order. Cast team
			// plays return NextOrder, and the key play contest still runs afterwards.
			RimbalRoundResult roundResult = RimbalRoundResult.NextRound;
			RimbalRoundPlayResult roundPlayResult = ResolveTeamPlay(playerRoundPlay, aiRoundPlay);
			roundResult = this.ExecuteTeamPlay(roundPlayResult);

			if (roundResult == RimbalRoundResult.NextOrder || roundResult == RimbalRoundResult.NextRound)
			{
				RimbalRoundPlayResult keyPlayResult = ResolveKeyPlay(playerRoundPlay, aiRoundPlay);
				roundResult = this.ExecuteKeyPlay(keyPlayResult);
			}

			// The player's team is checked first, so if both sides fall below 6 field players in
			// the same round, the player loses.
			if (this._playerTeam.FieldPlayers.Count < 6)
			{
				this._lastGameResult = this.EndGame(this._playerTeam, this._aiTeam);
				return this._lastGameResult;
			}
			if (this._aiTeam.FieldPlayers.Count < 6)
			{
				this._lastGameResult = this.EndGame(this._aiTeam, this._playerTeam);
				return this._lastGameResult;
			}

			// NextTime runs before the systems update, so effects and statistics are refreshed
			// against the new time.
			this.NextTime(this.Time, roundResult);
			this._rimbalAITeam.EndRound(playerRoundPlay);

			Repository.Game.StatisticSystem.Update();
			Repository.Game.EffectSystem.Update();
			Repository.Game.ActionSystem.Update();
			Repository.Game.AbilitySystem.Update();
			Repository.Game.SpellSystem.Update();
			Repository.Game.ChargeSystem.Update();
			Repository.Game.InformationSystem.Update();
			Repository.Game.PreventSystem.Update();
			Repository.Game.RollSystem.Update();

			// These checks read the time after NextTime has advanced it. Reaching round 1 of order
			// 12, 13 or 14 tries to end the match by score.
			if (this.Time.Order == 12 || this.Time.Order == 13 || this.Time.Order == 14)
			{
				if (this.Time.Round == 1)
				{
					this._lastGameResult = this.EndGame();
					return this._lastGameResult;
				}
			}

			this._lastGameResult = new RimbalGameResult(null, RimbalResult.NextRound);
			return this._lastGameResult;

		}
		/// <summary>
		/// Finds the team skill whose name matches the subskill name for the play type; null if the
		/// team has none.
		/// </summary>
		public ContentModel.Skill GetSubskill(RimbalTeam team, RimbalTeamPlayType playType)
		{
			foreach (ContentModel.Skill item in team.GetSkillList())
			{
				if (item.Name == RimbalTeamPlayTypeHelper.GetSubskillName(playType))
					return item;
			}
			return null;
		}
		/// <summary>
		/// Looks among the child skills of the character's Rimbal skill for the one whose name
		/// matches the play type's subskill name; null if none matches.
		/// </summary>
		public ContentModel.Skill GetSubskill(ContentModel.Character character, RimbalTeamPlayType playType)
		{
			foreach (ActorSkill item in Repository.Game.SkillSystem.GetChildActorSkills(Repository.Game.RimbalSystem.GetRimbalSkill(character)))
			{
				if (item.Skill.Name == RimbalTeamPlayTypeHelper.GetSubskillName(playType))
					return item.Skill;
			}
			return null;
		}
		/// <summary>
		/// Returns control to the general timer and resets the Rimbal time, so the next match
		/// starts at (1, 1).
		/// </summary>
		public void End()
		{
			Repository.Game.DateAndTimeSystem.CurrentTimer = Repository.Game.DateAndTimeSystem.GeneralTimer;
			Repository.Game.DateAndTimeSystem.RimbalTimer.CurrentTime = new Telmero.DateAndTime.RimbalTime(1, 1);
		}

		/// <summary>
		/// Applies the key play of the contest winner. A null result (a tie, or no key play on
		/// either side) or a winner without a key play gives NextRound with no effect. A key Cast
		/// always scores for the winner itself and returns NextOrder. Every other type dispatches
		/// to its handler with the key play character, which may be null because ResolveKeyPlay
		/// does not store its random picks.
		/// </summary>
		private RimbalRoundResult ExecuteKeyPlay(RimbalRoundPlayResult rimbalRoundPlayResult)
		{
			if (rimbalRoundPlayResult != null && rimbalRoundPlayResult.Winner.KeyPlay != null)
			{
				if (rimbalRoundPlayResult.Winner.KeyPlay.PlayType == RimbalTeamPlayType.Cast)
				{
					Cast(rimbalRoundPlayResult.Winner.Team, rimbalRoundPlayResult.Winner.Team,
						rimbalRoundPlayResult.WinnerPower, rimbalRoundPlayResult.BeatenPower, rimbalRoundPlayResult.Winner.KeyPlayCharacter);
					return RimbalRoundResult.NextOrder;
				}

				RimbalTeamPlayType playType = rimbalRoundPlayResult.Winner.KeyPlay.PlayType;
				RimbalTeam team = rimbalRoundPlayResult.Winner.Team;
				RimbalTeam beatenTeam = rimbalRoundPlayResult.Beaten.Team;
				Spell spell = rimbalRoundPlayResult.Winner.KeyPlaySpell;

				switch (playType)
				{
					case RimbalTeamPlayType.Move:
						return Move(team, rimbalRoundPlayResult.Winner.KeyPlayCharacter);

					case RimbalTeamPlayType.Score:
						return Score(team, rimbalRoundPlayResult.Winner.KeyPlayCharacter);

					case RimbalTeamPlayType.Spell:
						return Spell(team, team.GetFieldPlayers(true), spell, rimbalRoundPlayResult.Winner.KeyPlayCharacter);

					case RimbalTeamPlayType.Strike:
						return Strike(rimbalRoundPlayResult.Winner.KeyPlayTarget, beatenTeam, team, rimbalRoundPlayResult.Winner.KeyPlayCharacter);

					case RimbalTeamPlayType.Interfere:
						return Interfere(team, rimbalRoundPlayResult.Winner.KeyPlayCharacter);

					case RimbalTeamPlayType.Control:
						return Control(team, rimbalRoundPlayResult.Winner.KeyPlayCharacter);

					case RimbalTeamPlayType.Check:
						return Check(team, rimbalRoundPlayResult.Winner.KeyPlayCharacter,
							rimbalRoundPlayResult.Winner.KeyPlayTarget, beatenTeam);

					case RimbalTeamPlayType.Foul:
						return Foul(team, rimbalRoundPlayResult.Winner.KeyPlayCharacter);

					case RimbalTeamPlayType.Guard:
						return Guard(team, rimbalRoundPlayResult.Winner.KeyPlayCharacter);

					case RimbalTeamPlayType.Fatigue:
						return Fatigue(beatenTeam, rimbalRoundPlayResult.Winner.KeyPlayTarget, team, rimbalRoundPlayResult.Winner.KeyPlayCharacter);

					default:
						break;
				}
			}

			return RimbalRoundResult.NextRound;
		}
		/// <summary>
		/// Applies the winning team play. If either side chose Cast, the Cast runs (the winner's
		/// Cast comes first, otherwise the losing side's Cast) and the round advances by order
		/// instead of by round.
		/// </summary>
		private RimbalRoundResult ExecuteTeamPlay(RimbalRoundPlayResult rimbalRoundPlayResult)
		{
			if (rimbalRoundPlayResult != null)
			{
				if (rimbalRoundPlayResult.Winner.TeamPlay.PlayType == RimbalTeamPlayType.Cast ||
					(rimbalRoundPlayResult.Beaten.TeamPlay != null && rimbalRoundPlayResult.Beaten.TeamPlay.PlayType == RimbalTeamPlayType.Cast))
				{
					if (rimbalRoundPlayResult.Winner.TeamPlay.PlayType == RimbalTeamPlayType.Cast)
					{
						Cast(rimbalRoundPlayResult.Winner.Team, rimbalRoundPlayResult.Winner.Team,
							rimbalRoundPlayResult.WinnerPower, rimbalRoundPlayResult.BeatenPower, null);
					}
					else if (rimbalRoundPlayResult.Beaten.TeamPlay.PlayType == RimbalTeamPlayType.Cast)
					{
						// The casting team lost this contest, so Cast negates the power
						// difference: a winner at 12 against a caster at 9 gives the caster -3
						// before the position modifier.
						Cast(rimbalRoundPlayResult.Beaten.Team, rimbalRoundPlayResult.Winner.Team,
							rimbalRoundPlayResult.WinnerPower, rimbalRoundPlayResult.BeatenPower, null);
					}
					return RimbalRoundResult.NextOrder;
				}

				RimbalTeamPlayType playType = rimbalRoundPlayResult.Winner.TeamPlay.PlayType;
				RimbalTeam team = rimbalRoundPlayResult.Winner.Team;
				RimbalTeam beatenTeam = rimbalRoundPlayResult.Beaten.Team;
				Spell spell = rimbalRoundPlayResult.Winner.TeamPlaySpell;

				switch (playType)
				{
					case RimbalTeamPlayType.Move:
						return Move(team, null);

					case RimbalTeamPlayType.Score:
						return Score(team, null);

					case RimbalTeamPlayType.Spell:
						return Spell(team, team.GetFieldPlayers(true), spell, null);

					case RimbalTeamPlayType.Strike:
						return Strike(rimbalRoundPlayResult.Winner.TeamPlayTarget, beatenTeam, team, null);

					case RimbalTeamPlayType.Interfere:
						return Interfere(team, null);

					case RimbalTeamPlayType.Control:
						return Control(team, null);

					case RimbalTeamPlayType.Check:
						return Check(team, null,
							rimbalRoundPlayResult.Winner.TeamPlayTarget, beatenTeam);

					case RimbalTeamPlayType.Foul:
						return Foul(team, null);

					case RimbalTeamPlayType.Guard:
						return Guard(team, null);

					case RimbalTeamPlayType.Fatigue:
						return Fatigue(beatenTeam, rimbalRoundPlayResult.Winner.TeamPlayTarget, team, null);

					default:
						break;
				}
			}

			return RimbalRoundResult.NextRound;

		}
		/// <summary>
		/// Each Check raises the foul chance by 1, capped at _maxFoulPercent, then injures the
		/// target by the winner's Strength. A team play uses the team attribute and a key play uses
		/// the character statistic. Feedback is sent with the original character (null for a team
		/// play) before a random field player other than the key player is chosen for the 75%
		/// penalty roll.
		/// </summary>
		private RimbalRoundResult Check(RimbalTeam winnerTeam, Character keyPlayCharacter, Character target, RimbalTeam beatenTeam)
		{
			this._foulPercent++;
			if (this._foulPercent > this._maxFoulPercent)
				this._foulPercent = this._maxFoulPercent;

			int strength;
			if (keyPlayCharacter == null)
			{
				strength = winnerTeam.GetAttributeValue(AttributeType.Strength);
				beatenTeam.InjureCharacter(target, strength);
			}
			else
			{
				strength = Repository.Game.StatisticSystem.GetEntityValue(keyPlayCharacter, StatisticKey.Strength);
				beatenTeam.InjureCharacter(target, strength);
			}

			Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackCheck(keyPlayCharacter, winnerTeam, target, strength);
			if (keyPlayCharacter == null)
				keyPlayCharacter = (Character)(RootDB.GetRandomObject(winnerTeam.FieldPlayersWithoutKeyPlayer));
			if (ChanceGenerator.ChanceLessOrEqualRealized(75))
				winnerTeam.PenaltyPlayer(keyPlayCharacter);

			return RimbalRoundResult.NextRound;
		}
		/// <summary>
		/// Guard changes no match state here; it only reports feedback.
		/// </summary>
		private RimbalRoundResult Guard(RimbalTeam winnerTeam, Character keyPlayCharacter)
		{
			Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackGuard(keyPlayCharacter, winnerTeam);
			return RimbalRoundResult.NextRound;
		}
		/// <summary>
		/// Fatigues the chosen player of the losing team and reports it.
		/// </summary>
		private RimbalRoundResult Fatigue(RimbalTeam fatigueTeam, Character fatigueCharacter, RimbalTeam winnerTeam, Character keyPlayCharacter)
		{
			fatigueTeam.FatigueCharacter(fatigueCharacter);
			Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackFatigue(keyPlayCharacter, winnerTeam, fatigueCharacter);
			return RimbalRoundResult.NextRound;
		}
		/// <summary>
		/// Control is allowed only in order 6 or after order 11, the same orders in which
		/// GetPossibleTeamPlayList offers it. A neutral ball becomes the winner's, a ball held by
		/// the other team becomes neutral with fail feedback, and a ball the winner already holds
		/// stays as it is.
		/// </summary>
		private RimbalRoundResult Control(RimbalTeam winnerTeam, Character keyPlayCharacter)
		{
			if (this.Time.Order == 6 || this.Time.Order > 11)
			{
				if (this._ballPossession.PossessionType == RimbalPossessionType.Neutral)
				{
					this._ballPossession.PossessionType = RimbalPossessionType.Team;
					this._ballPossession.Team = winnerTeam;
					Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackControl(keyPlayCharacter, winnerTeam);
				}
				else if ((this._ballPossession.PossessionType == RimbalPossessionType.Team) &&
						(this._ballPossession.Team != winnerTeam))
				{
					this._ballPossession.PossessionType = RimbalPossessionType.Neutral;
					this._ballPossession.Team = null;
					Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackFailPlay(keyPlayCharacter, winnerTeam, RimbalTeamPlayType.Control);
				}
			}
			return RimbalRoundResult.NextRound;
		}
		/// <summary>
		/// The statistic update runs while IsValidSpells returns false; the flag is set back to
		/// true right after it.
		/// </summary>
		private RimbalRoundResult Foul(RimbalTeam winnerTeam, Character keyPlayCharacter)
		{
			this._isValidSpells = false;
			Repository.Game.StatisticSystem.Update();
			this._isValidSpells = true;
			Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackFoul(keyPlayCharacter, winnerTeam);

			return RimbalRoundResult.NextRound;
		}
		/// <summary>
		/// Interfere only reports feedback.
		/// </summary>
		private RimbalRoundResult Interfere(RimbalTeam team, Character keyPlayCharacter)
		{
			Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackInterfere(keyPlayCharacter, team);
			return RimbalRoundResult.NextRound;
		}
		/// <summary>
		/// The struck player of the losing team is moved to reserve through ReservePlayer.
		/// </summary>
		private RimbalRoundResult Strike(Character beatenPlayer, RimbalTeam beatenTeam, RimbalTeam winnerTeam, Character keyPlayCharacter)
		{
			beatenTeam.ReservePlayer(beatenPlayer);
			Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackStrike(keyPlayCharacter, winnerTeam, beatenPlayer);

			return RimbalRoundResult.NextRound;
		}

		/// <summary>
		/// Spell in progress, kept between Spell and Completed because completion may happen later,
		/// after the player answers the choice command. _spellRoundResult is written only by
		/// Completed.
		/// </summary>
		private RimbalTeam _spellTeam;
		private SpellEx _spellSpellEx;
		private Character _spellCharacter;
		private RimbalRoundResult _spellRoundResult;

		/// <summary>
		/// Wraps the spell with the team, or with the key play character when given, as its owner,
		/// resolves it, and points its character-targeting effects at the given targets. Callers
		/// pass the winner's own field players. For the player's team, choices gathered by the
		/// selector are sent as a CH_PlayerMakeStepForResolve command with this object as executor.
		/// With no choices, or for the AI team, Completed runs at once. The value returned is
		/// whatever _spellRoundResult holds when Spell returns.
		/// </summary>
		private RimbalRoundResult Spell(RimbalTeam team, List<Character> targets, global::ContentModel.Spell spell, Character keyPlayCharacter)
		{
			SpellEx spellEx;
			if (keyPlayCharacter == null)
			{
				spellEx = WrapperProvider.WrapActionBaseEntity<SpellEx>(team, spell, false);
			}
			else
			{
				spellEx = WrapperProvider.WrapActionBaseEntity<SpellEx>(keyPlayCharacter, spell, false);
			}
			// Targets are converted once so that every effect gets the same PersistEntity list.
			List<PersistEntity> items = targets.Cast<PersistEntity>().ToList<PersistEntity>();

			_spellTeam = team;
			_spellSpellEx = spellEx;
			_spellCharacter = keyPlayCharacter;

			if (team == _playerTeam)
			{
				// The selector must be reset and installed before Resolve so that it collects only
				// this spell's choices.
				_selector.Reset();
				ChoiceSelectorFactory.SetPlayerChoiceOfSelector(_selector);
				spellEx.Resolve();
				// Retargeting happens after Resolve, replacing the character targets Resolve
				// picked.
				ChangeEffectsTargets(spellEx, items, team.DisplayName);
				List<PlayerStepChoice> choices = _selector.GetChoicesForResolve();
				if (choices.Count > 0)
				{
					if (ChoiceSelectionStarted != null)
					{
						ChoiceSelectionStarted(null, EventArgs.Empty);
					}

					Command command = new Command();
					command.CommandKey = CommandEnum.CH_PlayerMakeStepForResolve;
					command.Param = new ConfirmationParam()
					{
						Confirmations = choices,
						Executor = this,
						IsAdditionalOptionsEnabled = false,
						Actions = null
					};

					CommandDispatcher.Instance.SendCommand(null, command);

					return _spellRoundResult;
				}

				(this as IPlayerStepExecutor).Completed();
				return _spellRoundResult;
			}
			else
			{
				spellEx.Resolve();
				ChangeEffectsTargets(spellEx, items, team.DisplayName);
				(this as IPlayerStepExecutor).Completed();
				return _spellRoundResult;
			}
		}

		#region IPlayerStepExecutor Members

		/// <summary>
		/// Finishes the stored spell. The prerequisite is always checked against the team, even
		/// when a character cast the spell; a failure reports a failed Spell play and nothing is
		/// executed. Otherwise any choices left in the selector are resolved as a second step, the
		/// spell executes with the character or the team as executor under a Rimbal existence
		/// condition, and spell feedback is sent. Every path leaves _spellRoundResult as NextRound.
		/// </summary>
		void IPlayerStepExecutor.Completed()
		{
			if (ChoiceSelectionCompleted != null)
			{
				ChoiceSelectionCompleted(null, EventArgs.Empty);
			}

			if (!Repository.Game.PrerequisiteSystem.CheckPrerequisite(_spellTeam, _spellSpellEx.Prerequisite))
			{
				Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackFailPlay(_spellCharacter, _spellTeam, RimbalTeamPlayType.Spell, _spellSpellEx);
				_spellRoundResult = RimbalRoundResult.NextRound;
				return;
			}

			List<PlayerStepChoice> choices = _selector.GetChoicesForResolve();
			if (choices.Count > 0)
			{
				_selector.IsSecondStep = true;
				foreach (var item in choices)
				{
					Repository.Game.ResolvingSystem.Resolve(item);
				}
			}

			if (_spellCharacter == null)
			{
				Repository.Game.SpellSystem.Execute(ExecutionContext.Create(_spellTeam, _spellSpellEx,
					RimbalExistenceCondition.Create(this)));
			}
			else
			{
				Repository.Game.SpellSystem.Execute(ExecutionContext.Create(_spellCharacter, _spellSpellEx,
					RimbalExistenceCondition.Create(this)));
			}

			Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackSpell(_spellCharacter, _spellTeam, _spellSpellEx);
			_spellRoundResult = RimbalRoundResult.NextRound;
		}

		#endregion

		/// <summary>
		/// Scores only when castTeam holds the ball; otherwise nothing happens. The points are the
		/// power difference (negated when the caster lost the contest) plus a position modifier
		/// that grows more negative as the ball nears the caster's own port: -2 at Isle or the
		/// rival port, -4 at the caster's own sea, -6 at its own port, 0 at the rival sea. For
		/// example, the player's team winning 15 against 10 with the ball at SeaPlayerTeam adds 5 -
		/// 4 = 1.
		/// </summary>
		private void Cast(RimbalTeam castTeam, RimbalTeam winnerTeam, int winnerPower, int beatenPower, Character keyPlayCharacter)
		{
			if (this._ballPossession.PossessionType == RimbalPossessionType.Team &&
				this._ballPossession.Team == castTeam)
			{
				int castPower = 0;
				castPower = (winnerPower - beatenPower);
				if (winnerTeam != castTeam)
				{
					castPower = -castPower;
				}

				int positionModificator = 0;

				// A team that is neither the player's nor the AI's gets no score change and no
				// feedback.
				if (castTeam == this._playerTeam)
				{
					if (this._ballPosition == RimbalBallPosition.PortRivalTeam || this._ballPosition == RimbalBallPosition.Isle)
					{
						positionModificator = -2;
					}
					else if (this._ballPosition == RimbalBallPosition.SeaPlayerTeam)
					{
						positionModificator = -4;
					}
					else if (this._ballPosition == RimbalBallPosition.PortPlayerTeam)
					{
						positionModificator = -6;
					}

					this.PlayerTeamScore += castPower + positionModificator;

					Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackCast(keyPlayCharacter, castTeam,
						castPower + positionModificator, this.PlayerTeamScore);
				}
				else if (castTeam == this._aiTeam)
				{
					if (this._ballPosition == RimbalBallPosition.PortPlayerTeam || this._ballPosition == RimbalBallPosition.Isle)
					{
						positionModificator = -2;
					}
					else if (this._ballPosition == RimbalBallPosition.SeaRivalTeam)
					{
						positionModificator = -4;
					}
					else if (this._ballPosition == RimbalBallPosition.PortRivalTeam)
					{
						positionModificator = -6;
					}

					this.AITeamScore += castPower + positionModificator;
					Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackCast(keyPlayCharacter, castTeam,
						castPower + positionModificator, this.AITeamScore);
				}
			}
		}
		/// <summary>
		/// A score counts only from the opponent's port: 10 points for the player at PortRivalTeam
		/// or for the AI at PortPlayerTeam. Anywhere else it reports a failed Score play. The ball
		/// position is not changed here.
		/// </summary>
		private RimbalRoundResult Score(RimbalTeam team, Character keyPlayCharacter)
		{
			if (team == this._playerTeam && this._ballPosition == RimbalBallPosition.PortRivalTeam)
			{
				this.PlayerTeamScore += 10;
				Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackScore(keyPlayCharacter, team, this.PlayerTeamScore);
			}
			else if (team == this._aiTeam && this._ballPosition == RimbalBallPosition.PortPlayerTeam)
			{
				this.AITeamScore += 10;
				Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackScore(keyPlayCharacter, team, this.AITeamScore);
			}
			else
			{
				Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackFailPlay(keyPlayCharacter, team, RimbalTeamPlayType.Score, null, null);
			}
			return RimbalRoundResult.NextRound;
		}
		/// <summary>
		/// Moves the ball one step toward the opponent's port along PortPlayerTeam, SeaPlayerTeam,
		/// Isle, SeaRivalTeam, PortRivalTeam. At the end of the line it stays put, and feedback is
		/// sent either way. Any team other than the player's moves toward PortPlayerTeam.
		/// </summary>
		private RimbalRoundResult Move(RimbalTeam team, Character keyPlayCharacter)
		{
			if (team == this._playerTeam)
			{
				if (this._ballPosition == RimbalBallPosition.PortPlayerTeam)
				{
					this._ballPosition = RimbalBallPosition.SeaPlayerTeam;
				}
				else if (this._ballPosition == RimbalBallPosition.SeaPlayerTeam)
				{
					this._ballPosition = RimbalBallPosition.Isle;
				}
				else if (this._ballPosition == RimbalBallPosition.Isle)
				{
					this._ballPosition = RimbalBallPosition.SeaRivalTeam;
				}
				else if (this._ballPosition == RimbalBallPosition.SeaRivalTeam)
				{
					this._ballPosition = RimbalBallPosition.PortRivalTeam;
				}
			}
			else
			{
				if (this._ballPosition == RimbalBallPosition.PortRivalTeam)
				{
					this._ballPosition = RimbalBallPosition.SeaRivalTeam;
				}
				else if (this._ballPosition == RimbalBallPosition.SeaRivalTeam)
				{
					this._ballPosition = RimbalBallPosition.Isle;
				}
				else if (this._ballPosition == RimbalBallPosition.Isle)
				{
					this._ballPosition = RimbalBallPosition.SeaPlayerTeam;
				}
				else if (this._ballPosition == RimbalBallPosition.SeaPlayerTeam)
				{
					this._ballPosition = RimbalBallPosition.PortPlayerTeam;
				}
			}
			Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackMove(keyPlayCharacter, team, this._ballPosition);
			return RimbalRoundResult.NextRound;
		}

		/// <summary>
		/// Retargets every effect the spell can apply: its own effects, the effects under each roll
		/// relation, and those of each additional pheme.
		/// </summary>
		private static void ChangeEffectsTargets(SpellEx spellEx, List<PersistEntity> targets, string teamName)
		{
			foreach (EffectEx effect in spellEx.Effects)
			{
				ChangeEffectTargets(targets, effect, teamName);
			}

			foreach (RollEffectRelationEx rollRelation in spellEx.Rolls)
			{
				foreach (EffectEx effect in rollRelation.Effects)
				{
					ChangeEffectTargets(targets, effect, teamName);
				}
			}

			foreach (PhemeEx pheme in spellEx.AdditionalPhemes)
			{
				foreach (EffectEx effect in pheme.Effects)
				{
					ChangeEffectTargets(targets, effect, teamName);
				}
			}
		}

		/// <summary>
		/// Builds the plays a team may choose this round; the list is empty outside Rimbal. Move is
		/// offered unless the ball is at the opponent's port, and Score only there. Cast appears
		/// whenever some team holds the ball, added at one of two places in the list depending on
		/// which team holds it. Spell needs team spells only when checkTeamSpells is true, Control
		/// needs order 6 or above 11, and Strike, Check, Foul and Fatigue are always offered.
		/// Example: the player's team at order 3, holding the ball at Isle, gets Move, Cast, Spell
		/// if it has spells, Strike, Check, Foul, Fatigue.
		/// </summary>
		private List<RimbalTeamPlay> GetPossibleTeamPlayList(RimbalTeam team, bool checkTeamSpells)
		{
			List<RimbalTeamPlay> result = new List<RimbalTeamPlay>();
			if (!Repository.Game.RimbalSystem.IsRimbal)
				return result;

			if ((team == this._playerTeam && this._ballPosition != RimbalBallPosition.PortRivalTeam)
				|| team == this._aiTeam && this._ballPosition != RimbalBallPosition.PortPlayerTeam)
			{
				AddTeamPlay(result, RimbalTeamPlayType.Move);
			}
			if ((team == this._playerTeam && this._ballPosition == RimbalBallPosition.PortRivalTeam)
				|| team == this._aiTeam && this._ballPosition == RimbalBallPosition.PortPlayerTeam)
			{
				AddTeamPlay(result, RimbalTeamPlayType.Score);
			}
			if (this._ballPossession.PossessionType == RimbalPossessionType.Team &&
				this._ballPossession.Team == team)
			{
				AddTeamPlay(result, RimbalTeamPlayType.Cast);
			}
			if (!checkTeamSpells)
			{
				AddTeamPlay(result, RimbalTeamPlayType.Spell);
			}
			else if (team.GetSpellList().Count > 0)
			{
				AddTeamPlay(result, RimbalTeamPlayType.Spell);
			}
			AddTeamPlay(result, RimbalTeamPlayType.Strike);
			if (this._ballPossession.PossessionType == RimbalPossessionType.Team &&
				this._ballPossession.Team != team)
			{
				AddTeamPlay(result, RimbalTeamPlayType.Cast);
			}
			if (this.Time.Order == 6 || this.Time.Order > 11)
			{
				AddTeamPlay(result, RimbalTeamPlayType.Control);
			}
			AddTeamPlay(result, RimbalTeamPlayType.Check);
			AddTeamPlay(result, RimbalTeamPlayType.Foul);
			AddTeamPlay(result, RimbalTeamPlayType.Fatigue);
			return result;
		}
		/// <summary>
		/// If any current target of the effect is a Character, the effect's target selection is
		/// replaced once by a presence selection over the given targets. It keeps the terminal node
		/// and tree key of any existing target info, or null and empty when there is none. The loop
		/// stops after the first character, so the effect is changed at most once.
		/// </summary>
		private static void ChangeEffectTargets(List<PersistEntity> targets, EffectEx effect, string teamName)
		{
			foreach (PersistEntity target in effect.Targets)
			{
				if (target is Character)
				{
					effect.ChangeTarget(SelectionPresenceItemResolveInfo.Create(targets,
						effect.ResolvingInfo.Target == null ?
						null : effect.ResolvingInfo.Target.TerminalNode, null, teamName,
						effect.ResolvingInfo.Target == null ?
						string.Empty : effect.ResolvingInfo.Target.TreeKey));
					break;
				}
			}
		}
		/// <summary>
		/// Compares key plays by character power and returns the winner and loser, or null when
		/// neither side has a key play or the powers are equal. A missing key play character is
		/// replaced by a random field player only for this power roll; the pick is not written
		/// back. A side without a key play rolls with skill level 0. Only a losing side that had a
		/// key play gets fail feedback.
		/// </summary>
		private RimbalRoundPlayResult ResolveKeyPlay(RimbalRoundPlay playerRoundPlay, RimbalRoundPlay aiRoundPlay)
		{
			if (playerRoundPlay.KeyPlay == null && aiRoundPlay.KeyPlay == null)
				return null;

			Character playerKeyPlayCharacter = playerRoundPlay.KeyPlayCharacter;
			Character aiKeyPlayCharacter = aiRoundPlay.KeyPlayCharacter;
			if (playerKeyPlayCharacter == null)
			{
				playerKeyPlayCharacter = (Character)RootDB.GetRandomObject(playerRoundPlay.Team.FieldPlayers);
			}
			if (aiKeyPlayCharacter == null)
			{
				aiKeyPlayCharacter = (Character)RootDB.GetRandomObject(aiRoundPlay.Team.FieldPlayers);
			}
			int playerPower = GetCharacterPower(playerKeyPlayCharacter, playerRoundPlay);
			int aiPower = GetCharacterPower(aiKeyPlayCharacter, aiRoundPlay);
			if (playerPower == aiPower)
			{
				Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackTie(playerRoundPlay.Team, playerKeyPlayCharacter);
				Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackTie(aiRoundPlay.Team, aiKeyPlayCharacter);
				return null;
			}
			RimbalRoundPlayResult result = new RimbalRoundPlayResult();
			if (playerPower > aiPower)
			{
				result.Winner = playerRoundPlay;
				result.WinnerPower = playerPower;
				result.Beaten = aiRoundPlay;
				result.BeatenPower = aiPower;
			}
			else
			{
				result.Winner = aiRoundPlay;
				result.WinnerPower = aiPower;
				result.Beaten = playerRoundPlay;
				result.BeatenPower = playerPower;
			}
			if (result.Beaten.KeyPlay != null)
			{
				Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackFailPlay(result.Beaten.KeyPlayCharacter, result.Beaten.Team,
					result.Beaten.KeyPlay.PlayType, result.Beaten.KeyPlayTarget, result.Beaten.KeyPlaySpell);
			}
			return result;
		}
		/// <summary>
		/// Compares team plays by team power; a side without a team play has power 0. A tie counts
		/// only when the player has a team play. If the player has none, the AI side is made the
		/// winner whatever the powers, and no fail feedback is sent.
		/// </summary>
		private RimbalRoundPlayResult ResolveTeamPlay(RimbalRoundPlay playerRoundPlay, RimbalRoundPlay aiRoundPlay)
		{
			int playerPower = GetTeamPlayPower(playerRoundPlay);
			int aiPower = GetTeamPlayPower(aiRoundPlay);
			bool playerTeamPlayNull = playerRoundPlay.TeamPlay == null ? true : false;
			if (!playerTeamPlayNull && playerPower == aiPower)
			{
				Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackTie(playerRoundPlay.Team, null);
				Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackTie(aiRoundPlay.Team, null);
				return null;
			}

			RimbalRoundPlayResult result = new RimbalRoundPlayResult();
			if (!playerTeamPlayNull && playerPower > aiPower)
			{
				result.Winner = playerRoundPlay;
				result.WinnerPower = playerPower;
				result.Beaten = aiRoundPlay;
				result.BeatenPower = aiPower;
			}
			else
			{
				result.Winner = aiRoundPlay;
				result.WinnerPower = aiPower;
				result.Beaten = playerRoundPlay;
				result.BeatenPower = playerPower;
			}

			if (!playerTeamPlayNull)
			{
				Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackFailPlay(null, result.Beaten.Team,
					result.Beaten.TeamPlay.PlayType, result.Beaten.TeamPlayTarget, result.Beaten.TeamPlaySpell);
			}
			return result;
		}


		/// <summary>
		/// Decides a match between two non-player teams from a roll over team Fitness and Rimbal
		/// skill level: the higher value wins and equal values draw. Bonuses and memories are
		/// applied, but the timer, scores and stored teams are left untouched.
		/// </summary>
		private RimbalGameResult AutoGame(RimbalTeam team1, RimbalTeam team2)
		{
			double team1Value = Repository.Game.RollSystem.Power(team1.GetAttributeValue(AttributeType.Fitness), team1.GetRimbalSkillLevel());
			double team2Value = Repository.Game.RollSystem.Power(team2.GetAttributeValue(AttributeType.Fitness), team2.GetRimbalSkillLevel());
			RimbalGameResult result = new RimbalGameResult();
			if (team1Value > team2Value)
			{
				result.Result = RimbalResult.Victory;
				result.Winner = team1;
				this.ApplayBounusesOnEnd(team1, team2, false);
			}
			else if (team1Value < team2Value)
			{
				result.Result = RimbalResult.Victory;
				result.Winner = team2;
				this.ApplayBounusesOnEnd(team2, team1, false);
			}
			else
			{
				result.Result = RimbalResult.Draw;
				this.ApplayBounusesOnEnd(team1, team2, true);
			}
			return result;
		}
		/// <summary>
		/// Advances the clock after a round. Personal fouls are rolled first, and fatigue hits both
		/// teams when the pre-advance time is past order 5 at round 1. After the time moves,
		/// possession is set by the new order. Before order 6 the opening possessor holds the ball
		/// in rounds 1 to 3 and the other team after that. Order 6 makes the ball neutral at round
		/// 1. Orders 7 to 11 reverse the order of the first phase, and from order 12 the ball is
		/// neutral at round 1. Round 1 of each phase also puts the ball back at Isle.
		/// </summary>
		private void NextTime(Telmero.DateAndTime.RimbalTime time, RimbalRoundResult increaseType)
		{
			this.PersonalFoulTeam(this._playerTeam, this._aiTeam);

			if (time.Order > 5 && time.Round == 1)
			{
				this._playerTeam.Fatigue();
				this._aiTeam.Fatigue();
			}

			this._aiTeam.EndRound();
			this._playerTeam.EndRound();

			// NextOrder results move to the next order and also end the order for both teams;
			// NextRound results only step the time.
			if (increaseType == RimbalRoundResult.NextRound)
			{
				time.Increase();
			}
			else
			{
				time.IncreaseOrder();
				this._aiTeam.EndOrder();
				this._playerTeam.EndOrder();
			}

			if (time.Order < 6)
			{
				if (time.Round == 1)
				{
					this.ResetBallPosition();
				}

				this._ballPossession.PossessionType = RimbalPossessionType.Team;
				if (time.Round <= 3)
				{
					this._ballPossession.Team = this._throwInTeam;
				}
				else
				{
					this._ballPossession.Team = this._unthrowInTeam;
				}
			}
			else if (time.Order == 6)
			{
				if (time.Round == 1)
				{
					this._ballPossession.PossessionType = RimbalPossessionType.Neutral;
					this.ResetBallPosition();
				}
			}
			else if (time.Order > 6 && time.Order < 12)
			{
				if (time.Round == 1)
				{
					this.ResetBallPosition();
				}

				this._ballPossession.PossessionType = RimbalPossessionType.Team;
				if (time.Round <= 3)
				{
					this._ballPossession.Team = this._unthrowInTeam;
				}
				else
				{
					this._ballPossession.Team = this._throwInTeam;
				}
			}
			else
			{
				if (time.Round == 1)
				{
					this.ResetBallPosition();

					this._ballPossession.PossessionType = RimbalPossessionType.Neutral;
				}
			}
		}
		/// <summary>
		/// Rolls two independent personal fouls with _foulPercent as the chance, for example a 4%
		/// chance each when it is 4. The first penalizes a random team2 player and, with a 66%
		/// chance, injures a random team1 player using that team2 player; the second does the same
		/// with the teams swapped. All four players are drawn before any roll, so draws happen even
		/// when no foul occurs.
		/// </summary>
		private void PersonalFoulTeam(RimbalTeam team1, RimbalTeam team2)
		{
			Character player1 = (Character)(RootDB.GetRandomObject(team1.FieldPlayers));
			Character player2 = (Character)(RootDB.GetRandomObject(team2.FieldPlayers));
			Character player3 = (Character)(RootDB.GetRandomObject(team2.FieldPlayers));
			Character player4 = (Character)(RootDB.GetRandomObject(team1.FieldPlayers));
			if (ChanceGenerator.ChanceLessOrEqualRealized(this._foulPercent))
			{
				team2.PenaltyPlayer(player2);
				if (ChanceGenerator.ChanceLessOrEqualRealized(66))
				{
					team1.InjureCharacter(player1, player2);
				}
			}
			if (ChanceGenerator.ChanceLessOrEqualRealized(this._foulPercent))
			{
				team1.PenaltyPlayer(player4);
				if (ChanceGenerator.ChanceLessOrEqualRealized(66))
				{
					team2.InjureCharacter(player3, player4);
				}
			}
		}
		/// <summary>
		/// The first argument is the loser. Both teams get bonuses, win feedback is reported from
		/// the side that is not the loser when compared with PlayerTeam, the timer is restored, and
		/// a Victory for winnerTeam is returned.
		/// </summary>
		private RimbalGameResult EndGame(RimbalTeam forfeitureTeam, RimbalTeam winnerTeam)
		{
			this.ApplayBounusesOnEnd(winnerTeam, forfeitureTeam, false);
			if (forfeitureTeam == this.PlayerTeam)
			{
				Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackWin(this.AITeam, this.AITeamScore, this.PlayerTeamScore);
			}
			else
			{
				Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackWin(this.PlayerTeam, this.PlayerTeamScore, this.AITeamScore);
			}

			this.End();
			return new RimbalGameResult(winnerTeam, RimbalResult.Victory);
		}
		/// <summary>
		/// Equal scores before order 14 return NextRound: the match goes on into the next order.
		/// </summary>
		private RimbalGameResult EndGame()
		{
			// Order 14 is the last chance to break a tie, so equal scores there become a draw with
			// bonuses for both teams. Otherwise the higher score wins.
			if (Time.Order == 14 && this.PlayerTeamScore == this.AITeamScore)
			{
				this.ApplayBounusesOnEnd(this._playerTeam, this._aiTeam, true);
				this.End();
				return new RimbalGameResult(null, RimbalResult.Draw);
			}
			else if (this.PlayerTeamScore == this.AITeamScore)
			{
				return new RimbalGameResult(null, RimbalResult.NextRound);
			}
			else if (this.PlayerTeamScore > this.AITeamScore)
			{
				this.ApplayBounusesOnEnd(this._playerTeam, this._aiTeam, false);
				Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackWin(this._playerTeam, this.PlayerTeamScore, this.AITeamScore);
				this.End();
				return new RimbalGameResult(this._playerTeam, RimbalResult.Victory);
			}
			else
			{
				this.ApplayBounusesOnEnd(this._aiTeam, this._playerTeam, false);
				Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo().SetFeedbackWin(this._aiTeam, this.AITeamScore, this.PlayerTeamScore);
				this.End();
				return new RimbalGameResult(this._aiTeam, RimbalResult.Victory);
			}
		}
		/// <summary>
		/// When a Rimbal skill exists, each team gets its own draw of two random child skills,
		/// raised by one level for every field player. Both teams then receive a memory, with the
		/// real winner passed each time so the memory can tell a win from a loss.
		/// </summary>
		private void ApplayBounusesOnEnd(RimbalTeam winner, RimbalTeam beaten, bool draw)
		{
			List<PersistEntity> randomSubSkills = null;

			if (Repository.Game.RimbalSystem.RimbalSkill != null)
			{
				randomSubSkills = RootDB.GetRandomObjects(Repository.Game.RimbalSystem.RimbalSkill.ChildSkills, 2);
				this.ApplayBonusesToTeam(winner, randomSubSkills, draw);

				randomSubSkills = RootDB.GetRandomObjects(Repository.Game.RimbalSystem.RimbalSkill.ChildSkills, 2);
				this.ApplayBonusesToTeam(beaten, randomSubSkills, draw);
			}

			this.AddMemory(winner, beaten, winner, draw);
			this.AddMemory(beaten, winner, winner, draw);
		}
		/// <summary>
		/// Gives the memory to the field players of the team in the first parameter, chosen from
		/// its own college, the opposing college and the winning college (null for a draw). Nothing
		/// happens when no matching memory exists.
		/// </summary>
		private void AddMemory(RimbalTeam winner, RimbalTeam beaten, RimbalTeam winnerTeam, bool draw)
		{
			Memory memory = this.GetMemory(winner.College, beaten.College, draw == true ? null : winnerTeam.College);
			if (memory != null)
			{
				// Each memory is added with a new permanent duration condition, so it does not
				// expire.
				foreach (Character item in winner.GetFieldPlayers(true))
				{
					Repository.Game.StatisticSystem.GetEntityStatistic(item).
						AddValue(StatisticKey.Memories, Repository.Game.RootDB.CreateAndSaveObject<PermanentDurationCondition>(), memory);
				}
			}
		}
		private void ApplayBonusesToTeam(RimbalTeam team, List<PersistEntity> randomSubSkills, bool draw)
		{
			ActorSkill actorSkill;
			// A player who already has the skill gains one level; one who does not gets it at
			// level 1. Both are applied through DeusExMachina as the source.
			foreach (Character item in team.GetFieldPlayers(true))
			{
				if (randomSubSkills != null && randomSubSkills.Count > 0)
				{
					foreach (Skill skill in randomSubSkills)
					{
						actorSkill = Repository.Game.SkillSystem.GetActorSkill(item, skill);
						if (actorSkill != null)
							Repository.Game.SkillSystem.ExpandLevel(Repository.Game.SystemObjects.DeusExMachina, actorSkill, 1, null);
						else
							Repository.Game.SkillSystem.AddSkill(Repository.Game.SystemObjects.DeusExMachina, item, skill, 1, null);
					}
				}
			}
		}
		/// <summary>
		/// Tries each college in turn; GetMemoryName returns empty unless firstCollege has that
		/// college's name, so the first matching college fixes the name. For example, Durand
		/// beating Aranaz gives the Durand team DurandAranazVictory and the Aranaz team
		/// AranazDurandDefeat. Hedi has no rival, so it always gets a General name. A college
		/// matching none of these names gets no memory.
		/// </summary>
		private Memory GetMemory(College firstCollege, College secondCollege, College winner)
		{
			if (firstCollege == null || secondCollege == null)
				return null;

			string memoryName = string.Empty;
			memoryName = GetMemoryName(firstCollege, secondCollege, winner,
				"Aranaz", "Durand", AranazDurandDraw, AranazDurandVictory, AranazDurandDefeat,
				AranazGeneralDraw, AranazGeneralVictory, AranazGeneralDefeat);
			if (string.IsNullOrEmpty(memoryName))
			{
				memoryName = GetMemoryName(firstCollege, secondCollege, winner,
					"Durand", "Aranaz", DurandAranazDraw, DurandAranazVictory, DurandAranazDefeat,
					DurandGeneralDraw, DurandGeneralVictory, DurandGeneralDefeat);
			}
			if (string.IsNullOrEmpty(memoryName))
			{
				memoryName = GetMemoryName(firstCollege, secondCollege, winner,
					"Avila", "Godina", AvilaGodinaDraw, AvilaGodinaVictory, AvilaGodinaDefeat,
					AvilaGeneralDraw, AvilaGeneralVictory, AvilaGeneralDefeat);
			}
			if (string.IsNullOrEmpty(memoryName))
			{
				memoryName = GetMemoryName(firstCollege, secondCollege, winner,
					"Godina", "Avila", GodinaAvilaDraw, GodinaAvilaVictory, GodinaAvilaDefeat,
					GodinaGeneralDraw, GodinaGeneralVictory, GodinaGeneralDefeat);
			}
			if (string.IsNullOrEmpty(memoryName))
			{
				memoryName = GetMemoryName(firstCollege, secondCollege, winner,
					"Morvidus", "Vernin", MorvidusVerninDraw, MorvidusVerninVictory, MorvidusVerninDefeat,
					MorvidusGeneralDraw, MorvidusGeneralVictory, MorvidusGeneralDefeat);
			}
			if (string.IsNullOrEmpty(memoryName))
			{
				memoryName = GetMemoryName(firstCollege, secondCollege, winner,
					"Vernin", "Morvidus", VerninMorvidusDraw, VerninMorvidusVictory, VerninMorvidusDefeat,
					VerninGeneralDraw, VerninGeneralVictory, VerninGeneralDefeat);
			}
			if (string.IsNullOrEmpty(memoryName))
			{
				memoryName = GetMemoryName(firstCollege, secondCollege, winner,
					"Hedi", string.Empty, string.Empty, string.Empty, string.Empty,
					HediGeneralDraw, HediGeneralVictory, HediGeneralDefeat);
			}
			return GetMemory(memoryName);
		}
		/// <summary>
		/// Returns empty when firstCollege does not have firstCollegeName. If secondCollege has the
		/// named rival's name, a special name is used, otherwise a general one. A null winner means
		/// a draw, and a winner that is not firstCollege means a defeat.
		/// </summary>
		private string GetMemoryName(College firstCollege, College secondCollege, College winner, 
			string firstCollegeName, string secondCollegeName,
			string specialDraw, string specialVictory, string specialDefeat, 
			string generalDraw, string generalVictory, string generalDefeat )
		{
			string memoryName;
			if (firstCollege.Name == firstCollegeName)
			{
				// The empty check keeps a college with an empty name from matching the empty rival
				// name passed for Hedi.
				if (!string.IsNullOrEmpty(secondCollege.Name) && secondCollege.Name == secondCollegeName)
				{
					if (winner == null)
					{
						memoryName = specialDraw;
					}
					else if (winner == firstCollege)
					{
						memoryName = specialVictory;
					}
					else
					{
						memoryName = specialDefeat;
					}
				}
				else
				{
					if (winner == null)
					{
						memoryName = generalDraw;
					}
					else if (winner == firstCollege)
					{
						memoryName = generalVictory;
					}
					else
					{
						memoryName = generalDefeat;
					}
				}
				return memoryName;
			}
			return string.Empty;
		}
		/// <summary>
		/// Finds the first Memory in the root database with this exact name; null for an empty name
		/// or when none exists.
		/// </summary>
		private Memory GetMemory(string memoryName)
		{
			if (!string.IsNullOrEmpty(memoryName))
			{
				List<Memory> memories = Repository.Game.RootDB.GetList<Memory>(delegate(PersistEntity entity)
				{
					return ((Memory)entity).Name == memoryName;
				});

				if (memories.Count > 0)
				{
					return memories[0];
				}
			}
			return null;
		}
		/// <summary>
		/// Play types that RimbalSystem does not provide are skipped, so the list can be shorter
		/// than the checks in the caller suggest.
		/// </summary>
		private void AddTeamPlay(List<RimbalTeamPlay> result, RimbalTeamPlayType playType)
		{
			RimbalTeamPlay play = Repository.Game.RimbalSystem.GetTeamPlay(playType);
			if (play != null)
			{
				result.Add(play);
			}
		}
		/// <summary>
		/// Only Check, Fatigue and Strike need a target. A target the side already chose is kept,
		/// and a missing one becomes a random field player of the opposing team.
		/// </summary>
		private void ResolveTargets(RimbalRoundPlay roundPlay, RimbalTeam oppositeTeam)
		{
			if (roundPlay.TeamPlay != null)
			{
				if (roundPlay.TeamPlay.PlayType == RimbalTeamPlayType.Check ||
					roundPlay.TeamPlay.PlayType == RimbalTeamPlayType.Fatigue ||
						roundPlay.TeamPlay.PlayType == RimbalTeamPlayType.Strike)
				{
					if (roundPlay.TeamPlayTarget == null)
					{
						roundPlay.TeamPlayTarget = (Character)RootDB.GetRandomObject(oppositeTeam.FieldPlayers);
					}
				}
			}

			if (roundPlay.KeyPlay != null)
			{
				if (roundPlay.KeyPlay.PlayType == RimbalTeamPlayType.Check ||
					roundPlay.KeyPlay.PlayType == RimbalTeamPlayType.Fatigue ||
						roundPlay.KeyPlay.PlayType == RimbalTeamPlayType.Strike)
				{
					if (roundPlay.KeyPlayTarget == null)
					{
						roundPlay.KeyPlayTarget = (Character)RootDB.GetRandomObject(oppositeTeam.FieldPlayers);
					}
				}
			}
		}
		/// <summary>
		/// Power comes from the character's Fitness statistic and its skill level in the subskill
		/// for its key play; without a key play the skill level is 0.
		/// </summary>
		private int GetCharacterPower(Character playerCharacter, RimbalRoundPlay playerRoundPlay)
		{
			int skillLevel = 0;
			if (playerRoundPlay.KeyPlay != null)
			{
				skillLevel = Repository.Game.SkillSystem.GetActorSkillLevel(playerCharacter, this.GetSubskill(playerCharacter, playerRoundPlay.KeyPlay.PlayType));
			}
			int strength = Repository.Game.StatisticSystem.GetEntityValue(playerCharacter, StatisticKey.Fitness);
			return Repository.Game.RollSystem.Power(strength, skillLevel);
		}
		/// <summary>
		/// The team is updated before its attribute and skill are read, so the values reflect
		/// current membership. A side with no team play has power 0.
		/// </summary>
		private int GetTeamPlayPower(RimbalRoundPlay teamRoundPlay)
		{
			teamRoundPlay.UpdateTeam();
			if (teamRoundPlay.TeamPlay != null)
			{
				int skillLevel = teamRoundPlay.Team.GetSkillLevel(this.GetSubskill(teamRoundPlay.Team, teamRoundPlay.TeamPlay.PlayType));
				int strength = teamRoundPlay.Team.GetAttributeValue(AttributeType.Fitness);
				return Repository.Game.RollSystem.Power(strength, skillLevel);
			}
			return 0;
		}
		private void ResetBallPosition()
		{
			this._ballPosition = RimbalBallPosition.Isle;
		}
		/// <summary>
		/// The captains' Fitness and Rimbal skill powers are compared; the higher one gives its
		/// team the ball, and equal powers are settled by a 50% chance.
		/// </summary>
		private RimbalTeam GetInitialPossessionTeam(RimbalTeam team1, RimbalTeam team2)
		{
			int initialPower1 = Repository.Game.RollSystem.Power(team1.Captain, Repository.Game.RimbalSystem.GetRimbalSkill(team1.Captain), AttributeType.Fitness);
			int initialPower2 = Repository.Game.RollSystem.Power(team2.Captain, Repository.Game.RimbalSystem.GetRimbalSkill(team2.Captain), AttributeType.Fitness);
			if (initialPower1 > initialPower2)
			{
				return team1;
			}
			else if (initialPower2 > initialPower1)
			{
				return team2;
			}
			else if (ChanceGenerator.ChanceLessRealized(50))
			{
				return team1;
			}
			else
			{
				return team2;
			}
		}
	}
}
