/*
 * Points at a duel round on the game's duel timer, with Round as another name for the stored time
 * pointer. Adding ticks builds a new pointer from the combat system's current round, not from this
 * instance's round.
 */
using System;

using Telmero.Storage;

namespace Telmero.DateAndTime
{
    [Serializable]
    public class DuelTime : TimeBasePointer
    {
        public DuelTime()
            :
            base()
        {
        }

        public DuelTime(long round) : this()
        {
            TimePointer = round;

            Timer = Repository.Game.DateAndTimeSystem.DuelTimer;
        }

        public long Round
        {
            get { return TimePointer; }
            set { TimePointer = value; }
        }

        public override TimeBasePointer AddTicks(int ticks)
        {
            return new DuelTime(
                Repository.Game.CombatSystem.CurrentRoundTime + ticks);
        }
    }
}
