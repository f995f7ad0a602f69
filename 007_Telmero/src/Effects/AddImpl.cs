/*
 * Applies an "add" effect by reading the resolved target (active) and subject (passive) from the
 * compiled context and branching on the subject's runtime type. Abilities, actions, spells,
 * memories, nicknames and visitation rights are written into each target's statistic under a newly
 * saved PermanentDurationCondition. Class, college, clique, familiar, emotion, skill, pheme,
 * monster and item cases call game systems on Repository.Game or helper methods. Subjects matching
 * no type fall back to their terminal node, whose StatisticKey selects bonuses, raised base
 * chances, friendships or rivalries. The private helpers spread abilities and revealed information
 * from classes, colleges and cliques to their member characters.
 */
using System;
using System.Linq;
using ContentModel;
using Telmero.CombatAndDuel;
using Telmero.GameSystems;
using Telmero.Resolving;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.Wrappers;
using Storage;
using Action = ContentModel.Action;
using Attribute = ContentModel.Attribute;

namespace Telmero.Effects
{
    using Ability = ContentModel.Ability;
    /// <summary>
    /// Holds no fields, so every call works only from the context it is given and from the shared
    /// Repository.Game systems.
    /// </summary>
    [Serializable]
    public class AddImpl :
        EffectImpl
    {
        #region Public Methods
        /// <summary>
        /// Branches are tested in order and the first match returns, so order decides overlaps: an
        /// Item with a Location target goes to AddItemToLocation before the general Item branch,
        /// and an ActorSkill only reaches its branch if the Skill test fails.
        /// </summary>
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            // A context that is not an AddEffectEx makes this cast throw InvalidCastException.
            var effectEx = (AddEffectEx)innerContext.CompiledContext;

            // Both ends must be resolved, even for branches that later use only Targets.
            if (effectEx.ResolvingInfo.Target == null || effectEx.ResolvingInfo.Subject == null)
                return SystemExecutionResult.DefaultFailure;

            var initiator = effectEx.Initiator;
            var active = effectEx.ResolvingInfo.Target.Entity;
            var passive = effectEx.ResolvingInfo.Subject.Entity;

            // Stays DefaultFailure unless a loop in the Emotion, Item, Pheme or Skill branches
            // records a non-failure result.
            var result = SystemExecutionResult.DefaultFailure;

            if (passive is Ability)
            {
                // Automatic abilities go through AddPersistentAbilityToStatistic, which spreads
                // them to group members; other abilities are stored on the target's own statistic.
                if (((Ability)passive).IsAutomatic)
                {
                    foreach (PersistEntity item in effectEx.Targets)
                    {
                        AddPersistentAbilityToStatistic(item, (Ability)passive);
                        SetFullInformationLevel(item, passive);
                    }
                }
                else
                {
                    foreach (PersistEntity item in effectEx.Targets)
                    {
                        // Items never receive non-automatic abilities; every other target, groups
                        // included, gets the value directly.
                        if (item is Item)
                            continue;

                        Repository.Game.StatisticSystem.GetEntityStatistic(item).AddValue(StatisticKey.Abilities, Repository.Game.RootDB.CreateAndSaveObject<PermanentDurationCondition>(), passive);
                        SetFullInformationLevel(item, passive);
                    }
                }

                // Reported as success even when Targets is empty.
                return SystemExecutionResult.Success;
            }

            if (passive is Action)
            {
                foreach (PersistEntity item in effectEx.Targets)
                {
                    Repository.Game.StatisticSystem.GetEntityStatistic(item).AddValue(StatisticKey.Actions, Repository.Game.RootDB.CreateAndSaveObject<PermanentDurationCondition>(), passive);
                    SetFullInformationLevel(item, passive);
                }

                return SystemExecutionResult.Success;
            }

            // Membership is recorded on both sides, so a link already present on either list
            // refuses the add and leaves both lists unchanged.
            if (passive is Character && active is Clazz)
            {
                if (((Clazz)active).Characters.Contains((Character)passive))
                    return SystemExecutionResult.DefaultFailure;

                if (((Character)passive).StudyClasses.Contains((Clazz)active))
                    return SystemExecutionResult.DefaultFailure;

                ((Clazz)active).Characters.Add((Character)passive);
                ((Character)passive).StudyClasses.Add((Clazz)active);

                // These initialisations run only after both lists hold the new link.
                Repository.Game.ExamSystem.StudySystem.CreateStudyBetweenCharacterAndClazz((Character)passive, (Clazz)active);
                Repository.Game.SkillSystem.InitializeClassSkill((Character)passive, (Clazz)active);
                Repository.Game.CharacterSystem.InitializeClazz((Character)passive, (Clazz)active);

                // Reveals to the character every ability stored on the class's statistic.
                SetFullInformationLevelFromTarget((Character)passive, active, StatisticKey.Abilities);

                return SystemExecutionResult.Success;
            }

            if (passive is Character && active is College)
            {
                // Only the college's own list is checked, so a character listed under another
                // college is removed from that list and reassigned here.
                if (((College)active).Students.Contains((Character)passive))
                    return SystemExecutionResult.DefaultFailure;

                if (((Character)passive).College != null)
                    ((Character)passive).College.Students.Remove((Character)passive);

                ((College)active).Students.Add((Character)passive);
                ((Character)passive).College = (College)active;

                // Takes only the character, so it must follow the assignment of College.
                Repository.Game.CharacterSystem.InitializeCollege((Character)passive);

                SetFullInformationLevelFromTarget((Character)passive, active, StatisticKey.Abilities);

                return SystemExecutionResult.Success;
            }

            if (passive is Character && active is Clique)
            {
                // Information is revealed before the membership attempt, so it is granted even
                // when the clique system refuses the member. A member who joins is removed from
                // the list of a former clique.
                SetFullInformationLevelFromTarget((Character)passive, active, StatisticKey.Abilities);
                // Read before AddMember, which may change the character's clique.
                var formerClique = ((Character)passive).Clique;
                var cliqueResult = Repository.Game.CliqueSystem.AddMember(effectEx.Initiator as Character, (Character)passive, (Clique)active, innerContext.RollResult);
                // Removal needs a successful join and a different former clique, so rejoining the
                // same clique keeps the member listed.
                if (cliqueResult.SuccessExecution && formerClique != null && formerClique != active)
                    formerClique.Characters.Remove((Character)passive);
                return cliqueResult;
            }

            if (passive is Emotion)
            {
                // Not reset per target, so a non-character target repeats the previous value; the
                // branch returns the last non-failure result from a character, e.g. targets
                // [character that succeeds, item] give that success.
                var localResult = SystemExecutionResult.DefaultFailure;

                foreach (PersistEntity item in effectEx.Targets)
                {
                    if (item is Character)
                        localResult = AddEmotionToCharacter(initiator, (Character)item, (Emotion)passive);

                    if (localResult != SystemExecutionResult.DefaultFailure)
                        result = localResult;
                }

                return result;
            }

            // The familiar goes to the resolved target character; Targets is not used.
            if (passive is Familiar && active is Character)
            {
                Repository.Game.FamiliarSystem.AddFamiliar((Familiar)passive, (Character)active);
                return SystemExecutionResult.Success;
            }

            // Magnitude is passed through unchanged to the item helper.
            if (passive is Item && active is Location)
                return AddItemToLocation((Item)passive, (Location)active, effectEx.Magnitude);

            // Only character targets get the item; the outcome follows the same last-non-failure
            // rule as the Emotion branch.
            if (passive is Item)
            {
                var localResult = SystemExecutionResult.DefaultFailure;

                foreach (PersistEntity item in effectEx.Targets)
                {
                    if (item is Character)
                        localResult = AddItemToCharacterBackpack((Item)passive, (Character)item, effectEx.Magnitude);

                    if (localResult != SystemExecutionResult.DefaultFailure)
                        result = localResult;
                }

                return result;
            }

            // Character and Familiar targets get the memory; other targets are skipped and the
            // branch still succeeds.
            if (passive is Memory)
            {
                foreach (PersistEntity item in effectEx.Targets)
                {
                    if (item is Character || item is Familiar)
                        AddMemoryToCharacter(passive, item);
                }

                return SystemExecutionResult.Success;
            }

            // A Monster subject with any non-Location target falls through to the terminal-node
            // handling below.
            if (passive is Monster && active is Location)
                return AddMonsterToLocation((Monster)passive, (Location)active, effectEx.Magnitude);

            if (passive is Nickname)
            {
                foreach (PersistEntity item in effectEx.Targets)
                {
                    if (item is Character)
                        AddNicknameToCharacter(passive, item);
                }

                return SystemExecutionResult.Success;
            }

            if (passive is Pheme)
            {
                // CombatStatus is mapped to SystemExecutionResult: a Success from any character
                // makes the branch succeed.
                var localResult = CombatStatus.Failure;

                foreach (PersistEntity item in effectEx.Targets)
                {
                    if (item is Character)
                        localResult = Repository.Game.CombatSystem.AddPhemeToPalette((Character)item, (Pheme)passive);

                    if (localResult == CombatStatus.Success)
                        result = SystemExecutionResult.Success;
                }

                return result;
            }

            // The target must be an AttributedActor, yet the skill is given to every
            // AttributedActor in Targets.
            if (passive is Skill && active is AttributedActor)
            {
                var localResult = SystemExecutionResult.DefaultFailure;

                foreach (PersistEntity item in effectEx.Targets)
                {
                    if (item is AttributedActor)
                        localResult = Repository.Game.SkillSystem.AddSkill(initiator, (AttributedActor)item, (Skill)passive, effectEx.Magnitude, effectEx);

                    if (localResult != SystemExecutionResult.DefaultFailure)
                        result = localResult;
                }

                return result;
            }

            // Same as the Skill branch, but the wrapped Skill of the ActorSkill is what gets
            // added.
            if (passive is ActorSkill && active is AttributedActor)
            {
                var localResult = SystemExecutionResult.DefaultFailure;

                foreach (PersistEntity item in effectEx.Targets)
                {
                    if (item is AttributedActor)
                        localResult = Repository.Game.SkillSystem.AddSkill(initiator, (AttributedActor)item, ((ActorSkill)passive).Skill, effectEx.Magnitude, effectEx);

                    if (localResult != SystemExecutionResult.DefaultFailure)
                        result = localResult;
                }

                return result;
            }

            // Every target stores the spell; only character targets also get its information level
            // set.
            if (passive is Spell)
            {
                foreach (PersistEntity item in effectEx.Targets)
                {
                    Repository.Game.StatisticSystem.GetEntityStatistic(item).AddValue(StatisticKey.Spells, Repository.Game.RootDB.CreateAndSaveObject<PermanentDurationCondition>(), passive);

                    if (item is Character)
                        Repository.Game.InformationSystem.SetInformationLevel((Character)item, passive);
                }

                return SystemExecutionResult.Success;
            }

            // A Location as subject grants visitation rights, and character targets are informed
            // about it by the initiator.
            if (passive is Location)
            {
                foreach (PersistEntity item in effectEx.Targets)
                {
                    Repository.Game.StatisticSystem.GetEntityStatistic(item).AddValue(StatisticKey.VisitationRights, Repository.Game.RootDB.CreateAndSaveObject<PermanentDurationCondition>(), passive);

                    if (item is Character)
                        Repository.Game.InformationSystem.Inform(initiator, (Character)item, passive);
                }

                return SystemExecutionResult.Success;
            }

            // Subjects not matched by runtime type are handled through their terminal node's
            // StatisticKey.
            var node = effectEx.ResolvingInfo.Subject.TerminalNode;

            if (node == null)
                return SystemExecutionResult.DefaultFailure;

            var statKey = TerminalNodeHelper.GetStatisticKey(node.TerminalType);

            switch (statKey)
            {
                case StatisticKey.Unknown:
                    {
                        return SystemExecutionResult.DefaultFailure;
                    }
                case StatisticKey.Bonus:
                    {
                        // With no targets, the bonus is credited to the initiator for whatever the
                        // target's terminal node names: an attribute entity or an effect type; any
                        // other node type adds nothing but still succeeds.
                        if (effectEx.Targets.Count == 0)
                        {
                            if (effectEx.ResolvingInfo.Target.TerminalNode != null)
                            {
                                object obj = null;

                                if (TerminalNodeHelper.IsAttributeTerminalNode(effectEx.ResolvingInfo.Target.TerminalNode.TerminalType))
                                {
                                    var attrType = TerminalNodeHelper.GetAttributeType(effectEx.ResolvingInfo.Target.TerminalNode.TerminalType);
                                    obj = Repository.Game.SystemObjects.GetAttributeEntity(attrType);
                                }
                                else if (TerminalNodeHelper.IsEffectTerminalNode(effectEx.ResolvingInfo.Target.TerminalNode.TerminalType))
                                {
                                    obj = TerminalNodeHelper.GetEffectType(effectEx.ResolvingInfo.Target.TerminalNode.TerminalType);
                                }

                                if (obj != null)
                                    Repository.Game.RollSystem.BonusSystem.AddBonus(initiator, obj, effectEx.Magnitude);
                            }
                        }
                        else
                        {
                            // Attribute targets are replaced by the system entity for their
                            // attribute type; other targets receive the bonus as they are.
                            foreach (PersistEntity item in effectEx.Targets)
                            {
                                object obj;

                                if (item is Attribute)
                                {
                                    var attrType = ((Attribute)item).Type;
                                    obj = Repository.Game.SystemObjects.GetAttributeEntity(attrType);
                                }
                                else
                                {
                                    obj = item;
                                }

                                Repository.Game.RollSystem.BonusSystem.AddBonus(initiator, obj, effectEx.Magnitude);
                            }
                        }

                        return SystemExecutionResult.Success;
                    }
                // All four chance keys share SetBaseValue, which only ever raises the base value.
                case StatisticKey.ChanceOfDiscovery:
                case StatisticKey.ChanceOfFailure:
                case StatisticKey.ChanceOfSticky:
                case StatisticKey.ChanceOfSuccess:
                    {
                        return SetBaseValue(effectEx, initiator, statKey);
                    }
                case StatisticKey.Friendship:
                    {
                        // Needs a relation selection carrying two entities, both cast to
                        // Character; a non-character entity makes the cast throw.
                        if (effectEx.ResolvingInfo.Target is SelectionRelationItemResolveInfo)
                            return Repository.Game.CliqueSystem.AddFriendship(effectEx.Initiator as Character, (Character)effectEx.ResolvingInfo.Target.Entity, (Character)((SelectionRelationItemResolveInfo)effectEx.ResolvingInfo.Target).SecondEntity, innerContext.RollResult);

                        return SystemExecutionResult.DefaultFailure;
                    }
                case StatisticKey.Rivalry:
                    {
                        // Both entities of the selected relation enter a vendetta; no roll result
                        // is used here.
                        if (effectEx.ResolvingInfo.Target is SelectionRelationItemResolveInfo)
                        {
                            Repository.Game.VendettaSystem.EnterToVendetta((Character)effectEx.ResolvingInfo.Target.Entity, (Character)((SelectionRelationItemResolveInfo)effectEx.ResolvingInfo.Target).SecondEntity);
                            return SystemExecutionResult.Success;
                        }

                        return SystemExecutionResult.DefaultFailure;
                    }
            }

            // Reached by every StatisticKey not listed in the switch.
            return SystemExecutionResult.DefaultFailure;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Stored permanently; no check is made for a memory already present.
        /// </summary>
        private void AddMemoryToCharacter(PersistEntity memory, PersistEntity character)
        {
            Repository.Game.StatisticSystem.GetEntityStatistic(character).AddValue(StatisticKey.Memories, Repository.Game.RootDB.CreateAndSaveObject<PermanentDurationCondition>(), memory);
        }

        private void AddNicknameToCharacter(PersistEntity nickname, PersistEntity character)
        {
            Repository.Game.StatisticSystem.GetEntityStatistic(character).AddValue(StatisticKey.Nicknames, Repository.Game.RootDB.CreateAndSaveObject<PermanentDurationCondition>(), nickname);
        }

        /// <summary>
        /// Raises each target's base value to at least Magnitude: base 20 with Magnitude 35 adds 15
        /// to reach 35, while base 40 is left unchanged.
        /// </summary>
        private SystemExecutionResult SetBaseValue(EffectEx effectEx, PersistEntity initiator, StatisticKey key)
        {
            foreach (PersistEntity item in effectEx.Targets)
            {
                var targetEntity = item;

                // When the initiator and target pass the action check, the statistic of the
                // synchronizing entity is changed instead of the target's own.
                if (IsValidActionEntityBase(item, initiator, effectEx.ResolvingInfo.Target))
                    targetEntity = StatisticKeyHelper.GetSynchronizingEntity(initiator, targetEntity);

                var stat = Repository.Game.StatisticSystem.GetEntityStatistic(targetEntity);
                var currValue = stat.GetBaseValue(key);

                // Only the base value is compared, so values added by other conditions do not
                // count toward the limit.
                if (currValue < effectEx.Magnitude)
                    stat.ChangeValue(key, Repository.Game.RootDB.CreateAndSaveObject<PermanentDurationCondition>(), effectEx.Magnitude - currValue);
            }

            return SystemExecutionResult.Success;
        }

        private SystemExecutionResult AddEmotionToCharacter(PersistEntity initiator, Character character, Emotion emotion)
        {
            return Repository.Game.EmotionSystem.AddEmotionalState(initiator, character, emotion);
        }

        /// <summary>
        /// Creates Magnitude separate monsters: 3 gives three CreateMonster calls.
        /// </summary>
        private SystemExecutionResult AddMonsterToLocation(Monster monster, Location location, int magnitude)
        {
            if (magnitude > 0)
            {
                for (int i = 0; i < magnitude; i++)
                {
                    var newMonster = Repository.Game.MonsterSystem.CreateMonster(monster);

                    // A null creation is skipped, and the call still reports success.
                    if (newMonster != null)
                    {
                        // Saved before being attached so the location never lists an unsaved
                        // monster.
                        Repository.Game.RootDB.SaveObject(newMonster);
                        location.Monsters.Add(newMonster);
                    }
                }

                return SystemExecutionResult.Success;
            }

            // Zero or negative magnitude adds nothing and fails.
            return SystemExecutionResult.DefaultFailure;
        }
        #endregion

        #region Automatic Ability
        /// <summary>
        /// Rechecks IsAutomatic, so a direct call with a non-automatic ability does nothing.
        /// </summary>
        private void AddPersistentAbilityToStatistic(PersistEntity target, Ability ability)
        {
            if (target == null || ability == null || !ability.IsAutomatic)
                return;

            if (target is Item)
                return;

            // Individual actors get the ability on their own statistic under a permanent
            // condition.
            if (target is Character || target is Monster || target is Familiar)
            {
                Repository.Game.AbilitySystem.AddPersistentAbilityToStatistic(target, Repository.Game.RootDB.CreateAndSaveObject<PermanentDurationCondition>(), ability);
                return;
            }

            // Each current member gets a ClazzAbilityCondition naming both class and character;
            // characters who join later are not covered by this call.
            if (target is Clazz)
            {
                foreach (Character item in ((Clazz)target).Characters)
                {
                    var condition = Repository.Game.RootDB.CreateAndSaveObject<ClazzAbilityCondition>();
                    condition.Clazz = (Clazz)target;
                    condition.Character = item;

                    Repository.Game.AbilitySystem.AddPersistentAbilityToStatistic(item, condition, ability);
                }

                return;
            }

            // Same pattern as classes, keyed to the college and each student.
            if (target is College)
            {
                foreach (Character item in ((College)target).Students)
                {
                    var condition = Repository.Game.RootDB.CreateAndSaveObject<CollegeAbilityCondition>();
                    condition.College = (College)target;
                    condition.Character = item;

                    Repository.Game.AbilitySystem.AddPersistentAbilityToStatistic(item, condition, ability);
                }

                return;
            }

            // Same pattern as classes, keyed to the clique and each member.
            if (target is Clique)
            {
                foreach (Character item in ((Clique)target).Characters)
                {
                    var condition = Repository.Game.RootDB.CreateAndSaveObject<CliqueAbilityCondition>();
                    condition.Clique = (Clique)target;
                    condition.Character = item;

                    Repository.Game.AbilitySystem.AddPersistentAbilityToStatistic(item, condition, ability);
                }

                return;
            }

            // An item instance keeps the ability on its own statistic; any type not handled above
            // is ignored.
            if (target is ItemInstance)
                Repository.Game.StatisticSystem.GetEntityStatistic(target).AddValue(StatisticKey.Abilities, Repository.Game.RootDB.CreateAndSaveObject<PermanentDurationCondition>(), ability);
        }
        #endregion

        #region Information
        /// <summary>
        /// Follows the same group spread as AddPersistentAbilityToStatistic: characters are
        /// informed directly, group members one by one, and a familiar's owning character in its
        /// place.
        /// </summary>
        private void SetFullInformationLevel(PersistEntity target, PersistEntity ability)
        {
            if (target is Character)
            {
                Repository.Game.InformationSystem.SetInformationLevel((Character)target, ability);
                return;
            }

            if (target is Clazz)
            {
                foreach (Character item in ((Clazz)target).Characters)
                {
                    Repository.Game.InformationSystem.SetInformationLevel(item, ability);
                }

                return;
            }

            if (target is College)
            {
                foreach (Character item in ((College)target).Students)
                {
                    Repository.Game.InformationSystem.SetInformationLevel(item, ability);
                }

                return;
            }

            if (target is Clique)
            {
                foreach (Character item in ((Clique)target).Characters)
                {
                    Repository.Game.InformationSystem.SetInformationLevel(item, ability);
                }

                return;
            }

            if (target is Familiar)
            {
                // A familiar with no character reveals nothing.
                var character = ((Familiar)target).Character;

                if (character != null)
                    Repository.Game.InformationSystem.SetInformationLevel(character, ability);
            }
        }

        /// <summary>
        /// Reveals every value stored under the key on the target's statistic; Execute passes only
        /// StatisticKey.Abilities.
        /// </summary>
        private void SetFullInformationLevelFromTarget(Character character, PersistEntity target, StatisticKey key)
        {
            var entityStat = Repository.Game.StatisticSystem.GetEntityStatistic(target);

            foreach (PersistEntity item in entityStat.GetValues(key))
            {
                Repository.Game.InformationSystem.SetInformationLevel(character, item);
            }
        }
        #endregion
    }
}
