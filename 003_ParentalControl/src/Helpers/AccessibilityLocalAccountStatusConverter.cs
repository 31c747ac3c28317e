/*
 * Shows the localized "ProfileAssigned" text for a null or empty value and "ProfileDeleted" for
 * any non-empty string; ConvertBack always returns an empty string.
 */
#region

using System;
using System.Globalization;
using System.Windows.Data;
using ParentalControl.Localization;

#endregion

namespace ParentalControl.Helpers
{
    public class AccessibilityLocalAccountStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value counts as empty, because "as string" gives null.
            return string.IsNullOrEmpty(value as string)
                ? LocalizationManager.Instance.GetValue("ProfileAssigned")
                : LocalizationManager.Instance.GetValue("ProfileDeleted");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
