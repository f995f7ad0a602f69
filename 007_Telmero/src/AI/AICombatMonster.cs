/*
 * Drives combat decisions for a monster combatant by filling in the hooks of AICombat. Options
 * come from the monster system for the wrapped monster, one candidate is drawn at random and
 * turned into an ActionEx, remaining points are read straight from the round, and no special
 * actions are added.
 */
using System;
using System.Collections.Generic;
using Telmero.CombatAndDuel;
using Telmero.Wrappers;
using Telmero.Storage;
using ContentModel;

namespace Telmero.AI
{
    [Serializable]
    public class AICombatMonster : AICombat
    {
        public AICombatMonster(CombatantMonster monster)
            : base(monster)
        {
        }

        public CombatantMonster CombatantMonster
        {
            get
            {
                // `as` yields null when the stored combatant is not a CombatantMonster, so every
                // monster-based call below depends on it being one.
                return this._combatant as CombatantMonster;
            }
        }

        /// <summary>
        /// get monster AI Options list
        /// </summary>
        protected override List<PersistEntity> GetAIOptions()
        {
            return Repository.Game.MonsterSystem.GetAIOptions(this.CombatantMonster.Monster);
        }

        /// <summary>
        /// get AI action
        /// </summary>
        protected override ActionEx GetAIAction(List<PrerequisiteWrapperBase> actions)
        {
            // The candidate is picked at random with no weighting here; ResolveAIOption from the
            // base class turns it into the option the helper builds the action from.
            PrerequisiteWrapperBase baseObject = RootDB.GetRandomObject(actions) as PrerequisiteWrapperBase;
            return CombatAIHelper.GetActionEx(this.CombatantMonster.Monster, this.ResolveAIOption(baseObject));
        }

        /// <summary>
        /// get combatants remained point
        /// </summary>
        protected override decimal GetRemainedPoint(CombatRound round)
        {
            return round.GetRemainedPoint();
        }

        /// <summary>
        /// Add special actions
        /// </summary>
        protected override void AddSpecialActions(List<PersistEntity> actions)
        {
        }
    }
}
