/*
 * Wraps an item for crafting. It links recipe ingredients to the item instances chosen for them,
 * resolves the item's prerequisite for the character initiator, and checks whether the crafted
 * item fits the initiator's inventory. Only recipe ingredients are accepted, each with at most one
 * instance. Save and load handle the prerequisite, location, ingredient map and flag after the
 * base data, in matching order.
 */
using System;
using System.IO;

using Storage;
using Telmero.Storage;
using System.Collections.Generic;


namespace Telmero.Wrappers
{
    [Serializable]
    public class ItemEx : WrapperBase, IPrerequisitedWrapper
    {
        #region Fields

        private PrerequisiteEx _prerequisite;

        private ContentModel.Location _location;

        /// <summary>
        /// Keyed by recipe ingredient. AddIngredient keeps the keys to the recipe and allows one
        /// instance per ingredient.
        /// </summary>
        private Dictionary<ContentModel.Ingredient, ContentModel.ItemInstance> _ingredientLinks =
            new Dictionary<ContentModel.Ingredient, ContentModel.ItemInstance>();

        private bool _hasSuccessPrerequisite;

        #endregion Fields

        #region Properties

        public PrerequisiteEx Prerequisite
        {
            get { return _prerequisite; }
            set { _prerequisite = value; }
        }

        /// <summary>
        /// Null when the wrapped entity is not an Item.
        /// </summary>
        public ContentModel.Item Item { get { return Entity as ContentModel.Item; } }

        public ContentModel.Location Location
        {
            get { return _location; }
            set { _location = value; }
        }

        public ContentModel.Character Initiator
        {
            // Null when the base initiator is not a Character.
            get { return base.Initiator as ContentModel.Character; }
            set { base.Initiator = value; }
        }

        /// <summary>
        /// Builds a fresh list on each read, so callers cannot alter the links through it.
        /// </summary>
        public IList<ContentModel.ItemInstance> Ingredients
        {
            get
            {
                List<ContentModel.ItemInstance> result = new List<ContentModel.ItemInstance>();
                foreach (KeyValuePair<ContentModel.Ingredient, ContentModel.ItemInstance> pair in _ingredientLinks)
                {
                    result.Add(pair.Value);
                }
                return result;
            }
        }

        public bool HasIngredients
        {
            get
            {
                if (Item == null) { return false; }

                // AddIngredient admits each recipe ingredient only once, so equal counts mean
                // every ingredient is linked.
                return _ingredientLinks.Count == Item.Recipe.Ingredients.Count;
            }
        }

        public bool HasSuccessPrerequisite
        {
            get { return _hasSuccessPrerequisite; }
            set { _hasSuccessPrerequisite = value; }
        }

        public bool HasFreeSizeInBackpack
        {
            get
            {
                Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory(this.Initiator);
                int freeSpace = inventory.GetInventorySize();

                // Example: used size 18, limit 20, one linked ingredient of size 3 in the
                // backpack, item size 5. Then 18 − 3 + 5 = 20, which fits. Ingredients held
                // elsewhere free no space.
                foreach (ContentModel.ItemInstance instance in Ingredients)
                {
                    if (inventory.Backpack.Contains(instance) || inventory.Paperdoll.Contains(instance))
                    {
                        freeSpace -= instance.Size;
                    }
                }
                // Ingredients already in the backpack or on the paperdoll are consumed, so their
                // size is freed before the crafted item's size is added. As in the inventory, the
                // limit is inclusive, so exactly reaching it fits.
                return freeSpace + Item.Size <= inventory.SizeLimit;
            }
        }

        #endregion Properties

        /// <summary>
        /// Needs both Initiator and Item to be set, and replaces any earlier prerequisite wrapper.
        /// </summary>
        public void ResolvePrerequisite()
        {
            _prerequisite = WrapperProvider.WrapPrerequisite(Initiator, Item.Prerequisite);
        }

        public override void Resolve()
        {
            ResolvePrerequisite();
        }

        /// <summary>
        /// An ingredient outside the recipe, or one already linked, is ignored without error.
        /// Replacing an instance requires removing the link first.
        /// </summary>
        public void AddIngredient(ContentModel.Ingredient ingredient, ContentModel.ItemInstance itemInstance)
        {
            if (Item.Recipe.Ingredients.Contains(ingredient) && !_ingredientLinks.ContainsKey(ingredient))
            {
                _ingredientLinks.Add(ingredient, itemInstance);
            }
        }

        /// <summary>
        /// Removes only the first link whose instance matches under ==.
        /// </summary>
        public void RemoveIngredient(ContentModel.ItemInstance itemInstance)
        {
            ContentModel.Ingredient ingredientToDelete = null;

            foreach (ContentModel.Ingredient key in _ingredientLinks.Keys)
            {
                if (_ingredientLinks[key] == itemInstance)
                {
                    ingredientToDelete = key;
                    break;
                }
            }

            // Removal waits until after the loop, because changing a Dictionary while enumerating
            // its Keys throws.
            if (ingredientToDelete != null)
            {
                _ingredientLinks.Remove(ingredientToDelete);
            }
        }

        public void RemoveIngredient(ContentModel.Ingredient ingredient)
        {
            if (_ingredientLinks.ContainsKey(ingredient))
            {
                _ingredientLinks.Remove(ingredient);
            }
        }

        /// <summary>
        /// Returns null when the ingredient has no linked instance.
        /// </summary>
        public ContentModel.ItemInstance GetIngredientItem(ContentModel.Ingredient ingredient)
        {
            if (_ingredientLinks.ContainsKey(ingredient))
            {
                return _ingredientLinks[ingredient];
            }
            return null;
        }

        #region Save Load

        /// <summary>
        /// Writes the prerequisite, location, links and flag in the order LoadFromStream reads
        /// them.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            ContentModel.PersistEntitySerializer.WritePersistEntity(_prerequisite, stream);
            ContentModel.PersistEntitySerializer.WritePersistEntity(_location, stream);

            ContentModel.PersistEntitySerializer.WriteDictionary<ContentModel.Ingredient, ContentModel.ItemInstance>(
                _ingredientLinks, stream);

            ContentModel.PersistEntitySerializer.WriteBoolean(_hasSuccessPrerequisite, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _prerequisite = ContentModel.PersistEntitySerializer.ReadPersistEntity<PrerequisiteEx>(stream);
            _location = ContentModel.PersistEntitySerializer.ReadPersistEntity<ContentModel.Location>(stream);

            // Passes the existing dictionary rather than assigning a new one to the field.
            ContentModel.PersistEntitySerializer.ReadDictionary<ContentModel.Ingredient, ContentModel.ItemInstance>(
                _ingredientLinks, stream);

            _hasSuccessPrerequisite = ContentModel.PersistEntitySerializer.ReadBoolean(stream);
        }

        #endregion
    }
}
