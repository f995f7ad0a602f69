/*
 * A condition that holds while a given item instance is in a given inventory's paperdoll. It
 * reports itself as always initialized and asks to be checked at every time point, so it is
 * re-evaluated on each check.
 */
using System;
using System.IO;
using Telmero.DateAndTime;
using Telmero.Inventory;
using ContentModel;

namespace Telmero.Statistic
{
  /// <summary>
  /// Condition checking inventory of selected character.
  /// </summary>
  [Serializable]
  public class InventoryCondition : ExistenceCondition
  {
    Inventory.Inventory _inventory;
    ItemInstance _item;

    public Inventory.Inventory Inventory
    {
      get { return _inventory; }
      set { _inventory = value; }
    }

    public ItemInstance Item
    {
      get { return _item; }
      set { _item = value; }
    }

    public override bool Initialized
    {
      get { return true; }
    }

    public override bool NeedCheck(TimeBasePointer checkHour)
    {
      return true;
    }

    public override bool Check()
    {
      // Both Inventory and Item must be set before checking, and the test looks at the paperdoll
      // collection alone.
      return _inventory.Paperdoll.Contains(_item);
    }

    #region Saving/loading
    public override void SaveToStream(Stream stream)
    {
      base.SaveToStream(stream);
      // The item is written before the inventory, and LoadFromStream reads them back in that same
      // order after the base data.
      PersistEntitySerializer.WritePersistEntity(_item, stream);
      PersistEntitySerializer.WritePersistEntity(_inventory, stream);
    }

    public override void LoadFromStream(Stream stream)
    {
      base.LoadFromStream(stream);
      _item = PersistEntitySerializer.ReadPersistEntity<ItemInstance>(stream);
      _inventory = PersistEntitySerializer.ReadPersistEntity<Inventory.Inventory>(stream);
    }
    #endregion
  }
}
