/*
 * Makes the AI's choice in competition selections. For the Instructor tree it asks the compete
 * system for the AI's instructor; otherwise it picks a random entity, as its base class does.
 */
using Telmero.GameSystems;
using Telmero.Statistic;
using Telmero.Storage;
using ContentModel;
using System;

namespace Telmero.Resolving.Selectors
{
    [Serializable]
    public class CompeteChoiceSelector : DefaultAIChoiceOfSelector
    {
        public override PersistEntity Choice(ChoiceOfContext context)
        {
            if (!IsValidContext(context))
            {
                return null;
            }
            switch (context.TreeKey)
            {
                case "Instructor":
                    // A non-Student initiator is passed as null.
                    return Repository.Game.CompeteSystem.GetAIInstructor(context.Initiator as Student);
                default:
                    PersistEntity result = GetRandomEntity(context.Entities);
                    return result;
            }
        }
    }
}
