/*
 * Wraps a special action whose real work is done by an inner wrapper, such as a cast spell, used
 * ability or used item. The action entity, target list, resolution and display name all come from
 * that inner wrapper, which must be assigned before Resolve runs. Save and load handle the inner
 * wrapper after the base data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ContentModel;

namespace Telmero.Wrappers
{
  /// <summary>
  /// Specialised wrapper for SpecialCastSpell/SpecialUseItem/SpecialUseAbility actions.
  /// </summary>
  [Serializable]
  public class SpecialActionUseAbilitySpellEx : SpecialActionBaseEx
  {
    private PrerequisiteWrapperBase _useEntityWrapper;

    public PrerequisiteWrapperBase UseEntityWrapper
    {
      get { return _useEntityWrapper; }
      set { _useEntityWrapper = value; }
    }

    public override ActionEntityBase RealActionEntity
    {
      get { return UseEntityWrapper.ActionEntity; }
    }

    public override List<PersistEntity> FullTargets
    {
      get
      {
        List<PersistEntity> result = new List<PersistEntity>();
        // Targets are gathered from each resolved effect in turn, so a target hit by two effects
        // appears twice.
        foreach (EffectEx effect in UseEntityWrapper.FullResolvedEffectList)
        {
          result.AddRange(effect.Targets);
        }
        return result;
      }
    }

    #region IPersistEntity Members

    public override void Resolve()
    {
      base.Resolve();

      // Without an inner wrapper the action cannot resolve, so it is marked as failed after the
      // base resolve and the inner Resolve is skipped.
      if (_useEntityWrapper == null)
      {
        ResolveStatus = Resolving.ResolveStatus.Failure;
        return;
      }

      _useEntityWrapper.Resolve();
    }

    public override void SaveToStream(Stream stream)
    {
      base.SaveToStream(stream);
      PersistEntitySerializer.WritePersistEntity(_useEntityWrapper, stream);
    }

    public override void LoadFromStream(Stream stream)
    {
      base.LoadFromStream(stream);
      _useEntityWrapper =
        PersistEntitySerializer.ReadPersistEntity<PrerequisiteWrapperBase>(stream);
    }
    #endregion

    protected override string GetDisplayName()
    {
      // An ability used through an item shows both names, e.g. ability "Heal" from item "Ring"
      // reads "Heal (Ring)".
      if (_useEntityWrapper is AbilityEx)
      {
        AbilityEx abilityEx = (AbilityEx)_useEntityWrapper;
        if (abilityEx.ItemInstance == null)
        {
          return abilityEx.Ability.DisplayName;
        }
        return string.Format("{0} ({1})",
                             abilityEx.Ability.DisplayName,
                             abilityEx.ItemInstance.DisplayName);
      }

      if (_useEntityWrapper != null)
      {
        return _useEntityWrapper.DisplayName;
      }

      return base.GetDisplayName();
    }
  }
}
