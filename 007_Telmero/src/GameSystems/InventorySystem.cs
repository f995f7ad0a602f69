/*
 * Keeps one inventory per character, creating it through the root database on first request, and
 * manages item durability. InitializeItem copies a template's stats, abilities and affinities onto
 * an instance. Update wears down item instances whose template durability is Used, and marks items
 * destroyed once the Durability statistic reaches zero. The durability operations scale levels by
 * 4 and work on the Durability and DurabilityMaximum statistics through the statistic system.
 * Saving writes the base data, the inventory map and then the illegal system, and loading reads
 * them back in that same order.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Telmero.Inventory;
using Telmero.Storage;
using Telmero.Statistic;

using ContentModel;

namespace Telmero.GameSystems
{
	[Serializable]
	public class InventorySystem : BaseSystem
	{
		/// <summary>
		/// Entries are added only by GetInventory and removed only by CleanoutObject, and the whole
		/// map is persisted.
		/// </summary>
		private Dictionary<Character, Telmero.Inventory.Inventory> _inventories = new Dictionary<Character, Telmero.Inventory.Inventory>();

		private IllegalSystem _illegalSystem;

		public Telmero.Inventory.Inventory GetInventory(Character character)
		{
			// DeusExMachina characters never get an inventory, so callers receive null and must
			// handle it.
			if (character is DeusExMachina)
			{
				return null ;
			}

			// The first request creates and saves a new inventory owned by the character, and
			// later calls return that same instance.
			if (!_inventories.ContainsKey(character))
			{
				Telmero.Inventory.Inventory inventory = Repository.Game.RootDB.CreateAndSaveObject<Telmero.Inventory.Inventory>();
				inventory.Owner = character;
				_inventories[character] = inventory;
			}
			return _inventories[character];
		}

		public IllegalSystem IllegalSystem
		{
			get { return _illegalSystem; }
		}

		public override void Initialize()
		{
			_illegalSystem = new IllegalSystem();
			base.Initialize();
		}

		public override void CleanoutObject(object cleanoutObject)
		{
			// Only a character with a stored inventory is handled; the entry is removed before the
			// inventory is disposed, so the map does not hold a disposed inventory.
			if (cleanoutObject is Character && _inventories.ContainsKey((Character)cleanoutObject))
			{
				Telmero.Inventory.Inventory inventory = _inventories[(Character)cleanoutObject];
				_inventories.Remove((Character)cleanoutObject);
				inventory.Dispose();
			}
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WriteDictionary<Character, Telmero.Inventory.Inventory>(_inventories, stream);
			_illegalSystem.SaveToStream(stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			PersistEntitySerializer.ReadDictionary<Character, Telmero.Inventory.Inventory>(_inventories, stream);

			// A new IllegalSystem is built before loading into it, replacing whatever Initialize
			// created.
			_illegalSystem = new IllegalSystem();
			_illegalSystem.LoadFromStream(stream);
		}

		public void InitializeItem(ItemInstance itemInstance)
		{
			// A null instance or a missing template leaves the instance untouched.
			if (itemInstance != null && itemInstance.Template != null)
			{
				itemInstance.Size = itemInstance.Template.Size;
				itemInstance.Concealability = itemInstance.Template.Concealability;
				itemInstance.Quality = itemInstance.Template.Quality;
				itemInstance.Worth = itemInstance.Template.Worth;
				itemInstance.Illegal = itemInstance.Template.Illegal;
				itemInstance.DurabilityMagnitude = itemInstance.Template.DurabilityMagnitude;
				itemInstance.DurabilityMaximum = itemInstance.Template.DurabilityMaximum;

				// Abilities and affinities are appended rather than replaced, so calling this
				// twice on one instance adds the template's entries again.
				foreach(ItemAbility ability in itemInstance.Template.Abilities)
				{
					itemInstance.Abilities.Add(ability);
				}
				foreach (Affinity affinity in itemInstance.Template.Affinities)
				{
					itemInstance.Affinities.Add(affinity);
				}
			}
		}

		public void Update()
		{
			IList<PersistEntity> itemInstances = Repository.GetList(typeof (ItemInstance));
			foreach (ItemInstance itemInstance in itemInstances)
			{
				EntityStatistic itemEntityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(itemInstance);
				int value = itemEntityStatistic.GetValue(StatisticKey.Durability);

				// Only Used templates lose a point per call; for example, a Durability of 1
				// becomes 0 and the item is marked destroyed. Other items are still marked
				// destroyed if their value is already 0 or below.
				if (itemInstance.Template != null && itemInstance.Template.Durability == DurabilityType.Used)
				{
					value -= 1;
					itemEntityStatistic.SetValue(StatisticKey.Durability, value);
				}
				if (value <= 0)
				{
					itemInstance.IsDestroyed = true;
				}
			}
		}

		public SystemExecutionResult IncreaseDurability(PersistEntity initiator, PersistEntity item,
			int levels, ExistenceCondition condition)
		{
			EntityStatistic es = Repository.Game.StatisticSystem.GetEntityStatistic(item);
			// Each level is worth 4 durability points, so levels = 2 adds 8 and a negative level
			// subtracts; the condition is passed through to the statistic system.
			es.ChangeValue(StatisticKey.Durability, condition, levels * 4);
			if (es.GetValue(StatisticKey.Durability) <= 0)
			{
				item.IsDestroyed = true;
			}
			return SystemExecutionResult.Success;
		}
		public SystemExecutionResult IncreaseDurabilityMaximum(PersistEntity initiator, PersistEntity item,
			int levels, ExistenceCondition condition)
		{
			EntityStatistic es = Repository.Game.StatisticSystem.GetEntityStatistic(item);
			es.ChangeValue(StatisticKey.DurabilityMaximum, condition, levels * 4);
			return SystemExecutionResult.Success;
		}
		public SystemExecutionResult ExpandDurability(PersistEntity initiator, PersistEntity item, int levels)
		{
			EntityStatistic es = Repository.Game.StatisticSystem.GetEntityStatistic(item);
			int maximum = es.GetValue(StatisticKey.DurabilityMaximum);
			int magnitude;
			// Durability becomes the stored DurabilityMagnitude plus 4 per level, and an entity
			// that is neither ItemInstance nor Item fails without change.
			if (item is ItemInstance)
			{
				magnitude = ((ItemInstance)item).DurabilityMagnitude + levels*4;
			}
			else if (item is Item)
			{
				magnitude = ((Item)item).DurabilityMagnitude + levels * 4;
			}
			else return SystemExecutionResult.DefaultFailure;
			// For a positive level the call fails if the magnitude already exceeds the maximum
			// statistic; otherwise it clamps. For example, magnitude 10, maximum 16 and levels 2
			// gives 18, clamped to 16. Non-positive levels skip both checks.
			if (levels > 0)
			{
				if (magnitude - levels * 4 > maximum)
				{
					return SystemExecutionResult.DefaultFailure;
				}
				if(magnitude > maximum)
				{
					magnitude = maximum;
				}
			}
			es.SetValue(StatisticKey.Durability, magnitude);
			if (es.GetValue(StatisticKey.Durability) <= 0)
			{
				item.IsDestroyed = true;
			}
			return SystemExecutionResult.Success;
		}
		/// <summary>
		/// Sets the DurabilityMaximum statistic to the stored DurabilityMaximum plus 4 per level,
		/// with no clamping and no destruction check.
		/// </summary>
		public SystemExecutionResult ExpandDurabilityMaximum(PersistEntity initiator, PersistEntity item, int levels)
		{
			EntityStatistic es = Repository.Game.StatisticSystem.GetEntityStatistic(item);
			int maximum;
			if (item is ItemInstance)
			{
				maximum = ((ItemInstance)item).DurabilityMaximum + levels*4;
			}
			else if (item is Item)
			{
				maximum = ((Item)item).DurabilityMaximum + levels*4;
			}
			else return SystemExecutionResult.DefaultFailure;
			es.SetValue(StatisticKey.DurabilityMaximum, maximum);
			return SystemExecutionResult.Success;
		}
		/// <summary>
		/// Sets Durability to level times 4 under the given condition, so level 0 gives 0 and
		/// destroys the item.
		/// </summary>
		public SystemExecutionResult SetDurability(PersistEntity initiator, PersistEntity item, int level,
			ExistenceCondition condition)
		{
			EntityStatistic es = Repository.Game.StatisticSystem.GetEntityStatistic(item);
			es.SetValue(StatisticKey.Durability, condition, level*4);
			if (es.GetValue(StatisticKey.Durability) <= 0)
			{
				item.IsDestroyed = true;
			}
			return SystemExecutionResult.Success;
		}
		/// <summary>
		/// Works like SetDurability but for the maximum, and a zero or negative result does not
		/// destroy the item.
		/// </summary>
		public SystemExecutionResult SetDurabilityMaximum(PersistEntity initiator, PersistEntity item, int level,
			ExistenceCondition condition)
		{
			EntityStatistic es = Repository.Game.StatisticSystem.GetEntityStatistic(item);
			es.SetValue(StatisticKey.DurabilityMaximum, condition, level*4);
			return SystemExecutionResult.Success;
		}
	}
}
