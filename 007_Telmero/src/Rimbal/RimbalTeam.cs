/*
 * Rimbal team state for a match: who is on the field, in reserve, penalized, injured or marked
 * red, plus per-player fatigue counters. Initialize fills the field from the captain and players
 * and seeds fatigue thresholds, so it must run before Fatigue. The substitution methods then move
 * players between lists, always refilling the field from the front of Reserved. Team statistics
 * are averages or unions over the field players minus the current key player, which EndRound
 * clears. The lists, key player and fatigue maps are persisted, but Attitude and Red are not.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ContentModel;
using Telmero.Statistic;
using Telmero.Storage;

namespace Telmero.Rimbal
{
    using static Telmero.Storage.Repository;
	[Serializable]
	public class RimbalTeam : Player
	{
		public string Attitude = String.Empty;
		public Character Captain;
		public List<Character> Players = new List<Character>();
		public List<Character> Reserved = new List<Character>();
		public List<Character> Penalted = new List<Character>();
		public List<Character> Injured = new List<Character>();
		public List<Character> Red = new List<Character>();
		private List<Character> _fieldPlayers = new List<Character>();
		private Character _keyPlayer;
		/// <summary>
		/// Per-player value extractor used by GetAverageValue. The object argument carries whatever
		/// the caller needs, such as an attribute type or a skill.
		/// </summary>
		private delegate int GetValue(Character character, object parameter);
		/// <summary>
		/// Fatigue threshold per player, taken from the Fitness statistic in Initialize.
		/// </summary>
		private Dictionary<Character, int> _fatigueLevels = new Dictionary<Character, int>();
		/// <summary>
		/// Fatigue counter per player, starting at 0 and raised by Fatigue. The player tires once
		/// the counter exceeds the threshold.
		/// </summary>
		private Dictionary<Character, int> _fatigueCurrectLevels = new Dictionary<Character, int>();

		public List<Character> FieldPlayers
		{
			get { return _fieldPlayers; }
		}

		/// <summary>
		/// Captain first, then each player from Players, Reserved, Penalted and Injured who is not
		/// already in the list. Red is not included.
		/// </summary>
		public List<Character> TeamPlayers
		{
			get
			{
				List<Character> result = new List<Character>();
				result.Add(Captain);
				AddList(result, Players);
				AddList(result, Reserved);
				AddList(result, Penalted);
				AddList(result, Injured);

				return result;
			}
		}

		public List<Character> FieldPlayersWithoutKeyPlayer
		{
			get
			{
				List<Character> result = new List<Character>(this.FieldPlayers);
				result.Remove(_keyPlayer);
				return result;
			}
		}

		/// <summary>
		/// Field order must mirror LoadFromStream. The two fatigue maps are read into the existing
		/// dictionaries rather than assigned new ones.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteString(this.DisplayName, stream);
			PersistEntitySerializer.WritePersistEntity(this.College, stream);
			PersistEntitySerializer.WritePersistEntity(this.Captain, stream);
			PersistEntitySerializer.WritePersistEntityList(this.Players, stream);
			PersistEntitySerializer.WritePersistEntityList(this.Reserved, stream);
			PersistEntitySerializer.WritePersistEntityList(this.Penalted, stream);
			PersistEntitySerializer.WritePersistEntityList(this.Injured, stream);
			PersistEntitySerializer.WritePersistEntityList(this._fieldPlayers, stream);
			PersistEntitySerializer.WritePersistEntity(this._keyPlayer, stream);
			PersistEntitySerializer.WriteDictionary(this._fatigueLevels, stream);
			PersistEntitySerializer.WriteDictionary(this._fatigueCurrectLevels, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			this.DisplayName = PersistEntitySerializer.ReadString(stream);
			this.College = PersistEntitySerializer.ReadPersistEntity<College>(stream);
			this.Captain = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
			this.Players = PersistEntitySerializer.ReadPersistEntityList<Character>(stream);
			this.Reserved = PersistEntitySerializer.ReadPersistEntityList<Character>(stream);
			this.Penalted = PersistEntitySerializer.ReadPersistEntityList<Character>(stream);
			this.Injured = PersistEntitySerializer.ReadPersistEntityList<Character>(stream);
			this._fieldPlayers = PersistEntitySerializer.ReadPersistEntityList<Character>(stream);
			this._keyPlayer = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
			PersistEntitySerializer.ReadDictionary(this._fatigueLevels, stream);
			PersistEntitySerializer.ReadDictionary(this._fatigueCurrectLevels, stream);
		}

		public void Initialize()
		{
			this._fieldPlayers.Add(this.Captain);
			this._fieldPlayers.AddRange(this.Players);

			// Reserves are included so that a substitute brought on later already has fatigue
			// entries. Fatigue indexes both maps directly, so a player missing from them would
			// throw KeyNotFoundException.
			foreach (Character character in this.GetFieldPlayers(true))
			{
				_fatigueLevels[character] = Game.StatisticSystem.GetEntityValue(character, StatisticKey.Fitness);
				_fatigueCurrectLevels[character] = 0;
			}
		}

		public override int GetAttributeValue(AttributeType type)
		{
			return this.GetAverageValue(delegate(Character player, object attrType)
			{
				EntityStatistic playerStat = Game.StatisticSystem.GetEntityStatistic(player);
				return playerStat.GetValue(StatisticKeyHelper.GetAttributeStatisticKey((AttributeType)attrType));
			}, type);
		}

		public int GetRimbalSkillLevel()
		{
			return this.GetAverageValue(delegate(Character player, object attrType)
			{ 
				return Game.SkillSystem.GetActorSkillLevel(Game.RimbalSystem.GetRimbalSkill(player)); 
			}, null);

		}

		public int GetSkillLevel(Skill teamSkill)
		{
			return this.GetAverageValue(delegate(Character player, object skill)
			{ 
				return Game.SkillSystem.GetActorSkillLevel(player, (Skill) skill); 
			}, teamSkill);
		}

		/// <summary>
		/// Union of the skills held at level 0 or higher by any team-stat player, without
		/// duplicates, in first-seen order.
		/// </summary>
		public List<Skill> GetSkillList()
		{
			List<Skill> skills = new List<Skill>();
			List<Character> fieldPlayers = this.GetFieldPlayersForTeamStat();
			foreach (Character player in fieldPlayers)
			{
				List<ActorSkill> actorSkills = Game.SkillSystem.GetActorSkills(player);
				foreach (ActorSkill actorSkill in actorSkills)
				{
					if (!skills.Contains(actorSkill.Skill)
						&& Game.SkillSystem.GetActorSkillLevel(actorSkill) >= 0)
					{
						skills.Add(actorSkill.Skill);
					}
				}
			}
			return skills;
		}

		/// <summary>
		/// A spell is listed only if every team-stat player holds it at Full information level.
		/// Each candidate that one player knows fully is checked against all the others, and any
		/// miss drops it.
		/// </summary>
		public List<Spell> GetSpellList()
        {
			List<Spell> spells = new List<Spell>();
			List<Character> fieldPlayers = this.GetFieldPlayersForTeamStat();
			foreach (Character player in fieldPlayers)
			{
				List<PersistEntity> actorSpells = Game.CharacterSystem.GetValues(player, StatisticKey.Spells);
				foreach (Spell actorSpell in actorSpells)
				{
					if (!spells.Contains(actorSpell) 
						&& Game.InformationSystem.GetInformationLevel(player, actorSpell) == Objects.InformationLevel.Full)
					{
						Boolean fullKnowledge = true;
						foreach (Character fieldPlayer in fieldPlayers)
						{
							if(fieldPlayer != player)
							{
								List<PersistEntity> fieldPlayerSpells = Game.CharacterSystem.GetValues(fieldPlayer, StatisticKey.Spells);
								if (!fieldPlayerSpells.Contains(actorSpell)
									|| Game.InformationSystem.GetInformationLevel(fieldPlayer, actorSpell) != Objects.InformationLevel.Full)
								{
									fullKnowledge = false;
									break;
								}
							}
						}
						if (fullKnowledge)
						{
							spells.Add(actorSpell);
						}
					}
				}
			}
			return spells;
        }

		public void SetKeyPlayer(Character player)
		{
			_keyPlayer = player;
		}

		/// <summary>
		/// The penalized player leaves the field and the first reserve, if any, takes the place;
		/// with no reserves the field shrinks by one.
		/// </summary>
		public void PenaltyPlayer(Character player)
		{
			this.Penalted.Add(player);
			this._fieldPlayers.Remove(player);
			if (this.Reserved.Count > 0)
			{
				this._fieldPlayers.Add(this.Reserved[0]);
				this.Reserved.RemoveAt(0);
			}
		}

		/// <summary>
		/// The benched player joins the end of Reserved before the swap, so a substitute comes on
		/// only if someone else was already waiting. For example, Reserved [A] plus benched B
		/// becomes [A, B]; A goes on and [B] remains.
		/// </summary>
		public void ReservePlayer(Character player)
		{
			this.Reserved.Add(player);
			this._fieldPlayers.Remove(player);
			if (this.Reserved.Count > 1)
			{
				this._fieldPlayers.Add(this.Reserved[0]);
				this.Reserved.RemoveAt(0);
			}
		}

		/// <summary>
		/// Applies only to field players. Each is marked Red once and loses strength points of
		/// VitalityLevel. At 0 or below the player moves to Injured and the first reserve comes on;
		/// an injured captain hands the captaincy to the first field player.
		/// </summary>
		public void InjureCharacter(Character teamCharacter, int strength)
		{
			if (this.FieldPlayers.Contains(teamCharacter))
			{
				if (!this.Red.Contains(teamCharacter))
				{
					this.Red.Add(teamCharacter);
				}
				EntityStatistic playerStat = Game.StatisticSystem.GetEntityStatistic(teamCharacter);
				playerStat.ChangeValue(StatisticKey.VitalityLevel, RimbalExistenceCondition.Create(Game.RimbalSystem.CurrentGame), -strength);
				int vitalityLevel = Game.StatisticSystem.GetEntityValue(teamCharacter, StatisticKey.VitalityLevel);
				if (vitalityLevel <= 0)
				{
					this._fieldPlayers.Remove(teamCharacter);
					this.Injured.Add(teamCharacter);
					if (this.Reserved.Count > 0)
					{
						this._fieldPlayers.Add(this.Reserved[0]);
						this.Reserved.RemoveAt(0);
					}

					if (this.Captain == teamCharacter)
					{
						// At least one field player must remain here, otherwise indexing element 0
						// throws.
						this.Captain = this._fieldPlayers[0];
					}
				}
			}
		}

		public void InjureCharacter(Character teamCharacter, Character opponent)
		{
			int injurePower = Game.StatisticSystem.GetEntityValue(opponent, StatisticKey.Strength);
			this.InjureCharacter(teamCharacter, injurePower);
		}

		/// <summary>
		/// Penalized players return to the end of Reserved, then reserves fill the field up to 6.
		/// With 4 on the field, Penalted [P] and Reserved [R], R and then P go on.
		/// </summary>
		public void EndOrder()
		{
			while (Penalted.Count > 0)
			{
				Reserved.Add(Penalted[0]);
				Penalted.RemoveAt(0);
			}
			while (FieldPlayers.Count < 6 && Reserved.Count > 0)
			{
				FieldPlayers.Add(Reserved[0]);
				Reserved.RemoveAt(0);
			}
		}

		public void EndRound()
		{
			_keyPlayer = null;
		}

		/// <summary>
		/// Each call adds 1 to every field player's counter; reserves are not counted. With a
		/// Fitness threshold of 3, the first three calls do nothing, and the fourth and every later
		/// call fatigues the player.
		/// </summary>
		public void Fatigue()
		{
			foreach (Character fieldPlayer in this.GetFieldPlayers(false))
			{
				this._fatigueCurrectLevels[fieldPlayer] = this._fatigueCurrectLevels[fieldPlayer] + 1;
				if (this._fatigueCurrectLevels[fieldPlayer] > this._fatigueLevels[fieldPlayer])
				{
					FatigueCharacter(fieldPlayer);
				}
			}
		}

		public List<Character> GetFieldPlayers(bool includeReserved)
		{
			List<Character> result = new List<Character>();
			result.AddRange(this._fieldPlayers);
			if (includeReserved)
			{
				result.AddRange(this.Reserved);
			}

			return result;
		}

		/// <summary>
		/// Lowers either a random attribute by 1 or a random child skill of the player's Rimbal
		/// skill by one level. ChanceGenerator, called with 25, chooses the branch. Both changes
		/// are tied to the current game's existence condition.
		/// </summary>
		public void FatigueCharacter(Character character)
		{
			if (ChanceGenerator.ChanceLessOrEqualRealized(25))
			{
				EntityStatistic playerStat = Game.StatisticSystem.GetEntityStatistic(character);
				AttributeType randomAttributeType = GetRandomAttributeType();
				playerStat.ChangeValue(StatisticKeyHelper.GetAttributeStatisticKey(randomAttributeType), RimbalExistenceCondition.Create(Game.RimbalSystem.CurrentGame), -1);
			}
			else
			{
				ActorSkill subSkill = GetRandomSubSkill(Game.RimbalSystem.GetRimbalSkill(character));
				Game.SkillSystem.IncreaseLevel(character, subSkill, -1, RimbalExistenceCondition.Create(Game.RimbalSystem.CurrentGame), null);
			}
		}

		private void AddList(List<Character> result, List<Character> additionalList)
		{	
			foreach (Character character in additionalList)
			{
				if (!result.Contains(character))
				{
					result.Add(character);
				}
			}
		}

		private AttributeType GetRandomAttributeType()
		{
			Array attrTypes = Enum.GetValues(typeof(AttributeType));
			return (AttributeType)attrTypes.GetValue(RandomGenerator.Next(attrTypes.Length));
		}

		private ActorSkill GetRandomSubSkill(ActorSkill parentSkill)
		{
			return (ActorSkill)RootDB.GetRandomObject(Game.SkillSystem.GetChildActorSkills(parentSkill));
		}

		/// <summary>
		/// Sums the delegate's value over the field players minus the key player, then divides as
		/// doubles before MathHelper.Round; values 3, 4 and 4 give 11 / 3 ≈ 3.67. With no such
		/// players the quotient is 0.0 / 0.0, which is NaN.
		/// </summary>
		private int GetAverageValue(GetValue function, object parameter)
		{
			int result = 0;
			List<Character> fieldPlayers = this.GetFieldPlayersForTeamStat();
			foreach (Character player in fieldPlayers)
			{
				result += function(player, parameter);
			}

			return MathHelper.Round((double)result / (double)fieldPlayers.Count);
		}

		private List<Character> GetFieldPlayersForTeamStat()
		{
			List<Character> result = this.GetFieldPlayers(false);
			result.Remove(_keyPlayer);

			return result;
		}
	}
}
