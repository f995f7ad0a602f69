using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using ContentModel;

using Telmero.Common.Commands;
using System.Xml.Serialization;
using Common;
using Telmero.CombatAndDuel;
using Telmero.Storage;
using Telmero.Wrappers;
using Telmero.DateAndTime;

namespace Telmero.GameSystems
{
    /// <summary>
    /// Class responsible for combat in the game
    /// </summary>
    [Serializable]
    [global::Storage.Publish.NonCustomSerialized]
    public class CombatSystem : BaseSystem
    {
        /// <summary>
        /// Holds the running combat; null means no combat, and every public operation checks it
        /// first and returns NoCombat, null or Unknown when it is absent.
        /// </summary>
        Telmero.CombatAndDuel.CombatEngine _currentCombat;
        Skill _demiTourSkill;
        Skill _duelSkill;
        Skill _negationSkill;
        Skill _revisionSkill;

        public Skill DemiTourSkill { get { return _demiTourSkill; } }
        public Skill DuelSkill { get { return _duelSkill; } }
        public Skill NegationSkill { get { return _negationSkill; } }
        public Skill RevisionSkill { get { return _revisionSkill; } }

        #region Public interface

        /// <summary>
        /// Gets the current Challenged combatant
        /// </summary>
        public Combatant Challenged { get { return _currentCombat != null ? _currentCombat.Challenged : null; } }
        /// <summary>
        /// Gets the current Challenger combatant
        /// </summary>
        public Combatant Challenger { get { return _currentCombat != null ? _currentCombat.Challenger : null; } }

        /// <summary>
        /// Checks whether the system is currently in combat
        /// </summary>
        public bool IsCombat { get { return _currentCombat != null; } }
 
        /// <summary>
        /// Gets the current instance of the CombatEngine
        /// </summary>
        public CombatEngine CurrentCombat { get { return _currentCombat; } }
        
        /// <summary>
        /// Creates the combat and starts it with given character and monster
        /// </summary>
        /// <param name="character">The character taking part in combat</param>
        /// <param name="monster">The monster take part in combat</param>
        /// <returns>Duel status indicating whether the combat was created.</returns>
        public CombatStatus ProcessCombat(Character character, Monster monster)
        {
            CombatStatus status = CreateCombat(character, monster);
            if (status == CombatStatus.Success)
            {
                StartCombat();
                // The status is reset to Failure after the combat has run, so Success here means
                // only that the given character won; a draw with no winner counts as Failure.
                status = CombatStatus.Failure;
                // Read the winner before EndCombat, because EndCombat sets _currentCombat to null.
                if (_currentCombat.Winner != null && _currentCombat.Winner.Actor == character)
                    status = CombatStatus.Success;
                // EndCombat also restores the general timer and refreshes the game systems, so it
                // has to run after the outcome is read.
                EndCombat();
            }
            return status;
        }
        /// <summary>
        /// Creates the combat and starts it with given character and monster using the scripting system contexts
        /// </summary>
        /// <param name="context">The context used to setup the combat</param>
        /// <returns>Status indicating the situation of the combat after it finished</returns>
        public CombatStatus ProcessCombat(ExecutionContext context)
        {
            CombatStatus status = CreateCombat(context);
            if (status == CombatStatus.Success)
            {
                status = StartCombat();
                // This cast throws if the compiled context is not a CombatEffectEx, although
                // CreateCombat only checked for an EffectEx with a combat effect type; such a
                // throw happens outside any try block.
                CombatEffectEx effectEx = (CombatEffectEx)context.CompiledContext;
                if (_currentCombat.Winner != null)
                {
                    // The winner is written back into the effect so that the script can react to
                    // the outcome; when there is no winner, Winner is left unchanged.
                    effectEx.Winner = _currentCombat.Winner.Actor;
                }
                EndCombat();
            }
            return status;
        }
        /// <summary>
        /// Creates the combat according to the duel and starts it
        /// </summary>
        /// <param name="duel">The duel of two characters</param>
        /// <returns>Status indicating whether the operation succeeded</returns>
        public CombatStatus ProcessCombat(Duel duel)
        {
            CombatStatus status = CreateCombat(duel);

            if (status == CombatStatus.Success)
            {
                // The duel is marked as being in combat before the rounds start, so code reached
                // during StartCombat sees that state.
                duel.CombatState = DuelState.Combat;
                status = StartCombat();
                EndCombat();
            }
            return status;
        }
        /// <summary>
        /// Stops the combat.
        /// </summary>
        /// <param name="initiator">The instance of character that initiates stop of combat</param>
        /// <returns>Duel status indicating whether the combat was stoped</returns>
        public CombatStatus StopCombat(Character initiator)
        {
            if (_currentCombat == null)
                return CombatStatus.NoCombat;
            _currentCombat.Stop(initiator);
            return CombatStatus.Success;
        }
        /// <summary>
        /// Creates the combat and puts the instance of CombatEngine as a current one.
        /// </summary>
        /// <param name="character">The character attacking the monster</param>
        /// <param name="monster">The monster to be attacked</param>
        /// <returns>Duel status indicating whether the combat was created.</returns>
        public CombatStatus CreateCombat(Character character, Monster monster)
        {
            DuelType duelType = DuelType.Create();
            _currentCombat = new CombatEngine(CombatDescription.Create(character, monster, duelType));
            // Switching to the duel timer and restarting it at round 1 makes CurrentRoundTime
            // count from 1 for every new combat; CloseCombat switches back to the general timer.
            Repository.Game.DateAndTimeSystem.CurrentTimer = Repository.Game.DateAndTimeSystem.DuelTimer;
            Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime = new DuelTime(1);

            // Feedback from an earlier duel is cleared so that it does not appear in this one.
            Repository.Game.FeedbackSystem.DuelFeedbacks.Clear();
            return CombatStatus.Success;
        }
        /// <summary>
        /// Creates the combat and puts the instance of CombatEngine as a current one.
        /// </summary>
        /// <param name="context">The scripting context used to setup the combat</param>
        /// <returns>The combat status indicating whether the combat was created</returns>
        public CombatStatus CreateCombat(ExecutionContext context)
        {
            // Any exception thrown while building the combat is caught, and CloseCombat restores
            // the general timer, so a failed setup never leaves the clock in duel time.
            try
            {
                EffectEx effect = context.CompiledContext as EffectEx;
                if (effect == null || effect.Effect.EffectType != EffectType.Combat)
                    return CombatStatus.Failure;

                // The subject's terminal node decides the duel type; if it is not valid, the
                // method fails before any state changes.
                DuelType duelType = DuelType.Create(effect.ResolvingInfo.Subject.TerminalNode);
                if (!duelType.IsCorrect)
                    return CombatStatus.Failure;
                _currentCombat = new CombatEngine(CombatDescription.Create(context, duelType));
                Repository.Game.DateAndTimeSystem.CurrentTimer = Repository.Game.DateAndTimeSystem.DuelTimer;
                Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime = new DuelTime(1);

                Repository.Game.FeedbackSystem.DuelFeedbacks.Clear();
            }
            catch
            {
                // CloseCombat does not clear _currentCombat, so if an exception occurs after the
                // engine is assigned, IsCombat still reports true.
                CloseCombat();
                return CombatStatus.Failure;
            }
            return CombatStatus.Success;
        }
        /// <summary>
        /// Creates the combat according to the duel and puts the instance of CombatEngine as a current one.
        /// </summary>
        /// <param name="duel">The duel of two characters</param>
        /// <returns>Status indicating whether the operation succeeded</returns>
        public CombatStatus CreateCombat(Duel duel)
        {
            try
            {
                // An invalid duel type is rejected before the engine or the timer is touched.
                if (!duel.DuelType.IsCorrect)
                    return CombatStatus.Failure;
                _currentCombat = new CombatEngine(CombatDescription.Create(duel));
                Repository.Game.DateAndTimeSystem.CurrentTimer = Repository.Game.DateAndTimeSystem.DuelTimer;
                Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime = new DuelTime(1);

                Repository.Game.FeedbackSystem.DuelFeedbacks.Clear();
            }
            catch
            {
                CloseCombat();
                return CombatStatus.Failure;
            }
            return CombatStatus.Success;
        }
        /// <summary>
        /// Closes current combat: restores the general timer and updates the game systems.
        /// </summary>
        public void CloseCombat()
        {
            // Systems that depend on time are updated only after the general timer is back, so
            // they recompute against the calendar clock and not duel time.
            Repository.Game.DateAndTimeSystem.CurrentTimer = Repository.Game.DateAndTimeSystem.GeneralTimer;
            Repository.Game.StatisticSystem.Update();
            Repository.Game.EffectSystem.Update();
            Repository.Game.ActionSystem.Update();
            Repository.Game.AbilitySystem.Update();
            Repository.Game.SpellSystem.Update();
            Repository.Game.ChargeSystem.Update();
            Repository.Game.InformationSystem.Update();
            Repository.Game.PreventSystem.Update();
            Repository.Game.RollSystem.Update();
        }
        /// <summary>
        /// Sets the combat range.
        /// </summary>
        /// <param name="rangeValue">The integer value of the range. Can be between 0 and 3</param>
        /// <returns>Duel status indicating whether the range was set</returns>
        public CombatStatus SetRange(int rangeValue)
        {
            if (_currentCombat == null)
                return CombatStatus.NoCombat;
            // Values outside 0 to 3 are mapped by the engine's own ConvertToRange, not by the
            // method in this class.
            return _currentCombat.SetRange(_currentCombat.ConvertToRange(rangeValue));
        }
        /// <summary>
        /// Expands the range.
        /// </summary>
        /// <param name="rangeValue">The integer value expanding the range. Can be between 0 and 3</param>
        /// <returns>Duel status indicating whether the range was set</returns>
        public CombatStatus ExpandRange(int rangeValue)
        {
            if (_currentCombat == null)
                return CombatStatus.NoCombat;
            return _currentCombat.ExpandRange(rangeValue);
        }
        /// <summary>
        /// Sets the combat range.
        /// </summary>
        /// <param name="combatRange">The combat range.</param>
        /// <returns>Duel status indicating whether the range was set</returns>
        public CombatStatus SetRange(Range combatRange)
        {
            if (_currentCombat == null)
                return CombatStatus.NoCombat;
            return _currentCombat.SetRange(combatRange);
        }
        /// <summary>
        /// Converts integer value to the instance of Range enum
        /// </summary>
        /// <param name="rangeValue">The integer value of the range. Can be between 0 and 3</param>
        /// <returns>Range instance corresponding to the given integer.</returns>
        public Range ConvertToRange(int rangeValue)
        {
            //default if invalid value 
            Range convertedValue = Range.Distant;
            // Negative values are folded to their absolute value, so -2 maps to Far; anything
            // above 3 falls back to Distant, for example 7 gives Distant.
            rangeValue = Math.Abs(rangeValue);
            if (rangeValue >= 0 && rangeValue <= 3)
            {
                switch (rangeValue)
                {
                    case 0:
                        return Range.Melee;
                    case 1:
                        return Range.Near;
                    case 2:
                        return Range.Far;
                    case 3:
                        return Range.Distant;
                }
            }
            return convertedValue;
        }
        /// <summary>
        /// Adds the list of phemes to the palette of particular combatant
        /// </summary>
        /// <param name="target">The combatant from which index the palette will be set</param>
        /// <param name="phemes">The list of phemes that the palette will contain</param>
        /// <returns>Status indicating whether operation succeeded</returns>
        public CombatStatus AddPhemesToPalette(Character target, List<PhemeEx> phemes)
        {
            if (_currentCombat == null)
                return CombatStatus.NoCombat;
            foreach (PhemeEx phemeEx in phemes)
            {
                // The unwrapped Pheme is passed, so the call resolves to the Pheme overload; the
                // status of each add is ignored and Success is always returned.
                AddPhemeToPalette(target, phemeEx.Pheme);
            }
            return CombatStatus.Success;
        }
        /// <summary>
        /// Adds the pheme to the palette of particular combatant
        /// </summary>
        /// <param name="target">The combatant from which index the palette will be gotten</param>
        /// <param name="pheme">The pheme that will be put to the palette.</param>
        /// <returns>Status indicating whether operation succeeded</returns>
        public CombatStatus AddPhemeToPalette(Character target, PhemeEx pheme)
        {
            if (_currentCombat == null)
                return CombatStatus.NoCombat;
            AddPhemeToPalette(target, pheme.Pheme);

            return CombatStatus.Success;
        }
        /// <summary>
        /// Adds the list of phemes to the palette of particular combatant
        /// </summary>
        /// <param name="target">The combanant from which index the palette will be gotten</param>
        /// <param name="phemes">The list of phemes that will be added to the palette</param>
        /// <returns>Status indicating whether operation succeeded</returns>
        public CombatStatus AddPhemesToPalette(Character target, List<Pheme> phemes)
        {
            if (_currentCombat == null)
                return CombatStatus.NoCombat;
            return _currentCombat.AddPhemesToPalette(target, phemes);
        }
        /// <summary>
        /// Adds the pheme to the palette of particular combatant
        /// </summary>
        /// <param name="target">The combatant from whick index the palette will be gotten</param>
        /// <param name="pheme">The pheme that will be put to the palette</param>
        /// <returns>Status indicating whether the operation succeeded</returns>
        public CombatStatus AddPhemeToPalette(Character target, Pheme pheme)
        {
            if (_currentCombat == null)
                return CombatStatus.NoCombat;
            return _currentCombat.AddPhemeToPalette(target, pheme);
        }
        /// <summary>
        /// Removes the list of phems from the palette of particular combatant
        /// </summary>
        /// <param name="target">The combatant from which index the palette will be gotten</param>
        /// <param name="phemes">The list of phemes that will be removed from the palette</param>
        /// <returns>Status indicating whether operation succeeded</returns>
        public CombatStatus RemovePhemesFromPalette(Character target, List<Pheme> phemes)
        {
            if (_currentCombat == null)
                return CombatStatus.NoCombat;
            return _currentCombat.RemovePhemesFromPalette(target, phemes);
        }
        /// <summary>
        /// Removes the pheme from the palette of particular combatant
        /// </summary>
        /// <param name="target">The combatant from which index the palette will be gotten</param>
        /// <param name="pheme">The pheme that will be removed</param>
        /// <returns>Status indication whether the operation succeeded</returns>
        public CombatStatus RemovePhemeFromPalette(Character target, Pheme pheme)
        {
            if (_currentCombat == null)
                return CombatStatus.NoCombat;
            return _currentCombat.RemovePhemeFromPalette(target, pheme);
        }
        /// <summary>
        /// Gets the combat round from which index we can get the information about results of particular combatants actions
        /// </summary>
        /// <param name="combatant">The combatant from which index we'll get the result</param>
        /// <returns>The combat round that contains the action result of particular combatatnt</returns>
        public CombatRound GetCombatRound(Combatant combatant)
        {
            if (_currentCombat == null)
                return null;
            return _currentCombat.GetCombatRound(combatant);
        }
        /// <summary>
        /// Starts the round and sets up all variables that can be set up at the beginning of the round
        /// </summary>
        /// <returns>Status indicating whether we can start the round</returns>
        public CombatStatus StartRound()
        {
            if (_currentCombat == null)
                return CombatStatus.NoCombat;

            return _currentCombat.StartRound();
        }

        /// <summary>
        /// Sets the artificial intelligence actions to the current combatants
        /// </summary>
        public void SetAIActions()
        {
            if (_currentCombat != null)
            {
                _currentCombat.SetAIActions();
            }
        }
        
        /// <summary>
        /// Prepares the things that should be done before the actions are processed
        /// </summary>
        public void PreProcessRound()
        {
            if (_currentCombat != null)
                _currentCombat.PreProcessRound();
        }
        /// <summary>
        /// Processes the round.
        /// </summary>
        /// <returns> Status informing whether we can process the round</returns>
        public CombatStatus ProcessRound()
        {
            if (_currentCombat == null)
                return CombatStatus.NoCombat;
            return _currentCombat.ProcessRound();
        }
        /// <summary>
        /// Ends the combat setting CurrentCombat to null.
        /// </summary>
        public CombatStatus EndCombat()
        {
            if (_currentCombat == null)
                return CombatStatus.NoCombat;
            // The engine is ended first, then the field is cleared, then the clock and systems are
            // restored, so CloseCombat runs with IsCombat already false.
            _currentCombat.End();
            _currentCombat = null;
            CloseCombat();
            return CombatStatus.Success;
        }
        /// <summary>
        /// Checks whether the combat is still in process
        /// </summary>
        /// <returns>Informs whether combat can be continued</returns>
        public bool IsExit()
        {
            if (_currentCombat == null)
                return true;
            return _currentCombat.IsExit();
        }
        /// <summary>
        /// Checks whether given character is a combatant in current instance of combat.
        /// </summary>
        /// <param name="character">The character to check. Can be null</param>
        /// <returns>Boolean indicating whether character is combatant in current combat</returns>
        public bool IsCombatant(Character character)
        {
            return _currentCombat != null && _currentCombat.IsCombatant(character);
        }
        /// <summary>
        /// Gets the current round time.
        /// </summary>
        /// <value>The current round time.</value>
        public long CurrentRoundTime
        {
            // The duel timer is read even when no combat is running, so this returns the last
            // round that was set; the cast assumes the timer holds a DuelTime.
            get { return ((DuelTime)((Repository.Game.DateAndTimeSystem.DuelTimer.CurrentTime))).Round; }
        }
        /// <summary>
        /// Determines the initiative of combat
        /// </summary>
        /// <returns>The current initiative state</returns>
        public Initiative DetermineInitiative()
        {
            if (_currentCombat != null)
                return _currentCombat.DetermineInitiative();
            return Initiative.Unknown;
        }

        public override void Initialize()
        {
            base.Initialize();
            foreach (Skill e in Repository.GetList(typeof(Skill)))
            {
                // The skills are matched by their exact display names; if a name is missing, the
                // matching property stays null.
                if (e.Name == "Demi-Tour")
                    _demiTourSkill = e;
                else if (e.Name == "Duel")
                    _duelSkill = e;
                else if (e.Name == "Negation")
                    _negationSkill = e;
                else if (e.Name == "Revision")
                    _revisionSkill = e;
            }
        }


        #endregion

        #region Utility functions

        /// <summary>
        /// Begins the combat: starts the combat and either signals that a round is to be conducted (in case of a player) or resolves it otherwise.
        /// </summary>
        /// <returns>The status indicating whether operation succeeded</returns>
        private CombatStatus StartCombat()
        {
            if (_currentCombat != null)
            {
                // When the player takes part, a combat round command is sent asynchronously and
                // the method returns right away, so the callers' EndCombat can run before the
                // player's rounds are played; without the player, the AI resolves the whole combat
                // here.
                if (_currentCombat.IsCombatant(Repository.Game.SystemObjects.Player))
                {
                    CommandDispatcher cd = CommandDispatcher.Instance;
                    //Set the command to be asynchronous
                    cd.IsSynchro = false;
                    cd.SendCommand(null, new Command { CommandKey = CommandEnum.ExecuteCombatRound }, true);
                }
                else
                    _currentCombat.ProcessAICombat();
            }
            // This always reports Success, even when no combat exists.
            return CombatStatus.Success;
        }

        #endregion

        public PersistEntity GetRival(Character originator)
        {
            if (_currentCombat != null)
                return _currentCombat.GetCombatant(originator).Opponent.Actor;
            return null;
        }

    }


}
