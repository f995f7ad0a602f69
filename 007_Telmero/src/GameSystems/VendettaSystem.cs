using System;
using System.Collections.Generic;
using System.IO;
using Telmero.DateAndTime;
using Telmero.Storage;
using Telmero.Vendetta;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.GameSystems
{
  /// <summary>
  /// Tracks vendettas as start times per unordered pair and hostility points per ordered pair, plus
  /// the rivals observer.
  /// </summary>
  [Serializable]
  public class VendettaSystem : BaseSystem
  {
    private ReferenceTable _awardTable;

    RivalsObserver _observer;

    // Hostle characters with hours from vendetta start
    Dictionary<SymmetricTwoObjectKey, GeneralTime> _vendettaHours =
      new Dictionary<SymmetricTwoObjectKey, GeneralTime>();

    // Character on vendetta with character and rival
    Dictionary<TwoObjectKey, int> _vendettaPoints = new Dictionary<TwoObjectKey, int>();

    /// <summary>
    /// Only the first AwardTable reference table is kept; if none exists the field stays null.
    /// </summary>
    public override void Initialize()
    {
      // Create observer
      _observer = RivalsObserver.Create();

      // Find Reference Table AwardTable
      foreach (ReferenceTable table in Repository.Game.RootDB.GetList(typeof(ReferenceTable)))
      {
        if (table.TableType == ReferenceTableType.AwardTable)
        {
          _awardTable = table;
          break;
        }
      }
    }

    /// <summary>
    /// Keys are copied into a new list first because removing from a dictionary while enumerating
    /// it throws.
    /// </summary>
    public override void CleanoutObject(object cleanoutObject)
    {
      if (cleanoutObject is Character)
      {
        // Clean all data
        foreach (SymmetricTwoObjectKey key in new List<SymmetricTwoObjectKey>(_vendettaHours.Keys))
        {
          if (key.FirstObject == cleanoutObject || key.SecondObject == cleanoutObject)
          {
            _vendettaHours.Remove(key);
          }
        }

        foreach (TwoObjectKey key in new List<TwoObjectKey>(_vendettaPoints.Keys))
        {
          if (key.FirstObject == cleanoutObject || key.SecondObject == cleanoutObject)
          {
            _vendettaPoints.Remove(key);
          }
        }
      }
    }

    /// <summary>
    /// Checks if character is in vendetta.
    /// </summary>
    /// <param name="character">Character itself</param>
    /// <returns>True if character is on vendetta</returns>
    public bool IsCharacterInVendetta(Character character)
    {
      // Linear scan over all vendettas; the symmetric key means the character may sit in either
      // slot.
      foreach (SymmetricTwoObjectKey key in _vendettaHours.Keys)
      {
        if (key.FirstObject == character || key.SecondObject == character)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Checks if characters are on vendetta with each other.
    /// </summary>
    /// <param name="character">Character</param>
    /// <param name="rival">Its rival</param>
    /// <returns>True if characters are connected with vendetta</returns>
    public bool IsCharacterRival(Character character, Character rival)
    {
      // Relies on SymmetricTwoObjectKey equality ignoring order, so (a, b) and (b, a) find the
      // same vendetta.
      return _vendettaHours.ContainsKey(
        new SymmetricTwoObjectKey(character, rival));
    }

    /// <summary>
    /// Returns list of rivals and the start times of their vendettas
    /// </summary>
    /// <param name="character">Character</param>
    /// <returns>List of rival-vendetta status records</returns>
    public List<VendettaDescription> GetVendettaList(Character character)
    {
      // Each description names the other side of the pair, whichever slot the character occupies.
      List<VendettaDescription> result = new List<VendettaDescription>();
      foreach (KeyValuePair<SymmetricTwoObjectKey, GeneralTime> pair in _vendettaHours)
      {
        if (pair.Key.FirstObject == character)
        {
          result.Add(new VendettaDescription((Character)pair.Key.SecondObject, pair.Value));
        }
        else if (pair.Key.SecondObject == character)
        {
          result.Add(new VendettaDescription((Character)pair.Key.FirstObject, pair.Value));
        }
      }
      return result;
    }

    /// <summary>
    /// Get vendetta points value for specified characters.
    /// </summary>
    /// <param name="who">First character</param>
    /// <param name="rival">Second character</param>
    /// <returns>Value of points</returns>
    public int GetVendettaPoints(Character who,
                                 Character rival)
    {
      // Points are directional: GetVendettaPoints(a, b) and GetVendettaPoints(b, a) are separate
      // counts, and a missing pair reads as 0.
      TwoObjectKey key = new TwoObjectKey(who, rival);
      if (_vendettaPoints.ContainsKey(key))
      {
        return _vendettaPoints[key];
      }
      return 0;
    }

    /// <summary>
    /// Increase vendetta points for effects, if the action is hostile
    /// </summary>
    /// <param name="action">Ability or fired spell</param>
    public void IncreaseVendettaPoints(ActionEx action)
    {
      // For cast, use-ability and use-item actions the hostility test and effects come from the
      // used spell, ability or item, not from the wrapping special action.
      PrerequisiteWrapperBase wrapper = action;

      // Change initiator wrapper after casting
      if (action is SpecialActionUseAbilitySpellEx)
      {
        if (action.Action == Repository.Game.ActionSystem.SpecialCastSpell ||
            action.Action == Repository.Game.ActionSystem.SpecialUseAbility ||
            action.Action == Repository.Game.ActionSystem.SpecialUseItem)
        {
          wrapper = ((SpecialActionUseAbilitySpellEx)action).UseEntityWrapper;
        }
      }

      if (Repository.Game.ActionSystem.IsHostleAction(wrapper.ActionEntity))
      {
        // A non-character initiator yields null here, which IncreasePoints ignores.
        IncreasePoints(action.Initiator as Character, wrapper.FullResolvedEffectList);
      }
    }

    /// <summary>
    /// Increase vendetta points on vendetta action of 1
    /// </summary>
    /// <param name="who">Initiator of action</param>
    /// <param name="rival">Rival</param>
    public void IncreaseVendettaPoints(Character who, Character rival)
    {
      // Each call adds exactly one point; the first call for a pair stores 1.
      TwoObjectKey key = new TwoObjectKey(who, rival);
      if (_vendettaPoints.ContainsKey(key))
      {
        _vendettaPoints[key]++;
      }
      else
      {
        _vendettaPoints[key] = 1;
      }
    }

    /// <summary>
    /// Start vendetta. Does nothing, if there are already on vendetta.
    /// </summary>
    /// <param name="rival1">First character</param>
    /// <param name="rival2">Second character</param>
    public void EnterToVendetta(Character rival1, Character rival2)
    {
      if (rival1 != null && rival2 != null)
      {
        // The key is created through the database, unlike the lookup keys elsewhere, so it can be
        // persisted with the dictionary.
        SymmetricTwoObjectKey key =
          Repository.Game.RootDB.CreateAndSaveObject<SymmetricTwoObjectKey>();
        key.FirstObject = rival1;
        key.SecondObject = rival2;
        // An existing vendetta keeps its original start time, and the observer is not notified
        // again.
        if (!_vendettaHours.ContainsKey(key))
        {
          _vendettaHours[key] = Repository.Game.DateAndTimeSystem.CurrentDateTime;
          _observer.SetRivals(rival1, rival2);
        }
      }
    }

    /// <summary>
    /// Ends vendetta, if characters are on.
    /// </summary>
    /// <param name="rival1">First character</param>
    /// <param name="rival2">Second character</param>
    /// <param name="winner">Who wins</param>
    public void LeaveVendetta(Character rival1, Character rival2, Character winner)
    {
      // Only rival1 is compared with the winner, so any winner other than rival1, including null,
      // makes rival1 the loser. Points are not reset when the vendetta ends.
      SymmetricTwoObjectKey key = new SymmetricTwoObjectKey(rival1, rival2);
      if (!_vendettaHours.ContainsKey(key))
      {
        return;
      }
      _observer.SetStatus(rival1, rival2, rival1 == winner
        ? RivalVendettaStatus.Winner
        : RivalVendettaStatus.Looser);
      _vendettaHours.Remove(key);
    }

    #region Saving-Loading
    /// <summary>
    /// The stream order is award table, points, hours, then observer; LoadFromStream must read in
    /// the same sequence.
    /// </summary>
    public override void SaveToStream(Stream stream)
    {
      PersistEntitySerializer.WritePersistEntity(_awardTable, stream);

      // Write points first
      PersistEntitySerializer.WriteInt32(_vendettaPoints.Count, stream);
      foreach (KeyValuePair<TwoObjectKey, int> obj in _vendettaPoints)
      {
        PersistEntitySerializer.WritePersistEntity(obj.Key, stream);
        PersistEntitySerializer.WriteInt32(obj.Value, stream);
      }

      // Then hours
      PersistEntitySerializer.WriteInt32(_vendettaHours.Count, stream);
      foreach (KeyValuePair<SymmetricTwoObjectKey, GeneralTime> obj in _vendettaHours)
      {
        PersistEntitySerializer.WritePersistEntity(obj.Key, stream);
        obj.Value.SaveToStream(stream);
      }

      PersistEntitySerializer.WritePersistEntity(_observer, stream);
    }

    /// <summary>
    /// Both dictionaries are cleared before reading, so loading replaces state instead of merging
    /// it.
    /// </summary>
    public override void LoadFromStream(Stream stream)
    {
      _awardTable = PersistEntitySerializer.ReadPersistEntity<ReferenceTable>(stream);

      // Read points first
      _vendettaPoints.Clear();
      int count = PersistEntitySerializer.ReadInt32(stream);
      for (int i = 0; i < count; i++)
      {
        TwoObjectKey key =
          PersistEntitySerializer.ReadPersistEntity<TwoObjectKey>(stream);
        int value = PersistEntitySerializer.ReadInt32(stream);
        _vendettaPoints[key] = value;
      }

      // Then hours
      _vendettaHours.Clear();
      count = PersistEntitySerializer.ReadInt32(stream);
      for (int i = 0; i < count; i++)
      {
        SymmetricTwoObjectKey key =
          PersistEntitySerializer.ReadPersistEntity<SymmetricTwoObjectKey>(stream);
        GeneralTime value = new GeneralTime();
        value.LoadFromStream(stream);
        _vendettaHours[key] = value;
      }

      _observer = PersistEntitySerializer.ReadPersistEntity<RivalsObserver>(stream);
    }
    #endregion

    #region Private
    /// <summary>
    /// Increase vendetta points for all participated effects
    /// </summary>
    /// <param name="initiator">Character, who do action</param>
    /// <param name="effects">Effects, that happen</param>
    private void IncreasePoints(Character initiator, List<EffectEx> effects)
    {
      // Only effects whose resolved target is a character earn points; each such effect adds one,
      // so one action hitting the same rival twice adds 2.
      if (initiator == null)
      {
        return;
      }

      foreach (EffectEx effect in effects)
      {
        if (effect.ResolvingInfo != null &&
            effect.ResolvingInfo.Target != null &&
            effect.ResolvingInfo.Target.Entity is Character)
        {
          IncreaseVendettaPoints(initiator, (Character)effect.ResolvingInfo.Target.Entity);
        }
      }
    }

    #endregion

    #region IVendettaSystem Members

    public RivalsObserver Observer
    {
      get { return _observer; }
    }

    public void SetVendettaStatus(Character character,
                                  Character rival,
                                  RivalVendettaStatus status)
    {
      _observer.SetStatus(character, rival, status);
    }

    /// <summary>
    /// Which characters are returned is decided entirely by the observer.
    /// </summary>
    public List<Character> FilterCharacterList(Character character, List<Character> characterList)
    {
      return _observer.ExtractUntouchableCharacters(character, characterList);
    }

    #endregion
  }
}
