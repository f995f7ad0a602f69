/*
 * Declares a serializable class that has no fields or methods, only empty region markers.
 */
namespace Telmero.CombatAndDuel
{
  using System;
  using Telmero.Storage;
  using ContentModel;

  [Serializable]
  public class CombatHelper
  {
    #region Fields

    #region StaticFields

    #endregion StaticFields

    #region InstanceFields

    #endregion InstanceFields

    #endregion Fields

    #region Methods

    #endregion Methods
  }
}
