/*
 * Converts between Enums.SystemCategoryOptions values and their display strings for WPF bindings,
 * with Enums.GetDisplayValue supplying the text in both directions.
 */
using DORRENO.COBie.Core.Settings;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DORRENO.COBie.Core.Settings
{
    public class ConvSystemCategoryOptions : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // In the XAML designer a fixed sample text is returned instead of the bound value.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject())) return Enums.GetDisplayValue(Enums.SystemCategoryOptions.CMUniclassSs);
            return Enums.GetDisplayValue(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // There is no separate null case: a null value is compared as null against each
            // display text, and default(Enums.SystemCategoryOptions) is returned when nothing
            // matches.
            return Enum.GetValues(typeof(Enums.SystemCategoryOptions)).Cast<Enums.SystemCategoryOptions>().FirstOrDefault(x => Enums.GetDisplayValue(x) == value?.ToString());
        }
    }
}
