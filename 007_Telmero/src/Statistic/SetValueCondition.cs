/*
 * Declares a serializable existence condition that adds no members.
 */
using System;
using Telmero.DateAndTime;
using ContentModel;

namespace Telmero.Statistic
{
  [Serializable]
  public class SetValueCondition : ExistenceCondition
  {
  }
}
