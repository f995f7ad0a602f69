/*
 * Reads, writes and lists game data by StatisticKey, choosing a branch first by key and then by
 * the entity's runtime type. GetActorBasePropertyValue and SetActorBasePropertyValue handle
 * integer statistics. GetActorBasePropertyValueList and RemoveActorBasePropertyValueFromList
 * handle related entity collections, reaching through Repository.Game subsystems where data lives
 * outside the entity. When a key and type don't match, the getter returns 0, the list getter
 * returns an empty list, and the setter and remover do nothing. The static constructor fills the
 * cached key array once, and the private GetList overloads drop nulls and duplicates from
 * collection results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telmero.Inventory;
using Telmero.Storage;
using ContentModel;

namespace Telmero.Statistic
{
    using Ability = ContentModel.Ability;
	/// <summary>
	/// The only state is the key array built by the static constructor; every other member works
	/// purely on its arguments and on Repository.
	/// </summary>
	[Serializable]
	public static class StatisticKeyHelper
	{
		#region Public methods

		/// <summary>
		/// Filled once in the static constructor. Keys returns this same array instance, not a
		/// copy.
		/// </summary>
		private static readonly StatisticKey[] _keys;
		/// <summary>
		/// Returns the entities related to entity under key. Within a case, type tests run in the
		/// order written and the first match returns. Most branches go through GetList, which drops
		/// nulls and repeats. Branches that build their own lists, and the VisitationRights adapter
		/// result, are returned as they are. A key or type with no branch ends in a new empty list.
		/// </summary>
		public static System.Collections.Generic.List<PersistEntity> GetActorBasePropertyValueList(StatisticKey key, PersistEntity entity)
		{
			switch (key)
			{
				case StatisticKey.Attributes:
					if (entity is AttributedActor)
					{
						// GetList(IEnumerable) copies the attributes in order, without nulls or
						// duplicates.
						return GetList(((AttributedActor)entity).Attributes);
					}
					break;
				case StatisticKey.ItemTemplates:
					if (entity is ItemType)
					{
						return GetList(((ItemType)entity).Items);
					}
					break;
				case StatisticKey.ItemInstances:
					// This list is returned even when entity is neither a Location nor a
					// Character, so this key never reaches the final fallback.
					System.Collections.Generic.List<PersistEntity> items = new System.Collections.Generic.List<PersistEntity>();

					if (entity is Location)
					{
						// Items are copied straight across with no null or duplicate filtering,
						// unlike the GetList paths.
						foreach (ItemInstance item in ((Location)entity).Inventory)
						{
							items.Add(item);
						}
					}
					else if (entity is Character)
					{
						// Like the Size and Concealability getters, a missing inventory
						// contributes nothing.
						Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory((Character)entity);

						if (inventory != null)
						foreach (ItemInstance item in inventory.InventoryItems)
						{
							items.Add(item);
						}
					}

					return items;
				case StatisticKey.VisitationRights:
					if (entity is Character)
					{
						// The adapter's list is returned directly, so the caller may receive the
						// adapter's own list instance and no filtering is applied.
						return Repository.Game.CharacterSystem.GetCharacterSystemAdapter((Character)entity).GetVisitationRights();
					}
					break;
				case StatisticKey.Familiars:
					// Used only by the FamiliarType and BreedType branches. A Character yields at
					// most its single Familiar, wrapped by GetList(PersistEntity).
					System.Collections.Generic.List<PersistEntity> familiars = new System.Collections.Generic.List<PersistEntity>();
					if (entity is Character)
					{
						return GetList(((Character)entity).Familiar);
					}
					else if (entity is FamiliarType)
					{
						// Scans every Familiar in RootDB, so the cost grows with the total number
						// of familiars, not with the matches.
						foreach (Familiar item in Repository.Game.RootDB.GetList(typeof(Familiar)))
						{
							if (item.Type == entity)
							{
								familiars.Add(item);
							}
						}
					}
					else if (entity is BreedType)
					{
						foreach (Familiar item in Repository.Game.RootDB.GetList(typeof(Familiar)))
						{
							if (item.BreedType == entity)
							{
								familiars.Add(item);
							}
						}
					}
					return familiars;
				case StatisticKey.Monsters:
					if (entity is MonsterType)
					{
						return GetList(((MonsterType)entity).Monsters);
					}
					else if (entity is Location)
					{
						return GetList(((Location)entity).AliveMonsters);
					}
					break;
				case StatisticKey.AIGoals:
					// Goals from the goal table come first, then those from the vendetta table. A
					// missing table is replaced by an empty list so it adds nothing. A Student
					// with no state bag, or any other entity, gives an empty list.
					System.Collections.Generic.List<PersistEntity> goals = new System.Collections.Generic.List<PersistEntity>();

					if (entity is Student)
					{
						AI.AIStateBag stateBag = Repository.Game.AISystem.GetAIStateBag((Student)entity);

						if (stateBag != null)
						{
							// Example: 2 goal-table goals and 3 vendetta goals give a 5-entry list
							// with the goal-table goals at indexes 0 and 1.
							goals.AddRange(CastToEnumerable(stateBag.GoalAI == null ? new List<GoalAIGoal>() : stateBag.GoalAI.Goals));
							goals.AddRange(CastToEnumerable(stateBag.VendettaAI == null ? new List<VendettaAIGoal>() : stateBag.VendettaAI.Goals));
						}
					}

					return goals;
				case StatisticKey.Phemes:
					System.Collections.Generic.List<PersistEntity> phemes = new System.Collections.Generic.List<PersistEntity>();

					if (entity is SpellType)
					{
						// Scans every Pheme in the repository. A pheme is added once for each of
						// its PhemeSpellType entries that points at this spell type, so two such
						// entries add it twice.
						IList<PersistEntity> allPhemes = Repository.GetList(typeof(Pheme));

						foreach (Pheme pheme in allPhemes)
						{
							foreach (PhemeSpellType phemeSpellType in pheme.SpellTypes)
							{
								if (phemeSpellType.SpellType == entity)
								{
									phemes.Add(pheme);
								}
							}
						}
					}
					else if (entity is Student)
					{
						// A Student returns its Phemas collection filtered by GetList. Note that
						// SpellType is tested first.
						return GetList(((Student)entity).Phemas);
					}

					return phemes;
				case StatisticKey.AITables:
					// Whenever a state bag exists, the five tables are added in this fixed order
					// without null filtering. The list then always has five entries, and a missing
					// table appears as a null entry.
					System.Collections.Generic.List<PersistEntity> aITables = new System.Collections.Generic.List<PersistEntity>();

					if (entity is Student)
					{
						AI.AIStateBag aIStateBag = Repository.Game.AISystem.GetAIStateBag((Student)entity);

						if (aIStateBag != null)
						{
							aITables.Add(aIStateBag.GoalAI);
							aITables.Add(aIStateBag.PersonalAI);
							aITables.Add(aIStateBag.InterestsAI);
							aITables.Add(aIStateBag.VendettaAI);
							aITables.Add(aIStateBag.StudiesAI);
						}
					}

					return aITables;
				// Each per-table key returns a one-item list holding that table, or an empty list
				// when the table is null, through GetList(PersistEntity).
				case StatisticKey.AIGoalTables:
					if (entity is Student)
					{
						AI.AIStateBag stateBag = Repository.Game.AISystem.GetAIStateBag((Student)entity);

						if (stateBag != null)
						{
							return GetList(stateBag.GoalAI);
						}
					}
					break;
				case StatisticKey.AIInterestsTables:
					if (entity is Student)
					{
						AI.AIStateBag stateBag = Repository.Game.AISystem.GetAIStateBag((Student)entity);

						if (stateBag != null)
						{
							return GetList(stateBag.InterestsAI);
						}
					}
					break;
				case StatisticKey.AIPersonalTables:
					if (entity is Student)
					{
						AI.AIStateBag stateBag = Repository.Game.AISystem.GetAIStateBag((Student)entity);

						if (stateBag != null)
						{
							return GetList(stateBag.PersonalAI);
						}
					}
					break;
				case StatisticKey.AIStudiesTables:
					if (entity is Student)
					{
						AI.AIStateBag stateBag = Repository.Game.AISystem.GetAIStateBag((Student)entity);

						if (stateBag != null)
						{
							return GetList(stateBag.StudiesAI);
						}
					}
					break;
				case StatisticKey.AIVendettaTables:
					if (entity is Student)
					{
						AI.AIStateBag stateBag = Repository.Game.AISystem.GetAIStateBag((Student)entity);

						if (stateBag != null)
						{
							return GetList(stateBag.VendettaAI);
						}
					}
					break;
				case StatisticKey.AIEffects:
					System.Collections.Generic.List<PersistEntity> aIEffects = new System.Collections.Generic.List<PersistEntity>();

					// GoalAITable and VendettaAITable are tested before the general AITable
					// branch, so for them only their own gathering runs here. A goal table
					// contributes only its goals' effects, while a vendetta table contributes its
					// own effects first and then each goal's effects. Neither path removes
					// duplicates.
					if (entity is GoalAITable)
					{
						GoalAITable table = entity as GoalAITable;

						foreach (GoalAIGoal goal in table.Goals)
						{
							aIEffects.AddRange(CastToEnumerable(goal.Effects));
						}
					}
					else if (entity is VendettaAITable)
					{
						VendettaAITable table = entity as VendettaAITable;

						aIEffects.AddRange(table.Effects);

						foreach (VendettaAIGoal goal in table.Goals)
						{
							aIEffects.AddRange(CastToEnumerable(goal.Effects));
						}
					}
					else if (entity is AITable)
					{
						// Any other AITable returns its own Effects, with nulls and duplicates
						// removed by GetList.
						return GetList(((AITable)entity).Effects);
					}

					return aIEffects;
				case StatisticKey.AIOptions:
					if (entity is Student)
					{
						// A Student's options come from CharacterSystem.GetValues, called with
						// this same key. Familiars and monsters ask their own subsystems.
						return GetList(Repository.Game.CharacterSystem.GetValues(entity, StatisticKey.AIOptions));
					}
					else if (entity is Familiar)
					{
						return GetList(Repository.Game.FamiliarSystem.GetAIOptions((Familiar)entity));
					}
					else if (entity is Monster)
					{
						return GetList(Repository.Game.MonsterSystem.GetAIOptions((Monster)entity));
					}
					break;
				case StatisticKey.Abilities:
					// A Character's abilities pass through GetList first. For a Student, the base
					// ability is then appended without a duplicate check, so it appears twice if
					// Abilities already holds it.
					if (entity is Character)
					{
						System.Collections.Generic.List<PersistEntity> abilities = GetList(((Character)entity).Abilities);

						if (entity is Student)
						{
							var baseAbility = ((Student)entity).BaseAbility;
							if(baseAbility != null)
								abilities.Add(((Student)entity).BaseAbility);
						}

						return abilities;
					}
					else if (entity is Familiar)
					{
						return GetList(((Familiar)entity).Abilities);
					}
					else if (entity is Monster)
					{
						return GetList(((Monster)entity).Abilities);
					}
					else if (entity is College)
					{
						return GetList(((College)entity).Abilities);
					}
					else if (entity is ActionType)
					{
						// Keeps only action entities whose ObjectType string equals the full name
						// of ContentModel.Ability. The match is on that exact name, so entities
						// recording another type name are excluded.
						return GetList(((ActionType)entity).ActionEntities, typeof(Ability));
					}
					else if (entity is Item)
					{
						// Items hold ItemAbility links, so each link is unwrapped to its Ability.
						// GetList then removes null and repeated abilities, for example when two
						// links point at the same ability.
						List<Ability> abilities = new List<Ability>();

						foreach (ItemAbility itemAbility in ((Item)entity).Abilities)
						{
							abilities.Add(itemAbility.Ability);
						}

						return GetList(abilities);
					}
					else if (entity is ItemInstance)
					{
						List<Ability> abilities = new List<Ability>();

						foreach (ItemAbility itemAbility in ((ItemInstance)entity).Abilities)
						{
							abilities.Add(itemAbility.Ability);
						}

						return GetList(abilities);
					}
					else if (entity is Location)
					{
						return GetList(((Location)entity).Abilities);
					}
					break;
				case StatisticKey.Actions:
					if (entity is Character)
					{
						return GetList(((Character)entity).Actions);
					}
					else if (entity is ActionType)
					{
						// Same ObjectType filter as for abilities, here matching
						// ContentModel.Action.
						return GetList(((ActionType)entity).ActionEntities, typeof(ContentModel.Action));
					}
					break;
				case StatisticKey.Instructors:
					if (entity is Clazz)
					{
						// A class has a single instructor, wrapped into a list of zero or one
						// entries.
						return GetList(((Clazz)entity).Instructor);
					}
					else if (entity is College)
					{
						return GetList(((College)entity).Instructors);
					}
					break;
				case StatisticKey.Classes:
					if (entity is Character)
					{
						return GetList(((Character)entity).StudyClasses);
					}
					else if (entity is Instructor)
					{
						return GetList(((Instructor)entity).Clazzes);
					}
					break;
				case StatisticKey.Colleges:
					if (entity is Character)
					{
						// College is a single reference on both Character and Instructor, so the
						// result has at most one entry.
						return GetList(((Character)entity).College);
					}
					else if (entity is Instructor)
					{
						return GetList(((Instructor)entity).College);
					}
					break;
				case StatisticKey.Spells:
					if (entity is SpellType)
					{
						return GetList(((SpellType)entity).Spells);
					}
					else if (entity is Character)
					{
						return GetList(((Character)entity).Spells);
					}
					break;
				case StatisticKey.Cliques:
					if (entity is Character)
					{
						return GetList(((Character)entity).Clique);
					}
					break;
				case StatisticKey.Characters:
					if (entity is Clique)
					{
						return GetList(((Clique)entity).Characters);
					}
					else if (entity is Clazz)
					{
						return GetList(((Clazz)entity).Characters);
					}
					else if (entity is College)
					{
						// For a College, the related characters are its Students collection.
						return GetList(((College)entity).Students);
					}
					else if (entity is Clique)
					{
						return GetList(((Clique)entity).Characters);
					}
					break;
				case StatisticKey.Stresses:
					if (entity is Character)
					{
						// The stress entries come from StressSystem rather than from the character
						// itself.
						return GetList(Repository.Game.StressSystem.GetStress((Character)entity));
					}
					break;
				case StatisticKey.Emotions:
					if (entity is Character)
					{
						return GetList(Repository.Game.EmotionSystem.GetEmotionalStates((Character)entity));
					}
					break;
				case StatisticKey.Memories:
					if (entity is Monster)
					{
						return GetList(((Monster)entity).Memory);
					}
					break;
				case StatisticKey.Location:
					if (entity is Region)
					{
						return GetList(((Region)entity).Locations);
					}
					break;
			}

			// Reached by keys without a case and by entity types that no branch of the key
			// accepted.
			return new System.Collections.Generic.List<PersistEntity>();
		}

		/// <summary>
		/// Writes an integer statistic. A key or entity type with no matching branch is silently
		/// ignored. No range or minimum/maximum checks happen here, so any such rules are up to the
		/// setters called.
		/// </summary>
		public static void SetActorBasePropertyValue(StatisticKey key, PersistEntity entity, int value)
		{
			switch (key)
			{
				// The seven attribute keys all go through SetAttributeValue with the matching
				// AttributeType. GetAttributeStatisticKey below maps in the other direction.
				case StatisticKey.Charm:
					if (entity is AttributedActor)
					{
						((AttributedActor)entity).SetAttributeValue(AttributeType.Charm, value);
					}
					break;
				case StatisticKey.Finesse:
					if (entity is AttributedActor)
					{
						((AttributedActor)entity).SetAttributeValue(AttributeType.Finesse, value);
					}
					break;
				case StatisticKey.Fitness:
					if (entity is AttributedActor)
					{
						((AttributedActor)entity).SetAttributeValue(AttributeType.Fitness, value);
					}
					break;
				case StatisticKey.Insight:
					if (entity is AttributedActor)
					{
						((AttributedActor)entity).SetAttributeValue(AttributeType.Insight, value);
					}
					break;
				case StatisticKey.Intelligence:
					if (entity is AttributedActor)
					{
						((AttributedActor)entity).SetAttributeValue(AttributeType.Intelligence, value);
					}
					break;
				case StatisticKey.Luck:
					if (entity is AttributedActor)
					{
						((AttributedActor)entity).SetAttributeValue(AttributeType.Luck, value);
					}
					break;
				case StatisticKey.Strength:
					if (entity is AttributedActor)
					{
						((AttributedActor)entity).SetAttributeValue(AttributeType.Strength, value);
					}
					break;
				// Courage is stored only on Student. Other entities are left unchanged.
				case StatisticKey.Courage:
					if (entity is Student)
					{
						((Student)entity).Courage = value;
					}
					break;
				case StatisticKey.VitalityLevel:
					if (entity is AttributedActor)
					{
						((AttributedActor)entity).VitalityLevel = value;
					}
					break;
				case StatisticKey.VitalityMaximum:
					if (entity is AttributedActor)
					{
						((AttributedActor)entity).VitalityMaximum = value;
					}
					break;
				case StatisticKey.ParentalApproval:
					if (entity is Character)
					{
						((Character)entity).ParentalApproval = value;
					}
					break;
				case StatisticKey.Glory:
					if (entity is Character)
					{
						((Character)entity).Glory = value;
					}
					break;
				case StatisticKey.Money:
					if (entity is AttributedActor)
					{
						((AttributedActor)entity).Money = value;
					}
					break;
				// The two type tests are independent, not else-if, so an entity matching both gets
				// written twice. The value is narrowed to a byte before the enum cast: in the
				// default unchecked context, 257 becomes 1.
				case StatisticKey.Gender:
					if (entity is Actor)
					{
						((Actor)entity).Gender = (GenderType)(byte)value;
					}
					if (entity is Familiar)
					{
						((Familiar)entity).Gender = (GenderType)(byte)value;
					}
					break;
				// Only items and item instances take a size. A Character's size is computed from
				// its inventory in the getter and can't be set here.
				case StatisticKey.Size:
					if (entity is Item)
					{
						((Item)entity).Size = value;
					}
					else if (entity is ItemInstance)
					{
						((ItemInstance)entity).Size = value;
					}
					break;
				case StatisticKey.Concealability:
					if (entity is Item)
					{
						((Item)entity).Concealability = value;
					}
					else if (entity is ItemInstance)
					{
						((ItemInstance)entity).Concealability = value;
					}
					break;
				case StatisticKey.Durability:
					if (entity is Item)
					{
						((Item)entity).DurabilityMagnitude = value;
					}
					else if (entity is ItemInstance)
					{
						((ItemInstance)entity).DurabilityMagnitude = value;
					}
					break;
				case StatisticKey.Worth:
					if (entity is Item)
					{
						((Item)entity).Worth = value;
					}
					else if (entity is ItemInstance)
					{
						((ItemInstance)entity).Worth = value;
					}
					break;
				case StatisticKey.SkillLevelMaximum:
					if (entity is ActorSkill)
					{
						((ActorSkill)entity).LevelMaximum = value;
					}
					break;
				case StatisticKey.SkillLevelMinimum:
					if (entity is ActorSkill)
					{
						((ActorSkill)entity).LevelMinimum = value;
					}
					break;
				case StatisticKey.SkillLevel:
					if (entity is ActorSkill)
					{
						((ActorSkill)entity).Level = value;
					}
					break;
				case StatisticKey.SkillStep:
					if (entity is ActorSkill)
					{
						((ActorSkill)entity).Step = value;
					}
					break;
				// The train modifier is stored as a decimal scaled by 100: a value of 150 becomes
				// 1.5. For an ActorSkill, the write goes to its Skill object, not to the
				// ActorSkill itself.
				case StatisticKey.SkillTrainModifier:
					if (entity is Skill)
					{
						((Skill)entity).TrainModifier = value / 100m;
					}
					else if (entity is ActorSkill)
					{
						((ActorSkill)entity).Skill.TrainModifier = value / 100m;
					}
					break;
				case StatisticKey.RelationshipMaximum:
					if (entity is Relationship)
					{
						((Relationship)entity).LevelMaximum = value;
					}
					break;
				case StatisticKey.RelationshipMinimum:
					if (entity is Relationship)
					{
						((Relationship)entity).LevelMinimum = value;
					}
					break;
				case StatisticKey.RelationshipLevel:
					if (entity is Relationship)
					{
						((Relationship)entity).Level = value;
					}
					break;
				case StatisticKey.StressMaximum:
					if (entity is Stress)
					{
						((Stress)entity).LevelMaximum = value;
					}
					break;
				case StatisticKey.StressMinimum:
					if (entity is Stress)
					{
						((Stress)entity).LevelMinimum = value;
					}
					break;
				case StatisticKey.StressLevel:
					if (entity is Stress)
					{
						((Stress)entity).Level = value;
					}
					break;
				case StatisticKey.Duration:
					if (entity is ActionEntityBase)
					{
						((ActionEntityBase)entity).Duration = value;
					}
					break;
				// The value is narrowed through byte like Gender, so only its low 8 bits reach the
				// DurationType cast.
				case StatisticKey.DurationType:
					if (entity is ActionEntityBase)
					{
						((ActionEntityBase)entity).DurationType = (DurationType)(byte)value;
					}
					break;
				// The Location key is recognised but is a no-op for both reading and writing
				// integers; it is used only by the list getter.
				case StatisticKey.Location:
					break;
				case StatisticKey.ChanceOfDiscovery:
					if (entity is Location)
					{
						((Location)entity).ChanceOfDiscovery = value;
					}
					break;
				case StatisticKey.ChanceOfSuccess:
					if (entity is ActionEntityBase)
					{
						((ActionEntityBase)entity).SuccessChanceMagnitude = value;
					}
					break;
				case StatisticKey.ChanceOfFailure:
					if (entity is ActionEntityBase)
					{
						((ActionEntityBase)entity).FailureChanceMagnitude = value;
					}
					break;
				// A Character has no merit total of its own, so the write goes to its College. A
				// character without a college is left unchanged.
				case StatisticKey.MeritTotal:
					if (entity is Character)
					{
						Character character = (Character)entity;

						if (character.College != null)
						{
							character.College.MeritTotal = value;
						}
					}
					else if (entity is College)
					{
						((College)entity).MeritTotal = value;
					}
					break;
				case StatisticKey.ExtraCredit:
					if (entity is Study)
					{
						((Study)entity).ExtraCredit = value;
					}
					break;
				case StatisticKey.StudyLevel:
					if (entity is Study)
					{
						((Study)entity).Level = value;
					}
					break;
				case StatisticKey.DeceptionChance:
					if (entity is Student)
					{
						((Student)entity).Deception = value;
					}
					break;
				case StatisticKey.ProsecutionChance:
					if (entity is Student)
					{
						((Student)entity).Prosecution = value;
					}
					break;
			}
		}

		/// <summary>
		/// Mirror of the setter for integer statistics. A key or type with no branch returns 0,
		/// which the caller cannot tell apart from a real zero.
		/// </summary>
		public static int GetActorBasePropertyValue(StatisticKey key, PersistEntity entity)
		{
			switch (key)
			{
				case StatisticKey.Charm:
					if (entity is AttributedActor)
					{
						return ((AttributedActor)entity).GetAttributeValue(AttributeType.Charm);
					}
					break;
				case StatisticKey.Finesse:
					if (entity is AttributedActor)
					{
						return ((AttributedActor)entity).GetAttributeValue(AttributeType.Finesse);
					}
					break;
				case StatisticKey.Fitness:
					if (entity is AttributedActor)
					{
						return ((AttributedActor)entity).GetAttributeValue(AttributeType.Fitness);
					}
					break;
				case StatisticKey.Insight:
					if (entity is AttributedActor)
					{
						return ((AttributedActor)entity).GetAttributeValue(AttributeType.Insight);
					}
					break;
				case StatisticKey.Intelligence:
					if (entity is AttributedActor)
					{
						return ((AttributedActor)entity).GetAttributeValue(AttributeType.Intelligence);
					}
					break;
				case StatisticKey.Luck:
					if (entity is AttributedActor)
					{
						return ((AttributedActor)entity).GetAttributeValue(AttributeType.Luck);
					}
					break;
				case StatisticKey.Strength:
					if (entity is AttributedActor)
					{
						return ((AttributedActor)entity).GetAttributeValue(AttributeType.Strength);
					}
					break;
				case StatisticKey.Courage:
					if (entity is Student)
					{
						return ((Student)entity).Courage;
					}
					break;
				case StatisticKey.VitalityLevel:
					if (entity is AttributedActor)
					{
						return ((AttributedActor)entity).VitalityLevel;
					}
					break;
				case StatisticKey.VitalityMaximum:
					if (entity is AttributedActor)
					{
						return ((AttributedActor)entity).VitalityMaximum;
					}
					break;
				case StatisticKey.ParentalApproval:
					if (entity is Character)
					{
						return ((Character)entity).ParentalApproval;
					}
					break;
				case StatisticKey.Glory:
					if (entity is Character)
					{
						return ((Character)entity).Glory;
					}
					break;
				case StatisticKey.Money:
					if (entity is AttributedActor)
					{
						return ((AttributedActor)entity).Money;
					}
					break;
				case StatisticKey.Gender:
					if (entity is Actor)
					{
						// The enum is widened back to int, so a value written as 2 through the
						// setter reads back as 2.
						return (int)((Actor)entity).Gender;
					}
					if (entity is Familiar)
					{
						return (int)((Familiar)entity).Gender;
					}
					break;
				case StatisticKey.Size:
					if (entity is Item)
					{
						return ((Item)entity).Size;
					}
					else if (entity is ItemInstance)
					{
						return ((ItemInstance)entity).Size;
					}
					else if (entity is Character)
					{
						// A Character's size and concealability are computed by its inventory. If
						// there is no inventory, the case falls through and the result is 0.
						Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory((Character)entity);

						if (inventory != null)
						{
							return inventory.GetInventorySize();
						}
					}
					break;
				case StatisticKey.Concealability:
					if (entity is Item)
					{
						return ((Item)entity).Concealability;
					}
					else if (entity is ItemInstance)
					{
						return ((ItemInstance)entity).Concealability;
					}
					else if (entity is Character)
					{
						Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory((Character)entity);

						if (inventory != null)
						{
							return inventory.GetConcealability();
						}
					}
					break;
				case StatisticKey.Durability:
					if (entity is Item)
					{
						return ((Item)entity).DurabilityMagnitude;
					}
					else if (entity is ItemInstance)
					{
						return ((ItemInstance)entity).DurabilityMagnitude;
					}
					break;
				case StatisticKey.Worth:
					if (entity is Item)
					{
						return ((Item)entity).Worth;
					}
					else if (entity is ItemInstance)
					{
						return ((ItemInstance)entity).Worth;
					}
					break;
				case StatisticKey.SkillLevelMaximum:
					if (entity is ActorSkill)
					{
						return ((ActorSkill)entity).LevelMaximum;
					}
					break;
				case StatisticKey.SkillLevelMinimum:
					if (entity is ActorSkill)
					{
						return ((ActorSkill)entity).LevelMinimum;
					}
					break;
				case StatisticKey.SkillLevel:
					if (entity is ActorSkill)
					{
						return ((ActorSkill)entity).Level;
					}
					break;
				case StatisticKey.SkillStep:
					if (entity is ActorSkill)
					{
						return ((ActorSkill)entity).Step;
					}
					break;
				case StatisticKey.SkillTrainModifier:
					if (entity is Skill)
					{
						// The decimal is scaled back and truncated toward zero: 1.555 becomes
						// 155.5 and then 155. A value set as 155 becomes 1.55 and reads back as
						// 155.
						return (int)(((Skill)entity).TrainModifier * 100);
					}
					else if (entity is ActorSkill)
					{
						return (int)(((ActorSkill)entity).Skill.TrainModifier * 100);
					}
					break;
				case StatisticKey.RelationshipMaximum:
					if (entity is Relationship)
					{
						return ((Relationship)entity).LevelMaximum;
					}
					break;
				case StatisticKey.RelationshipMinimum:
					if (entity is Relationship)
					{
						return ((Relationship)entity).LevelMinimum;
					}
					break;
				case StatisticKey.RelationshipLevel:
					if (entity is Relationship)
					{
						return ((Relationship)entity).Level;
					}
					break;
				case StatisticKey.StressMaximum:
					if (entity is Stress)
					{
						return ((Stress)entity).LevelMaximum;
					}
					// For a Character, the stress maximum and level are computed by StressSystem.
					// The setter has no Character branch for them.
					if (entity is Character)
					{
						return Repository.Game.StressSystem.GetStressMaximum((Character)entity);
					}
					break;
				case StatisticKey.StressMinimum:
					if (entity is Stress)
					{
						return ((Stress)entity).LevelMinimum;
					}
					break;
				case StatisticKey.StressLevel:
					if (entity is Stress)
					{
						return ((Stress)entity).Level;
					}
					if (entity is Character)
					{
						return Repository.Game.StressSystem.GetStressLevel((Character)entity);
					}
					break;
				case StatisticKey.Duration:
					if (entity is ActionEntityBase)
					{
						return ((ActionEntityBase)entity).Duration;
					}
					break;
				case StatisticKey.DurationType:
					if (entity is ActionEntityBase)
					{
						return (int)((ActionEntityBase)entity).DurationType;
					}
					break;
				// Location always reads as 0.
				case StatisticKey.Location:
					break;
				case StatisticKey.ChanceOfDiscovery:
					if (entity is Location)
					{
						return ((Location)entity).ChanceOfDiscovery;
					}
					break;
				case StatisticKey.ChanceOfSuccess:
					if (entity is ActionEntityBase)
					{
						return ((ActionEntityBase)entity).SuccessChanceMagnitude;
					}
					break;
				case StatisticKey.ChanceOfFailure:
					if (entity is ActionEntityBase)
					{
						return ((ActionEntityBase)entity).FailureChanceMagnitude;
					}
					break;
				case StatisticKey.MeritTotal:
					if (entity is Character)
					{
						Character character = (Character)entity;

						// A character without a college reads 0, the same as a college whose total
						// is 0.
						if (character.College != null)
						{
							return character.College.MeritTotal;
						}
					}
					else if (entity is College)
					{
						return ((College)entity).MeritTotal;
					}
					break;
				case StatisticKey.ExtraCredit:
					if (entity is Study)
					{
						return ((Study)entity).ExtraCredit;
					}
					break;
				case StatisticKey.StudyLevel:
					if (entity is Study)
					{
						return ((Study)entity).Level;
					}
					break;
				case StatisticKey.DeceptionChance:
					if (entity is Student)
					{
						return ((Student)entity).Deception;
					}
					break;
				case StatisticKey.ProsecutionChance:
					if (entity is Student)
					{
						return ((Student)entity).Prosecution;
					}
					break;
			}

			return 0;
		}

		/// <summary>
		/// Removes element from the collection that key names on entity. Elements are converted
		/// with as, so an element of the wrong type becomes null before Remove is called. A key or
		/// type with no branch does nothing.
		/// </summary>
		public static void RemoveActorBasePropertyValueFromList(StatisticKey key, PersistEntity entity, PersistEntity element)
		{
			switch (key)
			{
				case StatisticKey.Abilities:
					if (entity is Character)
					{
						((Character)entity).Abilities.Remove(element as Ability);
						// Each branch ends with its own break so that no later type test is tried
						// once a match has been handled.
						break;
					}
					else if (entity is Familiar)
					{
						((Familiar)entity).Abilities.Remove(element as Ability);
						break;
					}
					else if (entity is Monster)
					{
						((Monster)entity).Abilities.Remove(element as Ability);
						break;
					}
					else if (entity is College)
					{
						((College)entity).Abilities.Remove(element as Ability);
						break;
					}
					else if (entity is ActionType)
					{
						((ActionType)entity).ActionEntities.Remove(element as Ability);
						break;
					}
					else if (entity is Item)
					{
						// Iterates over a copy of the links so that removing from the live
						// collection does not disturb the enumeration. Every link to the given
						// ability is removed, not just the first.
						List<ItemAbility> itemAbilities = new List<ItemAbility>(((Item)entity).Abilities);

						foreach (ItemAbility itemAbility in itemAbilities)
						{
							if (itemAbility.Ability == element as Ability)
							{
								((Item)entity).Abilities.Remove(itemAbility);
							}
						}

						break;
					}
					else if (entity is ItemInstance)
					{
						List<ItemAbility> itemAbilities = new List<ItemAbility>(((ItemInstance)entity).Abilities);

						foreach (ItemAbility itemAbility in itemAbilities)
						{
							if (itemAbility.Ability == element as Ability)
							{
								((ItemInstance)entity).Abilities.Remove(itemAbility);
							}
						}

						break;
					}
					else if (entity is Location)
					{
						((Location)entity).Abilities.Remove(element as Ability);
					}
					break;
				case StatisticKey.Actions:
					if (entity is Character)
					{
						((Character)entity).Actions.Remove(element as ContentModel.Action);
					}
					else if (entity is ActionType)
					{
						((ActionType)entity).ActionEntities.Remove(element as ContentModel.Action);
					}
					break;
				case StatisticKey.Instructors:
					if (entity is Clazz)
					{
						// Single-valued references are cleared only when they currently hold
						// element. Anything else is left untouched.
						if (element == ((Clazz)entity).Instructor)
						{
							((Clazz)entity).Instructor = null;
						}
					}
					else if (entity is College)
					{
						((College)entity).Instructors.Remove(element as Instructor);
					}
					break;
				case StatisticKey.Classes:
					if (entity is Character)
					{
						((Character)entity).StudyClasses.Remove(element as Clazz);
					}
					else if (entity is Instructor)
					{
						((Instructor)entity).Clazzes.Remove(element as Clazz);
					}
					break;
				case StatisticKey.Colleges:
					if (entity is Character)
					{
						// The college is cleared only when element is the character's current
						// college. The college's own Students collection is not touched on this
						// path.
						if (element == ((Character)entity).College)
						{
							((Character)entity).College = null;
						}
					}
					break;
				case StatisticKey.Cliques:
					if (entity is Character)
					{
						if (element == ((Character)entity).Clique)
						{
							((Character)entity).Clique = null;
						}
					}
					break;
				case StatisticKey.Characters:
					if (entity is Clique)
					{
						((Clique)entity).Characters.Remove(element as Character);

						// This case updates both sides of the link: it removes the character from
						// the group and clears or removes the back-reference on the character.
						// Here element must be a non-null Character, because it is cast directly.
						if (((Character)element).Clique == entity)
						{
							((Character)element).Clique = null;
						}
					}
					else if (entity is Clazz)
					{
						((Clazz)entity).Characters.Remove(element as Character);

						((Character)element).StudyClasses.Remove((Clazz)entity);
					}
					else if (entity is College)
					{
						((College)entity).Students.Remove(element as Character);

						if (((Character)element).College == entity)
						{
							((Character)element).College = null;
						}
					}
					break;
				case StatisticKey.Emotions:
					// Removal happens only when the element is among the character's current
					// emotional states. It goes through EmotionSystem, with
					// SystemObjects.DeusExMachina passed as the first argument.
					if (entity is Character && Repository.Game.EmotionSystem.GetEmotionalStates(((Character)entity)).Contains(element as Emotion))
					{
						Repository.Game.EmotionSystem.RemoveEmotionalState(Repository.Game.SystemObjects.DeusExMachina, (Character)entity, (Emotion)element);
					}
					break;
				case StatisticKey.Spells:
					// Spells is recognised but has no removal behaviour.
					break;
			}
		}

		#endregion

		#region Static members

		/// <summary>
		/// Runs once, before the class is first used. Enum.GetValues gives the keys in ascending
		/// order of their underlying values, and Unknown is dropped from the cached array.
		/// </summary>
		static StatisticKeyHelper()
		{
			List<StatisticKey> keys = new List<StatisticKey>();

			foreach (StatisticKey key in Enum.GetValues(typeof(StatisticKey)))
			{
				if (key != StatisticKey.Unknown)
				{
					keys.Add(key);
				}
			}

			_keys = keys.ToArray();
		}

		/// <summary>
		/// Returns the shared cached array, which lists every key except Unknown.
		/// </summary>
		public static StatisticKey[] Keys
		{
			get
			{
				return _keys;
			}
		}

		/// <summary>
		/// Treats the key's low byte as its category. Values 0 to 127 are integer statistics, read
		/// and written by the methods above.
		/// </summary>
		public static bool IsIntKey(StatisticKey key)
		{
			return (byte)key < (byte)128;
		}

		/// <summary>
		/// Values 128 to 255 are object keys, handled by the list methods. Together with IsIntKey,
		/// each byte value falls into exactly one category: for example, 130 is an object key and 5
		/// is an int key.
		/// </summary>
		public static bool IsObjectKey(StatisticKey key)
		{
			return (byte)key > (byte)127;
		}

		/// <summary>
		/// Returns entity unchanged unless both arguments are non-null and additionalSynchronizing
		/// is an ActionEntityBase. In that case, a new TwoObjectKey pairing the two is created
		/// through RootDB on every call, filled in, and returned in place of entity.
		/// </summary>
		public static PersistEntity GetSynchronizingEntity(PersistEntity entity, PersistEntity additionalSynchronizing)
		{
			if (additionalSynchronizing == null || entity == null)
				return entity;

			if (additionalSynchronizing is ActionEntityBase)
			{
				TwoObjectKey key = Repository.Game.RootDB.CreateAndSaveObject<TwoObjectKey>();

				key.FirstObject = entity;
				key.SecondObject = additionalSynchronizing;

				return key;
			}

			return entity;
		}

		/// <summary>
		/// Reverse of the attribute branches in the setter and getter. Unknown maps to Unknown, and
		/// any AttributeType not listed throws ArgumentOutOfRangeException.
		/// </summary>
		public static StatisticKey GetAttributeStatisticKey(AttributeType attributeType)
		{
			switch (attributeType)
			{
				case AttributeType.Fitness:
					return StatisticKey.Fitness;
				case AttributeType.Finesse:
					return StatisticKey.Finesse;
				case AttributeType.Charm:
					return StatisticKey.Charm;
				case AttributeType.Strength:
					return StatisticKey.Strength;
				case AttributeType.Intelligence:
					return StatisticKey.Intelligence;
				case AttributeType.Insight:
					return StatisticKey.Insight;
				case AttributeType.Luck:
					return StatisticKey.Luck;
				case AttributeType.Unknown:
					return StatisticKey.Unknown;
				case AttributeType.Channel:
					return StatisticKey.Channel;
				case AttributeType.Cunning:
					return StatisticKey.Cunning;
				case AttributeType.DuelСapability:
					return StatisticKey.DuelCapability;
				case AttributeType.Enviroment:
					return StatisticKey.Enviroment;
				case AttributeType.Power:
					return StatisticKey.Power;
				case AttributeType.Resolve:
					return StatisticKey.Resolve;
				default:
					throw new ArgumentOutOfRangeException("attributeType");
			}
		}

		/// <summary>
		/// Compares exact Type objects, so subclasses of these types do not match and return
		/// Unknown. Item maps to ItemTemplates, not to an instance key.
		/// </summary>
		public static StatisticKey GetStatisticKeyByEntityType(Type entityType)
		{
			if (entityType == typeof(Ability))
			{
				return StatisticKey.Abilities;
			}
			else if (entityType == typeof(ContentModel.Action))
			{
				return StatisticKey.Actions;
			}
			else if (entityType == typeof(Item))
			{
				return StatisticKey.ItemTemplates;
			}
			else if (entityType == typeof(Memory))
			{
				return StatisticKey.Memories;
			}
			else if (entityType == typeof(Pheme))
			{
				return StatisticKey.Phemes;
			}
			else if (entityType == typeof(Spell))
			{
				return StatisticKey.Spells;
			}
			return StatisticKey.Unknown;
		}

		/// <summary>
		/// Parses a key name with Enum.Parse, which is case-sensitive: "Charm" gives Charm, while
		/// "charm", an empty string or null gives Unknown, because every exception is swallowed.
		/// Enum.Parse also accepts numeric strings.
		/// </summary>
		public static StatisticKey GetKey(string keyString)
		{
			StatisticKey key = StatisticKey.Unknown;

			try
			{
				key = (StatisticKey)Enum.Parse(typeof(StatisticKey), keyString);
			}
			catch
			{
			}

			return key;
		}
		#endregion

		#region Utility methods

		/// <summary>
		/// Keeps only non-null, not-yet-seen elements whose ObjectType string equals
		/// listType.FullName. Order is kept by first occurrence, and a null collection gives an
		/// empty list. Contains is a linear search, so large collections cost quadratic time.
		/// </summary>
		private static System.Collections.Generic.List<PersistEntity> GetList(IEnumerable collection, Type listType)
		{
			System.Collections.Generic.List<PersistEntity> list = new System.Collections.Generic.List<PersistEntity>();

			if (collection != null)
			{
				foreach (PersistEntity element in collection)
				{
					if (element != null && !list.Contains(element) && element.ObjectType == listType.FullName)
					{
						list.Add(element);
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Same as the typed overload but without the type filter. Every element must cast to
		/// PersistEntity, because the foreach casts each one.
		/// </summary>
		private static System.Collections.Generic.List<PersistEntity> GetList(IEnumerable collection)
		{
			System.Collections.Generic.List<PersistEntity> list = new System.Collections.Generic.List<PersistEntity>();

			if (collection != null)
			{
				foreach (PersistEntity element in collection)
				{
					if (element != null && !list.Contains(element))
					{
						list.Add(element);
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Wraps a single reference as a list of one item, or zero items when it is null.
		/// </summary>
		private static System.Collections.Generic.List<PersistEntity> GetList(PersistEntity entity)
		{
			System.Collections.Generic.List<PersistEntity> list = new System.Collections.Generic.List<PersistEntity>();

			if (entity != null)
			{
				list.Add(entity);
			}

			return list;
		}

		#endregion

		#region System methods

		/// <summary>
		/// Copies a typed sequence into a new list so that it can be passed to AddRange on a
		/// List&lt;PersistEntity&gt;. A null sequence gives an empty list. Nulls and duplicates
		/// inside the sequence are kept.
		/// </summary>
		private static IEnumerable<PersistEntity> CastToEnumerable<T>(IEnumerable<T> values) where T : PersistEntity
		{
			List<PersistEntity> entities = new List<PersistEntity>();

			if (values != null)
			{
				foreach (var item in values)
					entities.Add(item);
			}

			return entities;
		}

		#endregion
	}
}
