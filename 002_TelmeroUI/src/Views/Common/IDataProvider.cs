/*
 * Feeds a two-level picker: menu items, a collection for each chosen item, details and text for a
 * picked object, and confirm, remove and leave-as-is callbacks.
 */
using System.Collections;

namespace Telmero.UI.Views.Common
{
  public interface IDataProvider
  {
    string MenuDisplayMemberPath { get; }
    string RightDisplayMemberPath { get; }
    ICollection MenuItems { get; }

    ICollection GetRightCollection(object menuItem);
    ObjectDescriptor GetDetails(object rightObject);
    string GetDescription(object rightObject);
    void OnConfirmClick(object rightObject);
    void OnRemoveClick(object rightObject);
    void OnLeaveAsIs();
  }
}
