namespace DORRENO.Revit.ModelChecker.MCCommon.Wizard
{
    /// <summary>
    /// Stores arguments used in the element and view naming page
    /// </summary>
    public class NamingArgs
    {
        /// <summary>
        /// If true, the <see cref="PageName"/> is processing a number-based naming parameter selection, otherwise it is text-based
        /// </summary>
        public bool IsNumber { get; set; }
        /// <summary>
        /// The current naming object type
        /// </summary>
        public PageName.NamingObjectTypes ObjectType { get; set; }
        /// <summary>
        /// The wizard phasing option being used
        /// </summary>
        public WizardVM.PhaseOptions PhaseOption { get; set; }
        /// <summary>
        /// The wizard phasing status option being used
        /// </summary>
        public WizardVM.PhaseStatusOptions PhaseStatusOption { get; set; }
    }
}
