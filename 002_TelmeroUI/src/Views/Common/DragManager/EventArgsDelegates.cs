/*
 * Handler signatures for drop, right-click and drag-over-cell events, each with its own event
 * arguments.
 */
namespace Telmero.UI.Views.Common.DragManager
{
  public delegate void DropEventHandler(object sender, DropEventArgs e);

  public delegate void RightMouseClickEventHandler(object sender, RightMouseClickEventArgs e);

  public delegate void DragOverCellEventHandler(object sender, DragOverCellEventArgs e);
}
