/*
 * Converts between Enums.NameFields values and their display strings for WPF bindings, with
 * Enums.GetDisplayValue supplying the text in both directions.
 */
using DORRENO.COBie.Core.Localization;
using DORRENO.COBie.Core.Settings;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace DORRENO.COBie.Core.Settings
{
    public class ConvNameField : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // In the XAML designer a fixed sample text is returned instead of the bound value.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject())) return Enums.GetDisplayValue(Enums.NameFields.Mark);
            return Enums.GetDisplayValue(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return Enums.NameFields.NA;
            // Searches every NameFields member for one whose display text equals the string; if
            // none matches, the result is default(Enums.NameFields).
            return Enum.GetValues(typeof(Enums.NameFields)).Cast<Enums.NameFields>().FirstOrDefault(x => Enums.GetDisplayValue(x) == value.ToString());
        }
    }
}
