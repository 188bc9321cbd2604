using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIT.GraphicElements;
using DORRENO.COBie.Core.Localization;
using DORRENO.COBie.Core.Modify;

namespace DORRENO.COBie.Revit.Shell
{
    /// <summary>
    /// Chooses in Dlg_Select which elements are exported to COBie: the COBie parameter of the instances and COBie.Type of the types.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdSelect : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document revDoc = commandData.Application.ActiveUIDocument.Document;
            if (!SharedRevit.ValidateDocument(revDoc))
            {
                return Result.Failed;
            }

            SharedRevit.SetXsDocument(revDoc);
            SharedRevit.ParamMap = SharedRevit.GetParameterMap(revDoc, SharedRevit.MyXS);
            IdentifyVM vm = SharedRevit.GetIdentifyVM(revDoc, new List<string> { "COBie" });
            Dlg_Select dlg = new Dlg_Select(vm);
            new WindowInteropHelper(dlg).Owner = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            if (dlg.ShowDialog() != true)
            {
                return Result.Cancelled;
            }

            SetCobieParameters(revDoc, vm);
            return Result.Succeeded;
        }

        /// <summary>
        /// Sets the COBie parameter of every instance and COBie.Type of every type to its check in one transaction;
        /// grouped elements are ungrouped or skipped as the view model says.
        /// </summary>
        internal static void SetCobieParameters(Document revDoc, IdentifyVM vm)
        {
            // Keyed by message title, so each kind of problem is shown once however many elements
            // hit it.
            Dictionary<string, string> warnings = new Dictionary<string, string>();
            using (Transaction trans = new Transaction(revDoc, CobieResources.TransactionName_SetParameters))
            {
                trans.Start();
                foreach (TypeData td in vm.Categories.SelectMany(x => x.Types))
                {
                    // A type entry can have no type element. Its instances are still set.
                    if (td.ElemID != ElementId.InvalidElementId.IntegerValue)
                    {
                        SetCobieParameter(revDoc.GetElement(new ElementId(td.ElemID)), "COBie.Type", td.IsChecked, vm.Ungroup, warnings);
                    }

                    foreach (InstanceData inst in td.Instances)
                    {
                        SetCobieParameter(revDoc.GetElement(new ElementId(inst.ElemID)), "COBie", inst.IsChecked, vm.Ungroup, warnings);
                    }
                }

                // Committed before any warning is shown, so every value that could be set is kept
                // even when other elements failed.
                trans.Commit();
            }

            foreach (KeyValuePair<string, string> warning in warnings)
            {
                AutodeskMessagebox.Show(CobieResources.Application_Title_Short, warning.Key, warning.Value, AutodeskMessagebox.AutodeskMessageboxImages.Warning);
            }
        }

        /// <summary>
        /// Writes 1 or 0 to the mapped parameter. A missing or non-integer parameter only records a
        /// warning.
        /// </summary>
        private static void SetCobieParameter(Element e, string rootParameterName, bool isChecked, bool ungroup, Dictionary<string, string> warnings)
        {
            // Grouped elements are skipped unless Ungroup is set. Ungrouping frees every member of
            // that group, so later members of it take the plain path.
            if (e.GroupId.IntegerValue != ElementId.InvalidElementId.IntegerValue)
            {
                if (!ungroup)
                {
                    return;
                }

                (e.Document.GetElement(e.GroupId) as Group)?.UngroupMembers();
            }

            // The parameter name comes from the map, so a mapping pointed at another parameter is
            // followed.
            Parameter p = e.LookupParameter(SharedRevit.ParamMap.GetSingleParamName(rootParameterName));
            // Types are tested first so a missing COBie.Type gets its own message instead of the
            // generic one.
            if (p == null && e is ElementType)
            {
                warnings[CobieResources.Warning_Select_TypeMissingMainText] = CobieResources.Warning_Select_TypeMissing;
            }
            else if (p == null)
            {
                warnings[CobieResources.Warning_Select_ParameterNotFoundMainText] = CobieResources.Warning_Select_ParameterNotFound;
            }
            else if (p.StorageType != StorageType.Integer)
            {
                warnings[CobieResources.Warning_Select_StorageTypeMainText] = CobieResources.Warning_Select_StorageType;
            }
            else
            {
                p.Set(isChecked ? 1 : 0);
            }
        }
    }
}
