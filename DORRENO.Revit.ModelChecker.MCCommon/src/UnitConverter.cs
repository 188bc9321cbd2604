namespace DORRENO.Revit.ModelChecker.MCCommon {
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Globalization;
  using System.Text.RegularExpressions;

  /// <summary>
  /// Utility class for converting values between imperial and metric without Revit API Reliance
  /// </summary>

  public static class UnitConverter {

    public enum UnitClasses {
      None,
      Length,
      Area,
      Volume,
      Angle
    }

    /// <summary>
    /// The hundreds digit encodes the class: 100s length, 200s area, 300s volume, 400s angle.
    /// GetUnitClass depends on this, so a new member must stay inside its class's block.
    /// </summary>
    public enum Units {
      None,
      Default = 10,
      Feet = 100,
      Inches = 101,
      Meters = 102,
      Decimenters = 103,
      Centimeters = 104,
      Millimeters = 105,

      SquareFeet = 200,
      SquareInches = 201,
      SquareMeters = 202,
      SquareCentimeters = 203,
      SquareMillimeters = 204,
      Acres = 205,
      Hectacres = 206,

      CubicFeet = 300,
      CubicYards = 301,
      CubicInches = 302,
      CubicMeters = 303,
      CubicCentimeters = 304,
      CubicMillimeters = 305,
      Liters = 306,
      USGallons = 307,

      Degrees = 400,
      Radians = 401,
      Grads = 402,

    }

    public enum UnitTypes {
      Imperial = 0,
      Metric
    }


    #region Methods
    /// <summary>
    /// Any other class, including None, yields a one-element list holding Units.None, never an
    /// empty list.
    /// </summary>
    public static List<Units> GetValidUnits(UnitClasses group) {
      switch (group) {
      default:
        return new List<Units>() { Units.None };
      case UnitClasses.Angle:
        return new List<Units>() { Units.Default, Units.Degrees, Units.Radians, Units.Grads };
      case UnitClasses.Area:
        return new List<Units>() { Units.Default, Units.SquareFeet, Units.SquareInches, Units.SquareMeters, Units.SquareCentimeters, Units.SquareMillimeters, Units.Acres, Units.Hectacres };
      case UnitClasses.Length:
        return new List<Units>() { Units.Default, Units.Inches, Units.Feet, Units.Millimeters, Units.Centimeters, Units.Meters };
      case UnitClasses.Volume:
        return new List<Units>() { Units.Default, Units.CubicYards, Units.CubicFeet, Units.CubicInches, Units.CubicCentimeters, Units.CubicMillimeters, Units.Liters, Units.USGallons };
      }
    }

    /// <summary>
    /// Only 0 maps to None. Default (10) is below 200 and so is classed as Length, and anything
    /// from 400 up counts as Angle.
    /// </summary>
    public static UnitClasses GetUnitClass(Units unit) {
      int unitslabel = (int)unit;
      if (unitslabel == 0) return UnitClasses.None;
      if (unitslabel < 200) return UnitClasses.Length;
      if (unitslabel < 300) return UnitClasses.Area;
      if (unitslabel < 400) return UnitClasses.Volume;
      return UnitClasses.Angle;
    }

    /// <summary>
    /// Each default unit has factor 1.0 in GetConversionFactor, so converting Default leaves the
    /// value unchanged.
    /// </summary>
    public static Units GetDefaultUnit(UnitClasses group) {
      switch (group) {
      default:
        return Units.None;
      case UnitClasses.Angle:
        return Units.Degrees;
      case UnitClasses.Area:
        return Units.SquareFeet;
      case UnitClasses.Length:
        return Units.Feet;
      case UnitClasses.None:
        return Units.None;
      case UnitClasses.Volume:
        return Units.CubicFeet;
      }
    }

    /// <summary>
    /// Determines if the passed string is a valid 
    /// numberic dimention for the current UnitType
    /// accepted formats:
    /// feet and inches X' YY/ZZ"
    /// inches X.XX"
    /// decimal feet X.XX
    /// x.xx would be interperated as feet
    /// </summary>
    /// <param name="dimString">the dimension (as a string)</param>
    /// <param name="units">the unit type of the dimension</param>
    /// <returns>true if dimstring is a valid dimension</returns>
    public static bool ValidateDim(string dimString, UnitTypes units) {
      // The parsed value is discarded; only the parse result matters. Any UnitTypes value other
      // than the two known ones returns false.
      switch (units) {
      default:
        // Error
        return false;
      case UnitTypes.Imperial:
        return GetDecimalFeetFromImperial(dimString, out double _);
      case UnitTypes.Metric:
        return GetDecimalFeetFromMetric(dimString, out double _);
      }
    }


    /// <summary>
    /// Convert the passed decimal feet value to a string representation of the passed Unit Type
    /// </summary>
    /// <param name="inputValue"></param>
    /// <param name="UnitType"></param>
    /// <returns></returns>
    public static string GetFormattedValue(double inputValue, UnitTypes units) {
      // Anything other than Metric, including undefined enum values, is formatted as feet and
      // inches.
      switch (units) {
      default:
        return FeetAndInches(inputValue);
      case UnitTypes.Metric:
        return Millimeters(inputValue);
      }
    }

    /// <summary>
    /// Get a decimal equivelent, in feet from a string of 
    /// any valid, previously validated, numeric dimention
    /// </summary>
    /// <param name="dimString"></param>
    /// <param name="decimalFeet"></param>
    /// <returns></returns>
    public static bool GetDecimalFeetFromMetric(string dimString, out double decimalFeet) {
      //test no units, assume millimeters
      if (double.TryParse(dimString, NumberStyles.Any, CultureInfo.CurrentCulture, out double metric)) {
        // 304.8 mm per foot, so "609.6" gives 2.0 ft. Parsing uses the current culture, so the
        // decimal separator follows the user's settings.
        decimalFeet = metric / 304.8;
        return true;
      }
      // The suffix checks below take the last two characters, which needs at least two.
      if (dimString.Length < 2) {
        decimalFeet = -1;
        return false;
      }
      // "mm" and "cm" are tested before the bare "m", because both also end in "m". Checking "m"
      // first would leave "5c" to parse, and it would fail.
      string units = dimString.Substring(dimString.Length - 2, 2);

      if (units.ToLower() == "mm") {
        if (double.TryParse(dimString.Substring(0, dimString.Length - 2), NumberStyles.Any, CultureInfo.CurrentCulture, out double mm)) {
          decimalFeet = mm / 304.8;
          return true;
        }
      }
      else if (units.ToLower() == "cm") {
        if (double.TryParse(dimString.Substring(0, dimString.Length - 2), NumberStyles.Any, CultureInfo.CurrentCulture, out double cm)) {
          // 30.48 cm per foot, so "60.96cm" gives 2.0 ft.
          decimalFeet = cm / 30.48;
          return true;
        }
      }
      else if (dimString.Substring(dimString.Length - 1, 1).ToLower() == "m") {
        if (double.TryParse(dimString.Substring(0, dimString.Length - 1), NumberStyles.Any, CultureInfo.CurrentCulture, out double m)) {
          // 0.3048 m per foot, so "1.5m" gives about 4.921 ft.
          decimalFeet = m / 0.3048;
          return true;
        }
      }
      // On failure the out value is -1 and must not be used.
      decimalFeet = -1;
      return false;
    }


    /// <summary>
    /// This method converts an string of imperial dimension to a decimal foot dimension
    /// </summary>
    /// <param name="dimString"></param>
    /// <param name="decimalFeet"></param>
    /// <returns></returns>
    [Localizable(false)]
    public static bool GetDecimalFeetFromImperial(string dimString, out double decimalFeet) {
      //either decimal feet or decimal inches
      if (double.TryParse(dimString, NumberStyles.Any, CultureInfo.CurrentCulture, out decimalFeet)) {
        // A plain number is taken as decimal feet, so "6" is 6 ft, not 6 inches.
        return true;
      }
      // Matches exactly two runs of ASCII digits joined by one space, with no decimal point: "5 6"
      // gives 5 + 6/12 = 5.5 ft.
      if (_impBaseRegex.IsMatch(dimString)) {
        //this is a number followed by a space followed by another number
        //assume feet are first in this case
        if (!double.TryParse(dimString.Substring(0, dimString.IndexOf(" ", StringComparison.Ordinal)), NumberStyles.Any, CultureInfo.CurrentCulture, out double feet)) {
          return false;
        }
        if (!double.TryParse(dimString.Substring(dimString.IndexOf(" ", StringComparison.Ordinal) + 1, dimString.Length - dimString.IndexOf(" ", StringComparison.Ordinal) - 1), NumberStyles.Any, CultureInfo.CurrentCulture, out double inch)) {
          return false;
        }
        decimalFeet = feet + inch / 12;
        return true;
      }


      // Both separator forms collapse to a bare apostrophe, so "5'-6\"" and "5' -6\"" both reach
      // the split below as "5'6\"".
      dimString = dimString.Replace("' -", "'");//syntax used by Navisworks
      dimString = dimString.Replace("'-", "'");//syntax used by Navisworks
      if (dimString.Contains("'")) {
        //contains a foot and possibly inches
        if (!double.TryParse(dimString.Substring(0, dimString.IndexOf("'", StringComparison.Ordinal)), NumberStyles.Any, CultureInfo.CurrentCulture, out decimalFeet)) {
          return false;
        }
        string inches = dimString.Substring(dimString.IndexOf("'", StringComparison.Ordinal) + 1,
            dimString.Length - dimString.IndexOf("'", StringComparison.Ordinal) - 1);
        // A trailing apostrophe with nothing after it, such as "5'", is whole feet.
        if (string.IsNullOrEmpty(inches)) {
          return true;
        }
        if (!GetDecimalInches(inches, out double decimalInches)) {
          return false;
        }
        // "5'6 1/2\"" gives 5 + 6.5/12, about 5.5417 ft.
        decimalFeet += decimalInches / 12;
        return true;
      }
      // With no apostrophe and no plain number, the whole text is read as inches. "6\"" fails the
      // first parse because of the quote, then gives 0.5 ft here.
      decimalFeet = 0;
      if (!GetDecimalInches(dimString, out double decimalInches2)) {
        return false;
      }
      decimalFeet += decimalInches2 / 12;
      return true;
    }

    /// <summary>
    /// Factors count how many of the unit make one base unit, so dividing reaches base units: 609.6
    /// mm / 304.8 = 2 ft.
    /// </summary>
    public static double ConvertToDbUnits(double originalValue, Units originalUnits, UnitClasses unitClass = UnitClasses.None) {
      double conversionFactor = GetConversionFactor(originalUnits);
      return originalValue / conversionFactor; // Units.Defualt = Revit Units = Feet
    }

    /// <summary>
    /// For angles the base unit is degrees (factor 1), so 180 becomes π radians or 200 grads.
    /// </summary>
    public static double ConvertFromDbUnits(double dbValue, Units desiredUnits, UnitClasses unitClass = UnitClasses.None) {
      double conversionFactor = GetConversionFactor(desiredUnits, unitClass);
      return dbValue * conversionFactor; // Units.Defualt = Revit Units = Feet
    }

    /// <summary>
    /// parameterType is compared case-sensitively. Unknown types accept only Units.None. The Area
    /// and Volume tests rely on the enum member names containing "Square" or "Cubic", so renaming
    /// members changes the result.
    /// </summary>
    public static bool AreUnitsValid(string parameterType, Units unit) {
      switch (parameterType) {
      case "Length": {
          return unit == Units.Inches ||
              unit == Units.Feet ||
              unit == Units.Millimeters ||
              unit == Units.Centimeters ||
              unit == Units.Meters ||
              unit == Units.Decimenters;
        }
      case "Area": {
          return unit.ToString().Contains("Square") || //Sq Ft, Sq In, etc
              unit == Units.Acres ||
              unit == Units.Hectacres;
        }
      case "Volume": {
          return unit.ToString().Contains("Cubic") || //Cu Ft, Cu m, Cu mm, etc
              unit == Units.Liters ||
              unit == Units.USGallons;
        }
      case "Angle": {
          return unit == Units.Degrees ||
              unit == Units.Radians ||
              unit == Units.Grads;
        }
      default: {
          return unit == Units.None;
        }
      }

    }

    /// <summary>
    /// Default recurses once using the class's default unit. GetDefaultUnit never returns Default,
    /// so the recursion stops. None, unknown units and Default with class None give an empty
    /// string.
    /// </summary>
    [Localizable(false)]
    public static string GetUnitTag(Units unit, UnitClasses unitClass = UnitClasses.None) {
      switch (unit) {
      default:
        return String.Empty;
      case Units.Default:
        return GetUnitTag(GetDefaultUnit(unitClass));
      case Units.Inches:
        return "\"";
      case Units.Feet:
        return "'";
      case Units.Millimeters:
        return "mm";
      case Units.Centimeters:
        return "cm";
      case Units.Meters:
        return "m";
      case Units.Decimenters:
        return "dm";
      case Units.SquareFeet:
        return "Sq Ft";
      case Units.SquareInches:
        return "Sq In";
      case Units.SquareMeters:
        return "Sq m";
      case Units.SquareCentimeters:
        return "Sq cm";
      case Units.SquareMillimeters:
        return "Sq mm";
      case Units.Acres:
        return "Acres";
      case Units.Hectacres:
        return "Hectacres";
      case Units.CubicYards:
        return "Cu Yd";
      case Units.CubicFeet:
        return "Cu Ft";
      case Units.CubicInches:
        return "Cu In";
      case Units.CubicCentimeters:
        return "Cu cm";
      case Units.CubicMillimeters:
        return "Cu mm";
      case Units.CubicMeters:
        return "Cu m";
      case Units.Liters:
        return "L";
      case Units.USGallons:
        return "Gal";
      case Units.Degrees:
        return "Deg";
      case Units.Radians:
        return "rad";
      case Units.Grads:
        return "grad";
      }
    }
    #endregion

    /// <summary>
    /// Converts a decimal feet value into a string
    /// representation in feet and inches at 1/16 resolution
    /// </summary>
    /// <param name="decimalFeet"></param>
    /// <returns>A string with feet and inches</returns>
    /// <remarks>GetFormattedValue(0.25) Results in '0'-3"'</remarks>
    [Localizable(false)]
    private static string FeetAndInches(double decimalFeet) {
      int wholeFeet;
      string wholeInches;
      bool isNeg = decimalFeet < 0;
      // Nearest whole foot, using Math.Round's default midpoint-to-even rule. A value within 0.001
      // ft of it prints as whole feet with 0 inches.
      int temp = (int)Math.Round(decimalFeet, 0);
      if (Math.Abs(Math.Abs(decimalFeet) - Math.Abs(temp)) < .001) {
        //roundof to foot
        wholeFeet = temp;
        wholeInches = "0";
      }
      else {
        // If rounding went away from zero, step one foot back toward zero so the inch remainder is
        // positive. 2.75 gives temp 3, so feet become 2 and inches 9, printing "2'-9\"". -2.75
        // gives "-2'-9\"".
        if (Math.Abs(decimalFeet) - Math.Abs(temp) < 0) {
          //rounded up
          wholeFeet = isNeg ? temp + 1 : temp - 1;
        }
        else {
          //rounded down
          wholeFeet = temp;
        }
        double decInches = (Math.Abs(decimalFeet) - Math.Abs(wholeFeet)) * 12;
        wholeInches = FractionalInches(decInches);
      }
      // The inches can round up to a full foot. 2.999 ft leaves 11.988 in, which rounds to 16/16
      // and becomes "12", so it carries to "3'-0\"".
      if (wholeInches == "12") {
        wholeFeet += isNeg ? -1 : 1;
        wholeInches = "0";
      }
      // wholeFeet carries its own sign, so the minus is only added when feet are zero: -0.25 gives
      // "-0'-3\"".
      return (isNeg && wholeFeet == 0 && wholeInches != "0" ? "-" : "") + wholeFeet + "'-" + wholeInches + "\"";
    }

    /// <summary>
    /// inches are formated as a whw number, or
    /// whole number followed by a space followed by a fraction
    /// acceptable fractions are 
    /// 1/16 1/4 5/16 3/8 7/16 1/2 9/16 5/8 11/16 3/4 13/16 7/8 and 15/16
    /// </summary>
    /// <param name="decInches"></param>
    /// <returns></returns>
    [Localizable(false)]
    private static string FractionalInches(double decimalInches) {
      string fraction = "";
      // Values within 0.001 in of a whole inch print with no fraction.
      int wholeInches = (int)Math.Round(decimalInches, 0);
      if (Math.Abs(decimalInches - wholeInches) < .001) {
        return wholeInches.ToString();
      }
      // Step back to the floor so the remainder lies between 0 and 1 inch.
      wholeInches = decimalInches - wholeInches < 0 ? wholeInches - 1 : wholeInches;
      // Rounded to the nearest sixteenth: 9.3 in leaves 0.3 × 16 = 4.8, which rounds to 5 and
      // prints "9 5/16". Even counts are printed reduced, so 2 becomes "1/8".
      int sixteenths = (int)Math.Round(Math.Abs(decimalInches - wholeInches) * 16, 0);
      switch (sixteenths) {
      case 1:
        fraction = "1/16";
        break;
      case 2:
        fraction = "1/8";
        break;
      case 3:
        fraction = "3/16";
        break;
      case 4:
        fraction = "1/4";
        break;
      case 5:
        fraction = "5/16";
        break;
      case 6:
        fraction = "3/8";
        break;
      case 7:
        fraction = "7/16";
        break;
      case 8:
        fraction = "1/2";
        break;
      case 9:
        fraction = "9/16";
        break;
      case 10:
        fraction = "5/8";
        break;
      case 11:
        fraction = "11/16";
        break;
      case 12:
        fraction = "3/4";
        break;
      case 13:
        fraction = "13/16";
        break;
      case 14:
        fraction = "7/8";
        break;
      case 15:
        fraction = "15/16";
        break;
      // A remainder close to a full inch rounds to 16/16 and carries into the whole inch.
      case 16:
        fraction = "";
        wholeInches++;
        break;
      // A remainder of less than half a sixteenth rounds to 0 and prints the whole inch only, e.g.
      // 9.02 prints "9".
      default:
        break;
      }
      return fraction == "" ? wholeInches.ToString() : wholeInches + " " + fraction;
    }

    [Localizable(false)]
    private static string Millimeters(double decimalFeet) {
      // Rounded to whole millimetres: 2 ft is 609.6 mm and prints "610mm".
      return (int)Math.Round((decimalFeet * 304.8), 0) + "mm";
    }

    /// <summary>
    /// Calculate a decimal value from a string representing
    /// some distance in inches.  Accepted formats are:
    /// Whole Number
    /// Whole Number followed by a space followed by a fraction
    /// All amounts in inches, the trailing inch symbal is not acceptable
    /// </summary>
    /// <param name="dimString"></param>
    /// <param name="decimalInches"></param>
    /// <returns></returns>
    [Localizable(false)]
    private static bool GetDecimalInches(string dimString, out double decimalInches) {
      // Quotes are stripped wherever they appear, and the text splits at the first space. "6
      // 1/2\"" gives 6 + 0.5 = 6.5. A lone fraction such as "1/2" has no space, so it goes to the
      // final parse, which rejects it.
      string cleanString = dimString.Trim();
      cleanString = cleanString.Replace("\"", "");//strip out the inch symbal
      if (cleanString.Contains(" ")) {//there is both a whole number and some fraction to go along with it
        if (!double.TryParse(cleanString.Substring(0, cleanString.IndexOf(" ", StringComparison.Ordinal)), NumberStyles.Any, CultureInfo.CurrentCulture, out decimalInches)) {
          return false;
        }
        string fraction = cleanString.Substring(cleanString.IndexOf(" ", StringComparison.Ordinal) + 1,
                cleanString.Length - cleanString.IndexOf(" ", StringComparison.Ordinal) - 1);
        if (!ParseFraction(fraction, out double decimalFraction)) {
          return false;
        }
        decimalInches += decimalFraction;
        return true;
      }
      return double.TryParse(cleanString, NumberStyles.Any, CultureInfo.CurrentCulture, out decimalInches);
    }

    private static readonly Regex _impBaseRegex = new Regex(@"^[0-9]+ [0-9]+$");
    /// <summary>
    /// Calculate a decimal value from a string representing
    /// some distance fraction of an inch.  Accepted formats are:
    /// \ followed by a space folowed by another whole number
    /// \ symbal is optional.
    /// </summary>
    /// <param name="fraction"></param>
    /// <param name="decimalInches"></param>
    /// <returns></returns>
    [Localizable(false)]
    private static bool ParseFraction(string fraction, out double decimalInches) {
      // Splits at the first '/': "3/8" gives 0.375.
      string cleanfraction = fraction.Trim();
      decimalInches = -1;//this is just a default value
      if (cleanfraction.Contains("\"")) {
        cleanfraction = cleanfraction.Replace("\"", "");
      }
      if (!cleanfraction.Contains("/")) {
        return false;
      }
      string Numerator = cleanfraction.Substring(0, cleanfraction.IndexOf("/", StringComparison.Ordinal));
      string Denomenator = cleanfraction.Substring(cleanfraction.IndexOf("/", StringComparison.Ordinal) + 1,
          cleanfraction.Length - cleanfraction.IndexOf("/", StringComparison.Ordinal) - 1);
      if (!double.TryParse(Numerator, NumberStyles.Any, CultureInfo.CurrentCulture, out double Numer)) {
        return false;
      }
      if (!double.TryParse(Denomenator, NumberStyles.Any, CultureInfo.CurrentCulture, out double Denom)) {
        return false;
      }
      decimalInches = Numer / Denom;
      return true;
    }

    /// <summary>
    /// The base units are foot, square foot, cubic foot and degree, each with factor 1. None and
    /// any unlisted unit also return 1.0.
    /// </summary>
    private static double GetConversionFactor(Units unit, UnitClasses unitClass = UnitClasses.None) {

      switch (unit) {
      default:
        return 1.0;
      case Units.Default:
        return GetConversionFactor(GetDefaultUnit(unitClass));
      case Units.Inches:
        return 12;
      case Units.Feet:
        return 1.0;
      case Units.Millimeters:
        return 304.8;
      case Units.Centimeters:
        return 30.48;
      case Units.Meters:
        return .3048;
      case Units.Decimenters:
        return 3.048;
      case Units.SquareFeet:
        return 1.0;
      case Units.SquareInches:
        return 144;
      case Units.SquareMeters:
        return .092903;
      case Units.SquareCentimeters:
        return 929.0304;
      case Units.SquareMillimeters:
        return 92903.04;
      case Units.Acres:
        return 2.29568e-05;
      case Units.Hectacres:
        return 9.2903e-06;
      case Units.CubicYards:
        // 1/27, since a cubic yard is 27 cubic feet.
        return 0.037037037;
      case Units.CubicFeet:
        return 1.0;
      case Units.CubicInches:
        return 1728;
      case Units.CubicCentimeters:
        return 28316.8466;
      case Units.CubicMillimeters:
        return 2.83168466e+07;
      case Units.CubicMeters:
        return .0283168;
      case Units.Liters:
        return 28.3168;
      case Units.USGallons:
        return 7.48052;
      case Units.Degrees:
        return 1;
      case Units.Radians:
        return Math.PI / 180;
      case Units.Grads:
        // 400 grads per full turn against 360 degrees, so 90 degrees is 100 grads.
        return 400.0 / 360;
      }
    }
  }
}
