/*
 * Records an enchant effect for the feedback log as the Guids of the enchanted item, the abilities
 * it received and the phemes left on it, and turns them into a sentence. CreateExtandedInfo fills
 * the Guids from an EnchantEffectEx, the stream methods persist them after the base record data,
 * and the text methods resolve them into wrapped entity references. The Guid list getters create
 * an empty list whenever the field is null, so they never return null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ContentModel;
using Telmero.Wrappers;
using Telmero.Storage;

namespace Telmero.Feedback
{
    using Ability = ContentModel.Ability;
	public class EnchantFeedbackRecordItem : EffectFeedbackRecordItem
	{
		#region ItemGuid

        private Guid _item = Guid.Empty;

		public Guid ItemGuid { get { return _item; } set { _item = value; } }

		#endregion

		public ItemInstance Item
		{
			get { return Repository.GetObject(ItemGuid) as ItemInstance; }
		}

		#region AbilitiesGuids

		private List<Guid> _abilities;

		public List<Guid> AbilitiesGuids
		{
			get
			{
				if (_abilities == null)
				{
					_abilities = new List<Guid>();
				}
				return _abilities;
			}
			set { _abilities = value; }
		}

		#endregion

		/// <summary>
		/// Builds a new list on each read and skips Guids that no longer resolve to an Ability;
		/// Phemes resolves PhemesGuids the same way.
		/// </summary>
		public List<Ability> Abilities
		{
			get
			{
				List<Ability> abilities = new List<Ability>();

				foreach (Guid abilityGuid in AbilitiesGuids)
				{
					Ability newAbility = Repository.GetObject(abilityGuid) as Ability;
					if (newAbility != null)
					{
						abilities.Add(newAbility);
					}
				}
				return abilities;
			}
		}

		#region PhemesGuids

		private List<Guid> _phemes;

		public List<Guid> PhemesGuids
		{
			get
			{
				if (_phemes == null)
				{
					_phemes = new List<Guid>();
				}
				return _phemes;
			}
			set { _phemes = value; }
		}

		#endregion

		public List<Pheme> Phemes
		{
			get
			{
				List<Pheme> phemes = new List<Pheme>();

				foreach (Guid phemeGuid in PhemesGuids)
				{
					Pheme newPheme = Repository.GetObject(phemeGuid) as Pheme;

					if (newPheme != null)
					{
						phemes.Add(newPheme);
					}
				}

				return phemes;
			}
		}

		#region SerialisationSupportOperations

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteGuid(_item, stream);

			// The ability list is written before the pheme list, and LoadFromStream must read them
			// in that order.
			PersistEntitySerializer.WriteGuidList(AbilitiesGuids, stream);
			PersistEntitySerializer.WriteGuidList(PhemesGuids, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_item = PersistEntitySerializer.ReadGuid(stream);

			AbilitiesGuids = PersistEntitySerializer.ReadGuidList(stream);
			PhemesGuids = PersistEntitySerializer.ReadGuidList(stream);
		}

		#endregion

		public override void CreateExtandedInfo(ICollectionFeedbackRecord record, EffectEx effectEx)
		{
            // Values are appended to the existing lists, so calling this twice on one record adds
            // each Guid twice. The phemes are the ones the enchant system reports for the item at
            // the moment of the call.
            ItemGuid = ((EnchantEffectEx)effectEx).Item.Guid;

			foreach (Ability ability in ((EnchantEffectEx)effectEx).Abilities)
			{
				AbilitiesGuids.Add(ability.Guid);
			}

			foreach (Pheme p in Repository.Game.EnchantSystem.GetEnchantedPhemes(((EnchantEffectEx)effectEx).Item))
			{
				PhemesGuids.Add(p.Guid);
			}

		}

		public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
		{
			string result = base.GetFirstSectionEffectFeedbackText(wrapType);

			// With abilities A and pheme P, the pieces are " with A" and " There are P
			// remaining.", which fill the "You enchanted {0}{1}.{2}" pattern after the base text;
			// an empty list drops its piece.
			result +=
				FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You enchanted {0}{1}.{2}",
					FeedbackXmlHelper.WrapEntity(wrapType, ItemGuid),
					GetEnchantAbilities(wrapType), 
					GetEnchantPhemes(wrapType));
				

			return result;
		}

		private string GetEnchantPhemes(FeedbackWrapTextType wrapType)
		{
			if (PhemesGuids.Count == 0)
			{
				return string.Empty;
			}

			return string.Format(" There are {0} remaining.", FeedbackXmlHelper.WrapEntities(wrapType, PhemesGuids));
		}

		private string GetEnchantAbilities(FeedbackWrapTextType wrapType)
		{
			if (AbilitiesGuids.Count == 0)
			{
				return string.Empty;
			}


			return string.Format(" with {0}", FeedbackXmlHelper.WrapEntities(wrapType, AbilitiesGuids));
		}
	}
}
