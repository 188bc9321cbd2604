/*
 * WPF validation rules for the filter textboxes. Validator reads the validation kind from its
 * FilterVM and checks the text as an integer, a number or a length. Lengths are passed to
 * UnitConverter.ValidateDim, which parses the text to decimal feet and throws the value away, so
 * only success matters here. ValidatorNumeric checks for a number only when a unit class is set.
 * MyFilter must be assigned before validation, or every value fails.
 */
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommon.Properties;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

namespace DORRENO.Revit.ModelChecker.MCCommon {
  /// <summary>
  /// A precursor to not allow users to enter an invalid value into 
  /// the various filter textboxes.
  /// </summary>
  public class Validator : ValidationRule {
    public FilterVM MyFilter { get; set; }

    public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
      if (MyFilter == null) {
        return new ValidationResult(false, MCResources.Wanring_NoFilterOnValidation);
      }

      string input = value as string;
      bool useMetric;


      switch (MyFilter.Validation) {
      case FilterVM.ValidationTypes.Integer:
        // The supplied culture is used only when it is the invariant culture; any other culture is
        // replaced by the current UI culture.
        if (!Int32.TryParse(input, NumberStyles.Any,
                 Object.Equals(cultureInfo, CultureInfo.InvariantCulture)
                     ? cultureInfo
                     : CultureInfo.CurrentCulture, out _)) {
          return new ValidationResult(false, MCResources.Validation_NotAnInteger);
        }
        break;

      case FilterVM.ValidationTypes.Length:

        if (input == null) {
          return new ValidationResult(false, MCResources.Validation_InvalidDimension);
        }
        // The setting only picks the starting system, and the checks below can override it. For
        // example, "1200mm" with the imperial setting switches to metric and parses as 1200 /
        // 304.8 ≈ 3.94 ft, so it is valid.
        useMetric = Settings.Default.UseMetric;
        if (Settings.Default.UseMetric) {
          if (input.Contains("'") || input.Contains("\"")) {
            //they need to tell us which type of measurement this is
            useMetric = false;
          }
        }
        else {
          // Any "m", such as in "mm", "cm" or "m", moves the text to the metric parser.
          if (input.ToLower().Contains("m")) {
            //they need to tell us which type of measurement this is
            useMetric = true;
          }
        }
        if (useMetric) {
          if (!UnitConverter.ValidateDim(input, UnitConverter.UnitTypes.Metric)) {
            return new ValidationResult(false, MCResources.Validation_InvalidDimension);
          }
        }
        else {
          if (!UnitConverter.ValidateDim(input, UnitConverter.UnitTypes.Imperial)) {
            return new ValidationResult(false, MCResources.Validation_InvalidDimension);
          }
        }
        break;

      // No check is made, so any text, including null, is accepted.
      case FilterVM.ValidationTypes.None:
        break;

      case FilterVM.ValidationTypes.Numeric:
        if (!Double.TryParse(input, NumberStyles.Any,
                 Object.Equals(cultureInfo, CultureInfo.InvariantCulture)
                     ? cultureInfo
                     : CultureInfo.CurrentCulture, out _)) {
          return new ValidationResult(false, MCResources.Validation_InvallidNumber);
        }
        break;

      default:
        return new ValidationResult(false, MCResources.Validation_UnknownError);
      }
      return new ValidationResult(true, null);

    }

  }


  /// <summary>
  /// A precursor to not allow users to enter an invalid value into 
  /// the various filter textboxes.
  /// </summary>
  public class ValidatorNumeric : ValidationRule {
    public UnitConverter.UnitClasses UnitClass { get; set; }

    public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
      // With no unit class set, every value passes, even null or non-numeric text.
      if (UnitClass == UnitConverter.UnitClasses.None) {
        return new ValidationResult(true, null);
      }

      // A null value gives a null string here, which fails to parse and is reported as not a
      // number.
      if (!Double.TryParse(value?.ToString(), NumberStyles.Any, CultureInfo.CurrentCulture, out _)) {
        return new ValidationResult(false, MCResources.Validation_InvallidNumber);
      }
      return new ValidationResult(true, null);
    }
  }
}
