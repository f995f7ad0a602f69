using Telmero.GameSystems;
using Telmero.Storage;

namespace Telmero.Wrappers
{
	/// <summary>
	/// Klasa je omogućava opštu realizaciju dogođaja i to zbog mogućeg prebacivanja
	/// dijela koda u wrapper klase. Tako bi kasnije bio izvršen onaj dio koda, koji ovisi 
	/// o različitim tipovima dogođaja, te se pomoću ove klase može definisati osnovna
	/// realizacija sistemske akcije
	/// za svaki od dogođaja.
	/// </summary>
	[System.Serializable]
	public static class ExecutionHelper
	{
		public static SystemExecutionResult Execute(ExecutionContext context)
		{
			if (context == null)
				return SystemExecutionResult.DefaultFailure;
			
			var compiledContext = context.CompiledContext as PrerequisiteWrapperBase;
			if (compiledContext == null)
				return SystemExecutionResult.DefaultFailure;

			var effectSystem = Repository.Game.EffectSystem;
			var prerequisiteSystem = Repository.Game.PrerequisiteSystem;

			// Nothing runs unless the prerequisite holds for the initiator.
			if (!prerequisiteSystem.CheckPrerequisite(context.Initiator, compiledContext.Prerequisite))
				return SystemExecutionResult.DefaultFailure;

			var executionResult = SystemExecutionResult.DefaultFailure;
			// Having any plain effects counts as success. They run whether or not a roll succeeds.
			if (compiledContext.Effects.Count > 0)
				executionResult = SystemExecutionResult.Success;
			foreach (var effectEx in compiledContext.Effects)
				effectSystem.Execute(EffectExecutionContext.Create(context, effectEx));

			// Effects tied to a roll run only when that roll succeeded, and such a success also
			// makes the whole result a success.
			foreach (var rollEffectEx in compiledContext.Rolls)
				if (rollEffectEx.RollResult != null && rollEffectEx.RollResult.IsSuccess)
				{
					executionResult = SystemExecutionResult.Success;
					foreach (var effectEx in rollEffectEx.Effects)
					{
						// A repeat effect that already has subjects is marked resolved before it
						// runs.
						if(effectEx.Effect.EffectType == ContentModel.EffectType.UseRepeat && effectEx.Subjects != null)
							effectEx.ResolveStatus = Resolving.ResolveStatus.Success;
						effectSystem.Execute(EffectExecutionContext.Create(context, effectEx, rollEffectEx.RollResult));
					}
				}

			// The outcome is kept on the wrapper, where the feedback and the AI read it.
			compiledContext.ExecutionStatus = executionResult == SystemExecutionResult.Success ? ExecutionStatus.Success : ExecutionStatus.Failure;
			return executionResult;
		}
	}
}
