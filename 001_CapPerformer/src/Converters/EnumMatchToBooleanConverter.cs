/*
 * Converts between a value and a boolean by comparing the value's text with the converter
 * parameter's text; Convert reports a match, and ConvertBack turns true back into the parameter's
 * text.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CapPerformer.Converters
{
    public class EnumMatchToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
                return false;

            var checkValue = value.ToString();
            var targetValue = parameter.ToString();

            // The comparison ignores case using invariant culture, so "Red" matches "RED".
            return checkValue.Equals(targetValue, StringComparison.InvariantCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool useValue;

            if (value != null && parameter != null && value is bool)
            {
                useValue = (bool) value;
            }
            else
            {
                return null;
            }

            var targetValue = parameter.ToString();

            // False, a non-bool value or a null parameter all give null rather than a value.
            return useValue ? targetValue : null;
        }
    }
}
