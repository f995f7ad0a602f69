/*
 * Adds charge handling and deflection on top of the context store. A null initiator needs no
 * charges and spends none. Deflection searches the effect system's Started contexts for an effect
 * that names the acting entity and shares one of its targets. It then redirects the action's
 * effects and repeats the search from the new initiator.
 */
using System.Collections.Generic;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.GameSystems
{
    using static Telmero.Storage.Repository;
	[System.Serializable]
	public class FirstLevelSystem : ContextStoreSystem
	{
		protected bool CanExecuteByCharge(Actor initiator, ActionEntityBase entityBase)
		{
			if(initiator == null)
			{
				return true;
			}

			return Game.ChargeSystem.CanUseActionEntity(initiator, entityBase);
		}
		
		protected void DecrementCharge(Actor initiator, ActionEntityBase entityBase)
		{
			if(initiator == null)
			{
				return;
			}

			Game.ChargeSystem.UseActionEntity(initiator, entityBase);
		}

		protected void DeflectContext(PersistEntity initiator, ExecutionContext context)
		{
			if(!(context.CompiledContext is PrerequisiteWrapperBase))
			{
				return;
			}
			
			PrerequisiteWrapperBase actionBase = (PrerequisiteWrapperBase) context.CompiledContext;

			List<PersistEntity> list = actionBase.FullTargets;
			
			if(list.Count == 0)
			{
				return;
			}

			// Every Started context of the effect system must be an EffectExecutionContext, or
			// this cast throws.
			foreach (EffectExecutionContext effectContext in ((ContextStoreSystem)Game.EffectSystem).GetContextList(ContextState.Started))
			{
				PersistEntity newInitiator = GetDeflectInitiator(actionBase, effectContext, list);
				if(newInitiator != null)
				{
					// Magnitude is spent on each match, even when the action overpowers the
					// effect. At 0 the effect no longer matches, so magnitude 1 allows one match.
					effectContext.Effect.Magnitude--;
					if(IsPowerless(context, effectContext))
					{
						continue;
					}
					
					foreach (EffectEx effectEx in actionBase.Effects)
					{
						effectEx.ChangeTarget(effectContext.Effect.ResolvingInfo.Object);
					}

					((PrerequisiteWrapperBase)context.CompiledContext).IsDeflected = true;
					// Each recursive step needs a new match, and each match lowers a magnitude
					// toward zero.
					DeflectContext(newInitiator, context);
					
					break;
				}
			}
		}

		private bool IsPowerless(ExecutionContext context, EffectExecutionContext effectContext)
		{
			return context.Power > effectContext.Power;
		}

		/// <summary>
		/// Returns null when no magnitude is left or the action entity is not among the subjects;
		/// otherwise returns the first effect target that is also an action target.
		/// </summary>
		private PersistEntity GetDeflectInitiator(PrerequisiteWrapperBase actionBase, EffectExecutionContext effectContext, List<PersistEntity> targets)
		{
			if(effectContext == null || effectContext.Effect.Magnitude <= 0)
			{
				return null;
			}
			
			bool isFound = false;
			foreach (PersistEntity subject in effectContext.Effect.Subjects)
			{
				if(subject == actionBase.ActionEntity)
				{
					isFound = true;
					break;
				}
			}

			if(!isFound)
			{
				return null;
			}
			
			foreach (PersistEntity persist in effectContext.Effect.Targets)
			{
				foreach (PersistEntity target in targets)
				{
					if(target == persist)
					{
						return persist;
					}
				}
			}
			
			return null;
		}
	}
}
