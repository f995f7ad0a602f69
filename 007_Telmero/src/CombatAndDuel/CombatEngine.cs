#region

// Combat Module

using System;
using System.Collections.Generic;
using Telmero.AI;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.GameSystems;
using Telmero.Prevent;
using Telmero.Resolving;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;
using Range = Telmero.CombatAndDuel.Range;

#endregion

#region Namespace Telmero.CombatAndDuel

namespace Telmero.CombatAndDuel
{
    /// <summary>
    /// Runs one combat between a challenger and a challenged combatant, round by round. Each side
    /// fills a round with scheduled actions, PreProcessRound resolves the players' choices, and
    /// ProcessRound executes both sides in initiative order and checks the exit rule. End closes
    /// any duel and refreshes the game systems. The range, the idle-round count, the cached
    /// initiative, the winner and the ended flag are the state these methods share.
    /// </summary>
    [Serializable]
    public class CombatEngine : IPlayerStepExecutor
    {
        public const decimal RoundPoint = 2M;
        public const decimal FamiliarRoundPoint = 1M;

        /// <summary>
        /// Number of consecutive rounds in which both sides only rest; when it is reached,
        /// ProcessRound ends the combat without choosing a winner.
        /// </summary>
        public const int MaxIdleRoundsCount = 10;

        #region Private Fields

        /// <summary>
        /// Holds both combatants, the rule, precedence, preliminary and exit types and the optional
        /// duel; most properties read straight through to it.
        /// </summary>
        private CombatDescription _combatDescription;

        private CombatRound _challengerRound;
        private CombatRound _challengedRound;

        /// <summary>
        /// Current distance, which starts at the rule's default range and changes only through
        /// SetRange and ExpandRange.
        /// </summary>
        private Range _range;
        private int _pacePoints;
        /// <summary>
        /// Counts back-to-back rest-only rounds; any other kind of round resets it to zero.
        /// </summary>
        private int _idleRoundsCount;

        /// <summary>
        /// Initiative rolled on round one for InitiativeRounds precedence and reused for every
        /// later round.
        /// </summary>
        private Initiative _defaultInititive;

        /// <summary>
        /// Set by Escape, Stop or IsExit; it stays null when the combat ends through idleness or
        /// the iteration cap.
        /// </summary>
        private Combatant _winner;

        /// <summary>
        /// Raised by Escape, Stop and the exit checks; ProcessRound polls it after every single
        /// action, so an action that ends the combat stops the rest of the round.
        /// </summary>
        private bool _isEnded;

        #endregion

        #region Constructors

        public CombatEngine(CombatDescription combatDescription)
        {
            _combatDescription = combatDescription;

            // Determine default initiative
            if (_combatDescription.Precedence == CombatPrecedenceType.InitiativeRounds)
            {
                // Rolling here stores the default initiative when the combat system's round time
                // is 1; at a later round time, DetermineInitiative returns the field's current
                // value instead of rolling.
                _defaultInititive = DetermineInitiative();
            }

            // Determine the range
            _range = _combatDescription.CombatRule.DefaultRange;

            // Each side owns one round object for the whole combat, and it is reset rather than
            // recreated between rounds.
            _challengerRound = new CombatRound(Challenger);
            _challengedRound = new CombatRound(Challenged);
        }

        #endregion

        #region Public Properties

        public Combatant Challenger
        {
            get { return _combatDescription.Challenger; }
        }


        public Combatant Challenged
        {
            get { return _combatDescription.Challenged; }
        }

        /// <summary>
        /// True when the character matches either combatant of this combat.
        /// </summary>
        public bool IsCombatant(Character character)
        {
            return _combatDescription.GetCombatant(character) != null;
        }

        public Range Range
        {
            get { return _range; }
        }

        public int PacePoints
        {
            get { return _pacePoints; }
            set { _pacePoints = value; }
        }

        public bool IsDuelCombat
        {
            get { return _combatDescription.Duel != null; }
        }

        public Duel Duel
        {
            get { return _combatDescription.Duel; }
        }

        public Combatant Winner
        {
            get { return _winner; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the combatant by actor.
        /// </summary>
        /// <param name="actor">The actor.</param>
        /// <returns></returns>
        public Combatant GetCombatant(AttributedActor actor)
        {
            return _combatDescription.GetCombatant(actor);
        }

        /// <summary>
        /// With no originator, returns the challenger's actor if it is a Player, and otherwise the
        /// challenged actor whatever its type. With an originator, returns the actor of its
        /// combatant's opponent, or null when the character is not in this combat.
        /// </summary>
        public AttributedActor GetOpponent(Character originator)
        {
            if (originator == null)
            {
                if (Challenger.Actor is Player)
                {
                    return Challenger.Actor;
                }

                return Challenged.Actor;
            }

            Combatant combatant = GetCombatant(originator);

            if (combatant != null)
            {
                return combatant.Opponent.Actor;
            }

            return null;
        }

        public SystemExecutionResult BreakCircle(AttributedActor initiator)
        {
            // Determine is succeded
            int power = GetRoll(initiator, Repository.Game.CombatSystem.NegationSkill, AttributeType.Enviroment);

            // The roll uses the negation skill with the Enviroment attribute and must be strictly
            // greater than the circle's power, so power 7 against circle power 7 fails. On
            // success, only the initiator is flagged, its duel cycle is emptied and the duel's
            // type is replaced with a fresh one.
            if (power > _combatDescription.DuelingCirclePower)
            {
                // Set special flag
                _combatDescription.GetCombatant(initiator).IsBrokenDuelingCircle = true;

                // Destroy cycle
                _combatDescription.GetCombatant(initiator).DuelCycle.Clear();

                // Set duel type to normal
                _combatDescription.Duel.DuelType = DuelType.Create();

                // Report success
                return SystemExecutionResult.Success;
            }

            // Report failure
            return SystemExecutionResult.DefaultFailure;
        }

        /// <summary>
        /// Escape succeeds only for a combatant that has already broken the dueling circle through
        /// BreakCircle. It ends the combat and gives the win to the other side, so fleeing counts
        /// as a loss.
        /// </summary>
        public SystemExecutionResult Escape(AttributedActor initiator)
        {
            // Check whether escape is possible
            if (_combatDescription.GetCombatant(initiator).IsBrokenDuelingCircle)
            {
                _isEnded = true;

                // Any initiator other than the challenger's actor is treated as the challenged
                // side, which makes the challenger the winner.
                _winner = (initiator == Challenger.Actor) ? Challenged : Challenger;

                return SystemExecutionResult.Success;
            }

            return SystemExecutionResult.DefaultFailure;
        }

        /// <summary>
        /// Marks the combat ended. A null winner keeps whatever winner was already recorded, and a
        /// character that is not the challenger's actor makes the challenged side the winner.
        /// </summary>
        public void Stop(Character winner)
        {
            _isEnded = true;

            if (winner != null)
            {
                _winner = (winner == Challenger.Actor) ? Challenger : Challenged;
            }
        }

        /// <summary>
        /// The duel system closes a duel only when a winner exists; the game systems are refreshed
        /// in every case.
        /// </summary>
        public void End()
        {
            if (IsDuelCombat)
            {
                // Finish duel
                if (_winner != null)
                {
                    Repository.Game.DuelSystem.EndDuel(Duel, _winner.Actor as Character);
                }
            }

            // Update systems
            UpdateSystems();
        }

        /// <summary>
        /// Starts the round.
        /// </summary>
        public CombatStatus StartRound()
        {
            _challengerRound.Reset();
            _challengedRound.Reset();

            return CombatStatus.Success;
        }

        /// <summary>
        /// Any combatant that does not own the challenger round gets the challenged round,
        /// including a combatant from another combat.
        /// </summary>
        public CombatRound GetCombatRound(Combatant combatant)
        {
            if (combatant == _challengerRound.Combatant)
            {
                return _challengerRound;
            }

            return _challengedRound;
        }

        /// <summary>
        /// Resolves the scheduled actions of player-controlled sides only. A fresh selector is
        /// installed as the player choice selector, so resolving gathers the choices that need
        /// confirmation.
        /// </summary>
        public void PreProcessRound()
        {
            PlayerStepChoiceSelector selector = new PlayerStepChoiceSelector();

            // The selector is registered before the actions below are resolved so that their
            // resolution can use it; GetChoicesForResolve then reads what it gathered.
            ChoiceSelectorFactory.SetPlayerChoiceOfSelector(selector);

            selector.Reset();

            List<ActionEx> actions = new List<ActionEx>();

            // Main actions come before familiar actions for each side, and the challenger comes
            // before the challenged; this fixes the order of the action list sent with the
            // command.
            if (_challengerRound.Combatant is CombatantPlayer)
            {
                foreach (CombatSchedulerItem item in _challengerRound.Actions)
                {
                    item.Action.Resolve();
                    actions.Add(item.Action);
                }

                foreach (CombatSchedulerItem item in _challengerRound.FamiliarActions)
                {
                    item.Action.Resolve();
                    actions.Add(item.Action);
                }
            }

            if (_challengedRound.Combatant is CombatantPlayer)
            {
                foreach (CombatSchedulerItem item in _challengedRound.Actions)
                {
                    item.Action.Resolve();
                    actions.Add(item.Action);
                }

                foreach (CombatSchedulerItem item in _challengedRound.FamiliarActions)
                {
                    item.Action.Resolve();
                    actions.Add(item.Action);
                }
            }

            List<PlayerStepChoice> confirmations = selector.GetChoicesForResolve();

            // The command is sent even when no confirmations were gathered. It carries this engine
            // as executor and the resolved actions, with extra options disabled.
            CommandDispatcher.Instance.SendCommand(null, new Command { 
				CommandKey = CommandEnum.ResolvePlayerStep, 
				Param = new ConfirmationParam
						{
							Confirmations = confirmations, 
							Executor = this, 
							Actions = actions, 
							IsAdditionalOptionsEnabled = false
						}});

            // After the command returns, the selector switches to its second step, and each
            // gathered choice is resolved through the resolving system in list order.
            if (confirmations.Count > 0)
            {
                selector.IsSecondStep = true;

                foreach (var policy in confirmations)
                {
                    Repository.Game.ResolvingSystem.Resolve(policy);
                }
            }
        }

        /// <summary>
        /// Executes one round. The side with initiative runs its own actions and then its
        /// familiar's, the exit rule is checked, the other side does the same, and the exit rule is
        /// checked again. Only after both halves does the duel timer advance and the systems
        /// update.
        /// </summary>
        public CombatStatus ProcessRound()
        {
            // The challenged side attacks by default, so Challenged, ChallengedCast and Unknown
            // initiative all let it act first.
            CombatRound attackRound = _challengedRound;
            CombatRound responseRound = _challengerRound;

            Initiative initiative = DetermineInitiative();

            if (initiative == Initiative.Challenger || initiative == Initiative.ChallengerCast)
            {
                attackRound = _challengerRound;
                responseRound = _challengedRound;
            }

            // Process initiator
            foreach (CombatSchedulerItem item in attackRound.Actions)
            {
                // Each action gets its own existence condition, built from the scheduler item's
                // duration type and duration.
                Repository.Game.ActionSystem.Execute(ExecutionContext.Create<ExecutionContext>(attackRound.Combatant.Actor, item.Action, GetActionCondition(item)));

                // An action can end the combat, for example through Stop or Escape. The round then
                // returns at once and skips the later actions, the timer tick and the round reset.
                if (_isEnded)
                {
                    return CombatStatus.End;
                }
            }

            // Process initiator familiar
            Familiar attackFamiliar = attackRound.Combatant.GetFamiliar();

            // Familiar actions run only when the combatant currently has a familiar; otherwise any
            // queued familiar actions are ignored.
            if (attackFamiliar != null)
            {
                foreach (CombatSchedulerItem item in attackRound.FamiliarActions)
                {
                    Repository.Game.ActionSystem.Execute(ExecutionContext.Create<ExecutionContext>(attackFamiliar, item.Action, GetActionCondition(item)));

                    if (_isEnded)
                    {
                        return CombatStatus.End;
                    }
                }
            }

            // Check whether one is exautsed
            if (IsExit())
            {
                // IsExit has already chosen the winner, so checking here denies the response side
                // its turn when the attack half decides the combat.
                _isEnded = true;

                return CombatStatus.End;
            }

            // Process responser
            foreach (CombatSchedulerItem item in responseRound.Actions)
            {
                Repository.Game.ActionSystem.Execute(ExecutionContext.Create(responseRound.Combatant.Actor, item.Action, GetActionCondition(item)));

                if (_isEnded)
                {
                    return CombatStatus.End;
                }
            }

            // Process responser familiar
            Familiar responseFamiliar = responseRound.Combatant.GetFamiliar();

            if (responseFamiliar != null)
            {
                foreach (CombatSchedulerItem item in responseRound.FamiliarActions)
                {
                    Repository.Game.ActionSystem.Execute(ExecutionContext.Create(responseFamiliar, item.Action, GetActionCondition(item)));

                    if (_isEnded)
                    {
                        return CombatStatus.End;
                    }
                }
            }

            // Check whether one is exautsed
            if (IsExit())
            {
                _isEnded = true;

                return CombatStatus.End;
            }

            // Update
            Repository.Game.DateAndTimeSystem.DuelTimer.CurrentTime = Repository.Game.DateAndTimeSystem.DuelTimer.CurrentTime.AddTicks(1);
            // The duel timer moves forward by exactly one tick per completed round, before the
            // systems update.
            UpdateSystems();

            // Check whether there are idle rounds
            if (_challengerRound.Actions.Count == 1 &&
                _challengerRound.Actions[0].Action is SpecialActionRestEx &&
                _challengedRound.Actions.Count == 1 &&
                _challengedRound.Actions[0].Action is SpecialActionRestEx)
            {
                // Counts only rounds in which each side scheduled exactly one action and that
                // action is a rest. For example, a rest plus any other action on one side resets
                // the count.
                _idleRoundsCount++;
            }
            else
            {
                _idleRoundsCount = 0;
            }

            // Check whether we haev idle-rounds and end combat if so
            if (_idleRoundsCount == MaxIdleRoundsCount)
            {
                // Ten idle rounds in a row end the combat; on this path the rounds are left
                // unreset, as on every other path that returns End.
                _isEnded = true;

                return CombatStatus.End;
            }

            // Reset
            _challengerRound.Reset();
            // Clearing both rounds here lets the next round start empty for AIs and players to
            // schedule into.
            _challengedRound.Reset();

            return CombatStatus.Success;
        }

        /// <summary>
        /// Lets each AI-controlled side fill its own round, and a student combatant's familiar AI
        /// writes into the same round as its owner. The student check sits inside the AI check, so
        /// a student that is not also an AI combatant is skipped.
        /// </summary>
        public void SetAIActions()
        {
            if (Challenger is CombatantAI)
            {
                ((CombatantAI)Challenger).AI.SetAction(_challengerRound);

                if (Challenger is CombatantStudent)
                {
                    if (((CombatantStudent)Challenger).CombatantFamiliar != null)
                    {
                        ((CombatantStudent)Challenger).CombatantFamiliar.AI.SetAction(_challengerRound);
                    }
                }
            }

            if (Challenged is CombatantAI)
            {
                ((CombatantAI)Challenged).AI.SetAction(_challengedRound);

                if (Challenged is CombatantStudent)
                {
                    if (((CombatantStudent)Challenged).CombatantFamiliar != null)
                    {
                        ((CombatantStudent)Challenged).CombatantFamiliar.AI.SetAction(_challengedRound);
                    }
                }
            }
        }

        /// <summary>
        /// Runs whole rounds of AI-only combat, at most 100. Each time it asks the AIs for actions,
        /// resolves player choices and processes the round. If the cap is reached, the status is
        /// forced to End even when the last round succeeded.
        /// </summary>
        public CombatStatus ProcessAICombat()
        {
            CombatStatus combatStatus;

            int iterations = 100;

            do
            {
                SetAIActions();
                PreProcessRound();

                combatStatus = ProcessRound();

                iterations--;
            }
            while (combatStatus == CombatStatus.Success && iterations > 0);

            // The counter reaches 0 only after the hundredth round; a combat that ends on round 40
            // leaves 60 and keeps ProcessRound's End.
            if (iterations == 0)
            {
                combatStatus = CombatStatus.End;
            }

            return combatStatus;
        }

        /// <summary>
        /// Adds the demi-tour rolls, then picks the initiative by precedence type. Every roll
        /// comparison is strict, so ties go to the challenged side. For example, a challenger
        /// demi-tour of 3 plus a duel roll of 5 gives 8; the challenged side's 2 plus 6 is also 8,
        /// so Challenged acts first.
        /// </summary>
        public Initiative DetermineInitiative()
        {
            Skill demiTourSkill = Repository.Game.CombatSystem.DemiTourSkill;
            Skill duelSkill = Repository.Game.CombatSystem.DuelSkill;

            AttributedActor challengerActor = Challenger.Actor;
            AttributedActor challengedActor = Challenged.Actor;

            int challengerDeMiTourRoll = 0;
            int challengedDeMiTourRoll = 0;

            // Determine if demitour is used
            switch (_combatDescription.Preliminary)
            {
                // Any other preliminary leaves both demi-tour rolls at zero.
                case CombatPreliminaryType.DemiTourLong:
                case CombatPreliminaryType.DemiTourShort:
                case CombatPreliminaryType.SetTo:

                    challengerDeMiTourRoll = GetRoll(challengerActor, demiTourSkill, AttributeType.Channel);
                    challengedDeMiTourRoll = GetRoll(challengedActor, demiTourSkill, AttributeType.Channel);

                    break;
            }

            int challengerInitiatveRoll = 0;
            int challengedInitiatveRoll = 0;

            long roundTime = Repository.Game.CombatSystem.CurrentRoundTime;

            // Demi-tour rolls are made on every call for these preliminaries but are counted only
            // at round time 1.
            if (roundTime == 1)
            {
                // Append demitour roll
                challengerInitiatveRoll += challengerDeMiTourRoll;
                challengedInitiatveRoll += challengedDeMiTourRoll;
            }

            switch (_combatDescription.Precedence)
            {
                case CombatPrecedenceType.Initiative:
                {
                    return GetInitiative(challengerActor, challengedActor, challengerInitiatveRoll, challengedInitiatveRoll, duelSkill);
                }
                case CombatPrecedenceType.InitiativeRounds:
                {
                    // Later rounds return the cached value. At round time 1, the code below rolls
                    // the duel skill once, stores the result in the field and returns it.
                    if (roundTime > 1)
                    {
                        return _defaultInititive;
                    }

                    challengerInitiatveRoll += GetRoll(challengerActor, duelSkill, AttributeType.Channel);
                    challengedInitiatveRoll += GetRoll(challengedActor, duelSkill, AttributeType.Channel);

                    _defaultInititive = Initiative.Challenged;

                    if (challengerInitiatveRoll > challengedInitiatveRoll)
                    {
                        _defaultInititive = Initiative.Challenger;
                    }

                    return _defaultInititive;
                }
                // The types ending in First fix who acts at round time 1 and fall back to rolled
                // initiative afterwards.
                case CombatPrecedenceType.InitiativeChallengedFirst:
                {
                    if (roundTime == 1)
                    {
                        return Initiative.Challenged;
                    }

                    return GetInitiative(challengerActor, challengedActor, challengerInitiatveRoll, challengedInitiatveRoll, duelSkill);
                }
                case CombatPrecedenceType.InitiativeChallengerFirst:
                {
                    if (roundTime == 1)
                    {
                        return Initiative.Challenger;
                    }

                    return GetInitiative(challengerActor, challengedActor, challengerInitiatveRoll, challengedInitiatveRoll, duelSkill);
                }
                // The Reply types yield the Cast variants; in ProcessRound, ChallengerCast acts as
                // the challenger and every other value as the challenged.
                case CombatPrecedenceType.ReplyInitiative:
                {
                    return GetReplyInitiative(challengerActor, challengedActor, challengerInitiatveRoll, challengedInitiatveRoll, duelSkill);
                }
                case CombatPrecedenceType.ReplyChallengerFirst:
                {
                    if (roundTime == 1)
                    {
                        return Initiative.ChallengerCast;
                    }

                    return GetReplyInitiative(challengerActor, challengedActor, challengerInitiatveRoll, challengedInitiatveRoll, duelSkill);
                }
                case CombatPrecedenceType.ReplyChallengedFirst:
                {
                    if (roundTime == 1)
                    {
                        return Initiative.ChallengedCast;
                    }

                    return GetReplyInitiative(challengerActor, challengedActor, challengerInitiatveRoll, challengedInitiatveRoll, duelSkill);
                }
            }

            // Reached only for a precedence type not listed above; ProcessRound then lets the
            // challenged side attack.
            return Initiative.Unknown;
        }

        /// <summary>
        /// Changes the range only when the rule allows movement and the prevent system blocks
        /// movement for neither combatant's actor. Otherwise the range stays and Failure is
        /// returned.
        /// </summary>
        public CombatStatus SetRange(Range range)
        {
            if (_combatDescription.CombatRule.AllowMovement &&
                !Repository.Game.PreventSystem.IsPrevented(_combatDescription.Challenger.Actor as Character, PreventSubject.Movement) &&
                !Repository.Game.PreventSystem.IsPrevented(_combatDescription.Challenged.Actor as Character, PreventSubject.Movement))
            {
                _range = range;

                return CombatStatus.Success;
            }

            return CombatStatus.Failure;
        }

        public CombatStatus ExpandRange(int value)
        {
            if (_combatDescription.CombatRule.AllowMovement &&
                !Repository.Game.PreventSystem.IsPrevented(_combatDescription.Challenger.Actor as Character, PreventSubject.Movement) &&
                !Repository.Game.PreventSystem.IsPrevented(_combatDescription.Challenged.Actor as Character, PreventSubject.Movement))
            {
                // Shifts by the given steps and clamps the result to 0–3 before converting. A
                // current value of 1 plus 5 gives 6, clamped to 3 and converted to Distant; 2
                // minus 4 gives -2, clamped to 0 and converted to Melee.
                int val = (int) _range + value;

                if (val < 0)
                {
                    val = 0;
                }
                else if (val > 3)
                {
                    val = 3;
                }

                _range = ConvertToRange(val);

                return CombatStatus.Success;
            }

            return CombatStatus.Failure;
        }

        /// <summary>
        /// Takes the absolute value first, so -2 maps to Far, and any value above 3 falls back to
        /// Distant; int.MinValue makes Math.Abs throw an OverflowException.
        /// </summary>
        public Range ConvertToRange(int rangeValue)
        {
            Range defaultRange = Range.Distant;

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

            return defaultRange;
        }

        /// <summary>
        /// The four palette methods share one pattern: CombatantNotFound when the character is not
        /// in this combat, PaletteNotFound when its combatant has no palette, and otherwise the
        /// change is applied and Success returned.
        /// </summary>
        public CombatStatus AddPhemeToPalette(Character target, Pheme pheme)
        {
            Combatant combatant = _combatDescription.GetCombatant(target);

            if (combatant == null)
            {
                return CombatStatus.CombatantNotFound;
            }

            Palette palette = combatant.Palette;

            if (palette == null)
            {
                return CombatStatus.PaletteNotFound;
            }

            palette.AddPheme(pheme);

            return CombatStatus.Success;
        }

        public CombatStatus AddPhemesToPalette(Character target, List<Pheme> phemes)
        {
            Combatant combatant = _combatDescription.GetCombatant(target);

            if (combatant == null)
            {
                return CombatStatus.CombatantNotFound;
            }

            Palette palette = combatant.Palette;

            if (palette == null)
            {
                return CombatStatus.PaletteNotFound;
            }

            // Phemes are added one at a time in list order; an empty list still returns Success.
            foreach (Pheme pheme in phemes)
            {
                palette.AddPheme(pheme);
            }

            return CombatStatus.Success;
        }

        public CombatStatus RemovePhemeFromPalette(Character target, Pheme pheme)
        {
            Combatant combatant = _combatDescription.GetCombatant(target);

            if (combatant == null)
            {
                return CombatStatus.CombatantNotFound;
            }

            Palette palette = combatant.Palette;

            if (palette == null)
            {
                return CombatStatus.PaletteNotFound;
            }

            palette.RemovePheme(pheme);

            return CombatStatus.Success;
        }

        public CombatStatus RemovePhemesFromPalette(Character target, List<Pheme> phemes)
        {
            Combatant combatant = _combatDescription.GetCombatant(target);

            if (combatant == null)
            {
                return CombatStatus.CombatantNotFound;
            }

            Palette palette = combatant.Palette;

            if (palette == null)
            {
                return CombatStatus.PaletteNotFound;
            }

            // Phemes are removed in list order; what happens for a pheme not in the palette is up
            // to RemovePheme.
            foreach (Pheme pheme in phemes)
            {
                palette.RemovePheme(pheme);
            }

            return CombatStatus.Success;
        }

        /// <summary>
        /// Determines whether is exit.
        /// </summary>
        /// <returns></returns>
        public bool IsExit()
        {
            // Applies the combat's exit rule to both sides, challenger first, and records the
            // winner when it returns true. It never sets the ended flag itself; ProcessRound does
            // that. Exit types not handled below return false and leave the winner untouched.
            bool isExit = false;

            switch (_combatDescription.Exit)
            {
                // The combat is over at the first sign of blood, the state of avoir la peau intacte. 
                case CombatExitType.FirstBlood:
                    {
                        // Is First Blood applicable ?
                        isExit = Challenger.FirstBlood;

                        // If both sides show first blood at once, the challenger's is seen first,
                        // so the challenged side wins.
                        if (isExit)
                        {
                            _winner = Challenged;
                        }
                        else if (Challenged.FirstBlood)
                        {
                            _winner = Challenger;
                            isExit = true;
                        }

                        break;
                    }

                // The combat is over at the first sign of lowered vilatilty, the state of avoir le courage deja disparu. 
                case CombatExitType.Quietus:
                    {
                        // Is Quietus applicable ?
                        isExit = Challenger.Quietus;

                        if (isExit)
                        {
                            _winner = Challenged;

                            // Check status from both sides
                            if (Challenged.Vitality < Challenger.Vitality)
                            {
                                // When the challenger reaches quietus, the side with more vitality
                                // wins, and equal vitality goes to the challenged side. For
                                // example, challenger 4 against challenged 3 makes the challenger
                                // the winner.
                                _winner = Challenger;
                            }
                        }
                        else if (Challenged.Quietus)
                        {
                            _winner = Challenger;
                            isExit = true;
                        }

                        break;
                    }

                // In this case, the giving up of a combatant occurs once he is cut down to his ultimate health level, at the state of Blessé. 
                case CombatExitType.Wound:
                    {
                        // Is Wound applicable ?
                        isExit = Challenger.Wound;

                        if (isExit)
                        {
                            _winner = Challenged;

                            // Check status from both sides
                            if (Challenged.Vitality < Challenger.Vitality)
                            {
                                // Same vitality tie-break as quietus: with challenger 2 and
                                // challenged 5, the challenged side keeps the win.
                                _winner = Challenger;
                            }
                        }
                        else if (Challenged.Wound)
                        {
                            _winner = Challenger;
                            isExit = true;
                        }

                        break;
                    }
            }

            return isExit;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Updates the systems.
        /// </summary>
        private void UpdateSystems()
        {
            // Runs after every completed round and from End, updating the nine game systems in
            // this fixed order.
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
        /// Rolls the die.
        /// </summary>
        /// <param name="actor">The actor.</param>
        /// <param name="skill">The skill.</param>
        /// <param name="attribute">The atrribute.</param>
        /// <returns></returns>
        private int GetRoll(AttributedActor actor, Skill skill, AttributeType attribute)
        {
            // Every initiative and circle roll in this class is the roll system's power for the
            // given actor, skill and attribute.
            return Repository.Game.RollSystem.Power(actor, skill, attribute);
        }


        /// <summary>
        /// A Cast-type item gets a new CombatCondition stored in the root database, with Ticks set
        /// to the item's duration and started at the current timer's time. Every other item gets a
        /// DurationCondition bound to the general timer.
        /// </summary>
        private ExistenceCondition GetActionCondition(CombatSchedulerItem action)
        {
            int duration = action.Duration;

            if (action.DurationType == DurationType.Cast)
            {
                CombatCondition condition = Repository.Game.RootDB.CreateAndSaveObject<CombatCondition>();

                condition.Ticks = duration;

                condition.Initialize(Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime);

                return condition;
            }

            // The condition is created with the current timer's time but is then bound to the
            // general timer and initialized with that timer's time.
            DurationCondition durationCondition = DurationCondition.Create(duration, Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime);

            durationCondition.Timer = Repository.Game.DateAndTimeSystem.GeneralTimer;

            durationCondition.Initialize(Repository.Game.DateAndTimeSystem.GeneralTimer.CurrentTime);

            return durationCondition;
        }

        /// <summary>
        /// A tie leaves the challenged side first, here as ChallengedCast.
        /// </summary>
        private Initiative GetReplyInitiative(AttributedActor challengerActor, AttributedActor challengedActor, int challengerRoll, int challengedRoll, Skill duelSkill)
        {
            Initiative initiative = GetInitiative(challengerActor, challengedActor, challengerRoll, challengedRoll, duelSkill);

            if (initiative == Initiative.Challenger)
            {
                return Initiative.ChallengerCast;
            }

            return Initiative.ChallengedCast;
        }

        private Initiative GetInitiative(AttributedActor challengerActor, AttributedActor challengedActor, int challengerRoll, int challengedRoll, Skill duelSkill)
        {
            // Adds a fresh duel-skill roll on the Channel attribute to any demi-tour amount
            // already passed in; only a strictly higher challenger total wins.
            challengerRoll += GetRoll(challengerActor, duelSkill, AttributeType.Channel);
            challengedRoll += GetRoll(challengedActor, duelSkill, AttributeType.Channel);

            if (challengerRoll > challengedRoll)
            {
                return Initiative.Challenger;
            }

            return Initiative.Challenged;
        }

        #endregion

        /// <summary>
        /// Empty; calling Completed does not change the engine's state.
        /// </summary>
        public void Completed() {
        }
    }
}

#endregion
