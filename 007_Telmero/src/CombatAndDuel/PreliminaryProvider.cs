/*
 * Keeps one shared CombatRule for each of the seven preliminary types and hands it out by type.
 */
using System;
using System.Collections.Generic;

namespace Telmero.CombatAndDuel
{
    [Serializable]
    public static class PreliminaryProvider
    {
        private static Dictionary<CombatPreliminaryType, CombatRule> _rules;

        /// <summary>
        /// Runs once before the class is first used, so the dictionary is complete before any
        /// lookup.
        /// </summary>
        static PreliminaryProvider()
        {
            _rules = new Dictionary<CombatPreliminaryType, CombatRule>();

            _rules.Add(CombatPreliminaryType.AuMouchoir, new CombatRule(CombatPreliminaryType.AuMouchoir));
            _rules.Add(CombatPreliminaryType.DemiTourShort, new CombatRule(CombatPreliminaryType.DemiTourShort));
            _rules.Add(CombatPreliminaryType.DemiTourLong, new CombatRule(CombatPreliminaryType.DemiTourLong));
            _rules.Add(CombatPreliminaryType.SaluteShort, new CombatRule(CombatPreliminaryType.SaluteShort));
            _rules.Add(CombatPreliminaryType.SaluteStandard, new CombatRule(CombatPreliminaryType.SaluteStandard));
            _rules.Add(CombatPreliminaryType.SetTo, new CombatRule(CombatPreliminaryType.SetTo));
            _rules.Add(CombatPreliminaryType.ChanceEncounter, new CombatRule(CombatPreliminaryType.ChanceEncounter));
        }

        public static CombatRule GetPreliminaryRule(CombatPreliminaryType type)
        {
            // Every caller asking for the same type gets the same instance. A type without an
            // entry makes the dictionary indexer throw KeyNotFoundException.
            return _rules[type];
        }
    }
}
