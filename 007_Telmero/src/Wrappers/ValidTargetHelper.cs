/*
 * Decides whether an entity may be a target for a given list of content tree names. A static
 * table, built once, maps each tree name to the full type names allowed under it. An entity
 * matches when its ObjectType equals one of those names for any tree in the list. The second
 * overload only checks that a tree name is in the list.
 */
namespace Telmero.Wrappers
{
    using ContentModel;
    using System;
    using System.Collections.Generic;

    [Serializable]
    public static class ValidTargetHelper
    {
        /// <summary>
        /// Filled only by the static constructor and read afterward. Some trees accept several
        /// types; for example, Item and ItemTemplate both accept Item and ItemInstance, and Rimbal
        /// accepts College.
        /// </summary>
        private static Dictionary<string, string[]> _relationList = new Dictionary<string, string[]>();

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each tree name may appear only once here. A
        /// duplicate would make the type initializer fail, and every later use of the class would
        /// throw TypeInitializationException.
        /// </summary>
        static ValidTargetHelper()
        {
            _relationList.Add("Character", new string[] { typeof(Student).FullName, typeof(Player).FullName });
            _relationList.Add("Player", new string[] { typeof(Player).FullName });
            _relationList.Add("College", new string[] { typeof(College).FullName });
            _relationList.Add("Rimbal", new string[] { typeof(College).FullName });
            _relationList.Add("Familiar", new string[] { typeof(Familiar).FullName });
            _relationList.Add("Monster", new string[] { typeof(Monster).FullName });
            _relationList.Add("Item", new string[] { typeof(Item).FullName, typeof(ItemInstance).FullName });
            _relationList.Add("ItemTemplate", new string[] { typeof(Item).FullName, typeof(ItemInstance).FullName });
            _relationList.Add("Spell", new string[] { typeof(Spell).FullName });
            _relationList.Add("Ability", new string[] { typeof(ContentModel.Ability).FullName });
            _relationList.Add("Action", new string[] { typeof(ContentModel.Action).FullName });
            _relationList.Add("Calendar", new string[] { typeof(DateAM).FullName });
            _relationList.Add("Class", new string[] { typeof(Clazz).FullName });
            _relationList.Add("Clique", new string[] { typeof(Clique).FullName });
            _relationList.Add("Location", new string[] { typeof(ContentModel.Location).FullName });
            _relationList.Add("Inventory", new string[] { typeof(Telmero.Inventory.Inventory).FullName, typeof(ContentModel.Location).FullName });
            _relationList.Add("Instructor", new string[] { typeof(ContentModel.Instructor).FullName });
            _relationList.Add("Skill", new string[] { typeof(ContentModel.Skill).FullName });
            _relationList.Add("Attribute", new string[] { typeof(ContentModel.Attribute).FullName });
            _relationList.Add("Pheme", new string[] { typeof(ContentModel.Pheme).FullName });
            _relationList.Add("BehaviorTable", new string[] { typeof(ContentModel.ReferenceTable).FullName, typeof(ContentModel.AITable).FullName, typeof(ContentModel.GoalAITable).FullName });
            _relationList.Add("Study", new string[] { typeof(Study).FullName });
            _relationList.Add("Palette", new string[] { typeof(Palette).FullName });
        }

        public static bool IsValidTarget(List<string> trees, PersistEntity target)
        {
            // A null target is never valid. A null tree list is not checked and throws in the loop
            // below.
            if (target == null)
            {
                return false;
            }
            // A match needs ObjectType to equal one of the listed FullName strings exactly. A type
            // that is not listed, even a derived one, does not match.
            string objectType = target.ObjectType;
            foreach (string treeName in trees)
            {
                // Unknown tree names are skipped rather than treated as errors, so a list
                // containing only unknown names returns false.
                if (!_relationList.ContainsKey(treeName))
                {
                    continue;
                }
                foreach (string allowedType in _relationList[treeName])
                {
                    if (objectType == allowedType)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A plain membership test on the tree list, using ordinal string equality. A null list
        /// throws.
        /// </summary>
        public static bool IsValidTarget(List<string> trees, string tree)
        {
            return trees.Contains(tree);
        }
    }
}
