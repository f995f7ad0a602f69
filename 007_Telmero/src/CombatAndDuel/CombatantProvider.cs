/*
 * Builds the combatant subclass that matches the actor's runtime type, checking Monster, then
 * Student, then Player. Any other actor, or null, yields null, so callers get no combatant for it.
 */
using System;
using ContentModel;

namespace Telmero.CombatAndDuel
{
    [Serializable] 
    public static class CombatantProvider
    {
        public static Combatant CreateCombatant(AttributedActor actor, CombatDescription combatDescription)
        {
            if (actor is Monster)
                return new CombatantMonster((Monster)actor, combatDescription);
            else if (actor is Student)
                return new CombatantStudent((Student)actor, combatDescription);
            else if (actor is Player)
                return new CombatantPlayer((Player)actor, combatDescription);

            return null;
        }
    }
}
