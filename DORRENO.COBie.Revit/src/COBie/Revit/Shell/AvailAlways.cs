using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace DORRENO.COBie.Revit.Shell
{
    /// <summary>
    /// Always available, also without a document (Help, About, family setup).
    /// </summary>
    public class AvailAlways : IExternalCommandAvailability
    {
        /// <summary>
        /// Help, About and family setup take this, so they stay enabled with no document open; the
        /// arguments are not read.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }
}
