namespace DORRENO.Revit.ClassificationManager.Common
{
    /// <summary>
    ///     A tab of the manager that is not a group of systems.
    /// </summary>
    public abstract class GenericTab
    {
        public abstract string Title { get; }

        /// <summary>
        /// Always true. ManagerVM.SetTabEnable therefore keeps a generic tab selected instead of
        /// moving the selection elsewhere.
        /// </summary>
        public bool IsEnabled => true;
    }
}
