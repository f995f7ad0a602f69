/*
 * Describes one section of an effect's feedback and turns it into a readable phrase. The base
 * class keeps a title, which is the first field of the serialized form, and offers an empty entity
 * list that subclasses widen for link creation. To build the text it tests the runtime type of the
 * instance against three section kinds, resolves the stored Guids through Repository, and wraps
 * entity references with FeedbackXmlHelper for the given wrap type. TwoEntitiesEffectSectionInfo
 * stores two Guids and resolves them again on each property read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ContentModel;
using Telmero.Storage;

namespace Telmero.Feedback
{
    using Ability = ContentModel.Ability;
	/// <summary>
	/// Subclasses that override SaveToStream and LoadFromStream must call the base first, because
	/// the title is the first value in the stream and both methods must handle fields in the same
	/// order.
	/// </summary>
	public abstract class EffectSectionInfo 
	{
		private string _title = string.Empty;
		public string Title { get { return _title; } set { _title = value; } }

		#region ServiceString
		//virtual get entities for link creation
		public virtual List<PersistEntity> GetEntities()
		{
			// Returns a new empty list on each call, so callers may add to the result without
			// affecting later calls.
			return new List<PersistEntity>();
		}

		//Serizlization mapping
		public virtual void SaveToStream(Stream stream)
		{
			PersistEntitySerializer.WriteString(_title, stream);
		}

		//Serizlization mapping
		public virtual void LoadFromStream(Stream stream)
		{
			_title = PersistEntitySerializer.ReadString(stream);
		}

		#region GetEffectSectionInfoText
		/// <summary>
		/// Get effect section info full text
		/// </summary>
		public string GetEffectSectionInfoText(FeedbackWrapTextType wrapType)
		{
			// The branches below pick the phrase by runtime type; any other section type, and any
			// case that no branch matches, falls through to string.Empty at the end.
			EffectSectionInfo currentSectionInfo = this;

			if (currentSectionInfo is EntityEffectSectionInfo)
			{
				// An empty Guid means no entity is attached, so only the title is shown.
				if (((EntityEffectSectionInfo) currentSectionInfo).EntityGuid == Guid.Empty)
					return currentSectionInfo.Title;

				PersistEntity entity = Repository.GetObject(((EntityEffectSectionInfo) currentSectionInfo).EntityGuid);
				// Attribute entities are shown by title alone, without the entity reference.
				if (entity is ContentModel.Attribute)
					return currentSectionInfo.Title;

				if (!string.IsNullOrEmpty(currentSectionInfo.Title))
				{
					// Characters take a possessive form: a character with the title "Health" gives
					// "<wrapped character>'s Health", while other entities give "<wrapped entity>
					// Health".
					if (((EntityEffectSectionInfo) currentSectionInfo).Entity is Character)
						return string.Format("{0}'s {1}", FeedbackXmlHelper.WrapEntity(wrapType, ((EntityEffectSectionInfo) currentSectionInfo).EntityGuid), currentSectionInfo.Title);
					return string.Format("{0} {1}", FeedbackXmlHelper.WrapEntity(wrapType, ((EntityEffectSectionInfo) currentSectionInfo).EntityGuid), currentSectionInfo.Title);
				}
				return FeedbackXmlHelper.WrapEntity(wrapType, ((EntityEffectSectionInfo) currentSectionInfo).EntityGuid);
			}

			if (currentSectionInfo is TwoEntitiesEffectSectionInfo)
			{
				// Each side goes through GetEntityText, so the player reads as "yourself" and a
				// Guid that does not resolve leaves that side empty, e.g. "between yourself and
				// <wrapped B>".
				return string.Format("between {0} and {1}",
					GetEntityText(wrapType, ((TwoEntitiesEffectSectionInfo) currentSectionInfo).FirstEntity),
					GetEntityText(wrapType, ((TwoEntitiesEffectSectionInfo) currentSectionInfo).SecondEntity));
			}

			if (currentSectionInfo is PresenceEntitiesEffectSectionInfo)
			{
				PresenceEntitiesEffectSectionInfo presenceEntitySectionInfo =
					(PresenceEntitiesEffectSectionInfo)currentSectionInfo;

				PersistEntity ownerEntity = presenceEntitySectionInfo.OwnerEntity;

				// Only the first Guid in EntitiesGuids decides the category phrase; the other
				// Guids do not affect the text, and an empty list yields string.Empty.
				if (presenceEntitySectionInfo.EntitiesGuids.Count > 0)
				{
					PersistEntity entity = Repository.GetObject(presenceEntitySectionInfo.EntitiesGuids[0]);

					//Character
					if (entity is Character)
					{
						// When OwnerExtendedInfo is set, it replaces the default "Students" group
						// name.
						string ownerEntityText = "Students";
						if (!string.IsNullOrEmpty(presenceEntitySectionInfo.OwnerExtendedInfo))
							ownerEntityText = presenceEntitySectionInfo.OwnerExtendedInfo;

						string text;
						if ((ownerEntity is College) || (ownerEntity is Clazz))
						{
							text = string.Format("{0} of {1}",
								ownerEntityText,
								FeedbackXmlHelper.WrapEntity(wrapType, ((PresenceEntitiesEffectSectionInfo)currentSectionInfo).OwnerEntityGuid));
						}
						else
                            if (ownerEntity is Clique)
							{
							text = string.Format("{0} in {1}",
								ownerEntityText,
								FeedbackXmlHelper.WrapEntity(wrapType, ((PresenceEntitiesEffectSectionInfo)currentSectionInfo).OwnerEntityGuid));
						}
						else
						{
							text = string.Format("{0}",
								ownerEntityText);
						}
						// Rival groups are renamed. OwnerExtendedInfo "Rival Students" with a
						// Clique owner C gives "Rival Students in C", then "Students in C", then
						// "Rivals in C", which is returned as "All Rivals in C". The check is
						// case-sensitive and covers the whole text, including the wrapped owner.
						if (text.Contains("Rival"))
						{
							text = text.Replace("Rival ", string.Empty);
							text = text.Replace("Students", "Rivals");
						}
						return string.Format("All {0}", text);
					}

					//Familiar
					if (entity is Familiar)
					{
						if (ownerEntity is College)
							return string.Format("All Familiars of {0}",
								FeedbackXmlHelper.WrapEntity(wrapType, ((PresenceEntitiesEffectSectionInfo)currentSectionInfo).OwnerEntityGuid));
						if (ownerEntity is FamiliarType || ownerEntity is BreedType)
							return string.Format("All {0} Familiars",
								FeedbackXmlHelper.WrapEntity(wrapType, ((PresenceEntitiesEffectSectionInfo)currentSectionInfo).OwnerEntityGuid));
						return "All Familiars";
					}
					//Monster
					if (entity is Monster)
					{
						if (ownerEntity is MonsterType)
							return string.Format("{0} Monsters",
							FeedbackXmlHelper.WrapEntity(wrapType, ((PresenceEntitiesEffectSectionInfo)currentSectionInfo).OwnerEntityGuid));
						return "All Monsters";
					}
					//Item
					if ((entity is Item) || (entity is ItemInstance))
					{
						if (ownerEntity is ItemType)
							return string.Format("{0} Items",
								FeedbackXmlHelper.WrapEntity(wrapType, ((PresenceEntitiesEffectSectionInfo)currentSectionInfo).OwnerEntityGuid));
						// Without an ItemType owner, any extended info text is returned as it is,
						// without the "All" prefix.
						if (!string.IsNullOrEmpty(presenceEntitySectionInfo.OwnerExtendedInfo))
							return presenceEntitySectionInfo.OwnerExtendedInfo;
						return "All Items";
					}
					//Spell
					if (entity is Spell)
					{
						if (ownerEntity == null)
							return "All Spells";
						return string.Format("All Spells of {0}",
							FeedbackXmlHelper.WrapEntity(wrapType, ((PresenceEntitiesEffectSectionInfo)currentSectionInfo).OwnerEntityGuid));
					}
					//Skill
					if (entity is Skill)
					{
						if (ownerEntity == null)
							return "All Skills";
						return string.Format("All Skills of {0}",
							FeedbackXmlHelper.WrapEntity(wrapType, ((PresenceEntitiesEffectSectionInfo)currentSectionInfo).OwnerEntityGuid));
					}
					//Emotion
					if (entity is Emotion)
					{
						return "All Emotions";
					}
					//Locations
					if (entity is Location)
					{
						// Location entities are phrased as visitation rights, narrowed to the
						// owner when it is a Region.
						if (ownerEntity is Region)
							return string.Format("All Visitation Rights of {0}",
								FeedbackXmlHelper.WrapEntity(wrapType, ((PresenceEntitiesEffectSectionInfo)currentSectionInfo).OwnerEntityGuid));
						return "All Visitation Rights";
					}
					if (entity is Ability)
					{
						if (ownerEntity is ActionType)
							return string.Format("All {0} Abilities",
								FeedbackXmlHelper.WrapEntity(wrapType, ((PresenceEntitiesEffectSectionInfo)currentSectionInfo).OwnerEntityGuid));
						return "All Abilities";
					}
					if (entity is ContentModel.Action)
					{
						if (ownerEntity is ActionType)
							return string.Format("All {0} Actions",
								FeedbackXmlHelper.WrapEntity(wrapType, ((PresenceEntitiesEffectSectionInfo)currentSectionInfo).OwnerEntityGuid));
						return "All Actions";
					}
				}
			}
			return string.Empty;
		}

		private object GetEntityText(FeedbackWrapTextType wrapType, PersistEntity entity)
		{
			// The player check runs before the null check. A null entity gives an empty string;
			// otherwise the entity's Guid is wrapped. The result is typed object because it is
			// only used as a string.Format argument.
			if (entity == Repository.Game.SystemObjects.Player)
				return "yourself";

			if (entity == null)
				return string.Empty;

			return FeedbackXmlHelper.WrapEntity(wrapType, entity.Guid);
		}
		#endregion

        #endregion


	}

    /// <summary>
    /// Contains info about 2 entities
    /// </summary>
    public class TwoEntitiesEffectSectionInfo : EffectSectionInfo
	{
		private Guid _firstEntity = Guid.Empty;
		public Guid FirstEntityGuid { get { return _firstEntity; } set { _firstEntity = value; } }
		/// <summary>
		/// Resolved through Repository.GetObject on every read, so it reflects the current
		/// repository and may be null when the Guid is empty or unknown.
		/// </summary>
		public PersistEntity FirstEntity
		{
			get
			{
				return Repository.GetObject(FirstEntityGuid);
			}
		}

		private Guid _secondEntity = Guid.Empty;
		public Guid SecondEntityGuid { get { return _secondEntity; } set { _secondEntity = value; } }
		public PersistEntity SecondEntity
		{
			get
			{
				return Repository.GetObject(SecondEntityGuid);
			}
		}

		#region ServiceString

		//Serizlization mapping
		public override void SaveToStream(Stream stream)
		{
			// The Guids are written after the base title, first before second; LoadFromStream
			// reads them back in that same order.
			base.SaveToStream(stream);
			PersistEntitySerializer.WriteGuid(_firstEntity, stream);
			PersistEntitySerializer.WriteGuid(_secondEntity, stream);
		}

		//Serizlization mapping
		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_firstEntity = PersistEntitySerializer.ReadGuid(stream);
			_secondEntity = PersistEntitySerializer.ReadGuid(stream);
		}

		//virtual get entities for link creation
		public override List<PersistEntity> GetEntities()
		{
			List<PersistEntity> entities = new List<PersistEntity>();

			// Entities that do not resolve are left out, so the list holds zero, one or two items.
			if(FirstEntity != null)
				entities.Add(FirstEntity);
			if (SecondEntity != null)
				entities.Add(SecondEntity);

			return entities;
		}
		#endregion
	}
}
