/*
 * Applies a set effect, which writes a value onto its targets, and chooses the destination from
 * the kind of the resolved subject. Action-like subjects are added to a statistic list, and a
 * weather type paired with a date sets the weather for that time. Attributes set their own
 * statistic key directly. Selection terminal nodes map to a statistic key that a switch routes to
 * the game system owning that value. Most branches write the effect's Magnitude under the
 * context's existence condition and return Success or DefaultFailure, while several pass back the
 * owning system's own result. SetValue and SetStatistic are the shared helpers that write into the
 * statistic system.
 */
namespace Telmero.Effects
{
  using Telmero.CombatAndDuel;
  using Action = ContentModel.Action;
  using Attribute = ContentModel.Attribute;
  using System;
  using Telmero.Statistic;
  using Telmero.Wrappers;
  using ContentModel;
  using global::Storage;
  using Telmero.Resolving;
  using Telmero.Storage;
  using Telmero.GameSystems;

  [Serializable]
  public class SetImpl : EffectImpl
  {
    public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
    {
      // The compiled context must be a SetEffectEx, or this cast throws.
      SetEffectEx effectEx = (SetEffectEx)innerContext.CompiledContext;

      // Both resolved parts are required because the branches below read the subject, and several
      // also read the target.
      if (effectEx.ResolvingInfo.Target == null ||
          effectEx.ResolvingInfo.Subject == null)
      {
        return SystemExecutionResult.DefaultFailure;
      }

      // Attributes can't be inserted into list by other effects,
      // so we need to set values, in this case - characters.
      if (effectEx.ResolvingInfo.Subject.Entity is ActionEntityBase)
      {
        // Starts as Unknown, so a subject that is an ActionEntityBase but not an Ability, an
        // Action or a Spell is rejected below.
        StatisticKey statisticKey = StatisticKey.Unknown;

        if (effectEx.ResolvingInfo.Subject.Entity is Ability)
        {
          statisticKey = StatisticKey.Abilities;
        }
        else if (effectEx.ResolvingInfo.Subject.Entity is Action)
        {
          statisticKey = StatisticKey.Actions;
        }
        else if (effectEx.ResolvingInfo.Subject.Entity is Spell)
        {
          statisticKey = StatisticKey.Spells;
        }

        if (statisticKey == StatisticKey.Unknown)
        {
          return SystemExecutionResult.DefaultFailure;
        }

        // The subject is added, not replaced, on each AttributedActor target under the current
        // condition; other targets are skipped, and Success is returned even if none matched.
        foreach(PersistEntity target in effectEx.Targets)
          if (target is AttributedActor)
          Repository.Game.StatisticSystem.GetEntityStatistic(target).AddValue(statisticKey, innerContext.Condition, effectEx.ResolvingInfo.Subject.Entity);

        return SystemExecutionResult.Success;
      }
      else if (effectEx.ResolvingInfo.Subject.Entity is WeatherType && effectEx.ResolvingInfo.Target.Entity is DateAM)
      {
        // The weather is set for the general time derived from the target date; Targets and
        // Magnitude are not used.
        Repository.Game.WeatherSystem.SetWeatherType(DateAndTime.DateAndTimeHelper.GetGeneralTime((DateAM)effectEx.ResolvingInfo.Target.Entity), (WeatherType)effectEx.ResolvingInfo.Subject.Entity);
        return SystemExecutionResult.Success;
      }

      // An Attribute subject maps its AttributeType to a statistic key, and each target gets that
      // key set to Magnitude.
      if (effectEx.ResolvingInfo.Subject.Entity is Attribute)
      {
        AttributeType attribute = ((Attribute)effectEx.ResolvingInfo.Subject.Entity).Type;
        StatisticKey key = StatisticKeyHelper.GetAttributeStatisticKey(attribute);

        foreach (PersistEntity target in effectEx.Targets)
        {
          SetStatistic(target, key, innerContext.Condition, effectEx.Magnitude);

          // Because fitness is synchronized with hits we need synchronized it with attribute.
          if (key == StatisticKey.Fitness && target is AttributedActor)
          {
            // Hits become twice the new value, so a Magnitude of 5 gives 10 hits; this happens
            // only for AttributedActor targets.
            Repository.Game.StatisticSystem.GetEntityStatistic(target)
              .SetValue(StatisticKey.Hits, innerContext.Condition, effectEx.Magnitude * 2);
          }
        }


        return SystemExecutionResult.Success;
      }

      // Reached only when the subject is not an action entity, a weather and date pair or an
      // Attribute; a subject without a selection terminal node falls through to the final failure.
      if (effectEx.ResolvingInfo.Subject.TerminalNode is ISelectionTerminalNode)
      {
        // The terminal node's type picks the statistic key that the switch dispatches on.
        StatisticKey key = TerminalNodeHelper.GetStatisticKey(
          ((ISelectionTerminalNode)effectEx.ResolvingInfo.Subject.TerminalNode).TerminalType);

        switch (key)
        {
          // Unknown and Money keys are both refused with DefaultFailure.
          case StatisticKey.Unknown:
            {
              return SystemExecutionResult.DefaultFailure;
            }
          case StatisticKey.Money:
            {
              return SystemExecutionResult.DefaultFailure;
            }
          case StatisticKey.Bond:
            {
              foreach (PersistEntity target in effectEx.Targets)
              {
                // Each target is cast with as, so a target that is not a Character reaches the
                // familiar system as null; the same holds for the stress and study cases below.
                Repository.Game.FamiliarSystem.SetBondSkillLevel(innerContext.Initiator, target as Character, effectEx.Magnitude, innerContext.Condition, effectEx);
              }

              return SystemExecutionResult.Success;
            }
          case StatisticKey.BondMaximum:
            {
              foreach (PersistEntity target in effectEx.Targets)
              {
                Repository.Game.FamiliarSystem.SetBondSkillMaximum(innerContext.Initiator, target as Character, effectEx.Magnitude, innerContext.Condition);
              }

              return SystemExecutionResult.Success;
            }
          // Duel settings use the resolved subject entity or selection node together with the
          // resolved target, not Magnitude or the Targets list, and return the duel system's
          // result directly.
          case StatisticKey.DuelChallengedSecond:
            {
              return Repository.Game.DuelSystem.SetChallengedSecond(effectEx.ResolvingInfo.Subject.Entity, effectEx.ResolvingInfo.Target);
            }
          case StatisticKey.DuelChallengerSecond:
            {
              return Repository.Game.DuelSystem.SetChallengerSecond(effectEx.ResolvingInfo.Subject.Entity, effectEx.ResolvingInfo.Target);
            }
          case StatisticKey.DuelCombatType:
            {
              return Repository.Game.DuelSystem.SetDuelType(((ISelectionTerminalNode)effectEx.ResolvingInfo.Subject.TerminalNode), effectEx.ResolvingInfo.Target);
            }
          case StatisticKey.DuelHour:
            {
              return Repository.Game.DuelSystem.SetCombatHour(((ISelectionTerminalNode)effectEx.ResolvingInfo.Subject.TerminalNode), effectEx.ResolvingInfo.Target);
            }
          case StatisticKey.DuelLocation:
            {
              return Repository.Game.DuelSystem.SetLocation(effectEx.ResolvingInfo.Subject.Entity, effectEx.ResolvingInfo.Target);
            }
          case StatisticKey.Durability:
            {
              // Durability works on the single resolved target and the initiator, not on the
              // Targets list.
              return Repository.Game.InventorySystem.SetDurability(effectEx.Initiator, effectEx.ResolvingInfo.Target, effectEx.Magnitude, innerContext.Condition);
            }
          case StatisticKey.DurabilityMaximum:
            {
              return Repository.Game.InventorySystem.SetDurabilityMaximum(effectEx.Initiator, effectEx.ResolvingInfo.Target, effectEx.Magnitude, innerContext.Condition);
            }
          case StatisticKey.Duration:
            {
              foreach (PersistEntity target in effectEx.Targets)
              {
                // Only the first ActionEntityBase target is written, because SetValue's result is
                // returned at once; if no target qualifies, nothing is written and Success is
                // returned.
                if (target is ActionEntityBase)
                {
                  return SetValue(effectEx, target, innerContext.Condition, key);
                }
              }

              return SystemExecutionResult.Success;
            }
          case StatisticKey.Gender:
            {
              foreach (PersistEntity target in effectEx.Targets)
              {
                // Follows the same first-match rule as Duration.
                if (target is ActionEntityBase)
                {
                  return SetValue(effectEx, target, innerContext.Condition, key);
                }
              }
              return SystemExecutionResult.Success;
            }
          case StatisticKey.Range:
            {
              // The range is set through the combat system without any target, and only
              // CombatStatus.Success maps to Success.
              if (Repository.Game.CombatSystem.SetRange(effectEx.Magnitude) == CombatStatus.Success)
              {
                return SystemExecutionResult.Success;
              }
              return SystemExecutionResult.DefaultFailure;
            }
          case StatisticKey.RelationshipLevel:
            {
              // Relationship keys need a SelectionRelationItemResolveInfo target that supplies
              // both actors; its Entity and SecondEntity are cast to Actor, and any other target
              // kind fails.
              if(effectEx.ResolvingInfo.Target is SelectionRelationItemResolveInfo)
              {
                return Repository.Game.RelationshipSystem.SetRelationshipLevel(
                  (Actor)effectEx.ResolvingInfo.Target.Entity, 
                  (Actor)((SelectionRelationItemResolveInfo) effectEx.ResolvingInfo.Target).SecondEntity, 
                  effectEx.Magnitude,
                  innerContext.Condition);
              }

              return SystemExecutionResult.DefaultFailure;
            }
          case StatisticKey.RelationshipMaximum:
            {
              if (effectEx.ResolvingInfo.Target is SelectionRelationItemResolveInfo)
              {
                return Repository.Game.RelationshipSystem.SetRelationshipMaximum(
                  (Actor)effectEx.ResolvingInfo.Target.Entity,
                  (Actor)((SelectionRelationItemResolveInfo) effectEx.ResolvingInfo.Target).SecondEntity,
                  effectEx.Magnitude,
                  innerContext.Condition);
              }

              return SystemExecutionResult.DefaultFailure;
            }
          case StatisticKey.RelationshipMinimum:
            {
              if (effectEx.ResolvingInfo.Target is SelectionRelationItemResolveInfo)
              {
                return Repository.Game.RelationshipSystem.SetRelationshipMinimum(
                  (Actor)effectEx.ResolvingInfo.Target.Entity,
                  (Actor)((SelectionRelationItemResolveInfo) effectEx.ResolvingInfo.Target).SecondEntity,
                  effectEx.Magnitude,
                  innerContext.Condition);
              }

              return SystemExecutionResult.DefaultFailure;
            }
          case StatisticKey.SkillLevel:
            {
              foreach (PersistEntity target in effectEx.Targets)
              {
                // The subject is passed as a Skill (null if it is not one) and each target as an
                // AttributedActor; only SetLevel also receives the effect itself.
                Repository.Game.SkillSystem.SetLevel(innerContext.Initiator, target as AttributedActor, effectEx.ResolvingInfo.Subject.Entity as Skill,
                  effectEx.Magnitude, innerContext.Condition, effectEx);
              }

              return SystemExecutionResult.Success;
            }
          case StatisticKey.SkillLevelMaximum:
            {
              foreach (PersistEntity target in effectEx.Targets)
              {
                Repository.Game.SkillSystem.SetMaximum(innerContext.Initiator, target as AttributedActor, effectEx.ResolvingInfo.Subject.Entity as Skill,
                  effectEx.Magnitude, innerContext.Condition);
              }

              return SystemExecutionResult.Success;
            }
          case StatisticKey.SkillLevelMinimum:
            {
              foreach (PersistEntity target in effectEx.Targets)
              {
                Repository.Game.SkillSystem.SetMinimum(innerContext.Initiator, target as AttributedActor, effectEx.ResolvingInfo.Subject.Entity as Skill,
                  effectEx.Magnitude, innerContext.Condition);
              }

              return SystemExecutionResult.Success;
            }
          case StatisticKey.StressLevel:
            {
              foreach (PersistEntity target in effectEx.Targets)
              {
                Repository.Game.StressSystem.SetStressLevel(innerContext.Initiator, target as Character, effectEx.Magnitude, innerContext.Condition);
              }
              return SystemExecutionResult.Success;
            }
          case StatisticKey.StressMaximum:
            {
              foreach (PersistEntity target in effectEx.Targets)
              {
                Repository.Game.StressSystem.SetStressMaximum(innerContext.Initiator, target as Character, effectEx.Magnitude, innerContext.Condition);
              }
              return SystemExecutionResult.Success;
            }
          case StatisticKey.StressMinimum:
            {
              foreach (PersistEntity target in effectEx.Targets)
              {
                Repository.Game.StressSystem.SetStressMinimum(innerContext.Initiator, target as Character, effectEx.Magnitude, innerContext.Condition);
              }
              return SystemExecutionResult.Success;
            }
          case StatisticKey.StudyLevel:
            {
              foreach (PersistEntity target in effectEx.Targets)
              {
                // The study system is reached through the exam system, and the subject is passed
                // as a Clazz.
                Repository.Game.ExamSystem.StudySystem.SetStudyLevel(innerContext.Initiator, target as Character, effectEx.ResolvingInfo.Subject.Entity as Clazz, effectEx.Magnitude, innerContext.Condition);
              }
              return SystemExecutionResult.Success;
            }
          default:
            {
              // Any other key is written straight to each target's statistic with Magnitude,
              // keeping Hits at twice Fitness as in the attribute branch.
              foreach (PersistEntity target in effectEx.Targets)
              {
                SetStatistic(target, key, innerContext.Condition, effectEx.Magnitude);

                // Because fitness is synchronized with hits we need synchronized it with attribute.
                if (key == StatisticKey.Fitness && target is AttributedActor)
                {
                  Repository.Game.StatisticSystem.GetEntityStatistic(target)
                    .SetValue(StatisticKey.Hits, innerContext.Condition, effectEx.Magnitude * 2);
                }
              }

              return SystemExecutionResult.Success;
            }
        }

      }
      // A subject that matches no branch above fails.
      return SystemExecutionResult.DefaultFailure;
    }

    /// <summary>
    /// Writes Magnitude under the key, but first redirects the entity to the initiator's
    /// synchronizing entity when IsValidActionEntityBase accepts it. The initiator is cast to
    /// Character before that check.
    /// </summary>
    private SystemExecutionResult SetValue(EffectEx effectEx, PersistEntity entity, ExistenceCondition condition, StatisticKey key)
    {
      PersistEntity target = entity;
      //Check if incoming entity is actor action.
      //If so set the actor action.
      //Action_Character relation need to synchyronize their statistic (combat/duel requirements) values.
      if (IsValidActionEntityBase(entity, (Character)effectEx.Initiator, effectEx.ResolvingInfo.Target))
      {
        target = StatisticKeyHelper.GetSynchronizingEntity(effectEx.Initiator, target);
      }

      return SetStatistic(target, key, condition, effectEx.Magnitude);
    }

    /// <summary>
    /// Always reports Success; the statistic system's outcome is not inspected.
    /// </summary>
    private SystemExecutionResult SetStatistic(PersistEntity target, StatisticKey key, ExistenceCondition condition, int magnitude)
    {
      Repository.Game.StatisticSystem.GetEntityStatistic(target).SetValue(key, condition, magnitude);
      return SystemExecutionResult.Success;
    }
  }
}
