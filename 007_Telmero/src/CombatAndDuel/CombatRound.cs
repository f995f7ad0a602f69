/*
 * Tracks one combatant's choices for a single combat round: scheduler items picked for the
 * character and for its familiar, each checked against its own point budget. Reset clears those
 * choices and rebuilds six snapshot lists of wrapped options from the game repository's systems.
 * The Get... methods then filter those snapshots by remaining points, duel circle state,
 * uniqueness and pheme availability. Spells, abilities and item abilities are offered as special
 * use actions that carry the real entity in UseEntityWrapper. Scheduling or unscheduling a spell
 * cast takes its phemes from the combatant's palette or gives them back, and the additional-pheme
 * methods move single phemes between the palette and a spell.
 */
using System;
using System.Collections.Generic;
using Telmero.Statistic;
using Telmero.Storage;
using ContentModel;
using Telmero.Wrappers;
using System.Linq;
using Telmero.AI;
using Action = ContentModel.Action;


namespace Telmero.CombatAndDuel
{
    using Ability = ContentModel.Ability;
	/// <summary>
	/// Персонаж в который будет добавлятся сделанный выбор в бою..
	/// </summary>
	[Serializable]
	public class CombatRound
	{
		/// <summary>
		/// The combatant whose actor, palette, duel cycle and combat description are read by every
		/// check and snapshot in this class.
		/// </summary>
		protected Combatant _combatant;
		/// <summary>
		/// Scheduler items chosen for the character itself. Their DuelCost values are summed
		/// against a budget of 2 points, and adding or removing a spell cast here also moves phemes
		/// on the palette.
		/// </summary>
		protected List<CombatSchedulerItem> _actions = new List<CombatSchedulerItem>();
		/// <summary>
		/// Scheduler items chosen for the familiar. They are summed against a separate budget of 1
		/// point and never touch the palette.
		/// </summary>
		protected List<CombatSchedulerItem> _familiarActions = new List<CombatSchedulerItem>();

		/// <summary>
		/// Option caches filled by CreateSnapshot. Each list is cleared and refilled on every Reset
		/// and stays empty until the first Reset. Spells, abilities and item abilities are stored
		/// as special use wrappers that hold the real entity.
		/// </summary>
		protected List<ActionEx> _actionsSnapshot = new List<ActionEx>();
		protected List<ActionEx> _spellsSnapshot = new List<ActionEx>();
		protected List<ActionEx> _abilitiesSnapshot = new List<ActionEx>();
		protected List<ActionEx> _itemAbilitiesSnapshot = new List<ActionEx>();
		/// <summary>
		/// Both familiar lists are filled only for a Character that has a familiar. They stay empty
		/// for monsters.
		/// </summary>
		protected List<ActionEx> _familiarAbilitiesSnapshot = new List<ActionEx>();
		protected List<ActionEx> _familiarActionsSnapshot = new List<ActionEx>();


		/// <summary>
		/// Snapshots are not built here, so every Get... option method returns an empty list until
		/// Reset has run.
		/// </summary>
		public CombatRound(Combatant combatant)
		{
			_combatant = combatant;
		}

		public Combatant Combatant
		{
			get { return _combatant; }
		}

		public List<CombatSchedulerItem> Actions
		{
			get { return _actions; }
		}

		public List<CombatSchedulerItem> FamiliarActions
		{
			get { return _familiarActions; }
		}


		/// <summary>
		/// Сброс выбора
		/// </summary>
		public void Reset()
		{
			// Choices are dropped first, then the snapshots are rebuilt so the options reflect
			// current charges, prerequisites and duel state.
			_actions.Clear();
			_familiarActions.Clear();

			CreateSnapshot();
		}

		/// <summary>
		/// Возвращает остаток очков в бою.
		/// ТОЛЬКО У ПЕРСОНАЖА
		/// </summary>
		public decimal GetRemainedPoint()
		{
			// Sums the DuelCost of every character choice and subtracts it from 2. For example,
			// items costing 0.5 and 1 leave 0.5. The result is not clamped, so it goes negative if
			// the costs exceed 2.
			decimal point = 0;
			for (int i = 0; i < _actions.Count; i++)
			{
				point += _actions[i].DuelCost;
			}

			return 2 - point;
		}

		/// <summary>
		/// Возвращает остаток очков в бою.
		/// ТОЛЬКО У ФАМИЛЬЯРА
		/// </summary>
		public decimal GetFamiliarRemainedPoint()
		{
			// Same sum against the familiar budget of 1. For example, one item costing 0.5 leaves
			// 0.5.
			decimal point = 0;
			for (int i = 0; i < _familiarActions.Count; i++)
			{
				point += _familiarActions[i].DuelCost;
			}

			return 1 - point;
		}

		public void SetSchedulerItem(CombatSchedulerItem schedulerItem)
		{
			// The Contains guard stops a repeated call from taking the spell's phemes off the
			// palette a second time.
			if (_actions.Contains(schedulerItem) == false)
			{
				_actions.Add(schedulerItem);
				RemoveMandatoryPhemesFromPallete(schedulerItem.Action);
			}
		}

		public void SetFamiliarSchedulerItem(CombatSchedulerItem schedulerItem)
		{
			// A familiar choice is added at most once and has no palette effect.
			if (_familiarActions.Contains(schedulerItem) == false)
			{
				_familiarActions.Add(schedulerItem);
			}
		}

		public void RemoveSchedulerItem(CombatSchedulerItem schedulerItem)
		{
			// Phemes go back only if the item was actually scheduled, matching the removal done in
			// SetSchedulerItem. For a spell cast, both base and additional phemes are returned.
			if (_actions.Contains(schedulerItem) == true)
			{
				_actions.Remove(schedulerItem);
				BackPhemesToPallete(schedulerItem.Action);
			}
		}

		public void RemoveFamiliarSchedulerItem(CombatSchedulerItem schedulerItem)
		{
			if (_familiarActions.Contains(schedulerItem) == true)
			{
				_familiarActions.Remove(schedulerItem);
			}
		}

		public List<ActionEx> GetItems(CombatSchedulerItem schedulerItem)
		{
			// Item abilities are filtered only by duel state and remaining points. The palette is
			// not consulted.
			List<ActionEx> list = new List<ActionEx>();

			foreach (ActionEx actionEx in _itemAbilitiesSnapshot)
			{
				if (NeedApply(actionEx))
				{
					list.Add(actionEx);
				}
			}

			return list;
		}

		public List<ActionEx> GetActions(CombatSchedulerItem schedulerItem)
		{
			List<ActionEx> list = new List<ActionEx>();

			foreach (ActionEx actionEx in _actionsSnapshot)
			{
				if (NeedApply(actionEx))
				{
					list.Add(actionEx);
				}
			}

			return list;
		}

		public List<ActionEx> GetSpells(CombatSchedulerItem schedulerItem)
		{
			List<ActionEx> list = new List<ActionEx>();

			foreach (ActionEx actionEx in _spellsSnapshot)
			{
				// Besides the duel and point filter, a spell also needs enough phemes on the
				// palette, as judged by CombatAIHelper.EnoughPhemesInPallete.
				if (NeedApply(actionEx) && CombatAIHelper.EnoughPhemesInPallete(_combatant, actionEx))
				{
					list.Add(actionEx);
				}
			}

			return list;
		}

		public List<ActionEx> GetAbilities(CombatSchedulerItem schedulerItem)
		{
			List<ActionEx> list = new List<ActionEx>();

			foreach (ActionEx actionEx in _abilitiesSnapshot)
			{
				// Uses the uniqueness test: an ability already scheduled by another item is
				// hidden, while the item passed in still sees its own current choice.
				if (NeedApplyUnique(actionEx, schedulerItem))
				{
					list.Add(actionEx);
				}
			}

			return list;
		}

		public List<ActionEx> GetFamiliarActions(CombatSchedulerItem schedulerItem)
		{
			List<ActionEx> list = new List<ActionEx>();
			// Familiar options use the familiar budget and get no special-action exemption from
			// the duel filter.
			foreach (ActionEx actionEx in _familiarActionsSnapshot)
			{
				if (NeedApplyForFamiliar(actionEx))
				{
					list.Add(actionEx);
				}
			}

			return list;
		}

		public List<ActionEx> GetFamiliarAbilities(CombatSchedulerItem schedulerItem)
		{
			List<ActionEx> list = new List<ActionEx>();

			foreach (ActionEx actionEx in _familiarAbilitiesSnapshot)
			{
				if (NeedApplyUniqueFamiliar(actionEx, schedulerItem))
				{
					list.Add(actionEx);
				}
			}

			return list;
		}

		public List<Pheme> GetResiduaryPhemes(SpellEx spellEx)
		{
			// A null spell yields an empty list rather than the whole palette.
			if (spellEx == null)
			{
				return new List<Pheme>();
			}
			// Copies the palette and removes each base pheme of the spell once. List.Remove drops
			// only the first match, so palette [A, A, B] minus spell [A] leaves [A, B]. A pheme
			// absent from the palette is ignored.
			List<Pheme> phemes = new List<Pheme>(_combatant.Palette.Phemes);

			foreach (Pheme pheme in spellEx.Spell.Phemes)
			{
				phemes.Remove(pheme);
			}

			return phemes;
		}

		public List<Pheme> GetAdditionalPhemes(SpellEx spellEx)
		{
			List<Pheme> phemes = new List<Pheme>();
			// Unwraps each PhemeEx into its plain pheme, keeping list order.
			foreach (PhemeEx phemeEx in spellEx.AdditionalPhemes)
			{
				phemes.Add(phemeEx.Pheme);
			}

			return phemes;
		}

		public void AddAdditionalPheme(SpellEx spellEx, Pheme pheme)
		{
			// The pheme is wrapped with the spell's initiator and taken off the palette, so it
			// cannot be attached twice from a single palette entry.
			spellEx.AdditionalPhemes.Add(WrapperProvider.WrapOtherEntity<PhemeEx>(spellEx.Initiator, pheme));
			Combatant.Palette.RemovePheme(pheme);
		}

		public void RemoveAdditionalPheme(SpellEx spellEx, Pheme pheme)
		{
			int i = 0;
			// Linear search for the first additional entry holding this pheme. Only that one entry
			// is removed, so a pheme attached twice needs two calls.
			while ((i < spellEx.AdditionalPhemes.Count) && spellEx.AdditionalPhemes[i].Pheme != pheme)
			{
				i++;
			}

			if (i < spellEx.AdditionalPhemes.Count)
			{
				spellEx.AdditionalPhemes.RemoveAt(i);
			}
			// Mirrors AddAdditionalPheme by putting the pheme back on the palette.
			Combatant.Palette.AddPheme(pheme);
		}

		public void ClearAllPhemes(SpellEx spellEx)
		{
			// Returns both the base phemes, taken by RemoveMandatoryPhemesFromPallete, and the
			// additional phemes to the palette. The spell's AdditionalPhemes list itself is left
			// unchanged.
			foreach (Pheme pheme in spellEx.Spell.Phemes)
			{
				Combatant.Palette.AddPheme(pheme);
			}
			foreach (PhemeEx phemeEx in spellEx.AdditionalPhemes)
			{
				Combatant.Palette.AddPheme(phemeEx.Pheme);
			}
		}

		#region Private methods


		private bool NeedApply(PrerequisiteWrapperBase entity)
		{
			// While a duel cycle is pending and the circle is intact, only the break-circle, pace
			// and salute special actions pass. Every other option is hidden.
			if (_combatant.DuelCycle.Count > 0 &&
				Combatant.IsBrokenDuelingCircle == false &&
				entity is SpecialActionDuelBreakCircleEx == false && 
				entity is SpecialActionDuelPaceEx == false && 
				entity is SpecialActionDuelSaluteEx == false
				)
			{
				return false;
			}

			// Remaining points are computed once, then compared with the entity's cost from
			// CombatSchedulerItem.GetDuelCost.
			decimal point = GetRemainedPoint();
			for (int i = 0; i < _actions.Count; i++)
			{
				if (CombatSchedulerItem.GetDuelCost(entity) > point)
				{
					return false;
				}
			}
			return true;
		}

		private bool NeedApplyUnique(PrerequisiteWrapperBase entity, CombatSchedulerItem schedulerItem)
		{
			decimal point = GetRemainedPoint();
			if (_combatant.DuelCycle.Count > 0 &&
					Combatant.IsBrokenDuelingCircle == false &&
					entity is SpecialActionDuelBreakCircleEx == false && 
					entity is SpecialActionDuelPaceEx == false && 
					entity is SpecialActionDuelSaluteEx == false
					)
			{
				return false;
			}

			for (int i = 0; i < _actions.Count; i++)
			{
				CombatSchedulerItem item = _actions[i];
				// The entity is excluded if another scheduled item already uses it (compared with
				// ==). The item being edited is exempt, so its current choice stays listed.
				if (entity == item.Action && item != schedulerItem)
				{
					return false;
				}

				if (CombatSchedulerItem.GetDuelCost(entity) > point)
				{
					return false;
				}
			}
			return true;
		}

		private bool NeedApplyForFamiliar(PrerequisiteWrapperBase entity)
		{
			// For the familiar, a pending duel cycle with an intact circle blocks every option,
			// defend included.
			if (_combatant.DuelCycle.Count > 0 && Combatant.IsBrokenDuelingCircle == false)
			{
				return false;
			}
			decimal point = GetFamiliarRemainedPoint();
			for (int i = 0; i < _familiarActions.Count; i++)
			{
				if (CombatSchedulerItem.GetDuelCost(entity) > point)
				{
					return false;
				}
			}
			return true;
		}

		private bool NeedApplyUniqueFamiliar(PrerequisiteWrapperBase entity, CombatSchedulerItem schedulerItem)
		{
			// Same duel block as NeedApplyForFamiliar, followed by the uniqueness and cost checks
			// used in NeedApplyUnique.
			if (_combatant.DuelCycle.Count > 0 && Combatant.IsBrokenDuelingCircle == false)
			{
				return false;
			}

			decimal point = GetFamiliarRemainedPoint();
			for (int i = 0; i < _familiarActions.Count; i++)
			{
				CombatSchedulerItem item = _familiarActions[i];
				if (entity == item.Action && item != schedulerItem)
				{
					return false;
				}

				if (CombatSchedulerItem.GetDuelCost(entity) > point)
				{
					return false;
				}
			}
			return true;
		}

		private void RemoveMandatoryPhemesFromPallete(ActionEx actionEx)
		{
			// Only spell casts carry mandatory phemes: a SpecialActionUseAbilitySpellEx whose
			// wrapped entity is a SpellEx. Ability and item wrappers of the same type fail the as
			// cast and are skipped.
			if (actionEx is SpecialActionUseAbilitySpellEx)
			{
				SpellEx spellEx = ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper as SpellEx;
				if (spellEx != null)
				{
					foreach (Pheme pheme in spellEx.Spell.Phemes)
					{
						Combatant.Palette.RemovePheme(pheme);
					}
				}
			}
		}

		private void BackPhemesToPallete(ActionEx actionEx)
		{
			if (actionEx is SpecialActionUseAbilitySpellEx)
			{
				// Same shape test as the removal path, so exactly the phemes taken on scheduling,
				// plus any additional ones, are given back.
				SpellEx spellEx = ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper as SpellEx;
				if (spellEx != null)
				{
					ClearAllPhemes(spellEx);
				}
			}
		}

		private void CreateSnapshot()
		{
			// The six builders are independent: each clears and refills only its own list from
			// current repository state.
			GetAvailableActions(_actionsSnapshot);
			GetAvailableSpell(_spellsSnapshot);
			GetAvailableAbility(_abilitiesSnapshot);
			GetAvailableItemAbilities(_itemAbilitiesSnapshot);
			GetAvailableFamiliarAction(_familiarActionsSnapshot);
			GetAvailableFamiliarAbility(_familiarAbilitiesSnapshot);
		}

		private void GetAvailableActions(List<ActionEx> snapshot)
		{
			snapshot.Clear();

			AttributedActor actor = _combatant.Actor;
			// An action must have DuelUse, a Full information level on the actor, usable charges
			// and satisfied prerequisites. The wrapper is created before the prerequisite check
			// because the prerequisite is read from it.
			IEnumerable<Action> actions = Repository.Game.CharacterSystem.GetValues(actor, StatisticKey.Actions).OfType<Action>();
			foreach (Action action in actions)
			{
				if (action.DuelUse && Repository.Game.InformationSystem.GetInformationLevel(actor) == Objects.InformationLevel.Full)
				{
					if (Repository.Game.ChargeSystem.CanUseActionEntity(actor, action))
					{
						ActionEx actionEx = WrapperProvider.WrapActionBaseEntity<ActionEx>(actor, action, false);
						if (Repository.Game.PrerequisiteSystem.CheckPrerequisite(actor, actionEx.Prerequisite))
						{
							snapshot.Add(actionEx);
						}
					}
				}
			}

			// Special duel actions are appended after the regular ones.
			AddSpecialActions(actor, snapshot);
		}

		private void GetAvailableSpell(List<ActionEx> snapshot)
		{
			snapshot.Clear();

			AttributedActor actor = _combatant.Actor;
			IEnumerable<Spell> spells = Repository.Game.CharacterSystem.GetValues(actor, StatisticKey.Spells).OfType<Spell>();

			foreach (Spell spell in spells)
			{
				// A spell is offered only if the character fully knows both the spell and every
				// one of its phemes.
				if (Repository.Game.InformationSystem.GetInformationLevel(_combatant.Actor as Character, spell) == Objects.InformationLevel.Full)
				{
					if (!spell.Phemes.Any(pheme => Repository.Game.InformationSystem.GetInformationLevel(_combatant.Actor as Character, pheme) != Objects.InformationLevel.Full))
					{
						if (spell.DuelUse && Repository.Game.ChargeSystem.CanUseActionEntity(actor, spell))
						{
							SpellEx spellEx = WrapperProvider.WrapActionBaseEntity<SpellEx>(actor, spell, false);
							if (Repository.Game.PrerequisiteSystem.CheckPrerequisite(actor, spellEx.Prerequisite))
							{
								// The SpellEx is wrapped in the SpecialCastSpell action as
								// UseEntityWrapper. This is the shape
								// RemoveMandatoryPhemesFromPallete and BackPhemesToPallete
								// recognise.
								SpecialActionUseAbilitySpellEx specialActionUseAbilitySpellEx = WrapperProvider.WrapActionBaseEntity<SpecialActionUseAbilitySpellEx>(actor, Repository.Game.ActionSystem.SpecialCastSpell);
								specialActionUseAbilitySpellEx.UseEntityWrapper = spellEx;

								snapshot.Add(specialActionUseAbilitySpellEx);
							}
						}
					}
				}
			}
		}

		private void GetAvailableItemAbilities(List<ActionEx> snapshot)
		{
			snapshot.Clear();
			// Monsters get no item abilities. Any other actor is cast to Character.
			if (_combatant.Actor is Monster)
			{
				return;
			}

			Character character = (Character)_combatant.Actor;
			Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory(character);
			for (int i = 0; i < inventory.InventoryItems.Count; i++)
			{
				ItemInstance itemInstance = inventory.InventoryItems[i];

				// The item must be fully known. Each of its abilities also needs a nonzero
				// Duration, DuelUse, full knowledge and usable charges.
				if (Repository.Game.InformationSystem.GetInformationLevel(character, itemInstance) == Objects.InformationLevel.Full)
				{
					foreach (ItemAbility itemAbility in itemInstance.Abilities)
					{
						if (itemAbility.Ability.Duration != 0 && itemAbility.Ability.DuelUse
							&& Repository.Game.InformationSystem.GetInformationLevel(character, itemAbility.Ability) == Objects.InformationLevel.Full && Repository.Game.ChargeSystem.CanUseActionEntity(character, itemAbility.Ability))
						{
							AbilityEx actionEx = WrapperProvider.WrapActionBaseEntity<AbilityEx>(character, itemAbility.Ability, false);
							if (Repository.Game.PrerequisiteSystem.CheckPrerequisite(character, actionEx.Prerequisite))
							{
								// Binds the ability wrapper to the item instance it came from,
								// then wraps it in the SpecialUseItem action.
								actionEx.ItemInstance = itemInstance;

								SpecialActionUseAbilitySpellEx specialActionUseAbilitySpellEx = WrapperProvider.WrapActionBaseEntity<SpecialActionUseAbilitySpellEx>(character, Repository.Game.ActionSystem.SpecialUseItem);
								specialActionUseAbilitySpellEx.UseEntityWrapper = actionEx;

								snapshot.Add(specialActionUseAbilitySpellEx);
							}
						}
					}
				}
			}
		}

		private void GetAvailableAbility(List<ActionEx> snapshot)
		{
			snapshot.Clear();
			// Monsters get no abilities. Any other actor is cast to Character.
			if (_combatant.Actor is Monster)
			{
				return;
			}

			Character character = (Character)_combatant.Actor;
			IEnumerable<Ability> abilities = Repository.Game.CharacterSystem.GetValues(character, StatisticKey.Abilities).OfType<Ability>();

			foreach (Ability ability in abilities)
			{
				// Only abilities with a positive Duration, DuelUse, full knowledge and usable
				// charges are considered.
				if (ability.Duration > 0 && ability.DuelUse && Repository.Game.InformationSystem.GetInformationLevel(character, ability) == Objects.InformationLevel.Full && Repository.Game.ChargeSystem.CanUseActionEntity(character, ability))
				{
					AbilityEx actionEx = WrapperProvider.WrapActionBaseEntity<AbilityEx>(character, ability, false);
					if (Repository.Game.PrerequisiteSystem.CheckPrerequisite(character, actionEx.Prerequisite))
					{
						// Wrapped in SpecialUseAbility with the character as initiator and the
						// AbilityEx as UseEntityWrapper.
						SpecialActionUseAbilitySpellEx specialActionUseAbilitySpellEx = WrapperProvider.WrapActionBaseEntity<SpecialActionUseAbilitySpellEx>(character, Repository.Game.ActionSystem.SpecialUseAbility);
						specialActionUseAbilitySpellEx.UseEntityWrapper = actionEx;

						snapshot.Add(specialActionUseAbilitySpellEx);
					}
				}
			}
		}

		private void GetAvailableFamiliarAction(List<ActionEx> snapshot)
		{
			snapshot.Clear();
			if (_combatant.Actor is Monster)
			{
				return;
			}

			Character character = (Character)_combatant.Actor;
			// A character without a familiar gets no familiar actions.
			if (character.Familiar == null)
			{
				return;
			}

			Familiar familiar = character.Familiar;
			// Familiar actions come from the familiar's own statistic. Unlike the character's
			// actions, they get no information-level check.
			IEnumerable<Action> actions = Repository.Game.StatisticSystem.GetEntityStatistic(familiar).GetValues(StatisticKey.Actions).OfType<Action>();

			foreach (Action action in actions)
			{
				if (action.Duration > 0 && action.DuelUse && Repository.Game.ChargeSystem.CanUseActionEntity(familiar, action))
				{
					ActionEx actionEx = WrapperProvider.WrapActionBaseEntity<ActionEx>(familiar, action, false);
					if (Repository.Game.PrerequisiteSystem.CheckPrerequisite(familiar, actionEx.Prerequisite))
					{
						snapshot.Add(actionEx);
					}
				}
			}

			// For a familiar initiator, AddSpecialActions adds only the defend action.
			AddSpecialActions(familiar, snapshot);
		}

		private void GetAvailableFamiliarAbility(List<ActionEx> snapshot)
		{
			snapshot.Clear();
			if (_combatant.Actor is Monster)
			{
				return;
			}

			Character character = (Character)_combatant.Actor;
			if (character.Familiar == null)
			{
				return;
			}

			Familiar familiar = character.Familiar;
			IEnumerable<Ability> abilities = Repository.Game.StatisticSystem.GetEntityStatistic(familiar).GetValues(StatisticKey.Abilities).OfType<Ability>();

			foreach (Ability ability in abilities)
			{
				// Same filters as the familiar actions. Matches are wrapped in SpecialUseAbility
				// with the familiar as initiator.
				if (ability.Duration > 0 && ability.DuelUse && Repository.Game.ChargeSystem.CanUseActionEntity(familiar, ability))
				{
					AbilityEx actionEx = WrapperProvider.WrapActionBaseEntity<AbilityEx>(familiar, ability, false);
					if (Repository.Game.PrerequisiteSystem.CheckPrerequisite(familiar, actionEx.Prerequisite))
					{
						SpecialActionUseAbilitySpellEx specialActionUseAbilitySpellEx = WrapperProvider.WrapActionBaseEntity<SpecialActionUseAbilitySpellEx>(familiar, Repository.Game.ActionSystem.SpecialUseAbility);
						specialActionUseAbilitySpellEx.UseEntityWrapper = actionEx;

						snapshot.Add(specialActionUseAbilitySpellEx);
					}
				}
			}
		}

		private void AddSpecialActions(PersistEntity initiator, List<ActionEx> snapshot)
		{
			ActionEx item;
			// A familiar gets only Defend, and the method returns before any duel checks.
			if (initiator is Familiar)
			{
				item = WrapperProvider.WrapActionBaseEntity<SpecialActionDuelDefendEx>(initiator, Repository.Game.ActionSystem.SpecialDuelDefend, false);
				snapshot.Add(item);
				return;
			}

			if (this.Combatant.CombatDescription.Duel != null
				&& this.Combatant.DuelCycle != null
				&& this.Combatant.DuelCycle.Count > 0
				&& this.Combatant.IsBrokenDuelingCircle == false)
			{
				// The first entry of the duel cycle decides which step is offered, Pace or Salute.
				// Any other type adds nothing here.
				if (this.Combatant.DuelCycle[0] == CombatSpecialActionType.Pace)
				{
					item = WrapperProvider.WrapActionBaseEntity<SpecialActionDuelPaceEx>(initiator, Repository.Game.ActionSystem.SpecialDuelPace, false);
					snapshot.Add(item);
				}
				else if (this.Combatant.DuelCycle[0] == CombatSpecialActionType.Salute)
				{
					item = WrapperProvider.WrapActionBaseEntity<SpecialActionDuelSaluteEx>(initiator, Repository.Game.ActionSystem.SpecialDuelSalute, false);
					snapshot.Add(item);
				}
			}

			// Escape is offered only after the circle is broken and the current combat, read from
			// CombatSystem.CurrentCombat, is at Distant range.
			if (this.Combatant.IsBrokenDuelingCircle
				&& Repository.Game.CombatSystem.CurrentCombat.Range == Range.Distant)
			{
				item = WrapperProvider.WrapActionBaseEntity<SpecialActionDuelEscapeEx>(initiator, Repository.Game.ActionSystem.SpecialDuelEscape, false);
				snapshot.Add(item);
			}

			// Breaking the circle stays available throughout a duel until the circle is broken.
			// Together with pace and salute, it is one of the actions that pass the NeedApply duel
			// filter.
			if (this.Combatant.CombatDescription.Duel != null
				&& this.Combatant.IsBrokenDuelingCircle == false)
			{
				item = WrapperProvider.WrapActionBaseEntity<SpecialActionDuelBreakCircleEx>(initiator, Repository.Game.ActionSystem.SpecialDuelBreakCircle, false);
				snapshot.Add(item);
			}
		}


		#endregion
	}
}
