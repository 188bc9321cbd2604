/*
 * Implements a Revit command that lets the user edit COBie export settings and parameter mappings,
 * then prepares the active model for export. Execute reads settings and the mapping from shared
 * state (SharedRevit.MyXS and SharedRevit.ParamMap), edits a copy in a modal window, and wires in
 * handlers for browsing parameters and saving. Only when the window returns OK does it call
 * SetupActiveModel. That method runs its steps in a fixed order: bind shared extension parameters,
 * widen category bindings, write unit labels to project information, copy missing schedules from a
 * resource model, then restore the active view. Problems collect in the ref message string, and a
 * non-empty message makes Execute report Failed even when every step ran.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Interop;
using BIT.GraphicElements;
using static BIT.GraphicElements.AutodeskMessagebox;
using DORRENO.COBie.Core;
using DORRENO.COBie.Core.Localization;
using DORRENO.COBie.Core.Settings;
using static DORRENO.COBie.Core.Enums;

namespace DORRENO.COBie.Revit.Shell
{
    /// <summary>
    /// Manual mode means Revit opens no transaction for the command, so each model edit below wraps
    /// itself in its own Transaction.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdSetup : IExternalCommand
    {
        /// <summary>
        /// Kept in a field because Mp_BrowseParams runs later, from inside the settings dialog, and
        /// must query the same document.
        /// </summary>
        private Document _revDoc;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            //make sure the file is loaded usefully
            _revDoc = commandData.Application.ActiveUIDocument.Document;
            // When validation fails, nothing has been changed yet, and Revit simply receives
            // Failed.
            if (!SharedRevit.ValidateDocument(_revDoc)) return Result.Failed;

            //make sure there is an extensible storage
            SharedRevit.SetXsDocument(_revDoc);

            //save the project path to shared data
            try
            {
                // A failure here is only logged, and setup continues with whatever ProjectPath
                // already held.
                SharedData.ProjectPath = Path.GetDirectoryName(_revDoc.PathName);
            }
            catch (Exception ex)
            {
                SharedData.Log.AddLine($"Exception setting shared project path: {ex}", true);
            }

            //Get the data from the model itself, or return false with the default data
            SharedRevit.ParamMap = SharedRevit.GetParameterMap(_revDoc, SharedRevit.MyXS);
            SettingManager setmngr = SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap);
            // Either unavailable storage or unreadable settings stops the command after a message,
            // before any window is shown.
            if (SharedRevit.MyXS == null || setmngr == null)
            {
                AutodeskMessagebox.Show(CobieResources.Application_Title_Short,
                    CobieResources.Warning_FailedTitle,
                    CobieResources.Warning_ExtensibleStorageFailed,
                    AutodeskMessageboxImages.Error,
                    null,
                    AutodeskMessageboxResults.OK,
                    AutodeskMessageboxResults.OK);
                return Result.Failed; //Stop the process
            }

            //restore Attributes if they were lost during Map's serialization
            setmngr.Attributes = SharedRevit.GetParamsByCategory(SharedRevit.ParamMap, _revDoc, SharedRevit.MyXS);

            //Load data into the VM
            SettingManager clone = setmngr.Clone();

            //Decorate the VM with elements that aren't serialized
            ParameterMap clonemap = SharedRevit.GetParameterMap(_revDoc, SharedRevit.MyXS);
            // This second GetParameterMap call gives the dialog its own map instance, so dialog
            // edits reach SharedRevit.ParamMap only when Vm_SaveSettings assigns it.
            clonemap.System = ParameterSystems.FM;
            // Resets change tracking so the System assignment above is not seen as a user edit by
            // the IsDirty check in Vm_SaveSettings.
            clonemap.Clean();
            // Each browse button in the mapping UI raises this event and ends up in
            // Mp_BrowseParams, which writes the chosen name into the field.
            clonemap.BrowseParams += Mp_BrowseParams;
            clone.Map = clonemap;
            // Cleaned after the map is attached, so the settings object starts the dialog in a
            // not-dirty state.
            clone.Clean();

            //wire up save act
            clone.SaveSettings += Vm_SaveSettings;


            //now that we have a view model set up, go ahead and show the user what we have so
            //far and let them adjust it if they want
            Wnd_Settings view = new Wnd_Settings(clone);
            // Owning the window to Revit's main window handle keeps the modal dialog tied to, and
            // above, the Revit window.
            WindowInteropHelper helper = new WindowInteropHelper(view);
            helper.Owner = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;

            var res = view.ShowDialog();
            // ShowDialog returns a nullable bool; both false and null count as a rejection, and
            // the model is left untouched.
            if (res != true) return Result.Cancelled; //user rejected forms

            // SetupActiveModel works from SharedRevit.ParamMap, so unsaved dialog edits to the
            // mapping do not affect it.
            var result = SetupActiveModel(commandData.Application, ref message);
            if (result != Result.Succeeded) return result;
            // Warnings appended to message by the setup steps turn an otherwise completed run into
            // Failed, so the user sees them.
            return string.IsNullOrEmpty(message) ? Result.Succeeded : Result.Failed; //return result
        }

        /// <summary>
        /// Browse event handler to show a COBie Parameter browse when user clicks on a browse button in the parameter map ui
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="fld"></param>
        private void Mp_BrowseParams(ParameterMap sender, ParameterMappingField fld)
        {
            //This will specifically open the project parameter dialog
            //to permit the user to select as single parameter
            var pMap = sender.Mappings.First(x => x.Fields.Contains(fld));
            // First throws if fld belongs to no mapping. Here s holds the per-category parameter
            // lists for the document, later narrowed to the mapping's checked categories.
            var s = SharedRevit.GetParamsByCategory(sender, _revDoc, SharedRevit.MyXS);

            //hardcode those built in parameters that shouldn't be mapped
            List<BuiltInParameter> ignorableParameters = new List<BuiltInParameter>()
            {
                BuiltInParameter.ELEM_FAMILY_PARAM,
                BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM,
                BuiltInParameter.ELEM_TYPE_PARAM,
                (BuiltInParameter)(-1002000),
                (BuiltInParameter)(-1150329),
                (BuiltInParameter)(-1150333),
                (BuiltInParameter)(-1150351),
                (BuiltInParameter)(-1150327),
                (BuiltInParameter)(-1017021),
                (BuiltInParameter)(-1017021),
                (BuiltInParameter)(-1140766),
                (BuiltInParameter)(-1140736),
                (BuiltInParameter)(-1140746),
                (BuiltInParameter)(-1140726)
            };

            //other named parameters that can be safely ignored
            List<string> ignorableNames = new List<string>()
            {
                CobieResources.Label_Family,
                CobieResources.Label_FamilyAndType,
                CobieResources.Label_TypeId,
                CobieResources.SheetName_Type
            };

            //Get all the in-scope categories for this parameter
            var cats = pMap.CheckedCategories.Select(x => x.CategoryId).ToList();

            //get a set of parameters that could reasonably bind to the passed mapping
            var o = s.Where(x => cats.Contains(x.BicId)).SelectMany(x => x.ParamLists).SelectMany(x => x.Params).Where(x =>
            {
                // When ForceYesNoMapping is set, only entries whose ParameterTypeId equals 10
                // pass; every other rule below is skipped for them.
                if (pMap.ForceYesNoMapping && x.ParameterTypeId != 10) return false;//if this is restricted to Y/N type, don't include anything but Y/N
                if (ignorableParameters.Contains((BuiltInParameter)x.BipId)) return false; //don't include known ignorables
                // An entry whose name is in ignorableNames is dropped whenever its BipId is
                // anything but -1; an entry with BipId -1 and the same name is kept.
                if (ignorableNames.Contains(x.ParamName) && x.BipId != -1) return false; //don't include names that are ignorable unless they are also ignorable built-ins
                // Type mappings drop instance parameters, while instance mappings accept both
                // instance and type parameters.
                if (pMap.IsInstance == false && x.IsInstance) return false; //type parameters only can map to types
                return true;
            }).GroupBy(x => x.ParamName).Select(x => new ParamCheck() { Name = x.Key }).OrderBy(x => x.Name).ToList();

            //show a dialog to the user and let them select their parameter
            var dlg = new Dlg_ParamSelection()
            {
                DataContext = o
            };
            // o holds one ParamCheck per distinct parameter name, sorted by name, so a parameter
            // present in several in-scope categories is listed once.
            var res = dlg.ShowDialog();
            if (res == true)
            {
                //if user specified a param use it, otherwise do nothing
                var newfld = o.FirstOrDefault(x => x.IsSelected);
                // Only the first checked entry is used; with nothing checked, or with the dialog
                // cancelled, the field keeps its old text.
                if (newfld != null) fld.Text = newfld.Name;
            }
        }

        /// <summary>
        /// Save Event Handler to save process if the user clicks to save from UI
        /// </summary>
        /// <param name="sender"></param>
        private void Vm_SaveSettings(SettingManager sender)
        {
            // Nothing is written when neither the settings nor their map has changed, so pressing
            // save twice does not persist twice.
            if (!(sender.IsDirty || sender.Map.IsDirty)) return;

            try
            {
                // The settings are stored from a Clone of the sender, then SaveData persists the
                // storage before the sender is marked clean.
                SharedRevit.MyXS.SetSettingVM(sender.Clone());
                SharedRevit.SaveData();
                sender.Clean();

                //if the user requested map updates save those too
                if (sender.Map.IsDirty)
                {
                    // This is the only point where the dialog's map replaces SharedRevit.ParamMap,
                    // which SetupActiveModel later reads; SaveData runs a second time to persist
                    // it.
                    SharedRevit.ParamMap = sender.Map;
                    sender.Map.Clean();
                    SharedRevit.SaveData();
                }
            }
            catch (Exception ex)
            {
                // Any exception in the steps above lands here, and the method returns without the
                // success message. Steps that completed before the exception are not undone.
                AutodeskMessagebox.Show(CobieResources.Application_Title_Short,
                    CobieResources.Warning_FailedTitle,
                    CobieResources.Warning_SaveSettingsFailed + ":\r\n\r\n" + ex.Message + "\r\n\r\n" + ex.Message,
                    AutodeskMessageboxImages.Error,
                    null,
                    AutodeskMessageboxResults.OK,
                    AutodeskMessageboxResults.OK);
                return;
            }

            // Reached only when every save step above completed without an exception.
            AutodeskMessagebox.Show(CobieResources.Application_Title_Short,
                CobieResources.Label_SuccessTitle,
                CobieResources.Info_SavedSuccessfully,
                AutodeskMessageboxImages.Info,
                null,
                AutodeskMessageboxResults.OK,
                AutodeskMessageboxResults.OK);
        }

        /// <summary>
        /// Take the current revit model and based upon the settings configured, prepare it for
        /// COBie export.
        /// </summary>
        /// <param name="app"></param>
        public static Result SetupActiveModel(UIApplication app, ref string message)
        {
            // Shown modelessly with Show, so this method keeps running while the dialog reports
            // progress at 0, 33, 66 and 100.
            Dlg_Progress dlg = new Dlg_Progress();
            WindowInteropHelper helper = new WindowInteropHelper(dlg);
            helper.Owner = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            dlg.Show();
            dlg.UpdateProgress(0, CobieResources.ProgressSteps_Binding);

            //Add needed COBie extension parameters
            if (!AddExtensionParameters(app, ref message))
            {
                // The progress dialog is closed on each early return, because nothing else closes
                // it.
                dlg.Close();
                return Result.Failed;
            }

            //check that the needed bindings are actually bound..
            //this can be failed bindings, which leave the exporter unable to read the asset identifier parameter
            if (!CheckCategoryBindings(app, out List<string> failedBindings))
            {
                // Binding failures only produce a warning; setup continues, because the parameters
                // already exist even if some categories could not be added.
                AutodeskMessagebox.Show(CobieResources.Application_Title_Short,
                    CobieResources.Warning_ParameterFailureMainText,
                    string.Format(CobieResources.Warning_Setup_BindFails,
                    string.Join("\r\n", failedBindings)) + "\r\n\r\n" +
                    CobieResources.Warning_ParameterFailureExpandedDescription,
                    AutodeskMessageboxImages.Warning,
                    null,
                    AutodeskMessageboxResults.OK,
                    AutodeskMessageboxResults.OK);
            }

            //set unit related extension parameters so they are extractable in schedules for exporting
            dlg.UpdateProgress(33, CobieResources.ProgressSteps_SettingUnitParameters);
            // SetUnitParameters returns true in all shown paths, so a unit failure shows up only
            // as text in message.
            if (!SetUnitParameters(app, ref message))
            {
                dlg.Close();
                return Result.Failed;
            }

            //import the schedules from embedded model
            dlg.UpdateProgress(66, CobieResources.ProgressSteps_ImportSchedules);
            // Existing schedule names are collected before the import transaction starts, so
            // ImportSchedules copies only schedules the model lacks.
            var scheduleNames = new FilteredElementCollector(app.ActiveUIDocument.Document)
                .OfClass(typeof(ViewSchedule)).Select(x => x.Name).ToList();
            // Captured now so the view the user was on can be reactivated at the end of setup.
            var activeView = app.ActiveUIDocument.ActiveView;

            using (Transaction tw = new Transaction(app.ActiveUIDocument.Document, CobieResources.ProgressSteps_CreateSchedules))
            {
                tw.Start();
                // ImportSchedules returns an exception rather than throwing, so this transaction
                // always commits. Any error becomes text in message, which makes Execute return
                // Failed.
                var res = ImportSchedules(app.ActiveUIDocument.Document, scheduleNames);
                if (res != null)
                {
                    message = message + CobieResources.Warning_CopyScheduleFailed + ":\r\n" + res + "\r\n\r\n";
                }
                tw.Commit();
            }

            using (Transaction t = new Transaction(app.ActiveUIDocument.Document, CobieResources.TransactionName_ResetActiveView))
            {
                try
                {
                    t.Start();
                    // Regenerates the model before reactivating the captured view.
                    app.ActiveUIDocument.Document.Regenerate();
                    app.ActiveUIDocument.ActiveView = activeView;
                    t.Commit();
                }
                catch
                {
                    // Any failure while resetting the view is swallowed after rollback; the rest
                    // of setup has already been committed.
                    if (t.HasStarted())
                    {
                        t.RollBack();
                    }
                }
            }

            dlg.UpdateProgress(100, CobieResources.ProgressSteps_Finalizing);
            dlg.Close();
            return Result.Succeeded;
        }

        /// <summary>
        /// Import all the needed view schedules from our resource project file.  Copy them into the
        /// active model.  If the schedule already exists with the correct name, skip it and don't overwrite.
        /// </summary>
        /// <param name="doc">document to import into</param>
        /// <param name="scheduleNames">list of schedules already existing in doc</param>
        private static Exception ImportSchedules(Document doc, List<string> scheduleNames)
        {
            try
            {
                List<string> neededSchedules = new List<string>();
                // Each ScheduleTypes value is considered in declaration order, and
                // ShouldScheduleImport both decides whether it is needed and supplies its schedule
                // name.
                foreach (ScheduleTypes typ in Enum.GetValues(typeof(ScheduleTypes)).Cast<ScheduleTypes>())
                {
                    if (ShouldScheduleImport(typ, SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap), out string name))
                        neededSchedules.Add(name);
                }
                // Except is set-based: it removes names already in the document and also collapses
                // duplicates. For example, if the model already has "COBie.Type", that schedule is
                // never copied or overwritten.
                neededSchedules = neededSchedules.Except(scheduleNames).ToList();
                // The resource model is opened only when at least one schedule is still missing.
                if (neededSchedules.Count > 0)
                {
                    //Open Doc
                    string model = Directory.GetFiles(
                        Path.Combine(Path.GetDirectoryName(typeof(CmdSetup).Assembly.Location) ?? throw new InvalidOperationException("Failed to get executing directory"), "Resources"), 
                        "*COBie Extension Resource Model ????.rvt", SearchOption.TopDirectoryOnly).FirstOrDefault();
                    // The search pattern looks in the Resources folder beside the assembly, where
                    // ???? matches exactly four characters; the first match is used. With no
                    // match, an exception is returned instead of thrown.
                    if (model == null || !File.Exists(model)) return new Exception(CobieResources.Warning_ResourceModelMissing);
                    // Opened as a separate document in the same application; it is closed without
                    // saving at the end of this block.
                    Document tempDoc = doc.Application.OpenDocumentFile(model);

                    //Get Schedules
                    FilteredElementCollector schedCol = new FilteredElementCollector(tempDoc);
                    List<ElementId> copyElements = new List<ElementId>();
                    // Only view-independent schedules whose names are in neededSchedules are
                    // copied, so unrelated schedules in the resource model are ignored.
                    var schedules = schedCol.OfClass(typeof(ViewSchedule)).WhereElementIsViewIndependent().Cast<ViewSchedule>().Where(x => neededSchedules.Contains(x.Name)).ToList();
                    foreach (ViewSchedule sched in schedules)
                    {
                        copyElements.Add(sched.Id);
                    }

                    //Copy Schedules
                    if (copyElements.Count > 0)
                    {
                        CopyPasteOptions opt = new CopyPasteOptions();
                        // Type-name clashes during the paste are resolved by the CopyOptions
                        // handler instead of failing the copy.
                        opt.SetDuplicateTypeNamesHandler(new CopyOptions());
                        // The identity transform is used because schedules carry no placement
                        // geometry.
                        ElementTransformUtils.CopyElements(tempDoc, copyElements, doc, Transform.Identity, opt);
                    }
                    tempDoc.Close(false);
                }
            }
            catch (Exception ex)
            {
                // The exception is returned to the caller, which commits its transaction and turns
                // the error into message text.
                return ex;
            }
            return null;
        }

        /// <summary>
        /// Add our needed parameters to project to support data export and set them per settings selected (see SettingsVM.cs).
        /// </summary>
        /// <param name="app"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private static bool AddExtensionParameters(UIApplication app, ref string message)
        {
            // Only mappings without a custom mapping need the bundled shared parameters; with
            // none, the shared parameter file is never switched.
            List<ParameterMapping> mappings = SharedRevit.ParamMap.Mappings.Where(x => !x.HasCustomMapping).ToList();
            if (mappings.Count == 0) return true;

            // The user's shared parameter file setting is application-wide, so it is saved here
            // and restored after binding.
            string origSharedParamFile = app.Application.SharedParametersFilename;
            string path = Path.Combine(Path.GetDirectoryName(typeof(CmdSetup).Assembly.Location) ?? throw new InvalidOperationException("Failed to get executing directory"), "Resources", "COBie Extension Shared Parameters.txt");
            DefinitionFile sharedParameterFile;
            try
            {
                app.Application.SharedParametersFilename = path;
                sharedParameterFile = app.Application.OpenSharedParameterFile();
            }
            catch (Exception e)
            {
                // This replaces any earlier message text rather than appending, and no transaction
                // has started yet.
                message = string.Format(CobieResources.Warning_SharedParameterFileFailed, e);
                return false;
            }

            using (Transaction t = new Transaction(app.ActiveUIDocument.Document, CobieResources.TransactionName_InsertParameters))
            {
                t.Start();

                foreach (ParameterMapping pMap in mappings)
                {
                    //Get Parameter Group
                    ExternalDefinition def = sharedParameterFile.Groups.SelectMany(x => x.Definitions).Where(x => x.Name == pMap.RootParameterName).Cast<ExternalDefinition>().FirstOrDefault();
                    // A mapping whose RootParameterName is absent from the resource file gets a
                    // warning and is skipped; other mappings still bind.
                    if (def == null)
                    {
                        message = message + string.Format(CobieResources.Warning_ParameterBindFailed, pMap.RootParameterName) + "\r\n";
                        continue;
                    }

                    //Do Binding
                    CategorySet catSet = new CategorySet();
                    // BICategories are stored as integers and cast to BuiltInCategory for the
                    // category lookup.
                    foreach (BuiltInCategory cat in pMap.BICategories.Select(x => (BuiltInCategory)x))
                    {
                        if (cat == BuiltInCategory.OST_BuildingPad || cat == BuiltInCategory.OST_Toposolid) continue; //cannot bind to these categories
                        try
                        {
                            // A lookup failure is recorded in message and that category is left
                            // out, while the remaining categories still go into catSet.
                            Category gotCat = app.ActiveUIDocument.Document.Settings.Categories.get_Item(cat);
                            // Categories that do not allow bound parameters are skipped without
                            // any warning.
                            if (gotCat.AllowsBoundParameters) catSet.Insert(gotCat);
                        }
                        catch (Exception e)
                        {
                            message = message + string.Format(CobieResources.Warning_CategoryInsertFailed, cat, e) + "\r\n\r\n";
                        }
                    }

                    Binding bind;
                    // Type mappings get a type binding and instance mappings an instance binding,
                    // so the parameter appears on the kind of element the mapping reads.
                    if (pMap.IsInstance == false) bind = app.Application.Create.NewTypeBinding(catSet);
                    else bind = app.Application.Create.NewInstanceBinding(catSet);
                    try
                    {
                        // Parameters are placed in the Data group; an Insert failure is recorded,
                        // and the loop moves on to the next mapping.
                        app.ActiveUIDocument.Document.ParameterBindings.Insert(def, bind, BuiltInParameterGroup.PG_DATA);
                    }
                    catch (Exception e)
                    {
                        message = message + string.Format(CobieResources.Warning_BindFailed, e) + "\r\n\r\n";
                    }
                }
                // Committed even if some mappings failed, so every binding that did succeed is
                // kept.
                t.Commit();
            }

            try
            {
                // Restores the user's original shared parameter file. If this fails, message is
                // replaced and false is returned, although the bindings above are already
                // committed.
                app.Application.SharedParametersFilename = origSharedParamFile;
                app.Application.OpenSharedParameterFile();
            }
            catch (Exception e)
            {
                message = string.Format(CobieResources.Warning_SharedParameterResetFailed, e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Set parameters used by the schedules to allow extraction of the unit system data.
        /// </summary>
        /// <param name="app"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private static bool SetUnitParameters(UIApplication app, ref string message)
        {
            using (Transaction t = new Transaction(app.ActiveUIDocument.Document,
                CobieResources.TransactionName_SetUnitParameters))
            {
                t.Start();
                // The facility-level COBie parameters live on the Project Information element, so
                // all unit values are written there.
                ProjectInfo info = app.ActiveUIDocument.Document.ProjectInformation;

                try
                {
                    // LookupParameter returns null when the mapped name is absent, and the Set
                    // inside the helper then throws. The catch below takes it, and the remaining
                    // lines in this try are skipped.
                    SetLinearUnits(info.LookupParameter(SharedRevit.ParamMap.GetSingleParamName("COBie.Facility.LinearUnits")), app.ActiveUIDocument.Document);
                    SetAreaUnits(info.LookupParameter(SharedRevit.ParamMap.GetSingleParamName("COBie.Facility.AreaUnits")), app.ActiveUIDocument.Document);
                    SetVolumeUnits(info.LookupParameter(SharedRevit.ParamMap.GetSingleParamName("COBie.Facility.VolumeUnits")), app.ActiveUIDocument.Document);
                    SetCurrencyUnits(info.LookupParameter(SharedRevit.ParamMap.GetSingleParamName("COBie.Facility.CurrencyUnit")), app.ActiveUIDocument.Document);
                    // With MeasurementStandard set to Other, the user's MeasurementOverride text
                    // is written; otherwise the display value of the chosen standard is used.
                    info.LookupParameter(SharedRevit.ParamMap.GetSingleParamName("COBie.Facility.AreaMeasurement")).Set(SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap).MeasurementStandard == DORRENO.COBie.Core.Enums.MeasurementStandards.Other  ?  SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap).MeasurementOverride : SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap).MeasurementStandard.GetDisplayValue());
                }
                catch
                {
                    // Only a warning is appended. The transaction still commits whatever was set
                    // before the failure, and the non-empty message later makes Execute return
                    // Failed.
                    message += CobieResources.Warning_UnitParameterSetFailed;
                }
                t.Commit();
            }

            return true;
        }

        private static void SetLinearUnits(Parameter p, Document doc)
        {
            // Starts as an empty id, so a setting that matches no case leaves the parameter set to
            // an empty string.
            ForgeTypeId unitType = new ForgeTypeId();

            switch (SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap).Linear)
            {
                case DORRENO.COBie.Core.Enums.LinearUnit.Default:
                    // Default follows the unit the project currently uses to format lengths, not a
                    // fixed unit.
                    unitType = doc.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId();
                    break;
                case DORRENO.COBie.Core.Enums.LinearUnit.Foot:
                    unitType = UnitTypeId.Feet;
                    break;
                case DORRENO.COBie.Core.Enums.LinearUnit.Inch:
                    unitType = UnitTypeId.Inches;
                    break;
                case DORRENO.COBie.Core.Enums.LinearUnit.meter:
                    unitType = UnitTypeId.Meters;
                    break;
                case DORRENO.COBie.Core.Enums.LinearUnit.mm:
                    unitType = UnitTypeId.Millimeters;
                    break;
            }

            // Writes the unit's display label, not its id, so schedules export readable text.
            p.Set(unitType.Empty() ? string.Empty : LabelUtils.GetLabelForUnit(unitType));
        }

        private static void SetAreaUnits(Parameter p, Document doc)
        {
            // Starts as an empty id, so any setting outside the cases below writes an empty
            // string.
            ForgeTypeId unitType = new ForgeTypeId();

            switch (SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap).Area)
            {
                case DORRENO.COBie.Core.Enums.AreaUnit.Default:
                    unitType = doc.GetUnits().GetFormatOptions(SpecTypeId.Area).GetUnitTypeId();
                    break;
                case DORRENO.COBie.Core.Enums.AreaUnit.SqFt:
                    unitType = UnitTypeId.SquareFeet;
                    break;
                case DORRENO.COBie.Core.Enums.AreaUnit.SqKM:
                    // Square kilometres and square miles are written as resource labels and return
                    // early, skipping the shared Set at the end.
                    p.Set(CobieResources.Label_Unit_Area_SqKm);
                    return;
                case DORRENO.COBie.Core.Enums.AreaUnit.SqMeter:
                    unitType = UnitTypeId.SquareMeters;
                    break;
                case DORRENO.COBie.Core.Enums.AreaUnit.SqMi:
                    p.Set(CobieResources.Label_Unit_Area_SqMile);
                    return;
            }

            p.Set(unitType.Empty() ? string.Empty : LabelUtils.GetLabelForUnit(unitType));
        }

        private static void SetVolumeUnits(Parameter p, Document doc)
        {
            // Only three settings are handled; any other value leaves the id empty and writes an
            // empty string.
            ForgeTypeId unitType = new ForgeTypeId();

            switch (SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap).Volume)
            {
                case DORRENO.COBie.Core.Enums.VolumeUnit.CubicFeet:
                    unitType = UnitTypeId.CubicFeet;
                    break;
                case DORRENO.COBie.Core.Enums.VolumeUnit.CubicMeter:
                    unitType = UnitTypeId.CubicMeters;
                    break;
                case DORRENO.COBie.Core.Enums.VolumeUnit.Default:
                    unitType = doc.GetUnits().GetFormatOptions(SpecTypeId.Volume).GetUnitTypeId();
                    break;
            }

            p.Set(unitType.Empty() ? string.Empty : LabelUtils.GetLabelForUnit(unitType));
        }

        private static void SetCurrencyUnits(Parameter p, Document doc)
        {
            // The currency label always follows the project's currency symbol, with no user
            // setting involved. A format without a symbol gives an empty id and an empty string.
            ForgeTypeId unitType = doc.GetUnits().GetFormatOptions(SpecTypeId.Currency).GetSymbolTypeId();

            p.Set(unitType.Empty() ? string.Empty : LabelUtils.GetLabelForSymbol(unitType));
        }

        /// <summary>
        /// Ensure all parameters are bound to categories contained in the parameter map
        /// </summary>
        /// <param name="app">UIApplication object</param>
        /// <param name="failedBindings">List of bindings that fail to bind</param>
        /// <returns></returns>
        private static bool CheckCategoryBindings(UIApplication app, out List<string> failedBindings)
        {
            failedBindings = new List<string>();
            // Keyed by Definition so that several mappings touching the same parameter merge into
            // one rebinding instead of overwriting each other.
            Dictionary<Definition, ElementBinding> fixBindings = new Dictionary<Definition, ElementBinding>();
            foreach (var pMap in SharedRevit.ParamMap.Mappings)
            {
                // Each mapping searches its own categories, collecting element instances for
                // instance mappings and element types for type mappings.
                ElementMulticategoryFilter catFilter = new ElementMulticategoryFilter(pMap.BICategories.Select(x => (BuiltInCategory)x).ToList());
                FilteredElementCollector col;
                if (pMap.IsInstance)
                {
                    col = new FilteredElementCollector(app.ActiveUIDocument.Document).
                        WherePasses(catFilter).WhereElementIsNotElementType();
                }
                else
                {
                    col = new FilteredElementCollector(app.ActiveUIDocument.Document).
                         WherePasses(catFilter).WhereElementIsElementType();
                }

                ElementBinding elemBind = null;
                // Only fields flagged IsParameter name a Revit parameter; other fields are not
                // checked.
                foreach (var fld in pMap.Fields.Where(x => x.IsParameter))
                {
                    //get the current bindings for the project file with that parameter
                    Parameter revParam = col.Where(x => x.LookupParameter(fld.Text) != null).Select(x => x.LookupParameter(fld.Text)).FirstOrDefault();
                    // The first collected element exposing a parameter with this name supplies the
                    // Definition whose current binding is read.
                    if (revParam != null)
                        elemBind = app.ActiveUIDocument.Document.ParameterBindings[revParam.Definition] as ElementBinding;
                    if (elemBind != null)
                    {
                        bool hasChange = false;
                        // Missing categories are added to the binding's category set in memory
                        // here; the document changes only when ReInsert runs below.
                        foreach (var b in pMap.BICategories.Select(x => (BuiltInCategory)x))
                        {
                            Category cat = app.ActiveUIDocument.Document.Settings.Categories.get_Item(b);
                            if (elemBind.Categories.Contains(cat) == false)
                            {
                                elemBind.Categories.Insert(cat);
                                hasChange = true;
                            }
                        }
                        if (hasChange)
                        {
                            // When another mapping already queued this Definition, categories are
                            // merged. For example, one mapping adding Doors and another adding
                            // Windows give a single binding covering both.
                            if (fixBindings.TryGetValue(revParam.Definition, out ElementBinding prevBind))
                            {
                                foreach (Category c in elemBind.Categories)
                                    if (prevBind.Categories.Contains(c) == false) prevBind.Categories.Insert(c);
                            }
                            else fixBindings.Add(revParam.Definition, elemBind);
                        }
                    }
                }
            }
            // A transaction opens only when at least one binding gained categories.
            if (fixBindings.Count > 0)
            {
                using (Transaction t = new Transaction(app.ActiveUIDocument.Document, CobieResources.TransactionName_UpdateParameterBindings))
                {
                    t.Start();
                    foreach (var fix in fixBindings)
                    {
                        ElementBinding bind;
                        // A fresh binding of the same kind is built from the widened category set,
                        // because ReInsert replaces the existing binding.
                        if (fix.Value is InstanceBinding)
                        {
                            bind = app.Application.Create.NewInstanceBinding(fix.Value.Categories);
                        }
                        else
                        {
                            bind = app.Application.Create.NewTypeBinding(fix.Value.Categories);
                        }
                        // A false result from ReInsert records the parameter name, which the
                        // caller shows in its warning.
                        if (!app.ActiveUIDocument.Document.ParameterBindings.ReInsert(fix.Key, bind))
                        {
                            failedBindings.Add(fix.Key.Name);
                        }
                    }
                    t.Commit();
                }
            }
            // True only when every queued rebinding succeeded, or when nothing needed rebinding.
            return failedBindings.Count == 0;
        }

        /// <summary>
        /// Determines if an Associated Schedule should be inserted into the revit document or not.
        /// 
        /// for type should always copy
        /// for family should copy if anything that uses component should pull
        /// for space same as family
        /// for systems same
        /// for floor always
        /// </summary>
        /// <param name="typ">The schedule to determine for</param>
        /// <returns></returns>
        [Localizable(false)] //These schedule names are never localized, and no references are either
        private static bool ShouldScheduleImport(ScheduleTypes typ, SettingManager stgs, out string scheduleName)
        {
            // Set before the switch so the out parameter is assigned even though the default case
            // throws.
            scheduleName = string.Empty;
            bool import;
            List<string> ignoreParams;

            switch (typ)
            {
                case ScheduleTypes.Circuits:
                    import = stgs.ElectricalCircuits;
                    scheduleName = "COBie.System (Electrical Circuits)";
                    // These names are the COBie parameters this schedule reads. If any of them has
                    // a custom mapping, the schedule is not imported (see the return below).
                    ignoreParams = [
                        "COBie",
                        "COBie.System.Name", 
                        "COBie.CreatedBy", 
                        "COBie.CreatedOn", 
                        "COBie.System.Description", 
                        "COBie.System.Category"];
                    break;

                case ScheduleTypes.Component:
                    import = stgs.Families;
                    scheduleName = "COBie.Component";
                    ignoreParams = [
                        "COBie",
                        "COBie.Component.Name",
                        "COBie.CreatedBy",
                        "COBie.CreatedOn",
                        "COBie.Type.Name",
                        "COBie.Space.Name",
                        "COBie.Component.Description",
                        "COBie.Component.SerialNumber",
                        "COBie.Component.InstallationDate",
                        "COBie.Component.WarrantyStartDate",
                        "COBie.Component.TagNumber",
                        "COBie.Component.BarCode",
                        "COBie.Component.AssetIdentifier"];
                    break;

                case ScheduleTypes.Doors:
                    import = stgs.Doors;
                    scheduleName = "COBie.Component (Doors)";
                    ignoreParams = [
                        "COBie",
                        "COBie.Component.Name",
                        "COBie.CreatedBy",
                        "COBie.CreatedOn",
                        "COBie.Space.Name",
                        "COBie.Component.Description",
                        "COBie.Component.SerialNumber",
                        "COBie.Component.InstallationDate",
                        "COBie.Component.WarrantyStartDate",
                        "COBie.Component.TagNumber",
                        "COBie.Component.BarCode",
                        "COBie.Component.AssetIdentifier"];
                    break;

                case ScheduleTypes.Ducts:
                    import = stgs.DuctSystems;
                    scheduleName = "COBie.System (Duct Systems)";
                    ignoreParams = [
                        "COBie",
                        "COBie.System.Name",
                        "COBie.CreatedBy",
                        "COBie.CreatedOn",
                        "COBie.System.Description",
                        "COBie.System.Category"];
                    break;

                case ScheduleTypes.Floor:
                    import = stgs.Levels;
                    scheduleName = "COBie.Floor";
                    ignoreParams = [
                        "COBie",
                        "COBie.Floor.Name",
                        "COBie.CreatedBy",
                        "COBie.CreatedOn",
                        "COBie.Floor.Category",
                        "COBie.Floor.Description",
                        "COBie.Floor.Elevation",
                        "COBie.Floor.Height"];
                    break;

                case ScheduleTypes.Pipes:
                    import = stgs.PipeSystems;
                    scheduleName = "COBie.System (Piping Systems)";
                    ignoreParams = [
                        "COBie",
                        "COBie.System.Name",
                        "COBie.CreatedBy",
                        "COBie.CreatedOn",
                        "COBie.System.Description",
                        "COBie.System.Category"];
                    break;

                case ScheduleTypes.Rooms:
                    import = stgs.Rooms;
                    scheduleName = "COBie.Space (Rooms)";
                    ignoreParams = [
                        "COBie",
                        "COBie.Space.Name",
                        "COBie.Space.Category",
                        "COBie.CreatedBy",
                        "COBie.CreatedOn",
                        "COBie.Space.Description",
                        "COBie.Space.RoomTag",
                        "COBie.Space.UsableHeight",
                        "COBie.Space.GrossArea",
                        "COBie.Space.NetArea",
                        ];
                    break;

                case ScheduleTypes.Spaces:
                    import = stgs.Spaces;
                    scheduleName = "COBie.Space (Spaces)";
                    ignoreParams = [
                        "COBie",
                        "COBie.Space.Name",
                        "COBie.Space.Category",
                        "COBie.CreatedBy",
                        "COBie.CreatedOn",
                        "COBie.Space.Description",
                        "COBie.Space.RoomTag",
                        "COBie.Space.UsableHeight",
                        "COBie.Space.GrossArea",
                        "COBie.Space.NetArea"];
                    break;

                case ScheduleTypes.SwitchSystems:
                    import = stgs.SwitchSystems;
                    scheduleName = "COBie.System (Switch Systems)";
                    ignoreParams = [
                        "COBie",
                        "COBie.System.Name",
                        "COBie.CreatedBy",
                        "COBie.CreatedOn",
                        "COBie.System.Description",
                        "COBie.System.Category"];
                    break;

                case ScheduleTypes.Types:
                    import = stgs.Types;
                    scheduleName = "COBie.Type";
                    // The Types list uses the longer prefix, such as "COBie.Type.CreatedBy" rather
                    // than "COBie.CreatedBy", so its custom-mapping check matches those names.
                    ignoreParams = [
                        "COBie.Type",
                        "COBie.Type.Name",
                        "COBie.Type.CreatedBy", 
                        "COBie.Type.CreatedOn",
                        "COBie.Type.Category", 
                        "COBie.Type.Description",
                        "COBie.Type.AssetType",
                        "COBie.Type.Manufacturer",
                        "COBie.Type.ModelNumber",
                        "COBie.Type.WarrantyGuarantorParts",
                        "COBie.Type.WarrantyDurationParts",
                        "COBie.Type.WarrantyGuarantorLabor", 
                        "COBie.Type.WarrantyDurationLabor", 
                        "COBie.Type.WarrantyDurationUnit", 
                        "COBie.Type.ReplacementCost", 
                        "COBie.Type.ExpectedLife", 
                        "COBie.Type.DurationUnit",
                        "COBie.Type.WarrantyDescription",
                        "COBie.Type.NominalLength", 
                        "COBie.Type.NominalWidth", 
                        "COBie.Type.NominalHeight", 
                        "COBie.Type.ModelReference",
                        "COBie.Type.Shape",
                        "COBie.Type.Size", 
                        "COBie.Type.Color", 
                        "COBie.Type.Finish", 
                        "COBie.Type.Grade",
                        "COBie.Type.Material",
                        "COBie.Type.Constituents", 
                        "COBie.Type.Features", 
                        "COBie.Type.AccessibilityPerformance",
                        "COBie.Type.CodePerformance",
                        "COBie.Type.SustainabilityPerformance"];
                    break;

                case ScheduleTypes.Windows:
                    import = stgs.Windows;
                    scheduleName = "COBie.Component (Windows)";
                    ignoreParams = [
                        "COBie",
                        "COBie.Component.Name",
                        "COBie.CreatedBy",
                        "COBie.CreatedOn",
                        "COBie.Space.Name",
                        "COBie.Component.Description",
                        "COBie.Component.SerialNumber",
                        "COBie.Component.InstallationDate",
                        "COBie.Component.WarrantyStartDate",
                        "COBie.Component.TagNumber",
                        "COBie.Component.BarCode",
                        "COBie.Component.AssetIdentifier"];
                    break;

                default:
                    // A ScheduleTypes value without a case throws here. ImportSchedules catches it
                    // and returns it as an error, so a new enum value needs its own case.
                    throw new ArgumentOutOfRangeException(nameof(typ), typ, null);
            }

            // Example: Doors enabled under a known system while "COBie.Component.TagNumber" has a
            // custom mapping. FirstOrDefault returns that name, it is not null, and the result is
            // false, so the Doors schedule is skipped.
            return SharedRevit.ParamMap.System != ParameterSystems.CobNone //If we don't know have a system to ignore it as, copy all schedules
            ? import && ignoreParams.FirstOrDefault(x => SharedRevit.ParamMap.ParameterHasCustomMapping(x)) == null
            : import;
        }

        /// <summary>
        /// ImportSchedules walks these values with Enum.GetValues, so this order sets the order in
        /// which schedules are considered.
        /// </summary>
        private enum ScheduleTypes
        {
            Floor,
            Component,
            Doors,
            Windows,
            Rooms,
            Spaces,
            Ducts,
            Pipes,
            Circuits,
            SwitchSystems,
            Types
        }
    }

}
