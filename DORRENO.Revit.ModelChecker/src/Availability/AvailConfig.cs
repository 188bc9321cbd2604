using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace DORRENO.Revit.ModelChecker.MCCommands.Availability
{
    /// <summary>
    /// Available with a model open: the active model is configured, checked and reported.
    /// </summary>
    public class AvailConfig : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // A null ActiveUIDocument means no model is open; AvailRun and AvailView inherit this
            // same test.
            return applicationData.ActiveUIDocument != null;
        }
    }
}
