using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace DORRENO.Revit.ModelChecker.MCCommands.Availability
{
    /// <summary>
    /// Always available: help and about need no model.
    /// </summary>
    public class AvailAbout : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // Returns true in every state, even with no document open; AvailConfigurator inherits
            // this.
            return true;
        }
    }
}
