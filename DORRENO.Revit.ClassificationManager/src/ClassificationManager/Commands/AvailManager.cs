/*
 * Makes its command available whenever Revit has an active UI document, whatever categories are
 * selected.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace DORRENO.Revit.ClassificationManager.Commands
{
    public class AvailManager : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return applicationData.ActiveUIDocument != null;
        }
    }
}
