/*
 * Effect that removes a resolved subject from each effect target, with the kind of removal chosen
 * by the subject's type or terminal type. Abilities and actions leave the targets' statistics.
 * Characters leave classes, cliques or colleges, or end the game. Emotions, phemes and familiars
 * go through their systems. Item instances are destroyed in the database and taken out of
 * inventories or locations. Any other subject maps its terminal type to a statistic key, then
 * removes bonuses, resets chance values or removes statistic entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmero.Wrappers;
using ContentModel;
using Storage;
using Telmero.Inventory;
using Telmero.Storage;
using Telmero.GameSystems;
using Telmero.Resolving;
using Telmero.Statistic;
using Telmero.Ability;

namespace Telmero.Effects
{
    [Serializable]
    public class RemoveImpl : EffectImpl
    {
		public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
		{
			EffectEx innerEffect = (EffectEx)innerContext.CompiledContext;

			PersistEntity subjectEntity;
			ISelectionTerminalNode terminalNode;

			// Both ends must be resolved before any branch runs. After that, most branches work on
			// the compiled Targets list rather than on ResolvingInfo.
			if (innerEffect.ResolvingInfo.Target == null || innerEffect.ResolvingInfo.Subject == null)
			{
				return SystemExecutionResult.DefaultFailure;
			}

			subjectEntity = innerEffect.ResolvingInfo.Subject.Entity;
			terminalNode = (ISelectionTerminalNode)innerEffect.ResolvingInfo.Subject.TerminalNode;

			// The branches are tested in order and the first match wins. A Character or Emotion
			// subject is handled before the "Familiar" terminal check, and that check comes before
			// the item tests.
			if (subjectEntity is ContentModel.Ability)
			{
				// Automatic abilities on items, item instances or locations are plain statistic
				// values. On any other target they are tied to ability contexts, which
				// RemovePersistentAbilityFromStatistic destroys instead.
				if (((ContentModel.Ability)subjectEntity).IsAutomatic)
				{
					foreach (PersistEntity target in innerEffect.Targets)
					{
						if (target is Item ||
							target is ItemInstance ||
							target is Location)
						{
							Repository.Game.StatisticSystem.GetEntityStatistic(target).RemoveValue(StatisticKey.Abilities, subjectEntity);
						}
						else
						{
							RemovePersistentAbilityFromStatistic(target, subjectEntity as ContentModel.Ability);
						}
					}
				}
				else
				{
					// A non-automatic ability is removed from the Abilities statistic of every
					// target, whatever its type.
					foreach (PersistEntity target in innerEffect.Targets)
					{
						Repository.Game.StatisticSystem.GetEntityStatistic(target).RemoveValue(StatisticKey.Abilities, subjectEntity);
					}
				}
				return SystemExecutionResult.Success;
			}
			else if (subjectEntity is ContentModel.Action)
			{
				foreach (PersistEntity target in innerEffect.Targets)
				{
					Repository.Game.StatisticSystem.GetEntityStatistic(target).RemoveValue(StatisticKey.Actions, subjectEntity);
				}
				return SystemExecutionResult.Success;
			}
			else
				if (subjectEntity is Character)
				{
					// With a "Game" terminal the game ends for this character and the targets are
					// ignored. Otherwise the character is unlinked from each target.
					if (terminalNode != null && terminalNode.TerminalType == "Game")
					{
						GameController.EndGame((Character)subjectEntity);
						return SystemExecutionResult.Success;
					}
					else
					{
						foreach (PersistEntity target in innerEffect.Targets)
						{
							// Class and college links are held on both sides, so both sides are
							// updated. Targets of other types are skipped.
							if (target is Clazz)
							{
								((Clazz)target).Characters.Remove((Character)subjectEntity);
								((Character)subjectEntity).StudyClasses.Remove((Clazz)target);
							}
							else if (target is Clique)
							{
								Repository.Game.CliqueSystem.RemoveMember((Character)subjectEntity, (Clique)target);
							}
							else if (target is College)
							{
								((College)target).Students.Remove((Character)subjectEntity);
								((Character)subjectEntity).College = null;
							}
						}

						return SystemExecutionResult.Success;
					}
				}
				else
					if (subjectEntity is Emotion)
					{
						foreach (PersistEntity target in innerEffect.Targets)
						{
							if (target is Character)
							{
								// Non-character targets are skipped. The effect's initiator is
								// also passed to the emotion system.
								Repository.Game.EmotionSystem.RemoveEmotionalState(innerContext.Initiator, (Character)target, (Emotion)subjectEntity);
							}
						}
						return SystemExecutionResult.Success;
					}
					else
						if (terminalNode != null && terminalNode.TerminalType == "Familiar")
						{
							// The subject is not used here. Every Character target that has a
							// familiar loses it: the familiar is destroyed in the database and the
							// links on both sides are cleared.
							foreach (PersistEntity target in innerEffect.Targets)
							{
								if (target is Character &&
									((Character)target).Familiar != null)
								{
									Repository.Game.RootDB.DestroyObject(((Character)target).Familiar);
									((Character)target).Familiar.Character = null;
									((Character)target).Familiar = null;
								}
							}
							return SystemExecutionResult.Success;
						}
						else
							if (subjectEntity is Item)
							{
								foreach (PersistEntity target in innerEffect.Targets)
								{
									if (target is Character)
									{
										Telmero.Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory((Character)target);

										// Magnitude is the number of passes, and each pass removes
										// at most one matching instance, searching wardrobe, then
										// backpack, then paperdoll. Example: Magnitude 3 with two
										// instances in the wardrobe and one in the backpack
										// removes all three; a pass that finds nothing does
										// nothing.
										for (int i = 0; i < innerEffect.Magnitude; ++i)
										{
											ItemInstance instance = inventory.FindItemInstance(inventory.Wardrobe, (Item)subjectEntity) as ItemInstance;

											if (instance != null)
											{
												// Удаление инстанций сопровождается их удалением из базы данных
												Repository.Game.RootDB.DestroyObject(instance);
												inventory.RemoveItemFromWardrobe(instance);
											}
											else
											{
												instance = inventory.FindItemInstance(inventory.Backpack, (Item)subjectEntity) as ItemInstance;

												if (instance != null)
												{
													// Удаление инстанций сопровождается их удалением из базы данных
													Repository.Game.RootDB.DestroyObject(instance);
													inventory.RemoveItemFromBackpack(instance);
												}
												else
												{
													instance = inventory.FindItemInstance(inventory.Paperdoll, (Item)subjectEntity) as ItemInstance;

													if (instance != null)
													{
														// Удаление инстанций сопровождается их удалением из базы данных
														Repository.Game.RootDB.DestroyObject(instance);
														inventory.RemoveItemFromPaperdoll(instance);
													}
												}
											}
										}
									}
									else if (target is Location)
									{
										// Each pass checks every instance in the location's
										// inventory against the subject item as its Template.
										for (int i = 0; i < innerEffect.Magnitude; ++i)
										{
											foreach (ItemInstance instance in ((Location)target).Inventory)
											{
												if (instance.Template == (Item)subjectEntity)
												{
													// Удаление инстанций сопровождается их удалением из базы данных
													Repository.Game.RootDB.DestroyObject(instance);
													((Location)target).Items.Remove(instance);
												}
											}
										}
									}
								}
								return SystemExecutionResult.Success;
							}
							else
								if (subjectEntity is ItemInstance)
								{
									foreach (PersistEntity target in innerEffect.Targets)
									{
										if (target is Character)
										{
											Telmero.Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory((Character)target);

											// The exact instance is removed from the first
											// inventory part that holds it, checked in the order
											// wardrobe, backpack, paperdoll. If no part holds it,
											// that target is left unchanged.
											if (inventory.Wardrobe.Contains((ItemInstance)subjectEntity))
											{
												// Удаление инстанций сопровождается их удалением из базы данных
												Repository.Game.RootDB.DestroyObject(subjectEntity);
												inventory.RemoveItemFromWardrobe((ItemInstance)subjectEntity);
											}
											else if (inventory.Backpack.Contains((ItemInstance)subjectEntity))
											{
												// Удаление инстанций сопровождается их удалением из базы данных
												Repository.Game.RootDB.DestroyObject(subjectEntity);
												inventory.RemoveItemFromBackpack((ItemInstance)subjectEntity);
											}
											else if (inventory.Paperdoll.Contains((ItemInstance)subjectEntity))
											{
												// Удаление инстанций сопровождается их удалением из базы данных
												Repository.Game.RootDB.DestroyObject(subjectEntity);
												inventory.RemoveItemFromPaperdoll((ItemInstance)subjectEntity);
											}
										}
										else if (target is Location)
										{
											foreach (ItemInstance instance in ((Location)target).Inventory)
											{
												if (instance == (ItemInstance)subjectEntity)
												{
													// Удаление инстанций сопровождается их удалением из базы данных
													Repository.Game.RootDB.DestroyObject(instance);
													((Location)target).Items.Remove(instance);
												}
											}
										}
									}
									return SystemExecutionResult.Success;
								}
								else
									if (subjectEntity is Monster &&
										innerEffect.ResolvingInfo.Target.Entity is Location)
									{
										// Удаление инстанций сопровождается их удалением из базы данных
										Repository.Game.RootDB.DestroyObject(subjectEntity);
										((Location)innerEffect.ResolvingInfo.Target.Entity).Monsters.Remove((Monster)subjectEntity);
										// The monster is removed from the location given by the
										// resolved target, not from the Targets list. A monster
										// whose target is not a Location falls through to the
										// later branches.
										return SystemExecutionResult.Success;
									}
									else
										if (subjectEntity is Pheme)
										{
											foreach (PersistEntity target in innerEffect.Targets)
											{
												if (target is Character)
												{
													// Phemes are removed from each character target's
													// palette through the combat system.
													Repository.Game.CombatSystem.RemovePhemeFromPalette((Character)target, (Pheme)subjectEntity);
												}
											}
											return SystemExecutionResult.Success;
										}
										else
											if (subjectEntity is Skill)
											{
												// Skills and actor skills cannot be removed by this
												// effect and always report failure.
												return SystemExecutionResult.DefaultFailure;
											}
											else
												if (subjectEntity is ActorSkill)
												{
													return SystemExecutionResult.DefaultFailure;
												}
												else
												{
													StatisticKey key;
													object obj;

													// Any other subject needs a terminal node, whose
													// type selects the statistic key. Without one the
													// effect fails.
													if (terminalNode != null)
													{
														key = TerminalNodeHelper.GetStatisticKey(terminalNode.TerminalType);

														switch (key)
														{
															case StatisticKey.Unknown:
																return SystemExecutionResult.DefaultFailure;
															case StatisticKey.Bonus:
																// With no compiled targets, the bonus key comes from
																// the resolved target's terminal type: an attribute
																// terminal gives the system attribute entity, an
																// effect terminal gives an effect type. If neither
																// matches, nothing is removed but the result is
																// still Success.
																if (innerEffect.Targets.Count == 0)
																{
																	if (innerEffect.ResolvingInfo.Target.TerminalNode != null)
																	{
																		obj = null;
																		if (TerminalNodeHelper.IsAttributeTerminalNode(innerEffect.ResolvingInfo.Target.TerminalNode.TerminalType))
																		{
																			AttributeType type = TerminalNodeHelper.GetAttributeType(innerEffect.ResolvingInfo.Target.TerminalNode.TerminalType);

																			obj = Repository.Game.SystemObjects.GetAttributeEntity(type);
																		}
																		else if (TerminalNodeHelper.IsEffectTerminalNode(innerEffect.ResolvingInfo.Target.TerminalNode.TerminalType))
																		{
																			obj = TerminalNodeHelper.GetEffectType(innerEffect.ResolvingInfo.Target.TerminalNode.TerminalType);
																		}
																		if (obj != null)
																		{
																			Repository.Game.RollSystem.BonusSystem.RemoveBonus(innerEffect.Initiator, obj);
																		}
																	}
																}
																else
																{
																	// Attribute targets are replaced by the shared
																	// system entity for the same AttributeType, because
																	// that entity is the bonus key; any other target is
																	// used as the key directly.
																	foreach (PersistEntity target in innerEffect.Targets)
																	{
																		if (target is ContentModel.Attribute)
																		{
																			AttributeType type = ((ContentModel.Attribute)target).Type;

																			obj = Repository.Game.SystemObjects.GetAttributeEntity(type);
																		}
																		else
																		{
																			obj = target;
																		}

																		Repository.Game.RollSystem.BonusSystem.RemoveBonus(innerEffect.Initiator, obj);
																	}
																}
																return SystemExecutionResult.Success;
															case StatisticKey.ChanceOfDiscovery:
															case StatisticKey.ChanceOfFailure:
															case StatisticKey.ChanceOfSticky:
															case StatisticKey.ChanceOfSuccess:
																// The four chance keys are reset, not removed. The
																// initiator is cast with as, so it is null when it
																// is not a Character.
																return SetBaseValue(innerEffect, innerContext.Initiator as Character, key);
															case StatisticKey.Friendship:
																// Friendship is removed only for the resolved target
																// entity, which the cast requires to be a Character.
																return Repository.Game.CliqueSystem.RemoveFriendship((Character)innerEffect.ResolvingInfo.Target.Entity);
															case StatisticKey.Rivalry:
															default:
																// Rivalry and every other key remove each subject
																// from each target's statistic under that key. For
																// example, two subjects and three targets make six
																// RemoveValue calls.
																foreach (PersistEntity subject in innerEffect.Subjects)
																{
																	foreach (PersistEntity target in innerEffect.Targets)
																	{
																		Repository.Game.StatisticSystem.GetEntityStatistic(target).RemoveValue(key, subject);
																	}
																}
																return SystemExecutionResult.Success;
														}
													}
													return SystemExecutionResult.DefaultFailure;
												}
        }

        /// <summary>
        /// Sets the key to zero on each target's statistic, then calls Cleanout for that key. A
        /// target that passes IsValidActionEntityBase is first replaced by the entity
        /// StatisticKeyHelper synchronizes with the initiator, so the reset lands on that entity.
        /// </summary>
        private SystemExecutionResult SetBaseValue(EffectEx effectEx, Character initiator, StatisticKey key)
        {
            PersistEntity valueObj;
            EntityStatistic targetStat;

            foreach (PersistEntity t in effectEx.Targets)
            {
                valueObj = t;

                if (IsValidActionEntityBase(t, initiator, effectEx.ResolvingInfo.Target))
                {
                    valueObj = StatisticKeyHelper.GetSynchronizingEntity(initiator, valueObj);
                }

                targetStat = Repository.Game.StatisticSystem.GetEntityStatistic(valueObj);

                targetStat.SetValue(key, 0);
                targetStat.Cleanout(key);
            }

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Looks at ability contexts in the ReadyToStart, Started, Waiting or default state whose
        /// condition is an AbilityExistenceCondition for this ability. It destroys that condition
        /// and its child when the child names this target as class, college or clique. For any
        /// other child it does the same when the target is a Character, Monster or Familiar. The
        /// ability system is updated once at the end.
        /// </summary>
        private void RemovePersistentAbilityFromStatistic(PersistEntity target, ContentModel.Ability ability)
        {
			// Null input or a non-automatic ability returns before the final Update call.
			if ( target == null || ability == null || !ability.IsAutomatic )
			{
				return;
			}

            AbilitySystem AbilitySystem = Repository.Game.AbilitySystem;

            List<ExecutionContext> activeContexts = AbilitySystem.GetContextList
                (ContextState.ReadyToStart, ContextState.Started, default(ContextState), ContextState.Waiting);

            foreach (ExecutionContext context in activeContexts)
            {
                AbilityExistenceCondition AEC = context.Condition as AbilityExistenceCondition;

                if (AEC != null)
                {
                    AbilityEx abilityEx = context.CompiledContext as AbilityEx;

                    if (abilityEx != null && abilityEx.Ability == ability)
                    {
                        if (AEC.ChildCondition is ClazzAbilityCondition)
                        {
                            if (((ClazzAbilityCondition)AEC.ChildCondition).Clazz == target)
                            {
                                // The child condition is destroyed before the existence condition
                                // that wraps it.
                                AEC.ChildCondition.Destroy();
                                AEC.Destroy();
                            }
                        }
                        else if (AEC.ChildCondition is CollegeAbilityCondition)
                        {
                            if (((CollegeAbilityCondition)AEC.ChildCondition).College == target)
                            {
                                AEC.ChildCondition.Destroy();
                                AEC.Destroy();
                            }
                        }
                        else if (AEC.ChildCondition is CliqueAbilityCondition)
                        {
                            if (((CliqueAbilityCondition)AEC.ChildCondition).Clique == target)
                            {
                                AEC.ChildCondition.Destroy();
                                AEC.Destroy();
                            }
                        }
                        else if (target is Character ||
                                    target is Monster ||
                                    target is Familiar)
                        {
                            AEC.ChildCondition.Destroy();
                            AEC.Destroy();
                        }
                    }
                }
            }

            Repository.Game.AbilitySystem.Update();
        }
    }
}
