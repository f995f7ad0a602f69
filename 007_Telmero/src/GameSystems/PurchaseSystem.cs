/*
 * Handles two ways of buying items. Merchants hand over bought items at once; catalogs book them
 * into _calendarItems under a delivery time and character, and Update moves due orders into that
 * character's wardrobe. _catalogItems holds the current stock for each Catalog, drawn at random
 * from the catalog's own Items and topped back up by UpdateBuy: merchants to 20 every morning,
 * catalogs to 15 on the morning of days OneDay and FifteenDay, and both once at Initialize. Both
 * dictionaries are written to and read from the stream in a fixed order.
 */
using System;
using System.Collections.Generic;
using Telmero.Storage;
using Common;
using ContentModel;
using Telmero.Objects;

namespace Telmero.GameSystems
{
    [Serializable]
    public class PurchaseSystem : BaseSystem
    {
        /// <summary>
        /// Stock per catalog. Entries are created by UpdateBuy, and BuyItem and SellItem index into
        /// it directly, so a catalog must have been refreshed before it is traded with, or the
        /// indexer throws KeyNotFoundException.
        /// </summary>
        private Dictionary<Catalog, List<ItemInstance>> _catalogItems = new Dictionary<Catalog, List<ItemInstance>>();
        /// <summary>
        /// Pending catalog orders keyed by delivery time, then by ordering character; orders
        /// landing on the same time and character share one list.
        /// </summary>
        private Dictionary<DateAndTime.GeneralTime, Dictionary<Character, List<ItemInstance>>> _calendarItems = new Dictionary<DateAndTime.GeneralTime, Dictionary<Character, List<ItemInstance>>>();

        public bool IsShop { get; set; }

        public void Update()
        {
            // Check that Item is available
            foreach (var generalTime in new List<DateAndTime.GeneralTime>(_calendarItems.Keys))
            {
                // Keys are copied into a new list before the loop because entries are removed from
                // _calendarItems inside it, which would otherwise break the enumeration. A time
                // equal to the current time counts as due.
                if (generalTime <= Repository.Game.DateAndTimeSystem.CurrentDateTime)
                {
                    foreach (var item in _calendarItems[generalTime])
                    {
                        Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory(item.Key);
                        foreach (var itemInstance in item.Value)
                        {
                            // Every due item goes into the wardrobe, not the backpack or
                            // paperdoll, and is revealed to its buyer.
                            inventory.AddItemToWardrobe(itemInstance);
                            Repository.Game.InformationSystem.SetInformationLevel(item.Key, itemInstance);
                        }
                    }
                    _calendarItems.Remove(generalTime);
                }
            }

            if (Repository.Game.NowDateTime.Phase == PhaseAM.Morning)
            {
                UpdateMerchants();
            }
            // On the morning of days OneDay and FifteenDay, merchants and catalogs are both
            // refreshed in the same call.
            if ((Repository.Game.NowDateTime.Date.Day == DaysAM.OneDay || Repository.Game.NowDateTime.Date.Day == DaysAM.FifteenDay) && Repository.Game.NowDateTime.Phase == PhaseAM.Morning)
            {
                UpdateCatalogs();
            }
        }

        public List<Catalog> GetAvailiableCatalogs(Character character)
        {
            return GetAvailiableBuyList(CatalogType.Catalog, character);
        }

        public List<Catalog> GetAvailiableMerchants(Character character)
        {
            return GetAvailiableBuyList(CatalogType.Merchant, character);
        }

        public List<ItemInstance> GetAvailiableItems(Catalog catalog)
        {
            List<ItemInstance> itemInstances;
            if (_catalogItems.TryGetValue(catalog, out itemInstances))
            {
                return PersistEntity.FilterDestroyed(itemInstances);
            }
            return new List<ItemInstance>();
        }

        public bool CanBuyItem(Character character, ItemInstance item)
        {
            // Strictly greater than zero: with 50 money an item worth 50 leaves 0 and is refused,
            // while 51 money is enough. BuyItem does not call this itself.
            return (Repository.Game.StatisticSystem.GetEntityValue(character, Statistic.StatisticKey.Money) - Repository.Game.StatisticSystem.GetEntityValue(item, Statistic.StatisticKey.Worth)) > 0;
        }

        public void BuyItem(Catalog catalog, Character character, ItemInstance item)
        {
            // Merchant purchase: the paperdoll is tried first, then the backpack. If neither can
            // take the item, the method returns before any stock, information or money changes.
            if (catalog.Type == CatalogType.Merchant)
            {
                var inventory = Repository.Game.InventorySystem.GetInventory(character);
                if (!inventory.IsPossibleAddItemToPaperdoll(item))
                {
                    if (!inventory.IsPossibleAddItemToBackpack(item))
                    {
                        return;
                    }
                    inventory.AddItemToBackpack(item);
                }
                else
                {
                    inventory.AddItemToPaperdoll(item);
                }
                // Removing the item from catalog.Items as well as from the stock keeps
                // GetRandomItems from offering the sold item again.
                _catalogItems[catalog].Remove(item);
                catalog.Items.Remove(item);
            }
            else if (catalog.Type == CatalogType.Catalog)
            {
                // Delivery is set for the number of days from RandomGenerator.Next(1, 15) after
                // the current time. The date from AddDays becomes the _calendarItems key that
                // Update compares against.
                int days = RandomGenerator.Next(1, 15);
                var time = DateAndTime.DateAndTimeHelper.AddDays(Repository.Game.DateAndTimeSystem.CurrentDateTime, days);
                Dictionary<Character, List<ItemInstance>> characterItems;
                if (_calendarItems.ContainsKey(time))
                {
                    characterItems = _calendarItems[time];
                }
                else
                {
                    characterItems = new Dictionary<Character, List<ItemInstance>>();
                    _calendarItems[time] = characterItems;
                }
                List<ItemInstance> itemInstances;
                if (characterItems.ContainsKey(character))
                {
                    itemInstances = characterItems[character];
                }
                else
                {
                    itemInstances = new List<ItemInstance>();
                    characterItems[character] = itemInstances;
                }
                itemInstances.Add(item);
                _catalogItems[catalog].Remove(item);
                catalog.Items.Remove(item);
            }

            // Only a None level is raised, so a buyer who already knows the item keeps the level
            // they had. For a catalog type other than Merchant or Catalog, this and the payment
            // below still run with no stock change.
            if (Repository.Game.InformationSystem.GetInformationLevel(character, item) == InformationLevel.None)
            {
                Repository.Game.InformationSystem.SetInformationLevel(character, item);
            }

            Telmero.Statistic.EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(character);
            // Money is reduced by Worth here without a balance check; CanBuyItem is the separate
            // check for that.
            entityStatistic.SetValue(Statistic.StatisticKey.Money, entityStatistic.GetValue(Statistic.StatisticKey.Money) - Repository.Game.StatisticSystem.GetEntityValue(item, Telmero.Statistic.StatisticKey.Worth));
        }

        public void SellItem(Catalog catalog, Character character, ItemInstance item)
        {
            // Catalogs do not take items back. Other types, such as Merchant, add the sold item to
            // both the stock and the catalog's Items pool and credit its Worth.
            if (catalog.Type == CatalogType.Catalog)
            {
                return;
            }
            _catalogItems[catalog].Add(item);
            catalog.Items.Add(item);
            Telmero.Statistic.EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(character);
            entityStatistic.SetValue(Statistic.StatisticKey.Money, entityStatistic.GetValue(Statistic.StatisticKey.Money) + Repository.Game.StatisticSystem.GetEntityValue(item, Telmero.Statistic.StatisticKey.Worth));
        }

        public override void Initialize()
        {
            UpdateCatalogs();
            UpdateMerchants();
        }

        public override void SaveToStream(System.IO.Stream stream)
        {
            base.SaveToStream(stream);
            // Layout: count of delivery times, then each time followed by its character-to-items
            // map, then the catalog stock. LoadFromStream reads in the same order.
            PersistEntitySerializer.WriteInt32(_calendarItems.Count, stream);
            foreach (var pair in _calendarItems)
            {
                pair.Key.SaveToStream(stream);
                PersistEntitySerializer.WriteDictionaryList(pair.Value, stream);
            }
            PersistEntitySerializer.WriteDictionaryList(_catalogItems, stream);
        }

        public override void LoadFromStream(System.IO.Stream stream)
        {
            base.LoadFromStream(stream);
            // Pending orders are cleared first, so a load replaces them instead of merging with
            // the current ones.
            _calendarItems.Clear();
            int calendarCount = PersistEntitySerializer.ReadInt32(stream);
            for (int i = 0; i < calendarCount; i++)
            {
                var time = new DateAndTime.GeneralTime();
                time.LoadFromStream(stream);
                var characterItems = new Dictionary<Character, List<ItemInstance>>();
                PersistEntitySerializer.ReadDictionaryList(characterItems, stream);
                _calendarItems[time] = characterItems;
            }
            PersistEntitySerializer.ReadDictionaryList(_catalogItems, stream);
        }

        private void UpdateCatalogs()
        {
            UpdateBuy(GetBuyList(CatalogType.Catalog), 15);
        }

        private void UpdateMerchants()
        {
            UpdateBuy(GetBuyList(CatalogType.Merchant), 20);
        }

        /// <summary>
        /// Keeps every existing item and tops up to itemCount from catalog.Items. Candidates are
        /// the pool minus items already kept; random candidates are dropped until exactly the
        /// shortfall remains. Example: itemCount 20, 12 kept, pool of 30 containing 10 of them
        /// gives 20 candidates, 12 dropped at random, 8 added, 20 in total. A pool that is too
        /// small yields fewer than itemCount, and itemCount or more kept items are returned
        /// unchanged.
        /// </summary>
        private List<ItemInstance> GetRandomItems(Catalog catalog, IEnumerable<ItemInstance> existedItems, int itemCount)
        {
            var totalList = new List<ItemInstance>();
            if (existedItems != null)
            {
                totalList.AddRange(existedItems);
            }
            if(totalList.Count < itemCount)
            {
                var newItemList = new List<ItemInstance>();
                newItemList.AddRange(catalog.Items);
                
                // remove existed items
                foreach (var existedItem in totalList)
                {
                    for (int i = newItemList.Count - 1; i >= 0; i--)
                    {
                        if (newItemList[i] == existedItem)
                        {
                            newItemList.RemoveAt(i);
                        }
                    }
                }

                // Select random items
                if (newItemList.Count > (itemCount - totalList.Count))
                {
                    while (newItemList.Count > (itemCount - totalList.Count))
                    {
                        newItemList.RemoveAt(RandomGenerator.Next(newItemList.Count));
                    }
                }
                totalList.AddRange(newItemList);
            }

            return totalList;
        }

        private List<PersistEntity> GetBuyList(CatalogType catalogType)
        {
            return Repository.Game.RootDB.GetList(typeof(Catalog), catalog => ((Catalog)catalog).Type == catalogType);
        }

        private List<Catalog> GetAvailiableBuyList(CatalogType catalogType, Character character)
        {
            var catalogs = GetBuyList(catalogType);
            var newCatalogList = new List<Catalog>();
            for (int i = 0; i < catalogs.Count; i++)
            {
                // A catalog is listed only when the character meets its Prerequisite; the order
                // follows RootDB's list.
                if (Repository.Game.PrerequisiteSystem.CheckPrerequisite(character, ((Catalog)catalogs[i]).Prerequisite))
                {
                    newCatalogList.Add((Catalog)catalogs[i]);
                }
            }

            return newCatalogList;
        }

        private void UpdateBuy(IEnumerable<PersistEntity> catalogList, int count)
        {
            foreach (Catalog catalog in catalogList)
            {
                List<ItemInstance> existedItems;
                if (_catalogItems.ContainsKey(catalog))
                {
                    // Destroyed items are filtered out before the top-up, so their slots are
                    // refilled. A catalog seen for the first time starts from nothing and gets a
                    // full random draw.
                    existedItems = PersistEntity.FilterDestroyed(_catalogItems[catalog]);
                }
                else
                {
                    existedItems = null;
                }
                _catalogItems[catalog] = GetRandomItems(catalog, existedItems, count);
            }
        }
    }
}
