/*
 * A familiar fighting in a combat on its owner's side. It reports fixed AI chances and faces
 * whichever side of the combat its owner is not.
 */
using System;
using ContentModel;
using Telmero.AI;

namespace Telmero.CombatAndDuel
{
    [Serializable]
    public class CombatantFamiliar : CombatantAI
    {
        private AICombatFamiliar _ai;
        private readonly Combatant _owner;

        public CombatantFamiliar(Familiar familiar, CombatDescription combatDescription, Combatant owner)
            : base(familiar, combatDescription)
        {
            _owner = owner;
        }

        public override AICombat AI
        {
            get
            {
                // The AI is built on first use and reused on every later call.
                if (_ai == null)
                {
                    _ai = new AICombatFamiliar(this);
                }
                return _ai;
            }
        }

        public Familiar Familiar
        {
            get { return _actor as Familiar; }
        }

        public override int AggresiveChance
        {
            // With CourageChance 0, IsLowVitality becomes true once vitality falls to half of the
            // initial value.
            get { return 25; }
        }

        public override int CourageChance
        {
            get { return 0; }
        }

        public override Combatant Opponent
        {
            get
            {
                // If the owner is the challenger, the familiar faces the challenged. In every
                // other case, including an owner who is on neither side, it faces the challenger.
                if (_combatDescription.Challenger == _owner)
                    return _combatDescription.Challenged;

                return
                    _combatDescription.Challenger;
            }
        }
    }
}
