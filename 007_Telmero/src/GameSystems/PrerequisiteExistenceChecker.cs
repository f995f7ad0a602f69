/*
 * Decides whether a prerequisite of the form "left is found in right" holds, such as a character
 * having a skill, standing at a location or belonging to a class. Check first reorders the two
 * resolved sides so that the owning or containing entity ends up on the right. It then dispatches
 * on the right side's terminal type to a CheckRight method that inspects the left side. Those
 * methods return null when a side has the wrong entity type, which Check treats as failure
 * whatever the comparator; otherwise a NOT_EQUAL_TO comparator inverts the answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmero.CombatAndDuel;
using Telmero.Resolving;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;
using Telmero.Statistic;
using System.Collections;

namespace Telmero.GameSystems
{
  [Serializable]
  public class PrerequisiteExistenceChecker : IPrerequisiteChecker
  {
    #region Private Fields

    /// <summary>
    /// This is per-call state: Check overwrites both fields through PreparePrerequisuteSides before
    /// any helper reads them, so one instance cannot serve two Check calls at once.
    /// </summary>
    private SelectionItemResolveInfo _leftInfo, _rightInfo;

    #endregion

    #region IPrerequisiteChecker

    public bool Check(PersistEntity initiator, PrerequisiteItemEx prereqItem)
    {
      PreparePrerequisuteSides(prereqItem);

      bool? result = null;

      // A right terminal type that is not listed leaves result null, so the prerequisite fails.
      switch (_rightInfo.TerminalNode.TerminalType)
      {
        case "Character": result = CheckRightCharacter(); break;
        case "Class": result = CheckRightClass(); break;
        case "College": result = CheckRightCollege(); break;
        case "Location": result = CheckRightLocation(); break;
        case "Familiar": result = CheckRightFamiliar(); break;
        case "Relationship" : result = CheckRightRelationship(); break;
        case "Weather" : result = CheckRightWeather(); break;
        case "Palette" : result = CheckRightPalette(initiator as Character); break;
      }

      // Null is rejected before the comparator is applied, so a type mismatch fails even under
      // NOT_EQUAL_TO instead of being inverted to true.
      if (result == null) return false;
      if (prereqItem.PrerequisiteItem.Comparator == PrerequisiteComparator.NOT_EQUAL_TO)
        result = !(result );
      return result.Value;
    }

    #endregion

    #region Private

    #region CheckRightEntity

    private bool? CheckRightCharacter()
    {
      if (!(_rightInfo.Entity is Character)) return null;
      var character = (Character)_rightInfo.Entity;

      // Unknown left types and missing data return false rather than null, so NOT_EQUAL_TO turns
      // them into true.
      switch (_leftInfo.TerminalNode.TerminalType)
      {
        case "Male":
        case "Female":
          return CheckGender(character, _leftInfo.TerminalNode.TerminalType);

        case "Memory":
        case "Nickname":
        case "Pheme":
        case "Skill":
        case "Spell":
        case "Ability":
        case "Action":
        case "Information":
        case "Emotion":
          return CheckCharacterEntities(character, _leftInfo.TerminalNode.TerminalType);

        case "VisitationRights":
          // Here the left entity is the location that the character must be allowed to visit.
          var allowedLocation = _leftInfo.Entity as Location;
          if (allowedLocation == null) return false;
          var visitationRights = Repository.Game.VisitSystem.GetVisitationRights(character);
          return CheckInList(visitationRights, allowedLocation);

        case "Item":
          var inventory = Repository.Game.InventorySystem.GetInventory(character);
          if (inventory == null) return false;
          var item = _leftInfo.Entity as Item;
          // A specific Item matches through an instance lookup; an ItemType matches if any
          // inventory item's template has that type; any other left entity fails.
          if (item != null)
            return inventory.FindItemInstance(inventory.InventoryItems, item) != null;
          var iType = _leftInfo.Entity as ItemType;
          if (iType != null)
            foreach (var itemInstance in inventory.InventoryItems)
              if (itemInstance.Template.ItemType == iType) return true;
          return false;

        case "Familiar":
          if (character.Familiar == null || _leftInfo.Entity == null) return false;
          // Compares the character's familiar with the left entity by reference; a left entity
          // that is not a Familiar becomes null through as, so the comparison fails.
          if (character.Familiar == (_leftInfo.Entity as Familiar))
            return true;
          return false;

        default: 
          return false;
      }
    }

    private bool CheckCharacterEntities(Character character, string terminalType)
    {
      var entity = _leftInfo.Entity;
      var adapter = Repository.Game.CharacterSystem.GetCharacterSystemAdapter(character);
      switch (terminalType)
      {
        case "Information": return adapter.IsInformed(entity);
        case "Memory": return adapter.HasMemory(entity);
        case "Nickname": return adapter.HasNickname(entity);
        case "Pheme": return adapter.HasPheme(entity);
        case "Skill": return adapter.HasSkill(entity);
        case "Spell": return adapter.HasSpell(entity);
        case "Ability": return adapter.HasAbility(entity);
        case "Action": return adapter.HasAction(entity);
        case "Emotion": return adapter.HasEmotion(entity);
        default: return false;
      }
    }

    private bool? CheckRightClass()
    {
      var rightInfo = _rightInfo.Entity as Clazz;
      if (rightInfo == null) return null;
      var character = _leftInfo.Entity as Character;
      if (character == null) return null;

      // Membership is read from the class's own Characters statistic, meaning the character must
      // be listed under that class.
      return CheckInStatValues(rightInfo, character, StatisticKey.Characters);
    }

    private bool? CheckRightCollege()
    {
      var rightInfo = _rightInfo.Entity as College;
      if (rightInfo == null) return null;
      var character = _leftInfo.Entity as Character;
      if (character == null) return null;

      return CheckInStatValues(rightInfo, character, StatisticKey.Characters);
    }

    private bool? CheckRightLocation()
    {
      var rightLocation = _rightInfo.Entity as Location;
      if (rightLocation == null) return null;
      // Character matches by current location and Monster by the location's Monsters list; any
      // other left type gives false.
      switch (_leftInfo.TerminalNode.TerminalType)
      {
        case "Character":
          var leftCharacter = _leftInfo.Entity as Character;
          if (leftCharacter == null) return null;
          return Repository.Game.VisitSystem.GetCurrentLocation(leftCharacter) == rightLocation;

        case "Monster":
          var leftMonster = _leftInfo.Entity as Monster;
          if (leftMonster == null) return null;
          return CheckInList(rightLocation.Monsters, leftMonster);
      }
      return false;
    }

    private bool? CheckRightFamiliar()
    {
      Familiar rightInfo = null;
      // A Player on the right is replaced by its familiar, so player and familiar prerequisites
      // test the same entity.
      if (_rightInfo.Entity is Player)
        rightInfo = ((Player)_rightInfo.Entity).Familiar;
      else
        rightInfo = _rightInfo.Entity as Familiar;
      if (rightInfo == null) return null;

      switch (_leftInfo.TerminalNode.TerminalType)
      {
        case "Ability":
        case "Skill":
        case "Memory":
          // The statistic key comes from the left terminal type, so Ability, Skill and Memory each
          // read their own list on the familiar.
          return CheckInStatValues(rightInfo, _leftInfo.Entity, TerminalNodeHelper.GetStatisticKey(_leftInfo.TerminalNode.TerminalType));
        case "Male":
        case "Female":
          return CheckGender(rightInfo, _leftInfo.TerminalNode.TerminalType);
        case "FamiliarType":
          var type = _leftInfo.Entity as FamiliarType;
          if (rightInfo.Type == type)
            return true;
          // A type or breed that does not match falls through to the final false.
          break;
        case "FamiliarBreed":
          var breed = _leftInfo.Entity as BreedType;
          if (rightInfo.BreedType == breed)
            return true;
          break;
      }
      return false;
    }

    private bool? CheckRightRelationship()
    {
      // Relationship sides carry two characters, so the right info must be the relation-aware
      // subclass, or the check is unresolvable.
      var relationInfo = _rightInfo as SelectionRelationItemResolveInfo;
      if (relationInfo == null) return null;
      var c1 = relationInfo.Entity as Character;
      var c2 = relationInfo.SecondEntity as Character;
      if (c1 == null || c2 == null) return null;

      switch (_leftInfo.TerminalNode.TerminalType)
      {
        case "Friendship" :
          return Repository.Game.CliqueSystem.IsFriend(c1, c2);
        case "Rivalry" :
          return Repository.Game.VendettaSystem.IsCharacterRival(c1, c2);
      }

      return false;
    }

    private bool CheckRightWeather()
    {
      // Only the right entity is compared with the current weather type; the left side plays no
      // part.
      var weather = Repository.Game.WeatherSystem.GetWeatherType();
      if (_rightInfo.Entity == weather) return true;
      return false;
    }

    private bool CheckRightPalette(Character initiator)
    {
      // Requires the initiator to be a Character taking part in the current combat; the pheme to
      // find is the left entity.
      if (initiator == null) return false;
      if (Repository.Game.CombatSystem.CurrentCombat == null) return false;
      Combatant c = Repository.Game.CombatSystem.CurrentCombat.GetCombatant(initiator);
      if (c == null) return false;
      return CheckInList(c.Palette.Phemes, _leftInfo.Entity);
    }

    #endregion CheckRightEntity

    /// <summary>
    /// Examples: left Skill and right Character stay as they are. Left Character and right Skill
    /// swap so the Character is on the right. Left Character and right Location stay, so
    /// CheckRightLocation sees a Character on the left. Left Familiar and right Character stay, so
    /// the Character branch handles the Familiar case.
    /// </summary>
    private void PreparePrerequisuteSides(PrerequisiteItemEx prereqItem)
    {
      _leftInfo = prereqItem.LeftPrerequisiteInfo;
      _rightInfo = prereqItem.RightPrerequisiteInfo;
      switch (_leftInfo.TerminalNode.TerminalType)
      {
        case "Character":
          switch (_rightInfo.TerminalNode.TerminalType)
          {
            case "Location":
            case "Class":
            case "College":
              break;
            default: 
              SwapSides();
              break;
          }
          break;
        case "Familiar" :
          if (_rightInfo.TerminalNode.TerminalType != "Character")
            SwapSides();
          break;
        case "Palette" :
        case "Location":
        case "Class":
        case "College":
        case "Weather":
        case "Relationship":
          // These types are always moved to the right, where Check dispatches on them.
          SwapSides();
          break;
        default: 
          break;
      }
    }

    private void SwapSides()
    {
      SelectionItemResolveInfo tmpInfo = _rightInfo;
      _rightInfo = _leftInfo;
      _leftInfo = tmpInfo;
    }

    private bool CheckGender(IGender actor, string terminalType)
    {
      switch (terminalType)
      {
        case "Male" : return actor.Gender == GenderType.MALE;
        case "Female" : return actor.Gender == GenderType.FEMALE;
      }
      return false;
    }

    private bool CheckInStatValues(PersistEntity ownerEntity, PersistEntity entity, StatisticKey statisticKey)
    {
      var statistic = Repository.Game.StatisticSystem.GetEntityStatistic(ownerEntity);
      return CheckInList(statistic.GetValues(statisticKey), entity);
    }

    private bool CheckInList(IEnumerable values, PersistEntity entity)
    {
      if (entity == null || values == null) return false;
      // Cast throws if any value is not a PersistEntity; an empty list fails early.
      var result = values.Cast<PersistEntity>();
      if (result.Count() == 0) return false;
      // When searching for a Skill in a list of ActorSkill wrappers, the list is projected to the
      // underlying skills. Only the first element is tested, so the cast relies on every element
      // being an ActorSkill.
      if (entity is Skill && result.First() is ActorSkill)
        result = result.Select(p => ((ActorSkill)p).Skill).OfType<PersistEntity>();
      return result.Any(value => value == entity);
    }

    #endregion
  }
}
