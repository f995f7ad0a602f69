/*
 * Event data carrying a favor way and whether a character is selected.
 */
using System;
using Telmero.Favor;

namespace Telmero.UI.Views.Confirmation
{
  public class WayChangedEventArgs : EventArgs
  {
    public FavorWay Way { get; set; }

    public bool IsCharacterSelected { get; set; }

    public WayChangedEventArgs()
      : base()
    {
    }
  }
}
