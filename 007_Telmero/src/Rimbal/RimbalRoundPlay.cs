/*
 * Records one team's choices for a round: a team play with its target and spell, a key play with
 * its performer, target and spell, and a forfeiture flag.
 */
using System;
using ContentModel;

namespace Telmero.Rimbal
{
    [Serializable]
    public class RimbalRoundPlay
    {
        public RimbalTeam Team;

        public RimbalTeamPlay TeamPlay;
        public Character TeamPlayTarget;
        public Spell TeamPlaySpell;

        public RimbalTeamPlay KeyPlay;
        public Character KeyPlayCharacter;
        public Character KeyPlayTarget;
        public Spell KeyPlaySpell;

        public bool Forfeiture;

        public void UpdateTeam()
        {
            // The team's key player changes only when a key play and its character are both
            // chosen.
            if (Team != null && KeyPlay != null && KeyPlayCharacter != null)
            {
                Team.SetKeyPlayer(KeyPlayCharacter);
            }
        }
    }
}
