using System.ComponentModel;

namespace DORRENO.Revit.ClassificationManager.Common
{
    /// <summary>
    ///     The tab of the options that apply to every system (apply to all, blank only, COBie).
    /// </summary>
    public class GenericTabOptions : GenericTab
    {
        /// <summary>
        /// The title is a fixed English string and is marked so that localisation checks skip it.
        /// </summary>
        [Localizable(false)]
        public override string Title => "Options";
    }
}
