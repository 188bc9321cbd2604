/*
 * Holds static Revit helpers shared across the add-in: a cached extensible-storage manager, the
 * parameter types the binder accepts, element display names, and decoding of the stored Excel path
 * value. UpdateManager syncs the manager window with the current selection: it strips groups,
 * stacked walls, views and links, warns about them once, notes whether spatial elements or other
 * elements are selected, and enables tabs to match. The static fields carry state between calls,
 * so the warning appears only once while the class is loaded and the previous selection decides
 * whether a refresh is needed.
 */
using res = DORRENO.Revit.ClassificationManager.Common.Localization.CMResources;
using BIT.GraphicElements;
using DORRENO.Revit.Common.XSMgr;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DORRENO.Revit.ClassificationManager.Common;
using DORRENO.Revit.ClassificationManager.Common.Enums;
using DORRENO.Revit.ClassificationManager.Common.Localization;
using DORRENO.Revit.ClassificationManager.Services;

namespace DORRENO.Revit.ClassificationManager
{
    public static class SharedRevit
    {
        /// <summary>
        /// A single cached manager, tied to the document it was built for.
        /// </summary>
        private static XSManager _xs;
        /// <summary>
        /// Set after the first invalid-selection warning and never cleared here, so later invalid
        /// selections are filtered silently.
        /// </summary>
        private static bool _selectionWarningGiven;
        /// <summary>
        /// Filtered selection from the previous UpdateManager call; null until the first call.
        /// </summary>
        private static List<ElementId> _selectionIds;

        /// <summary>
        /// Only these types are bound by BindSharedParameters; any other type is reported as
        /// unsupported.
        /// </summary>
        public static List<ParameterType> SupportedParameterTypes { get; } = new List<ParameterType>
        {
            ParameterType.Text, ParameterType.Integer, ParameterType.Number, ParameterType.URL, ParameterType.YesNo
        };

        /// <summary>
        /// Rebuilds the cache when it is empty, when its document is no longer valid, or when a
        /// different document is passed; repeated calls for one document share an instance. Only
        /// one document is cached, so switching back and forth between two documents rebuilds it on
        /// each switch.
        /// </summary>
        public static XSManager GetXSManager(this Document doc)
        {
            if (_xs == null || !_xs.RevitDoc.IsValidObject || !_xs.RevitDoc.Equals(doc))
            {
                var valueNames = new Dictionary<string, string>
                {
                    { SharedItems.FnExcelPath, "The Excel file used to get classification system data" },
                };
                _xs = new XSManager(doc, "5609f23c-90ce-4542-afe6-e1316277b752", "ADSK", "ClassificationManager_XS", "Extensible storage for Classification Manager", valueNames, res.TransactionName_AddExtensible);
            }

            return _xs;
        }

        /// <summary>
        /// Same construction as GetXSManager, but unconditional: the cached instance is replaced
        /// even for the same document.
        /// </summary>
        public static XSManager ForceXSManagerRecreate(Document doc)
        {
            var valueNames = new Dictionary<string, string>
                {
                    { SharedItems.FnExcelPath, "The Excel file used to get classification system data" },
                };
            _xs = new XSManager(doc, "5609f23c-90ce-4542-afe6-e1316277b752", "ADSK", "ClassificationManager_XS", "Extensible storage for Classification Manager", valueNames, res.TransactionName_AddExtensible);
            return _xs;
        }

        /// <summary>
        /// Gets a string of the form "<Category> : <Family> : <Element>", excluding the category and/or family if they are unavailable.
        /// </summary>
        /// <param name="e">The element to get the display name for.</param>
        /// <returns>The display name for the element.</returns>
        public static string GetElementDisplayName(Element e)
        {
            string retVal = string.Empty;

            if (e.Category != null)
            {
                retVal += e.Category.Name + " : ";
            }

            // For example, a family instance named "Single" of family "Door" in category Doors
            // gives "Doors : Door : Single"; an element without a category drops the first part.
            if (e is FamilySymbol typeName)
            {
                retVal += typeName.Family.Name + " : " + e.Name;
            }
            else if (e is FamilyInstance instance)
            {
                retVal += instance.Symbol.Family.Name + " : " + e.Name;
            }
            else
            {
                retVal += e.Name;
            }

            return retVal;
        }

        /// <summary>
        /// The stored value may be "path|template"; only the text before the first bar is returned,
        /// so "data.xlsx|COBieUK2012" yields "data.xlsx", and a value without a bar comes back
        /// whole.
        /// </summary>
        public static string GetExcelPath(this XSManager xs)
        {
            var part = xs.GetFieldData(SharedItems.FnExcelPath, true, res.TransactionName_SetExtensible);
            if (part.Contains("|"))
            {
                return part.Split('|')[0];
            }
            return part;
        }

        public static TemplateTypes GetTemplateType(XSManager xs)
        {
            var part = xs.GetFieldData(SharedItems.FnExcelPath, true, "Set Extensible Storage");
            // The segment after the first bar is parsed only if it exactly names a TemplateTypes
            // member, since Enum.IsDefined is case-sensitive; a missing bar or unknown name falls
            // back to COBieUK2012, so "data.xlsx|Foo" gives COBieUK2012.
            return part.Contains("|") && Enum.IsDefined(typeof(TemplateTypes), part.Split('|')[1])
                ? (TemplateTypes)Enum.Parse(typeof(TemplateTypes), part.Split('|')[1])
                : TemplateTypes.COBieUK2012;
        }

        public static void UpdateManager(Document doc)
        {
            // Nothing happens unless a manager exists for this document's path and a manager
            // window is open.
            var manager = SharedItems.GetManager(doc.PathName);
            if (manager == null || SharedItems.ActiveManagerWindow == null)
            {
                return;
            }

            manager.IsProjectDocument = !doc.IsFamilyDocument;

            // In projects CheckInvalidTypes replaces this list, so only allowed ids reach the loop
            // below; family documents skip that filtering.
            var uidoc = new UIDocument(doc);
            List<ElementId> newSelectionIds = uidoc.Selection.GetElementIds().ToList();

            //Invalid types checks
            if (!doc.IsFamilyDocument && CheckInvalidTypes(ref newSelectionIds, doc))
            {
                // The message lists all four excluded kinds, not only those actually selected.
                if (!_selectionWarningGiven)
                {
                    var dets = new List<string>
                    {
                        res.Label_InvalidTypes_Group,
                        res.Label_InvalidTypes_StackedWall,
                        res.Label_InvalidTypes_Views,
                        res.Label_InvalidTypes_Link
                    };

                    var message = string.Format(res.Label_InvalidTypes, string.Join("\r\n", dets));
                    AutodeskMessagebox.Show(res.Application_Title_Short, res.Warning_SelectionSkip, message,
                        AutodeskMessagebox.AutodeskMessageboxImages.Warning);

                    _selectionWarningGiven = true;
                }
            }

            //Selection
            var selectionRefreshRequired = (_selectionIds == null || _selectionIds.Any(x => !newSelectionIds.Contains(x)) || newSelectionIds.Any(x => !_selectionIds.Contains(x)));

            // The refresh flag compares the filtered selection with the previous one as sets,
            // ignoring order; the first call always counts as changed.
            _selectionIds = newSelectionIds;
            bool elementsSelected = false;
            bool spacesZonesSelected = false;
            var selectedCategoryNames = new List<string>();
            // Any spatial element or zone sets spacesZonesSelected and any other element sets
            // elementsSelected; a mixed selection sets both, an empty one neither.
            foreach (var ci in _selectionIds)
            {
                var element = doc.GetElement(ci);
                if (!selectedCategoryNames.Contains(element.Category.Name))
                {
                    selectedCategoryNames.Add(element.Category.Name);
                }

                if (element is SpatialElement || element is Autodesk.Revit.DB.Mechanical.Zone)
                {
                    spacesZonesSelected = true;
                }
                else
                {
                    elementsSelected = true;
                }
            }

            manager.SetTabEnable(spacesZonesSelected, elementsSelected, COBieBridge.IsCobieInstalled(), doc.IsFamilyDocument, false, selectionRefreshRequired);

            // The category filter is preset only when the whole selection shares one category and
            // the selection changed. For example, selecting three doors sets every filterable
            // system offering "Doors" to that category, while reselecting the same doors keeps the
            // user's choice.
            if (selectedCategoryNames.Count == 1 && selectionRefreshRequired)
            {
                manager.SystemGroups.SelectMany(x => x.ClassificationSystems).Where(x => x.ShowCategoryFilter)
                    .ToList().ForEach(x =>
                    {
                        if (x.CategoryOptions.Contains(selectedCategoryNames[0]))
                        {
                            x.CategoryFilter = selectedCategoryNames[0];
                        }
                    });
            }

            // The window is pointed at this document's manager, so it shows whichever document was
            // updated last.
            SharedItems.ActiveManagerWindow.DataContext = manager;
        }

        #region Utilities

        /// <summary>
        /// Check to see if the incoming selection contains any invalid types and if so remove them from the result
        /// </summary>
        /// <param name="selectionIds">Passed by reference</param>
        /// <param name="doc">The Revit Document</param>
        /// <returns>True if there are any removed ids</returns>
        private static bool CheckInvalidTypes(ref List<ElementId> selectionIds, Document doc)
        {
            //Groups and elements that belong to a group
            var groups = selectionIds.Where
            (
                x =>
                {
                    // Groups, group types and any member of a group are removed, so a wall inside
                    // a group is dropped even though it is a wall.
                    var d = doc.GetElement(x);
                    return d != null && (d is Group || d is GroupType || d.GroupId != ElementId.InvalidElementId);
                }
            ).ToList();

            //Stacked walls do not prompt in selection
            var stackedWalls = selectionIds.Where
            (
                x =>
                    doc.GetElement(x) is Wall val &&
                    val.WallType.Kind ==
                    WallKind.Stacked
            ).ToList();

            //Objects that are views do not prompt in selection
            var views = selectionIds.Where(x => doc.GetElement(x) is View).ToList();

            // Link instances and link types are removed as well.
            var links = selectionIds.Where
            (
                x =>
                {
                    var d = doc.GetElement(x);
                    return d != null && (d is RevitLinkInstance || d is RevitLinkType);
                }
            ).ToList();

            // Except also removes duplicate ids; the return value tells the caller whether
            // anything was filtered out.
            selectionIds = selectionIds.Except(views).Except(links).Except(groups).Except(stackedWalls).ToList();

            return groups.Any() || stackedWalls.Any() || views.Any() || links.Any();
        }

        #endregion
    }
}
