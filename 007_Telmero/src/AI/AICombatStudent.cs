/*
 * Chooses combat actions for a student combatant run by the AI. Candidate options come from the
 * student's character system adapter, and AddSpecialActions puts the duel's Pace, Salute or Escape
 * entries into that list. GetMandatoryAction answers whatever the front of the DuelCycle asks for.
 * Otherwise GetAIAction ranks the actions: each starts from the student's stored confidence, loses
 * points for missing phemes and for a weaker skill, and the first choice with acceptable success
 * odds is taken.
 */
using System;
using System.Collections.Generic;
using Telmero.CombatAndDuel;
using Telmero.DateAndTime;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.AI
{
    using Roll = ContentModel.Roll;
    [Serializable]
    public class AICombatStudent : AICombat
    {
        public CombatantStudent CombatantStudent { get { return _combatant as CombatantStudent; } }

        public AICombatStudent( CombatantStudent student )
            : base( student )
        {
        }

        protected override List<PersistEntity> GetAIOptions()
        {
            return Repository.Game.CharacterSystem.GetCharacterSystemAdapter( CombatantStudent.Student ).GetAIOptions();
        }

        protected override ActionEx GetAIAction( List<PrerequisiteWrapperBase> actions )
        {
            ActionEntityBase action = GetValidAIOption( actions );
            PrerequisiteWrapperBase aiOption = ResolveAIOption( AIHelper.GetAIOptionUsingAction( actions, action ) );
            return CombatAIHelper.GetActionEx( _combatant.Actor, aiOption );
        }

        protected override Decimal GetRemainedPoint( CombatRound round )
        {
            return round.GetRemainedPoint();
        }

        protected override ActionEx GetMandatoryAction( List<PrerequisiteWrapperBase> actions )
        {
            if ( _combatant.DuelCycle.Count == 0 )
                return null;

            // Only the front of the duel cycle counts; if no action matches it, or it is neither
            // Pace nor Salute, the method returns null.
            CombatSpecialActionType priority = _combatant.DuelCycle[ 0 ];
            foreach ( PrerequisiteWrapperBase action in actions )
            {
                if ( priority == CombatSpecialActionType.Pace )
                {
                    if ( action.ActionEntity != Repository.Game.ActionSystem.SpecialDuelPace )
                        continue;

                    return CombatAIHelper.GetActionEx( _combatant.Actor, action );
                }
                else if ( priority == CombatSpecialActionType.Salute )
                {
                    if ( action.ActionEntity != Repository.Game.ActionSystem.SpecialDuelSalute )
                        continue;

                    return CombatAIHelper.GetActionEx( _combatant.Actor, action );
                }
            }

            return null;
        }

        /// <summary>
        /// Pace or Salute is offered only while a duel is running, its cycle has entries and the
        /// circle is intact, and the choice follows the cycle's front entry.
        /// </summary>
        protected override void AddSpecialActions( List<PersistEntity> actions )
        {
            /** Add fixed action: Pace, Salute and Escape when broke the duelling circle */
            if ( _combatant.CombatDescription.Duel != null && _combatant.DuelCycle != null &&
                 _combatant.DuelCycle.Count > 0 && !_combatant.IsBrokenDuelingCircle )
            {
                if ( _combatant.DuelCycle[ 0 ] == CombatSpecialActionType.Pace )
                    actions.Add( Repository.Game.ActionSystem.SpecialDuelPace );
                else if ( _combatant.DuelCycle[ 0 ] == CombatSpecialActionType.Salute )
                    actions.Add( Repository.Game.ActionSystem.SpecialDuelSalute );
            }
            // Escape is offered only after the dueling circle is broken and the current combat is
            // at Distant range.
            if ( _combatant.IsBrokenDuelingCircle && Repository.Game.CombatSystem.CurrentCombat.Range == Range.Distant )
                actions.Add( Repository.Game.ActionSystem.SpecialDuelEscape );
        }

        private ActionEntityBase GetValidAIOption( List<PrerequisiteWrapperBase> actions )
        {
            /** Get preference from history of option */
            List<PreferenceOption> validOptions = new List<PreferenceOption>();
            // One best school is picked at random, so the skill level used as the reference can
            // change between calls when several schools tie.
            IList<Skill> bestSkills = Repository.Game.SkillSystem.GetBestSchools( _combatant.Actor );
            int actorBestSkill = Repository.Game.SkillSystem.GetActorSkillLevel( _combatant.Actor, RootDB.GetRandomObject( bestSkills ) as Skill );
            foreach ( PrerequisiteWrapperBase action in actions )
            {
                // Actions with no stored AI state for this student are skipped and never ranked;
                // if none have a state, the method returns null.
                AIOptionState state = Repository.Game.AISystem.GetAIStateBag( CombatantStudent.Student ).GetAIOptionState( action.ActionEntity );
                if ( state != null )
                {
                    // The starting preference works out to the stored confidence, so a confidence
                    // of 7 gives 10 - (10 - 7) = 7 before the maluses are subtracted.
                    PreferenceOption option = new PreferenceOption( action, 10 - (10 - state.Confidence ));
                    if ( action is SpellEx )
                        option.PreferenceValue -= GetRequiredPhemesMalus( (SpellEx)action );
                    if( action.Rolls.Count > 0 )
                        option.PreferenceValue -= GetSkillPreferenceMalus( action, actorBestSkill );
                    validOptions.Add( option );
                }
            }

            if ( validOptions.Count == 0 )
                return null;

            return GetPreferencedOption( validOptions ).ActionEntity;
        }

        private int GetSkillPreferenceMalus( PrerequisiteWrapperBase action, int bestSkillLevel )
        {
            int malus = 0;
            if ( action.Rolls.Count == 0 )
                return malus;

            // The malus is the gap between the reference skill and the skill behind an Attack or
            // Defence roll. With a best level of 8 and an action skill of 5 it costs 3, and a
            // higher action skill gives a negative malus that raises preference.
            Roll roll = action.ActionEntity.Rolls[ 0 ].Roll;
            if( roll.RollType == RollType.Attack || roll.RollType == RollType.Defence )
            {
                Skill actionSkill = ( (RollContext)roll.Initiator ).Skill;
                int actorSkillLevel = Repository.Game.SkillSystem.GetActorSkillLevel( _combatant.Actor, actionSkill );
                malus = bestSkillLevel - actorSkillLevel;
            }

            return malus;
        }

        private int GetRequiredPhemesMalus( SpellEx spellEx )
        {
            int malus = 0;
            // Works on a copy, so consuming phemes here leaves the combatant's palette untouched.
            // Each required pheme uses up one palette entry, so a spell needing A, A, B against a
            // palette of A, B gets a malus of 1.
            List<Pheme> actorPhemes = new List<Pheme>( _combatant.Palette.Phemes );
            foreach ( Pheme pheme in spellEx.Spell.Phemes )
            {
                if ( actorPhemes.Contains( pheme ) )
                    actorPhemes.Remove( pheme );
                else
                    malus++;
            }

            return malus;
        }

        private PrerequisiteWrapperBase GetPreferencedOption( List<PreferenceOption> options )
        {
            options = AIHelper.CalculatePreference( options, CombatantStudent.Student );
            if ( options.Count > 0 )
            {
                int i = 0;
                // Options are checked in the order AIHelper returns them and the first with
                // acceptable odds wins; if every one is improbable, a random option is chosen
                // instead.
                while ( i < options.Count && IsImprobableOdds( options[ i ].Option ) )
                    i++;
                if ( i < options.Count )
                    return options[ i ].Option;
                else
                    return options[ RandomGenerator.Next( options.Count ) ].Option;
            }

            return null;
        }

        private bool IsImprobableOdds( PrerequisiteWrapperBase option )
        {
            // More courage lowers the bar: with CourageChance 10 the threshold is 15, so a chance
            // of 15 counts as improbable and 16 does not.
            return Repository.Game.RollSystem.GetProbabilitySuccessChance( _combatant.Actor, option.ActionEntity ) <= 25 - _combatant.CourageChance;
        }
    }
}
