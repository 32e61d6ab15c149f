using System.Globalization;

namespace NorvaTec.Classes.UI
{
    /// <summary>
    /// Shows a text without its trailing white space; other values pass through unchanged.
    /// </summary>
    public class TrimEndConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string text)
            {
                return text.TrimEnd();
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
