/*
 * Extends an action so its direct effects and the effects of all its rolls can be enumerated as
 * one sequence.
 */
using Telmero.Storage;
using ContentModel;
using System.Linq;
using System.Collections.Generic;

namespace Telmero.AI
{
	internal static class ActionEffectExtension
	{
		public static IEnumerable<Effect> GetAllEffects( this ActionEntityBase action ) {
			return action.Effects.Concat(action.Rolls.SelectMany( p => p.Effects));
		}
	}
}
