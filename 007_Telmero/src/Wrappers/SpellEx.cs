/*
 * Wraps a spell for execution. It holds the phemes from the spell's definition, a separate list of
 * additional phemes, and a flag saying whether all required phemes are present, which starts true
 * and changes only through its setter. Resolve fills the definition list, and save and load handle
 * both lists and the flag in the same order.
 */
using System.Collections.Generic;
using System.IO;
using Telmero.Resolving;
using ContentModel;

namespace Telmero.Wrappers
{
  [System.Serializable]
  public class SpellEx : PrerequisiteWrapperBase
  {
    private List<PhemeEx> _phemeList = new List<PhemeEx>();

    private List<PhemeEx> _additionalPhemeList = new List<PhemeEx>();

    private bool _hasAllRequiredPhemes = true;

    public Spell Spell
    {
      get
      {
        return Entity as Spell;
      }
    }

    public List<PhemeEx> Phemes
    {
      get { return _phemeList; }
    }

    public List<PhemeEx> AdditionalPhemes
    {
      get { return _additionalPhemeList; }
    }

    public List<PhemeEx> AllPhemes
    {
      get
      {
        // Returns a fresh list, definition phemes first and then additional ones, so changing it
        // leaves the stored lists untouched.
        List<PhemeEx> result = new List<PhemeEx>(_phemeList);
        result.AddRange(_additionalPhemeList);
        return result;
      }
    }

    public bool HasAllRequiredPhemes
    {
      get { return _hasAllRequiredPhemes; }
      set { _hasAllRequiredPhemes = value; }
    }

    #region IPersistEntity Members

    public override void Resolve()
    {
      base.Resolve();

      // Each pheme of the spell definition is wrapped for this wrapper's initiator, in definition
      // order.
      foreach (Pheme pheme in Spell.Phemes)
      {
        _phemeList.Add(
          WrapperProvider.WrapOtherEntity<PhemeEx>(Initiator, pheme, false));
      }
    }

    public override void SaveToStream(Stream stream)
    {
      base.SaveToStream(stream);
      PersistEntitySerializer.WritePersistEntityList(
        _phemeList,
        stream);
      PersistEntitySerializer.WritePersistEntityList(
        _additionalPhemeList,
        stream);
      PersistEntitySerializer.WriteBoolean(
        _hasAllRequiredPhemes,
        stream);
    }

    public override void LoadFromStream(Stream stream)
    {
      base.LoadFromStream(stream);
      _phemeList = PersistEntitySerializer.ReadPersistEntityList
        <PhemeEx>(stream);
      _additionalPhemeList = PersistEntitySerializer.ReadPersistEntityList
        <PhemeEx>(stream);
      _hasAllRequiredPhemes = PersistEntitySerializer.ReadBoolean(stream);
    }
    #endregion
  }
}
