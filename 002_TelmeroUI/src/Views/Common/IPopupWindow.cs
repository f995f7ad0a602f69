/*
 * Popup contract: load an IDataProvider, show at a position, track the selected object, show an
 * entity's description, and take on, hover and off orb images.
 */
using System.Windows;
using System.Windows.Media;

namespace Telmero.UI.Views.Common
{
  public interface IPopupWindow
  {
    object SelectedObject { get; set; }

    ImageSource OrbOnImageSource { get; set; }
    ImageSource OrbHoverImageSource { get; set; }
    ImageSource OrbOffImageSource { get; set; }

    Point ButtonPosition { get; }

    void LoadData(IDataProvider dataProvider);
    void Show(double left, double top);
    void SetDescription(object entity);
  }
}
