/*
 * Declares how shared parameters reach a Revit document. Parameter groups are written to a
 * temporary shared-parameter file. The file is compared with the document to find, per system
 * function, the definitions still missing. Those definitions are then bound.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using JetBrains.Annotations;
using DORRENO.Revit.ClassificationManager.Common;
using DORRENO.Revit.ClassificationManager.Common.DataModel;
using DORRENO.Revit.ClassificationManager.Common.Enums;
using DORRENO.Revit.Common.XSMgr;

namespace DORRENO.Revit.ClassificationManager.Services
{
    public interface ISharedParameterInterface
    {
        [NotNull]
        DefinitionFile CreateTempSharedParametersFile(
            [NotNull] IEnumerable<SharedParameterGroupData> parameterGroups,
            [NotNull] Autodesk.Revit.ApplicationServices.Application revitApp);

        /// <summary>
        /// Both lists are out parameters, so every normal return assigns them; NotNull tells
        /// callers they are never null.
        /// </summary>
        void BindSharedParameters(
            [NotNull] Document doc,
            [NotNull] Dictionary<SystemFunctions, List<ExternalDefinition>> bindings,
            [NotNull] IEnumerable<string> forceInstance,
            [NotNull] out List<string> bindFailures,
            [NotNull] out List<string> unsupportedTypes);

        [NotNull]
        Dictionary<SystemFunctions, List<ExternalDefinition>>
            GetParametersRequiredToAdd(
            [NotNull] Document doc,
            [NotNull] DefinitionFile definitionFile,
            [NotNull] Dictionary<SystemFunctions, List<string>> requiredParameters);
    }
}
