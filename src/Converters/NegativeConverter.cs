/*
 * Inverts a boolean for bindings in both directions.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Converters
{
    public class NegativeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isOn)
            {
                return !isOn;
            }
            // Non-bool input, including null, converts to false.
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isOn)
            {
                return !isOn;
            }
            // Non-bool input converts back to true.
            return true;
        }
    }
}
