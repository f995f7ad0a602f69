namespace Telmero.Inventory
{
	using System;
	using System.Collections.Generic;
	using Telmero.GameSystems;
	using Telmero.Statistic;
	using Telmero.Storage;
	using ContentModel;

	/// <summary>
	/// Класс, представляющий инвентарь игрока, NPC.
	/// </summary>
	[Serializable]
	public class Inventory : PersistEntity
	{
		private List<ItemInstance> _paperdollItems = new List<ItemInstance>();
		private List<ItemInstance> _backpackItems = new List<ItemInstance>();
		private List<ItemInstance> _wardrobeItems = new List<ItemInstance>();

		#region Свойства

		/// <summary>
		/// Владелец инвентаря.
		/// </summary>
		public Character Owner
		{
			get { return _owner; }
			set
			{
				_owner = value;
				// Assigning an owner moves every item in the character's own list into the
				// wardrobe, then empties that list. Setting the owner twice keeps items already
				// moved and adds nothing new, since the list is then empty.
				_wardrobeItems.AddRange(_owner.Items);
				_owner.Items.Clear();
			}
		}

		private Character _owner;

		/// <summary>
		/// Ограничение для размера, можно переносить всего предметов размера не более удвоенной силы.
		/// </summary>
		public int SizeLimit
		{
			// The size limit is twice the owner's Strength statistic. For example, Strength 5 lets
			// the paperdoll and backpack together hold items of total size up to 10. The wardrobe
			// never counts toward it.
			get { return Repository.Game.StatisticSystem.GetEntityStatistic(_owner).GetValue(StatisticKey.Strength) * 2; }
		}

		/// <summary>
		/// Ограничение для незаметности, можно переносить
		/// предметов, имеющих незаметность не более удвоенной тонкости.
		/// </summary>
		public int ConcealabilityLimit
		{
			// The concealability limit is twice the owner's Finesse statistic. For example,
			// Finesse 4 gives a limit of 8. None of the checks in this class compare against it.
			get { return Repository.Game.StatisticSystem.GetEntityStatistic(_owner).GetValue(StatisticKey.Finesse) * 2; }
		}

		/// <summary>
		/// Предметы, которые персонаж экипирует на себя.
		/// </summary>
		public List<ItemInstance> Paperdoll
		{
			// Each call builds its list by filtering out destroyed items. The stored list keeps
			// them, so adding to the returned list does not change the inventory.
			get { return FilterDestroyed(_paperdollItems); }
		}

		/// <summary>
		/// Предметы, которые персонаж кладет в рюкзак.
		/// </summary>
		public List<ItemInstance> Backpack
		{
			get { return FilterDestroyed(_backpackItems); }
		}

		/// <summary>
		/// Предметы, которые персонаж хранит в гардеробе.
		/// </summary>
		public List<ItemInstance> Wardrobe
		{
			get { return FilterDestroyed(_wardrobeItems); }
		}

		/// <summary>
		/// Carried items are the paperdoll plus the backpack, in that order. The wardrobe is
		/// excluded, just as it is excluded from the size totals.
		/// </summary>
		public List<ItemInstance> InventoryItems
		{
			get
			{
				List<ItemInstance> items = new List<ItemInstance>();
				items.AddRange(Paperdoll);
				items.AddRange(Backpack);
				return items;
			}
		}

		public bool IsItemInstanceInInventory(List<ItemInstance> inventory, ItemInstance itemInstance)
		{
			if (inventory == null || itemInstance == null)
			{
				return false;
			}

			foreach (var placingItem in inventory)
			{
				// Items are compared by reference, so an equal but distinct instance does not
				// match.
				if (placingItem == itemInstance)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// One instance of the template is picked at random when several match. The result is null
		/// when the list or template is null.
		/// </summary>
		public PersistEntity FindItemInstance(List<ItemInstance> inventory, Item item_template)
		{
			if (inventory == null || item_template == null)
			{
				return null;
			}

			List<ItemInstance> item_instances = new List<ItemInstance>();
			foreach (var placing_item in inventory)
			{
				if (placing_item.Template == item_template)
				{
					item_instances.Add(placing_item);
				}
			}

			// Templates are compared by reference. The list may hold destroyed items, because
			// callers pass whatever list they choose.
			return RootDB.GetRandomObject(item_instances) as ItemInstance;
		}

		#endregion Свойства

		#region Проверка возможности добавления объектов

		/// <summary>
		/// Возвращает размер всех предметов на персонаже.
		/// </summary>
		public int GetPaperdollSize()
		{
			return GetSize(Paperdoll);
		}

		/// <summary>
		/// Возвращает размер всех предметов в рюкзаке.
		/// </summary>
		public int GetBackpackSize()
		{
			return GetSize(Backpack);
		}

		/// <summary>
		/// Возвращает размер всех предметов в инвентаре.
		/// </summary>
		public int GetInventorySize()
		{
			return GetPaperdollSize() + GetBackpackSize();
		}

		/// <summary>
		/// Возвращает общую незаметность всех предметов в инвентаре.
		/// </summary>
		public int GetConcealability()
		{
			return GetConcealability(Paperdoll) + GetConcealability(Backpack);
		}

		/// <summary>
		/// Проверка возможности переноса предмета из рюкзака в одежду.
		/// </summary>
		/// <param name="item">Предмет</param>
		/// <returns>Да\Нет</returns>
		public bool IsPossibleTransferItemFromBackPackToPaperdoll(ItemInstance item)
		{
			// Moving an item out of the backpack adds no net size to the carried total, so only
			// the per-type count is checked.
			return CanAddByMagnitude(item);
		}

		/// <summary>
		/// Проверка возможности добавления предмета в одежду.
		/// </summary>
		/// <param name="item">Предмет</param>
		/// <returns>Да\Нет</returns>
		public bool IsPossibleAddItemToPaperdoll(ItemInstance item)
		{
			// A new item must fit under the size limit and must not exceed the count allowed for
			// its type.
			return CanAddToInventory(item) && CanAddByMagnitude(item);
		}

		/// <summary>
		/// Проверка возможности добавления предмета в рюкзак.
		/// </summary>
		/// <param name="item">Предмет</param>
		/// <returns>Да\Нет</returns>
		public bool IsPossibleAddItemToBackpack(ItemInstance item)
		{
			return CanAddToInventory(item);
		}

		public bool IsPossibleAddItemToWardrobe(ItemInstance item)
		{
			// The wardrobe has no size or type limit.
			return true;
		}

		#endregion Проверка возможности добавления объектов

		#region Добавление объектов

		/// <summary>
		/// Добавляет предмет в экипировку.
		/// </summary>
		/// <param name="item">Предмет</param>
		public void AddItemToPaperdoll(ItemInstance item)
		{
			// Items without a template are silently ignored, here and in the other Add methods.
			if (item != null && item.Template != null)
			{
				_paperdollItems.Add(item);
				// An inventory condition ties the item's abilities to the owner. Removing the item
				// from the paperdoll later finds contexts through this condition and destroys
				// them.
				InventoryCondition ic = Repository.Game.RootDB.CreateAndSaveObject<InventoryCondition>();
				ic.Inventory = this;
				ic.Item = item;
				Repository.Game.AbilitySystem.AddPersistentAbilitiesToStatistic(_owner, ic,
					Repository.Game.StatisticSystem.GetEntityStatistic(item).GetValues(StatisticKey.Abilities));
			}
		}

		/// <summary>
		/// Возвращает предметы в одежде, принадлежащие данному типу.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public List<ItemInstance> GetPaperdollItems(ItemType type)
		{
			List<ItemInstance> items = new List<ItemInstance>();
			foreach (ItemInstance item in Paperdoll)
			{
				if (item.Template != null && item.Template.ItemType == type)
				{
					items.Add(item);
				}
			}

			return items;
		}

		/// <summary>
		/// Добавляет предмет в рюкзак.
		/// </summary>
		/// <param name="item">Предмет</param>
		public void AddItemToBackpack(ItemInstance item)
		{
			if (item != null && item.Template != null)
			{
				_backpackItems.Add(item);
			}
		}

		/// <summary>
		/// Добавляет предмет в гардероб.
		/// </summary>
		/// <param name="item"></param>
		public void AddItemToWardrobe(ItemInstance item)
		{
			if (item != null && item.Template != null)
			{
				_wardrobeItems.Add(item);
			}
		}

		#endregion Добавление объектов

		#region Удаление объектов

		/// <summary>
		/// Удаляет предмет из одежды.
		/// </summary>
		/// <param name="item">Предмет</param>
		public void RemoveItemFromPaperdoll(ItemInstance item)
		{
			// Only unequipping from the paperdoll tears down abilities; the backpack and wardrobe
			// removals only touch the list. Removing an item that is not present still runs the
			// cleanup below.
			_paperdollItems.Remove(item);

			// Избавляемся от контекстов, связанных с этим предметом
			List<Storage.ExecutionContext> contexts = Repository.Game.AbilitySystem.GetContextList(ContextState.Started,
				ContextState.Waiting);
			if (contexts != null)
			{
				foreach (Storage.ExecutionContext context in contexts)
				{
					if (context.Condition is Telmero.Ability.AbilityExistenceCondition &&
						((Telmero.Ability.AbilityExistenceCondition)context.Condition).ChildCondition is InventoryCondition &&
						((InventoryCondition)((Telmero.Ability.AbilityExistenceCondition)context.Condition).ChildCondition).Item == item)
					{
						// Only contexts whose existence condition wraps an inventory condition for
						// this exact item instance are destroyed.
						context.Condition.Destroy();
					}
				}
			}

			// Делаем апдейт скилов и статистики, т.к. изменились абилки
			foreach (ActorSkill skill in Repository.Game.SkillSystem.GetActorSkills(_owner))
			{
				// Skill statistics are refreshed before the owner's own statistic.
				Repository.Game.StatisticSystem.GetEntityStatistic(skill).Update();
			}
			Repository.Game.StatisticSystem.GetEntityStatistic(_owner).Update();

			// Очищаем мусор от контекстов у абилок
			Repository.Game.AbilitySystem.RemoveUpdate();
		}

		/// <summary>
		/// Удаляет предмет из рюкзака.
		/// </summary>
		/// <param name="item">Предмет</param>
		public void RemoveItemFromBackpack(ItemInstance item)
		{
			_backpackItems.Remove(item);
		}

		/// <summary>
		/// Удаляет предмет из гардероба.
		/// </summary>
		/// <param name="item"></param>
		public void RemoveItemFromWardrobe(ItemInstance item)
		{
			_wardrobeItems.Remove(item);
		}

		#endregion Удаление объектов

		/// <summary>
		/// Массив, хранящий типы предметов, которые можно экипировать.
		/// </summary>
		/// <returns>Массив типов экипировки</returns>
		public List<ItemType> GetItemTypesForPaperdoll()
		{
			// Types are gathered from all three areas, wardrobe included, so the slot list covers
			// everything the character owns.
			List<ItemInstance> items = new List<ItemInstance>();

			items.AddRange(Paperdoll);
			items.AddRange(Backpack);
			items.AddRange(Wardrobe);

			return GetItemTypesForPaperdoll(items);
		}

		/// <summary>
		/// Сортирует типы слотов
		/// Сортировка выполняется по имени, затем по магнитуде 
		/// </summary>
		/// <param name="items">Предметы, типы которых сортируются</param>
		/// <returns>Возвращает отсортированный список типов</returns>
		private List<ItemType> GetItemTypesForPaperdoll(List<ItemInstance> items)
		{
			List<ItemType> types = new List<ItemType>();

			ItemType it;
			foreach (ItemInstance item in items)
			{
				it = item.Template != null ? item.Template.ItemType : null;
				// Each type appears once. Types with magnitude 0 or less never get a slot,
				// matching the check in CanAddByMagnitude.
				if (it != null && !(types.Contains(it)) && it.Magnitude > 0)
				{
					types.Add(it);
				}
			}

			types.Sort(ItemTypeComparison);
			return types;
		}

		private int ItemTypeComparison(ItemType it1, ItemType it2)
		{
			// Types sort by display name first, then by magnitude. For example, two "Ring" types
			// with magnitudes 2 and 1 come out as 1, then 2.
			if (it1.DisplayName != it2.DisplayName)
			{
				return it1.DisplayName.CompareTo(it2.DisplayName);
			}
			else
			{
				return it1.Magnitude.CompareTo(it2.Magnitude);
			}
		}

		/// <summary>
		/// After this call the lists are null, so any further use of the inventory throws.
		/// </summary>
		public override void Dispose()
		{
			_owner = null;
			_paperdollItems.Clear();
			_backpackItems.Clear();
			_wardrobeItems.Clear();
			_paperdollItems = null;
			_backpackItems = null;
			_wardrobeItems = null;
		}

		#region работа с потоками

		/// <summary>
		/// The field order here must match LoadFromStream exactly: owner, paperdoll, backpack,
		/// wardrobe.
		/// </summary>
		public override void SaveToStream(System.IO.Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WritePersistEntity(_owner, stream);
			PersistEntitySerializer.WritePersistEntityList(_paperdollItems, stream);
			PersistEntitySerializer.WritePersistEntityList(_backpackItems, stream);
			PersistEntitySerializer.WritePersistEntityList(_wardrobeItems, stream);
		}

		public override void LoadFromStream(System.IO.Stream stream)
		{
			base.LoadFromStream(stream);

			// Fields are assigned directly, bypassing the Owner setter, so loading does not move
			// the character's items into the wardrobe again.
			_owner = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
			_paperdollItems = PersistEntitySerializer.ReadPersistEntityList<ItemInstance>(stream);
			_backpackItems = PersistEntitySerializer.ReadPersistEntityList<ItemInstance>(stream);
			_wardrobeItems = PersistEntitySerializer.ReadPersistEntityList<ItemInstance>(stream);
		}

		#endregion работа с потоками

		#region Закрытые методы класса

		private int GetSize(List<ItemInstance> items)
		{
			int size = 0;
			foreach (ItemInstance item in items)
			{
				// The Size statistic is summed over all items. Totals are unbounded int addition.
				size = size + Repository.Game.StatisticSystem.GetEntityValue(item, StatisticKey.Size);
			}
			return size;
		}

		private int GetConcealability(List<ItemInstance> items)
		{
			int concealability = 0;
			foreach (ItemInstance item in items)
			{
				concealability = concealability + Repository.Game.StatisticSystem.GetEntityValue(item, StatisticKey.Concealability);
			}
			return concealability;
		}

		/// <summary>
		/// Проверка возможности добавления предмета в инвентарь по размеру.
		/// </summary>
		/// <param name="item">Предмет</param>
		/// <returns>Да\Нет</returns>
		private bool CanAddToInventory(ItemInstance item)
		{
			int size = Repository.Game.StatisticSystem.GetEntityValue(item, StatisticKey.Size);
			
			// The limit is inclusive. For example, with a limit of 10 and 7 already carried, an
			// item of size 3 fits but an item of size 4 does not.
			return GetInventorySize() + size <= SizeLimit;
		}

		/// <summary>
		/// Возвращает кол-во предметов, принадлежащих к типу ItemType, в списке предметов.
		/// </summary>
		/// <param name="items">Список предметов</param>
		/// <param name="itemType">Тип предмета</param>
		private int GetItemTypeCount(List<ItemInstance> items, ItemType itemType)
		{
			int count = 0;

			foreach (ItemInstance item in items)
			{
				if (item.Template != null && item.Template.ItemType == itemType)
				{
					++count;
				}
			}

			return count;
		}

		/// <summary>
		/// Проверка возможности добавления предмета в инвентарь по владению предметами определенного типа.
		/// </summary>
		/// <param name="item">Предмет</param>
		/// <returns>Да\Нет</returns>
		private bool CanAddByMagnitude(ItemInstance item)
		{
			// Magnitude is the number of items of that type that may be worn at once. A missing
			// type, or a magnitude below 1, forbids equipping.
			if (item == null || item.Template == null || item.Template.ItemType == null || item.Template.ItemType.Magnitude < 1)
			{
				return false;
			}

			// Only worn items count. For example, with magnitude 2 and two items of the type
			// already worn, a third is refused.
			if (GetItemTypeCount(Paperdoll, item.Template.ItemType) < item.Template.ItemType.Magnitude)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		#endregion Закрытые методы класса
	}
}
