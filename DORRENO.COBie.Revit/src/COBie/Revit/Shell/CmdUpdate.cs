/*
 * Runs a Revit command that fills COBie parameters in the open model from values Revit already
 * holds, such as level elevations, space areas, type manufacturer and model data, element ids and
 * the chosen contact's email. Execute checks the document, loads the extensible-storage settings
 * and parameter map into SharedRevit, and enables only the fields whose mapping resolves to
 * exactly one parameter. It then shows Dlg_Update. UpdateParameters walks the chosen fields inside
 * one transaction, uses GetElements to collect the target elements and SetElemParam to write each
 * value. Category and parameter problems are gathered into two lists, shown afterwards in error
 * dialogs. The static _revDoc is shared by all helpers, so it has to be set before any of them
 * run.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using BIT.GraphicElements;
using DORRENO.COBie.Core;
using DORRENO.COBie.Core.Contacts;
using static DORRENO.COBie.Core.Enums;
using DORRENO.COBie.Core.Localization;
using DORRENO.COBie.Core.Modify;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace DORRENO.COBie.Revit.Shell
{
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for this command; UpdateParameters
    /// starts and commits its own, and every model change, including ungrouping, happens inside it.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdUpdate : IExternalCommand
    {
        /// <summary>
        /// Document shared by the static helpers and the contact event handlers; Execute and
        /// UpdateParameters both set it before anything reads it.
        /// </summary>
        private static Document _revDoc;

        #region IExternalCommand Interface

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Stops before any settings are loaded when SharedRevit rejects the active document.
            if (!SharedRevit.ValidateDocument(commandData.Application.ActiveUIDocument.Document))
            {
                return Result.Failed;
            }

            _revDoc = commandData.Application.ActiveUIDocument.Document;
            // Binds the extensible-storage reader to this document; MyXS stays null when that
            // fails, and every later settings call depends on it.
            SharedRevit.SetXsDocument(_revDoc);
            if (SharedRevit.MyXS == null)
            {
                AutodeskMessagebox.Show(CobieResources.Application_Title_Short,
                                        CobieResources.Warning_FailedTitle,
                                        CobieResources.Warning_ExtensibleStorageFailed,
                                        AutodeskMessagebox.AutodeskMessageboxImages.Warning,
                                        null,
                                        AutodeskMessagebox.AutodeskMessageboxResults.No,
                                        AutodeskMessagebox.AutodeskMessageboxResults.No);
                return Result.Failed;
            }

            // Loaded once per run and stored on SharedRevit, so the helpers below all read the
            // same mapping.
            SharedRevit.ParamMap = SharedRevit.GetParameterMap(_revDoc, SharedRevit.MyXS);

            #region Project Info for logging
            // The project folder is only used for logging, so a failure to work it out is written
            // to the log and does not stop the command.
            try
            {
                DORRENO.COBie.Core.SharedData.ProjectPath = System.IO.Path.GetDirectoryName(_revDoc.PathName);
            }
            catch (Exception ex)
            {
                DORRENO.COBie.Core.SharedData.Log.AddLine($"Exception setting shared project path: {ex}", true);
            }
            #endregion

            // The FieldsVM flag is true only when the settings use the Mapped ID style.
            bool UseDecimalForTimeType = SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap).IDType == IDStyle.Mapped;
            // True for every system category option except LeaveBlank; the same option is checked
            // again when the System Category field is written.
            bool doNotExportSystems = SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap).SystemCategoryOption != SystemCategoryOptions.LeaveBlank;
            FieldsVM vm = new FieldsVM(SharedRevit.MyXS.GetContactVM(SharedRevit.ParamMap).Contacts, UseDecimalForTimeType, doNotExportSystems);
            // Fires when the dialog asks for the contact editor; the handler supplies a contact
            // view model wired to save and classify through Revit.
            vm.GetContactDialog += Vm_GetContactDialog;
            // Each field is first reset to its default. It stays usable only if its root parameter
            // has a mapping with exactly one parameter field, and its second root, when mapped,
            // also has exactly one. For example, a root mapped to two parameters gets IsEnabled
            // false and SetNone true, so it can't be chosen. A second root with no mapping at all
            // does not block the field.
            foreach (FieldData fd in vm.AllFields)
            {
                fd.SetToDefault();
                ParameterMapping map = SharedRevit.ParamMap.Mappings.FirstOrDefault(x => x.RootParameterName == fd.RootParameterName);
                ParameterMapping secmap = SharedRevit.ParamMap.Mappings.FirstOrDefault(x => x.RootParameterName == fd.SecondRootParameter);
                fd.IsEnabled = map != null && map.Fields.Count(x => x.IsParameter) == 1 && (secmap == null || secmap.Fields.Count(x => x.IsParameter) == 1);
                if (!fd.IsEnabled)
                {
                    fd.SetNone = true;
                }
            }
            
            Dlg_Update dlg = new Dlg_Update(vm);
            // Anything but an explicit true (Cancel or closing the window) ends the command as
            // cancelled, and the model is not touched.
            if (dlg.ShowDialog() != true)
            {
                return Result.Cancelled;
            }

            Dlg_Progress progressDialog = new Dlg_Progress();
            var wndHelper = new WindowInteropHelper(progressDialog);
            // Gives the modeless progress window the main window of the current process as its
            // owner, so it stays in front of Revit while the update runs.
            wndHelper.Owner = Process.GetCurrentProcess().MainWindowHandle;
            progressDialog.Show();
            // Runs synchronously on this thread; the progress callback receives a percentage and a
            // step caption for each field.
            UpdateParameters(_revDoc, vm, progressDialog.UpdateProgress, out List<string> catErrors, out List<string> paramErrors);
            progressDialog.Close();

            #region Display Errors
            // Category errors (missing mappings, multiple mappings, parameters absent from a
            // category) and parameter errors (wrong storage or a failed Set) are shown in separate
            // dialogs, one after the other.
            if (catErrors.Count > 0)
            {
                ErrorDialogVM errVM = new ErrorDialogVM()
                {
                    Description = CobieResources.Warning_Update_CategoryErrors
                };
                foreach (var err in catErrors)
                {
                    errVM.Errors.Add(err);
                }
                Dlg_ErrorList dlg_ErrList = new Dlg_ErrorList(errVM);
                dlg_ErrList.ShowDialog();
            }

            if (paramErrors.Count > 0)
            {
                ErrorDialogVM errVM = new ErrorDialogVM()
                {
                    Description = CobieResources.Warning_Update_ParametersSetFailed
                };
                foreach (var err in paramErrors)
                {
                    errVM.Errors.Add(err);
                }
                Dlg_ErrorList dlg_ErrList = new Dlg_ErrorList(errVM);
                dlg_ErrList.ShowDialog();
            }
            #endregion

            // Reported as succeeded even when errors were listed, because the transaction was
            // committed.
            return Result.Succeeded;
        }

        /// <summary>
        /// Writes the values of the fields chosen in Dlg_Update to the model, in one transaction, and gives back the category and parameter errors met.
        /// </summary>
        internal static void UpdateParameters(Document doc, FieldsVM vm, Action<double, string> progress, out List<string> catErrors, out List<string> paramErrors)
        {
            // Sets the shared document because GetElements and the Facility cases read _revDoc,
            // not the doc argument, and UpdateParameters can be called without Execute.
            _revDoc = doc;
            using (Transaction trans = new Transaction(_revDoc, CobieResources.TransactionName_UpdateParameterValues))
            {
                double stepValue = 0;
                progress(stepValue, CobieResources.ProgressSteps_Initializing);

                
                // Fields set to None are dropped. Their count drives the progress step, and each
                // remaining field is handled once.
                List<FieldData> activeFields = vm.AllFields.Where(x => x.FieldSetting != FieldSettings.None).ToList();

                // Calculate incrementally based on type of fields to set
                double stepIncrement = 100d / activeFields.Count;

                // All writes and any ungrouping done by GetElements happen between Start and
                // Commit. An exception thrown from inside the loop, such as the one GetElements
                // raises for unmapped categories, leaves it without ever reaching Commit.
                trans.Start();
                paramErrors = new List<string>();
                catErrors = new List<string>();
                // Progress is reported before each field is processed. With four active fields the
                // increment is 25, so the values sent are 0, 25, 50 and 75. With no active fields
                // the loop body never runs, so the increment is never used.
                foreach (FieldData fd in activeFields)
                {
                    progress(
                        stepValue,
                        string.Format(CobieResources.ProgressSteps_SettingField, fd.SheetName, fd.FieldName));
                    switch (fd.SheetType)
                    {
                        #region Component

                        // Fields on the All sheet are written twice: once to instances under the
                        // plain root name and once to element types under the matching Type root
                        // name.
                        case CobieSheets.All:
                            switch (fd.FieldType)
                            {
                                case ColumnTypes.CreatedBy:
                                    // Passing the root name makes GetElements return only
                                    // instances whose parameter is empty when the field is set to
                                    // Blank.
                                    foreach (var elem in GetElements(fd, Heirarchy.Instance, vm.COBieElementsOnly, vm.Ungroup, "COBie.CreatedBy"))
                                    {
                                        SetElemParam(elem, fd, "COBie.CreatedBy", vm.SelectedContact.EmailText, ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                    }
                                    // No blank parameter name is given, so all matching types come
                                    // back. The Blank test is then made only inside SetElemParam,
                                    // against the mapped type parameter.
                                    foreach (var typeElem in GetElements(fd, Heirarchy.Type, vm.COBieElementsOnly, vm.Ungroup))
                                    {
                                        SetElemParam(typeElem, fd, "COBie.Type.CreatedBy", vm.SelectedContact.EmailText, ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                    }
                                    break;
                                case ColumnTypes.CreatedOn:
                                    foreach (var elem in GetElements(fd, Heirarchy.Instance, vm.COBieElementsOnly, vm.Ungroup, "COBie.CreatedOn"))
                                    {
                                        // The timestamp is taken again for each element, in
                                        // sortable local time with no offset, so elements written
                                        // a second apart can get different values.
                                        SetElemParam(elem, fd, "COBie.CreatedOn", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                    }
                                    foreach (var typeElem in GetElements(fd, Heirarchy.Type, vm.COBieElementsOnly, vm.Ungroup))
                                    {
                                        SetElemParam(typeElem, fd, "COBie.Type.CreatedOn", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                    }
                                    break;
                                case ColumnTypes.ExternalId:
                                    foreach (var elem in GetElements(fd, Heirarchy.Instance, vm.COBieElementsOnly, vm.Ungroup, "COBie.ExternalIdentifier"))
                                    {
                                        // Writes the element's UniqueId, or its integer ElementId
                                        // when the dialog chose element ids.
                                        SetElemParam(elem, fd, "COBie.ExternalIdentifier", !vm.UseElementID ? elem.UniqueId : elem.Id.IntegerValue.ToString(), ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                    }
                                    foreach (var typeElem in GetElements(fd, Heirarchy.Type, vm.COBieElementsOnly, vm.Ungroup, "COBie.Type.ExternalIdentifier"))
                                    {
                                        SetElemParam(typeElem, fd, "COBie.Type.ExternalIdentifier", !vm.UseElementID ? typeElem.UniqueId : typeElem.Id.IntegerValue.ToString(), ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                    }
                                    break;
                            }
                            break;
                        #endregion

                        #region Facility
                        case CobieSheets.Facility:
                            switch (fd.FieldType)
                            {
                                case ColumnTypes.Name:
                                    // ProjectInformation is a single element, so each Facility
                                    // field makes exactly one write, taken from the building name
                                    // or the project name.
                                    SetElemParam(_revDoc.ProjectInformation, fd, "COBie.Facility.Name",
                                        _revDoc.ProjectInformation.BuildingName, ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                    break;
                                case ColumnTypes.ProjectName:
                                    SetElemParam(_revDoc.ProjectInformation, fd, "COBie.Facility.ProjectName",
                                        _revDoc.ProjectInformation.Name, ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                    break;
                            }
                            break;
                        #endregion

                        #region Floor
                        case CobieSheets.Floor:
                            switch (fd.FieldType)
                            {
                                case ColumnTypes.Name:
                                    foreach (Element elem in GetElements(fd, Heirarchy.Instance, vm.COBieElementsOnly, vm.Ungroup, "COBie.Floor.Name"))
                                    {
                                        SetElemParam(elem, fd, "COBie.Floor.Name", elem.Name, ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                    }
                                    break;
                                case ColumnTypes.Elevation:
                                    // OfType keeps only Level elements, because Elevation exists
                                    // only on Level. The value is passed as a double, so it can
                                    // only be written to a parameter that stores a number.
                                    foreach (Level elem in GetElements(fd, Heirarchy.Instance, vm.COBieElementsOnly, vm.Ungroup, "COBie.Floor.Elevation").OfType<Level>())
                                    {
                                        SetElemParam(elem, fd, "COBie.Floor.Elevation", elem.Elevation, ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                    }
                                    break;
                            }
                            break;
                            #endregion

                            #region Space
                        case CobieSheets.Space:
                            switch (fd.FieldType)
                            {
                                case ColumnTypes.Name:
                                    foreach (Element elem in GetElements(fd, Heirarchy.Instance, vm.COBieElementsOnly, vm.Ungroup, "COBie.Space.Name"))
                                    {
                                        // The name comes from the export naming settings, so the
                                        // written value matches what an export would produce.
                                        SetElemParam(elem, fd, "COBie.Space.Name", SharedRevit.GetExportName(elem, SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap)), ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                    }
                                    break;
                                case ColumnTypes.GrossArea:
                                    foreach (SpatialElement elem in GetElements(fd, Heirarchy.Instance, vm.COBieElementsOnly, vm.Ungroup, "COBie.Space.GrossArea").OfType<SpatialElement>())
                                    {
                                        // Gross and net area both receive SpatialElement.Area, a
                                        // double, so the target parameter must store a number.
                                        SetElemParam(elem, fd, "COBie.Space.GrossArea", elem.Area, ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                    }
                                    break;
                                case ColumnTypes.NetArea:
                                    foreach (SpatialElement elem in GetElements(fd, Heirarchy.Instance, vm.COBieElementsOnly, vm.Ungroup, "COBie.Space.NetArea").OfType<SpatialElement>())
                                    {
                                        SetElemParam(elem, fd, "COBie.Space.NetArea", elem.Area, ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                    }
                                    break;
                            }
                            break;
                            #endregion
                            #region Type
                        case CobieSheets.Type:
                            switch (fd.FieldType)
                            {
                                case ColumnTypes.Name:
                                    foreach (Element elem in GetElements(fd, Heirarchy.Type, vm.COBieElementsOnly, vm.Ungroup, "COBie.Type.Name"))
                                    {
                                        // Type name, category and description are produced by the
                                        // same export helpers, each given the current settings.
                                        SetElemParam(elem, fd, "COBie.Type.Name", SharedRevit.GetExportName(elem, SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap)), ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                    }
                                    break;
                                case ColumnTypes.Category:
                                    foreach (Element elem in GetElements(fd, Heirarchy.Type, vm.COBieElementsOnly, vm.Ungroup, "COBie.Type.Cateogry"))
                                    {
                                        SetElemParam(elem, fd, "COBie.Type.Category", SharedRevit.GetExportCategory(elem, SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap)), ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                    }
                                    break;
                                case ColumnTypes.Description:
                                    foreach (Element elem in GetElements(fd, Heirarchy.Type, vm.COBieElementsOnly, vm.Ungroup, "COBie.Type.Description"))
                                    {
                                        SetElemParam(elem, fd, "COBie.Type.Description", SharedRevit.GetExportDescription(elem, SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap)), ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                    }
                                    break;
                                case ColumnTypes.Manufacturer:
                                    foreach (Element elem in GetElements(fd, Heirarchy.Type, vm.COBieElementsOnly, vm.Ungroup, "COBie.Type.Manufacturer"))
                                    {
                                        // Read from the built-in manufacturer parameter on the
                                        // type. The value can be null, and SetElemParam then
                                        // writes N/A or an empty string to a text parameter.
                                        SetElemParam(elem, fd, "COBie.Type.Manufacturer", elem.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).AsString(), ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                    }
                                    break;
                                case ColumnTypes.ModelNumber:
                                    foreach (Element elem in GetElements(fd, Heirarchy.Type, vm.COBieElementsOnly, vm.Ungroup, "COBie.Type.ModelNumber"))
                                    {
                                        SetElemParam(elem, fd, "COBie.Type.ModelNumber", elem.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).AsString(), ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                    }
                                    break;
                                case ColumnTypes.ReplacementCost:
                                    foreach (Element elem in GetElements(fd, Heirarchy.Type, vm.COBieElementsOnly, vm.Ungroup, "COBie.Type.ReplacementCost"))
                                    {
                                        // The built-in cost is read as a double, so it can only be
                                        // written to a number parameter.
                                        SetElemParam(elem, fd, "COBie.Type.ReplacementCost", elem.get_Parameter(BuiltInParameter.ALL_MODEL_COST).AsDouble(), ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                    }
                                    break;
                            }
                            break;
                        #endregion

                        #region Zone
                        case CobieSheets.Component:
                            switch (fd.FieldType)
                            {
                                case ColumnTypes.Name:
                                    foreach (Element elem in GetElements(fd, Heirarchy.Instance, vm.COBieElementsOnly, vm.Ungroup, "COBie.Component.Name"))
                                    {
                                        SetElemParam(elem, fd, "COBie.Component.Name", SharedRevit.GetExportName(elem, SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap)), ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                    }
                                    break;
                                case ColumnTypes.Space:
                                    foreach (Element elem in GetElements(fd, Heirarchy.Instance, vm.COBieElementsOnly, vm.Ungroup, "COBie.Component.Space"))
                                    {
                                        // Null rooms or spaces are removed first. With none left
                                        // the value is empty, with one it is that space's exported
                                        // name, and with several the names are joined by commas,
                                        // for example "101,102".
                                        var roomSpaces = SharedRevit.GetRoomOrSpace(elem, SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap))?.Where(x => x != null).ToList();
                                        string value;
                                        if (roomSpaces == null || !roomSpaces.Any())
                                        {
                                            value = string.Empty;
                                        }
                                        else if (roomSpaces.Count == 1)
                                        {
                                            value = SharedRevit.GetExportParameterValue(roomSpaces[0], "COBie.Space.Name", SharedRevit.ParamMap, SharedRevit.MyXS, ref paramErrors);
                                        }
                                        else
                                        {
                                            // A ref or out parameter can't be used inside a
                                            // lambda, so the Select collects its errors in a local
                                            // list and then adds them to paramErrors.
                                            List<string> loopParamErrors = new List<string>();
                                            value = string.Join(",", roomSpaces.Select(x => SharedRevit.GetExportParameterValue(x, "COBie.Space.Name", SharedRevit.ParamMap, SharedRevit.MyXS, ref loopParamErrors)));
                                            if (loopParamErrors.Any())
                                            {
                                                paramErrors.AddRange(loopParamErrors);
                                            }
                                        }
                                        SetElemParam(elem, fd, "COBie.Component.Space", value, ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                    }
                                    break;
                            }
                            break;
                        #endregion

                        #region System
                        case CobieSheets.System:
                            switch (fd.FieldType)
                            {
                                case ColumnTypes.Name:
                                    foreach (Element elem in GetElements(fd, Heirarchy.Instance, vm.COBieElementsOnly, vm.Ungroup, "COBie.System.Name"))
                                    {
                                        SetElemParam(elem, fd, "COBie.System.Name", SharedRevit.GetExportName(elem, SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap)), ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                    }
                                    break;
                                case ColumnTypes.Category:
                                    // With the LeaveBlank option the System Category field writes
                                    // nothing, even if it was chosen.
                                    if (SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap).SystemCategoryOption != SystemCategoryOptions.LeaveBlank)
                                    {
                                        foreach (Element elem in GetElements(fd, Heirarchy.Instance, vm.COBieElementsOnly, vm.Ungroup, "COBie.System.Category"))
                                        {
                                            SetElemParam(elem, fd, "COBie.System.Category", SharedRevit.GetExportSystemCategory(elem, SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap)), ref catErrors, ref paramErrors, vm.SetBlankToNa);
                                        }
                                    }
                                    break;
                            }
                            break;
                            #endregion
                    }
                    // The step value grows after each field, whether or not that field wrote
                    // anything.
                    stepValue = stepValue + stepIncrement;
                }
                trans.Commit();
            }
        }
        #endregion

        #region Local Methods

        /// <summary>
        /// Builds a new contact view model from storage on each request and hooks up saving and
        /// classification before handing it to the dialog.
        /// </summary>
        private void Vm_GetContactDialog(FieldsVM sender)
        {
            ContactDialogVM _contactvm = SharedRevit.MyXS.GetContactVM(SharedRevit.ParamMap);
            _contactvm.SaveContacts += Contacts_SaveContacts;
            _contactvm.GetContactClassification += Contacts_GetContactClassification;
            sender.ContactsVM = _contactvm;
        }

        private void Contacts_GetContactClassification(ContactDialogVM sender, Contact contact)
        {
            // Needs the shared _revDoc; it builds a UIApplication from the document's Application
            // object for the classification lookup.
            SharedRevit.GetContactClassification(contact, new UIApplication(_revDoc.Application));
        }

        private void Contacts_SaveContacts(ContactDialogVM sender)
        {
            // Passes the edited contact list to SharedRevit, which stores it.
            SharedRevit.SaveContacts(sender);
        }

        /// <summary>
        /// Instance returns placed elements, Type returns element types, and Both returns whatever
        /// the category collector finds.
        /// </summary>
        private enum Heirarchy { Instance, Type, Both }
        /// <summary>
        /// Finds the categories mapped for the field and collects elements in them at the requested
        /// level. It then optionally keeps only elements that should export, and either ungroups
        /// grouped elements or drops them. When blankParamName is given and the field is set to
        /// Blank, it also keeps only elements whose parameter of that name is empty. An empty
        /// blankParamName turns that last filter off.
        /// </summary>
        private static IEnumerable<Element> GetElements(FieldData fd, Heirarchy objs, Boolean cobieOnly, Boolean ungroup, [Localizable(false)] string blankParamName = "")
        {
            // Get element categories
            List<BuiltInCategory> cats;
            // On the All sheet one column type maps to both an instance root and a type root, so
            // the root name decides which one applies. For example, "COBie.Type.CreatedBy"
            // contains "type" in any case, and "COBie.CreatedBy" does not. The first match wins.
            if (fd.SheetType == CobieSheets.All)
            {
                if (objs == Heirarchy.Type)
                {
                    cats = SharedRevit.ParamMap.Mappings.FirstOrDefault(x => x.RootParameterName.ToLower().Contains("type") && x.ColumnType == fd.FieldType)?.BICategories.Select(x => (BuiltInCategory)x).ToList();
                }
                else
                {
                    cats = SharedRevit.ParamMap.Mappings.FirstOrDefault(x => !x.RootParameterName.ToLower().Contains("type") && x.ColumnType == fd.FieldType)?.BICategories.Select(x => (BuiltInCategory)x).ToList();
                }
            }
            else
            {
                cats = SharedRevit.ParamMap.Mappings.FirstOrDefault(x => x.SheetType == fd.SheetType && x.ColumnType == fd.FieldType)?.BICategories.Select(x => (BuiltInCategory)x).ToList();
            }
            List<Element> rtn = new List<Element>();
            // With no matching mapping there is no category list. The exception is not caught in
            // UpdateParameters, so it ends the whole update before Commit.
            if (cats == null)
            {
                throw new InvalidOperationException(CobieResources.ErrorText_CategoriesNotFound);
            }

            // Get elements based on categories and heirarchy level
            switch (objs)
            {
                case Heirarchy.Both:
                    foreach (var item in cats)
                    {
                        using (FilteredElementCollector coll = new FilteredElementCollector(_revDoc))
                        {
                            rtn.AddRange(new FilteredElementCollector(_revDoc).OfCategory(item).ToElements());
                        }
                    }
                    break;
                case Heirarchy.Instance:
                    foreach (var item in cats)
                    {
                        using (FilteredElementCollector coll = new FilteredElementCollector(_revDoc))
                        {
                            // Each category gets its own collector query, and the results are
                            // appended in the order the categories are mapped.
                            rtn.AddRange(new FilteredElementCollector(_revDoc).OfCategory(item).WhereElementIsNotElementType().ToElements());
                        }
                    }
                    break;
                case Heirarchy.Type:
                    foreach (var item in cats)
                    {
                        using (FilteredElementCollector coll = new FilteredElementCollector(_revDoc))
                        {
                            rtn.AddRange(new FilteredElementCollector(_revDoc).OfCategory(item).WhereElementIsElementType().ToElements());
                        }
                    }
                    break;
            }

            // Filter to COBie elements if requested
            if (cobieOnly)
            {
                // Done before the group step, so only groups holding elements that will export are
                // ungrouped.
                rtn = rtn.Where(x => SharedRevit.ShouldElementExport(x, SharedRevit.MyXS, SharedRevit.ParamMap, true)).ToList();
            }

            // Ungroup/filter grouped elements
            if (ungroup)
            {
                // The group ids are copied to a list first. The type test skips any id that no
                // longer resolves to a Group, such as a repeated id after its group has already
                // been ungrouped. Ungrouping changes the model inside the open transaction,
                // whatever is written afterwards.
                foreach (var groupId in rtn.Where(x => x.GroupId.IntegerValue != ElementId.InvalidElementId.IntegerValue).Select(x => x.GroupId).ToList())
                {
                    if (_revDoc.GetElement(groupId) is Group group)
                    {
                        group.UngroupMembers();
                    }
                }
            }
            else
            {
                // Filter ungrouped elements
                rtn = rtn.Where(x => x.GroupId.IntegerValue == ElementId.InvalidElementId.IntegerValue).ToList();
            }

            if (string.IsNullOrEmpty(blankParamName) || fd.FieldSetting != FieldSettings.Blank)
            {
                return rtn.Where(x => x != null);
            }
            else
            {
                return rtn.Where(x => x != null && IsParamBlank(x, blankParamName));
            }
        }

        /// <summary>
        /// Writes one value to the single parameter mapped for rootParamName, or records why it
        /// could not. Each distinct category or type-check message is added once, however many
        /// elements hit it. A failure from Revit's Set is recorded for every element, with its id.
        /// Nothing here throws to the caller.
        /// </summary>
        private static void SetElemParam(Element elem, FieldData fd, [Localizable(false)] string rootParamName, object newValue, ref List<string> catErrors, ref List<string> paramErrors, Boolean setBlankAsNa)
        {
            // Skip null PanelTypes
            if (elem is PanelType && elem.Name == "Wall")
            {
                return;
            }

            // Check ParameterMap
            ParameterMapping map = SharedRevit.ParamMap.Mappings.FirstOrDefault(x => x.RootParameterName == rootParamName);
            if (map == null)
            {
                string err = string.Format(CobieResources.Warning_NoMapping, rootParamName);
                if (!catErrors.Contains(err))
                {
                    catErrors.Add(err);
                }
                return;
            }

            // Check map for correct count
            List<ParameterMappingField> fieldMaps = map.Fields.Where(x => x.IsParameter).ToList();
            // The mapping must resolve to exactly one parameter field. For example, two parameter
            // fields give a MultiMapping error with the count 2, and no write takes place.
            if (fieldMaps.Count != 1)
            {
                string err = string.Format(CobieResources.Warning_Update_MultiMapping, rootParamName, fieldMaps.Count);
                if (!catErrors.Contains(err))
                {
                    catErrors.Add(err);
                }
                return;
            }

            Parameter param = elem.LookupParameter(SharedRevit.ParamMap.GetSingleParamName(rootParamName));
            bool doSetParameter = true;
            if (param == null)
            {
                // The message names the mapped parameter, whether a type or an instance lacked it,
                // and the element's category, so it is recorded once per category and level.
                string label = elem is ElementType ? CobieResources.Warning_Update_ParameterMismatch_TypeLabel : CobieResources.Warning_Update_ParameterMismatch_InstanceLabel;
                string err = string.Format(CobieResources.Warning_Update_ParameterMismatch,
                                            SharedRevit.ParamMap.GetSingleParamName(rootParamName),
                                            label,
                                            elem.Category.Name);
                if (!catErrors.Contains(err))
                {
                    catErrors.Add(err);
                }
                return;
            }
            else
            {
                // In Blank mode a value already present is kept: a non-zero double or a non-empty
                // string means the parameter is left alone. Other storage types always go on to
                // the write step.
                if (fd.FieldSetting == FieldSettings.Blank)
                {
                    if ((param.StorageType == StorageType.Double && param.AsDouble() != 0) ||
                        (param.StorageType == StorageType.String && !string.IsNullOrEmpty(param.AsString())))
                    {
                        doSetParameter = false;
                    }
                }
            }

            if (!doSetParameter)
            {
                return;
            }

            try
            {
                switch (param.StorageType)
                {
                    case StorageType.Double:
                        // Only a boxed double is accepted. A string such as an email sent to a
                        // number parameter is reported as not length or area.
                        if (newValue is double value)
                        {
                            param.Set(value);
                        }
                        else
                        {
                            string err = string.Format(CobieResources.Warning_Update_ParameterNotLengthOrArea, param.Definition.Name);
                            if (!paramErrors.Contains(err))
                            {
                                paramErrors.Add(err);
                            }
                        }
                        break;
                    case StorageType.String:
                        // Null and empty values become N/A or an empty string, depending on the
                        // setting. A non-string such as a Level elevation of 12.5 has a non-empty
                        // ToString, is not a string, and so gives a ParameterNotText error instead
                        // of being converted.
                        if (string.IsNullOrEmpty(newValue?.ToString()))
                        {
                            param.Set(setBlankAsNa ? CobieResources.DefaultText_NA : string.Empty);
                        }
                        else if (newValue is string txtValue)
                        {
                            param.Set(txtValue);
                        }
                        else
                        {
                            string err = string.Format(CobieResources.Warning_Update_ParameterNotText, param.Definition.Name);
                            if (!paramErrors.Contains(err))
                            {
                                paramErrors.Add(err);
                            }
                        }
                        break;
                    default:
                        {
                           // Integer, ElementId and other storage types are not written; each such
                           // parameter name is reported once.
                           string err = string.Format(CobieResources.Warning_Update_ParameterIncorrectStorage, param.Definition.Name);
                            if (!paramErrors.Contains(err))
                            {
                                paramErrors.Add(err);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                paramErrors.Add(string.Format(CobieResources.Warning_Update_SetFailed,
                    SharedRevit.ParamMap.GetSingleParamName(rootParamName),
                    elem.Id.IntegerValue,
                    ex.Message));
            }
        }

        /// <summary>
        /// Looks up the parameter by the name passed in and treats a missing parameter, or a null
        /// or empty AsString result, as blank.
        /// </summary>
        private static bool IsParamBlank(Element e, string paramName)
        {
            Parameter p = e.LookupParameter(paramName);
            return string.IsNullOrEmpty(p == null ? string.Empty : p.AsString());
        }
        #endregion

    }

}
