/*
 * Picks one entity at random for a resolver choice: Choice hands the context's entity list to
 * RootDB.GetRandomObject, and it returns null when the context or that list is null.
 */
using ContentModel;
using Telmero.Resolving;
using Telmero.Storage;

namespace Telmero.Resolving
{
    [System.Serializable]
    internal class DefaultChoiceSelector : IResolverChoiceSelector
    {
        #region IOfChoiceSelector Members

        public PersistEntity Choice(ChoiceOfContext context)
        {
            if (context == null)
            {
                return null;
            }
            if (context.Entities != null)
            {
                return RootDB.GetRandomObject(context.Entities);
            }
            return null;
        }

        #endregion
    }
}
