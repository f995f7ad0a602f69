using System;
using ContentModel;
using Telmero.Statistic;
using Telmero.Wrappers;
using System.Collections.Generic;
using System.IO;

namespace Telmero.Storage
{
  /// <summary>
  /// Execution context that also carries the template phemes of the spell being cast.
  /// </summary>
  [Serializable]
  public class SpellExecutionContext : ExecutionContext
  {
    /// <summary>
    /// Just simple Create helper method.
    /// </summary>
    /// <param name="initiator">Who caused action</param>
    /// <param name="compiledContext">Wrapper, that will be compiled</param>
    /// <param name="condition">Execution state</param>
    /// <param name="phemes">Template phemes</param>
    /// <returns>Model was successfully created and saved</returns>
    public static SpellExecutionContext Create(PersistEntity initiator,
                                       WrapperBase compiledContext,
                                       ExistenceCondition condition,
                                       List<PhemeEx> phemes)
    {
      // The given list is stored by reference; a null argument leaves PhemesEx null and makes
      // Phemes throw.
      SpellExecutionContext context = Create<SpellExecutionContext>(initiator, compiledContext, condition);
      context._phemes = phemes;
      return context;
    }
    private List<PhemeEx> _phemes = new List<PhemeEx>();

    /// <summary>
    /// Just simple Create helper method.
    /// </summary>
    /// <param name="parent">Parent execution conext</param>
    /// <param name="compiledContext">Wrapper, that will be compiled</param>
    /// <param name="phemes">Template phemes</param>
    /// <returns>Model was successfully created and saved</returns>
    public static SpellExecutionContext Create(ExecutionContext parent,
                                       WrapperBase compiledContext,
                                       List<PhemeEx> phemes)
    {
      SpellExecutionContext context = Create<SpellExecutionContext>(parent, compiledContext);
      context._phemes = phemes;
      return context;
    }

    #region Propeties
    public List<PhemeEx> PhemesEx
    {
      get { return _phemes; }
    }

    /// <summary>
    /// Get list of phemes for spell.
    /// </summary>
    public List<Pheme> Phemes
    {
      // Builds a new list of the underlying Pheme entities in template order.
      get
      {
        List<Pheme> result = new List<Pheme>();
        foreach (PhemeEx phemeEx in PhemesEx)
        {
          result.Add(phemeEx.Pheme);
        }
        return result;
      }
    }
    #endregion

    #region Saving/loading
    /// <summary>
    /// Phemes are written after all base context fields, and LoadFromStream reads them in that same
    /// position.
    /// </summary>
    public override void SaveToStream(Stream stream)
    {
      base.SaveToStream(stream);
      PersistEntitySerializer.WritePersistEntityList(_phemes, stream);
    }

    public override void LoadFromStream(Stream stream)
    {
      base.LoadFromStream(stream);
      _phemes = PersistEntitySerializer.ReadPersistEntityList<PhemeEx>(stream);
    }
    #endregion
  }
}
