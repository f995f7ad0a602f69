/*
 * One-way binding converter that turns a visualization's Content1024768 buffer into an image
 * through ImageConvertor.ImageFromBuffer. Null in gives null out, and converting back throws
 * NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace Telmero.UI.ValueConverters
{
    public class ImageConverter:IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // The direct cast throws InvalidCastException when the bound value is not a
                // ContentModel.Visualization.
                return ImageConvertor.ImageFromBuffer(((ContentModel.Visualization)value).Content1024768);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
