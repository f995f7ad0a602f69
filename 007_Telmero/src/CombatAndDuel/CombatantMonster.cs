/*
 * Gives a monster combatant its AI behaviour. The AI object is created on the first read of AI and
 * reused on later reads. The actor is exposed as a Monster, and the combatant reports a fixed
 * aggressive chance of 75 and a courage chance of 0.
 */
using System;
using ContentModel;
using Telmero.AI;


namespace Telmero.CombatAndDuel
{

	/// <summary>
	/// Represents a actor in combat, that should act with AI.
	/// </summary>
    [Serializable]
    public class CombatantMonster : CombatantAI
    {
        /// <summary>
        /// Stays null until AI is first read. The getter then fills it.
        /// </summary>
        private AICombatMonster _ai;

        #region Constructor

        public CombatantMonster(Monster monster, CombatDescription combatDescription) : base(monster, combatDescription) {}

        #endregion

        #region Properties

        public override AICombat AI
        {
            get 
            {
                if (this._ai == null)
                {
                    this._ai = new AICombatMonster(this);
                }

                return this._ai; 
            }
        }

        public Monster Monster
        {
            // Returns null when the actor held by the base class is not a Monster.
            get { return this._actor as Monster; }
        }

        public override int AggresiveChance
        {
            get { return 75; }
        }

        #endregion

        public override int CourageChance
        {
            get { return 0; }
        }
 
    }
}
