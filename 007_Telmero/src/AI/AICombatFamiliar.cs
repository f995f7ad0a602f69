/*
 * Connects a familiar combatant to the shared AICombat decision flow. Its options come from the
 * familiar system for that familiar, and one candidate wrapper is picked at random and resolved
 * into an action for the combatant's actor. Remaining points and scheduler items go through the
 * round's familiar-specific members.
 */
using System;
using System.Collections.Generic;
using Telmero.CombatAndDuel;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.AI
{
	[Serializable]
	public class AICombatFamiliar : AICombat
	{
		public CombatantFamiliar CombatantFamiliar
		{
			get { return _combatant as CombatantFamiliar; }
		}

		public AICombatFamiliar(CombatantFamiliar familiar) : base(familiar)
		{
		}

		protected override List<PersistEntity> GetAIOptions()
		{
			return Repository.Game.FamiliarSystem.GetAIOptions(CombatantFamiliar.Familiar);
		}

		protected override ActionEx GetAIAction(List<PrerequisiteWrapperBase> actions)
		{
			// One wrapper is picked at random from the candidates, resolved through
			// ResolveAIOption, then turned into an ActionEx for the combatant's actor.
			return CombatAIHelper.GetActionEx(_combatant.Actor, ResolveAIOption(RootDB.GetRandomObject(actions) as PrerequisiteWrapperBase));
		}

		protected override decimal GetRemainedPoint(CombatRound round)
		{
			return round.GetFamiliarRemainedPoint();
		}

		protected override void AddSpecialActions(List<PersistEntity> actions)
		{
			// The duel defend special action is appended to every option list.
			actions.Add(Repository.Game.ActionSystem.SpecialDuelDefend);
		}

		protected override void SetCombatSchedulerItem(CombatRound round, CombatSchedulerItem item)
		{
			round.SetFamiliarSchedulerItem(item);
		}
	}
}
