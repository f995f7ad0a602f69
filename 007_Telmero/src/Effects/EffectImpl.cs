/*
 * Base class for game effects that persist their execution context and wrapped effect, and that
 * offer helpers for creating items for characters or locations. Subclasses override Execute, which
 * fails by default, and may override CreateInnerCondition. CreateCondition wraps that hook so each
 * condition it returns points back to this effect. The item helpers build one new persisted
 * ItemInstance per unit of magnitude through CreateItemInstance. That method links the instance to
 * its template and lets the inventory system initialize it before the instance is placed.
 */
using System;
using Telmero.GameSystems;
using ContentModel;
using Telmero.Wrappers;
using Telmero.Storage;
using Telmero.Resolving;
using Telmero.Statistic;
using Telmero.Inventory;

namespace Telmero.Effects
{
    [Serializable]
    public abstract class EffectImpl : PersistEntity
    {
        private EffectExecutionContext _context;
        private EffectEx _effect;

        public virtual EffectExecutionContext Context
        {
            get { return _context; }
            set { _context = value; }
        }

        public virtual EffectEx Effect
        {
            get { return _effect; }
            set { _effect = value; }
        }

        public override void SaveToStream(System.IO.Stream stream)
        {
            base.SaveToStream(stream);

            // The context is written before the effect, after the base data. LoadFromStream reads
            // them back in the same order, so the two methods must change together.
            PersistEntitySerializer.WritePersistEntity(_context, stream);
            PersistEntitySerializer.WritePersistEntity(_effect, stream);
        }

        public override void LoadFromStream(System.IO.Stream stream)
        {
            base.LoadFromStream(stream);

            _context = PersistEntitySerializer.ReadPersistEntity<EffectExecutionContext>(stream);
            _effect = PersistEntitySerializer.ReadPersistEntity<EffectEx>(stream);
        }

        public virtual SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            // Subclasses such as the re-roll and reference effects replace this failing default
            // with their own behavior.
            return SystemExecutionResult.DefaultFailure;
        }

        public virtual ExistenceCondition CreateCondition(ExecutionContext parentContext)
        {
            // Overrides of CreateInnerCondition must return an EffectCondition. Otherwise the cast
            // yields null and setting Effect on the next line throws.
            EffectCondition condition = CreateInnerCondition(parentContext.Condition) as EffectCondition;
            condition.Effect = this;
            return condition;
        }

        protected virtual ExistenceCondition CreateInnerCondition(ExistenceCondition parentCondition)
        {
            // The condition is created already saved in the root database. It shares the parent's
            // timer and keeps a link back to its parent condition.
            EffectCondition condition = Repository.Game.RootDB.CreateAndSaveObject<EffectCondition>();
            condition.Timer = parentCondition.Timer;
            condition.ParentCondition = parentCondition;
            return condition;
        }

        protected SystemExecutionResult AddItemToCharacterBackpack(Item item, ContentModel.Character character, int magnitude)
        {
            // One instance is added per unit of magnitude, so magnitude 3 adds three separate
            // instances. Zero or a negative value adds none but still reports Success.
            for (int i = 0; i < magnitude; i++)
            {
                ItemInstance ii = CreateItemInstance(item);

                Inventory.Inventory inv = Repository.Game.InventorySystem.GetInventory(character);
                inv.AddItemToBackpack(ii);
            }

            return SystemExecutionResult.Success;
        }

        protected SystemExecutionResult AddItemToCharacterPaperdoll(Item item, ContentModel.Character character, int magnitude)
        {
            for (int i = 0; i < magnitude; i++)
            {
                ItemInstance ii = CreateItemInstance(item);

                Inventory.Inventory inv = Repository.Game.InventorySystem.GetInventory(character);
                inv.AddItemToPaperdoll(ii);
            }

            return SystemExecutionResult.Success;
        }

        protected SystemExecutionResult AddItemToLocation(Item item, ContentModel.Location location, int magnitude)
        {
            for (int i = 0; i < magnitude; i++)
            {
                ItemInstance ii = CreateItemInstance(item);
                location.Items.Add(ii);
            }

            return SystemExecutionResult.Success;
        }

        protected bool IsValidActionEntityBase(PersistEntity entity, PersistEntity character, SelectionItemResolveInfo target)
        {
            if (target == null)
            {
                return false;
            }

            if (target.OwnerEntityList.Count == 0)
            {
                return false;
            }

            if (!(entity is ActionEntityBase))
            {
                return false;
            }

            // The check passes only when the last entry of the owner chain is the given character.
            // For owners [A, B], character B passes and character A fails.
            return target.OwnerEntityList[target.OwnerEntityList.Count - 1] == character;
        }

        private ItemInstance CreateItemInstance(Item item)
        {
            // The instance is saved first, then tied to its template and added to the template's
            // Instances. Only after that does the inventory system initialize it.
            ItemInstance instance = Repository.Game.RootDB.CreateAndSaveObject<ItemInstance>();
            instance.Template = item;
            instance.Name = item.Name;
            item.Instances.Add(instance);

            Repository.Game.InventorySystem.InitializeItem(instance);

            return instance;
        }
    }
}
