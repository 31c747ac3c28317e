/*
 * Shows the localized "CommonWebsiteIsBlocked" text for null or exactly "block", and
 * "CommonWebsiteIsAllowed" for any other string.
 */
#region

using System;
using System.Globalization;
using System.Windows.Data;
using ParentalControl.Localization;

#endregion

namespace ParentalControl.Helpers
{
    public class AllowBlockWebsiteReaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The comparison is case-sensitive, so "Block" gets the allowed text; a non-null value
            // that is not a string throws InvalidCastException.
            return value != null && (string) value != "block"
                ? LocalizationManager.Instance.GetValue("CommonWebsiteIsAllowed")
                : LocalizationManager.Instance.GetValue("CommonWebsiteIsBlocked");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
