/*
 * Three comparers that all sort in descending order: Compare returns 1 when x is smaller, so
 * List.Sort puts the highest value first. The effect and vendetta-goal comparers ask their state
 * bag for each item's value on every comparison, so those values must not change during a sort.
 * The table comparer reads the stored Value directly.
 */
using System.Collections.Generic;
using Telmero.Statistic;
using ContentModel;

namespace Telmero.AI
{
    class AIVendettaGoalComparer : IComparer<ContentModel.VendettaAIGoal>
    {
        /// <summary>
        /// Set once in the constructor; every comparison reads values from this bag.
        /// </summary>
        private AIStateBag _stateBag;

        public AIVendettaGoalComparer(AIStateBag stateBag)
        {
            _stateBag = stateBag;
        }

        public int Compare(ContentModel.VendettaAIGoal x, ContentModel.VendettaAIGoal y)
        {
            int xValue = _stateBag.GetGoalValue(x);
            int yValue = _stateBag.GetGoalValue(y);

            if (xValue < yValue) return 1;
            if (xValue > yValue) return -1;
            return 0;
        }
    }

    class AITableComparer : IComparer<AISelectionChanceHelper.AITableChance>
    {
        public int Compare(AISelectionChanceHelper.AITableChance x, AISelectionChanceHelper.AITableChance y)
        {
            if (x.Value < y.Value) return 1;
            if (x.Value > y.Value) return -1;
            return 0;
        }
    }

    class AIEffectComparer : IComparer<AIEffect>
    {
        private AIStateBag _stateBag;

        public AIEffectComparer(AIStateBag stateBag)
        {
            _stateBag = stateBag;
        }

        public int Compare(AIEffect x, AIEffect y)
        {
            int xValue = _stateBag.GetEffectValue(x);
            int yValue = _stateBag.GetEffectValue(y);

            if (xValue < yValue) return 1;
            if (xValue > yValue) return -1;
            return 0;
        }
    }
}
