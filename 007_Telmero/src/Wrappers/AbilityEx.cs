/*
 * Wraps an ability as a prerequisite wrapper, exposing the wrapped entity typed as an Ability and
 * remembering the item instance used with it. That instance is saved and loaded after the base
 * data.
 */
using System.IO;
using ContentModel;

namespace Telmero.Wrappers
{
    using Ability = ContentModel.Ability;
    [System.Serializable()]
    public class AbilityEx : PrerequisiteWrapperBase
    {
        public Ability Ability
        {
            // Null when the wrapped entity is not an Ability.
            get { return Entity as Ability; }
        }

        private ItemInstance _useItemInstance;

        public ItemInstance ItemInstance
        {
            get { return _useItemInstance; }
            set { _useItemInstance = value; }
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            // Written after the base data, and LoadFromStream reads it back at the same position.
            PersistEntitySerializer.WritePersistEntity(_useItemInstance, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _useItemInstance = PersistEntitySerializer.ReadPersistEntity<ItemInstance>(stream);
        }
    }
}
