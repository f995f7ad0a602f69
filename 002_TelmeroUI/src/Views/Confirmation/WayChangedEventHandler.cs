/*
 * Handler signature for events raised with WayChangedEventArgs.
 */
namespace Telmero.UI.Views.Confirmation
{
  public delegate void WayChangedEventHandler(object sender, WayChangedEventArgs e);
}
