/*
 * Two one-way converters read the same integer site status. A value of 1 shows as green and
 * "Active". Any other value, including null or a value that is not an int, shows as red and
 * "Completed". ConvertBack throws NotSupportedException in both.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Graphics;

namespace SelbeZo.Converters
{
    public class SiteColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int intValue)
            {
                return intValue == 1 ? Colors.Green : Colors.Red;
            }
            return Colors.Red;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }    
    /// <summary>
    /// Uses the same rule as SiteColorConverter, so a site's status text and its colour always
    /// agree.
    /// </summary>
    public class SiteStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int intValue)
            {
                return intValue == 1 ? "Active" : "Completed";
            }
            return "Completed";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
