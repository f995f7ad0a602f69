/*
 * Maps a prerequisite item to the checker class that evaluates it, testing in a fixed order so the
 * first match wins and the numeric checker is the fallback.
 */
using System;
using Telmero.Wrappers;
using ContentModel;
using Storage;

namespace Telmero.GameSystems
{
	/// <summary>
	/// Провайдер определяющий нужный класс для проверки пререквизита
	/// </summary>
	[Serializable]
	public class PrerequisiteCheckerProvider
	{
		/// <summary>
		/// Получает проверятель 
		/// </summary>
		/// <param name="prereqItem">Пререквизит</param>
		/// <returns>Проверятель</returns>
		public static IPrerequisiteChecker GetChecker(PrerequisiteItemEx prereqItem)
        {
            if (prereqItem.ItemType == PrerequisiteItemType.DataCheck)
            {
                return new PrerequisiteDateChecker();
            }
            // Reached only for non-DataCheck items; the tree name comes from the left operand's
            // path.
            if (SelectionTreeHelper.GetTreeName(prereqItem.PrerequisiteItem.LeftPrerequisite.Path) == "Existence")
            {
				return new PrerequisiteExistenceChecker();
			}
			return new PrerequisiteNumericChecker();
		}
	}
}
