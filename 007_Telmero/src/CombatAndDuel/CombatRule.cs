using System;

using Telmero.AI;

namespace Telmero.CombatAndDuel
{
    /**
     *  Класс, представляющий описание боевых правил.
     *  Каждая предварительная процедура - это боевые правила представленные объектом этого класса.
     *  
     *  0) иметь вид предварительной процедуры (enum CombatPreliminaryType)
     *  1) предусматривает дистанцию (enum Range)
     *  2) список действий и их последовательность в процессе
     *  3) возможность (разрешение) на движение по арене дуэли в процессе
     */

    [Serializable]
    public class CombatRule
    {
        /// <summary>
        /// The rule is fixed at construction: Prepare runs once from the constructor and there are
        /// no setters, so a rule's type, range, cycle and movement flag never change afterwards.
        /// </summary>
        CombatPreliminaryType _type;
        Range _defaultRange;
        CombatSpecialActionType[] _duelCycle;
        /// <summary>
        /// Movement defaults to allowed; only AuMouchoir turns it off in Prepare.
        /// </summary>
        bool _allowMovement = true;

        /// <summary>
        /// Any CombatPreliminaryType is accepted, including None. Values without a case in
        /// Prepare keep the field defaults: Melee range, a null cycle and movement allowed.
        /// </summary>
        public CombatRule(CombatPreliminaryType type)
        {
            _type = type;
            Prepare();
        }

        public CombatPreliminaryType Type { get { return _type; } }

        public Range DefaultRange { get { return _defaultRange; } }

        /// <summary>
        /// This is the rule's own array, so writes by a caller change this rule. It is null for
        /// AuMouchoir, SetTo, ChanceEncounter and Undefined, so callers must handle null as well as
        /// a populated array.
        /// </summary>
        public CombatSpecialActionType[] DuelCycle { get { return _duelCycle; } }

        public bool AllowMovement { get { return _allowMovement; } }

        /// <summary>
        /// Array order is the order the special actions are performed. For example, SaluteStandard
        /// does three Paces and then one Salute.
        /// </summary>
        void Prepare()
        {
            switch (_type)
            {
                // Melee with no cycle and no movement matches the features listed in this member's
                // summary.
                case CombatPreliminaryType.AuMouchoir:
                    _defaultRange = Range.Melee;
                    _allowMovement = false;
                    break;
                case CombatPreliminaryType.DemiTourShort:
                    _defaultRange = Range.Melee;
                    _duelCycle = new CombatSpecialActionType[] { CombatSpecialActionType.Pace };
                    break;
                case CombatPreliminaryType.DemiTourLong:
                    _defaultRange = Range.Melee;
                    _duelCycle = new CombatSpecialActionType[]
                    {
                        CombatSpecialActionType.Pace,
                        CombatSpecialActionType.Pace,
                        CombatSpecialActionType.Pace
                    };
                    break;
                case CombatPreliminaryType.SaluteShort:
                    _defaultRange = Range.Melee;
                    _duelCycle = new CombatSpecialActionType[]
                    {
                        CombatSpecialActionType.Pace,
                        CombatSpecialActionType.Salute
                    };
                    break;
                case CombatPreliminaryType.SaluteStandard:
                    _defaultRange = Range.Melee;
                    _duelCycle = new CombatSpecialActionType[]
                    {
                        CombatSpecialActionType.Pace,
                        CombatSpecialActionType.Pace,
                        CombatSpecialActionType.Pace,
                        CombatSpecialActionType.Salute
                    };
                    break;
                case CombatPreliminaryType.SetTo:
                    _defaultRange = Range.Melee;
                    break;
                // ChanceEncounter is the only kind that starts at Near rather than Melee.
                case CombatPreliminaryType.ChanceEncounter:
                    _defaultRange = Range.Near;
                    break;
            }
        }
    }
}
