/*
 * Turns an integer returnability code into a display label for bindings. ConvertBack always yields
 * 0, whatever it is given.
 */
using System;
using System.Globalization;

namespace SelbeZo.Converters
{
    public class ReturnToValueConverter : IValueConverter
    {
        /// <summary>
        /// Codes 1, 2 and 0 get fixed labels. Any other integer gives an empty string, and a value
        /// that is not an int, null included, gives "Invalid".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int intValue)
            {
                return intValue switch
                {
                    1 => "Returnable (25%)",
                    2 => "Exchangable",
                    0 => "Non-Returnable",
                    _ => ""
                };
            }
            return "Invalid";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 0;
        }
    }
}
