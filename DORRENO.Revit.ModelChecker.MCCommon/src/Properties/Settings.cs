namespace DORRENO.Revit.ModelChecker.MCCommon.Properties
{
    /// <summary>
    /// The user settings of the Model Checker.
    /// </summary>
    internal sealed class Settings
    {
        /// <summary>
        /// The one instance that SharedData.UseMetric reads.
        /// </summary>
        public static Settings Default { get; } = new Settings();

        /// <summary>Lengths are entered and shown in metric units (imperial by default)</summary>
        public bool UseMetric { get; set; }
    }
}
