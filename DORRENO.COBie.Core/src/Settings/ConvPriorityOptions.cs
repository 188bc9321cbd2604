/*
 * Converts between Enums.PriorityOptions values and their display strings for WPF bindings, with
 * Enums.GetDisplayValue supplying the text in both directions.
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
    public class ConvPriorityOptions : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // In the XAML designer a fixed sample text is returned instead of the bound value.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject())) return Enums.GetDisplayValue(Enums.PriorityOptions.AssemblyCode_Uniformat);
            return Enums.GetDisplayValue(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return Enums.PriorityOptions.NA;
            // Searches every PriorityOptions member for one whose display text equals the string;
            // if none matches, the result is default(Enums.PriorityOptions).
            return Enum.GetValues(typeof(Enums.PriorityOptions)).Cast<Enums.PriorityOptions>().FirstOrDefault(x => Enums.GetDisplayValue(x) == value.ToString());
        }
    }
}
