/*
 * Builds a temporary shared-parameter file from group data, works out which of its definitions a
 * document still lacks, and binds those into the document. The expected order is
 * CreateTempSharedParametersFile, then GetParametersRequiredToAdd with the returned file, then
 * BindSharedParameters with the resulting dictionary keyed by SystemFunctions. Creating the file
 * leaves the application's SharedParametersFilename pointing at the new temp file. Binding runs in
 * one transaction and reports per-definition problems through two out lists rather than throwing;
 * it throws only when the transaction cannot start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using DORRENO.Revit.ClassificationManager.Common.DataModel;
using DORRENO.Revit.ClassificationManager.Common.Enums;
using DORRENO.Revit.ClassificationManager.Common.Localization;

namespace DORRENO.Revit.ClassificationManager.Services.Implementation
{
    internal class SharedParameterInterface : ISharedParameterInterface
    {
        /// <summary>
        /// Groups are created in ascending ID order, and each parameter's ID becomes its definition
        /// GUID, so the same input data always yields the same GUIDs. An unparseable DataType
        /// throws midway and leaves the file partly built.
        /// </summary>
        public DefinitionFile CreateTempSharedParametersFile(IEnumerable<SharedParameterGroupData> parameterGroups, Autodesk.Revit.ApplicationServices.Application revitApp)
        {
            //create temp file to store params
            string tempSPFile = Path.GetTempFileName();

            //set current share param file
            revitApp.SharedParametersFilename = tempSPFile;
            // Path.GetTempFileName creates a new empty file, so the groups created below start
            // from a file with no existing groups.
            var spFile = revitApp.OpenSharedParameterFile();

            //iterate through all parameter groups and create
            foreach (var parameterGroup in parameterGroups.OrderBy(x => x.ID))
            {
                var definitionGroup = spFile.Groups.Create(parameterGroup.Name);
                foreach (var parameter in parameterGroup.Parameters)
                {
                    ParameterType pType;

                    // The true flag makes the match ignore case, so "text" and "Text" both give
                    // ParameterType.Text; Enum.TryParse also accepts numeric strings. A value
                    // matching no member aborts the build with a localized error naming it.
                    if (!Enum.TryParse(parameter.DataType, true, out pType))
                    {
                        throw new InvalidOperationException(string.Format(CMResources.Error_ParameterTypeInvalid, parameter.DataType));
                    }

                    var definitionCreationOptions = new ExternalDefinitionCreationOptions(parameter.Name, pType)
                    {
                        GUID = parameter.ID,
                        UserModifiable = parameter.UserModifiable,
                        Visible = parameter.Visible
                    };

                    // Description is assigned only when non-empty; otherwise the options keep
                    // their default.
                    if (!string.IsNullOrEmpty(parameter.Description)) definitionCreationOptions.Description = parameter.Description;

                    definitionGroup.Definitions.Create(definitionCreationOptions);
                }
            }

            return spFile;
        }

        /// <summary>
        /// Definitions whose ParameterType is not in SharedRevit.SupportedParameterTypes are
        /// recorded in unsupportedTypes as "Name (Type)" and skipped. An exception from any single
        /// add or insert is caught and the name goes to bindFailures, so one bad definition does
        /// not stop the rest, and the transaction is still committed.
        /// </summary>
        public void BindSharedParameters(Document doc, Dictionary<SystemFunctions, List<ExternalDefinition>> bindings, IEnumerable<string> forceInstance, out List<string> bindFailures, out List<string> unsupportedTypes)
        {
            bindFailures = new List<string>();
            unsupportedTypes = new List<string>();

            using (var trans = new Transaction(doc, CMResources.TransactionName_AddParameters))
            {
                var ts = trans.Start();
                if (ts != TransactionStatus.Started)
                {
                    // A transaction that fails to start throws before any change, with the detail
                    // text carried in the inner exception.
                    throw new InvalidOperationException(CMResources.Warning_TransactionFailedMainText,
                        new Exception(CMResources.Warning_TransactionFailed_AddParameters));
                }

                // These three names always get instance bindings in projects, whatever
                // forceInstance holds.
                var forceVerbose = new List<string>
                                   {
                                       "Classification.System.Systems",
                                       "Classification.System.WorkResults",
                                       "Classification.System.Products"
                                   };

                CategoryUtils.Initialize(doc);

                // Materialized once because it is searched for every definition in both branches.
                var forceInstanceList = forceInstance.ToList();

                // Family documents ignore the SystemFunctions keys: every definition is added to
                // the FamilyManager under the text group, as an instance parameter when its name
                // is in forceInstance and as a type parameter otherwise.
                if (doc.IsFamilyDocument)
                {
                    foreach (var externalDefinition in bindings.SelectMany(x => x.Value))
                    {
                        if (!SharedRevit.SupportedParameterTypes.Contains(externalDefinition.ParameterType))
                        {
                            unsupportedTypes.Add($"{externalDefinition.Name} ({externalDefinition.ParameterType})");
                            continue;
                        }
                        try
                        {
                            doc.FamilyManager.AddParameter(externalDefinition,
                                BuiltInParameterGroup.PG_TEXT, forceInstanceList.Contains(externalDefinition.Name));
                        }
                        catch
                        {
                            bindFailures.Add(externalDefinition.Name);
                        }
                    }
                    // The family branch commits and returns here, so the project logic below never
                    // runs for families.
                    trans.Commit();
                    return;
                }

                //Check if they are found in custom array and force move to parameter level to avoid prompt if necessary
                foreach (var item in bindings)
                {
                    var key = item.Key;
                    foreach (var externalDefinition in item.Value)
                    {
                        if (!SharedRevit.SupportedParameterTypes.Contains(externalDefinition.ParameterType))
                        {
                            unsupportedTypes.Add($"{externalDefinition.Name} ({externalDefinition.ParameterType})");
                            continue;
                        }

                        Binding binding;
                        switch (key)
                        {
                            // Zone parameters are bound per instance to rooms, MEP spaces, HVAC
                            // zones and areas, regardless of forceInstance.
                            case SystemFunctions.Zones:
                                //Zones
                                var zoneCategory = new CategorySet();
                                zoneCategory.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_Rooms));
                                zoneCategory.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_MEPSpaces));
                                zoneCategory.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_HVAC_Zones));
                                zoneCategory.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_Areas));

                                binding = doc.Application.Create.NewInstanceBinding(zoneCategory);
                                break;
                            // Every other function binds to CategoryUtils.BindingCategories: an
                            // instance binding for forceVerbose names or names in forceInstance, a
                            // type binding otherwise. For example,
                            // "Classification.System.Products" is bound per instance even when
                            // forceInstance is empty.
                            default:
                                //Elements

                                if (forceVerbose.Contains(externalDefinition.Name))
                                {
                                    binding = doc.Application.Create.NewInstanceBinding(CategoryUtils.BindingCategories);
                                }
                                else if (forceInstanceList.Contains(externalDefinition.Name))
                                {
                                    binding = doc.Application.Create.NewInstanceBinding(CategoryUtils.BindingCategories);
                                }
                                else
                                {
                                    binding = doc.Application.Create.NewTypeBinding(CategoryUtils.BindingCategories);
                                }

                                break;
                        }

                        try
                        {
                            // Each definition is inserted on its own, so a thrown error is
                            // recorded and the loop moves on to the next definition.
                            doc.ParameterBindings.Insert(externalDefinition, binding, BuiltInParameterGroup.PG_TEXT);
                        }
                        catch
                        {
                            bindFailures.Add(externalDefinition.Name);
                        }
                    }
                }

                trans.Commit();
            }
        }

        /// <summary>
        /// Takes every definition in the file whose name appears in any requiredParameters list,
        /// drops those the document already has (a family parameter in families, a parameter
        /// binding in projects), and groups the rest under the first SystemFunctions key whose list
        /// contains the name. A name listed under two keys therefore lands only under the first key
        /// in enumeration order. Keys with nothing missing are absent, so an empty result means
        /// nothing needs adding.
        /// </summary>
        public Dictionary<SystemFunctions, List<ExternalDefinition>> GetParametersRequiredToAdd(Document doc, DefinitionFile definitionFile, Dictionary<SystemFunctions, List<string>> requiredParameters)
        {
            var parametersToAdd = new Dictionary<SystemFunctions, List<ExternalDefinition>>();
            // Definitions read from a shared-parameter file are ExternalDefinition instances,
            // which the Cast relies on.
            var allParameters = definitionFile.Groups.SelectMany(x => x.Definitions)
                .Where(x => requiredParameters.Any(y => y.Value.Contains(x.Name))).Cast<ExternalDefinition>().ToList();

            List<ExternalDefinition> parametersNotAlreadyInDocument;
            if (doc.IsFamilyDocument)
            {
                parametersNotAlreadyInDocument = allParameters.Where(x => doc.FamilyManager.get_Parameter(x) == null)
                    .ToList();
            }
            else
            {
                parametersNotAlreadyInDocument = allParameters
                    .Where(x => doc.ParameterBindings.get_Item(x) == null)
                    .ToList();
            }

            if (parametersNotAlreadyInDocument.Any())
            {
                foreach (var newParameter in parametersNotAlreadyInDocument)
                {
                    var systemFunction = requiredParameters.FirstOrDefault(y => y.Value.Contains(newParameter.Name));

                    if (parametersToAdd.ContainsKey(systemFunction.Key))
                    {
                        parametersToAdd[systemFunction.Key].Add(newParameter);
                    }
                    else
                    {
                        parametersToAdd.Add(systemFunction.Key, new List<ExternalDefinition> { newParameter });
                    }
                }
            }

            return parametersToAdd;
        }
    }
}
