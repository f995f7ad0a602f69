/*
 * Classifies string tokens as effect, attribute or statistic names and converts them to the
 * matching enum values. The Is… predicates test for an exact, case-sensitive match against fixed
 * name lists. The Get…Type methods parse with Enum.Parse, so a caller should test a token before
 * converting it. GetStatisticKey chains these checks: attribute names go through GetAttributeType
 * to StatisticKeyHelper, duel type and duel hour names each collapse to one key, and the remaining
 * display names are mapped one by one. Anything else becomes Unknown, and the class keeps no
 * state.
 */
using System;
using System.Linq;
using Telmero.Statistic;
using ContentModel;

namespace Telmero.Resolving
{
    [Serializable]
    public static class TerminalNodeHelper
    {
        /// <summary>
        /// Null and empty input return false before the split; otherwise the whole text must equal
        /// one token, so "Damage" is true while "damage" or "Dam" are false.
        /// </summary>
        public static bool IsEffectTerminalNode(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            // Holds the effect names and, after Transform, a trailing group from Area to
            // Spellcloak that counts the same way; a new effect token needs only appending here
            // with a semicolon separator.
            string nodeTypes =
                "Absorb;Add;Artifice;Astrology;Combat;Control;Compete;Damage;" +
                "Deflect;Delay;Dispel;Display;Duel;Enchant;End;Equip;Evaluate;" +
                "Expand;Explore;Favor;Gambit;Give;Increase;Inform;Initiate;Music;" +
                "Prevent;Purchase;Reference;Remove;Reprimand;ReRoll;Rimbal;Rumor;" +
                "Substitution;Set;Transfer;Transform;" +
                "Area;Demesne;Maximize;Minimize;Obscurity;Penetrate;Replicate;Spellcloak";

            return nodeTypes.Split(';').Where(p => p == text).Count() > 0;
        }

        /// <summary>
        /// Enum.Parse is case-sensitive here and throws ArgumentException for a name that is not an
        /// EffectType member, so test with IsEffectTerminalNode first; a numeric string such as "3"
        /// parses to the value 3.
        /// </summary>
        public static EffectType GetEffectType(string text)
        {
            return (EffectType)Enum.Parse(typeof(EffectType), text);
        }

        /// <summary>
        /// Uses the same exact-token rule as IsEffectTerminalNode, against the seven attribute
        /// names.
        /// </summary>
        public static bool IsAttributeTerminalNode(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            string attributeTypes =
                "Fitness;Finesse;Charm;Strength;Intelligence;Insight;Luck";

            // Split gives whole tokens, so fragments such as "Fit", "Luck;Ch"
            // or ";" return false.
            return attributeTypes.Split(';').Contains(text);
        }

        /// <summary>
        /// Parses case-sensitively like GetEffectType and throws for a name outside AttributeType;
        /// GetStatisticKey calls it only after IsAttributeTerminalNode accepts the text.
        /// </summary>
        public static AttributeType GetAttributeType(string text)
        {
            return (AttributeType)Enum.Parse(typeof(AttributeType), text);
        }

        /// <summary>
        /// The checks run in a fixed order: attribute names, then duel combat types, then duel
        /// hours, then the display-name switch, and the first match wins. Text that matches none of
        /// them, including null or empty, yields StatisticKey.Unknown.
        /// </summary>
        public static StatisticKey GetStatisticKey(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return StatisticKey.Unknown;
            }

            if (IsAttributeTerminalNode(text))
            {
                // Only a full attribute name passes IsAttributeTerminalNode and reaches this
                // call.
                return StatisticKeyHelper.GetAttributeStatisticKey(
                    GetAttributeType(text));
            }
            else if (IsDuelType(text))
            {
                // Every duel combat type name, e.g. "FirstBlood" or "SaluteShort", maps to the one
                // DuelCombatType key, so the result does not carry the specific type.
                return StatisticKey.DuelCombatType;
            }
            else if (IsDuelHour(text))
            {
                // Likewise every duel hour name, e.g. "DuelPhaseMorning", collapses to DuelHour.
                return StatisticKey.DuelHour;
            }

            // The default branch leaves this untouched, so unmatched text returns Unknown.
            StatisticKey result = StatisticKey.Unknown;
            // Cases are space-separated display names compared exactly, so "Skill", "Skill Level"
            // and "Skill Level Maximum" are distinct. Several names map to keys with other names,
            // e.g. "Merit" to MeritTotal, "Courage Chance" to Courage and "Train Modifier" to
            // SkillTrainModifier.
            switch (text)
            {
                case "Rivalry":
                    result = StatisticKey.Rivalry;
                    break;
                case "Memory":
                    result = StatisticKey.Memories;
                    break;
                case "Ability":
                    result = StatisticKey.Abilities;
                    break;
                case "Skill":
                    result = StatisticKey.Skills;
                    break;
                case "Bond":
                    result = StatisticKey.Bond;
                    break;
                case "Bond Maximum":
                    result = StatisticKey.BondMaximum;
                    break;
                case "Bonus":
                    result = StatisticKey.Bonus;
                    break;
                case "Chance of Discovery":
                    result = StatisticKey.ChanceOfDiscovery;
                    break;
                case "Chance of Failure":
                    result = StatisticKey.ChanceOfFailure;
                    break;
                case "Chance of Sticky":
                    result = StatisticKey.ChanceOfSticky;
                    break;
                case "Chance of Success":
                    result = StatisticKey.ChanceOfSuccess;
                    break;
                case "Charge":
                    result = StatisticKey.Charge;
                    break;
                case "Charge Maximum":
                    result = StatisticKey.ChargeMaximum;
                    break;
                case "Concealability":
                    result = StatisticKey.Concealability;
                    break;
                case "Courage Chance":
                    result = StatisticKey.Courage;
                    break;
                case "Deception Chance":
                    result = StatisticKey.DeceptionChance;
                    break;
                case "Durability":
                    result = StatisticKey.Durability;
                    break;
                case "Durability Maximum":
                    result = StatisticKey.DurabilityMaximum;
                    break;
                case "Duration":
                    result = StatisticKey.Duration;
                    break;
                case "Extra Credit":
                    result = StatisticKey.ExtraCredit;
                    break;
                case "Friendship":
                    result = StatisticKey.Friendship;
                    break;
                case "Glory":
                    result = StatisticKey.Glory;
                    break;
                case "Merit":
                    result = StatisticKey.MeritTotal;
                    break;
                case "Money":
                    result = StatisticKey.Money;
                    break;
                case "Parental Approval":
                    result = StatisticKey.ParentalApproval;
                    break;
                case "Prosecution Chance":
                    result = StatisticKey.ProsecutionChance;
                    break;
                case "Random Event Chance":
                    result = StatisticKey.RandomEventChance;
                    break;
                case "Range":
                    result = StatisticKey.Range;
                    break;
                case "Relationship":
                    result = StatisticKey.RelationshipLevel;
                    break;
                case "Relationship Maximum":
                    result = StatisticKey.RelationshipMaximum;
                    break;
                case "Relationship Minimum":
                    result = StatisticKey.RelationshipMinimum;
                    break;
                case "Size":
                    result = StatisticKey.Size;
                    break;
                case "Stress":
                    result = StatisticKey.StressLevel;
                    break;
                case "Stress Maximum":
                    result = StatisticKey.StressMaximum;
                    break;
                case "Stress Minimum":
                    result = StatisticKey.StressMinimum;
                    break;
                case "Study Level":
                    result = StatisticKey.StudyLevel;
                    break;
                case "Skill Level":
                    result = StatisticKey.SkillLevel;
                    break;
                case "Skill Level Maximum":
                    result = StatisticKey.SkillLevelMaximum;
                    break;
                case "Skill Level Minimum":
                    result = StatisticKey.SkillLevelMinimum;
                    break;
                case "Skill Step":
                    result = StatisticKey.SkillStep;
                    break;
                case "Vitality":
                    result = StatisticKey.VitalityLevel;
                    break;
                case "Vitality Maximum":
                    result = StatisticKey.VitalityMaximum;
                    break;
                case "Worth":
                    result = StatisticKey.Worth;
                    break;
                case "Train Modifier":
                    result = StatisticKey.SkillTrainModifier;
                    break;
                case "Duel Challenged Second":
                    result = StatisticKey.DuelChallengedSecond;
                    break;
                case "Duel Challenger Second":
                    result = StatisticKey.DuelChallengerSecond;
                    break;
                case "Duel Location":
                    result = StatisticKey.DuelLocation;
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// True only for the five exact duel-hour tokens; any other string, null included, falls to
        /// default and returns false.
        /// </summary>
        private static bool IsDuelHour(string terminalType)
        {
            switch (terminalType)
            {
                case "DuelImmediate":
                case "DuelPhaseMorning":
                case "DuelPhaseAfternoon":
                case "DuelPhaseEvening":
                case "DuelDayRandom":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Tests for an exact match among the duel combat type tokens, and null or unknown strings
        /// return false. A token added here is mapped by GetStatisticKey to DuelCombatType ahead of
        /// the display-name switch.
        /// </summary>
        private static bool IsDuelType(string terminalType)
        {
            switch (terminalType)
            {
                case "FirstBlood":
                case "Quietus":
                case "Wound":
                case "SchoolOnly":
                case "SchoolProhibition":
                case "PhemeMaximum":
                case "PhemeMinimum":
                case "NoProhibitions":
                case "Initiative":
                case "InitiativeRounds":
                case "InitiativeChallengedFirst":
                case "InitiativeChallengerFirst":
                case "ReplyInitiative":
                case "ReplyChallengedFirst":
                case "ReplyChallengerFirst":
                case "AuMouchoir":
                case "DemiTourShort":
                case "DemiTourLong":
                case "SaluteShort":
                case "SaluteStandard":
                case "SetTo":
                case "ChanceEncounter":
                    return true;
                default:
                    return false;
            }
        }
    }
}
