/*
 * Turns a string into its first character in upper case, for use as an initial; null, empty or
 * non-string values give an empty string.
 */
#region

using System;
using System.Globalization;
using System.Windows.Data;

#endregion

namespace ParentalControl.Helpers
{
    public class AliasToLetterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The result is a char, not a string; for example, "anna" gives 'A', uppercased with
            // the current culture.
            return string.IsNullOrEmpty(value as string) ? string.Empty : ((string) value).ToUpper()[0];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
