#region

using System;
using System.Collections.Generic;
using Telmero.Storage;
using Telmero.Statistic;
using ContentModel;

#endregion

/*
 * База для всех участников поединка
 */

namespace Telmero.CombatAndDuel
{
    /// <summary>
    /// Base for the two sides of a duel; vitality is read live from the actor's statistics.
    /// </summary>
    [Serializable]
    public abstract class Combatant
    {
        #region Protected members

        protected CombatDescription _combatDescription;
        protected AttributedActor _actor;
        protected Palette _palette;
        protected bool _isBrokenDuelingCircle;
        protected EntityStatistic _stat;
        protected int _initialVitality;
        protected List<CombatSpecialActionType> _duelCycle = new List<CombatSpecialActionType>();

        #endregion

        #region Construction

        protected Combatant(AttributedActor actor, CombatDescription combatDescription)
        {
            _actor = actor;
            if (_actor is Character)
            {
                // Only characters get a palette; for other actors Palette is null.
                _palette = Repository.Game.RootDB.CreateAndSaveObject<Palette>();
                _palette.Owner = (Character) _actor;
            }
            _combatDescription = combatDescription;
            _stat = Repository.Game.StatisticSystem.GetEntityStatistic(actor);
            // Taken once when the combatant is built; FirstBlood and Wound compare the live value
            // against it.
            _initialVitality = _stat.GetValue(StatisticKey.VitalityLevel);
        }

        #endregion

        /// <summary>
        /// The object of the contestant
        /// </summary>
        public AttributedActor Actor
        {
            get { return _actor; }
        }

        /// <summary>
        /// Palette
        /// </summary>
        public Palette Palette
        {
            get { return _palette; }
        }

        /// <summary>
        /// The vitality of participant at the start of battle
        /// </summary>
        public int InitialVitality
        {
            get { return _initialVitality; }
        }

        /// <summary>
        /// Current vitality of the combatant
        /// </summary>
        public int Vitality
        {
            get { return _stat.GetValue(StatisticKey.VitalityLevel); }
        }

        /// <summary>
        /// True if the combatant has broken the dueling circle
        /// </summary>
        public bool IsBrokenDuelingCircle
        {
            get { return _isBrokenDuelingCircle; }
            set { _isBrokenDuelingCircle = value; }
        }

        /// <summary>
        /// Duel cycle of the combatant
        /// </summary>
        public List<CombatSpecialActionType> DuelCycle
        {
            get { return _duelCycle; }
        }

        /// <summary>
        /// Returns True if vitality has changed since the start of battle
        /// </summary>
        public bool FirstBlood
        {
            get
            {
                // This is true for any change, including a rise above the start value.
                if (_initialVitality == Vitality)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Returns True if vitality has dropped to zero or below
        /// </summary>
        public bool Quietus
        {
            get { return Vitality <= 0; }
        }

        /// <summary>
        /// Returns True if vitality is at or below half of the initial vitality
        /// </summary>
        public bool Wound
        {
            // A half that is not whole compares exactly: with 15 at the start, 7 is a wound and 8
            // is not.
            get { return Vitality <= _initialVitality*0.5; }
        }

        /// <summary>
        /// Returns the opponent
        /// </summary>
        public virtual Combatant Opponent
        {
            // Reference check; a combatant that is neither side gets the challenger.
            get
            {
                if (_combatDescription.Challenger == this)
                 {
                       return _combatDescription.Challenged;
                   }
                 return _combatDescription.Challenger;
                }
        }

        /// <summary>
        /// Returns a description of the duel of opponents
        /// </summary>
        public CombatDescription CombatDescription
        {
            get { return _combatDescription; }
        }

        #region Familiar

        /// <summary>
        /// Returns the familiar of the combatant
        /// </summary>
        /// <returns></returns>
        public virtual Familiar GetFamiliar()
        {
            return null;
        }

        #endregion
    }
}
