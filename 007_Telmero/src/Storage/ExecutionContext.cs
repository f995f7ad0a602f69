using System;
using System.Collections.Generic;
using System.IO;
using Telmero.DateAndTime;
using Telmero.Resolving;
using Telmero.Statistic;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.Storage
{
  /// <summary>
  /// Context, under of which everything is evaluated.
  /// </summary>
  [Serializable]
  public class ExecutionContext : PersistEntity
  {
    #region Private fields
    IList<ExecutionContext> _childContexts = new List<ExecutionContext>();
    ContentModel.PersistEntity _initiator;
    ExecutionContext _parentContext;
    WrapperBase _compiledContext;
    ExistenceCondition _condition;
    IList<ModifyEffect> _effects;
    /// <summary>
    /// Defaults to 1, matching the power the condition-based Create overloads use.
    /// </summary>
    int _power = 1;
    bool _isActive;
    #endregion

    #region Properties
    public ContentModel.PersistEntity Initiator
    {
      get { return _initiator; }
      set { _initiator = value; }
    }

    /// <summary>
    /// Actual element, that compiled to be executed.
    /// </summary>
    public WrapperBase CompiledContext
    {
      get { return _compiledContext; }
      set { _compiledContext = value; }
    }

    /// <summary>
    /// Assigning a condition binds it back to this context, so a condition shared with a parent is
    /// rebound to the newest context that receives it.
    /// </summary>
    public ExistenceCondition Condition
    {
      get { return _condition; }
      set
      {
        _condition = value;
        if (_condition != null)
        {
          _condition.Context = this;
        }
      }
    }

    /// <summary>
    /// The setter also registers this context as a child of the parent; assigning the same parent
    /// twice adds it twice, and reassigning does not remove it from the old parent.
    /// </summary>
    public ExecutionContext ParentContext
    {
      get { return _parentContext; }
      set
      {
        _parentContext = value;
        if (_parentContext != null)
        {
          _parentContext._childContexts.Add(this);
        }
      }
    }

    public IList<ExecutionContext> ChildContexts
    {
      get { return _childContexts; }
      set { _childContexts = value; }
    }

    public IList<ModifyEffect> ModifyEffects
    {
      // Created lazily, so the property never returns null even after loading a save that stored
      // none.
      get
      {
        if (_effects == null)
        {
          _effects = new List<ModifyEffect>();
        }
        return _effects;
      }
      set { _effects = value; }
    }

    public virtual int Power
    {
      get { return _power; }
      set { _power = value; }
    }

    /// <summary>
    /// Takes real base power from root context.
    /// </summary>
    public virtual int ActionBasePower
    {
      get
      {
        return ParentContext == null
                 ? Power
                 : ParentContext.ActionBasePower;
      }
    }

    public bool IsActive
    {
      get { return _isActive; }
      set { _isActive = value; }
    }
    #endregion

    #region Static
    /// <summary>
    /// Just simple Create helper method.
    /// </summary>
    /// <param name="parent">Parent execution conext</param>
    /// <param name="compiledContext">Wrapper, that will be compiled</param>
    /// <returns>Model was successfully created and saved</returns>
    public static ExecutionContext Create(ExecutionContext parent,
                                          WrapperBase compiledContext)
    {
      return Create<ExecutionContext>(parent, compiledContext);
    }

    /// <summary>
    /// Just simple Create helper method. Sets Initiator and Condition from parent.
    /// </summary>
    /// <typeparam name="T">Type of Model to create</typeparam>
    /// <param name="parent">Parent execution conext</param>
    /// <param name="compiledContext">Wrapper, that will be compiled</param>
    /// <returns>Model was successfully created and saved</returns>
    public static T Create<T>(ExecutionContext parent,
                              WrapperBase compiledContext)
      where T : ExecutionContext
    {
      T context = Repository.Game.RootDB.CreateAndSaveObject<T>();
      if (parent != null)
      {
        context._initiator = parent.Initiator;
        context.Condition = parent.Condition;
        context._power = parent.Power;
      }
      context._compiledContext = compiledContext;

      if (compiledContext is PrerequisiteWrapperBase)
      {
        context.ModifyEffects = ((PrerequisiteWrapperBase)compiledContext).ModifyEffects;
      }

      // Linking is done last so the parent only sees a fully set up child.
      context.ParentContext = parent;

      return context;
    }

    /// <summary>
    /// Just simple Create helper method.
    /// </summary>
    /// <param name="parent">Parent execution conext</param>
    /// <param name="compiledContext">Wrapper, that will be compiled</param>
    /// <param name="power">Base spell power</param>
    /// <returns>Model was successfully created and saved</returns>
    public static ExecutionContext Create(ExecutionContext parent,
                                          WrapperBase compiledContext,
                                          int power)
    {
      return Create<ExecutionContext>(parent, compiledContext, power);
    }

    /// <summary>
    /// Just simple Create helper method. Sets Initiator and Condition from parent.
    /// </summary>
    /// <typeparam name="T">Type of Model to create</typeparam>
    /// <param name="parent">Parent execution conext</param>
    /// <param name="compiledContext">Wrapper, that will be compiled</param>
    /// <param name="power">Base spell power</param>
    /// <returns>Model was successfully created and saved</returns>
    public static T Create<T>(ExecutionContext parent,
                              WrapperBase compiledContext,
                              int power)
      where T : ExecutionContext
    {
      T context = Repository.Game.RootDB.CreateAndSaveObject<T>();
      if (parent != null)
      {
        context._initiator = parent.Initiator;
        context.Condition = parent.Condition;
      }
      context._compiledContext = compiledContext;

      if (compiledContext is PrerequisiteWrapperBase)
      {
        context.ModifyEffects = ((PrerequisiteWrapperBase)compiledContext).ModifyEffects;
      }

      context.ParentContext = parent;
      context._power = power;

      return context;
    }

    /// <summary>
    /// Just simple Create helper method.
    /// </summary>
    /// <param name="initiator">Who caused action</param>
    /// <param name="compiledContext">Wrapper, that will be compiled</param>
    /// <param name="condition">Execution state</param>
    /// <returns>Model was successfully created and saved</returns>
    public static ExecutionContext Create(PersistEntity initiator,
                                          WrapperBase compiledContext,
                                          ExistenceCondition condition)
    {
      return Create<ExecutionContext>(
        initiator, compiledContext, condition, 1);
    }

    /// <summary>
    /// Just simple Create helper method.
    /// </summary>
    /// <typeparam name="T">Type of Model to create</typeparam>
    /// <param name="initiator">Who caused action</param>
    /// <param name="compiledContext">Wrapper, that will be compiled</param>
    /// <param name="condition">Execution state</param>
    /// <returns>Model was successfully created and saved</returns>
    public static T Create<T>(PersistEntity initiator,
                              WrapperBase compiledContext,
                              ExistenceCondition condition)
      where T : ExecutionContext
    {
      return Create<T>(
        initiator, compiledContext, condition, 1);
    }

    /// <summary>
    /// Just simple Create helper method.
    /// </summary>
    /// <param name="initiator">Who caused action</param>
    /// <param name="compiledContext">Wrapper, that will be compiled</param>
    /// <param name="condition">Execution state</param>
    /// <param name="power">Base spell power</param>
    /// <returns>Model was successfully created and saved</returns>
    public static ExecutionContext Create(PersistEntity initiator,
                                          WrapperBase compiledContext,
                                          ExistenceCondition condition,
                                          int power)
    {
      return Create<ExecutionContext>(
        initiator, compiledContext, condition, power);
    }

    /// <summary>
    /// Just simple Create helper method.
    /// </summary>
    /// <typeparam name="T">Type of Model to create</typeparam>
    /// <param name="initiator">Who caused action</param>
    /// <param name="compiledContext">Wrapper, that will be compiled</param>
    /// <param name="condition">Execution state</param>
    /// <param name="power">Base spell power</param>
    /// <returns>Model was successfully created and saved</returns>
    public static T Create<T>(PersistEntity initiator,
                              WrapperBase compiledContext,
                              ExistenceCondition condition,
                              int power)
      where T : ExecutionContext
    {
      T context = Repository.Game.RootDB.CreateAndSaveObject<T>();
      context._initiator = initiator;
      context._compiledContext = compiledContext;

      if (compiledContext is PrerequisiteWrapperBase)
      {
        context.ModifyEffects = ((PrerequisiteWrapperBase)compiledContext).ModifyEffects;
      }

      context.Condition = condition;
      context._power = power;

      return context;
    }
    #endregion

    #region Saving/loading
    /// <summary>
    /// Parent and children are both written; the serializer is assumed to handle the resulting
    /// back-references.
    /// </summary>
    public override void SaveToStream(Stream stream)
    {
      base.SaveToStream(stream);
      PersistEntitySerializer.WritePersistEntity(_initiator, stream);
      PersistEntitySerializer.WritePersistEntity(_parentContext, stream);
      PersistEntitySerializer.WritePersistEntityList(_childContexts, stream);
      PersistEntitySerializer.WritePersistEntity(_compiledContext, stream);
      PersistEntitySerializer.WritePersistEntity(_condition, stream);
      PersistEntitySerializer.WritePersistEntityList(_effects, stream);
      PersistEntitySerializer.WriteInt32(_power, stream);
      PersistEntitySerializer.WriteBoolean(_isActive, stream);
    }

    /// <summary>
    /// The field order must mirror SaveToStream exactly.
    /// </summary>
    public override void LoadFromStream(Stream stream)
    {
      base.LoadFromStream(stream);
      _initiator = PersistEntitySerializer.ReadPersistEntity<ContentModel.PersistEntity>(stream);
      _parentContext = PersistEntitySerializer.ReadPersistEntity<ExecutionContext>(stream);
      _childContexts = PersistEntitySerializer.ReadPersistEntityList<ExecutionContext>(stream);
      _compiledContext = PersistEntitySerializer.ReadPersistEntity<WrapperBase>(stream);
      _condition = PersistEntitySerializer.ReadPersistEntity<ExistenceCondition>(stream);
      _effects = PersistEntitySerializer.ReadPersistEntityList<ModifyEffect>(stream);
      _power = PersistEntitySerializer.ReadInt32(stream);
      _isActive = PersistEntitySerializer.ReadBoolean(stream);
    }
    #endregion

    #region Modificators

    /// <summary>
    /// Get effects with conditions of modify type
    /// </summary>
    /// <param name="type">Which effects to get</param>
    /// <returns>List of required effects</returns>
    public List<ModifyEffect> GetModifyEffects(EffectType type)
    {
      List<ModifyEffect> result = new List<ModifyEffect>();

      for (int i = 0; i < ModifyEffects.Count; i++)
      {
        if (ModifyEffects[i].Effect.EffectType == type)
        {
          result.Add(ModifyEffects[i]);
        }
      }
      return result;
    }

    /// <summary>
    /// Checks if context has modify effect of required type.
    /// </summary>
    /// <param name="type">Required type</param>
    /// <returns>True if context has any of modify effect required type</returns>
    public bool HasModifyEffect(EffectType type)
    {
      for (int i = 0; i < ModifyEffects.Count; i++)
      {
        if (ModifyEffects[i].Effect.EffectType == type)
        {
          return true;
        }
      }
      return false;
    }
    #endregion

    /// <summary>
    /// Need if this context was destroyed - destroys its conditions too. 
    /// <para>Because of the possible conditions, like "next action", it's very
    /// dangerous thing to let 'em go loose.</para>
    /// </summary>
    public virtual void Destroy()
    {
      foreach (ExecutionContext child in ChildContexts)
      {
        child.Destroy();
      }
      if (this.Condition != null)
      {
        this.Condition.Destroy();
      }
    }
  }
}
