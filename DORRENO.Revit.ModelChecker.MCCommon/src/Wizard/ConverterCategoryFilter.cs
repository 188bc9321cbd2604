using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace DORRENO.Revit.ModelChecker.MCCommon.Wizard
{
    /// <summary>
    /// A <see cref="IValueConverter"/>
    /// Used to convert a <see cref="PageListSelect.CategoryFilters"/> enumeration to text
    /// </summary>
    public class ConverterCategoryFilter : IValueConverter
    {
        /// <summary>
        /// Converts the enumeration to text
        /// </summary>
        public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is PageListSelect.CategoryFilters op)
            {
                return GetDisplayValue (op);
            }
            else
            {
                // Input that is not the enum shows the error text rather than throwing, so a wrong
                // binding stays visible on screen.
                return MCResources.DefaultText_Error;
            }
        }
        /// <summary>
        /// Converts the imputed text to the <see cref="PageListSelect.CategoryFilters"/> enumeration
        /// </summary>
        public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return PageListSelect.CategoryFilters.All;
            }
            // Matching goes through GetDisplayValue, so text only round-trips while every display
            // name is distinct. With no match, FirstOrDefault on the non-nullable enum gives its
            // zero value, not null.
            PageListSelect.CategoryFilters? opt = Enum.GetValues (typeof (PageListSelect.CategoryFilters)).Cast<PageListSelect.CategoryFilters> ().FirstOrDefault (x => GetDisplayValue (x) == value.ToString ());
            return opt.Value;
        }
        /// <summary>
        /// Returns the name to use when displaying the imputed <see cref="PageListSelect.CategoryFilters"/> enumeration 
        /// </summary>
        public static string GetDisplayValue (PageListSelect.CategoryFilters flt)
        {
            // Only All uses localized text. Every other member displays its enum name.
            return flt == PageListSelect.CategoryFilters.All ? MCResources.DefaultText_All : flt.ToString ();
        }
    }
}
