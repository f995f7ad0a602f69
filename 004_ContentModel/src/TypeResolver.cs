/*
 * Resolves ContentModel type names to Type objects and supplies type lists and display labels.
 * GetType adds the ContentModel namespace prefix when it is missing and answers from a locked
 * cache. On a cache miss it calls FindType, which tries Type.GetType and then each assembly loaded
 * in the current AppDomain. The list methods enumerate public types of all loaded assemblies, and
 * the display methods map a class's short name to a label through a fixed table.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;

namespace ContentModel
{
	public static class TypeResolver
	{
		/// <summary>
		/// Shared cache from full type name to Type; every access happens under a lock on the table
		/// itself.
		/// </summary>
		private static readonly Hashtable typeHash = new Hashtable();
		
		public static Type GetType(string contentModelTypeName)
		{
			if(contentModelTypeName == null)
				throw new ArgumentNullException( "contentModelTypeName" );
			
			string fullTypeName = contentModelTypeName;
			// "Roll" becomes "ContentModel.Roll", while "ContentModel.Roll" is used as given; the
			// prefix check is case-sensitive.
			if(!fullTypeName.StartsWith("ContentModel."))
				fullTypeName = "ContentModel." + fullTypeName;

			lock(typeHash)
			{
				if (typeHash.ContainsKey(fullTypeName))
				{
					return (Type)typeHash[fullTypeName];
				}
			}

			// The search runs outside the lock, so two threads missing the same name may both
			// search; the later store simply overwrites the earlier one.
			Type type = FindType(fullTypeName);

			lock(typeHash)
			{
				// A failed search stores null too. Later calls for that name then return null from
				// the cache without searching, even if a matching assembly is loaded afterwards.
				typeHash[fullTypeName] = type;
			}
			
			return type;
		}

		public static Assembly[] GetAssemblyList()
		{
			// Only assemblies already loaded when this is called are returned, so types in
			// later-loaded assemblies are not seen here.
			return AppDomain.CurrentDomain.GetAssemblies();
		}

		public static Type[] GetTypeList()
		{
			List<Type> list = new List<Type>();
			foreach (Assembly assembly in GetAssemblyList())
			{
				// Only public, exported types are collected.
				Type[] types = assembly.GetExportedTypes();
				foreach (Type type in types)
				{
					list.Add(type);
				}
			}

			return list.ToArray();
		}

		public static Type[] GetTypeList(Type parent)
		{
			if ( parent == null )
				throw new ArgumentNullException( "parent" );

			List<Type> list = new List<Type>();

			// The full exported-type list is rebuilt on every call and then filtered.
			Type[] types = GetTypeList();
			foreach (Type type in types)
			{
				// IsSubclassOf holds only for classes deriving from parent, so parent itself is
				// excluded, and when parent is an interface no implementing type matches.
				if (type.IsSubclassOf(parent))
				{
					list.Add(type);
				}
			}

			return list.ToArray();
		}

		public static Type[] GetDictionaryTypeList()
		{
			List<Type> list = new List<Type>();

			// A fixed list of ten dictionary types; a new dictionary type must be added here to be
			// listed.
			list.Add(typeof(ActionType));
			list.Add(typeof(BackgroundType));
			list.Add(typeof(BreedType));
			list.Add(typeof(ComplicationType));
			list.Add(typeof(FamiliarType));
			list.Add(typeof(ItemType));
			list.Add(typeof(LocationType));
			list.Add(typeof(MonsterType));
			list.Add(typeof(SpellType));
			list.Add(typeof(WeatherType));

			return list.ToArray();
		}
		

		public static string GetDictionaryDisplayName(Type classType)
		{
			// Removes every " Type" from the label: MonsterType becomes "Monster Type" and then
			// "Monster", and a label without " Type" is returned unchanged.
			return GetDisplayName(classType).Replace(" Type", "");
		}

		public static string GetDisplayName(Type classType)
		{
			// A null type yields this empty string.
			string typeTitle = string.Empty;
			
			if(classType == null)
				return typeTitle;
			
			// Only the short class name is matched, so same-named classes in different namespaces
			// get the same label.
			switch (classType.Name)
			{
				case "AbilityType":
					typeTitle = "Ability Type";
					break;
				case "ActionType":
					typeTitle = "Action Type";
					break;
				case "Adventure":
					typeTitle = "Story - Adventure";
					break;
				// Several class names share one label, such as the two Affinity classes here, the
				// three AI goal classes and the two Ingredient classes.
				case "AffinityPheme":
					typeTitle = "Affinity";
					break;
				case "AffinitySpellType":
					typeTitle = "Affinity";
					break;
				case "AIEffect":
					typeTitle = "AI - Effect";
					break;
                case "AIGoal":
                    typeTitle = "AI - Goal";
                    break;
                case "BackgroundType":
                    typeTitle = "Background Type";
                    break;
                case "BreedType":
                    typeTitle = "Breed Type";
                    break;
                case "CalendarEffect":
                    typeTitle = "Calendar - Effect";
                    break;
                case "CalendarWeather":
                    typeTitle = "Calendar - Weather";
                    break;
                case "Catalog":
                    typeTitle = "Catalog/Merchant";
                    break;
                case "CharacterSkill":
                    typeTitle = "Character Skill";
                    break;
                // Labels need not resemble the class name: Clazz shows as "Class" and ClazzPerk as
                // "Study Perk".
                case "Clazz":
					typeTitle = "Class";
					break;
				case "ClazzPerk":
					typeTitle = "Study Perk";
					break;
				case "ClazzSkill":
					typeTitle = "Class Skill";
					break;
                case "CliqueName":
                    typeTitle = "Clique Name";
                    break;
                case "CompeteSkill":
                    typeTitle = "Compete Skill";
                    break;
                case "Complication":
                    typeTitle = "Story - Complication / Event";
                    break;
                case "ComplicationType":
                    typeTitle = "Complication Type";
                    break;
                case "ConstellationAbility":
                    typeTitle = "Constellation Ability";
                    break;
                case "DetentionSkill":
                    typeTitle = "Detention Skill";
                    break;
                case "Emotion":
                    typeTitle = "Emotional State";
                    break;
                case "EnchantmentAbility":
                    typeTitle = "Enchantment Ability";
                    break;
                case "EnchantmentKey":
                    typeTitle = "Enchantment Key";
                    break;
                case "Exit":
                    typeTitle = "Story - Exit";
                    break;
                case "FamiliarType":
                    typeTitle = "Familiar Type";
                    break;
                case "GiftPreference":
                    typeTitle = "Gift Preference";
                    break;
                case "GoalAIGoal":
                    typeTitle = "AI - Goal";
                    break;
                case "GoalAITable":
                    typeTitle = "AI - Goal Table";
                    break;
                case "IngredientItem":
                    typeTitle = "Ingredient";
                    break;
                case "IngredientItemType":
                    typeTitle = "Ingredient";
                    break;
                case "InterestsAITable":
                    typeTitle = "AI - Interests Table";
                    break;
                case "Investigation":
                    typeTitle = "Story - Investigation";
                    break;
                case "Investiture":
                    typeTitle = "Investiture/Memory";
                    break;
                case "ItemAbility":
                    typeTitle = "Item Ability";
                    break;
                case "ItemType":
                    typeTitle = "Item Type";
                    break;
                case "ItemInstance":
                    typeTitle = "Item";
                    break;
                case "LocationType":
                    typeTitle = "Location Type";
                    break;
                case "MonsterType":
                    typeTitle = "Monster Type";
                    break;
                case "MonsterSkill":
                    typeTitle = "Monster Skill";
                    break;
                case "NewspaperIssue":
                    typeTitle = "Newspaper Issue";
                    break;
                case "PersonalAITable":
                    typeTitle = "AI - Personal Table";
                    break;
                case "PersonalityPreference":
                    typeTitle = "Personality Preference";
                    break;
                case "PhemeEffect":
                    typeTitle = "Pheme Effect";
                    break;
                case "PhemeSpellType":
                    typeTitle = "Pheme Spell Type";
                    break;
                case "PrerequisiteItem":
                    typeTitle = "Prerequisite";
                    break;
                case "ReferenceColumn":
                    typeTitle = "Column";
                    break;
                case "ReferenceTable":
                    typeTitle = "Reference Table";
                    break;
                case "RollEffectRelation":
                    typeTitle = "Roll Effect Relation";
                    break;
                case "RumorDescription":
                    typeTitle = "Rumor Description";
                    break;
                case "RollBonus":
                    typeTitle = "Roll Bonus";
                    break;
                case "SkillPerk":
                    typeTitle = "Skill Perk";
                    break;
				case "SkillLevelThreshold":
					typeTitle = "Skill Level Threshold";
					break;
                case "SpellType":
                    typeTitle = "Spell Type";
                    break;
                case "StoryActor":
                    typeTitle = "Story Actor";
                    break;
                case "StudiesAITable":
                    typeTitle = "AI - Studies Table";
                    break;
                case "TopicEffect":
                    typeTitle = "Topic Effect";
                    break;
                case "VendettaAIGoal":
                    typeTitle = "AI - Goal";
                    break;
                case "VendettaAITable":
                    typeTitle = "AI - Vendetta Table";
                    break;
                case "WeatherType":
                    typeTitle = "Weather Type";
                    break;
                case "WeatherTypeChance":
                    typeTitle = "Weather Type Chance";
                    break;
                default:
					// A class without an entry is shown by its bare class name.
					typeTitle = classType.Name;
					break;
			}

			return typeTitle;
		}

		private static Type FindType(string typeName)
		{
			//try to find class in core assembly
			Type type = Type.GetType( typeName );

			if (type != null)
			{
				return type;
			}

			//if not found then try to find class in all loaded assemblies
			foreach (Assembly assembly in GetAssemblyList())
			{
				// The first loaded assembly that defines the name wins, in the order GetAssemblies
				// returns them.
				type = assembly.GetType(typeName);
				if (type != null)
				{
					return type;
				}
			}
			
			// No match gives null, which GetType caches and returns to its caller.
			return null;
		}
	}
}
