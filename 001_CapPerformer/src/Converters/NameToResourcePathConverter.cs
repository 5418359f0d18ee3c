using System;
using System.Globalization;
using System.Windows.Data;

namespace CapPerformer.Converters
{
    public class NameToResourcePathConverter : IValueConverter
    {
        /// <summary>
        /// Convert string name of the resource to the resource path
        /// </summary>
        /// <param name="value">String name of resource</param>
        /// <param name="targetType">In XAML always string</param>
        /// <param name="parameter">Category of resource (flags)</param>
        /// <param name="culture">Current Culture</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null name gives a null path, so no image source is built.
            if (value == null)
                return null;
            if (!(value is string))
                throw new NotImplementedException("Value must be a string");

            // Pack URI into this assembly's Resources folder; names resolve relative to it.
            var resourcePath = "/CapPerformer;component/Resources/";

            // Without a string category the bare folder path is returned.
            if (!(parameter is string))
                return resourcePath;

            // Only "flags" is accepted. For example, a value of "fr" gives
            // "/CapPerformer;component/Resources/flags/fr.gif".
            if ((string) parameter == "flags")
                resourcePath = resourcePath + "flags/" + value + ".gif";
            else
                throw new ArgumentException("parameter");

            return resourcePath;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new NotImplementedException();
        }
    }
}
