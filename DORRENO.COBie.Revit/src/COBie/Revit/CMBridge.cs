using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIT.GraphicElements;
using JetBrains.Annotations;
using DORRENO.COBie.Core;
using DORRENO.COBie.Core.Localization;

namespace DORRENO.COBie.Revit
{
    /// <summary>
    /// The link with the Classification Manager add-in, both ways by reflection: COBie asks it for a contact classification,
    /// and it asks COBie (COBieApp.dll, this type) for the parameter a COBie root parameter is mapped to.
    /// </summary>
    public static class CMBridge
    {
        /// <summary>
        /// The file name is compared to the file part of each loaded assembly's location, so the
        /// add-in is found only when it is already loaded, from whatever folder.
        /// </summary>
        private const string CmFileName = "DORRENO.Revit.ClassificationManager.dll";
        private const string CmBridgeType = "DORRENO.Revit.ClassificationManager.COBieBridge";

        /// <summary>
        /// Only a found method is cached. While it is null, every call searches the loaded
        /// assemblies again, so an add-in that loads later is still picked up.
        /// </summary>
        private static MethodInfo _getContactClassification;

        /// <summary>
        /// True when the loaded Classification Manager offers COBieBridge.GetContactClassification.
        /// </summary>
        public static bool HasClassificationManagerConnection => GetClassificationMethod() != null;

        /// <summary>
        /// Why there is no connection, or empty when there is one.
        /// </summary>
        public static string ConnectionFeedback
        {
            get
            {
                if (GetClassificationMethod() != null)
                {
                    return string.Empty;
                }

                // An assembly that is present but lacks the bridge method is reported as an
                // unsupported version, not as missing.
                return FindClassificationManager() == null
                    ? CobieResources.Warning_ClassificationManagerNotInstalled
                    : CobieResources.Warning_ClassificationManager_VersionUnsupported;
            }
        }

        /// <summary>
        /// Lets the user choose a classification in the Classification Manager; "key : description", or empty.
        /// </summary>
        public static string GetContactClassification(UIApplication app)
        {
            MethodInfo method = GetClassificationMethod();
            if (method == null)
            {
                AutodeskMessagebox.Show(CobieResources.Application_Title_Short, CobieResources.Warning_ClassificationManager_ConnectionFailed, ConnectionFeedback,
                    AutodeskMessagebox.AutodeskMessageboxImages.Warning);
                return string.Empty;
            }

            try
            {
                // A non-string or null return becomes empty, so callers always get a string.
                return method.Invoke(null, new object[] { app }) as string ?? string.Empty;
            }
            catch (Exception e)
            {
                SharedData.Log.AddLine($"Exception calling the Classification Manager: {e}", true);
                // Invoke wraps the target's exception in a TargetInvocationException, so the inner
                // message is the one worth showing.
                AutodeskMessagebox.Show(CobieResources.Application_Title_Short, CobieResources.Warning_ClassificationManager_ConnectionMethodFailed,
                    (e.InnerException ?? e).Message, AutodeskMessagebox.AutodeskMessageboxImages.Warning);
                return string.Empty;
            }
        }

        /// <summary>
        /// Called by the Classification Manager (COBieBridge.GetCobieParameterName): the Revit parameter that the document's
        /// parameter map gives for a COBie root parameter such as "COBie.Type.Category"; empty when there is no single one.
        /// </summary>
        [PublicAPI]
        public static string GetParameterName(string rootParameterName, Document doc, string errorText)
        {
            try
            {
                // The document must be set first because the map lookup reads SharedRevit.MyXS.
                SharedRevit.SetXsDocument(doc);
                ParameterMap map = SharedRevit.GetParameterMap(doc, SharedRevit.MyXS);
                ParameterMapping mapping = map.Mappings.FirstOrDefault(x => x.RootParameterName == rootParameterName);
                // Zero means no mapping or no parameter field. More than one cannot be reduced to
                // a single name. Both cases log and return empty.
                int count = mapping?.Fields.Count(x => x.IsParameter) ?? 0;
                if (count == 1)
                {
                    return map.GetSingleParamName(rootParameterName);
                }

                SharedData.Log.AddLine(rootParameterName + ": " + (count == 0
                    ? CobieResources.Warning_ClassificationManager_MappingNotFound
                    : CobieResources.Warning_ClassificationManager_MultiMapping), true);
            }
            catch (Exception e)
            {
                // Nothing is thrown back, because the caller reaches this method by reflection
                // from the other add-in.
                SharedData.Log.AddLine($"Exception getting the parameter for {rootParameterName}: {e}", true);
            }

            return string.Empty;
        }

        private static MethodInfo GetClassificationMethod()
        {
            if (_getContactClassification == null)
            {
                _getContactClassification = FindClassificationManager()?.GetType(CmBridgeType)?.GetMethod("GetContactClassification", new[] { typeof(UIApplication) });
            }

            return _getContactClassification;
        }

        private static Assembly FindClassificationManager()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    if (Path.GetFileName(assembly.Location) == CmFileName)
                    {
                        return assembly;
                    }
                }
                catch
                {
                    // dynamic assemblies have no location
                }
            }

            return null;
        }
    }
}
