using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

namespace DORRENO.Revit.ModelChecker.MCCommon
{
    /// <summary>
    /// Handed to the SaveConfiguration event of Wnd_Configure: the configuration to store, and whether the window must stay open.
    /// </summary>
    public class SaveConfigurationArguments
    {
        /// <summary>
        /// The handler may replace nothing here. It reports a failed save only through
        /// CancelWindowClose.
        /// </summary>
        public ConfigurationVM Configuration { get; set; }

        /// <summary>Set by the handler when the save failed and the window must stay open</summary>
        public bool CancelWindowClose { get; set; }
    }
}
