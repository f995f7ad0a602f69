/*
 * An effect that holds a selected inner effect and persists it after the base effect's own state.
 */
using System;
using Telmero.Resolving;
using ContentModel;
using Telmero.Storage;
using Telmero.GameSystems;
using System.IO;

namespace Telmero.Wrappers
{
  [Serializable]
  public class GambitEffectEx : EffectEx
  {
    EffectEx _effect;

    public EffectEx SelectedEffect
    {
      get { return _effect; }
      set { _effect = value; }
    }

    public override void SaveToStream(Stream stream)
    {
      base.SaveToStream(stream);
      PersistEntitySerializer.WritePersistEntity(_effect, stream);
    }

    /// <summary>
    /// Must read in the same order that SaveToStream writes: base state first, then the selected
    /// effect.
    /// </summary>
    public override void LoadFromStream(Stream stream)
    {
      base.LoadFromStream(stream);
      _effect = PersistEntitySerializer.ReadPersistEntity<EffectEx>(stream);
    }
  }
}
