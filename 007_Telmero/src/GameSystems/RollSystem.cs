/*
 * Resolves contests between an initiator and a target. Each side's power comes either from fixed
 * values on the roll definition or from a roll rule, and then bonuses and a glory share are added
 * and negatives are clamped to zero. Success and failure chances read from statistics can force a
 * side to an automatic result before any rolling. Roll rules live in three keyed stores (re-roll,
 * attribute swap, skill swap) that ReRoll and Substitution fill, and the last rule under the first
 * matching key wins. The bonus store and the three rule stores are initialized, updated, saved and
 * loaded together in one fixed order, and computing a roll saves objects to the game database and
 * can lower a relationship.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using Telmero.Effects;
using Telmero.Prevent;
using Telmero.Resolving;
using Telmero.Roll;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.Wrappers;
using Common;
using ContentModel;

#endregion

namespace Telmero.GameSystems
{
	/// <summary>
	/// Owns one bonus store and three rule stores, each exposed only through a getter. Callers can
	/// add to the stores through those getters, but only LoadFromStream replaces the instances.
	/// </summary>
	[Serializable]
	public class RollSystem : BaseSystem
    {
		/// <summary>
		/// Read by every bonus path below: bonuses keyed on the owner itself, the opponent,
		/// attribute entities, skills, action entities, items, effect types, and the combat defence
		/// bonus.
		/// </summary>
		private BonusSystem _bonusSystem = new BonusSystem();
		/// <summary>
		/// Re-roll rules added by ReRoll. FindRollRule wraps whatever rule it picked in the
		/// matching one from this store.
		/// </summary>
		private InUseExistenceConditionDictionarySystem<TwoObjectKey> _reRollRulesSystem =
			new InUseExistenceConditionDictionarySystem<TwoObjectKey>();

		/// <summary>
		/// Attribute swap rules added by Substitution. They are searched apart from skill swaps, so
		/// both kinds can apply to the same roll.
		/// </summary>
		private InUseExistenceConditionDictionarySystem<TwoObjectKey> _attributeSubstitutionRulesSystem =
			new InUseExistenceConditionDictionarySystem<TwoObjectKey>();

		private InUseExistenceConditionDictionarySystem<TwoObjectKey> _skillSubstitutionRulesSystem =
			new InUseExistenceConditionDictionarySystem<TwoObjectKey>();

		/// <summary>
		/// Added once to an ill Character's or ill Familiar's bonus in
		/// GetOwnersBonusWithoutContext, so a base power of 8 becomes 3.
		/// </summary>
		private const int IllnessMalus = -5;

		public BonusSystem BonusSystem
		{
			get { return _bonusSystem; }
		}

		public InUseExistenceConditionDictionarySystem<TwoObjectKey> ReRollRulesSystem
		{
			get { return _reRollRulesSystem; }
		}

		public InUseExistenceConditionDictionarySystem<TwoObjectKey> AttributeSubstitutionRulesSystem
		{
			get { return _attributeSubstitutionRulesSystem; }
		}

		public InUseExistenceConditionDictionarySystem<TwoObjectKey> SkillSubstitutionRulesSystem
		{
			get { return _skillSubstitutionRulesSystem; }
		}

		/// <summary>
		/// Initializes the four stores in the same order used for saving, loading and updating.
		/// </summary>
		public override void Initialize()
		{			
			_bonusSystem.Initialize();
			_reRollRulesSystem.Initialize();
			_attributeSubstitutionRulesSystem.Initialize();
			_skillSubstitutionRulesSystem.Initialize();
		}		

		/// <summary>
		/// Writes the stores back-to-back to one stream. LoadFromStream reads them in exactly this
		/// order, so reordering either method makes saved data unreadable.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{			
			_bonusSystem.SaveToStream(stream);
			_reRollRulesSystem.SaveToStream(stream);
			_attributeSubstitutionRulesSystem.SaveToStream(stream);
			_skillSubstitutionRulesSystem.SaveToStream(stream);
		}

		/// <summary>
		/// Each store is replaced by a fresh instance before reading, so nothing from the current
		/// state survives a load. The read order must match SaveToStream.
		/// </summary>
		public override void LoadFromStream(Stream stream)
        {			
			_bonusSystem = new BonusSystem();
			_bonusSystem.LoadFromStream(stream);

			_reRollRulesSystem = new InUseExistenceConditionDictionarySystem<TwoObjectKey>();
			_reRollRulesSystem.LoadFromStream(stream);

			_attributeSubstitutionRulesSystem = new InUseExistenceConditionDictionarySystem<TwoObjectKey>();
			_attributeSubstitutionRulesSystem.LoadFromStream(stream);

			_skillSubstitutionRulesSystem = new InUseExistenceConditionDictionarySystem<TwoObjectKey>();
			_skillSubstitutionRulesSystem.LoadFromStream(stream);
		}

		/// <summary>
		/// Advances all four stores through the public properties, in the shared order.
		/// </summary>
		public void Update()
		{
			BonusSystem.Update();
			ReRollRulesSystem.Update();
			AttributeSubstitutionRulesSystem.Update();
			SkillSubstitutionRulesSystem.Update();
		}

		#region Chance

		public int GetProbabilitySuccessChance(object owner, int threshold, Skill skill)
		{
			// Uses the skill's dominant attribute. The skill is dereferenced here, before the null
			// check in the context overload can run.
			return GetProbabilitySuccessChance(owner, threshold, skill, skill.DominantAttribute);
		}

		public int GetProbabilitySuccessChance(object owner, int threshold, Skill skill, AttributeType attribute)
		{
			// Builds a temporary RollContext through the database factory so the context-based
			// overload does the work.
			RollContext context = Repository.Game.RootDB.CreateObject<RollContext>();
			context.Attribute = attribute;
			context.Skill = skill;
			return GetProbabilitySuccessChance(owner, threshold, context);
		}

		public int GetProbabilitySuccessChance(object owner, int threshold, RollContext rollContext)
		{
			// Owners that are not persisted entities, and calls without a skill, get a chance of
			// 0.
			if (!(owner is PersistEntity) || rollContext == null || rollContext.Skill == null) return 0;

			// Starts from the highest ChanceOfSuccess statistic among the owner, its college,
			// clique and classes, the skill, and the owner's own skill record.
			int chance = GetMaxChance(owner, rollContext, StatisticKey.ChanceOfSuccess);
			int attributeBonus = Repository.Game.CharacterSystem.GetValue((PersistEntity) owner,
				StatisticKeyHelper.GetAttributeStatisticKey(rollContext.Attribute));

			int sourceActorSkillBonus = Repository.Game.SkillSystem.GetActorSkillLevel((AttributedActor) owner, rollContext.Skill);

			// Derived chance, using integer division. Skill 3, attribute 2 and threshold 5 give
			// ((3 + 4 - 5 + 1) / 2) * 2 * 100 = 1 * 200 = 200. Skill 1, attribute 1 and threshold
			// 5 give -1 / 2 = 0, so the result is 0. The larger of this and the statistic chance
			// is returned.
			int effectChance = ((sourceActorSkillBonus + 2*attributeBonus - threshold + 1)/2)*attributeBonus*100;
			if (effectChance > chance)
				chance = effectChance;

			return chance;
		}

		/// <summary>
		/// Estimates an action's chance. An action with no rolls counts as 100, an explicit chance
		/// on the option is returned as is, and otherwise only the first roll is considered.
		/// </summary>
		public int GetProbabilitySuccessChance(object owner, ActionEntityBase option)
		{
			// Первая проверка в качестве грубого допущения
			if (option.Rolls.Count == 0) return 100;

			if (option.SuccessChance)
				return option.SuccessChanceMagnitude;
			else 
			{
				RollEffectRelation rer = option.Rolls[0];
				ContentModel.Roll roll = rer.Roll;
				// Only Fixed and Complex rolls get a computed chance from their threshold; Static
				// and Active rolls report 0. The roll's Initiator is cast to RollContext here.
				if (roll.RollType == RollType.Fixed || roll.RollType == RollType.Complex)
					return GetProbabilitySuccessChance(owner, roll.Threshold, (RollContext) roll.Initiator);
				else return 0;
			}
		}

		public int GetProbabilityFailureChance(PersistEntity owner, int threshold, Skill skill)
		{
			return GetProbabilityFailureChance(owner, threshold, skill, skill.DominantAttribute);
		}

		public int GetProbabilityFailureChance(PersistEntity owner, int threshold, Skill skill, AttributeType attribute)
		{
			RollContext context = Repository.Game.RootDB.CreateObject<RollContext>();
			context.Attribute = attribute;
			context.Skill = skill;
			return GetProbabilityFailureChance(owner, threshold, context);
		}

		/// <summary>
		/// Failure chance is only the highest ChanceOfFailure statistic among the sources
		/// GetMaxChance checks. There is no derived part as there is for success.
		/// </summary>
		public int GetProbabilityFailureChance(PersistEntity owner, int threshold, RollContext rollContext)
		{
			if (rollContext == null || rollContext.Skill == null) return 0;
			return GetMaxChance(owner, rollContext, StatisticKey.ChanceOfFailure);
		}

		#endregion		

		#region Power

		public int Power(PersistEntity initiator, Skill skill, AttributeType attributeType)
		{
			// Casts the initiator to AttributedActor to find its skill record. The next overload
			// copes with a null record.
			return Power(initiator, Repository.Game.SkillSystem.GetActorSkill((AttributedActor) initiator, skill), attributeType);
		}

		public int Power(PersistEntity initiator, ActorSkill actorSkill, AttributeType attributeType)
		{
			// Rolls a raw power from the initiator's attribute and skill level plus bonus-store
			// bonuses, with no opponent. A null initiator gives 0.
			if (initiator == null) return 0;
			EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(initiator);

			int attibuteValue = entityStatistic.GetValue(StatisticKeyHelper.GetAttributeStatisticKey(attributeType));

			// Stays 0 when no skill record is given, so only the attribute part and the bonuses
			// count.
			int skillValue = 0;

			if (actorSkill != null)
			{
				EntityStatistic skillStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill);
				skillValue = skillStatistic.GetValue(StatisticKey.SkillLevel);
			}

			// Created as a RollInitiator and filled with only the attribute and, when known, the
			// skill. That is all the bonus-store lookup reads from it.
			RollContext context = Repository.Game.RootDB.CreateObject<RollInitiator>();
			context.Attribute = attributeType;			
			if (actorSkill != null)				
				context.Skill = actorSkill.Skill;

			return Power(attibuteValue, skillValue, GetOwnersBonusFromBonusSystem(initiator, null, context));
		}
        public int Power(int attibuteValue, int skillValue)
        {
            return Power(attibuteValue, skillValue, 0);
        }
		/// <summary>
		/// Power is skill plus a random part plus bonuses. The random part comes from
		/// RandomGenerator.Next with twice the attribute as its argument, so attribute 3 and skill
		/// 4 give 4 + Next(6) + bonuses.
		/// </summary>
		public int Power(int attibuteValue, int skillValue, int bonuses)
        {			
			return skillValue + RandomGenerator.Next(2 * attibuteValue) + bonuses;
		}

		#endregion

		#region Rules

		/// <summary>
		/// Registers a re-roll rule under the key (subjectOwner, subjectEntity). Its lifetime
		/// follows parentCondition.
		/// </summary>
		public SystemExecutionResult ReRoll(PersistEntity initiator, 
											PersistEntity subjectEntity, 
											PersistEntity subjectOwner, 
											ReRollType reRollType, 
											int magnitude, 
											ExistenceCondition parentCondition)
		{
			// Fails without creating anything when the initiator is null or the DeusExMachina
			// system object, or when the subject is null.
			if (initiator == null || initiator == Repository.Game.SystemObjects.DeusExMachina || subjectEntity == null)
				return SystemExecutionResult.DefaultFailure;

			RollRuleCondition condition = Repository.Game.RootDB.CreateAndSaveObject<RollRuleCondition>();
			condition.ParentCondition = parentCondition;
			ReRollRollRule reRollRollRule = Repository.Game.RootDB.CreateAndSaveObject<ReRollRollRule>();
			reRollRollRule.ReRollType = reRollType;
			reRollRollRule.Magnitude = magnitude;
			condition.RollRule = reRollRollRule;
			// The parent condition is started at the current game time only if it hasn't started
			// yet. A condition shared by several rules therefore keeps its first start time.
			if (!condition.ParentCondition.Initialized)	condition.ParentCondition.Initialize(Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime);

			// subjectOwner may be null. A key of (null, entity) is what FindCustomRollRule tries
			// first for a roll owner, and also for skills, action entities and items.
			TwoObjectKey key = GetRollRuleSystemKey(subjectEntity, subjectOwner);
			if (key == null) return SystemExecutionResult.DefaultFailure;
			ReRollRulesSystem.Add(key, condition);
			return SystemExecutionResult.Success;
		}

		/// <summary>
		/// Registers an attribute swap when both objects are AttributeType, or a skill swap when
		/// both are Skill. The key is built and saved before the types are checked.
		/// </summary>
		public SystemExecutionResult Substitution(PersistEntity initiator, 
												  object newObject,
												  object oldObject,
												  PersistEntity targetEntity,
												  PersistEntity targetOwner,
												  ExistenceCondition parentCondition)
		{
			if (initiator == null || initiator == Repository.Game.SystemObjects.DeusExMachina || targetEntity == null)
				return SystemExecutionResult.DefaultFailure;

			TwoObjectKey key = GetRollRuleSystemKey(targetEntity, targetOwner);
			if (key == null) return SystemExecutionResult.DefaultFailure;

			// Attribute swaps go to their own store so FindRollRule can merge them with a skill
			// swap found for the same roll.
			if (newObject is AttributeType && oldObject is AttributeType)
			{
				RollRuleCondition condition = Repository.Game.RootDB.CreateAndSaveObject<RollRuleCondition>();
				condition.ParentCondition = parentCondition;
				SubstitutionRollRule substitutionRollRule = Repository.Game.RootDB.CreateAndSaveObject<SubstitutionRollRule>();
				substitutionRollRule.NewAttributeType = (AttributeType)newObject;
				substitutionRollRule.OldAttributeType = (AttributeType)oldObject;
				condition.RollRule = substitutionRollRule;
				if (!condition.ParentCondition.Initialized) condition.ParentCondition.Initialize(Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime);

				AttributeSubstitutionRulesSystem.Add(key, condition);
				return SystemExecutionResult.Success;
			}

			if (newObject is Skill && oldObject is Skill)
			{
				RollRuleCondition condition = Repository.Game.RootDB.CreateAndSaveObject<RollRuleCondition>();
				condition.ParentCondition = parentCondition;
				SubstitutionRollRule substitutionRollRule = Repository.Game.RootDB.CreateAndSaveObject<SubstitutionRollRule>();
				substitutionRollRule.NewSkill = (Skill)newObject;
				substitutionRollRule.OldSkill = (Skill)oldObject;
				condition.RollRule = substitutionRollRule;
				if (!condition.ParentCondition.Initialized) condition.ParentCondition.Initialize(Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime);

				SkillSubstitutionRulesSystem.Add(key, condition);
				return SystemExecutionResult.Success;
			}

			// Mixed or other pairs end here, for example an AttributeType with a Skill.
			return SystemExecutionResult.DefaultFailure;
		}

		#endregion

		public RollResult CalculateRoll(RollExecutionContext context, PrerequisiteWrapperBase compiledContext)
		{
			// Runs only when the compiled context is a RollEffectRelationEx. Otherwise both powers
			// are 0 and HasPenetrate keeps its default; compiledContext is not read.
			if (context.CompiledContext is RollEffectRelationEx)
			{
				RollEffectRelationEx rollEffectRelationEx = (RollEffectRelationEx) context.CompiledContext;
				ContentModel.Roll roll = rollEffectRelationEx.Roll;

				// -1 marks a side as not yet decided. 0 means automatic failure and 1999 automatic
				// success in this overload.
				int initiatorPower = -1;
				int targetPower = -1;

				// The success checks run after the failure checks, so a side for which both fire
				// ends with 1999. The initiator is checked against the whole context (action,
				// spell phemes, item), the target only against itself and its roll context.
				if (CheckFailureChance(context))
					initiatorPower = 0;
				if (CheckFailureChance(rollEffectRelationEx.Target, roll.Target))
					targetPower = 0;

				if (CheckSuccessChance(context))
					initiatorPower = 1999;
				if (CheckSuccessChance(rollEffectRelationEx.Target, roll.Target))
					targetPower = 1999;

				if (initiatorPower == -1)
				{
					// Fixed and Static rolls take the roll's Power for the initiator; Active and
					// Complex rolls go through the initiator's rule.
					switch (roll.RollType)
					{
						case RollType.Fixed:
							initiatorPower = roll.Power;
							break;
						case RollType.Static:
							initiatorPower = roll.Power;
							break;
						case RollType.Active:
							initiatorPower = GetOwnersRoll(RollOwnerType.Initiator, context);
							break;
						case RollType.Complex:
							initiatorPower = GetOwnersRoll(RollOwnerType.Initiator, context);
							break;
					}
					// A value of exactly 0 or 1999 skips bonuses and glory whether it was forced
					// or rolled, so a rolled 0 stays 0.
					switch (initiatorPower)
					{
						case 0:
							break;
						case 1999:
							break;
						default:
							initiatorPower += GetOwnersBonusWithContext(RollOwnerType.Initiator, context);
							if (context.Initiator != null)
								initiatorPower += GetGloryPart(context.Initiator);
							break;
					}
                    // Bonuses can be negative (illness -5, clique malus), so the sum is clamped: 3
                    // - 5 = -2 becomes 0.
                    if (initiatorPower < 0) initiatorPower = 0;
				}

				if (targetPower == -1)
				{					
					// For the target, Fixed and Complex rolls use the roll's Threshold; Static and
					// Active rolls go through the target's rule.
					switch (roll.RollType)
					{
						case RollType.Fixed:
							targetPower = roll.Threshold;
							break;
						case RollType.Static:
							targetPower = GetOwnersRoll(RollOwnerType.Target, context);
							break;
						case RollType.Active:
							targetPower = GetOwnersRoll(RollOwnerType.Target, context);
							break;
						case RollType.Complex:
							targetPower = roll.Threshold;							
							break;
					}
					// Follows the same rule as the initiator: 0 and 1999 get no bonus, while a
					// Fixed threshold such as 6 gets the target's bonuses and glory added.
					switch (targetPower)
					{
						case 0:
							break;
						case 1999:
							break;
						default:
							targetPower += GetOwnersBonusWithContext(RollOwnerType.Target, context);
							if (rollEffectRelationEx.Target != null)
								targetPower += GetGloryPart(rollEffectRelationEx.Target);
							break;
					}					
                    if (targetPower < 0) targetPower = 0;
				}

				// A result is created and saved in the database on every call, in both branches.
				RollResult rollResult = Repository.Game.RootDB.CreateAndSaveObject<RollResult>();
				rollResult.InitiatorPower = initiatorPower;
				rollResult.TargetPower = targetPower;
				// Penetration is read from the context's modify effects and does not depend on the
				// powers.
				rollResult.HasPenetrate = HasPenetrate(context);
				return rollResult;
			}
			else
			{
				RollResult rollResult = Repository.Game.RootDB.CreateAndSaveObject<RollResult>();
				rollResult.InitiatorPower = 0;
				rollResult.TargetPower = 0;
				return rollResult;
			}
		}

		public RollResult CalculateRoll(PersistEntity initiator, PersistEntity target, ContentModel.Roll roll)
		{
			// Calls the next overload without a skill-level callback.
			return CalculateRoll(initiator, target, roll, null);
		}
		
		public RollResult CalculateRoll(PersistEntity initiator, PersistEntity target, ContentModel.Roll roll, GetSkillLevel pfGetSkillLevel)
		{
			// Context-free roll between two entities. It uses 99 instead of 1999 as the
			// automatic-success marker and sets no penetration flag.
			int initiatorPower = -1;
			int targetPower = -1;

			if (CheckFailureChance(initiator, roll.Initiator))
				initiatorPower = 0;
			if (CheckFailureChance(target, roll.Target))
				targetPower = 0;

			// As in the context version, a success check after a failure check overrides it.
			if (CheckSuccessChance(initiator, roll.Initiator))
				initiatorPower = 99;
			if (CheckSuccessChance(target, roll.Target))
				targetPower = 99;

			if (initiatorPower == -1)
			{
				switch (roll.RollType)
				{
					case RollType.Fixed:
						initiatorPower = roll.Power;
						break;
					case RollType.Static:
						initiatorPower = roll.Power;
						break;
					case RollType.Active:
						// The skill-level callback is passed only for the initiator's roll; the
						// target below always rolls with null.
						initiatorPower = GetOwnersRoll(initiator, roll.Initiator, pfGetSkillLevel);
						break;
					case RollType.Complex:
						initiatorPower = GetOwnersRoll(initiator, roll.Initiator, pfGetSkillLevel);
						break;
				}
				switch (initiatorPower)
				{
					case 0:
						break;
					case 99:
						break;
					default:
						// Bonuses here are illness, roll bonuses and bonus-store bonuses with the
						// other side as opponent. There are no stress, clique, blackmail or pheme
						// bonuses as in the context version.
						initiatorPower += GetOwnersBonusWithoutContext(initiator, roll.Initiator);
						initiatorPower += GetOwnersBonusFromBonusSystem(initiator, target, roll.Initiator);
						if (initiator != null)
							initiatorPower += GetGloryPart(initiator);
						break;
				}
				if (initiatorPower < 0) 
					initiatorPower = 0;
            }

			if (targetPower == -1)
			{
				switch (roll.RollType)
				{
					case RollType.Fixed:
						targetPower = roll.Threshold;
						break;
					case RollType.Static:
						targetPower = GetOwnersRoll(target, roll.Target, null);
						break;
					case RollType.Active:
						targetPower = GetOwnersRoll(target, roll.Target, null);
						break;
					case RollType.Complex:
						targetPower = roll.Threshold;
						break;
				}
				switch (targetPower)
				{
					case 0:
						break;
					case 99:
						break;
					default:
						targetPower += GetOwnersBonusWithoutContext(target, roll.Target);
						// The target's opponent is the initiator, mirroring the initiator's bonus
						// above.
						targetPower += GetOwnersBonusFromBonusSystem(target, initiator, roll.Target);
						if (target != null)
							targetPower += GetGloryPart(target);
						break;
				}
				if (targetPower < 0)
					targetPower = 0;
			}

			RollResult rollResult = Repository.Game.RootDB.CreateAndSaveObject<RollResult>();
			rollResult.InitiatorPower = initiatorPower;
			rollResult.TargetPower = targetPower;
			return rollResult;
		}
		
		private int GetGloryPart(PersistEntity initiator)
		{
			// Adds a tenth of the Glory statistic, rounded down and capped at 2: glory 17 gives 1
			// and 25 gives 2. There is no lower cap, so glory -5 gives Floor(-0.5) = -1.
			int glorypart = (int)Math.Floor(Repository.Game.StatisticSystem.GetEntityValue(initiator, StatisticKey.Glory) / 10.0);
			if (glorypart > 2) glorypart = 2;
			return glorypart;
		}

		#region Check Chance

		private int GetChance(PersistEntity owner, StatisticKey key)
		{
			// A null owner has a chance of 0, which lets callers pass optional sources, such as a
			// missing college or skill record, directly.
			if (owner == null) return 0;
			return Repository.Game.StatisticSystem.GetEntityValue(owner, key);
		}

		/// <summary>
		/// Возвращает максимальное значение значения шанса
		/// </summary>
		private int GetMaxChance(object owner, RollContext rollContext, StatisticKey key)
		{
			// Chances are not combined; the highest single value wins. Owner 10, college 30 and
			// skill 20 give 30.
			int chance = GetChance(owner as PersistEntity, key);
			int rollOwnerEntityChance;
			if (owner is Character)
			{
				rollOwnerEntityChance = GetChance(((Character)owner).College, key);
				if (rollOwnerEntityChance > chance) chance = rollOwnerEntityChance;
				if (((Character)owner).Clique != null)
				{
					rollOwnerEntityChance = GetChance(((Character)owner).Clique, key);
					if (rollOwnerEntityChance > chance) chance = rollOwnerEntityChance;
				}
				for (int i = 0; i < ((Character)owner).Clazzes.Count; i++)
				{
					rollOwnerEntityChance = GetChance(((Character)owner).Clazzes[i], key);
					if (rollOwnerEntityChance > chance) chance = rollOwnerEntityChance;
				}
			}
			if (rollContext != null && rollContext.Skill != null)
			{
				Skill skill = rollContext.Skill;
				rollOwnerEntityChance = GetChance(skill, key);
				if (rollOwnerEntityChance > chance) chance = rollOwnerEntityChance;

				// The owner is passed with an as-cast, so owners that are not actors pass null to
				// the skill lookup.
				ActorSkill actorSkill = Repository.Game.SkillSystem.GetActorSkill(owner as AttributedActor, skill);
				rollOwnerEntityChance = GetChance(actorSkill, key);
				if (rollOwnerEntityChance > chance) chance = rollOwnerEntityChance;
			}
			return chance;
		}

		private bool CheckSuccessChance(ExecutionContext context)
		{
			return CheckChance(context, StatisticKey.ChanceOfSuccess);
		}

		private bool CheckFailureChance(ExecutionContext context)
		{
			return CheckChance(context, StatisticKey.ChanceOfFailure);
		}

		private bool CheckSuccessChance(object owner, RollContext rollContext)
		{
			return CheckChance(owner, rollContext, StatisticKey.ChanceOfSuccess);
		}

		private bool CheckFailureChance(object owner, RollContext rollContext)
		{
			return CheckChance(owner, rollContext, StatisticKey.ChanceOfFailure);
		}

		/// <summary>
		/// Проверяет шансы всех имеющих шанс объектов в контексте
		/// </summary>
		private bool CheckChance(ExecutionContext context, StatisticKey statisticKey)
		{
			// Checks, in order, the initiator, the action entity, its synchronizing entity, the
			// spell's phemes, then the item behind a parent ability. Each check is a separate
			// random draw and the first that passes returns true, so more sources raise the
			// overall odds.
			RollEffectRelationEx rollEffectRelationEx = (RollEffectRelationEx)context.CompiledContext;
			if (rollEffectRelationEx == null) return false;

			if (CheckChance(context.Initiator, rollEffectRelationEx.Roll.Initiator, statisticKey)) return true;

			ActionEntityBase actionEntity;
			if (rollEffectRelationEx.Owner != null)
			{
				actionEntity = rollEffectRelationEx.Owner.ActionEntity;
				if (actionEntity != null)
				{
					if (CheckChance(actionEntity, statisticKey)) return true;
					if (CheckChance(StatisticKeyHelper.GetSynchronizingEntity(context.Initiator, actionEntity), statisticKey)) return true;
					if (actionEntity is Spell)
					{
						for (int i = 0; i < ((Spell)actionEntity).Phemes.Count; i++)
						{
							if (CheckChance(((Spell)actionEntity).Phemes[i], statisticKey)) return true;
						}
					}
				}
			}

			// Both the item instance and its template are tried, each with its own draw.
			AbilityEx abilityEx = context.ParentContext.CompiledContext as AbilityEx;
			if (abilityEx != null && abilityEx.ItemInstance != null)
			{
				if (CheckChance(abilityEx.ItemInstance, statisticKey) || CheckChance(abilityEx.ItemInstance.Template, statisticKey)) return true;
			}

			return false;
		}

		private bool CheckChance(object owner, RollContext rollContext, StatisticKey statisticKey)
		{
			// Uses the same sources in the same order as GetMaxChance (owner, college, clique,
			// classes, skill, the owner's skill record). Each source gets its own draw and the
			// first hit wins, instead of the highest value being taken.
			if (CheckChance(owner as PersistEntity, statisticKey)) return true;

			if (owner is Character)
			{
				if (CheckChance(((Character)owner).College, statisticKey)) return true;
				if (((Character)owner).Clique != null && CheckChance(((Character)owner).Clique, statisticKey)) return true;
				for (int i = 0; i < ((Character)owner).Clazzes.Count; i++)
				{
					if (CheckChance(((Character)owner).Clazzes[i], statisticKey)) return true;
				}
			}
			if (rollContext != null && rollContext.Skill != null)
			{
				Skill skill = rollContext.Skill;
				if (CheckChance(skill, statisticKey)) return true;

				ActorSkill actorSkill = Repository.Game.SkillSystem.GetActorSkill(owner as AttributedActor, skill);
				if (CheckChance(actorSkill, statisticKey)) return true;
			}

			return false;
		}

		private bool CheckChance(PersistEntity owner, StatisticKey key)
		{
			// Null sources never fire. Otherwise the source's chance statistic is passed to
			// ChanceGenerator.ChanceLessRealized for one draw.
			if (owner == null) return false;
			return ChanceGenerator.ChanceLessRealized(GetChance(owner, key));
		}

		#endregion

		#region Private Routines

		private TwoObjectKey GetRollRuleSystemKey(PersistEntity sourceEntity, PersistEntity sourceOwner)
		{
			// The owner goes first and the entity second, matching the keys FindCustomRollRule
			// builds, such as (owner, skill) or (null, owner). The key is saved in the database.
			TwoObjectKey twoObjectKey = Repository.Game.RootDB.CreateAndSaveObject<TwoObjectKey>();
			twoObjectKey.FirstObject = sourceOwner;
			twoObjectKey.SecondObject = sourceEntity;
			return twoObjectKey;
		}

		/// <summary>
		/// Компрессирует коллекции модификаторов
		/// </summary>
		private void CompressModifyEffects(IList<ModifyEffect> maximizeEffects, IList<ModifyEffect> minimizeEffects)
		{

			// maximizeEffects is in ascending and minimizeEffects in descending magnitude, so the
			// last entries are the largest maximizer and the smallest minimizer. Pairs are dropped
			// while the first exceeds the second: maximizers [2, 5] and minimizers [4, 1] drop 5
			// and 1, then 2 > 4 fails, leaving [2] and [4].
			while (maximizeEffects.Count > 0 && minimizeEffects.Count > 0 && maximizeEffects[maximizeEffects.Count - 1].Magnitude > minimizeEffects[minimizeEffects.Count - 1].Magnitude)
			{
				maximizeEffects.RemoveAt(maximizeEffects.Count - 1);
				minimizeEffects.RemoveAt(minimizeEffects.Count - 1);
			}
		}

		/// <summary>
		/// Выдает коллекцию минимизаторов
		/// </summary>
		private List<ModifyEffect> GetMinimizeEffects(ExecutionContext context)
		{
			// Sorting ascending and then reversing gives descending magnitude, which
			// CompressModifyEffects relies on.
			List<ModifyEffect> minimizeEffects = context.GetModifyEffects(EffectType.MinimizeRoll);
			minimizeEffects.Sort(new ModifyEffectComparier());
			minimizeEffects.Reverse();
			return minimizeEffects;
		}

		/// <summary>
		/// Выдает коллекцию максимизаторов
		/// </summary>
		private List<ModifyEffect> GetMaximizeEffects(ExecutionContext context)
		{
			List<ModifyEffect> maximizeEffects = context.GetModifyEffects(EffectType.MaximizeRoll);
			// Ascending magnitude, the order CompressModifyEffects expects for maximizers.
			maximizeEffects.Sort(new ModifyEffectComparier());
			return maximizeEffects;
		}

		/// <summary>
		/// Проверяет, указан ли в текущем контексте пенетратор
		/// </summary>
		private bool HasPenetrate(ExecutionContext context)
		{
			return context.HasModifyEffect(EffectType.ShieldPenetrate);
		}

		/// <summary>
		/// Для владельца бонуса выдает сумму бонусов для конкретного правила
		/// </summary>
		private int GetRollBonus(PersistEntity bonusOwner, RollBonus bonus)
		{
			int bonusValue = 0;
			// Bonus types not handled below contribute 0.
			switch (bonus.BonusType)
			{
				case RollBonusType.Magnitude:
					bonusValue = bonus.BonusValue;
					break;

				// ItemCount ignores BonusValue. The bonus equals the number of inventory instances
				// of the resolved item and applies only to a Character owner, so three matching
				// instances give +3.
				case RollBonusType.ItemCount:
					PersistEntity bonusItem = ItemResolvingHelper.Resolve(bonus.BonusEntity);
					if (bonusItem is Item && bonusOwner is Character)
					{
						bonusValue = GetItemCount((Character)bonusOwner, (Item)bonusItem);
					}
					break;

				// Has gives the full BonusValue once if the owner's statistics list the resolved
				// entity, and 0 otherwise.
				case RollBonusType.Has:
					PersistEntity bonusEntity = ItemResolvingHelper.Resolve(bonus.BonusEntity);
					if (bonusEntity != null && IsBonusOwnerHasEntity(bonusOwner, bonusEntity))
					{
						bonusValue = bonus.BonusValue;
					}
					break;
			}
			return bonusValue;
		}

		/// <summary>
		/// Выдает количество принадлежащих персонажу Item
		/// </summary>
        private int GetItemCount(Character character, Item item)
        {
            int itemCount = 0;
        	// Counts only instances whose Template is the given item.
        	foreach (ItemInstance instance in Repository.Game.InventorySystem.GetInventory(character).InventoryItems)
            {
                if (instance.Template == item) itemCount++;
            }
            return itemCount;
        }

		/// <summary>
		/// Определяет, имеет ли владелец сущность в статистике
		/// </summary>
		private bool IsBonusOwnerHasEntity(PersistEntity bonusOwner, PersistEntity entity)
		{			
			List<PersistEntity> entities;

			// The statistic list to search is chosen from the entity's type. Characters read it
			// through CharacterSystem, other owners straight from their entity statistics.
			StatisticKey statisticKey = StatisticKeyHelper.GetStatisticKeyByEntityType(ReflectionHelper.GetEntityType(entity));

			if (bonusOwner is Character)
				entities = Repository.Game.CharacterSystem.GetValues(bonusOwner, statisticKey);
			else
				entities = Repository.Game.StatisticSystem.GetEntityStatistic(bonusOwner).GetValues(statisticKey);

			return entities.Contains(entity);
		}

		private int GetOwnersRoll(RollOwnerType ownerType, ExecutionContext context) 
		{
			return GetOwnersRoll(ownerType, context, null);
		}

		/// <summary>
		/// Выдает базовое значение атрибута конкретного владельца действия с учетом правил броска
		/// </summary>
		private int GetOwnersRoll(RollOwnerType ownerType, ExecutionContext context, GetSkillLevel pfGetSkillLevel) 
		{
			// Returns 0 when the compiled context is not a roll relation.
			RollEffectRelationEx rollEffectRelationEx = context.CompiledContext as RollEffectRelationEx;
			if (rollEffectRelationEx != null)
			{
				ContentModel.Roll roll = rollEffectRelationEx.Roll;

				// FindRollRule may return a fresh BaseRollRule, a newly saved
				// SubstitutionRollRule, or a stored ReRollRollRule that wraps one of those. The
				// fields set below are overwritten on every call before Calculate runs.
				BaseRollRule customRollRule = FindRollRule(ownerType, context);

				customRollRule.RollOwner = ownerType == RollOwnerType.Initiator ? context.Initiator : rollEffectRelationEx.Target;
				customRollRule.MaximizeEffects = GetMaximizeEffects(context);
				customRollRule.MinimizeEffects = GetMinimizeEffects(context);
				// Cancelling works on the lists already assigned to the rule, so the rule sees
				// only the effects that survive compression.
				CompressModifyEffects(customRollRule.MaximizeEffects, customRollRule.MinimizeEffects);

				// Attribute and skill are set from this side of the roll definition; any swap data
				// stays in the rule's own fields.
				if (ownerType == RollOwnerType.Initiator)
				{
					customRollRule.Attribute = roll.Initiator.Attribute;
					customRollRule.Skill = roll.Initiator.Skill;
				}
				else if (ownerType == RollOwnerType.Target)
				{
					customRollRule.Attribute = roll.Target.Attribute;
					customRollRule.Skill = roll.Target.Skill;
				}

				return customRollRule.Calculate(pfGetSkillLevel);
			}
			return 0;
		}

		private int GetOwnersRoll(PersistEntity rollOwner, RollContext rollContext, GetSkillLevel pfGetSkillLevel)
		{
			// Context-free variant: the rule gets no maximize or minimize effects.
			BaseRollRule customRollRule = FindRollRule(rollOwner, rollContext);
			customRollRule.RollOwner = rollOwner;
			customRollRule.Attribute = rollContext.Attribute;
			customRollRule.Skill = rollContext.Skill;
			return customRollRule.Calculate(pfGetSkillLevel);
		}

		/// <summary>
		/// Выдает суммарный бонус для конкретного владельца с учетом правил броска
		/// </summary>
		private int GetOwnersBonusWithContext(RollOwnerType ownerType, RollExecutionContext context)
		{
			// Sums, for one side, stress (Player initiators only), illness and roll bonuses, the
			// clique patrol malus, blackmail, spell pheme matches, and all bonus-store bonuses.
			int totalBonus = 0;
			PersistEntity bonusOwner = null;			

			if (ownerType == RollOwnerType.Initiator)
			{
				bonusOwner = context.Initiator;

				// Stress applies only while Stress is not prevented for that player.
				if (bonusOwner is Player && !Repository.Game.PreventSystem.IsPrevented((Player)bonusOwner, PreventSubject.Stress))
					totalBonus += context.StressBonus;
			}
			else if (ownerType == RollOwnerType.Target && context.CompiledContext is RollEffectRelationEx)
				bonusOwner = ((RollEffectRelationEx)context.CompiledContext).Target;

			// With no owner on the chosen side, the whole method returns 0.
			if (bonusOwner != null)
			{
				if (context.CompiledContext is RollEffectRelationEx)
				{
					if (ownerType == RollOwnerType.Initiator)
						totalBonus += GetOwnersBonusWithoutContext(bonusOwner, ((RollEffectRelationEx)context.CompiledContext).Roll.Initiator);
					else if (ownerType == RollOwnerType.Target)
						totalBonus += GetOwnersBonusWithoutContext(bonusOwner, ((RollEffectRelationEx)context.CompiledContext).Roll.Target);
				}

				if (bonusOwner is Character)
				{
					RollEffectRelationEx baseContext = context.CompiledContext as RollEffectRelationEx;
					if (baseContext != null && baseContext.Owner != null)
					{													
						// Applies only when the character is the target of a hostile action, has a
						// clique and is not prevented from it. The value from GetPatrolSkillMalus
						// is added as returned.
						if (((Character)bonusOwner).Clique != null && // Есть клика
							!Repository.Game.PreventSystem.IsPrevented((Character)bonusOwner, ((Character)bonusOwner).Clique) && // Нет санкций
							Repository.Game.ActionSystem.IsHostleAction(baseContext.Owner.ActionEntity) && // Атакующий паттерн
							bonusOwner == baseContext.Target // Отбивающийся член клики 
						   )
						{
							totalBonus += Repository.Game.CliqueSystem.GetPatrolSkillMalus(((Character)bonusOwner).Clique);
						}
						// Blackmail is computed only for the initiator acting on a character.
						// Players use it when the context asks; Students roll UseBlackmailChance.
						// Computing it lowers the relationship (see GetBlackmailBonus).
						if (bonusOwner == context.Initiator && baseContext.Target is Character)  // Пошло действие владельца ( на чара)
						{
							if ((bonusOwner is Player && context.UseBlackmail) ||
								(bonusOwner is Student && UseBlackmailChance((Student) bonusOwner, (Character) baseContext.Target)))
							{
								totalBonus += GetBlackmailBonus((Character)bonusOwner, (Character)baseContext.Target); // расчет выхлопа шантажа (непосредственно)		
							}
						}

						SpellEx spellEx = context.ParentContext.CompiledContext as SpellEx;
						// In combat, a spell's target gains +1 for each spell pheme found in its
						// combatant palette.
						if (Repository.Game.CombatSystem.IsCombat && ownerType == RollOwnerType.Target && spellEx != null)
						{
							Telmero.CombatAndDuel.Combatant combatant = Repository.Game.CombatSystem.CurrentCombat.GetCombatant(bonusOwner as AttributedActor);
							if (combatant != null)
							{
								List<Pheme> pheme = combatant.Palette.Phemes;
								
								foreach (PhemeEx target in spellEx.AllPhemes)
								{
									if(pheme.Contains(target.Pheme))
									{
										totalBonus += 1;
										// Each matched pheme is removed from the list returned by
										// Palette.Phemes, so one palette entry counts once. Spell
										// phemes A, A, B against palette A, B give +2.
										pheme.Remove(target.Pheme);

									}
								}
							}
						}
					}
				}

				// Bonus-store bonuses are picked by side inside the called method.
				totalBonus += GetOwnersBonusFromBonusSystem(ownerType, context);
			}

			return totalBonus;
		}

		/// <summary>
		/// Выдает суммарный бонус для конкретного владельца без учета правил броска
		/// </summary>
		private int GetOwnersBonusWithoutContext(PersistEntity bonusOwner, RollContext rollContext)
		{
			// Illness counts once. Owners that are neither Character nor Familiar never get the
			// malus.
			int totalBonus = 0;

			if (bonusOwner is Character)
			{
				if (((Character)bonusOwner).IsIll)
				{
					totalBonus += IllnessMalus;
				}
			}
			else
			{
				if (bonusOwner is Familiar && ((Familiar)bonusOwner).IsIll)
				{
					totalBonus += IllnessMalus;
				}
			}

			if (rollContext != null)
			{
				// Adds each roll bonus on the side's roll context: a Magnitude +2 plus a Has bonus
				// of +1 that the owner meets give +3.
				for (int i = 0; i < rollContext.Bonuses.Count; i++)
				{
					totalBonus += GetRollBonus(bonusOwner, rollContext.Bonuses[i]);
				}
			}
			return totalBonus;
		}

		/// <summary>
		/// Выдает суммарный бонус для конкретного владельца из BonusSystem с учетом правил броска
		/// </summary>
		private int GetOwnersBonusFromBonusSystem(RollOwnerType ownerType, ExecutionContext context)
		{					
			// Picks the owner, its opponent and its roll context by side. It then adds bonuses
			// keyed on owner, opponent, attribute and skill, the action entity, the ability's
			// item, and each effect type from the parent wrapper and the roll relation.
			int totalBonus = 0;
			PersistEntity bonusOwner = null;
			PersistEntity oppositionist = null;
			RollContext rollContext = null;
			if (ownerType == RollOwnerType.Initiator)
			{
				bonusOwner = context.Initiator;
				oppositionist = ((RollEffectRelationEx)context.CompiledContext).Target;
				rollContext = ((RollEffectRelationEx)context.CompiledContext).Roll.Initiator;
			}
			else if (ownerType == RollOwnerType.Target && context.CompiledContext is RollEffectRelationEx)
			{
				bonusOwner = ((RollEffectRelationEx)context.CompiledContext).Target;
				oppositionist = context.Initiator;
				rollContext = ((RollEffectRelationEx)context.CompiledContext).Roll.Target;
			}

			totalBonus += GetOwnersBonusFromBonusSystem(bonusOwner, oppositionist, rollContext);

			RollEffectRelationEx rollEffectRelationEx = context.CompiledContext as RollEffectRelationEx;
			if (rollEffectRelationEx != null && rollEffectRelationEx.Owner != null)
			{
				ActionEntityBase actionEntity = rollEffectRelationEx.Owner.ActionEntity;
				if (actionEntity != null)
				{
					totalBonus += BonusSystem.GetBonus(bonusOwner, actionEntity);
				}
			}
			AbilityEx abilityEx = context.ParentContext.CompiledContext as AbilityEx;
			if (abilityEx != null && abilityEx.ItemInstance != null)
			{
				totalBonus += BonusSystem.GetBonus(bonusOwner, abilityEx.ItemInstance);
			}
			// Effect-type bonuses are counted once per effect entry, so two effects of the same
			// type add the bonus twice.
			if (context.ParentContext != null)
			{
				PrerequisiteWrapperBase prerequisiteWrapperBase = context.ParentContext.CompiledContext as PrerequisiteWrapperBase;
				if (prerequisiteWrapperBase != null)
				{
					for (int i = 0; i < prerequisiteWrapperBase.Effects.Count; i++)
					{
						totalBonus += BonusSystem.GetBonus(bonusOwner, prerequisiteWrapperBase.Effects[i].Effect.EffectType);
					}
					if (rollEffectRelationEx != null)
					{
						for (int i = 0; i < rollEffectRelationEx.Effects.Count; i++)
						{
							totalBonus += BonusSystem.GetBonus(bonusOwner, rollEffectRelationEx.Effects[i].Effect.EffectType);
						}
					}
				}
			}

			// The defence bonus goes only to targets during combat, and not when the owner acts on
			// itself.
			if (ownerType == RollOwnerType.Target && Repository.Game.CombatSystem.IsCombat && oppositionist != bonusOwner)
			{
				totalBonus += BonusSystem.GetDefendBonus(bonusOwner);
			}

			return totalBonus;
		}

		/// <summary>
		/// Выдает суммарный бонус для конкретного владельца из BonusSystem без учета правил броска
		/// </summary>
		private int GetOwnersBonusFromBonusSystem(PersistEntity bonusOwner, PersistEntity oppositionist, RollContext rollContext)
		{
			// A null owner gets 0.
			if (bonusOwner == null) return 0;

			int totalBonus = 0;

			// Bonus keyed on the owner itself, then on the opponent if there is one.
			totalBonus += BonusSystem.GetBonus(bonusOwner, bonusOwner);
			if (oppositionist != null)
				totalBonus += BonusSystem.GetBonus(bonusOwner, oppositionist);

			if (rollContext != null)
			{
				BaseRollRule customRollRule = FindRollRule(bonusOwner, rollContext);
				customRollRule.RollOwner = bonusOwner;
				customRollRule.Attribute = rollContext.Attribute;
				customRollRule.Skill = rollContext.Skill;

				// The attribute bonus is keyed on the system entity for rollContext's attribute,
				// and the skill bonus on the skill itself when one is set.
				totalBonus += BonusSystem.GetBonus(bonusOwner, Repository.Game.SystemObjects.GetAttributeEntity(customRollRule.Attribute));

				if (customRollRule.Skill != null)
					totalBonus += BonusSystem.GetBonus(bonusOwner, customRollRule.Skill);
			}			

			return totalBonus;
		}

		private BaseRollRule FindRollRule(RollOwnerType ownerType, ExecutionContext context)
		{
			// Attribute and skill swaps are looked up separately. If either exists, a new
			// SubstitutionRollRule is created and saved on this call with the fields of both
			// copied in.
			SubstitutionRollRule substitutionRollRule1 = (SubstitutionRollRule)FindCustomRollRule(ownerType, context, AttributeSubstitutionRulesSystem);
			SubstitutionRollRule substitutionRollRule2 = (SubstitutionRollRule)FindCustomRollRule(ownerType, context, SkillSubstitutionRulesSystem);

			BaseRollRule customRollRule;

			if (substitutionRollRule1 != null || substitutionRollRule2 != null)
			{
				SubstitutionRollRule newCustomRollRule = Repository.Game.RootDB.CreateAndSaveObject<SubstitutionRollRule>();
				if (substitutionRollRule1 != null)
				{
					newCustomRollRule.NewAttributeType = substitutionRollRule1.NewAttributeType;
					newCustomRollRule.OldAttributeType = substitutionRollRule1.OldAttributeType;
				}
				if (substitutionRollRule2 != null)
				{
					newCustomRollRule.NewSkill = substitutionRollRule2.NewSkill;
					newCustomRollRule.OldSkill = substitutionRollRule2.OldSkill;
				}
				customRollRule = newCustomRollRule;
			}
			else
			{
				customRollRule = new BaseRollRule();
			}

			// A matching re-roll rule wraps the chosen rule and is returned in its place. Its
			// RollRule is replaced on the stored rule object each call.
			ReRollRollRule reRollRollRule = FindCustomRollRule(ownerType, context, ReRollRulesSystem) as ReRollRollRule;
			if (reRollRollRule != null)
			{
				reRollRollRule.RollRule = customRollRule;

				return reRollRollRule;
			}
			return customRollRule;
		}

		private BaseRollRule FindRollRule(PersistEntity rollOwner, RollContext rollContext)
		{
			// Builds the rule the same way as the other FindRollRule, but the lookup uses only the
			// roll owner and its roll context.
			SubstitutionRollRule substitutionRollRule1 = FindCustomRollRule(rollOwner, rollContext, AttributeSubstitutionRulesSystem) as SubstitutionRollRule;
			SubstitutionRollRule substitutionRollRule2 = FindCustomRollRule(rollOwner, rollContext, SkillSubstitutionRulesSystem) as SubstitutionRollRule;

			BaseRollRule customRollRule;

			if (substitutionRollRule1 != null || substitutionRollRule2 != null)
			{
				SubstitutionRollRule newCustomRollRule = Repository.Game.RootDB.CreateAndSaveObject<SubstitutionRollRule>();
				if (substitutionRollRule1 != null)
				{
					newCustomRollRule.NewAttributeType = substitutionRollRule1.NewAttributeType;
					newCustomRollRule.OldAttributeType = substitutionRollRule1.OldAttributeType;
				}
				if (substitutionRollRule2 != null)
				{
					newCustomRollRule.NewSkill = substitutionRollRule2.NewSkill;
					newCustomRollRule.OldSkill = substitutionRollRule2.OldSkill;
				}
				customRollRule = newCustomRollRule;
			}
			else
			{
				customRollRule = new BaseRollRule();
			}

			ReRollRollRule reRollRollRule = FindCustomRollRule(rollOwner, rollContext, ReRollRulesSystem) as ReRollRollRule;
			if (reRollRollRule != null)
			{
				reRollRollRule.RollRule = customRollRule;

				return reRollRollRule;
			}
			return customRollRule;
		}

		/// <summary>
		/// Выдает RollRule для заданного контекста
		/// </summary>
		private BaseRollRule FindCustomRollRule(RollOwnerType ownerType, ExecutionContext context, ExistenceConditionDictionarySystem<TwoObjectKey> rulesSystem)
		{			
			// Tries keys from most to least specific: the owner's own keys, then (owner, action).
			// For characters it then tries (college, action), each (class, action), (clique,
			// action) and (null, action), and last (null, item instance) and (null, item
			// template). The first hit wins.
			RollEffectRelationEx rollEffectRelationEx = context.CompiledContext as RollEffectRelationEx;
			if (rollEffectRelationEx != null)
			{
				PersistEntity owner = null;
				RollContext rollContext = null;
				if (ownerType == RollOwnerType.Initiator)
				{
					owner = context.Initiator;					
					rollContext = rollEffectRelationEx.Roll.Initiator;
				}
				else if (ownerType == RollOwnerType.Target)
				{
					owner = rollEffectRelationEx.Target;					
					rollContext = rollEffectRelationEx.Roll.Target;
				}
				// Returns null when this side has no owner or no roll context.
				if (owner == null || rollContext == null) return null;
				BaseRollRule customRollRule = FindCustomRollRule(owner, rollContext, rulesSystem);
				if (customRollRule != null) return customRollRule;

				TwoObjectKey key;

				if (rollEffectRelationEx.Owner != null)
				{
					ActionEntityBase actionEntity = rollEffectRelationEx.Owner.ActionEntity;
					key = new TwoObjectKey(owner, actionEntity);
					customRollRule = FindCustomRollRule(key, rulesSystem);
					if (customRollRule != null) return customRollRule;

					// Group keys take the college, classes and clique from statistics, not from
					// the Character properties the chance checks use. (null, action) is tried only
					// for characters.
					if(owner is Character)
					{
						PersistEntity collegeEntity = Repository.Game.StatisticSystem.GetEntityStatistic(owner).GetSingleValue(StatisticKey.Colleges);
						if (collegeEntity != null)
						{
							key = new TwoObjectKey(collegeEntity, actionEntity);
							customRollRule = FindCustomRollRule(key, rulesSystem);
							if (customRollRule != null) return customRollRule;
						}

						List<PersistEntity> clazzesEntities = Repository.Game.StatisticSystem.GetEntityStatistic(owner).GetValues(StatisticKey.Classes);
						for (int i = 0; i < clazzesEntities.Count; i++)
						{
							key = new TwoObjectKey(clazzesEntities[i], actionEntity);
							customRollRule = FindCustomRollRule(key, rulesSystem);
							if (customRollRule != null) return customRollRule;
						}

						PersistEntity cliqueEntity = Repository.Game.StatisticSystem.GetEntityStatistic(owner).GetSingleValue(StatisticKey.Cliques);
						if (cliqueEntity != null)
						{
							key = new TwoObjectKey(cliqueEntity, actionEntity);
							customRollRule = FindCustomRollRule(key, rulesSystem);
							if (customRollRule != null) return customRollRule;
						}

						key = new TwoObjectKey(null, actionEntity);
						customRollRule = FindCustomRollRule(key, rulesSystem);
						if (customRollRule != null) return customRollRule;
					}
				}

				// Item keys are tried even when there is no action entity.
				AbilityEx abilityEx = context.ParentContext.CompiledContext as AbilityEx;
				if (abilityEx != null && abilityEx.ItemInstance != null)
				{
					key = new TwoObjectKey(null, abilityEx.ItemInstance);
					customRollRule = FindCustomRollRule(key, rulesSystem);
					if (customRollRule != null) return customRollRule;

					key = new TwoObjectKey(null, abilityEx.ItemInstance.Template);
					customRollRule = FindCustomRollRule(key, rulesSystem);
					if (customRollRule != null) return customRollRule;
				}
			}
			return null;
		}

		private BaseRollRule FindCustomRollRule(PersistEntity rollOwner, RollContext rollContext, ExistenceConditionDictionarySystem<TwoObjectKey> rulesSystem)
		{
			if (rollOwner == null || rollContext == null || rulesSystem == null) return null;
			
			// Tries (null, owner), then (owner, attribute entity), (owner, skill) and (null,
			// skill). A rule added by ReRoll with a null subject owner and the character as
			// subject is found on the first try.
			TwoObjectKey key = new TwoObjectKey(null, rollOwner);
			BaseRollRule customRollRule = FindCustomRollRule(key, rulesSystem);
			if (customRollRule != null) return customRollRule;

			key = new TwoObjectKey(rollOwner,
								   Repository.Game.SystemObjects.GetAttributeEntity(rollContext.Attribute));
			customRollRule = FindCustomRollRule(key, rulesSystem);
			if (customRollRule != null) return customRollRule;

			key = new TwoObjectKey(rollOwner, rollContext.Skill);
			customRollRule = FindCustomRollRule(key, rulesSystem);
			if (customRollRule != null) return customRollRule;

			key = new TwoObjectKey(null, rollContext.Skill);
			customRollRule = FindCustomRollRule(key, rulesSystem);
			if (customRollRule != null) return customRollRule;

			return null;
		}

		private BaseRollRule FindCustomRollRule(TwoObjectKey key, ExistenceConditionDictionarySystem<TwoObjectKey> rulesSystem)
		{
			if (key == null || rulesSystem == null) return null;

			BaseRollRule customRollRule = null;
			// Keys are fresh instances, so a hit depends on how the store compares TwoObjectKey
			// values. When a key holds several conditions, the last one in its list supplies the
			// rule.
			if (rulesSystem.ContainsKey(key))
			{
				customRollRule = ((RollRuleCondition)rulesSystem[key][rulesSystem[key].Count - 1]).RollRule;
			}
			return customRollRule;
		}

		private bool UseBlackmailChance(Student initiator, Actor target)
		{
			// Студент шантажирует только при уровне отношений не выше 4
			if (initiator == null || target == null) return false;
			
			// A student blackmails only at relationship level 4 or lower, and then only if the
			// draw on its personality's BlackmailChance succeeds. Null sides never blackmail.
			int relationLevel = Repository.Game.RelationshipSystem.GetRelationshipLevel(initiator, target);
			return (relationLevel <= 4) && (ChanceGenerator.ChanceLessOrEqualRealized(initiator.Personality.BlackmailChance) );
		}

		private int GetBlackmailBonus(Character owner, Character target)
		{
			// Returns 0 when the owner has no blackmail material on the target, and otherwise a
			// bonus of at least 1.
			if (owner == null || target == null) return 0;

			int resultBonus = 0;

			int blackMailCount = Repository.Game.InformationSystem.BlackmailSystem.GetBlackmailCount(owner, target);
			if (blackMailCount > 0)
			{
				// The local named charm holds the owner's Insight, which is also the step added
				// for each extra blackmail below.
				int charm = Repository.Game.CharacterSystem.GetValue(owner, StatisticKey.Insight);
				resultBonus += charm; //+Очко Интуиции
				resultBonus += Repository.Game.CharacterSystem.GetValue(owner, StatisticKey.Charm);    //+уровень Обаяния
				resultBonus -= Math.Max(Repository.Game.CharacterSystem.GetValue(target, StatisticKey.Insight),
				                        Repository.Game.CharacterSystem.GetValue(target, StatisticKey.Charm)); //-Max (уровень Обаяния цели, уровень Интуиции цели)
                // Each blackmail beyond the first adds Insight again: Insight 3, Charm 2, a target
                // maximum of 4 and three blackmails give 3 + 2 - 4 + 3 + 3 = 7.
                for (int i = 0; i < blackMailCount - 1; i++)
                {
                    resultBonus += charm;
                }
                // Floor of 1 once blackmail exists: Insight 1 and Charm 1 against a target maximum
                // of 5 give -3, which is raised to 1.
                if (resultBonus < 1)
                {
                    resultBonus = 1;
                }
				// The relationship drops by one each time this bonus is computed, so repeated roll
				// calculations lower it again.
				Repository.Game.RelationshipSystem.ExpandRelationshipLevel(owner, target, -1); //шантаж понижает уровень отношений на 1
			}
			return resultBonus;
		}


		#endregion Private Routines

		/// <summary>
		/// Orders ModifyEffects by ascending Magnitude. GetMinimizeEffects gets descending order by
		/// reversing the sorted list.
		/// </summary>
		[Serializable]
		private class ModifyEffectComparier : IComparer<ModifyEffect>
		{
			public int Compare(ModifyEffect x, ModifyEffect y)
			{
				return x.Magnitude.CompareTo(y.Magnitude);
			}
		}


	}
}
