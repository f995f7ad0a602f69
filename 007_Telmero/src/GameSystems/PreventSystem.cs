/*
 * Records what a character is prevented from using or undergoing and answers whether a prevention
 * applies. Each prevention is stored under a key pairing the character with either an EffectType
 * or a persistent entity, together with an existence condition. That dictionary is advanced by
 * this system's Update. The item, pheme and effect checks build on IsPrevented by also testing
 * related subjects such as an item's template and type or a pheme's spell types. Initialize
 * creates three named subjects, Control, Movement and Stress, which are saved and loaded after the
 * prevention data.
 */
using System;
using System.IO;

using Telmero.Storage;
using Telmero.Statistic;
using Telmero.Inventory;
using Telmero.Effects;
using Telmero.Prevent;

using ContentModel;

namespace Telmero.GameSystems
{
	[Serializable]
	public class PreventSystem:BaseSystem
	{
		/// <summary>
		/// Lookups build a fresh key and test membership, so matching a stored key relies on the
		/// key types' own equality.
		/// </summary>
		private InUseExistenceConditionDictionarySystem<BaseTwoObjectKey> _prevented = new InUseExistenceConditionDictionarySystem<BaseTwoObjectKey>();

		public PreventSubject Control;
		public PreventSubject Movement;
		public PreventSubject Stress;
		
		public override void Initialize()
		{
			base.Initialize();
			Control = Repository.Game.RootDB.CreateAndSaveObject<PreventSubject>();
			Control.DisplayName = "Control";
			Movement = Repository.Game.RootDB.CreateAndSaveObject<PreventSubject>();
			Movement.DisplayName = "Movement";
			Stress = Repository.Game.RootDB.CreateAndSaveObject<PreventSubject>();
			Stress.DisplayName = "Stress";
		}

		public void Update()
		{
			_prevented.Update();
		}

		public void Prevent(Character character, object subject, ExistenceCondition condition)
		{
			// Any null argument makes the call do nothing, and subjects that are neither
			// EffectType nor PersistEntity are also ignored.
			if (character == null || subject == null || condition == null)
			{
				return;
			}
			else if (subject is EffectType)
			{
				// EffectType subjects are tested before PersistEntity and get their own key type.
				EffectTypeTwoObjectKey twoObjectKey = Repository.Game.RootDB.CreateAndSaveObject<EffectTypeTwoObjectKey>();
				twoObjectKey.FirstObject = character;
				twoObjectKey.SecondObject = (EffectType)subject;
				_prevented.Add(twoObjectKey, condition);
			}
			else if(subject is PersistEntity)
			{
				TwoObjectKey twoObjectKey = Repository.Game.RootDB.CreateAndSaveObject<TwoObjectKey>();
				twoObjectKey.FirstObject = character;
				twoObjectKey.SecondObject = (PersistEntity)subject;
				_prevented.Add(twoObjectKey, condition);
			}
		}

		public bool IsPrevented(Character character, object subject)
		{
			if(character == null || subject == null)
			{
				return false;
			}
			// Builds a key of the same shape that Prevent stores for this subject type and checks
			// membership; other subject types are never prevented.
			if (subject is EffectType)
			{
				EffectTypeTwoObjectKey twoObjectKey = Repository.Game.RootDB.CreateAndSaveObject<EffectTypeTwoObjectKey>();
				twoObjectKey.FirstObject = character;
				twoObjectKey.SecondObject = (EffectType) subject;
				return _prevented.ContainsKey(twoObjectKey);
			}
			else if (subject is PersistEntity)
			{
				TwoObjectKey twoObjectKey = Repository.Game.RootDB.CreateAndSaveObject<TwoObjectKey>();
				twoObjectKey.FirstObject = character;
				twoObjectKey.SecondObject = (PersistEntity) subject;
				return _prevented.ContainsKey(twoObjectKey);
			}
			else return false;
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			_prevented.SaveToStream(stream);

			// Subjects are written after the prevention data and must be read back in the same
			// order.
			PersistEntitySerializer.WritePersistEntity(Control, stream);
			PersistEntitySerializer.WritePersistEntity(Movement, stream);
			PersistEntitySerializer.WritePersistEntity(Stress, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_prevented.LoadFromStream(stream);

			Control = PersistEntitySerializer.ReadPersistEntity<PreventSubject>(stream);
			Movement = PersistEntitySerializer.ReadPersistEntity<PreventSubject>(stream);
			Stress = PersistEntitySerializer.ReadPersistEntity<PreventSubject>(stream);
		}

		/// <summary>
		/// Checks the instance, then its template, then the template's item type, and a prevention
		/// on any one of them blocks the item.
		/// </summary>
		public bool IsItemPrevented(Character character, ItemInstance instance)
		{
			if (IsPrevented(character, instance))
			{
				return true;
			}
			if(instance.Template != null)
			{
				if (IsPrevented(character, instance.Template))
				{
					return true;
				}
				if(IsPrevented(character, instance.Template.ItemType))
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// A pheme is prevented directly or when any one of its spell types is prevented.
		/// </summary>
		public bool IsPhemePrevented(Character character, Pheme pheme)
		{
			if (IsPrevented(character, pheme))
			{
				return true;
			}
			foreach(PhemeSpellType phemeSpellType in pheme.SpellTypes)
			{
				if(IsPrevented(character, phemeSpellType.SpellType))
				{
					return true;
				}
			}
			return false;
		}
		
		public bool IsEffectPrevented(Character character, EffectType effectType)
		{
			// The Control effect is also blocked by a prevention recorded against
			// PreventSubject.Control.
			if(effectType == EffectType.Control && IsPrevented(character, PreventSubject.Control))
			{
				return true;
			}
			return IsPrevented(character, effectType);
		}
	}
}
