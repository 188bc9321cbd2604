/*
 * Reads a classification database's spreadsheet workbook to build shared parameter definitions and
 * to find which parameter columns each system function requires. Each public entry point opens the
 * workbook through GetFile, hands it to a private overload that reads the sheets, and closes it in
 * a finally block. Parameter rows come from the "Parameters" sheet, whose header row maps column
 * titles to column letters. System sheets name their group and subtype columns, and
 * GetParameterBindingRequirements joins those names against the parsed parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using DORRENO.Revit.ClassificationManager.Common.DataModel;
using DORRENO.Revit.ClassificationManager.Common.Localization;
using DORRENO.Revit.ClassificationManager.Common.XlConnector;
using DORRENO.Revit.ClassificationManager.Common.Enums;

namespace DORRENO.Revit.ClassificationManager.Common.Services.Implementation {
    public class ParameterDataProvider : IParameterDataProvider {
        public IEnumerable <SharedParameterGroupData> GetParameters(ClassificationDatabase db) {
            XlFile file = GetFile(db);
            // The finally block closes the workbook whether parsing returns normally or throws a
            // validation error.
            try { return GetParameters(file); } finally { file.Close(); }
        }

        private List <SharedParameterGroupData> GetParameters(XlFile file) {
            // The sheet name is matched case-insensitively. A workbook without this sheet yields
            // null rather than an empty list, so callers must handle null.
            XlSheet sheet = file.Sheets.FirstOrDefault(x => string.Equals(x.SheetName, "Parameters", StringComparison.CurrentCultureIgnoreCase));
            if (sheet == null) {
                return null;
            }

            // Every parsed parameter is added to this single group with id 1.
            List<SharedParameterGroupData> groups = new List <SharedParameterGroupData> {
                new SharedParameterGroupData(1, "Classification Manager")
            };

            // Headers sit on row 3. Because the loop below pre-increments row, data reading starts
            // at row 4.
            int row = 3;
            Dictionary<string, string> headers = GetHeaders(sheet, row);
            // All six of these headers must be present. Keys are matched with the dictionary's
            // default ordinal comparer, so header text must match exactly, including case.
            if (!headers.ContainsKey("GUID") || !headers.ContainsKey("NAME") || !headers.ContainsKey("DATATYPE") || !headers.ContainsKey("*PARAM") || !headers.ContainsKey("VISIBLE") || !headers.ContainsKey("DATACATEGORY")) {
                throw new InvalidOperationException(CMResources.Error_InvalidParameterHeaders);

            }

            // Optional columns are null when their header is absent. The null checks further down
            // then fall back to default values for those fields.
            string scopeColumn = headers ["*PARAM"],
                idColumn = headers ["GUID"],
                nameColumn = headers ["NAME"],
                typeColumn = headers ["DATATYPE"],
                categoryColumn = headers ["DATACATEGORY"],
                visibleColumn = headers ["VISIBLE"],
                descriptionColumn = headers.ContainsKey("DESCRIPTION") ? headers ["DESCRIPTION"] : null,
                userModifiableColumn = headers.ContainsKey("USERMODIFIABLE") ? headers ["USERMODIFIABLE"] : null,
                hideWhenNoValueColumn = headers.ContainsKey("HIDEWHENNOVALUE") ? headers ["HIDEWHENNOVALUE"] : null,
                instanceColumn = headers.ContainsKey ("TYPE v INSTANCE") ? headers["TYPE v INSTANCE"] : null;

            // Rows are read one after another while the scope cell holds exactly "PARAM". The
            // first row with anything else, including a blank or "param", ends the scan. For
            // example, PARAM in rows 4 to 6 and a blank row 7 gives three parameters, and any
            // PARAM rows after the gap are ignored.
            while ((sheet.GetCellValue(scopeColumn, ++row) == "PARAM")) {
                // This row-specific prefix is built once and embedded in every error message for
                // the row.
                string parameterReference = String.Format (CMResources.Error_InvalidParameter_General, row);
                Guid id = this.ValidateGuid(sheet.GetCellValue (idColumn, row), string.Format(CMResources.Error_InvalidParameter_IdInvalid, parameterReference));
                // The GUID is checked against every parameter already parsed, so a repeated GUID
                // anywhere in the sheet aborts the whole load.
                if (groups.SelectMany(x => x.Parameters).Any(x => x.ID == id)) {
                    throw new InvalidOperationException(string.Format(CMResources.Error_InvalidParameter_IdDuplicate, parameterReference));
                }
                // Visible is mandatory: allowBlank is false, so a blank cell fails the integer
                // check. The value must be 0 or 1.
                bool visible =  this.ValidateBool(sheet.GetCellValue(visibleColumn, row), string.Format(CMResources.Error_InvalidParameter_VisibleNotInt, parameterReference), string.Format(CMResources.Error_InvalidParameter_VisibleOutOfRange, parameterReference), false, false);

                SharedParameterGroupData group = groups.First ();
                string name = sheet.GetCellValue(nameColumn, row),
                    type = sheet.GetCellValue(typeColumn, row),
                    category = sheet.GetCellValue(categoryColumn, row),
                    description = !String.IsNullOrEmpty(descriptionColumn) ? sheet.GetCellValue(descriptionColumn, row)?? String.Empty : String.Empty;
                // UserModifiable is true when its column is absent or the cell is blank.
                // HideWhenNoValue is false in both of those cases. A non-blank value in either
                // column must still be 0 or 1.
                bool userModifiable = String.IsNullOrEmpty(userModifiableColumn) || this.ValidateBool(sheet.GetCellValue(userModifiableColumn, row), string.Format(CMResources.Error_InvalidParameter_UserModifiableNotInt, parameterReference), string.Format(CMResources.Error_InvalidParameter_UserModifiableOutOfRange, parameterReference), true, true),
                    hideWhenNoValue = !String.IsNullOrEmpty(hideWhenNoValueColumn) && this.ValidateBool(sheet.GetCellValue(hideWhenNoValueColumn, row), string.Format(CMResources.Error_InvalidParameter_HideNotInt, parameterReference), string.Format(CMResources.Error_InvalidParameter_HideOutOfRange, parameterReference), true, false);
                
                // Instance stays null when the column is absent, the cell is blank, or the value
                // is anything other than exactly "instance" or "type". The match is
                // case-sensitive, so "Instance" also gives null.
                bool? instance = null;
                if (!String.IsNullOrEmpty(instanceColumn)) {
                    string instanceValue = sheet.GetCellValue(instanceColumn, row);
                    if (!string.IsNullOrWhiteSpace(instanceValue)) {
                        switch (instanceValue) {
                        case "instance":
                            instance = true;
                            break;
                        case "type":
                            instance = false;
                            break;
                        }
                    }
                }

                SharedParameterData parameter = new SharedParameterData(id, name, type) {
                    Visible = visible,
                    DataCategory = category,
                    Description = description,
                    UserModifiable = userModifiable,
                    HideWhenNoValue = hideWhenNoValue,
                    Instance = instance
                };
                group.Parameters.Add(parameter);
            }

            return groups;
        }

        /// <summary>
        /// Loads the requirement map from the workbook, then joins it with the given parameters
        /// using the overload below.
        /// </summary>
        public Dictionary <SharedParameterData, List <SystemFunctions>> GetParameterBindingRequirements(IEnumerable <SharedParameterData> parameters, ClassificationDatabase db) {
            Dictionary <SystemFunctions, List <string>> parameterRequirementsByFunction = GetParametersRequiredBySystems(db);
            return GetParameterBindingRequirements(parameters, parameterRequirementsByFunction);
        }

        /// <summary>
        /// Only parameters whose Name appears in some function's list become keys. Each key maps to
        /// every function that lists that name. For example, if Element lists "Group" and Space
        /// lists "Group" and "Subtype", a parameter named Group maps to both Element and Space.
        /// ToDictionary throws if the same parameter object appears twice in the input.
        /// </summary>
        public Dictionary <SharedParameterData, List <SystemFunctions>> GetParameterBindingRequirements(IEnumerable <SharedParameterData> parameters, Dictionary <SystemFunctions, List <string>> parameterRequirements) {
            //Take in a condensed list of all parameter names for quick lookups (less overhead in the LINQ queries necessary, as well).
            List <string> allParameterNames = parameterRequirements.SelectMany(x => x.Value).Distinct().ToList();

            //Calculate which parameters are required by each function...
            return parameters
                   .Where(x => allParameterNames.Contains(x.Name))
                   .ToDictionary(parameter => parameter, parameter => parameterRequirements.Where(x => x.Value.Contains(parameter.Name)).Select(x => x.Key).ToList());
        }

        public Dictionary <SystemFunctions, List <string>> GetParametersRequiredBySystems(ClassificationDatabase db) {
            XlFile file = GetFile(db);
            try { return GetParametersRequiredBySystems(file); } finally { file.Close(); }
        }

        /// <summary>
        /// Every sheet except "Instructions" and "Parameters" is treated as a system sheet.
        /// </summary>
        private Dictionary <SystemFunctions, List <string>> GetParametersRequiredBySystems(XlFile file) {
            Dictionary <SystemFunctions, List <string>> parameterRequirementsByFunction = new Dictionary <SystemFunctions, List <string>>();

            //For each system sheet, add the name of any parameter column that's rquired...
            foreach (XlSheet sheet in file.Sheets.Where(x => !string.Equals(x.SheetName, "Instructions", StringComparison.CurrentCultureIgnoreCase) && !string.Equals(x.SheetName, "Parameters", StringComparison.CurrentCultureIgnoreCase))) {
                // Cell B4 names the function and is compared in lower case. A blank or
                // unrecognised name falls to Invalid, and that sheet's columns are still collected
                // under the Invalid key.
                string functionName = sheet.GetCellValue("B", 4);
                SystemFunctions systemFunction = SystemFunctions.Invalid;
                switch (functionName?.ToLower() ?? String.Empty) {
                case "contact":
                    systemFunction = SystemFunctions.Contact;
                    break;
                case "facility":
                    systemFunction = SystemFunctions.Facility;
                    break;
                case "space":
                    systemFunction = SystemFunctions.Space;
                    break;
                case "element":
                    systemFunction = SystemFunctions.Element;
                    break;
                }
                // Several sheets with the same function share one list, so their column names are
                // merged.
                if (!parameterRequirementsByFunction.ContainsKey(systemFunction)) {
                    parameterRequirementsByFunction.Add(systemFunction, new List<string>());
                }

                List<string> parameterRequirements = parameterRequirementsByFunction[systemFunction];
                // Cells B5 and B6 hold the group and subtype column names. Blank names are
                // skipped, and duplicates are skipped using a case-sensitive check.
                string groupColumnName = sheet.GetCellValue("B", 5),
                    subtypeColumnName = sheet.GetCellValue("B", 6);

                if (!String.IsNullOrEmpty(groupColumnName) && !parameterRequirements.Contains(groupColumnName)) {
                    parameterRequirements.Add(groupColumnName);
                }
                if (!String.IsNullOrEmpty(subtypeColumnName) && !parameterRequirements.Contains(subtypeColumnName)) {
                    parameterRequirements.Add(subtypeColumnName);
                }
            }

            return parameterRequirementsByFunction;
        }

        /// <summary>
        /// Scans columns A to Z on the given row and maps each header's text to its column letter.
        /// The scan stops at the first blank cell, so a gap hides any later headers. Duplicate
        /// header text makes Add throw.
        /// </summary>
        [NotNull]
        private Dictionary<string, string> GetHeaders(XlSheet sheet, int row) {
            Dictionary <string, string> headers = new Dictionary <string, string>();

            for (int i = (int) 'A'; i <= (int) 'Z'; i++) {
                string cellReference = ((char)i).ToString();
                string value = sheet.GetCellValue (cellReference, row);
                if (string.IsNullOrWhiteSpace (value)) {
                    break;
                }
                headers.Add (value, cellReference);
            }

            return headers;
        }

        /// <summary>
        /// The errorTemplate is thrown as given, without formatting, so callers pass a message that
        /// is already formatted.
        /// </summary>
        private int ValidateInt([NotNull] string value, [NotNull] string errorTemplate) {
            int outcome;
            if (!int.TryParse (value, out outcome)) {
                throw new InvalidOperationException(errorTemplate);
            }
            return outcome;
        }

        /// <summary>
        /// Any text Guid.TryParse rejects, including an empty cell, throws with the supplied
        /// message.
        /// </summary>
        private Guid ValidateGuid([NotNull] string value, [NotNull] string errorTemplate) {
            Guid outcome;
            
            if (!Guid.TryParse(value, out outcome)) {

                throw new InvalidOperationException(errorTemplate);
            }
            return outcome;
        }

        /// <summary>
        /// A blank value returns defaultValue only when allowBlank is set. Otherwise the value must
        /// parse as an integer and be 0 or 1, which give false and true. For example, "2" throws
        /// the out-of-range message, and " " with allowBlank returns defaultValue.
        /// </summary>
        private bool ValidateBool([NotNull] string value, [NotNull] string nonIntErrorTemplate, [NotNull] string outOfRangeErrorTemplate, bool allowBlank, bool defaultValue) {
            if (allowBlank && string.IsNullOrWhiteSpace(value)) {
                return defaultValue;
            }

            int outcome = this.ValidateInt (value, nonIntErrorTemplate);
            if ((outcome != 0) && (outcome != 1)) {
                throw new InvalidOperationException(outOfRangeErrorTemplate);
            }

            return outcome == 1;
        }

        /// <summary>
        /// Path validation failures are rethrown with the title as the message and an inner
        /// exception that carries the formatted detail. Load failures are reported through
        /// LoadError and turned into an exception here. The returned file must be closed by the
        /// caller, as the public methods do in their finally blocks.
        /// </summary>
        [NotNull]
        private XlFile GetFile([NotNull] ClassificationDatabase db) {
            try	{
                db.ValidateLocalPath();
            } catch (Exception ex) {
                throw new InvalidOperationException(CMResources.Warning_ParameterLoadFailedTitle, new Exception(string.Format(CMResources.Warning_ParameterLoadFailedText, ex.Message), ex));
            }
            XlFile file = new XlFile(db.LocalPath, false);
            if (file.LoadError != null) {
                throw new Exception(string.Format(CMResources.Warning_LoadFailed, file.LoadError.UIText), file.LoadError.Ex);
            }

            return file;
        }
    }
}
