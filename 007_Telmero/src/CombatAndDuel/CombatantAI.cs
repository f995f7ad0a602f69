/*
 * Base for AI-driven combatants that adds aggression and courage chances and a low-vitality test.
 */
using System;
using ContentModel;
using Telmero.AI;

namespace Telmero.CombatAndDuel
{
    [Serializable]
    public abstract class CombatantAI : Combatant
    {
        protected CombatantAI(AttributedActor actor, CombatDescription combatDescription) : base(actor, combatDescription)
        {
        }

        public abstract int AggresiveChance { get; }
        public abstract int CourageChance { get; }

        public bool IsLowVitality
        {
            // The threshold is (50 - CourageChance) percent of InitialVitality, using integer
            // division. For example, courage 0 and initial vitality 80 give 40.
            get { return Vitality <= (50 - CourageChance) * InitialVitality / 100; }
        }

        public abstract AICombat AI { get; }
    }
}
