/*
 * Selects one catalog from the bound values: values[0] is a list of catalog lists or a flat
 * catalog list, values[1] is the index, and an optional string in values[2] names a property read
 * by reflection from the chosen item. An unknown type or an out-of-range index gives null, and so
 * does any exception.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using CapPerformer.Models.Settings;

namespace CapPerformer.Converters
{
    internal class ListToItemMultiConverter : IMultiValueConverter
    {
        public object Convert(
            object[] values,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            try
            {
                // The nested-list case is checked first. A negative index passes this test, then
                // throws in ElementAt and ends in the catch.
                if (values[0] is ObservableCollection<ObservableCollection<CatalogModel>> catalogsList &&
                    (int) values[1] < catalogsList.Count)
                {
                    if (values.Count() > 2 && values[2] is string)
                    {
                        // The property is looked up on the selected inner collection's own type,
                        // so "Count" returns that list's size. An unknown name makes GetProperty
                        // return null, which the ?. turns into a null result.
                        return catalogsList.ElementAt((int) values[1]).GetType()
                                           .GetProperty((string) values[2])
                                           ?.GetValue(
                                               catalogsList.ElementAt((int) values[1]));
                    }
                    else
                    {
                        return catalogsList.ElementAt((int) values[1]);
                    }
                }

                if (values[0] is ObservableCollection<CatalogModel> catalogs && (int) values[1] < catalogs.Count)
                {
                    if (values.Count() > 2 && values[2] is string)
                    {
                        return catalogs.ElementAt((int) values[1]).GetType()
                                       .GetProperty((string) values[2])
                                       ?.GetValue(catalogs.ElementAt((int) values[1]));
                    }
                    else
                    {
                        return catalogs.ElementAt((int) values[1]);
                    }
                }

                return null;
            }
            catch
            {
                // This also covers a values[1] that is not an int, where the cast throws.
                return null;
            }
        }

        public object[] ConvertBack(
            object value,
            Type[] targetTypes,
            object parameter,
            CultureInfo culture) =>
            throw new NotImplementedException();
    }
}
