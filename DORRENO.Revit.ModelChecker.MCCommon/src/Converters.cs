/*
 * WPF value converters that turn filter settings, check results and levels into display text,
 * brushes and margins, and parse edited text back into stored values. Length conversions read
 * SharedData.UseMetric and call the UnitConverter helpers. The enum converters take each member's
 * display text from SharedData and reverse the mapping by comparing the incoming text against
 * every member of the enum. Most converters return a fixed sample value when a designer hosts the
 * control. ConvFilterValue needs its MyFilter property assigned before any binding runs, because
 * the filter's validation type picks the branch in both directions.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

namespace DORRENO.Revit.ModelChecker.MCCommon
{
    #region Convertors
    //==============================================================
    public class ConvNumbers : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value is turned to text and parsed with the invariant culture. A null or
            // non-numeric value therefore fails the parse and throws, rather than showing a blank.
            if (double.TryParse(value is not null ? value.ToString() : null, NumberStyles.Any, CultureInfo.InvariantCulture, out double res))
                return UnitConverter.GetFormattedValue(res, SharedData.UseMetric ? UnitConverter.UnitTypes.Metric : UnitConverter.UnitTypes.Imperial);
            else
                throw new Exception(MCResources.Warning_Converters_ConversionError);
        }

        /// <summary>
        /// Parses the user's text into a number and returns it as an invariant-culture string, the
        /// same form Convert parses, so a value survives the round trip.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool useMetric;
            string valString = value as string;
            if (valString == null)
                throw new Exception(MCResources.Warning_Converters_ConversionError);

            useMetric = SharedData.UseMetric;
            // The typed text can override the global unit setting. In metric mode, an apostrophe
            // or double-quote character sends the text to the imperial parser, so input such as 5'
            // 6" is read as feet and inches. In imperial mode, any letter m in either case sends
            // it to the metric parser.
            if (SharedData.UseMetric)
            {
                if (valString.Contains("\u0027"))
                    useMetric = false;
                if (valString.Contains("\u0022"))
                    useMetric = false;
            }
            else
            {
                if (valString.ToLower().Contains("m"))
                    useMetric = true;
            }

            if (useMetric)
            {
                if (!UnitConverter.GetDecimalFeetFromMetric(valString, out double res))
                    throw new Exception(MCResources.Warning_Converters_ConversionError);
                return res.ToString(CultureInfo.InvariantCulture);
            }

            // A failed parse throws here, whereas ConvFilterValue.ConvertBack returns
            // DependencyProperty.UnsetValue for the same input.
            if (!UnitConverter.GetDecimalFeetFromImperial(valString, out double res2))
                throw new Exception(MCResources.Warning_Converters_ConversionError);

            return res2.ToString(CultureInfo.InvariantCulture);
        }
    }

    //==============================================================
    public class ConvTest : IValueConverter
    {
        /// <summary>
        /// Pauses in an attached debugger so the bound value can be inspected, then passes the
        /// value through unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            System.Diagnostics.Debugger.Break();
            return value;
        }

        /// <summary>
        /// The binding works one way only; converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    //==============================================================
    public class ConvFilterValue : IValueConverter
    {
        /// <summary>
        /// Must be assigned before binding. Both directions throw when it is null, except that
        /// ConvertBack returns null first for non-string input.
        /// </summary>
        public FilterVM MyFilter { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Checking a new DependencyObject shows whether a designer hosts the control. In that
            // case a fixed sample length is shown and MyFilter is not read.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                return "x'-x\"";

            var sVal = value as string;
            if (MyFilter == null)
                throw new Exception(MCResources.Warning_Converters_FilterNotSet);

            // Only the Length type reformats the stored text. Integer and Numeric only validate it
            // and show it as stored. A stored value that fails its check shows the
            // configuration-error message instead of throwing.
            switch (MyFilter.Validation)
            {
                case FilterVM.ValidationTypes.Length:
                    if (double.TryParse(sVal, NumberStyles.Any, CultureInfo.InvariantCulture, out double length))
                        return UnitConverter.GetFormattedValue(length, SharedData.UseMetric ? UnitConverter.UnitTypes.Metric : UnitConverter.UnitTypes.Imperial);
                    return MCResources.Warning_Converters_ConfigError;
                case FilterVM.ValidationTypes.Integer:
                    if (!int.TryParse(sVal, NumberStyles.Any, CultureInfo.InvariantCulture, out _))
                        return MCResources.Warning_Converters_ConfigError;
                    return sVal;
                case FilterVM.ValidationTypes.None:
                    return sVal;
                case FilterVM.ValidationTypes.Numeric:
                    if (!double.TryParse(sVal, NumberStyles.Any, CultureInfo.InvariantCulture, out _))
                        return MCResources.Warning_Converters_ConfigError;
                    return sVal;
                default:
                    // Any validation type not listed above also shows the configuration-error
                    // message.
                    return MCResources.Warning_Converters_ConfigError;
            }
        }

        /// <summary>
        /// Every failure returns DependencyProperty.UnsetValue, which WPF treats as no value, so
        /// the source property keeps its previous content.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {

            var sVal = value as string;
            if (sVal == null) return null;
            if (MyFilter == null)
                throw new Exception(MCResources.Warning_Converters_FilterNotSet);

            switch (MyFilter.Validation)
            {
                // Integer and Numeric text is checked with the current culture and stored exactly
                // as typed, while Convert checks it again with the invariant culture.
                case FilterVM.ValidationTypes.Integer:
                    if (!int.TryParse(sVal, NumberStyles.Integer, CultureInfo.CurrentCulture, out _))
                        return DependencyProperty.UnsetValue;
                    return sVal;
                case FilterVM.ValidationTypes.Length:
                    // Uses the same unit detection as ConvNumbers.ConvertBack. The length is
                    // stored as an invariant-culture number so that Convert can parse it again.
                    var useMetric = SharedData.UseMetric;
                    if (SharedData.UseMetric)
                    {
                        if (sVal.Contains("\u0027"))
                            useMetric = false;
                        if (sVal.Contains("\u0022"))
                            useMetric = false;
                    }
                    else
                    {
                        if (sVal.ToLower().Contains("m"))
                            useMetric = true;
                    }

                    if (useMetric)
                    {
                        if (!UnitConverter.GetDecimalFeetFromMetric(sVal, out double res))
                            return DependencyProperty.UnsetValue;
                        return res.ToString(CultureInfo.InvariantCulture);
                    }

                    if (!UnitConverter.GetDecimalFeetFromImperial(sVal, out double res2))
                        return DependencyProperty.UnsetValue;

                    return res2.ToString(CultureInfo.InvariantCulture);
                case FilterVM.ValidationTypes.None:
                    return sVal;
                case FilterVM.ValidationTypes.Numeric:
                    if (!double.TryParse(sVal, NumberStyles.Any, CultureInfo.CurrentCulture, out _))
                        return DependencyProperty.UnsetValue;
                    return sVal;
                default:
                    return DependencyProperty.UnsetValue;
            }
        }

    }

    //==============================================================
    public class ConvOperators : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // In a designer, the display text of And is shown as a sample.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                return SharedData.GetOperatorDisplay(FilterVM.Operators.And);
            // Null maps to null, and any type other than FilterVM.Operators throws
            // ArgumentException.
            if (value == null)
                return null;

            FilterVM.Operators op;
            if (value is FilterVM.Operators)
                op = (FilterVM.Operators)value;
            else
                throw new ArgumentException(MCResources.Warning_OperatorTypeInvalid, nameof(value));

            return (SharedData.GetOperatorDisplay(op));
        }

        /// <summary>
        /// Null gives And. Otherwise the display text of every operator is compared with the
        /// incoming text, and text that matches no operator makes First throw.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value == null ? FilterVM.Operators.And : Enum.GetValues(typeof(FilterVM.Operators)).Cast<FilterVM.Operators>().First(x => SharedData.GetOperatorDisplay(x) == value.ToString());
    }

    //==============================================================
    public class ConvCategories : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                return SharedData.GetCategoryDisplay(FilterVM.Categories.Parameter);

            // Unlike the operator converter, null is not handled separately, so it fails the type
            // test and throws ArgumentException.
            FilterVM.Categories propName;
            if (value is FilterVM.Categories)
                propName = (FilterVM.Categories)value;
            else
                throw new ArgumentException(MCResources.Warning_WrongFilterCategory, nameof(value));

            return (SharedData.GetCategoryDisplay(propName));
        }

        /// <summary>
        /// Null gives Category. Text that matches no category gives the enum's default value
        /// through FirstOrDefault instead of throwing.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value == null ? FilterVM.Categories.Category : Enum.GetValues(typeof(FilterVM.Categories)).Cast<FilterVM.Categories>().FirstOrDefault(x => SharedData.GetCategoryDisplay(x) == value.ToString());
    }

    //==============================================================
    public class ConvConditions : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                return SharedData.GetConditionDisplay(FilterVM.Conditions.Equal);
            // Null shows the text for Equal. A value of another type fails the direct cast and
            // throws InvalidCastException.
            if (value == null)
                return SharedData.GetConditionDisplay(FilterVM.Conditions.Equal);

            return (SharedData.GetConditionDisplay((FilterVM.Conditions)value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return FilterVM.Conditions.Equal;

            // Any exception during the lookup falls back to Equal. Text that matches no condition
            // yields the enum's default value instead.
            try
            {
                return Enum.GetValues(typeof(FilterVM.Conditions)).Cast<FilterVM.Conditions>().FirstOrDefault(x => SharedData.GetConditionDisplay(x) == value.ToString());
            }
            catch
            {
                return FilterVM.Conditions.Equal;
            }
        }
    }

    //==============================================================
    public class ConvValidation : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                return SharedData.GetValidationTypeDisplay(FilterVM.ValidationTypes.None);
            // Null maps to null, and any type other than FilterVM.ValidationTypes throws.
            if (value == null)
                return null;

            FilterVM.ValidationTypes valType;
            if (value is FilterVM.ValidationTypes types)
                valType = types;
            else
                throw new ArgumentException(MCResources.Warning_ValidationTypeInvalid, nameof(value));

            return (SharedData.GetValidationTypeDisplay(valType));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return FilterVM.ValidationTypes.None;

            // Null yields None, and text that matches no validation type yields the enum's default
            // value.
            return Enum.GetValues(typeof(FilterVM.ValidationTypes)).Cast<FilterVM.ValidationTypes>().FirstOrDefault(x => SharedData.GetValidationTypeDisplay(x) == value.ToString());
        }
    }

    //==============================================================
    public class ConvPassRange : IValueConverter
    {
        /// <summary>
        /// Chooses one of three brushes by percentage: below 70, from 70 up to but not including
        /// 90, and 90 or more. For example, 89.5 gets the middle brush and 90 gets the last.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                return new SolidColorBrush(Color.FromRgb(0xdd, 0x22, 0x22));

            double percent;
            // Only a boxed double passes this test, so null, text and boxed integers all receive
            // the below-70 brush.
            if (value is double d)
                percent = d;
            else // Need to handle the possibility of null or bad format
                return new SolidColorBrush(Color.FromRgb(0xdd, 0x22, 0x22));

            if (percent < 70)
                return new SolidColorBrush(Color.FromRgb(0xdd, 0x22, 0x22));
            if (percent < 90)
                return new SolidColorBrush(Color.FromRgb(0xfa, 0xa2, 0x4d));

            return new SolidColorBrush(Color.FromRgb(0x87, 0xbc, 0x40));
        }

        /// <summary>
        /// Converting back throws, so the binding works one way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    //==============================================================
    public class ConvCheckResult : IValueConverter
    {
        /// <summary>
        /// Each result maps to its localized label, upper-cased with the current culture.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                return MCResources.Label_Pass.ToUpper();

            SharedData.CheckResults res;
            if (value is SharedData.CheckResults results)
                res = results;
            else
                throw new ArgumentException(MCResources.Warning_ConversionNotSupported, nameof(value));

            // A value that is not a CheckResults throws ArgumentException. An undefined numeric
            // value of the enum reaches the default case and throws ArgumentOutOfRangeException.
            switch (res)
            {
                case SharedData.CheckResults.Pass:
                    return (MCResources.Label_Pass.ToUpper());
                case SharedData.CheckResults.Fail:
                    return (MCResources.Label_Fail.ToUpper());
                case SharedData.CheckResults.Error:
                    return (MCResources.Label_Error.ToUpper());
                case SharedData.CheckResults.NotRun:
                    return (MCResources.Label_NotRun.ToUpper());
                case SharedData.CheckResults.Report:
                    return (MCResources.Label_Report.ToUpper());
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    //==============================================================
    public class ConvNumberToIndent : IValueConverter
    {
        /// <summary>
        /// Each level adds 15 units of left margin and nothing else, so level 3 gives
        /// Thickness(45,0,0,0).
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int level;
            if (value is int i)
                level = i;
            else // Need to handle the possibility of null or bad format
                throw new ArgumentException(MCResources.Warning_ValueNotInteger, nameof(value));

            // A negative level gives a negative left margin. Input that is not an int, including
            // null, throws before this line is reached.
            return (new Thickness(15 * level, 0, 0, 0));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
    #endregion
}
