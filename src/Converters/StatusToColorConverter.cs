/*
 * Maps a boolean to a colour in two palettes. BoolToColorConverter gives pale green or pale red
 * tints, and BoolToColorConverterDark gives the named Green or Red. Input that is not a bool gets
 * the false colour. Each ConvertBack returns true only for exactly its true colour.
 */
using System.Globalization;

namespace SelbeZo.Converters
{
    public class BoolToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool boolValue)
            {
                return boolValue ? Color.FromArgb("#e6fce8") : Color.FromArgb("#fce6e6");
            }
            return Color.FromArgb("#fce6e6");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The light green that Convert gives for true maps back to true.
            return value is Color color && color.Equals(Color.FromArgb("#e6fce8"));
        }
    }
    public class BoolToColorConverterDark : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool boolValue)
            {
                return boolValue ? Colors.Green : Colors.Red;
            }
            return Colors.Red;
        }

        /// <summary>
        /// Any colour other than Green converts back to false. So does a value that is not a Color.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Color color && color == Colors.Green;
        }
    }
}
