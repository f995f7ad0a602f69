/*
 * Converts a decimal to text for WPF bindings and back. Convert formats with the current culture
 * and drops trailing fractional zeros; ConvertBack parses number-style text with the same culture.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Telmero.UI.Controls
{
    [ValueConversion(typeof(double), typeof(string))]
    public class DecimalConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((decimal)value).ToString("###################0.#########################", CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            decimal d = new decimal(0);
            // TryParse sets d to zero when parsing fails, so unreadable or empty text comes back
            // as 0 rather than raising an error.
            decimal.TryParse((string)value, NumberStyles.Number, CultureInfo.CurrentCulture, out d);
            return d;
        }
        #endregion
    }
}
