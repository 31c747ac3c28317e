/*
 * Converts between the strings "allow" and "block" and a bool, in both directions.
 */
#region

using System;
using System.Globalization;
using System.Windows.Data;

#endregion

namespace ParentalControl.Helpers
{
    public class AllowBlockConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only exact "allow" text gives true; null, "block" and "Allow" all give false.
            if (value?.ToString() == "allow")
            {
                return true;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // bool.Parse accepts only boolean text and throws FormatException otherwise; "True"
            // gives "allow", while null or "False" gives "block".
            if (value != null && bool.Parse(value.ToString()))
            {
                return "allow";
            }

            return "block";
        }
    }
}
