/*
 * Shows the localized "CommonAppBlock" text when the value is true and "CommonAppAllowed"
 * otherwise; ConvertBack always returns an empty string.
 */
#region

using System;
using System.Globalization;
using System.Windows.Data;
using ParentalControl.Localization;

#endregion

namespace ParentalControl.Helpers
{
    public class AllowBlockAppReaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null counts as false; a non-null value that is not a bool throws
            // InvalidCastException.
            return value != null && (bool) value
                ? LocalizationManager.Instance.GetValue("CommonAppBlock")
                : LocalizationManager.Instance.GetValue("CommonAppAllowed");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
