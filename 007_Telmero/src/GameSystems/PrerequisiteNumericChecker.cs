/*
 * Decides whether a numeric prerequisite holds by turning its left and right sides into integers
 * and comparing them with the item's comparator. Check stores the resolve infos, the initiator and
 * the literal value in fields, and the Get* helpers then read those fields as they dispatch on
 * each side's terminal type to a game system such as statistics, skills, relationships, studies or
 * combat. A helper returns the Infinity sentinel when the entity is the wrong kind or the terminal
 * type is unknown, and Check treats that as a failed prerequisite. A left prerequisite matching
 * one of three listed ids switches to a range check against the current combat.
 */
namespace Telmero.GameSystems {
	using System;
	using ContentModel;
	using Statistic;
	using Storage;
	using Wrappers;
	using Resolving;
	using Resolving.Strategy;
	using Random = System.Random;

	[Serializable]
	public class PrerequisiteNumericChecker : IPrerequisiteChecker {
		/// <summary>
		/// Per-call state, set at the start of Check; the helpers read these fields instead of
		/// taking parameters, so they must be assigned before any Get* call.
		/// </summary>
		private SelectionItemResolveInfo _leftInfo;
		private SelectionItemResolveInfo _rightInfo;
		private int _value;
		private PersistEntity _initiator;
		/// <summary>
		/// Attribute names that "Random Attribute" picks from; each also appears as a case in
		/// GetAttributeValue.
		/// </summary>
		private readonly string[] _names = new[] {
				"Fitness", "Finesse", "Charm", "Strength", "Intelligence", "Insight", "Luck"
		};
		/// <summary>
		/// Sentinel for "no value", returned by every lookup that cannot produce a number.
		/// </summary>
		private const int Infinity = 0xfffffff;


		public bool Check( PersistEntity initiator, PrerequisiteItemEx prereqItem ) {
			var isRangeCheck = false;
			// Range checks skip the resolve-failure exit below, because their left value comes
			// from the combat system rather than from a resolved entity.
			if( prereqItem.PrerequisiteItem.LeftPrerequisite != null &&
				prereqItem.PrerequisiteItem.LeftPrerequisite.StartsWith( 450001, 450002, 450022 ) )
				isRangeCheck = true;

			if( prereqItem.ResolveStatus == ResolveStatus.Failure && !isRangeCheck )
				return false;

			// Stored before any helper runs, since GetStudyLevel and GetSkillValue read _initiator
			// and GetRightValue reads _value.
			_leftInfo = prereqItem.LeftPrerequisiteInfo;
			_rightInfo = prereqItem.RightPrerequisiteInfo;
			_initiator = initiator;
			_value = prereqItem.PrerequisiteItem.Value;

			int leftValue = Infinity;
			int rightValue = Infinity;

			// A range check needs an active combat and compares the combat range with the raw item
			// value, ignoring the right resolve info.
			if( isRangeCheck ) {
				var combat = Repository.Game.CombatSystem;
				if( combat.CurrentCombat == null )
					return false;
				else
					leftValue = GetRangeValue();
				rightValue = _value;
			} else {
				// Rejects a Player on a side whose terminal type is an AI chance.
				if( CheckNotValidSides() )
					return false;
				leftValue = GetLeftValue();
				// Each side is checked on its own, so an unresolvable left side returns false
				// before the right side is looked up.
				if( leftValue == Infinity )
					return false;
				rightValue = GetRightValue();
				if( rightValue == Infinity )
					return false;
			}

			// Example: left 5, right 3 with Greater gives true; with LessOrEqual it falls through
			// to the final false. A comparator with no case here also ends as false.
			switch( prereqItem.Comporator ) {
				case PrerequisiteComparator.Equal:
				if( leftValue == rightValue ) return true;
				break;
				case PrerequisiteComparator.Greater:
				if( leftValue > rightValue ) return true;
				break;
				case PrerequisiteComparator.GreaterOrEqual:
				if( leftValue >= rightValue ) return true;
				break;
				case PrerequisiteComparator.Less:
				if( leftValue < rightValue ) return true;
				break;
				case PrerequisiteComparator.LessOrEqual:
				if( leftValue <= rightValue ) return true;
				break;
				// Not is true for any pair of unequal values.
				case PrerequisiteComparator.Not:
				if( leftValue != rightValue ) return true;
				break;
			}
			return false;
		}

		/// <summary>
		/// With no right resolve info the right side is the literal value from the prerequisite
		/// item.
		/// </summary>
		private int GetRightValue() {
			if( _rightInfo == null )
				return _value;
			return GetValue( _rightInfo );
		}

		private int GetLeftValue() {
			if( _leftInfo.Entity == null )
				return Infinity;
			return GetValue( _leftInfo );
		}

		/// <summary>
		/// Checks the terminal node before the entity, and an unlisted terminal type leaves value
		/// at Infinity.
		/// </summary>
		private int GetValue(SelectionItemResolveInfo info) {
			var entity = info.Entity;
			if( info.TerminalNode == null )
				return Infinity;
			var type = info.TerminalNode.TerminalType;
			if( entity == null )
				return Infinity;
			var value = Infinity;

			switch( type ) {
			case "Random Attribute":
			case "Fitness":
			case "Finesse":
			case "Charm":
			case "Strength":
			case "Intelligence":
			case "Insight":
			case "Luck":
				return GetAttributeValue( entity, type );		
			case "Bond":
				return GetBondValue( entity );
			case "ChanceOfDiscovery":
			case "ChanceOfFailure":
			case "ChanceOfSuccess":
				return GetCommonChances( entity, type );
			case "Concealability":
			case "Durability":
			case "Size":
			case "Worth":
				return GetItemValue( entity, type );
			case "AICourageChance":
			case "AIDeceptionChance":
			case "AIProsecutionChance":
				return GetAIChanceValue( entity, type );
			case "Merit":
				return GetMeritValue( entity );
			case "Money":
				return GetMoneyValue( entity );
			case "Glory":
			case "ParentalApproval":
			case "RandomEventChance":
			case "Stress":
				return GetCharacterValue( entity, type );
			case "Study Level":
				return GetStudyLevel( entity );
			// Range ignores the entity beyond the null check above and reads the current combat.
			case "Range":
				return GetRangeValue();
			// The as-cast makes an info that is not a relation info arrive as null, which
			// GetRelationshipValue turns into Infinity.
			case "Relationship":
				return GetRelationshipValue( info as SelectionRelationItemResolveInfo );
			case "Skill Level":
			case "Skill Step":
				return GetSkillValue( entity, type );		
			case "Vitality":
				return GetVitalityValue( entity );
			}
			return value;
		}

		private int GetRangeValue() {
			var combat = Repository.Game.CombatSystem;
			if( combat.CurrentCombat != null )
				return (int)combat.CurrentCombat.Range;
			return Infinity;
		}

		private int GetStudyLevel( PersistEntity entity ) {
			if( entity is Clazz )
				return Repository.Game.ExamSystem.StudySystem.GetStudyLevel( (Character)_initiator, entity as Clazz );
			return Infinity;
		}

		/// <summary>
		/// Only Student entities have these AI values; any other entity gives Infinity.
		/// </summary>
		private int GetAIChanceValue( PersistEntity entity, string terminalType ) {
			if( entity is Student ) {
				var statistic = Repository.Game.StatisticSystem.GetEntityStatistic( entity );
				switch( terminalType ) {
					case "AICourageChance":
						return statistic.GetValue(StatisticKey.Courage);
					case "AIDeceptionChance":
						return statistic.GetValue(StatisticKey.DeceptionChance);
					case "AIProsecutionChance":
						return statistic.GetValue(StatisticKey.ProsecutionChance);
				}
			}
			return Infinity;
		}

		private int GetCharacterValue( PersistEntity entity, string terminalType ) {
			if( entity is Character ) {
				var statistic = Repository.Game.StatisticSystem.GetEntityStatistic( entity );
				switch( terminalType ) {
					case "Glory":
						return statistic.GetValue( StatisticKey.Glory );
					case "ParentalApproval":
						return statistic.GetValue( StatisticKey.ParentalApproval );
					case "RandomEventChance":
						return statistic.GetValue( StatisticKey.RandomEventChance );
					// Stress comes from the stress system, not from the entity's statistics like
					// the other three.
					case "Stress":
						return Repository.Game.StressSystem.GetStressLevel( (Character)entity );
				}
			}
			return Infinity;
		}

		/// <summary>
		/// Needs both entities of the relation; both are cast to Actor.
		/// </summary>
		private int GetRelationshipValue( SelectionRelationItemResolveInfo info ) {
			if( info == null || info.Entity == null || info.SecondEntity == null )
				return Infinity;
			return Repository.Game.RelationshipSystem.GetRelationshipLevel( (Actor)info.Entity, (Actor)info.SecondEntity );
		}

		private int GetMeritValue( PersistEntity entity ) {
			if( entity is College )
				return GetStatValue( entity, StatisticKey.MeritTotal );
			return Infinity;
		}

		/// <summary>
		/// Money can be read from either a Character or a Location.
		/// </summary>
		private int GetMoneyValue( PersistEntity entity ) {
			if( entity is Character || entity is Location )
				return GetStatValue( entity, StatisticKey.Money );
			return Infinity;
		}

		/// <summary>
		/// An ActorSkill is measured directly, while a plain Skill is measured for the initiator
		/// cast to AttributedActor.
		/// </summary>
		private int GetSkillValue( PersistEntity entity, string terminalType ) {
			if( entity is ActorSkill ) {
				switch( terminalType ) {
					case "Skill Level":
						return Repository.Game.SkillSystem.GetActorSkillLevel( ( ActorSkill )entity );
					case "Skill Step":
						return Repository.Game.SkillSystem.GetActorSkillStep( ( ActorSkill )entity );
				}
				return Infinity;
			}
			else if( entity is Skill ) {
				switch( terminalType ) {
					case "Skill Level":
						return Repository.Game.SkillSystem.GetActorSkillLevel( ( AttributedActor )_initiator, ( Skill )entity );
					case "Skill Step":
						return Repository.Game.SkillSystem.GetActorSkillStep( ( AttributedActor )_initiator, ( Skill )entity );
				}
				return Infinity;
			}
			return Infinity;
		}

		private int GetVitalityValue( PersistEntity entity ) {
			if( entity is AttributedActor )
				return GetStatValue( entity, StatisticKey.VitalityLevel );
			return Infinity;
		}

		private int GetCommonChances( PersistEntity entity, string terminalType ) {
			var character = entity as Character;
			if( character == null )
				return Infinity;
			var statistic = Repository.Game.StatisticSystem.GetEntityStatistic( entity );

			switch( terminalType ) {
				case "ChanceOfDiscovery":
					return statistic.GetValue( StatisticKey.ChanceOfDiscovery );
				case "ChanceOfFailure":
					return statistic.GetValue( StatisticKey.ChanceOfFailure );
				case "ChanceOfSuccess":
					return statistic.GetValue( StatisticKey.ChanceOfSuccess );
			}
			return Infinity;
		}

		private int GetItemValue( PersistEntity entity, string terminalType ) {
			if( !( entity is Item ) && !( entity is ItemInstance ) ) {
				return Infinity;
			}

			EntityStatistic statistic = Repository.Game.StatisticSystem.GetEntityStatistic( entity );

			switch( terminalType ) {
				case "Concealability":
					return statistic.GetValue( StatisticKey.Concealability );
				case "Durability":
					// Integer division truncates: a stored durability of 10 yields 2, and anything
					// below 4 yields 0.
					return statistic.GetValue( StatisticKey.Durability ) / 4;
				case "Size":
					return statistic.GetValue( StatisticKey.Size );
				case "Worth":
					return statistic.GetValue( StatisticKey.Worth );
			}

			return Infinity;
		}

		/// <summary>
		/// The bond value is the level of the character's familiar bond skill; a character without
		/// a familiar gives Infinity.
		/// </summary>
		private int GetBondValue( PersistEntity entity ) {
			var character = entity as Character;

			if( character == null || character.Familiar == null ) {
				return Infinity;
			}

			return Repository.Game.SkillSystem.GetActorSkillLevel( Repository.Game.FamiliarSystem.GetBondSkill( character.Familiar ) );
		}

		private int GetAttributeValue( PersistEntity entity, string terminalType ) {
			var character = entity as Character;
			if( character == null )
				return Infinity;

			// Each evaluation picks afresh, so two checks of the same prerequisite may read
			// different attributes.
			if( terminalType == "Random Attribute" )
				terminalType = _names[RandomGenerator.Next( _names.Length )];

			var systemAdapter = Repository.Game.CharacterSystem.GetCharacterSystemAdapter( character );

			switch( terminalType ) {
				case "Fitness":
					return systemAdapter.GetValue( StatisticKey.Fitness );
				case "Finesse":
					return systemAdapter.GetValue( StatisticKey.Finesse );
				case "Charm":
					return systemAdapter.GetValue( StatisticKey.Charm );
				case "Strength":
					return systemAdapter.GetValue( StatisticKey.Strength );
				case "Intelligence":
					return systemAdapter.GetValue( StatisticKey.Intelligence );
				case "Insight":
					return systemAdapter.GetValue( StatisticKey.Insight );
				case "Luck":
					return systemAdapter.GetValue( StatisticKey.Luck );
			}
			return Infinity;
		}

		/// <summary>
		/// The right side's result, when its entity is a Player, replaces the left side's result.
		/// </summary>
		private bool CheckNotValidSides() {
			var invalid_side = false;
			var player = _leftInfo.Entity as ContentModel.Player;
			if( player != null )
				invalid_side = CheckNotValidTerminalType( _leftInfo.TerminalNode.TerminalType );
			if( _rightInfo != null ) {
				player = _rightInfo.Entity as ContentModel.Player;
				if( player != null )
					invalid_side = CheckNotValidTerminalType( _rightInfo.TerminalNode.TerminalType );
			}
			return invalid_side;
		}

		private bool CheckNotValidTerminalType(string terminalType) {
			switch(terminalType) {
			case "AICourageChance":
			case "AIDeceptionChance":
			case "AIProsecutionChance":
				return true;
			}
			return false;
		}

		/// <summary>
		/// Shared lookup for the single-statistic helpers, with no entity-kind check of its own.
		/// </summary>
		private int GetStatValue( PersistEntity entity, StatisticKey statKey ) {
			return Repository.Game.StatisticSystem.GetEntityStatistic( entity ).GetValue( statKey );
		}
	}
}
