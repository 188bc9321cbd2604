using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace DORRENO.COBie.Revit.Shell
{
    /// <summary>
    /// Available when a project (not a family) is open.
    /// </summary>
    public class AvailProjectOnly : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // A null ActiveUIDocument means no document is open. Family documents are refused as
            // well, since these commands work on a project.
            return applicationData.ActiveUIDocument != null && !applicationData.ActiveUIDocument.Document.IsFamilyDocument;
        }
    }
}
