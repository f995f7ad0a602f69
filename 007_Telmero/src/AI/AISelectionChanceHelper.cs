/*
 * Sorts AI effects and vendetta goals highest value first, and shifts selection chance between a
 * student's four AI tables: interests, goal, personal and studies. A change takes working copies
 * of the four table magnitudes and sorts them highest first. It raises or lowers the chosen table
 * within the 15 to 55 range. The largest other table takes the opposite change, so the four
 * magnitudes keep their sum. The results are then written back to the state bag's tables.
 */
using System.Collections.Generic;
using ContentModel;

namespace Telmero.AI
{
    public static class AISelectionChanceHelper
    {
        /// <summary>
        /// Sorts the passed list in place, highest state-bag value first, and returns the same
        /// list. The count check only skips building a comparer for an empty list.
        /// </summary>
        public static List<AIEffect> GetSortedEffects(AIStateBag stateBag, List<AIEffect> effectList)
        {
            if (effectList.Count > 0)
                effectList.Sort(new AIEffectComparer(stateBag));

            return effectList;
        }

        /// <summary>
        /// Same in-place descending sort for vendetta goals, ranked by the state bag's goal value.
        /// </summary>
        public static List<VendettaAIGoal> GetSortedGoals(AIStateBag stateBag, List<VendettaAIGoal> goals)
        {
            if (goals.Count > 0)
                goals.Sort(new AIVendettaGoalComparer(stateBag));

            return goals;
        }

        /// <summary>
        /// The amount moved is one plus the student's reinforcement bonus, so a bonus of 2 moves 3
        /// points.
        /// </summary>
        public static void IncreaseTableSelectionChance(IAITable table, AIStateBag stateBag)
        {
            ChangeTableSelectionChance(stateBag, table, 1, 1 + stateBag.Student.Personality.ReinforcementBonus);
        }
       
        /// <summary>
        /// Does nothing unless the table is one of the state bag's four. A positive direction
        /// raises it and a negative one lowers it.
        /// </summary>
        public static void ChangeTableSelectionChance(AIStateBag stateBag, IAITable table, int direction, int selectionChanceValue)
        {
            List<AITableChance> tables = new List<AITableChance>
            {
                new AITableChance { AITable = stateBag.InterestsAI, Value = stateBag.InterestsAI.Magnitude },
                new AITableChance { AITable = stateBag.GoalAI, Value = stateBag.GoalAI.Magnitude },
                new AITableChance { AITable = stateBag.PersonalAI, Value = stateBag.PersonalAI.Magnitude },
                new AITableChance { AITable = stateBag.StudiesAI, Value = stateBag.StudiesAI.Magnitude }
            };

            // The donor is picked by position after this sort: index 0 is the largest and index 1
            // the runner-up. Equal magnitudes may come out in either order.
            tables.Sort(new AITableComparer());

            for (int i = 0; i < tables.Count; i++)
            {
                if (tables[i].AITable == table)
                {
                    // caso seja adicionado um zeros a chance do original, na verdade estará subtraindo chance dos demais casos...
                    if (direction > 0)
                    {
                        int newValue = tables[i].Value + selectionChanceValue;
                        // Cap at 55. For example, a table at 50 asked for +8 stops at 55, and only
                        // 5 is taken from the donor.
                        if (newValue > 55)
                        {
                            selectionChanceValue = 55 - tables[i].Value;
                            newValue = 55;
                        }
                        tables[i].Value = newValue;

                        // If the raised table is itself the largest, the runner-up pays; otherwise
                        // the largest pays. With magnitudes 40, 30, 20 and 10, raising the 30 by 3
                        // gives 33 and the 40 drops to 37.
                        if (i == 0)
                        {
                            tables[1].Value = tables[1].Value - selectionChanceValue;
                        }
                        else
                        {
                            tables[0].Value = tables[0].Value - selectionChanceValue;
                        }

                        UpdateTables(tables, stateBag);
                        break;
                    }
                    else if (direction < 0)
                    {
                        // Rescans from index 0 to find the same table again. The break below ends
                        // only this inner loop.
                        for (i = 0; i < tables.Count; i++)
                            if (tables[i].AITable == table)
                            {
                                int newValue = tables[i].Value - selectionChanceValue;
                                // Floor at 15. A table at 18 asked for -5 stops at 15, and only 3
                                // is handed to the other table.
                                if (newValue < 15)
                                {
                                    selectionChanceValue = tables[i].Value - 15;
                                    newValue = 15;
                                }
                                tables[i].Value = newValue;

                                if (i == 0)
                                {
                                    tables[1].Value = tables[1].Value + selectionChanceValue;
                                }
                                else
                                {
                                    tables[0].Value = tables[0].Value + selectionChanceValue;
                                }
                                break;
                            }
                    }
                    // Reached after a decrease, and also when direction is zero, in which case the
                    // unchanged magnitudes are written back.
                    UpdateTables(tables, stateBag);
                }
            }
        }

        public static void DecreaseTableSelectionChance(IAITable table, AIStateBag stateBag)
        {
            ChangeTableSelectionChance(stateBag, table, -1, 1 + stateBag.Student.Personality.ReinforcementBonus);
        }

        /// <summary>
        /// Writes each working value to the state-bag table that matches the entry's runtime type.
        /// An entry of none of the four types is ignored.
        /// </summary>
        private static void UpdateTables(List<AITableChance> list, AIStateBag stateBag)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].AITable is PersonalAITable)
                    stateBag.PersonalAI.Magnitude = list[i].Value;
                else if (list[i].AITable is GoalAITable)
                    stateBag.GoalAI.Magnitude = list[i].Value;
                else if (list[i].AITable is StudiesAITable)
                    stateBag.StudiesAI.Magnitude = list[i].Value;
                else if (list[i].AITable is InterestsAITable)
                    stateBag.InterestsAI.Magnitude = list[i].Value;
            }
        }

        /// <summary>
        /// A GoalAIGoal yields its goal table. Any other goal is cast to VendettaAIGoal, so a
        /// different AIGoal subtype throws InvalidCastException.
        /// </summary>
        public static IAITable GetSourceTable(AIGoal goal)
        {
            if (goal is GoalAIGoal)
                return ((GoalAIGoal)goal).GoalAITable;
            
            return ((VendettaAIGoal)goal).VendettaAITable;
        }

        /// <summary>
        /// Mutable pair used as working storage in ChangeTableSelectionChance. Value starts as the
        /// table's Magnitude.
        /// </summary>
        public class AITableChance
        {
            public IAITable AITable;
            public int Value;
        }
    }
}
