using Autodesk.Revit.DB;

namespace DORRENO.COBie.Revit.Zone_Manager
{
    /// <summary>
    /// Swallows the warnings (overlapping floors) raised while the temporary preview floors are created.
    /// </summary>
    public class FloorsFailureProcessor : IFailuresPreprocessor
    {
        /// <summary>
        /// Only warnings are removed here; errors are left for Revit's normal handling.
        /// </summary>
        public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
        {
            failuresAccessor.DeleteAllWarnings();
            // Continue lets the commit proceed once the warnings are gone.
            return FailureProcessingResult.Continue;
        }
    }
}
