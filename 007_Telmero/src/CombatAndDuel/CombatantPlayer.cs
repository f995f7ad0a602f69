/*
 * Adds a player's familiar to a combatant. When the player has one, the constructor wraps it as a
 * CombatantFamiliar tied to the same combat description and owned by this combatant, and
 * GetFamiliar then answers from that wrapper instead of the base lookup.
 */
using System;

using ContentModel;
using Telmero.Storage;

namespace Telmero.CombatAndDuel
{
    [Serializable]
    public class CombatantPlayer : Combatant
    {
        private CombatantFamiliar _familiar;

        public CombatantPlayer(Player player, CombatDescription combatDescription)
            :
            base(player, combatDescription)
        {
            if (player.Familiar != null)
            {
                _familiar = new CombatantFamiliar(
                    player.Familiar, combatDescription, this);
            }
        }

        public Player Player
        {
            get
            {
                return _actor as Player;
            }
        }

        public CombatantFamiliar CombatantFamiliar
        {
            get
            {
                return _familiar;
            }
        }

        public override Familiar GetFamiliar()
        {
            if (_familiar != null)
                return _familiar.Actor as Familiar;

            return base.GetFamiliar();
        }
    }
}
