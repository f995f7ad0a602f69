using System;
using Telmero.GameSystems;
using ContentModel;
using Telmero.Storage;

namespace Telmero.Resolving.Selectors
{
	/// <summary>
	/// Выбор объекта для ИИ с учётом благосклонности
	/// </summary>
	[Serializable]
	public class FavorChoiceSelector : DefaultAIChoiceOfSelector
	{
		/// <summary>
		/// Получаем объект: преподавателя по благосклонности или случайный
		/// </summary>
		/// <param name="context">Контекст</param>
		/// <returns>Объект</returns>
		public override PersistEntity Choice(ChoiceOfContext context)
		{
			if (IsValidContext(context) == false)
			{
				return null;
			}
            switch (context.TreeKey)
            {
                case "Instructor":
                    // For the "Instructor" tree the choice comes from the favor system; if the
                    // initiator is not a Student, null is passed in.
                    return Repository.Game.FavorSystem.GetAIInstructor(context.Initiator as Student);
                default:
    			    return GetRandomEntity(context.Entities);
            }
		}
	}
}
