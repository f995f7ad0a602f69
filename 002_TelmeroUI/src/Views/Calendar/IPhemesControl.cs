/*
 * Contract for a phemes picker that can be given the popup window hosting it.
 */
using Telmero.UI.Views.Common;

namespace Telmero.UI.Views.Calendar
{
  public interface IPhemesControl
  {
    IPopupWindow HostWindow { get; set; }
  }
}
