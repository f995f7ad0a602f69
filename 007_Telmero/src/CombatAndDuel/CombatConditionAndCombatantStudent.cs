/*
 * A duration condition tied to combat, and the combatant type that represents a student in a
 * fight. The condition fails whenever the combat system is not in combat and otherwise uses the
 * base duration check. A student combatant creates its familiar combatant up front when the
 * student has a familiar, builds its combat AI lazily, and derives its aggression and courage
 * chances from the student's traits.
 */
using System;
using Telmero.DateAndTime;
using Telmero.AI;
using ContentModel;
using Telmero.Statistic;
using Telmero.Storage;


namespace Telmero.CombatAndDuel
{
    [Serializable]
    public class CombatCondition : DurationCondition
    {

        /// <summary>
        /// The combat state is checked first, so a condition whose duration is still running stops
        /// holding as soon as combat ends.
        /// </summary>
        public override bool Check()
        {
            if (!Repository.Game.CombatSystem.IsCombat)
            {
                return false;
            }
            return base.Check();
        }
        /// <summary>
        /// Ignores the time pointer and always asks to be checked, so the combat-state test runs on
        /// every check pass rather than only at duration boundaries.
        /// </summary>
        public override bool NeedCheck(Telmero.DateAndTime.TimeBasePointer checkHour)
        {
            return true;
        }
    }

    [Serializable]
    public class CombatantStudent : CombatantAI
    {
        AI.AICombatStudent _ai;
        CombatantFamiliar _familiar;
        public CombatantStudent(Student student, CombatDescription combatDescription)
            : base(student, combatDescription)
        {
            // The familiar combatant is created once, here. A familiar assigned to the student
            // after construction is not picked up.
            if (student.Familiar != null)
                _familiar = new CombatantFamiliar(student.Familiar, combatDescription, this);
        }

        public override AI.AICombat AI
        {
            get
            {
                // Created on first access and then reused, so one combatant keeps one AI instance.
                if (_ai == null)
                    _ai = new AICombatStudent(this);

                return _ai;
            }
        }

        public CombatantFamiliar CombatantFamiliar
        {
            get
            {
                return _familiar;
            }
        }

        public Student Student
        {
            get { return _actor as Student; }
        }

        public override int AggresiveChance
        {
            // Base of 65 plus the student's Prosecution, so a Prosecution of 10 gives 75. The cast
            // assumes the actor is a Student.
            get { return 65 + ((Student)_actor).Prosecution; }
        }

        public override int CourageChance
        {
            get 
            {
                // Unlike AggresiveChance, a non-Student actor gives 0 here instead of failing the
                // cast.
                if (_actor is Student)
                    return ((Student)_actor).Courage;
                return 0;
            }
        }

        public override ContentModel.Familiar GetFamiliar()
        {
            // Uses the familiar combatant's actor when one exists. Otherwise it falls back to the
            // base lookup.
            if (_familiar != null)
                return _familiar.Actor as ContentModel.Familiar;
            return base.GetFamiliar();
        }
    }
}
