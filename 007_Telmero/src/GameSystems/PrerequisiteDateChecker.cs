/*
 * Decides whether today's date falls inside a prerequisite item's window by comparing date Order
 * values. Two early checks reject windows that lie wholly in 1–169 when today's order is above
 * 169, and windows that lie wholly in 190–400 when it is below 180. A window with left at or below
 * right is a plain inclusive range. A window whose left is greater than its right is handled by
 * rescaling one bound in SwapOrders, depending on whether today's order is 224 or more.
 */
using System;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.GameSystems
{
    [Serializable]
    public class PrerequisiteDateChecker : IPrerequisiteChecker
    {
        #region IPrerequisiteChecker Members

        public bool Check(PersistEntity initiator, PrerequisiteItemEx prereqItem)
        {
            decimal dateOrder = Repository.Game.DateAndTimeSystem.CurrentDateTime.Date.Order;
            decimal dateLeftOrder = prereqItem.LeftDate.Order;
            decimal dateRightOrder = prereqItem.RightDate.Order;

            if (SecondPartOfYear(dateLeftOrder, dateRightOrder) && dateOrder > 169)
                return false;
            if (FirstPartOfYear(dateLeftOrder, dateRightOrder) && dateOrder < 180)
                return false;

            // A window that does not wrap across the year end is checked directly.
            if (dateLeftOrder <= dateRightOrder)
                return dateOrder >= dateLeftOrder && dateOrder <= dateRightOrder;

            // Reached only when left is greater than right, so the swap branch inside SwapOrders
            // does not run from here.
            SwapOrders(dateOrder, ref dateLeftOrder, ref dateRightOrder);
            if (dateOrder >= dateLeftOrder && dateOrder <= dateRightOrder)
                return true;
            return false;
        }

        private bool FirstPartOfYear(decimal left, decimal right)
        {
            if (left >= 190 && left <= 400 && right >= 190 && right <= 400)
                return true;
            return false;
        }

        private bool SecondPartOfYear(decimal left, decimal right)
        {
            if (left >= 1 && left <= 169 && right >= 1 && right <= 169)
                return true;
            return false;
        }

        /// <summary>
        /// curr is passed by value and only read; only the two bounds change.
        /// </summary>
        private void SwapOrders(decimal curr, ref decimal left, ref decimal right)
        {
            if (left < right)
            {
                decimal dateOrderTemp = left;
                left = right;
                right = dateOrderTemp;
            }
            if (IsThatBeginOfGradeYear(curr))
            {
                // Example: left 300, right 20, today 350: right becomes 20000, and 350 lies in
                // 300–20000, so the check passes.
                right *= 1000;
                return;
            }
            // Example: left 300, right 20, today 10: left becomes 0.3, and 10 lies in 0.3–20, so
            // the check passes; today 250 fits neither rescaled range.
            left /= 1000;
        }

        private bool IsThatBeginOfGradeYear(decimal date_order)
        {
            if (date_order >= 224)
                return true;
            return false;
        }

        #endregion
    }
}
