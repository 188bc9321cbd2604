/*
 * Exports the model's COBie data to an Excel workbook, either as a new file or appended to an
 * existing one. Execute checks the document, sets the shared storage document and parameter map in
 * SharedRevit, asks for the file, runs Export under a progress dialog and lists the validation
 * messages. Export calls GetSheetRows first, which builds one list of column-to-value rows per
 * sheet. It then opens or creates the file and writes each sheet with WriteSheet, in SheetColumns
 * order. The Attribute and Coordinate rows come from the element rows that GetRow records while
 * the other sheets are built.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Interop;
using System.Xml;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using BIT.GraphicElements;
using Microsoft.Win32;
using DORRENO.COBie.Core;
using DORRENO.COBie.Core.Contacts;
using DORRENO.COBie.Core.Localization;
using DORRENO.COBie.Core.Settings;
using DORRENO.Revit.ClassificationManager.Common.XlConnector;
using static BIT.GraphicElements.AutodeskMessagebox;
using static DORRENO.COBie.Core.Enums;

namespace DORRENO.COBie.Revit.Shell
{
    /// <summary>
    /// Create Spreadsheet: writes the COBie workbook of the model, as a new file or appended to an existing one.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdExport : IExternalCommand
    {
        /// <summary>
        /// The sheets in the order of the COBie workbook, each with its columns in order.
        /// </summary>
        private static readonly Dictionary<CobieSheets, ColumnTypes[]> SheetColumns = new Dictionary<CobieSheets, ColumnTypes[]>
        {
            { CobieSheets.Contact, new[] { ColumnTypes.Email, ColumnTypes.CreatedBy, ColumnTypes.CreatedOn, ColumnTypes.Category, ColumnTypes.Company, ColumnTypes.Phone, ColumnTypes.ExtSystem,
                ColumnTypes.ExtObject, ColumnTypes.ExternalId, ColumnTypes.Department, ColumnTypes.OrganizationCode, ColumnTypes.FirstName, ColumnTypes.LastName, ColumnTypes.Street,
                ColumnTypes.PoBox, ColumnTypes.Town, ColumnTypes.State, ColumnTypes.Zip, ColumnTypes.Country } },
            { CobieSheets.Facility, new[] { ColumnTypes.Name, ColumnTypes.CreatedBy, ColumnTypes.CreatedOn, ColumnTypes.Category, ColumnTypes.ProjectName, ColumnTypes.SiteName,
                ColumnTypes.LinearUnits, ColumnTypes.AreaUnits, ColumnTypes.VolumeUnits, ColumnTypes.CurrencyUnit, ColumnTypes.AreaMeasurement, ColumnTypes.ExtSystem,
                ColumnTypes.ExternalProjectObject, ColumnTypes.ExternalProjectIdentifier, ColumnTypes.ExternalSiteObject, ColumnTypes.ExternalSiteIdentifier,
                ColumnTypes.ExternalFacilityObject, ColumnTypes.ExternalFacilityIdentifier, ColumnTypes.Description, ColumnTypes.ProjectDescription, ColumnTypes.SiteDescription,
                ColumnTypes.Phase } },
            { CobieSheets.Floor, new[] { ColumnTypes.Name, ColumnTypes.CreatedBy, ColumnTypes.CreatedOn, ColumnTypes.Category, ColumnTypes.ExtSystem, ColumnTypes.ExtObject,
                ColumnTypes.ExternalId, ColumnTypes.Description, ColumnTypes.Elevation, ColumnTypes.Height } },
            { CobieSheets.Space, new[] { ColumnTypes.Name, ColumnTypes.CreatedBy, ColumnTypes.CreatedOn, ColumnTypes.Category, ColumnTypes.FloorName, ColumnTypes.Description,
                ColumnTypes.ExtSystem, ColumnTypes.ExtObject, ColumnTypes.ExternalId, ColumnTypes.RoomTag, ColumnTypes.UsableHeight, ColumnTypes.GrossArea, ColumnTypes.NetArea } },
            { CobieSheets.Zone, new[] { ColumnTypes.Name, ColumnTypes.CreatedBy, ColumnTypes.CreatedOn, ColumnTypes.Category, ColumnTypes.SpaceNames, ColumnTypes.ExtSystem,
                ColumnTypes.ExtObject, ColumnTypes.ExternalId, ColumnTypes.Description } },
            { CobieSheets.Type, new[] { ColumnTypes.Name, ColumnTypes.CreatedBy, ColumnTypes.CreatedOn, ColumnTypes.Category, ColumnTypes.Description, ColumnTypes.AssetType,
                ColumnTypes.Manufacturer, ColumnTypes.ModelNumber, ColumnTypes.WarrantyGuarantorParts, ColumnTypes.WarrantyDurationParts, ColumnTypes.WarrantyGuarantorLabor,
                ColumnTypes.WarrantyDurationLabor, ColumnTypes.WarrantyDurationUnit, ColumnTypes.ExtSystem, ColumnTypes.ExtObject, ColumnTypes.ExternalId,
                ColumnTypes.ReplacementCost, ColumnTypes.ExpectedLife, ColumnTypes.DurationUnit, ColumnTypes.WarrantyDescription, ColumnTypes.NominalLength,
                ColumnTypes.NominalWidth, ColumnTypes.NominalHeight, ColumnTypes.ModelReference, ColumnTypes.Shape, ColumnTypes.Size, ColumnTypes.Color, ColumnTypes.Finish,
                ColumnTypes.Grade, ColumnTypes.Material, ColumnTypes.Constituents, ColumnTypes.Features, ColumnTypes.AccessibilityPerformance, ColumnTypes.CodePerformance,
                ColumnTypes.SustainabilityPerformance } },
            { CobieSheets.Component, new[] { ColumnTypes.Name, ColumnTypes.CreatedBy, ColumnTypes.CreatedOn, ColumnTypes.TypeName, ColumnTypes.Space, ColumnTypes.Description,
                ColumnTypes.ExtSystem, ColumnTypes.ExtObject, ColumnTypes.ExternalId, ColumnTypes.SerialNumber, ColumnTypes.InstallationDate, ColumnTypes.WarrantyStartDate,
                ColumnTypes.TagNumber, ColumnTypes.BarCode, ColumnTypes.AssetIdentifier } },
            { CobieSheets.System, new[] { ColumnTypes.Name, ColumnTypes.CreatedBy, ColumnTypes.CreatedOn, ColumnTypes.Category, ColumnTypes.ComponentNames, ColumnTypes.ExtSystem,
                ColumnTypes.ExtObject, ColumnTypes.ExternalId, ColumnTypes.Description } },
            { CobieSheets.Attribute, new[] { ColumnTypes.Name, ColumnTypes.CreatedBy, ColumnTypes.CreatedOn, ColumnTypes.Category, ColumnTypes.SheetName, ColumnTypes.RowName,
                ColumnTypes.Value, ColumnTypes.Unit, ColumnTypes.ExtSystem, ColumnTypes.ExtObject, ColumnTypes.ExternalId, ColumnTypes.Description, ColumnTypes.AllowedValues } },
            { CobieSheets.Coordinate, new[] { ColumnTypes.Name, ColumnTypes.CreatedBy, ColumnTypes.CreatedOn, ColumnTypes.Category, ColumnTypes.SheetName, ColumnTypes.RowName,
                ColumnTypes.CoordinateXAxis, ColumnTypes.CoordinateYAxis, ColumnTypes.CoordinateZAxis, ColumnTypes.ExtSystem, ColumnTypes.ExtObject, ColumnTypes.ExternalId,
                ColumnTypes.ClockwiseRotation, ColumnTypes.ElevationalRotation, ColumnTypes.YawRotation } }
        };

        /// <summary>
        /// Returns Failed for an invalid document, unreachable storage or a file that could not be
        /// written, and Cancelled when the user cancels either prompt.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            if (!SharedRevit.ValidateDocument(doc))
            {
                return Result.Failed;
            }

            // MyXS must be set for this document before it is read; null means extensible storage
            // could not be used.
            SharedRevit.SetXsDocument(doc);
            if (SharedRevit.MyXS == null)
            {
                Show(CobieResources.Application_Title_Short, CobieResources.Warning_FailedTitle, CobieResources.Warning_ExtensibleStorageFailed,
                    AutodeskMessageboxImages.Warning, null, AutodeskMessageboxResults.OK, AutodeskMessageboxResults.OK);
                return Result.Failed;
            }

            // Export and its helpers read SharedRevit.ParamMap, so it must be set before Export
            // runs.
            SharedRevit.ParamMap = SharedRevit.GetParameterMap(doc, SharedRevit.MyXS);

            // The built-in overwrite prompt is off because an existing file gets the Yes/No/Cancel
            // prompt below.
            SaveFileDialog dlg = new SaveFileDialog
            {
                Title = CobieResources.Label_CreateSpreadsheet,
                Filter = "Excel (*.xlsx)|*.xlsx",
                FileName = doc.Title,
                OverwritePrompt = false
            };
            if (dlg.ShowDialog() != true)
            {
                return Result.Cancelled;
            }

            // an existing file: append to it (Yes) or replace it with a new file (No)
            bool append = false;
            // A new file is never appended to; only an existing one asks the question.
            if (File.Exists(dlg.FileName))
            {
                AutodeskMessageboxResults res = Show(CobieResources.Application_Title_Short, CobieResources.Label_ExportType, CobieResources.Label_ExportOption_Append + "?",
                    AutodeskMessageboxImages.Question, new[] { AutodeskMessageboxResults.Yes, AutodeskMessageboxResults.No, AutodeskMessageboxResults.Cancel },
                    AutodeskMessageboxResults.Yes, AutodeskMessageboxResults.Cancel);
                if (res == AutodeskMessageboxResults.Cancel)
                {
                    return Result.Cancelled;
                }

                append = res == AutodeskMessageboxResults.Yes;
            }

            // Show, not ShowDialog, so the export can run while the dialog is displayed; the
            // finally block closes it even when Export throws.
            Dlg_Progress progressDialog = new Dlg_Progress();
            new WindowInteropHelper(progressDialog).Owner = Process.GetCurrentProcess().MainWindowHandle;
            progressDialog.Show();
            List<string> errors;
            try
            {
                errors = Export(doc, dlg.FileName, append, progressDialog.UpdateProgress);
            }
            finally
            {
                progressDialog.Close();
            }

            // Export returns null after it has already shown why the file could not be opened or
            // saved.
            if (errors == null)
            {
                return Result.Failed;
            }

            // Validation messages do not stop the export; by this point the file is already
            // written, and the messages are only listed.
            if (errors.Count > 0)
            {
                ErrorDialogVM errVM = new ErrorDialogVM { Description = CobieResources.Validation_ExportValidationDescription };
                errors.ForEach(errVM.Errors.Add);
                new Dlg_ErrorList(errVM).ShowDialog();
            }

            // Process.Start opens the workbook with the application registered for .xlsx; a
            // failure is reported, not thrown.
            if (Show(CobieResources.Application_Title_Short, CobieResources.Info_ExportSuccess, CobieResources.Info_ExportSuccessQuestion, AutodeskMessageboxImages.Question,
                    new[] { AutodeskMessageboxResults.Yes, AutodeskMessageboxResults.No }, AutodeskMessageboxResults.Yes, AutodeskMessageboxResults.No) == AutodeskMessageboxResults.Yes)
            {
                try
                {
                    Process.Start(dlg.FileName);
                }
                catch (Exception ex)
                {
                    Show(CobieResources.Application_Title_Short, CobieResources.Warning_ExcelOpenFailed, ex.Message, AutodeskMessageboxImages.Warning, null,
                        AutodeskMessageboxResults.OK, AutodeskMessageboxResults.OK);
                }
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Writes the COBie sheets of the document into the workbook at filePath: a new workbook, or the rows added under those of
        /// an existing one (columns found by their headers). Returns the validation messages, or null when the file could not be written.
        /// </summary>
        internal static List<string> Export(Document doc, string filePath, bool append, Action<double, string> progress)
        {
            // Progress runs from 0 to 100: gathering data, then opening the file at 20, then 8 per
            // sheet, then finalizing.
            progress(0, CobieResources.ProgressSteps_GatheringData);
            List<string> errors = new List<string>();
            // All data is gathered before the file is touched, so a model error cannot leave the
            // file open.
            Dictionary<CobieSheets, List<Dictionary<ColumnTypes, string>>> data = GetSheetRows(doc, errors);

            progress(20, append ? CobieResources.ProgressSteps_OpeningExport : CobieResources.ProgressSteps_CreatingExport);
            // The existence check comes before XlFile is constructed; when not appending, a
            // failure on an existing file gets the fixed overwrite description instead of the file
            // error text.
            bool existed = File.Exists(filePath);
            // Appending opens the existing file; otherwise a new workbook is created with the
            // Contact tab name.
            XlFile file = append ? new XlFile(filePath, true) : new XlFile(filePath, GetSpreadsheetTabName(CobieSheets.Contact));
            if (file.LoadError != null)
            {
                Show(CobieResources.Application_Title_Short,
                    append ? CobieResources.Warning_FileReadFailed : existed ? CobieResources.Warning_OverwriteFailedMainText : CobieResources.Warning_SaveFileFailed,
                    append || !existed ? file.LoadError.UIText : CobieResources.Warning_OverwriteFailedDescription,
                    AutodeskMessageboxImages.Warning, null, AutodeskMessageboxResults.OK, AutodeskMessageboxResults.OK);
                return null;
            }

            // SheetColumns has 10 sheets, so the step goes 28, 36, … up to 100 for the last one.
            double step = 20;
            foreach (KeyValuePair<CobieSheets, ColumnTypes[]> sheet in SheetColumns)
            {
                progress(step += 8, GetProgressText(sheet.Key));
                // A sheet that throws, for example from SetCell, is reported as one message and
                // the remaining sheets are still written; its rows may be partly written.
                try
                {
                    // data has a key for every sheet in SheetColumns because GetSheetRows builds
                    // it from those keys.
                    WriteSheet(file, sheet.Key, sheet.Value, data[sheet.Key], append, errors);
                }
                catch (Exception ex)
                {
                    errors.Add($"{GetSpreadsheetTabName(sheet.Key)}: {CobieResources.Warning_Export_SheetError} ({ex.Message})");
                }
            }

            progress(100, CobieResources.ProgressSteps_Finalizing);
            try
            {
                // The workbook is saved on Close; if that fails, no validation list is shown and
                // Execute returns Failed.
                file.Close();
            }
            catch (Exception ex)
            {
                SharedData.Log.AddLine("Exception saving the COBie spreadsheet:\r\n" + ex, "Exp", true);
                Show(CobieResources.Application_Title_Short, CobieResources.Warning_SaveFileFailed, ex.Message, AutodeskMessageboxImages.Warning, null,
                    AutodeskMessageboxResults.OK, AutodeskMessageboxResults.OK);
                return null;
            }

            return errors;
        }

        /// <summary>
        /// The rows of every sheet: the contacts and zones in storage, and the exported elements with the values of their mapped
        /// COBie parameters. Adds the validation messages to errors.
        /// </summary>
        private static Dictionary<CobieSheets, List<Dictionary<ColumnTypes, string>>> GetSheetRows(Document doc, List<string> errors)
        {
            // The same settings decide the zone ID style, the list options, whether system members
            // become components, the checked attributes and the coordinate style.
            SettingManager settings = SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap);
            // Every sheet starts with an empty list, so data[sheet] lookups never miss, even for
            // sheets with no rows.
            Dictionary<CobieSheets, List<Dictionary<ColumnTypes, string>>> data = SheetColumns.Keys.ToDictionary(x => x, x => new List<Dictionary<ColumnTypes, string>>());
            // Each row made by GetRow is recorded with its sheet and element, and later yields
            // that element's Attribute and Coordinate rows.
            List<Tuple<CobieSheets, Element, Dictionary<ColumnTypes, string>>> exported = new List<Tuple<CobieSheets, Element, Dictionary<ColumnTypes, string>>>();
            // SharedRevit adds to this list by ref the names of mapped parameters it could not
            // find; they are reported once at the end.
            List<string> errorParams = new List<string>();

            // A failed read gives an empty cell, and its message is added to errors only once,
            // however many elements fail the same way.
            string Value(Element e, string rootParameterName)
            {
                try
                {
                    return SharedRevit.GetExportParameterValue(e, rootParameterName, SharedRevit.ParamMap, SharedRevit.MyXS, ref errorParams);
                }
                catch (Exception ex)
                {
                    if (!errors.Contains(ex.Message))
                    {
                        errors.Add(ex.Message);
                    }

                    return string.Empty;
                }
            }

            // the elements of the categories of a mapping that are to be exported
            List<Element> Exported(string rootParameterName, bool types)
            {
                // The categories come from the mapping of the given root parameter; with no such
                // mapping there are no elements. The types flag picks either element types or
                // instances, and ShouldElementExport removes the rest.
                return (SharedRevit.ParamMap.Mappings.FirstOrDefault(x => x.RootParameterName == rootParameterName)?.BICategories ?? new List<int>())
                    .SelectMany(x => new FilteredElementCollector(doc).OfCategory((BuiltInCategory)x).Where(e => (e is ElementType) == types))
                    .Where(x => SharedRevit.ShouldElementExport(x, SharedRevit.MyXS, SharedRevit.ParamMap)).ToList();
            }

            // an element's row: the mapped columns of the sheet (and of all sheets) that apply to its category, and its external id
            Dictionary<ColumnTypes, string> GetRow(CobieSheets sheet, Element e)
            {
                Dictionary<ColumnTypes, string> row = new Dictionary<ColumnTypes, string>();
                // A mapping counts if it is for this sheet, or for all sheets and its instance
                // flag matches the element (instance mappings for instances, type mappings for
                // types). The element's category must be among its categories. ExternalId is
                // skipped here because it is set below.
                foreach (ParameterMapping pm in SharedRevit.ParamMap.Mappings.Where(x => x.ColumnType != ColumnTypes.ExternalId &&
                             (x.SheetType == sheet || (x.SheetType == CobieSheets.All && x.IsInstance != (e is ElementType))) && x.BICategories.Contains(e.Category.Id.IntegerValue)))
                {
                    row[pm.ColumnType] = Value(e, pm.RootParameterName);
                }

                // The Facility sheet has no ExternalId column, so the project information's ID
                // goes to ExternalFacilityIdentifier.
                row[sheet == CobieSheets.Facility ? ColumnTypes.ExternalFacilityIdentifier : ColumnTypes.ExternalId] =
                    SharedRevit.GetExportID(e, ref errorParams, SharedRevit.ParamMap, SharedRevit.MyXS);
                exported.Add(Tuple.Create(sheet, e, row));
                return row;
            }

            // a row that lists names, as one delimited cell or one row per name
            void AddListed(CobieSheets sheet, Dictionary<ColumnTypes, string> row, ColumnTypes column, List<string> names, ListOptions option)
            {
                // For example, with names "101" and "102": the delimited option gives one row with
                // "101,102". Otherwise there are two copies of the row, one with each name. With
                // fewer than two names, there is always one row, and an empty list leaves the cell
                // empty.
                if (option == ListOptions.AsDelimitedList || names.Count < 2)
                {
                    row[column] = string.Join(",", names);
                    data[sheet].Add(row);
                    return;
                }

                foreach (string name in names)
                {
                    // Each name gets its own copy of the row, so the rows do not share one
                    // dictionary.
                    data[sheet].Add(new Dictionary<ColumnTypes, string>(row) { [column] = name });
                }
            }

            // Contact rows come straight from storage: each contact's fields, keyed by their
            // column type.
            ContactDialogVM contacts = SharedRevit.MyXS.GetContactVM(SharedRevit.ParamMap);
            foreach (Contact c in contacts.Contacts)
            {
                data[CobieSheets.Contact].Add(c.AllFields.ToDictionary(x => x.DataType, x => x.Value));
            }

            // Blank emails give one message for the sheet, not one per contact.
            if (contacts.Contacts.Any(x => string.IsNullOrEmpty(x.EmailText)))
            {
                errors.Add($"{GetSpreadsheetTabName(CobieSheets.Contact)}: {CobieResources.Validation_Export_ContactBlankEmail}");
            }

            // Emails are compared in lower case, so two addresses that differ only in case count
            // as a duplicate; there is one message per repeated address.
            foreach (IGrouping<string, Contact> same in contacts.Contacts.Where(x => !string.IsNullOrEmpty(x.EmailText)).GroupBy(x => x.EmailText.ToLower()).Where(x => x.Count() > 1))
            {
                errors.Add($"{GetSpreadsheetTabName(CobieSheets.Contact)}: {CobieResources.Validation_Export_EmailDuplication} ({same.Key})");
            }

            // The Facility sheet always has exactly one row, from the project information.
            data[CobieSheets.Facility].Add(GetRow(CobieSheets.Facility, doc.ProjectInformation));
            foreach (Element e in Exported("COBie.Floor.Name", false))
            {
                data[CobieSheets.Floor].Add(GetRow(CobieSheets.Floor, e));
            }

            foreach (Element e in Exported("COBie.Space.Name", false))
            {
                Dictionary<ColumnTypes, string> row = GetRow(CobieSheets.Space, e);
                // The floor name is the level's own mapped COBie.Floor.Name value, so it matches
                // the Floor sheet's Name.
                row[ColumnTypes.FloorName] = Value(doc.GetElement(e.LevelId), "COBie.Floor.Name");
                data[CobieSheets.Space].Add(row);
            }

            // Zones are kept in their own storage field as XML; with none stored, the Zone sheet
            // stays empty.
            string zonesXml = SharedRevit.MyXS.XSMgrZones.GetFieldData("Zones", !doc.IsLinked, CobieResources.TransactionName_SetExtensible);
            if (!string.IsNullOrEmpty(zonesXml))
            {
                XmlDocument xZones = new XmlDocument();
                xZones.LoadXml(zonesXml);
                // GetElementsByTagName finds Zone elements at any depth of the XML.
                List<XmlElement> zones = xZones.GetElementsByTagName("Zone").OfType<XmlElement>().ToList();
                foreach (XmlElement zone in zones)
                {
                    Dictionary<ColumnTypes, string> row = new Dictionary<ColumnTypes, string>
                    {
                        { ColumnTypes.Name, zone.GetAttribute("Name") },
                        { ColumnTypes.CreatedBy, zone.GetAttribute("CreatedBy") },
                        { ColumnTypes.CreatedOn, zone.GetAttribute("CreatedOn") },
                        { ColumnTypes.Category, zone.GetAttribute("Category") },
                        { ColumnTypes.Description, zone.GetAttribute("Description") },
                        { ColumnTypes.ExternalId, zone.GetAttribute(settings.IDType == IDStyle.Mapped ? "ExternalID" : "ID") }
                    };
                    // Each child of a zone holds a space's ID. The space's name is read through
                    // its mapped COBie.Space.Name value, so it matches the Space sheet.
                    AddListed(CobieSheets.Zone, row, ColumnTypes.SpaceNames,
                        zone.ChildNodes.OfType<XmlElement>().Select(x => Value(doc.GetElement(x.GetAttribute("ID")), "COBie.Space.Name")).ToList(), settings.ListOptionZones);
                }

                // Zones with an empty name are not counted as duplicates.
                foreach (IGrouping<string, XmlElement> same in zones.GroupBy(x => x.GetAttribute("Name")).Where(x => x.Key.Length > 0 && x.Count() > 1))
                {
                    errors.Add($"{GetSpreadsheetTabName(CobieSheets.Zone)}: {CobieResources.Validation_Export_NameDuplicationZones} ({same.Key})");
                }
            }

            // Types are the element types of the categories mapped for COBie.Type.
            foreach (Element e in Exported("COBie.Type", true))
            {
                data[CobieSheets.Type].Add(GetRow(CobieSheets.Type, e));
            }

            // the components: the exported instances, and with ComponentsInSystems every member of an exported system
            List<Element> systems = Exported("COBie.System.Name", false);
            // Components are the exported instances of the type categories. With
            // ComponentsInSystems, they also include the members of exported systems, minus
            // members with no category or whose category name contains the placeholder label.
            // Grouping by element id keeps the first of any repeats, so a member that is also an
            // instance appears once.
            List<Element> components = Exported("COBie.Type", false)
                .Concat(settings.ComponentsInSystems ? systems.SelectMany(GetSystemMembers)
                    .Where(x => x.Category != null && !x.Category.Name.ToLower().Contains(CobieResources.Label_Placeholder.ToLower())) : new List<Element>())
                .GroupBy(x => x.Id.IntegerValue).Select(x => x.First()).ToList();
            foreach (Element e in components)
            {
                Dictionary<ColumnTypes, string> row = GetRow(CobieSheets.Component, e);
                // The type name is the element type's mapped COBie.Type.Name value, matching the
                // Type sheet.
                row[ColumnTypes.TypeName] = Value(doc.GetElement(e.GetTypeId()), "COBie.Type.Name");
                data[CobieSheets.Component].Add(row);
            }

            // A system lists only members that are also component rows. For example, a duct system
            // whose network holds an exported fan and a placeholder lists only the fan.
            List<int> componentIds = components.Select(x => x.Id.IntegerValue).ToList();
            foreach (Element e in systems)
            {
                AddListed(CobieSheets.System, GetRow(CobieSheets.System, e), ColumnTypes.ComponentNames,
                    GetSystemMembers(e).Where(x => componentIds.Contains(x.Id.IntegerValue)).Select(x => Value(x, "COBie.Component.Name")).ToList(), settings.ListOptionComponents);
            }

            // Elements are used in the order GetRow recorded them; each one's sheet sets the
            // SheetName of its Attribute and Coordinate rows.
            foreach (Tuple<CobieSheets, Element, Dictionary<ColumnTypes, string>> item in exported.ToList())
            {
                AddAttributes(data[CobieSheets.Attribute], item.Item1, item.Item2, item.Item3, settings, ref errorParams);
                AddCoordinates(data[CobieSheets.Coordinate], item.Item1, item.Item2, item.Item3, settings);
            }

            // validation: required values, unique names, parameters the mappings name
            foreach (KeyValuePair<CobieSheets, List<Dictionary<ColumnTypes, string>>> sheet in data)
            {
                string tab = GetSpreadsheetTabName(sheet.Key);
                // Only the required columns that the sheet actually has are checked; Contact has
                // no Name column. Each column gives at most one message per sheet, however many
                // rows miss it.
                foreach (ColumnTypes column in new[] { ColumnTypes.Name, ColumnTypes.CreatedBy, ColumnTypes.CreatedOn }.Where(x => SheetColumns[sheet.Key].Contains(x)))
                {
                    if (sheet.Value.Any(x => string.IsNullOrEmpty(GetCell(x, column))))
                    {
                        errors.Add($"{tab}: {CobieResources.Validation_Export_RequiredParameterNotSet} ({GetSpreadsheetHeader(column)})");
                    }
                }

                // Names must be unique only on these four sheets; empty names are left to the
                // required-value check.
                if (sheet.Key == CobieSheets.Floor || sheet.Key == CobieSheets.Space || sheet.Key == CobieSheets.Type || sheet.Key == CobieSheets.Component)
                {
                    foreach (IGrouping<string, string> same in sheet.Value.Select(x => GetCell(x, ColumnTypes.Name)).GroupBy(x => x).Where(x => x.Key.Length > 0 && x.Count() > 1))
                    {
                        errors.Add($"{tab}: {CobieResources.Validation_Export_NameDuplication} ({same.Key})");
                    }
                }
            }

            // All missing parameters go into one message, in the order they were first met.
            if (errorParams.Count > 0)
            {
                errors.Add($"{CobieResources.Validation_Export_ParametersNotFound} ({string.Join(", ", errorParams)})");
            }

            return data;
        }

        /// <summary>
        /// The Attribute rows of an exported element: the parameters the settings check for its category.
        /// </summary>
        private static void AddAttributes(List<Dictionary<ColumnTypes, string>> rows, CobieSheets sheet, Element e, Dictionary<ColumnTypes, string> row, SettingManager settings, ref List<string> errorParams)
        {
            // An element with no category, or a category with no attribute settings, gives no
            // Attribute rows.
            CategoryParameterData cat = settings.Attributes.FirstOrDefault(x => x.BicId == e.Category?.Id.IntegerValue);
            if (cat == null)
            {
                return;
            }

            // Only the checked parameters of the list matching the element's kind are used: type
            // lists for element types, instance lists for instances.
            foreach (ParameterData pd in cat.ParamLists.Where(x => x.ParamType == (e is ElementType ? ParameterTypes.Type : ParameterTypes.Instance)).SelectMany(x => x.Params).Where(x => x.IsChecked))
            {
                // A checked parameter that this element lacks is skipped without a message.
                Parameter p = e.LookupParameter(pd.ParamName);
                if (p == null)
                {
                    continue;
                }

                // The attribute row takes its creator, date and row name from the element's own
                // sheet row, linking it back to that row.
                rows.Add(new Dictionary<ColumnTypes, string>
                {
                    { ColumnTypes.Name, pd.ParamName },
                    { ColumnTypes.CreatedBy, GetCell(row, ColumnTypes.CreatedBy) },
                    { ColumnTypes.CreatedOn, GetCell(row, ColumnTypes.CreatedOn) },
                    { ColumnTypes.SheetName, GetSpreadsheetTabName(sheet) },
                    { ColumnTypes.RowName, GetCell(row, ColumnTypes.Name) },
                    { ColumnTypes.Value, SharedRevit.GetParamValue(settings, p, false, false, string.Empty, ref errorParams) }
                });
            }
        }

        /// <summary>
        /// The Coordinate rows of an exported floor, space or component: the corners of its bounding box, or its location point
        /// or line ends, as the settings choose for its kind.
        /// </summary>
        private static void AddCoordinates(List<Dictionary<ColumnTypes, string>> rows, CobieSheets sheet, Element e, Dictionary<ColumnTypes, string> row, SettingManager settings)
        {
            // Only floors, spaces and components have coordinates.
            if (sheet != CobieSheets.Floor && sheet != CobieSheets.Space && sheet != CobieSheets.Component)
            {
                return;
            }

            // Each kind has its own setting, and rooms and MEP spaces on the Space sheet have
            // separate ones.
            bool byBox = sheet == CobieSheets.Floor ? settings.FloorsByBoundingBox
                : sheet == CobieSheets.Space ? (e is Room ? settings.RoomsByBoundingBox : settings.SpacesByBoundingBox)
                : settings.FamilyByBoundingBox;
            // get_BoundingBox(null) asks for the model bounding box; if there is none, the
            // location is used as if the bounding box option were off.
            BoundingBoxXYZ box = byBox ? e.get_BoundingBox(null) : null;
            List<Tuple<string, string, XYZ>> points = new List<Tuple<string, string, XYZ>>();
            // A bounding box gives two rows: the lower-left (Min) and upper-right (Max) corners.
            if (box != null)
            {
                points.Add(Tuple.Create(CobieResources.Label_BoundingBoxCorner_LowerLeft, CobieResources.Label_BoundingBoxTag_LowerLeft, box.Min));
                points.Add(Tuple.Create(CobieResources.Label_BoundingBoxCorner_UpperRight, CobieResources.Label_BoundingBoxTag_UpperRight, box.Max));
            }
            else if (e.Location is LocationPoint lp)
            {
                points.Add(Tuple.Create(CobieResources.Label_Point, CobieResources.Label_PointTag, lp.Point));
            }
            else if (e.Location is LocationCurve lc)
            {
                points.Add(Tuple.Create(CobieResources.Label_LineEnd_One, CobieResources.Label_LineTag_EndOne, lc.Curve.GetEndPoint(0)));
                points.Add(Tuple.Create(CobieResources.Label_LineEnd_Two, CobieResources.Label_LineTag_EndTwo, lc.Curve.GetEndPoint(1)));
            }
            else if (e is Level lv)
            {
                points.Add(Tuple.Create(CobieResources.Label_Point, CobieResources.Label_PointTag, new XYZ(0, 0, lv.Elevation)));
            }

            // Internal lengths are converted to the export units and written with the invariant
            // culture, so the decimal separator is always a point.
            string Coordinate(double value) => SharedRevit.GetConvertedUnit(UnitTypes.Linear, value, e.Document, settings).ToString(CultureInfo.InvariantCulture);
            foreach (Tuple<string, string, XYZ> point in points)
            {
                rows.Add(new Dictionary<ColumnTypes, string>
                {
                    { ColumnTypes.Name, point.Item1 },
                    { ColumnTypes.CreatedBy, GetCell(row, ColumnTypes.CreatedBy) },
                    { ColumnTypes.CreatedOn, GetCell(row, ColumnTypes.CreatedOn) },
                    { ColumnTypes.Category, point.Item2 },
                    { ColumnTypes.SheetName, GetSpreadsheetTabName(sheet) },
                    { ColumnTypes.RowName, GetCell(row, ColumnTypes.Name) },
                    { ColumnTypes.CoordinateXAxis, Coordinate(point.Item3.X) },
                    { ColumnTypes.CoordinateYAxis, Coordinate(point.Item3.Y) },
                    { ColumnTypes.CoordinateZAxis, Coordinate(point.Item3.Z) }
                });
            }
        }

        /// <summary>
        /// Writes the rows of a sheet under its last used row; the sheet and its header row are made when the workbook lacks them.
        /// </summary>
        private static void WriteSheet(XlFile file, CobieSheets sheetType, ColumnTypes[] columns, List<Dictionary<ColumnTypes, string>> rows, bool append, List<string> errors)
        {
            string tab = GetSpreadsheetTabName(sheetType);
            // The sheet is looked up by its tab name. When appending, a missing sheet is reported
            // and then created, so its rows are still written.
            XlSheet sheet = file.GetSheet(tab);
            if (sheet == null)
            {
                if (append)
                {
                    errors.Add($"{tab}: {CobieResources.Warning_SheetNotFound}");
                }

                sheet = file.AddNewSheet(tab);
            }

            // Headers are written only to a sheet without a first row, in SheetColumns order from
            // column A; an existing header row is left as it is.
            if (sheet.GetRow(1) == null)
            {
                for (int i = 0; i < columns.Length; i++)
                {
                    SetCell(sheet, GetColumnName(i), 1, GetSpreadsheetHeader(columns[i], sheetType == CobieSheets.Facility));
                }
            }

            // the column of each header of the sheet
            Dictionary<ColumnTypes, string> letters = new Dictionary<ColumnTypes, string>();
            // Row 1 is read back even after it was just written, giving header text and column
            // letter. Columns are therefore found by header, not position, and the first of any
            // repeated header wins.
            foreach (KeyValuePair<string, string> header in sheet.GetCellDataForRow(1))
            {
                ColumnTypes? column = GetColumnType(header.Key);
                if (column != null && !letters.ContainsKey(column.Value))
                {
                    letters.Add(column.Value, header.Value);
                }
            }

            // Columns without a known header are reported, and their values are not written.
            List<ColumnTypes> missing = columns.Where(x => !letters.ContainsKey(x)).ToList();
            if (missing.Count > 0)
            {
                errors.Add($"{tab}: {CobieResources.Validation_Export_MissingColumns} ({string.Join(", ", missing.Select(x => GetSpreadsheetHeader(x, sheetType == CobieSheets.Facility)))})");
            }

            // Writing starts under the lowest used cell in any known column, or under the header
            // when there are none. For example, a header-only sheet gets rows from 2; if column C
            // was last used at row 15, rows start at 16.
            uint rowIndex = letters.Values.Select(sheet.GetLastUsedCell).DefaultIfEmpty(1u).Max();
            foreach (Dictionary<ColumnTypes, string> row in rows)
            {
                rowIndex++;
                // Empty values leave the cell untouched.
                foreach (KeyValuePair<ColumnTypes, string> cell in row.Where(x => !string.IsNullOrEmpty(x.Value) && letters.ContainsKey(x.Key)))
                {
                    SetCell(sheet, letters[cell.Key], rowIndex, cell.Value);
                }
            }
        }

        /// <summary>
        /// A failed cell write becomes an exception, which Export catches per sheet and reports as
        /// one message.
        /// </summary>
        private static void SetCell(XlSheet sheet, string column, uint row, string value)
        {
            XlError err = sheet.SetCellValue(column, row, value, false);
            if (err != null)
            {
                throw new Exception(CobieResources.Error_WorksheetExportFailed + " " + err.UIText, err.Ex);
            }
        }

        private static string GetCell(Dictionary<ColumnTypes, string> row, ColumnTypes column)
        {
            // A missing or null value reads as empty, so the checks and copies above never see
            // null.
            return row.TryGetValue(column, out string value) && value != null ? value : string.Empty;
        }

        /// <summary>
        /// The column letters of a zero-based column index: A..Z, AA...
        /// </summary>
        private static string GetColumnName(int index)
        {
            // For example: index 0 gives "A" and 25 gives "Z". Index 26 becomes 27, which gives
            // 'A' with 1 left over, which gives another 'A', so "AA". The Type sheet's 35 columns
            // run to "AI".
            string name = string.Empty;
            for (index++; index > 0; index = (index - 1) / 26)
            {
                name = (char)('A' + (index - 1) % 26) + name;
            }

            return name;
        }

        /// <summary>
        /// MechanicalSystem and PipingSystem are matched before MEPSystem so they use their
        /// networks; any other MEPSystem uses its Elements, and elements that are not MEP systems
        /// have no members.
        /// </summary>
        private static IEnumerable<Element> GetSystemMembers(Element system)
        {
            switch (system)
            {
                case MechanicalSystem mBase:
                    return mBase.DuctNetwork.Cast<Element>();

                case PipingSystem ppBase:
                    return ppBase.PipingNetwork.Cast<Element>();

                case MEPSystem mep:
                    return mep.Elements.Cast<Element>();

                default:
                    return new List<Element>();
            }
        }

        /// <summary>
        /// Attribute and Coordinate have no case of their own and use the generic text with the tab
        /// name.
        /// </summary>
        private static string GetProgressText(CobieSheets sheet)
        {
            switch (sheet)
            {
                case CobieSheets.Contact:
                    return CobieResources.ProgressSteps_FillingContacts;
                case CobieSheets.Facility:
                    return CobieResources.ProgressSteps_FillingFacility;
                case CobieSheets.Floor:
                    return CobieResources.ProgressSteps_FillingFloor;
                case CobieSheets.Space:
                    return CobieResources.ProgressSteps_FillingSpace;
                case CobieSheets.Zone:
                    return CobieResources.ProgressSteps_FillingZone;
                case CobieSheets.Type:
                    return CobieResources.ProgressSteps_FillingType;
                case CobieSheets.Component:
                    return CobieResources.ProgressSteps_FillingComponent;
                case CobieSheets.System:
                    return CobieResources.ProgressSteps_FillingSystem;
                default:
                    return CobieResources.ProgressStep_FillingWorksheet + " " + GetSpreadsheetTabName(sheet);
            }
        }
    }
}
