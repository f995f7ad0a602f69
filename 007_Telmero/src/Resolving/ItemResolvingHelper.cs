/*
 * Static shortcuts over the game's resolving system that return only the resolved entity, or null
 * when nothing resolves. ResolveActor resolves from the player's side and passes the already
 * resolved entities along.
 */
using System;
using System.Collections.Generic;
using Telmero.Storage;
using ContentModel;

namespace Telmero.Resolving
{
    [Serializable]
    public class ItemResolvingHelper
    {
        public static PersistEntity Resolve(SelectionItem selectionItem)
        {
            SelectionItemResolveInfo result = Repository.Game.ResolvingSystem.Resolve(selectionItem);
            if (result == null)
            {
                return null;
            }
            return result.Entity;
        }

       public static PersistEntity ResolveActor(SelectionItem selectionItem, List<PersistEntity> resolvedEntities)
       {
           SelectionItemResolveInfo result = Repository.Game.ResolvingSystem.ResolveActor(Repository.Game.SystemObjects.Player, selectionItem, resolvedEntities);
           if (result == null)
           {
               return null;
           }
           return result.Entity;
       }
    }
}
