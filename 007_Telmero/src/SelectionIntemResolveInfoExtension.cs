/*
 * Extension that resolves which actor a resolved selection item really points at, for presence,
 * relation and plain entity selections. In every branch, only attributed actors that are not
 * instructors are returned, and anything else yields null.
 */
using Telmero.Resolving;
using Telmero.Storage;
using ContentModel;

namespace Telmero
{
    public static class SelectionIntemResolveInfoExtension
    {
        /// <summary>
        /// Get true target of relation or presence 
        /// </summary>
        public static PersistEntity GetRollTarget(this SelectionItemResolveInfo resolveInfo, PersistEntity initiator)
        {
            if (resolveInfo == null)
            {
                return null;
            }

            // we fetch target from selection info
            // depend on selection info kind
            if (resolveInfo is SelectionPresenceItemResolveInfo)
            {
                // A presence selection picks one entity at random from its list, so repeated calls
                // can return different targets. If that pick is an instructor or not an actor, the
                // result is null and no other entry is tried.
                PersistEntity obj = RootDB.GetRandomObject(((SelectionPresenceItemResolveInfo)resolveInfo).PresenceSelectionList);
                if (obj is AttributedActor && !(obj is Instructor))
                {
                    return obj;
                }

                return null;
            }
            else if (resolveInfo is SelectionRelationItemResolveInfo)
            {
                // Relation targets need the initiator to tell the two ends apart, so without one
                // nothing is returned.
                if (initiator == null)
                {
                    return null;
                }
                AttributedActor character = ((SelectionRelationItemResolveInfo)resolveInfo).SecondEntity as AttributedActor;
                if (character == null || character is Instructor)
                {
                    return null;
                }

                // When the second end is the initiator itself, the first end is taken instead. An
                // instructor there, or an entity that is not an attributed actor, gives null.
                if (character.Guid == initiator.Guid)
                {
                    character = resolveInfo.Entity as AttributedActor;

                    if (character is Instructor)
                    {
                        character = null;
                    }
                }

                return character;
            }

            // Any other kind of resolve info falls back to its own Entity, under the same actor
            // and non-instructor rule.
            if (resolveInfo.Entity is AttributedActor && !(resolveInfo.Entity is Instructor))
            {
                return resolveInfo.Entity;
            }

            return null;
        }
    }
}
