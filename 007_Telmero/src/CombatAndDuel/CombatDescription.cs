/*
 * Builds the description of a fight between two sides from one of three sources: a scheduled duel,
 * a combat effect being executed, or a character meeting a monster. Each public Create calls a
 * private builder that wraps both sides as combatants holding this description, then attaches the
 * combat rule picked by the duel type's preliminary. Only the duel path computes the dueling
 * circle power and leaves the circle intact; the other paths mark it broken on both sides. The
 * duel and effect builders return null when a side is missing or both sides are the same actor,
 * and Create passes that null on.
 */
using System;
using System.Collections.Generic;

using ContentModel;

using Telmero.Resolving;
using Telmero.Storage;
using Telmero.Wrappers;

namespace Telmero.CombatAndDuel
{
    [Serializable]
    public class CombatDescription
    {
        /// <summary>
        /// Both combatant wrappers are assigned only inside the builders and each holds a reference
        /// back to this description.
        /// </summary>
        private Combatant _challenger;
        private Combatant _challenged;

        private CombatRule _combatRule;

        /// <summary>
        /// Read only when no duel is attached, because DuelType prefers the attached duel's own
        /// type.
        /// </summary>
        private DuelType _duelType;
        /// <summary>
        /// Stays 0 unless the description was built from a duel.
        /// </summary>
        private int _duelingCirclePower;

        /// <summary>
        /// Null for effect-driven and monster fights; whether it is set decides which type DuelType
        /// returns.
        /// </summary>
        private Duel _duel;

        #region Factories
        /// <summary>
        /// Stores no duel type, since DuelType reads it from the attached duel. When the rule has a
        /// duel cycle, it is appended to each side's cycle, so both combatants get the same
        /// entries.
        /// </summary>
        public static CombatDescription Create(Duel duel)
        {
            CombatDescription combatDescription = CreateCombatDescription(duel);
            if (combatDescription != null)
            {
                combatDescription.CombatRule = PreliminaryProvider.GetPreliminaryRule(duel.DuelType.Preliminary);
                if (combatDescription.CombatRule.DuelCycle != null)
                {
                    combatDescription.Challenger.DuelCycle.AddRange(combatDescription.CombatRule.DuelCycle);
                    combatDescription.Challenged.DuelCycle.AddRange(combatDescription.CombatRule.DuelCycle);
                }
            }
            return combatDescription;
        }

        /// <summary>
        /// Returns null when the effect is not a combat effect, its target is not a selected pair,
        /// or the pair cannot form two distinct combatants; no duel cycle is copied on this path.
        /// </summary>
        public static CombatDescription Create(ExecutionContext combatContext, DuelType duelType)
        {
            CombatDescription combatDescription = CreateCombatDescription(combatContext);
            if (combatDescription != null)
            {
                combatDescription.DuelType = duelType;
                combatDescription.CombatRule = PreliminaryProvider.GetPreliminaryRule(duelType.Preliminary);
            }
            return combatDescription;
        }

        /// <summary>
        /// Unlike the duel factory, this path copies no duel cycle to the combatants.
        /// </summary>
        public static CombatDescription Create(Character character, Monster monster, DuelType duelType)
        {
            CombatDescription combatDescription = CreateCombatDescription(character, monster);
            if (combatDescription != null)
            {
                combatDescription.DuelType = duelType;
                combatDescription.CombatRule = PreliminaryProvider.GetPreliminaryRule(duelType.Preliminary);
            }
            return combatDescription;
        }
        #endregion
        #region Properties
        public DuelType DuelType
        {
            get
            {
                if (_duel != null)
                    return _duel.DuelType;
                else
                    return _duelType;
            }
            set
            {
                _duelType = value;
            }
        }

        /// <summary>
        /// This property and the three below read from DuelType, so they need either an attached
        /// duel or a duel type set through a factory.
        /// </summary>
        public CombatPreliminaryType Preliminary
        {
            get
            {
                return DuelType.Preliminary;
            }
        }

        public CombatPrecedenceType Precedence
        {
            get
            {
                return DuelType.Precedence;
            }
        }

        public CombatConditionType Condition
        {
            get
            {
                return DuelType.Condition;
            }
        }

        public CombatExitType Exit
        {
            get
            {
                return DuelType.Exit;
            }
        }

        /// <summary>
        /// Вызывающий
        /// </summary>
        public Combatant Challenger
        {
            get
            {
                return _challenger;
            }
        }

        /// <summary>
        /// Вызванный
        /// </summary>
        public Combatant Challenged
        {
            get { return _challenged; }
        }

        public CombatRule CombatRule
        {
            get
            {
                return _combatRule;
            }
            set
            {
                _combatRule = value;
            }
        }

        public Duel Duel
        {
            get
            {
                return _duel;
            }
        }

        public int DuelingCirclePower
        {
            get
            {
                return _duelingCirclePower;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Maps an actor back to its wrapper by comparing it with each side's Actor using ==; the
        /// challenger is checked first, and an actor on neither side yields null.
        /// </summary>
        public Combatant GetCombatant(AttributedActor actor)
        {
            if (_challenger.Actor == actor)
            {
                return _challenger;
            }
            else if (_challenged.Actor == actor)
            {
                return _challenged;
            }
            else
            {
                return null;
            }
        }
        #endregion
        #region Helpers
        /// <summary>
        /// Monster encounters get no duel and no same-actor check, and both sides are marked as
        /// outside a dueling circle.
        /// </summary>
        private static CombatDescription CreateCombatDescription(Character character, Monster monster)
        {
            CombatDescription combatDescription = new CombatDescription();

            combatDescription._challenger = CombatantProvider.CreateCombatant(character, combatDescription);
            combatDescription._challenged = CombatantProvider.CreateCombatant(monster, combatDescription);
            combatDescription._duel = null;

            combatDescription._challenger.IsBrokenDuelingCircle = true;
            combatDescription._challenged.IsBrokenDuelingCircle = true;

            return combatDescription;
        }

        private static CombatDescription CreateCombatDescription(ExecutionContext combatContext)
        {
            CombatDescription combatDescription = new CombatDescription();
            // Explicit cast, so a compiled context of any other type throws InvalidCastException
            // instead of yielding null.
            var effectEx = (EffectEx) combatContext.CompiledContext;
            if (effectEx.Effect.EffectType != EffectType.Combat)
            {
                return null;
            }

            // Only a selection relation target names two entities; any other target kind cannot
            // describe a fight and yields null.
            if (effectEx.ResolvingInfo.Target is SelectionRelationItemResolveInfo)
            {
                var vrProcInfo = (SelectionRelationItemResolveInfo)
                    effectEx.ResolvingInfo.Target;

                // An entity that is not an AttributedActor reaches the provider as null through
                // the as cast.
                combatDescription._challenger = CombatantProvider.CreateCombatant(vrProcInfo.Entity as AttributedActor, combatDescription);
                combatDescription._challenged = CombatantProvider.CreateCombatant(vrProcInfo.SecondEntity as AttributedActor, combatDescription);
                combatDescription._duel = null;

                // Rejects a missing side and an actor set against itself.
                if (combatDescription._challenger == null || combatDescription._challenged == null ||
                    combatDescription._challenger.Actor == combatDescription._challenged.Actor)
                {
                    return null;
                }

                combatDescription._challenger.IsBrokenDuelingCircle = true;
                combatDescription._challenged.IsBrokenDuelingCircle = true;
            }
            else
            {
                return null;
            }
            return combatDescription;
        }

        private static CombatDescription CreateCombatDescription(Duel duel)
        {
            CombatDescription combatDescription = new CombatDescription();

            combatDescription._challenger = CombatantProvider.CreateCombatant(duel.Challenger, combatDescription);
            combatDescription._challenged = CombatantProvider.CreateCombatant(duel.Challenged, combatDescription);
            combatDescription._duel = duel;

            if (combatDescription._challenger == null || combatDescription._challenged == null ||
                combatDescription._challenger.Actor == combatDescription._challenged.Actor)
            {
                return null;
            }

            // Circle power is computed only on this path, from the attendance flags carried by the
            // duel.
            combatDescription.CalculateDuelCirclePower();

            // Duels start with an intact circle, unlike the effect and monster paths.
            combatDescription._challenger.IsBrokenDuelingCircle = false;
            combatDescription._challenged.IsBrokenDuelingCircle = false;

            return combatDescription;
        }

        /// <summary>
        /// Sums the duel skill power of each party present, plus one for each present principal
        /// that has a familiar. Seconds add only their skill power and never a familiar point.
        /// Example: the challenger attends at power 3 with a familiar, the challenger's second
        /// attends at power 2, the challenged stays away, and the challenged's second attends at
        /// power 1, giving 3 + 1 + 2 + 1 = 7.
        /// </summary>
        private void CalculateDuelCirclePower()
        {
            // Reset first because the duel branch adds into the field term by term.
            _duelingCirclePower = 0;
            if (_duel == null)
            {
                // With no duel, both principals count as present and seconds are not counted.
                _duelingCirclePower =
                    DuelSkillPower(_challenger.Actor, ContentModel.AttributeType.Unknown) +
                    DuelSkillPower(_challenged.Actor, ContentModel.AttributeType.Unknown) + 
                    (_challenger.GetFamiliar() == null ? 0 : 1) + 
                    (_challenged.GetFamiliar() == null ? 0 : 1);
            }
            else
            {
                if (_duel.ChallengerAttendance)
                {
                    _duelingCirclePower = _duelingCirclePower + 
                        DuelSkillPower(_challenger.Actor, ContentModel.AttributeType.Unknown) +
                        (_challenger.GetFamiliar() == null ? 0 : 1);
                }
                if (_duel.ChallengerSecondAttendance)
                {
                    _duelingCirclePower =
                        _duelingCirclePower +
                        DuelSkillPower(_duel.ChallengerSecond, ContentModel.AttributeType.Unknown);
                }

                if (_duel.ChallengedAttendance)
                {
                    _duelingCirclePower = _duelingCirclePower + 
                        DuelSkillPower(_challenged.Actor, ContentModel.AttributeType.Unknown) +
                        (_challenged.GetFamiliar() == null ? 0 : 1);
                }
                if (_duel.ChallengedSecondAttendance)
                {
                    _duelingCirclePower = 
                        _duelingCirclePower + 
                        DuelSkillPower(_duel.ChallengedSecond, ContentModel.AttributeType.Unknown);
                }
            }
        }

        /// <summary>
        /// Asks the game's roll system for the actor's power in the combat system's duel skill;
        /// every caller here passes AttributeType.Unknown.
        /// </summary>
        private int DuelSkillPower(PersistEntity initiator, ContentModel.AttributeType attribute)
        {
            return Repository.Game.RollSystem.Power(initiator, Repository.Game.CombatSystem.DuelSkill, attribute);
        }
        #endregion
    }
}
