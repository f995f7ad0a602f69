/*
 * Keeps one persisted Relationship object per pair of actors. The pair's level, minimum and
 * maximum are stored in the StatisticSystem's entity statistic for that relationship, and each
 * relationship is listed under the Relationships statistic of the actors it joins. Nearly every
 * public method goes through GetRelationship. It searches both actors' lists, adds an existing
 * relationship to the first actor's list if only the second lists it, and otherwise creates and
 * saves a new one, so even queries such as IsHighRelationship can add data. Increase methods send
 * a delta under an ExistenceCondition, Set methods write an absolute value, and Expand methods
 * write an absolute value bounded by the stored range. Every writer except ExpandRelationshipLevel
 * bounds pairs that include an Instructor to -10..10 on the side the value moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telmero.DateAndTime;
using Telmero.Statistic;
using Telmero.Storage;
using ContentModel;

namespace Telmero.GameSystems
{
    /// <summary>
    /// Declares no fields of its own. All relationship data is read from and written to
    /// Repository.Game's RootDB and StatisticSystem, so its state lives in those shared stores.
    /// </summary>
    [Serializable]
    public class RelationshipSystem : BaseSystem
    {
        /// <summary>
        /// Predicate for the private GetRelationships overload: returning true keeps the
        /// relationship. Passing null instead of a delegate keeps every entry.
        /// </summary>
        public delegate bool FilterRelationshipsDelegate(Relationship relationship);

        /// <summary>
        /// Links the character to every Student in RootDB, then to every Instructor. It skips the
        /// character itself and any actor already listed for it, so a repeated call only adds pairs
        /// that are still missing.
        /// </summary>
        public void InitializeCharacter(Character character)
        {
            CreateRelationshipBetweenCharacterAndCharacters(character);
            CreateRelationshipBetweenCharacterAndInstructors(character);
        }

        /// <summary>
        /// The value sent to ChangeValue is the delta, not the absolute target. The other Increase
        /// methods pass targetLevel - level as well. Only Instructor pairs are clamped, and the
        /// stored minimum and maximum are not consulted here.
        /// </summary>
        public SystemExecutionResult IncreaseRelationshipLevel(Actor firstActor, Actor secondActor, int levels,
                                                               ExistenceCondition condition)
        {
            // The identity test runs before the null test, so two null actors also fail here with
            // DefaultFailure.
            if (firstActor == secondActor)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            if (firstActor == null || secondActor == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Once the checks above pass, GetRelationship returns either the existing relationship
            // or a newly created and saved one.
            EntityStatistic relationshipStatistic =
                Repository.Game.StatisticSystem.GetEntityStatistic(GetRelationship(firstActor, secondActor));
            int level = relationshipStatistic.GetValue(StatisticKey.RelationshipLevel);
            int targetLevel = level + levels;

            // Example: level 8 with levels 5 gives targetLevel 13, which is capped to 10, so
            // ChangeValue receives a delta of 2. For a pair without an Instructor the delta stays
            // 5.
            if (firstActor is Instructor || secondActor is Instructor)
            {
                if (targetLevel > 10)
                {
                    targetLevel = 10;
                }
                else if (targetLevel < -10)
                {
                    targetLevel = -10;
                }
            }

            relationshipStatistic.ChangeValue(StatisticKey.RelationshipLevel, condition, targetLevel - level);

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Moves the upper bound by a delta under the given condition. Lowering fails if the
        /// maximum already sits below the minimum; otherwise it stops at the minimum. Raising is
        /// capped at 10 only for Instructor pairs.
        /// </summary>
        public SystemExecutionResult IncreaseRelationshipMaximum(Actor firstActor, Actor secondActor, int levels,
                                                                 ExistenceCondition condition)
        {
            if (firstActor == secondActor)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            if (firstActor == null || secondActor == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            EntityStatistic relationshipStatistic =
                Repository.Game.StatisticSystem.GetEntityStatistic(GetRelationship(firstActor, secondActor));
            int level = relationshipStatistic.GetValue(StatisticKey.RelationshipMaximum);
            int levelMinimum = relationshipStatistic.GetValue(StatisticKey.RelationshipMinimum);
            int targetLevel = level + levels;

            // Example: maximum 6, minimum 2 and levels -7 give targetLevel -1. That is raised to
            // 2, so the delta sent is -4.
            if (levels < 0)
            {
                if (level < levelMinimum)
                {
                    return SystemExecutionResult.DefaultFailure;
                }

                if (targetLevel < levelMinimum)
                {
                    targetLevel = levelMinimum;
                }
            }

            // The cap applies in either direction of levels. Example: a stored maximum of 12 with
            // levels 1 gives 13, capped to 10, which sends a delta of -2.
            if (firstActor is Instructor || secondActor is Instructor)
            {
                if (targetLevel > 10)
                {
                    targetLevel = 10;
                }
            }

            relationshipStatistic.ChangeValue(StatisticKey.RelationshipMaximum, condition, targetLevel - level);

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Mirror of IncreaseRelationshipMaximum for the lower bound. Raising fails if the minimum
        /// already exceeds the maximum; otherwise it stops at the maximum. Lowering is floored at
        /// -10 only for Instructor pairs.
        /// </summary>
        public SystemExecutionResult IncreaseRelationshipMinimum(Actor firstActor, Actor secondActor, int levels,
                                                                 ExistenceCondition condition)
        {
            if (firstActor == secondActor)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            if (firstActor == null || secondActor == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            EntityStatistic relationshipStatistic =
                Repository.Game.StatisticSystem.GetEntityStatistic(GetRelationship(firstActor, secondActor));
            int levelMaximum = relationshipStatistic.GetValue(StatisticKey.RelationshipMaximum);
            int level = relationshipStatistic.GetValue(StatisticKey.RelationshipMinimum);
            int targetLevel = level + levels;

            // Example: minimum -3, maximum 4 and levels 9 give targetLevel 6. That is lowered to
            // 4, so the delta sent is 7.
            if (levels > 0)
            {
                if (levelMaximum < level)
                {
                    return SystemExecutionResult.DefaultFailure;
                }

                if (targetLevel > levelMaximum)
                {
                    targetLevel = levelMaximum;
                }
            }

            if (firstActor is Instructor || secondActor is Instructor)
            {
                if (targetLevel < -10)
                {
                    targetLevel = -10;
                }
            }

            relationshipStatistic.ChangeValue(StatisticKey.RelationshipMinimum, condition, targetLevel - level);

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Writes an absolute level with no ExistenceCondition, bounded by the stored minimum and
        /// maximum. Unlike the Increase methods it returns DefaultFailure for a null relationship
        /// or statistic, and it applies no Instructor cap.
        /// </summary>
        public SystemExecutionResult ExpandRelationshipLevel(Actor firstActor, Actor secondActor, int levels)
        {
            if (firstActor == secondActor)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            if (firstActor == null || secondActor == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            Relationship relationship = GetRelationship(firstActor, secondActor);

            if (relationship == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            EntityStatistic relationshipStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(relationship);

            if (relationshipStatistic == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            int levelMinimum = relationshipStatistic.GetValue(StatisticKey.RelationshipMinimum);
            int levelMaximum = relationshipStatistic.GetValue(StatisticKey.RelationshipMaximum);
            // The starting value comes from the Relationship object's Level property, while the
            // result is written to the RelationshipLevel statistic.
            int targetLevel = relationship.Level + levels;

            // Raising fails when Level is already at or above the maximum. Example: Level 7,
            // maximum 9 and levels 5 give 12, which is stored as 9.
            if (levels > 0)
            {
                if (relationship.Level >= levelMaximum)
                {
                    return SystemExecutionResult.DefaultFailure;
                }
                if (targetLevel > levelMaximum)
                {
                    targetLevel = levelMaximum;
                }
            }
            else if (levels < 0)
            {
                // Lowering fails only when Level is strictly below the minimum, so a Level equal
                // to the minimum passes and is written back unchanged. Example: Level -6, minimum
                // -8 and levels -4 give -10, which is stored as -8.
                if (relationship.Level < levelMinimum)
                {
                    return SystemExecutionResult.DefaultFailure;
                }
                if (targetLevel < levelMinimum)
                {
                    targetLevel = levelMinimum;
                }
            }

            // With levels 0 neither branch runs, and the Level property's value is written into
            // the statistic as is.
            relationshipStatistic.SetValue(StatisticKey.RelationshipLevel, targetLevel);

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Absolute-write counterpart of IncreaseRelationshipMaximum, with no ExistenceCondition.
        /// It starts from the Relationship's LevelMaximum property rather than from the statistic.
        /// </summary>
        public SystemExecutionResult ExpandRelationshipMaximum(Actor firstActor, Actor secondActor, int levels)
        {
            if (firstActor == secondActor)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            if (firstActor == null || secondActor == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            Relationship relationship = GetRelationship(firstActor, secondActor);
            EntityStatistic relationshipStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(relationship);
            int levelMinimum = relationshipStatistic.GetValue(StatisticKey.RelationshipMinimum);
            int targetLevel = relationship.LevelMaximum + levels;

            // Example: LevelMaximum 5, minimum 3 and levels -4 give 1, which is raised to 3. A
            // positive levels is only limited by the Instructor cap below.
            if (levels < 0)
            {
                if (relationship.LevelMaximum < levelMinimum)
                {
                    return SystemExecutionResult.DefaultFailure;
                }
                if (targetLevel < levelMinimum)
                {
                    targetLevel = levelMinimum;
                }
            }

            if (firstActor is Instructor || secondActor is Instructor)
            {
                if (targetLevel > 10)
                {
                    targetLevel = 10;
                }
            }

            relationshipStatistic.SetValue(StatisticKey.RelationshipMaximum, targetLevel);

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Absolute-write counterpart of IncreaseRelationshipMinimum, starting from the
        /// Relationship's LevelMinimum property. Raising fails only when LevelMinimum is strictly
        /// above the maximum.
        /// </summary>
        public SystemExecutionResult ExpandRelationshipMinimum(Actor firstActor, Actor secondActor, int levels)
        {
            if (firstActor == secondActor)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            if (firstActor == null || secondActor == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            Relationship relationship = GetRelationship(firstActor, secondActor);
            EntityStatistic relationshipStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(relationship);
            int levelMaximum = relationshipStatistic.GetValue(StatisticKey.RelationshipMaximum);
            int targetLevel = relationship.LevelMinimum + levels;

            // Example: LevelMinimum -2, maximum 4 and levels 10 give 8, which is lowered to 4.
            if (levels > 0)
            {
                if (relationship.LevelMinimum > levelMaximum)
                {
                    return SystemExecutionResult.DefaultFailure;
                }
                if (targetLevel > levelMaximum)
                {
                    targetLevel = levelMaximum;
                }
            }

            if (firstActor is Instructor || secondActor is Instructor)
            {
                if (targetLevel < -10)
                {
                    targetLevel = -10;
                }
            }

            relationshipStatistic.SetValue(StatisticKey.RelationshipMinimum, targetLevel);

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Writes an absolute level through the condition-less SetValue and ignores the stored
        /// minimum and maximum. Only Instructor pairs are clamped; for example 14 becomes 10 and
        /// -12 becomes -10.
        /// </summary>
        public SystemExecutionResult SetRelationshipLevel(Actor firstActor, Actor secondActor, int level)
        {
            if (firstActor == secondActor)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            if (firstActor == null || secondActor == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            int tempLevel = level;

            if (firstActor is Instructor || secondActor is Instructor)
            {
                if (tempLevel > 10)
                {
                    tempLevel = 10;
                }
                else if (tempLevel < -10)
                {
                    tempLevel = -10;
                }
            }

            Repository.Game.StatisticSystem.GetEntityStatistic(GetRelationship(firstActor, secondActor))
                .SetValue(StatisticKey.RelationshipLevel, tempLevel);

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Same clamping as the overload above, but the write goes through SetValue with the given
        /// ExistenceCondition.
        /// </summary>
        public SystemExecutionResult SetRelationshipLevel(Actor firstActor, Actor secondActor, int level,
                                                          ExistenceCondition condition)
        {
            if (firstActor == secondActor)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            if (firstActor == null || secondActor == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            int tempLevel = level;

            if (firstActor is Instructor || secondActor is Instructor)
            {
                if (tempLevel > 10)
                {
                    tempLevel = 10;
                }
                else if (tempLevel < -10)
                {
                    tempLevel = -10;
                }
            }

            EntityStatistic relationshipStatistic =
                Repository.Game.StatisticSystem.GetEntityStatistic(GetRelationship(firstActor, secondActor));
            relationshipStatistic.SetValue(StatisticKey.RelationshipLevel, condition, tempLevel);

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// A requested maximum below the stored minimum fails before any capping. For an Instructor
        /// pair, a value above 10 is then stored as 10; for example, minimum 3 and level 15 store
        /// 10.
        /// </summary>
        public SystemExecutionResult SetRelationshipMaximum(Actor firstActor, Actor secondActor, int level,
                                                            ExistenceCondition condition)
        {
            if (firstActor == secondActor)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            if (firstActor == null || secondActor == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            EntityStatistic relationshipStatistic =
                Repository.Game.StatisticSystem.GetEntityStatistic(GetRelationship(firstActor, secondActor));
            int levelMinimum = relationshipStatistic.GetValue(StatisticKey.RelationshipMinimum);
            int tempLevel = level;

            if (tempLevel < levelMinimum)
            {
                return SystemExecutionResult.DefaultFailure;
            }
            if (firstActor is Instructor || secondActor is Instructor)
            {
                if (tempLevel > 10)
                {
                    tempLevel = 10;
                }
            }

            relationshipStatistic.SetValue(StatisticKey.RelationshipMaximum, condition, tempLevel);

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Mirror of SetRelationshipMaximum: a value above the stored maximum fails, and for an
        /// Instructor pair a value below -10 is stored as -10.
        /// </summary>
        public SystemExecutionResult SetRelationshipMinimum(Actor firstActor, Actor secondActor, int level,
                                                            ExistenceCondition condition)
        {
            if (firstActor == secondActor)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            if (firstActor == null || secondActor == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            EntityStatistic relationshipStatistic =
                Repository.Game.StatisticSystem.GetEntityStatistic(GetRelationship(firstActor, secondActor));
            int levelMaximum = relationshipStatistic.GetValue(StatisticKey.RelationshipMaximum);
            int tempLevel = level;

            if (tempLevel > levelMaximum)
            {
                return SystemExecutionResult.DefaultFailure;
            }
            if (firstActor is Instructor || secondActor is Instructor)
            {
                if (tempLevel < -10)
                {
                    tempLevel = -10;
                }
            }

            relationshipStatistic.SetValue(StatisticKey.RelationshipMinimum, condition, tempLevel);


            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Calls ExpandRelationshipLevel for each listed character in turn and discards the
        /// results. A pair that fails, such as the same character or a bound already reached, is
        /// passed over while the remaining pairs still change. The call goes through
        /// Repository.Game.RelationshipSystem rather than through this instance.
        /// </summary>
        public void ExpandRelationships(Character firstCharacter, IEnumerable<Character> secondCharacters, int levels)
        {
            foreach (Character character in secondCharacters)
            {
                Repository.Game.RelationshipSystem.ExpandRelationshipLevel(firstCharacter, character, levels);
            }
        }

        /// <summary>
        /// A level of 5 or more is High, -5 or less is Low, and anything between is Median. For
        /// example, 4 gives Median and -5 gives Low.
        /// </summary>
        public RelationshipType GetRelationshipType(int level)
        {
            if (level >= 5)
            {
                return RelationshipType.High;
            }
            if (level <= -5)
            {
                return RelationshipType.Low;
            }
            return RelationshipType.Median;
        }

        /// <summary>
        /// These three read the level through GetRelationshipLevel, so asking about a pair with no
        /// relationship creates one first. A null or identical actor gives level 0, which counts as
        /// Median.
        /// </summary>
        public bool IsHighRelationship(Actor firstActor, Actor secondActor)
        {
            return IsCorrectRelationshipTypeBetweenActors(firstActor, secondActor, RelationshipType.High);
        }

        public bool IsMedianRelationship(Actor firstActor, Actor secondActor)
        {
            return IsCorrectRelationshipTypeBetweenActors(firstActor, secondActor, RelationshipType.Median);
        }

        public bool IsLowRelationship(Actor firstActor, Actor secondActor)
        {
            return IsCorrectRelationshipTypeBetweenActors(firstActor, secondActor, RelationshipType.Low);
        }

        /// <summary>
        /// Returns the Instructor at the other end of each relationship in the actor's own list.
        /// The level overload below keeps only relationships whose level equals the given value
        /// exactly.
        /// </summary>
        public List<Instructor> GetInstructors(Actor actor)
        {
            return GetInstructorsFromList(actor, GetRelationships(actor));
        }

        public List<Instructor> GetInstructors(Actor actor, int level)
        {
            return GetInstructorsFromList(actor, GetRelationships(actor, level));
        }

        /// <summary>
        /// Keeps every instructor tied at the highest level. Starting from int.MinValue means the
        /// first instructor always sets the rating, and any higher level clears the list before
        /// adding. Example: levels 3, 7, 7 return the last two instructors. The list is empty when
        /// the actor has no instructor relationships.
        /// </summary>
        public List<Instructor> GetHighestRelationshipInstructors(Actor actor)
        {
            List<Instructor> instructors = new List<Instructor>();
            int rating = int.MinValue;

            foreach (Instructor instructor in GetInstructors(actor))
            {
                int relationshipRating = Repository.Game.RelationshipSystem.GetRelationshipLevel(actor, instructor);

                if (relationshipRating > rating)
                {
                    rating = relationshipRating;
                    instructors.Clear();
                }

                if (rating == relationshipRating)
                {
                    instructors.Add(instructor);
                }
            }

            return instructors;
        }

        /// <summary>
        /// Characters at the other end of the actor's listed relationships; the level overload
        /// matches the level exactly.
        /// </summary>
        public List<Character> GetCharacters(Actor actor)
        {
            return GetCharactersFromList(actor, GetRelationships(actor));
        }

        public List<Character> GetCharacters(Actor actor, int level)
        {
            return GetCharactersFromList(actor, GetRelationships(actor, level));
        }

        /// <summary>
        /// Each candidate's level is looked up again through GetRelationshipLevel on the
        /// relationship's own two actors, and therefore through GetRelationship. Low means -5 or
        /// below.
        /// </summary>
        public List<Character> GetLowRelationshipCharacters(Actor actor)
        {
            return GetCharactersFromList(actor,
                                         GetRelationships(actor,
                                                          relationship =>
                                                          IsCorrectRelationshipTypeBetweenActors(
                                                              relationship.FirstActor, relationship.SecondActor,
                                                              RelationshipType.Low)));
        }

        /// <summary>
        /// Same lookup as the Low variant; High means 5 or above.
        /// </summary>
        public List<Character> GetHighRelationshipCharacters(Actor actor)
        {
            return GetCharactersFromList(actor,
                                         GetRelationships(actor,
                                                          relationship =>
                                                          IsCorrectRelationshipTypeBetweenActors(
                                                              relationship.FirstActor, relationship.SecondActor,
                                                              RelationshipType.High)));
        }

        /// <summary>
        /// Reads each relationship's level statistic directly. A level of 0 counts here, so this
        /// list covers both the negative and the zero-level characters.
        /// </summary>
        public List<Character> GetNonPositiveRelationshipCharacters(Actor actor)
        {
            return GetCharactersFromList(actor, GetRelationships(actor, relationship =>
                                                                        {
                                                                            EntityStatistic relationshipStatistic =
                                                                                Repository.Game.StatisticSystem.
                                                                                    GetEntityStatistic(relationship);
                                                                            int level =
                                                                                relationshipStatistic.GetValue(
                                                                                    StatisticKey.RelationshipLevel);
                                                                            return level <= 0;
                                                                        }));
        }

        /// <summary>
        /// Strictly below 0.
        /// </summary>
        public List<Character> GetNegativeRelationshipCharacters(Actor actor)
        {
            return GetCharactersFromList(actor, GetRelationships(actor, relationship =>
                                                                        {
                                                                            EntityStatistic relationshipStatistic =
                                                                                Repository.Game.StatisticSystem.
                                                                                    GetEntityStatistic(relationship);
                                                                            int level =
                                                                                relationshipStatistic.GetValue(
                                                                                    StatisticKey.RelationshipLevel);
                                                                            return level < 0;
                                                                        }));
        }

        /// <summary>
        /// Strictly above 0, so relationships at exactly 0 appear in neither this list nor the
        /// negative one.
        /// </summary>
        public List<Character> GetPositiveRelationshipCharacters(Actor actor)
        {
            return GetCharactersFromList(actor, GetRelationships(actor, relationship =>
                                                                        {
                                                                            EntityStatistic relationshipStatistic =
                                                                                Repository.Game.StatisticSystem.
                                                                                    GetEntityStatistic(relationship);
                                                                            int level =
                                                                                relationshipStatistic.GetValue(
                                                                                    StatisticKey.RelationshipLevel);
                                                                            return level > 0;
                                                                        }));
        }

        /// <summary>
        /// Every Relationship entry in the actor's Relationships statistic, unfiltered.
        /// </summary>
        public List<Relationship> GetRelationships(Actor actor)
        {
            return GetRelationships(actor, null);
        }

        /// <summary>
        /// Null or identical actors return null. The first actor's list is searched, then the
        /// second's. If neither lists the pair, a new relationship is created and listed for both.
        /// If only the second lists it, it is added to the first actor's list too. If only the
        /// first lists it, the second's list is left as it is.
        /// </summary>
        public Relationship GetRelationship(Actor firstActor, Actor secondActor)
        {
            if (firstActor == null || secondActor == null || firstActor == secondActor)
            {
                return null;
            }

            Relationship firstRelationship = FindRelationship(firstActor, secondActor);
            Relationship secondRelationship = FindRelationship(secondActor, firstActor);

            if (firstRelationship == null && secondRelationship == null)
            {
                return CreateRelationshipBetweenActors(firstActor, secondActor);
            }

            if (firstRelationship == null)
            {
                // SetRelationShip records the existing object under the first actor with a new
                // RelationshipCondition, so later lookups from this side find it directly.
                firstRelationship = SetRelationShip(firstActor, secondRelationship);
            }

            return firstRelationship;
        }

        /// <summary>
        /// Returns 0 when GetRelationship gives null, that is for a null or identical actor.
        /// </summary>
        public int GetRelationshipLevel(Actor firstActor, Actor secondActor)
        {
            Relationship relationship = GetRelationship(firstActor, secondActor);

            if (relationship != null)
            {
                EntityStatistic relationshipStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(relationship);
                return relationshipStatistic.GetValue(StatisticKey.RelationshipLevel);
            }

            return 0;
        }

        private void CreateRelationshipBetweenCharacterAndInstructors(Actor character)
        {
            // The candidate list is every Instructor object in RootDB.
            CreateRelationshipBetweenCharacterAndActors(character,
                                                        Repository.Game.RootDB.GetList(typeof (Instructor)));
        }

        private void CreateRelationshipBetweenCharacterAndCharacters(Actor character)
        {
            // The candidate list is every Student object in RootDB.
            CreateRelationshipBetweenCharacterAndActors(character,
                                                        Repository.Game.RootDB.GetList(typeof (Student)));
        }

        private bool IsCorrectRelationshipTypeBetweenActors(Actor firstActor, Actor secondActor,
                                                            RelationshipType relationshipType)
        {
            return GetRelationshipType(GetRelationshipLevel(firstActor, secondActor)) == relationshipType;
        }

        /// <summary>
        /// Whichever end of a relationship is the given actor, the opposite end is added if it is
        /// an Instructor. Duplicates are not removed, so a relationship listed twice yields that
        /// instructor twice.
        /// </summary>
        private List<Instructor> GetInstructorsFromList(Actor actor, IEnumerable<Relationship> relationshipList)
        {
            List<Instructor> instructors = new List<Instructor>();

            foreach (Relationship relationship in relationshipList)
            {
                if (relationship.SecondActor == actor && relationship.FirstActor is Instructor)
                {
                    instructors.Add((Instructor) relationship.FirstActor);
                }
                if (relationship.FirstActor == actor && relationship.SecondActor is Instructor)
                {
                    instructors.Add((Instructor) relationship.SecondActor);
                }
            }

            return instructors;
        }

        /// <summary>
        /// Same scheme as GetInstructorsFromList, keeping Character ends instead.
        /// </summary>
        private List<Character> GetCharactersFromList(Actor actor, IEnumerable<Relationship> relationshipList)
        {
            List<Character> characters = new List<Character>();
            foreach (Relationship relationship in relationshipList)
            {
                if (relationship.SecondActor == actor && relationship.FirstActor is Character)
                {
                    characters.Add((Character) relationship.FirstActor);
                }
                if (relationship.FirstActor == actor && relationship.SecondActor is Character)
                {
                    characters.Add((Character) relationship.SecondActor);
                }
            }

            return characters;
        }

        /// <summary>
        /// Exact match on the RelationshipLevel statistic; for example, level 3 keeps only
        /// relationships at 3.
        /// </summary>
        private List<Relationship> GetRelationships(PersistEntity actor, int level)
        {
            return GetRelationships(actor,
                                    relationship =>
                                    {
                                        EntityStatistic relationshipStatistic =
                                            Repository.Game.StatisticSystem.GetEntityStatistic(relationship);
                                        int relationshipLevel =
                                            relationshipStatistic.GetValue(StatisticKey.RelationshipLevel);
                                        return relationshipLevel == level;
                                    });
        }

        /// <summary>
        /// Walks the actor's Relationships statistic values, skips any entry that is not a
        /// Relationship, and adds the entries the filter accepts, or all of them when the filter is
        /// null. The result is a new list, so changing it does not change the statistic.
        /// </summary>
        private List<Relationship> GetRelationships(PersistEntity actor,
                                                    FilterRelationshipsDelegate filterDelegate)
        {
            List<Relationship> relationships = new List<Relationship>();

            EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(actor);
            List<PersistEntity> RelationshipList = entityStatistic.GetValues(StatisticKey.Relationships);
            for (int i = 0; i < RelationshipList.Count; i++)
            {
                if (RelationshipList[i] is Relationship)
                {
                    if (filterDelegate == null)
                    {
                        relationships.Add((Relationship) RelationshipList[i]);
                    }
                    else if (filterDelegate((Relationship) RelationshipList[i]))
                    {
                        relationships.Add((Relationship) RelationshipList[i]);
                    }
                }
            }

            return relationships;
        }

        /// <summary>
        /// Defaults are level 0 with bounds -10 and 10.
        /// </summary>
        private Relationship CreateRelationship(Actor firstActor, Actor secondActor)
        {
            return CreateRelationship(firstActor, secondActor, 0);
        }

        private Relationship CreateRelationship(Actor firstActor, Actor secondActor, int level)
        {
            return CreateRelationship(firstActor, secondActor, level, -10, 10);
        }

        /// <summary>
        /// The object is created and saved in RootDB before its fields are set. A null actor gives
        /// null and creates nothing.
        /// </summary>
        private Relationship CreateRelationship(Actor firstActor, Actor secondActor, int level, int minimum,
                                                int maximum)
        {
            if (firstActor == null || secondActor == null)
            {
                return null;
            }

            Relationship relationship = Repository.Game.RootDB.CreateAndSaveObject<Relationship>();
            relationship.FirstActor = firstActor;
            relationship.SecondActor = secondActor;
            relationship.Level = level;
            relationship.LevelMinimum = minimum;
            relationship.LevelMaximum = maximum;

            return relationship;
        }

        /// <summary>
        /// Searches only the first actor's list, matching the second actor at either end. More than
        /// one match throws, so an actor may list a given partner at most once. Null or identical
        /// actors give false.
        /// </summary>
        private bool IsRelationshipExists(PersistEntity firstActor, Actor secondActor)
        {
            if (firstActor == null || secondActor == null || firstActor == secondActor)
            {
                return false;
            }

            List<Relationship> relationshipList = GetRelationships(
                firstActor,
                relationship => (relationship.FirstActor == secondActor) || (relationship.SecondActor == secondActor));

            if (relationshipList.Count > 1)
            {
                throw new Exception("Too many relationships");
            }

            return relationshipList.Count == 1;
        }

        /// <summary>
        /// Adds an existing relationship to one actor's Relationships statistic under a newly saved
        /// RelationshipCondition. The condition names the relationship's own two actors, not the
        /// actor receiving the entry.
        /// </summary>
        private Relationship SetRelationShip(Actor actor, Relationship relationship)
        {
            RelationshipCondition relationshipCondition = Repository.Game.RootDB.CreateAndSaveObject<RelationshipCondition>();
            relationshipCondition.FirstActor = relationship.FirstActor;
            relationshipCondition.SecondActor = relationship.SecondActor;

            Repository.Game.StatisticSystem.GetEntityStatistic(actor).AddValue(
                StatisticKey.Relationships, relationshipCondition, relationship);

            return relationship;
        }

        /// <summary>
        /// Pairs sharing a College, taken as each actor's single Colleges value, start at level 1,
        /// and all other pairs start at 0. If the first actor has no College the start is 0, even
        /// when the second actor has none either.
        /// </summary>
        private Relationship CreateRelationshipBetweenActors(Actor firstActor, Actor secondActor)
        {
            EntityStatistic firstActorStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(firstActor);
            EntityStatistic secondActorStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(secondActor);

            Relationship relationship;
            College firstActorCollege =
                firstActorStatistic.GetSingleValue(StatisticKey.Colleges) as College;

            if (firstActorCollege != null && firstActorCollege ==
                secondActorStatistic.GetSingleValue(StatisticKey.Colleges))
            {
                relationship = CreateRelationship(firstActor, secondActor, 1);
            }
            else
            {
                relationship = CreateRelationship(firstActor, secondActor);
            }

            RelationshipCondition relationshipCondition =
                Repository.Game.RootDB.CreateAndSaveObject<RelationshipCondition>();
            relationshipCondition.FirstActor = firstActor;
            relationshipCondition.SecondActor = secondActor;

            // Both actors get the same Relationship under the same RelationshipCondition object,
            // so a lookup from either side finds this one relationship.
            firstActorStatistic.AddValue(StatisticKey.Relationships, relationshipCondition, relationship);
            secondActorStatistic.AddValue(StatisticKey.Relationships, relationshipCondition, relationship);


            return relationship;
        }

        /// <summary>
        /// Skips the character itself and any actor already listed in the character's
        /// relationships; every other actor gets a new relationship. The foreach casts each element
        /// to Actor, so the collection must hold only Actors.
        /// </summary>
        private void CreateRelationshipBetweenCharacterAndActors(Actor character, ICollection secondActorList)
        {
            foreach (Actor secondActor in secondActorList)
            {
                if ((character != secondActor) &&
                    !IsRelationshipExists(character, secondActor))
                {
                    CreateRelationshipBetweenActors(character, secondActor);
                }
            }
        }

        /// <summary>
        /// Returns the first entry in the first actor's list that has the second actor at either
        /// end, or null if none does. Every entry is cast to Relationship without a type test, so
        /// the list must hold only Relationship objects.
        /// </summary>
        private Relationship FindRelationship(PersistEntity firstActor, Actor secondActor)
        {
            EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(firstActor);
            List<PersistEntity> RelationshipList = entityStatistic.GetValues(StatisticKey.Relationships);
            for (int i = 0; i < RelationshipList.Count; i++)
            {
                if (((Relationship) RelationshipList[i]).FirstActor == secondActor)
                {
                    return (Relationship) RelationshipList[i];
                }

                if (((Relationship) RelationshipList[i]).SecondActor == secondActor)
                {
                    return (Relationship) RelationshipList[i];
                }
            }
            return null;
        }
    }
}
