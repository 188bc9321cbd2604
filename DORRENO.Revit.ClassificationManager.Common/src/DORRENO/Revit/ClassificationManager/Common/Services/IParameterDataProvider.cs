using System.Collections.Generic;
using DORRENO.Revit.ClassificationManager.Common.DataModel;
using DORRENO.Revit.ClassificationManager.Common.Enums;

namespace DORRENO.Revit.ClassificationManager.Common.Services
{
    /// <summary>
    ///     Reads the shared parameters a classification workbook defines and the ones its systems write.
    /// </summary>
    public interface IParameterDataProvider
    {
        /// <summary>
        /// Returns the groups of the parameters listed on the workbook's "Parameters" sheet. The
        /// file is closed before returning, even on error.
        /// </summary>
        IEnumerable<SharedParameterGroupData> GetParameters(ClassificationDatabase db);

        /// <summary>
        /// Maps each system function to the column names its sheets need. A name is listed once per
        /// function.
        /// </summary>
        Dictionary<SystemFunctions, List<string>> GetParametersRequiredBySystems(ClassificationDatabase db);
    }
}
