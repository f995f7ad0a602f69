/*
 * Holds a saved duel between a challenger and a challenged character, each of whom may have a
 * second. Create makes the record with a default location and type, a combat time one day before
 * the current time, and the Wait state. The setup methods (seconds, location, hour and type) then
 * fill it in, and each returns a DuelStatus instead of throwing. SaveToStream and LoadFromStream
 * must keep the same field order. GetRoll, reached through the three power methods, turns the
 * duelists' skill power and their seconds' charm into a single signed score.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ContentModel;
using Storage;
using Telmero.Storage;
using Telmero.Common;
using Telmero.Common.Commands;
using Telmero.GameSystems;
using Telmero.Statistic;
using Telmero.DateAndTime;

namespace Telmero.CombatAndDuel
{
    [Serializable]
    public class Duel : PersistEntity
    {
        private Character _challenger;
        private Character _challenged;
		/// <summary>
		/// The second slots stay null until SetChallengerSecond or SetChallengedSecond accepts a
		/// candidate, and GetRoll counts a null second as zero charm.
		/// </summary>
		private Character _challengerSecond;
        private Character _challengedSecond;
        private DuelType _duelType;
        private Location _location;
        private GeneralTime _combatTime;
        private DuelState _combatState;

        /// <summary>
        /// These attendance flags are set only through AttendDuel or the property setters, and
        /// SaveToStream does not write them.
        /// </summary>
        private bool _challengerAttendance;
        private bool _challengedAttendance;
		private bool _challengerSecondAttendance;
        private bool _challengedSecondAttendance;

		public bool ChallengedSecondAttendance
		{
			get { return _challengedSecondAttendance; }
			set { _challengedSecondAttendance = value; }
		}
		public bool ChallengerSecondAttendance
		{
			get { return _challengerSecondAttendance; }
			set { _challengerSecondAttendance = value; }
		}

        public bool ChallengedAttendance
        {
            get { return _challengedAttendance; }
            set { _challengedAttendance = value; }
        }

        public bool ChallengerAttendance
        {
            get { return _challengerAttendance; }
            set { _challengerAttendance = value; }
        }

		public static Duel Create(Character challenger, Character challenged)
		{
			Duel duel = Repository.Game.RootDB.CreateAndSaveObject<Duel>();
			duel._challenger = challenger;
			duel._challenged = challenged;
			duel._location = Repository.Game.DuelSystem.DefaultDuelLocation;
			duel._duelType = DuelType.Create();
			// AddDays(-1) puts the starting combat time a day before the current time, so it is
			// already past until SetCombatHour assigns a new one.
			duel._combatTime = Repository.Game.DateAndTimeSystem.CurrentDateTime.AddDays(-1);
			duel._combatState = DuelState.Wait;
			return duel;
		}

        public Character Challenger
        {
            get { return _challenger; }
            set { _challenger = value; }
        }

        public Character Challenged
        {
            get { return _challenged; }
            set { _challenged = value; }
        }

        public Character ChallengerSecond
        {
            get { return _challengerSecond; }
            set { _challengerSecond = value; }
        }

        public Character ChallengedSecond
        {
            get { return _challengedSecond; }
            set { _challengedSecond = value; }
        }

		public DuelType DuelType
		{
			get { return _duelType; }
			set { _duelType = value; }
		}

		public GeneralTime CombatTime
		{
			get { return _combatTime; }
			set { _combatTime = value; }
        }

		public Location Location
		{
			get { return _location; }
			set { _location = value; }
        }

		public DuelState CombatState
		{
			get { return _combatState; }
			set { _combatState = value; }
        }

        /// <summary>
        /// The read order in LoadFromStream must match this write order field for field, or every
        /// later field is read wrongly. The state is written as one byte, so DuelState values must
        /// fit in 0 to 255.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WritePersistEntity(_challenger, stream);
            PersistEntitySerializer.WritePersistEntity(_challenged, stream);
			PersistEntitySerializer.WritePersistEntity(_challengerSecond, stream);
			PersistEntitySerializer.WritePersistEntity(_challengedSecond, stream);
			PersistEntitySerializer.WritePersistEntity(_duelType, stream);
			PersistEntitySerializer.WritePersistEntity(_location, stream);
			_combatTime.SaveToStream(stream);
			PersistEntitySerializer.WriteByte((byte)_combatState, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _challenger = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
            _challenged = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
			_challengerSecond = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
			_challengedSecond = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
			_duelType = PersistEntitySerializer.ReadPersistEntity<DuelType>(stream);
			_location = PersistEntitySerializer.ReadPersistEntity<Location>(stream);
			// A fresh GeneralTime is created because its LoadFromStream fills an existing instance
			// rather than returning one.
			_combatTime = new GeneralTime();
			_combatTime.LoadFromStream(stream);
			_combatState = (DuelState)PersistEntitySerializer.ReadByte(stream);
        }

		/// <summary>
		/// Checks both duelists and both seconds, and returns false for a null argument even when a
		/// second slot is null.
		/// </summary>
		public bool Contains(Character character)
		{
			if (character != null)
			{
				if (_challenger == character || _challenged == character || _challengerSecond == character || _challengedSecond == character)
					return true;
			}
			return false;
		}

        /// <summary>
        /// Only the two principals count here, not the seconds, and the power methods rely on this
        /// to return 0 for anyone else.
        /// </summary>
        public bool IsDuelist(Character character)
        {
            if (character != null)
            {
                if (_challenger == character || _challenged == character)
                    return true;
            }
            return false;
        }

		/// <summary>
		/// The first matching slot wins, so a character held in two slots only gets the earlier
		/// flag set. A character in no slot changes nothing.
		/// </summary>
		public void AttendDuel(Character character)
		{
			if (character == _challenger)
				_challengerAttendance = true;
			else if (character == _challenged)
                _challengedAttendance = true;
            else if (character == _challengerSecond)
				_challengerSecondAttendance = true;
			else if (character == _challengedSecond)
				_challengedSecondAttendance = true;
        }

        /// <summary>
        /// Returns null for seconds and for outsiders, since only the principals have rivals.
        /// </summary>
        public Character GetRival(Character character)
        {
            if (character == Challenger)
                return Challenged;
            else if (character == Challenged)
                return Challenger;
            return null;
        }

		/// <summary>
		/// A candidate is refused if it is the challenged duelist or the challenger's second. It
		/// must then pass IsValidSecond. If the candidate is the player and declines, the
		/// relationship with the challenged drops by one and nothing is stored. On success the new
		/// second gets information about the current location.
		/// </summary>
		public DuelStatus SetChallengedSecond(Character character)
		{
			if (_challenged == character || _challengerSecond == character)
				return DuelStatus.IsNotChallenged;
			if (IsValidSecond(_challenged, character))
			{
				if (character == Repository.Game.SystemObjects.Player && !GetConfirmationByPlayer(_challenged))
				{
					Repository.Game.RelationshipSystem.ExpandRelationshipLevel(_challenged, character, -1);
					return DuelStatus.Failure; 
				}
				_challengedSecond = character;
				Repository.Game.InformationSystem.SetInformationLevel(_challengedSecond, _location);
				return DuelStatus.Success;
			}
			return DuelStatus.NoFriendshipBetweenChallengedAndSecond;
		}

		/// <summary>
		/// Works like SetChallengedSecond but for the challenger's side, checking against the
		/// challenger and the challenged's second.
		/// </summary>
		public DuelStatus SetChallengerSecond(Character character)
		{
			if (_challenger == character || _challengedSecond == character)
				return DuelStatus.IsNotChallenger;
			if (IsValidSecond(_challenger, character))
			{
				if (character == Repository.Game.SystemObjects.Player && !GetConfirmationByPlayer(_challenger))
				{
					Repository.Game.RelationshipSystem.ExpandRelationshipLevel(_challenger, character, -1);
					return DuelStatus.Failure;
				}
				_challengerSecond = character;
				Repository.Game.InformationSystem.SetInformationLevel(_challengerSecond, _location);
				return DuelStatus.Success;
			}
			return DuelStatus.NoFriendshipBetweenChallengerAndSecond;
		}

		/// <summary>
		/// Sends ProposeDuel with a null sender and reads the answer back from the same parameter
		/// object. The cast assumes a handler has stored a bool under "ConfirmSecond" before
		/// SendCommand returns.
		/// </summary>
		private bool GetConfirmationByPlayer(Character character)
		{
			CommandParam commandParam = new CommandParam();
			commandParam.SetValue("DuelCharacter", character);
			Command command = new Command();
			command.CommandKey = CommandEnum.ProposeDuel;
			command.Param = commandParam;
			CommandDispatcher.Instance.SendCommand(null, command);
			return (bool)commandParam.GetValue("ConfirmSecond");
		}

		/// <summary>
		/// Information about the new location is pushed to all four slots, whether or not the
		/// seconds have been assigned.
		/// </summary>
		public DuelStatus SetLocation(Location location)
		{
			_location = location;
			Repository.Game.InformationSystem.SetInformationLevel(_challenger, _location);
			Repository.Game.InformationSystem.SetInformationLevel(_challenged, _location);
			Repository.Game.InformationSystem.SetInformationLevel(_challengerSecond, _location);
			Repository.Game.InformationSystem.SetInformationLevel(_challengedSecond, _location);
			return DuelStatus.Success;
		}

		/// <summary>
		/// Reads a two-step selection: this node picks the phase of day and its previous node picks
		/// the day offset. For example, DuelPhaseEvening after DuelWeek2 gives a date 14 days from
		/// now, in the Evening phase. Any Failure return leaves _combatTime as it was.
		/// </summary>
		public DuelStatus SetCombatHour(ISelectionTerminalNode terminalNode)
		{
			GeneralTime nowTime = Repository.Game.NowDateTime;
			PhaseAM phase = PhaseAM.Morning;
			int days = 0;
			switch (terminalNode.TerminalType)
			{
				case "DuelImmediate":
					// An immediate duel keeps the exact current time and needs no previous node.
					_combatTime = nowTime;
					return DuelStatus.Success;
				case "DuelRandomPhase":
					// The random draw is cast straight to PhaseAM, so the enum must have values
					// for every number Next(3) can return.
					phase = (PhaseAM)(byte)RandomGenerator.Next(3);
					break;
				case "DuelPhaseMorning":
					phase = PhaseAM.Morning;
					break;
				case "DuelPhaseAfternoon":
					phase = PhaseAM.Afternoon;
					break;
				case "DuelPhaseEvening":
					phase = PhaseAM.Evening;
					break;
				default:
					return DuelStatus.Failure;
			}
			ISelectionTerminalNode prevterminalNode = terminalNode.PreviousTerminalNode;
			if (prevterminalNode == null)
				return DuelStatus.Failure;
			switch (prevterminalNode.TerminalType)
			{
				case "DuelDayRandom":
					days = RandomGenerator.Next(7);
					break;
				case "DuelDay1":
					days = 1;
					break;
				case "DuelDay2":
					days = 2;
					break;
				case "DuelDay3":
					days = 3;
					break;
				case "DuelDay4":
					days = 4;
					break;
				case "DuelDay5":
					days = 5;
					break;
				case "DuelDay6":
					days = 6;
					break;
				case "DuelRandomWeek":
					// The random count is multiplied by 7, so this choice always gives a whole
					// number of weeks.
					days = RandomGenerator.Next(4) * 7;
					break;
				case "DuelWeek1":
					days = 7;
					break;
				case "DuelWeek2":
					days = 14;
					break;
				case "DuelWeek3":
					days = 21;
					break;
				case "DuelWeek4":
					days = 28;
					break;
				default:
					return DuelStatus.Failure;
			}
			GeneralTime newTime = nowTime.AddDays(days);
			// Only the year, date and chosen phase are kept, so the time of day from nowTime is
			// dropped.
			_combatTime = new GeneralTime(newTime.Year, newTime.Date, phase);
			return DuelStatus.Success;
        }

		/// <summary>
		/// Any exception from DuelType.Create is turned into ErrorToSetDuelType, and the previous
		/// duel type stays in place.
		/// </summary>
		public DuelStatus SetDuelType(ISelectionTerminalNode terminalNode)
		{
			try
			{
				_duelType = DuelType.Create(terminalNode);
			}
			catch
			{
                return DuelStatus.ErrorToSetDuelType;
			}
			return DuelStatus.Success;
		}

		/// <summary>
		/// A friend in the clique system qualifies at any relationship level, and a non-friend
		/// needs level 6 or more. For example, a non-friend at level 5 is refused.
		/// </summary>
		private bool IsValidSecond(Character duelist, Character second)
		{
			bool isFriend = Repository.Game.CliqueSystem.IsFriend(duelist, second);
			int relLevel = Repository.Game.RelationshipSystem.GetRelationshipLevel(duelist, second);
			if (isFriend || relLevel >= 6)
				return true;
			return false;
		}


		/// <summary>
		/// Sorts in ascending order of actor skill level, so after sorting the strongest skill is
		/// last in the list.
		/// </summary>
		[Serializable]
		private class ActorSkillLevelComparer : IComparer<ActorSkill>
		{
			#region IComparer<ActorSkill> Members

			public int Compare(ActorSkill x, ActorSkill y)
			{
				return Repository.Game.SkillSystem.GetActorSkillLevel(x).CompareTo(Repository.Game.SkillSystem.GetActorSkillLevel(y));
			}

			#endregion
		}

		/// <summary>
		/// Chooses what GetRoll subtracts: nothing, the opposing second's charm, or the opponent's
		/// full power.
		/// </summary>
		private enum DuelСonsequence
		{
			KeepSilent = 0,
			Redicule = 1,
			Triumph = 2
		}

		/// <summary>
		/// Seconds and outsiders get 0, which looks the same as a roll that came out even.
		/// </summary>
		public int GetNotRadiculePower(Character character, Skill[] skills)
		{
            if (IsDuelist(character) == false)
                return 0;
			return GetRoll(character, skills, DuelСonsequence.KeepSilent);
		}

		public int GetTriumphPower(Character character, Skill[] skills)
		{
            if (IsDuelist(character) == false)
                return 0;
			return GetRoll(character, skills, DuelСonsequence.Triumph);
		}

		public int GetRadiculePower(Character character, Skill[] skills)
		{
            if (IsDuelist(character) == false)
                return 0;
			return GetRoll(character, skills, DuelСonsequence.Redicule);
		}

		/// <summary>
		/// A character who is not the challenger is treated as the challenged, which is why the
		/// public callers check IsDuelist first. Offense is the duelist's power plus their second's
		/// charm. For example, with power 12, own second's charm 3 and the opposing second's charm
		/// 4, Redicule gives 15 - 4 = 11.
		/// </summary>
		private int GetRoll(Character character, Skill[] skills, DuelСonsequence consequence)
		{
			Character offensive = _challenger == character ? _challenger : _challenged;
			Character protective = _challenger != character ? _challenger : _challenged;
            Character offensiveSecond = _challenger == character ? _challengerSecond : _challengedSecond;
            Character protectiveSecond = _challenger != character ? _challengerSecond : _challengedSecond;
			RollSystem rs = Repository.Game.RollSystem;
			Skill offensiveSkill = DetermineBestSkill(offensive, skills);
			// The protective skill is worked out for every consequence, but only the Triumph case
			// uses it.
			Skill protectiveSkill = DetermineBestSkill(protective, skills);
			int offense = 0;
			int defense = 0;
            switch (consequence)
            {
                case DuelСonsequence.KeepSilent:
                    offense = rs.Power(offensive, offensiveSkill, AttributeType.DuelСapability) + (offensiveSecond == null ? 0 : GetCharm(offensiveSecond));
                    defense = 0;
                    break;
                case DuelСonsequence.Redicule:
                    offense = rs.Power(offensive, offensiveSkill, AttributeType.DuelСapability) + (offensiveSecond == null ? 0 : GetCharm(offensiveSecond));
                    defense = protectiveSecond == null ? 0 : GetCharm(protectiveSecond);
                    break;
                case DuelСonsequence.Triumph:
                    offense = rs.Power(offensive, offensiveSkill, AttributeType.DuelСapability) + (offensiveSecond == null ? 0 : GetCharm(offensiveSecond));
                    // In Triumph both sides are scored the same way, so a negative result means
                    // the opponent is stronger.
                    defense = rs.Power(protective, protectiveSkill, AttributeType.DuelСapability) + (protectiveSecond == null ? 0 : GetCharm(protectiveSecond));
                    break;
            }
			return offense - defense;
		}

		private int GetCharm(Character character)
		{
            return Repository.Game.CharacterSystem.GetValue(character, StatisticKey.Charm);
		}

		/// <summary>
		/// Returns null when no skills are given or the character has none of them, and that null
		/// is then passed on to RollSystem.Power.
		/// </summary>
		private Skill DetermineBestSkill(Character character, Skill[] skills)
		{
			if (skills == null || skills.Length == 0)
				return null;
			List<ActorSkill> actorSkills = new List<ActorSkill>();
			for (int i = 0; i < skills.Length; i++)
			{
                ActorSkill actorSkill = Repository.Game.SkillSystem.GetActorSkill(character, skills[i]);
                if (actorSkill != null)
                    actorSkills.Add(actorSkill);
            }
            if (actorSkills.Count == 0)
                return null;
            // List.Sort is not stable, so when two skills share the top level, which one is
            // returned is not fixed.
            actorSkills.Sort(new ActorSkillLevelComparer());
			return actorSkills[actorSkills.Count - 1].Skill;
		}
    }
}
