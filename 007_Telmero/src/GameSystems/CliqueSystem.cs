/*
 * Maintains the game's cliques and applies every rule for joining, leaving, sacrificing members
 * and splitting them, working through the systems reached via Repository.Game. AddFriendship picks
 * or creates a clique and hands each join to AddMember, which applies a relationship-based roll
 * malus, records membership and spreads clique abilities and mutual information levels.
 * RemoveMember, CleanoutObject and UpdateCliques shrink cliques and disband them when they become
 * too small. UpdateInfighting starts a two-faction fight when a member pair has a negative
 * relationship, moves one neutral member into a faction on each later call, and splits the clique
 * once no neutrals remain or the lowest relationship reaches -5. Shared state is _cliques, the
 * Patrol skill and each character's Clique field, and SaveToStream and LoadFromStream must keep
 * the same order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telmero.Common.Commands;
using Telmero.Feedback;
using Telmero.Roll;
using Telmero.Statistic;
using Telmero.Storage;
using ContentModel;
using Telmero.Objects;

namespace Telmero.GameSystems
{
	[System.Serializable]
	public class CliqueSystem : BaseSystem
	{
		/// <summary>
		/// Used twice: as the relationship level below which a clique member makes joining harder,
		/// and negated (-5) as the lowest level at which an infighting clique is split in three.
		/// </summary>
		private const int AddingMalusThreshold = 5;
		/// <summary>
		/// UpdateCliques disbands any clique with fewer members than this, so a one-member clique
		/// survives only until that call.
		/// </summary>
		private const int MinimumCliqueMemberCount = 2;
		private const string defaultCliqueName = "MyClique";

		private Skill _patrol;
		public Skill Patrol
		{
			get { return _patrol; }
		}

		private List<Clique> _cliques = new List<Clique>();
		public List<Clique> Cliques
		{
			get { return _cliques; }
		}


		public override void Initialize()
		{
			// Takes the first skill whose type is Patrol; if the database has none, _patrol stays
			// null.
			var skills = Repository.Game.RootDB.GetList<Skill>(entity => ((Skill)entity).SkillType == SkillType.Patrol);
			if (skills.Count > 0)
				_patrol = skills[0];
		}

		public override void CleanoutObject(object cleanoutObject)
		{
			// A character leaving the game is dropped from its clique; RemoveMember returns
			// failure without side effects when the character has no clique.
			if (cleanoutObject is Character)
				RemoveMember((Character)cleanoutObject, ((Character)cleanoutObject).Clique);
		}

		public override void SaveToStream(Stream stream)
		{
			// The read order in LoadFromStream must match this write order exactly: base data, the
			// patrol skill, then the clique list.
			base.SaveToStream(stream);
			PersistEntitySerializer.WritePersistEntity(_patrol, stream);
			PersistEntitySerializer.WritePersistEntityList(_cliques, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_patrol = PersistEntitySerializer.ReadPersistEntity<Skill>(stream);
			_cliques = PersistEntitySerializer.ReadPersistEntityList<Clique>(stream);
		}

		public ActorSkill GetPatrolSkill(Character character)
		{
			return Repository.Game.SkillSystem.GetActorSkill(character, Patrol);
		}

		public int GetPatrolSkillMalus(Clique clique)
		{
			// Infighting cancels the malus entirely, and the empty check guards the division
			// below.
			if (clique == null || clique.HasInfighting || clique.Characters.Count == 0)
				return 0;

			var patrolSum = clique.Characters.Sum(character => Repository.Game.SkillSystem.GetActorSkillLevel(character, Patrol));
			// Integer average of the members' patrol levels, rounded down: levels 3, 4 and 6 sum
			// to 13, giving 13 / 3 = 4.
			return patrolSum / clique.Characters.Count;
		}

		public bool IsFriend(Character character, Character posibleFriend)
		{
			// Two clique-less characters are never friends, even though both Clique fields are
			// null and would compare equal.
			if (character == null || posibleFriend == null || character.Clique == null || posibleFriend.Clique == null)
				return false;

			return character.Clique == posibleFriend.Clique;
		}


		public SystemExecutionResult AddFriendship(Character initiator, Character sourceCharacter, Character destinationCharacter, RollResult rollResult)
		{
			if (initiator == null || sourceCharacter == null || destinationCharacter == null)
				return SystemExecutionResult.DefaultFailure;

			if (sourceCharacter == destinationCharacter)
				return SystemExecutionResult.DefaultFailure;

			var sourceStat = Repository.Game.StatisticSystem.GetEntityStatistic(sourceCharacter);
			var destinationStat = Repository.Game.StatisticSystem.GetEntityStatistic(destinationCharacter);

			// Characters who already belong to cliques cannot be joined this way, even when they
			// share the same clique.
			if (sourceCharacter.Clique != null && destinationCharacter.Clique != null)
				return SystemExecutionResult.DefaultFailure;

			// The character who is already a member is passed as the reference member, so their
			// own relationship with the newcomer is excluded from the joining malus.
			if (sourceCharacter.Clique != null && destinationCharacter.Clique == null)
				return AddMember(sourceCharacter, destinationCharacter, sourceCharacter.Clique, rollResult);

			if (destinationCharacter.Clique != null && sourceCharacter.Clique == null)
				return AddMember(destinationCharacter, sourceCharacter, destinationCharacter.Clique, rollResult);

			Clique clique;
			// The new clique is named by the initiator if they are one of the pair, otherwise by
			// the character with more Charm, and on a Charm tie by a 50% chance.
			if (initiator == sourceCharacter)
				clique = CreateClique(GetCliqueName(sourceCharacter));
			else if (initiator == destinationCharacter)
				clique = CreateClique(GetCliqueName(destinationCharacter));
			else if (sourceStat.GetValue(StatisticKey.Charm) > destinationStat.GetValue(StatisticKey.Charm))
				clique = CreateClique(GetCliqueName(sourceCharacter));
			else if (sourceStat.GetValue(StatisticKey.Charm) < destinationStat.GetValue(StatisticKey.Charm))
				clique = CreateClique(GetCliqueName(destinationCharacter));
			else if (ChanceGenerator.ChanceLessOrEqualRealized(50))
				clique = CreateClique(GetCliqueName(sourceCharacter));
			else
				clique = CreateClique(GetCliqueName(destinationCharacter));

			// On a brand-new clique both joins carry no malus: the first finds the clique empty,
			// and the second finds only sourceCharacter, who is excluded as the reference member.
			// The roll's own IsSuccess therefore decides both joins.
			AddMember(destinationCharacter, sourceCharacter, clique, rollResult);
			AddMember(sourceCharacter, destinationCharacter, clique, rollResult);

			return SystemExecutionResult.Success;
		}

		public SystemExecutionResult RemoveFriendship(Character character)
		{
			if (character == null || character.Clique == null)
				return SystemExecutionResult.DefaultFailure;

			return RemoveMember(character, character.Clique);
		}

		public SystemExecutionResult AddMember(Character destinationCharacter, Character additionalCharacter, Clique clique, RollResult rollResult)
		{
			if (clique == null || additionalCharacter == null || destinationCharacter == null)
				return SystemExecutionResult.DefaultFailure;

			if (rollResult != null)
			{
				var addingRollResult = rollResult;
				// The malus is zero or negative and is added to InitiatorPower before IsSuccess is
				// read. If the newcomer's relationship levels are 2 and 7 toward the two other
				// members, only 2 - 5 = -3 counts.
				addingRollResult.InitiatorPower += GetAddingMalus(destinationCharacter, additionalCharacter, clique);
				if (!addingRollResult.IsSuccess)
					return SystemExecutionResult.DefaultFailure;
			}

			additionalCharacter.Clique = clique;
			clique.Characters.Add(additionalCharacter);
			// During infighting a newcomer joins neither faction and waits in the neutral pool
			// that UpdateInfighting draws from.
			if (clique.HasInfighting)
				clique.NeutralCharacters.Add(additionalCharacter);

			var cliqueStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(clique);

			if (additionalCharacter is Student && ((Student)additionalCharacter).BaseCliqueAbility != null)
			{
				// A non-automatic ability is stored in the clique's own statistic, so it reaches
				// members through the Abilities values handed out below.
				if (((Student)additionalCharacter).BaseCliqueAbility.IsAutomatic == false)
				{
					var condition = Repository.Game.RootDB.CreateAndSaveObject<CliqueAbilityCondition>();
					condition.Clique = clique;
					condition.Character = additionalCharacter;
					cliqueStatistic.AddValue(StatisticKey.Abilities, condition, ((Student)additionalCharacter).BaseCliqueAbility);
				}
				else
				{
					// An automatic ability is granted directly to every current member, including
					// the newcomer, who was added above.
					foreach (var cliqueMember in clique.Characters)
					{
						var automaticCondition = Repository.Game.RootDB.CreateAndSaveObject<PersistentCliqueAbilityCondition>();
						automaticCondition.Character = cliqueMember;
						automaticCondition.AbilityOwner = additionalCharacter;
						automaticCondition.Clique = clique;

						Repository.Game.AbilitySystem.AddPersistentAbilityToStatistic(cliqueMember, automaticCondition, ((Student)additionalCharacter).BaseCliqueAbility);
					}
				}
			}

			// Sets an information level for every ordered pair of members, including each member
			// with itself, wherever it is still None. Existing levels are left unchanged.
			var remainingMembers = new List<Character>(clique.Characters);
			foreach (var initiatingMember in remainingMembers)
				foreach (var informationPossesor in clique.Characters)
					if (Repository.Game.InformationSystem.GetInformationLevel(initiatingMember, informationPossesor) == InformationLevel.None)
						Repository.Game.InformationSystem.SetInformationLevel(initiatingMember, informationPossesor);

			// This is the reverse direction of the branch above: the newcomer receives the
			// automatic abilities of students who were already members.
			foreach (var abilityHolder in clique.Characters)
				if (abilityHolder is Student && abilityHolder != additionalCharacter && ((Student)abilityHolder).BaseCliqueAbility != null && ((Student)abilityHolder).BaseCliqueAbility.IsAutomatic)
				{
					var automaticCondition = Repository.Game.RootDB.CreateAndSaveObject<PersistentCliqueAbilityCondition>();
					automaticCondition.Character = additionalCharacter;
					automaticCondition.AbilityOwner = abilityHolder;
					automaticCondition.Clique = clique;

					Repository.Game.AbilitySystem.AddPersistentAbilityToStatistic(additionalCharacter, automaticCondition, ((Student)abilityHolder).BaseCliqueAbility);
				}

			var newCliqueAbilityCondition = Repository.Game.RootDB.CreateAndSaveObject<CliqueAbilityCondition>();
			newCliqueAbilityCondition.Clique = clique;
			newCliqueAbilityCondition.Character = additionalCharacter;

			// Gives the newcomer every ability collected in the clique statistic, under a fresh
			// condition tied to this member and clique.
			Repository.Game.AbilitySystem.AddPersistentAbilitiesToStatistic(additionalCharacter, newCliqueAbilityCondition, cliqueStatistic.GetValues(StatisticKey.Abilities));
			Repository.Game.StatisticSystem.Update();

			return SystemExecutionResult.Success;
		}

		public SystemExecutionResult RemoveMember(Character extractingCharacter, Clique clique)
		{
			// This check fails if the character is recorded as belonging to a different clique
			// than the one passed in.
			if (clique == null || extractingCharacter == null || extractingCharacter.Clique != clique)
				return SystemExecutionResult.DefaultFailure;

			clique.Characters.Remove(extractingCharacter);
			extractingCharacter.Clique = null;

			// The last member leaving disposes the clique. A clique left with one member persists
			// until UpdateCliques runs.
			if (clique.Characters.Count == 0)
				RemoveClique(clique);

			Repository.Game.StatisticSystem.Update();
			return SystemExecutionResult.Success;
		}

		public bool CanMakeSacrificeMember()
		{
			var player = Repository.Game.SystemObjects.Player;
			var clique = player.Clique;

			if (clique == null)
				return false;

			// These checks match MakeSacrificeMember(Character, Clique), so a true result means
			// the parameterless overload will find a candidate.
			if (clique.HasInfighting || Repository.Game.PreventSystem.IsPrevented(Repository.Game.SystemObjects.Player, clique))
				return false;

			return clique.Characters.Any(character => !clique.SacrificedCharacters.Contains(character) &&
												!(character is Player));
		}

		public SystemExecutionResult MakeSacrificeMember()
		{
			var player = Repository.Game.SystemObjects.Player;
			var clique = player.Clique;
			if (clique == null)
				return SystemExecutionResult.DefaultFailure;

			// Picks the first eligible member in clique order: not yet sacrificed and not the
			// player.
			foreach (var character in clique.Characters)
			{
				if (!clique.SacrificedCharacters.Contains(character) &&
				    !(character is Player))
				{
					return MakeSacrificeMember(character, clique);
				}
			}

			return SystemExecutionResult.DefaultFailure;
		}

		public SystemExecutionResult MakeSacrificeMember(Character sacrifice, Clique clique)
		{
			if (sacrifice == null || clique == null || !clique.Characters.Contains(sacrifice) || clique.SacrificedCharacters.Contains(sacrifice) || 
				clique.HasInfighting || Repository.Game.PreventSystem.IsPrevented(Repository.Game.SystemObjects.Player, clique) ||
				sacrifice is Player)
				return SystemExecutionResult.DefaultFailure;

			clique.SacrificedCharacters.Add(sacrifice);
			// Each sacrifice lowers the player's relationship with that member by one level.
			Repository.Game.RelationshipSystem.ExpandRelationshipLevel(Repository.Game.SystemObjects.Player, sacrifice, -1);

			return SystemExecutionResult.Success;
		}

		public void ClearSacrificedMemberList()
		{
			// Sacrifice marks last until this clears them; only the player's clique is reset.
			if (Repository.Game.SystemObjects.Player.Clique != null)
				Repository.Game.SystemObjects.Player.Clique.SacrificedCharacters.Clear();
		}


		public void UpdateCliques()
		{
			var statisticsNeedsUpdate = false;
			// Iterates backwards so that removing a clique from _cliques does not shift entries
			// that are still to be visited.
			for (int i = _cliques.Count - 1; i >= 0; --i)
			{
				if (_cliques[i].Characters.Count < MinimumCliqueMemberCount)
				{
					// RemoveClique does not detach members, so their Clique fields are cleared
					// here first.
					foreach (var character in _cliques[i].Characters)
						character.Clique = null;

					RemoveClique(_cliques[i]);
					statisticsNeedsUpdate = true;
				}
			}

			if (statisticsNeedsUpdate)
				Repository.Game.StatisticSystem.Update();
		}

		public void UpdateInfighting()
		{
			// Iterates backwards because splitting removes the current clique. New cliques created
			// by a split are appended at the end and are not visited in this pass.
			for (int i = _cliques.Count - 1; i >= 0; --i)
			{
				var clique = _cliques[i];
				var cliqueHasLowRelationship = false;
				// Checks every ordered pair of members; a single negative relationship is enough
				// to keep or start infighting.
				foreach (var firstCharacter in clique.Characters)
					foreach (var secondCharacter in clique.Characters)
						if (Repository.Game.RelationshipSystem.GetRelationshipLevel(firstCharacter, secondCharacter) < 0)
							cliqueHasLowRelationship = true;

				if (cliqueHasLowRelationship)
				{
					if (clique.HasInfighting)
					{
						// Each call while infighting is active, every first-faction member's
						// relationships with the second faction drop by one.
						foreach (var character in clique.FirstFactionCharacters)
							Repository.Game.RelationshipSystem.ExpandRelationships(character, clique.SecondFactionCharacters, -1);

						var newInfighter = clique.NeutralCharacters[RandomGenerator.Next(clique.NeutralCharacters.Count)];
						clique.NeutralCharacters.Remove(newInfighter);

						// For the player the side is chosen through the CliqueFactionSelection
						// command, which must set SelectedSide to one of the two faction lists in
						// the shared param.
						if (newInfighter == Repository.Game.SystemObjects.Player)
						{
							var inOutParam = new CommandParam();
							inOutParam.SetValue("FirstCharacter", clique.FirstInfightingCharacter);
							inOutParam.SetValue("SecondCharacter", clique.SecondInfightingCharacter);
							inOutParam.SetValue("FirstCharacterSide", clique.FirstFactionCharacters);
							inOutParam.SetValue("SecondCharacterSide", clique.SecondFactionCharacters);
							inOutParam.SetValue("NeutralCharacters", clique.NeutralCharacters);

							var command = new Command { CommandKey = CommandEnum.CliqueFactionSelection, Param = inOutParam };
							CommandDispatcher.Instance.SendCommand(null, command);

							var selectedFaction = inOutParam.GetValue("SelectedSide") as List<Character>;

							selectedFaction.Add(newInfighter);

							// Compares references, so the choice must be the clique's own
							// first-faction list and not a copy.
							if (selectedFaction == clique.FirstFactionCharacters)
							{
								Repository.Game.RelationshipSystem.ExpandRelationships(newInfighter, clique.FirstFactionCharacters, 1);
								Repository.Game.RelationshipSystem.ExpandRelationships(newInfighter, clique.SecondFactionCharacters, -1);
							}
							else
							{
								Repository.Game.RelationshipSystem.ExpandRelationships(newInfighter, clique.SecondFactionCharacters, 1);
								Repository.Game.RelationshipSystem.ExpandRelationships(newInfighter, clique.FirstFactionCharacters, -1);
							}
						}
						else
						{
							// Each relationship level counts as its signed square, so strong ties
							// outweigh weak ones: levels -3 and 2 total -9 + 4 = -5.
							var firstSideRelationships = GetRelationshipTotal(newInfighter, clique.FirstFactionCharacters);
							var secondSideRelationships = GetRelationshipTotal(newInfighter, clique.SecondFactionCharacters);
							var choosedSide = ChanceGenerator.ChanceLessRealized(50);

							// The two conditions exclude each other: the larger total wins, and on
							// a tie the coin flip decides. The newcomer therefore joins exactly
							// one side.
							if (firstSideRelationships < secondSideRelationships || (firstSideRelationships == secondSideRelationships && !choosedSide))
							{
								clique.SecondFactionCharacters.Add(newInfighter);
								Repository.Game.RelationshipSystem.ExpandRelationships(newInfighter, clique.SecondFactionCharacters, 1);
								Repository.Game.RelationshipSystem.ExpandRelationships(newInfighter, clique.FirstFactionCharacters, -1);
							}
							if (firstSideRelationships > secondSideRelationships || (firstSideRelationships == secondSideRelationships && choosedSide != false))
							{
								clique.FirstFactionCharacters.Add(newInfighter);
								Repository.Game.RelationshipSystem.ExpandRelationships(newInfighter, clique.FirstFactionCharacters, 1);
								Repository.Game.RelationshipSystem.ExpandRelationships(newInfighter, clique.SecondFactionCharacters, -1);
							}
						}
					}
					else
					{
						// Starting a fight: one of the pairs sharing the lowest relationship level
						// is chosen at random, and its two actors lead the factions.
						var lowestRelationships = GetLowestRelationships(clique);
						var lowestRelationship = lowestRelationships[RandomGenerator.Next(lowestRelationships.Count)];
						
						// Every member starts out neutral; the two leaders are then moved out of
						// the neutral pool.
						foreach (var character in clique.Characters)
							clique.NeutralCharacters.Add(character);

						clique.FirstInfightingCharacter = (Character)lowestRelationship.FirstActor;
						clique.SecondInfightingCharacter = (Character)lowestRelationship.SecondActor;

						clique.FirstFactionCharacters.Add((Character)lowestRelationship.FirstActor);
						clique.SecondFactionCharacters.Add((Character)lowestRelationship.SecondActor);

						clique.NeutralCharacters.Remove((Character)lowestRelationship.FirstActor);
						clique.NeutralCharacters.Remove((Character)lowestRelationship.SecondActor);

						// Starting the fight also lowers the leaders' relationship by one level.
						Repository.Game.RelationshipSystem.ExpandRelationshipLevel(lowestRelationship.FirstActor, lowestRelationship.SecondActor, -1);
						clique.HasInfighting = true;
					}

					// Read before the split, because CreateNewClique moves the player's Clique
					// reference to a new clique.
					var playerWasInClique = Repository.Game.SystemObjects.Player.Clique == clique;
					// Once every neutral has taken a side, the clique splits into one new clique
					// per faction, each led by its infighting character.
					if (clique.NeutralCharacters.Count == 0)
					{
						CreateNewClique(clique.FirstInfightingCharacter, clique.FirstFactionCharacters);
						CreateNewClique(clique.SecondInfightingCharacter, clique.SecondFactionCharacters);

						if (playerWasInClique)
						{
							var feedbackRecord = FeedbackRecordFactory.GetCliqueFeedbackRecord();
							Repository.Game.FeedbackSystem.SetSystemFeedbackToSecondSection(feedbackRecord);
						}

						RemoveClique(clique);
					}
					else if (GetLowestRelationshipLevel(clique) <= -AddingMalusThreshold)
					{
						// A relationship at or below -5 forces a three-way split, with the
						// remaining neutrals forming a third clique led by a random neutral.
						CreateNewClique(clique.FirstInfightingCharacter, clique.FirstFactionCharacters);
						CreateNewClique(clique.SecondInfightingCharacter, clique.SecondFactionCharacters);
						CreateNewClique(clique.NeutralCharacters[RandomGenerator.Next(clique.NeutralCharacters.Count)], clique.NeutralCharacters);

						if (playerWasInClique)
						{
							var feedbackRecord = FeedbackRecordFactory.GetCliqueFeedbackRecord();
							Repository.Game.FeedbackSystem.SetSystemFeedbackToSecondSection(feedbackRecord);
						}

						RemoveClique(clique);
					}
				}
				else
				{
					// With no negative relationships left, all fight state is reset and the clique
					// remains whole.
					if (clique.HasInfighting)
					{
						clique.FirstInfightingCharacter = null;
						clique.SecondInfightingCharacter = null;
						clique.FirstFactionCharacters.Clear();
						clique.SecondFactionCharacters.Clear();
						clique.NeutralCharacters.Clear();
						clique.HasInfighting = false;
					}
				}
			}
		}

		private int GetAddingMalus(Character initiator, Actor additionalCharacter, Clique clique)
		{
			// Sums only the negative parts of (level - 5) toward every member except the reference
			// member. Levels 2 and 7 give -3 + 0 = -3.
			return clique.Characters.Where(character => character != initiator).Select(character => Repository.Game.RelationshipSystem.GetRelationshipLevel(additionalCharacter, character) - AddingMalusThreshold).Where(malusValue => malusValue < 0).Sum();
		}


		private Clique CreateClique(string cliqueName)
		{
			var clique = Repository.Game.RootDB.CreateAndSaveObject<Clique>();
			clique.Name = cliqueName;
			_cliques.Add(clique);

			return clique;
		}

		/// <summary>
		/// Remove clique without removing and informing characters about change.
		/// </summary>
		/// <param name="clique">Clique for disband.</param>
		private void RemoveClique(Clique clique)
		{
			// The clique's abilities are cleared while it is still registered, before it is
			// removed and disposed.
			Repository.Game.AbilitySystem.ClearCliqueAbilities(clique);
			_cliques.Remove(clique);
			clique.Dispose();
		}

		private string GetCliqueName(Character character)
		{
			if (character == null)
				return defaultCliqueName;

			// The player names the clique through the ShowCliqueNameConfirmation command, which
			// receives the default name in CliqueName and whatever value is there afterwards is
			// used.
			if (character == Repository.Game.SystemObjects.Player)
			{
				var inOutParam = new CommandParam();
				inOutParam.SetValue("CliqueName", defaultCliqueName);

				var command = new Command { CommandKey = CommandEnum.ShowCliqueNameConfirmation, Param = inOutParam };
				CommandDispatcher.Instance.SendCommand(null, command);

				return (string)inOutParam.GetValue("CliqueName");
			}
			
			// Other characters use a random entry from their own CliqueNames, or the default name
			// when that list is empty.
			return character.CliqueNames.Count > 0 ? character.CliqueNames[RandomGenerator.Next(character.CliqueNames.Count)].Name : defaultCliqueName;		
		}

		private void CreateNewClique(Character character, ICollection<Character> faction)
		{
			string cliqueName;
			// A faction containing the player takes the name of its leader's current clique, which
			// is still the clique being split unless an earlier CreateNewClique call in the same
			// split already moved that leader.
			if (faction.Contains(Repository.Game.SystemObjects.Player))
				cliqueName = character.Clique.Name;
			else
			{
				cliqueName = character.CliqueNames.Count > 0 ? character.CliqueNames[RandomGenerator.Next(character.CliqueNames.Count)].Name : defaultCliqueName;
			}

			var newClique = CreateClique(cliqueName);
			// AddMember is called without a roll, so no malus applies and every faction member
			// joins the new clique.
			foreach (var factionCharacter in faction)
				AddMember(character, factionCharacter, newClique, null);
		}

		private int GetLowestRelationshipLevel(Clique clique)
		{
			// Uses the first relationship found at the lowest level; the RelationshipLevel
			// statistic is read from that relationship entity.
			var stat = Repository.Game.StatisticSystem.GetEntityStatistic(GetLowestRelationships(clique)[0]);
			return stat.GetValue(StatisticKey.RelationshipLevel);
		}

		private List<Relationship> GetLowestRelationships(Clique clique)
		{
			var lowestValue = int.MaxValue;
			var lowestRelationships = new List<Relationship>();

			foreach (var firstCharacter in clique.Characters)
			{
				foreach (var secondCharacter in clique.Characters)
				{
					if (firstCharacter != secondCharacter)
					{
						var firstCharacterRelationshipLevel = Repository.Game.RelationshipSystem.GetRelationshipLevel(firstCharacter, secondCharacter);
						// A new minimum discards the pairs collected so far, so only the pairs at
						// the lowest level remain at the end.
						if (firstCharacterRelationshipLevel < lowestValue)
						{
							lowestRelationships.Clear();
							lowestValue = firstCharacterRelationshipLevel;
						}
						if (firstCharacterRelationshipLevel == lowestValue)
						{
							var relationship = Repository.Game.RelationshipSystem.GetRelationship(firstCharacter, secondCharacter);
							// Both (a, b) and (b, a) are visited, and the Contains check keeps a
							// relationship object from being added twice.
							if (relationship != null && !lowestRelationships.Contains(relationship))
								lowestRelationships.Add(relationship);
						}
					}
				}
			}

			return lowestRelationships;
		}

		private int GetRelationshipTotal(Actor neutralCharacter, IEnumerable<Character> characterList)
		{
			return characterList.Select(character => Repository.Game.RelationshipSystem.GetRelationshipLevel(neutralCharacter, character)).Select(level => level * level * System.Math.Sign(level)).Sum();
		}


	}
}
