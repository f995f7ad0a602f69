/*
 * Runs abilities for actors and tracks each run as an execution context that moves between the
 * Waiting and Started lists of the context store base. Execute checks charges, whether the same
 * ability is already running and whether the character is prevented, and parks prevented contexts
 * in Waiting. Otherwise it marks the context Started, spends a charge, applies deflection and
 * hands it to ExecutionHelper. Update re-checks time conditions: it retries Waiting contexts and
 * drops ended ones. Automatic abilities from items, enchantments and constellations enter as
 * Waiting contexts that share one outer condition.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telmero.Ability;
using Telmero.Feedback;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.GameSystems
{
    using static Telmero.Storage.Repository;
	[System.Serializable]
	public class AbilitySystem : FirstLevelSystem
	{
		/// <summary>
		/// Returns DefaultFailure for a context of the wrong type, for missing charges, or when the
		/// initiator already has this ability Started. A prevented character's context is instead
		/// kept in Waiting and Success is returned, so Update retries it; a non-character initiator
		/// skips prevention.
		/// </summary>
		public override SystemExecutionResult Execute(ExecutionContext innerContext)
		{
			AbilityExecutionContext context = innerContext as AbilityExecutionContext;

			if(context == null)
			{
				return SystemExecutionResult.DefaultFailure;
			}
			
			AbilityEx wrapper = context.CompiledContext as AbilityEx;

			if(wrapper == null)
			{
				return SystemExecutionResult.DefaultFailure;
			}
			
			
			if(!CanExecuteByCharge(context.Initiator as Actor, wrapper.Ability))
			{
				return SystemExecutionResult.DefaultFailure;
			}
			
			if(IsAbilityInUse(context.Initiator as Actor, wrapper.Ability))
			{
				return SystemExecutionResult.DefaultFailure;
			}

			if (context.Initiator is Character)
			{
				if (Game.PreventSystem.IsPrevented((Character) context.Initiator, ((AbilityEx) context.CompiledContext).Ability))
				{
					// The Contains check stops a retried context from being added twice, because
					// UpdateWaitingContext calls Execute while the context is still in Waiting.
					if (!GetContextList(ContextState.Waiting).Contains(context))
					{
						AddContext(context, ContextState.Waiting);
					}
					return SystemExecutionResult.Success;
				}
				foreach (ActionType actionType in ((AbilityEx)context.CompiledContext).Ability.ActionTypes)
				{
					if (Game.PreventSystem.IsPrevented((Character) context.Initiator, actionType))
					{
						if (!GetContextList(ContextState.Waiting).Contains(context))
						{
							AddContext(context, ContextState.Waiting);
						}
						return SystemExecutionResult.Success;
					}
				}
			}
			
			// Moving to Started takes the context out of every other list, including Waiting, and
			// makes IsAbilityInUse block a second run.
			ChangeContextState(innerContext, ContextState.Started);

			if(!innerContext.Condition.Initialized)
			{
				innerContext.Condition.Initialize(Game.DateAndTimeSystem.CurrentTimer.CurrentTime);
			}

			// ReprimandByChance runs for every character initiator, but feedback is shown only to
			// the Player, because that test comes last in the && chain.
			if (context.Initiator is Character && Game.ReprimandSystem.ReprimandByChance((Character)context.Initiator, ((AbilityEx)context.CompiledContext).Ability)
                && context.Initiator is Player)
			{
				FeedbackRecord record = FeedbackRecordFactory.GetReprimandFeedbackRecord(ReprimandFeedbackType.AbilityReprimand);
                Game.FeedbackSystem.SetSystemFeedbackToSecondSection(record);
			}

            DecrementCharge(context.Initiator as Actor, wrapper.Ability);

            DeflectContext(context.Initiator, context);
            ExecutionHelper.Execute(context);
            return SystemExecutionResult.Success;
		}
		
		public void Update()
		{
			//нужно выполнять в этом методе!
			UpdateWaitingContext();
			// Waiting contexts start before Started ones are pruned, so a context started here is
			// also checked in the same call.
			UpdateStartedContext();
		}

		public void RemoveUpdate()
		{
			//нужно выполнять в этом методе!
			UpdateStartedContext();
			// This is the reverse of Update: pruning first frees the ability in IsAbilityInUse, so
			// a Waiting context for it can start in this same call.
			UpdateWaitingContext();
		}

		/// <summary>
		/// Only Started contexts count; a match needs both the same initiator and the same ability
		/// entity.
		/// </summary>
		public bool IsAbilityInUse(PersistEntity initiator, ContentModel.Ability ability)
		{
			List<ExecutionContext> list = GetContextList(ContextState.Started);

			foreach (var context in list)
			{
				if(context.Initiator == initiator && context.CompiledContext.Entity == ability)
				{
					return true;
				}
			}
			
			return false;
		}

		public List<PersistEntity> GetPersistentAbilities(IEnumerable abilities)
		{
			return GetAbilitiesList(abilities, true);
		}
		
		public List<PersistEntity> GetNonPersistentAbilities(IEnumerable abilities)
		{
			return GetAbilitiesList(abilities, false);
		}

		/// <summary>
		/// Each automatic ability gets its own saved AbilityExistenceCondition wrapping the shared
		/// condition. The shared condition is initialized once if needed, and Update then runs the
		/// contexts whose conditions already hold.
		/// </summary>
		public void AddPersistentAbilitiesToStatistic(PersistEntity initiator, Statistic.ExistenceCondition condition,
			IEnumerable abilities)
		{
			var list = GetPersistentAbilities(abilities);
			
			if(!condition.Initialized)
			{
				condition.Initialize(Game.NowDateTime);
			}
			
			foreach (ContentModel.Ability ability in list)
			{
				var abilityCondition = Game.RootDB.CreateAndSaveObject<AbilityExistenceCondition>();
				abilityCondition.ChildCondition = condition;
				var newContext = Game.RootDB.CreateAndSaveObject<AbilityExecutionContext>();
				newContext.Initiator = initiator;
                newContext.CompiledContext = WrapperProvider.WrapActionBaseEntity<AbilityEx>(initiator, ability);
				newContext.Condition = abilityCondition;
				
				AddContext(newContext, ContextState.Waiting);
			}

			Update();
		}
		
		public void AddPersistentAbilityToStatistic(PersistEntity initiator, Statistic.ExistenceCondition condition,
			ContentModel.Ability ability)
		{
			// A null or non-automatic ability is ignored, and Update is not run.
			if(ability == null || !ability.IsAutomatic)
			{
				return;
			}

			if(!condition.Initialized)
			{
				condition.Initialize(Game.NowDateTime);
			}
			
			var abilityCondition = Game.RootDB.CreateAndSaveObject<AbilityExistenceCondition>();
			abilityCondition.ChildCondition = condition;
			var newContext = Game.RootDB.CreateAndSaveObject<AbilityExecutionContext>();
			newContext.Initiator = initiator;
			newContext.CompiledContext = WrapperProvider.WrapActionBaseEntity<AbilityEx>(initiator, ability);
			newContext.Condition = abilityCondition;
				
			AddContext(newContext, ContextState.Waiting);

			Update();
		}

		private void UpdateStartedContext()
		{
			var contextList = GetContextList(ContextState.Started, ContextState.ReadyToStart);
			
			// Iterating a copy lets RemoveContext change the stored lists; a context is removed
			// only when its condition is due and fails.
			foreach (ExecutionContext context in new List<ExecutionContext>(contextList))
			{
				if (context.Condition.NeedCheck(Game.DateAndTimeSystem.CurrentTimer.CurrentTime)
					&& !context.Condition.Check())
				{
					RemoveContext(context); // закончилось - выполняем выход
				}
			}
		}
		
		private void UpdateWaitingContext()
		{
			var contextList = GetContextList(ContextState.Waiting);
			
			foreach (ExecutionContext context in new List<ExecutionContext>(contextList))
			{
				// A due condition that still holds starts the context, unless the ability is in
				// use; then the context stays Waiting for a later Update.
				if (context.Condition.NeedCheck(Game.DateAndTimeSystem.CurrentTimer.CurrentTime))
				{
					if(!context.Condition.Check())
					{
						// Removes the expired context from Waiting.
						RemoveContext(context, ContextState.Waiting); // закончилось - выполняем выход
					}
					else if (!IsAbilityInUse(context.Initiator, context.CompiledContext.Entity as ContentModel.Ability))
					{
						Execute(context);
					}
				}
			}
		}

		/// <summary>
		/// Unwraps item, enchantment and constellation wrappers to their Ability and skips other
		/// objects; persistent true keeps automatic abilities, false keeps the rest.
		/// </summary>
		private List<PersistEntity> GetAbilitiesList(IEnumerable abilities, bool persistent)
		{
			List<PersistEntity> result = new List<PersistEntity>();
			
			foreach (object obj in abilities)
			{
				if (obj is ContentModel.Ability)
				{
					AddToList(persistent, result, (ContentModel.Ability)obj);
				}
				else if (obj is ItemAbility)
				{
					AddToList(persistent, result, ((ItemAbility)obj).Ability);
				}
				else if(obj is EnchantmentAbility)
				{
					AddToList(persistent, result, ((EnchantmentAbility)obj).Ability);
				}
				else if (obj is ConstellationAbility)
				{
					AddToList(persistent, result, ((ConstellationAbility)obj).Ability);
				}
			}
			
			return result;
		}

		private void AddToList(bool persistent, ICollection<PersistEntity> result, PersistEntity entity)
		{
			if(((ContentModel.Ability)entity).IsAutomatic == persistent)
			{
				result.Add(entity);
			}
		}

		/// <summary>
		/// Sets the clique to null on every clique or persistent clique child condition that points
		/// at this clique, in all four states, then reruns Update.
		/// </summary>
		public void ClearCliqueAbilities(Clique clique)
		{
			ContextState[] neededStates = {
			                              	ContextState.ReadyToStart,
			                              	ContextState.Unknown, 
			                              	ContextState.Waiting,
			                              	ContextState.Started
			                              };
			
			var contextCollection = GetContextList(neededStates);
			
			var cliqueConditions = contextCollection.Select(p => p.Condition)
				.OfType<AbilityExistenceCondition>().Select(p => p.ChildCondition).OfType<CliqueAbilityCondition>()
				.Where(p => p.Clique == clique);

			foreach (var condition in cliqueConditions)
			{
				condition.Clique = null;
			}
			
			var persistCliqueConditions = contextCollection.Select(p => p.Condition)
				.OfType<AbilityExistenceCondition>().Select(p => p.ChildCondition).OfType<PersistentCliqueAbilityCondition>()
				.Where(p => p.Clique == clique);

			foreach (var condition in persistCliqueConditions)
			{
				condition.Clique = null;
			}

			Update();
		}
	}
}
