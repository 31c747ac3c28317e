/*
 * Shows the localized "ProfileNotAssignedToProfile" text for a null or empty value and
 * "ProfileAssignedToProfile" for any non-empty string; ConvertBack always returns an empty string.
 */
#region

using System;
using System.Globalization;
using System.Windows.Data;
using ParentalControl.Localization;

#endregion

namespace ParentalControl.Helpers
{
    public class AssignedOrNotConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value counts as empty, because "as string" gives null.
            return string.IsNullOrEmpty(value as string)
                ? LocalizationManager.Instance.GetValue("ProfileNotAssignedToProfile")
                : LocalizationManager.Instance.GetValue("ProfileAssignedToProfile");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
