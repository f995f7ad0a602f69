/*
 * Two effect wrappers that tie an effect to an item instance and persist that link after the base
 * EffectEx data. EnchantEffectEx also carries a list of abilities, while ArtificeEffectEx carries
 * only the item.
 */
using System;
using System.Collections.Generic;
using ContentModel;

namespace Telmero.Wrappers
{
    using Ability = ContentModel.Ability;
    #region EnchantEffectEx

    [Serializable]
    public class EnchantEffectEx : EffectEx
    {
        /// <summary>
        /// Replaced with a new list on load, so a reference taken from Abilities before loading no
        /// longer reflects this effect.
        /// </summary>
        private List<Ability> _abilities = new List<Ability>();
        private ItemInstance _item;

        public ItemInstance Item
        {
            get { return _item; }
            set { _item = value; }
        }

        public List<Ability> Abilities
        {
            get { return _abilities; }
        }

        public override void SaveToStream(System.IO.Stream stream)
        {
            // The item is written before the ability list, and LoadFromStream reads them back in
            // that order after the base data.
            base.SaveToStream(stream);

            PersistEntitySerializer.WritePersistEntity(_item, stream);
            PersistEntitySerializer.WritePersistEntityList(_abilities, stream);
        }

        public override void LoadFromStream(System.IO.Stream stream)
        {
            base.LoadFromStream(stream);

            _item = PersistEntitySerializer.ReadPersistEntity<ItemInstance>(stream);
            _abilities = PersistEntitySerializer.ReadPersistEntityList<Ability>(stream);
        }
    }

    #endregion

    #region ArtificeEffectEx

    [Serializable]
    public class ArtificeEffectEx : EffectEx
    {
        private ItemInstance _itemInstance;

        public ItemInstance ItemInstance
        {
            get { return _itemInstance; }
            set { _itemInstance = value; }
        }

        public override void SaveToStream(System.IO.Stream stream)
        {
            base.SaveToStream(stream);

            // Only the item follows the base data and is read back from the same position.
            PersistEntitySerializer.WritePersistEntity(_itemInstance, stream);
        }

        public override void LoadFromStream(System.IO.Stream stream)
        {
            base.LoadFromStream(stream);

            _itemInstance = PersistEntitySerializer.ReadPersistEntity<ItemInstance>(stream);
        }
    }

    #endregion
}
