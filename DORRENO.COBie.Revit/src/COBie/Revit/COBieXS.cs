/*
 * Keeps COBie contacts, settings, reference IDs and zones in the Revit document's extensible
 * storage, through one XSManager for the main schema and one for zones. The constructor builds
 * both managers, migrates data found under the fallback schemas into them, and warns if either
 * manager reports a startup error. Contact and setting view models are read from the main store on
 * first request and cached in fields until replaced through the setters. The static methods build
 * their own short-lived managers on the same schema GUIDs, so they can clear or dump the stored
 * text without an instance. CopyOptions is a separate handler that resolves duplicate type names
 * when elements are copied.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Linq;
using DORRENO.Revit.Common.XSMgr;
using DORRENO.COBie.Core;
using DORRENO.COBie.Core.ADSKContacts;
using DORRENO.COBie.Core.Contacts;
using DORRENO.COBie.Core.Localization;
using DORRENO.COBie.Core.Settings;
using DORRENO.COBie.Core.Zone_Manager;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using BIT.GraphicElements;
namespace DORRENO.COBie.Revit
{
    public class COBieXS
    {
        /// <summary>
        /// Cached contact view model, built lazily by GetContactVM; null means not loaded yet or
        /// the last load failed.
        /// </summary>
        private ContactDialogVM _contactVM;
        /// <summary>
        /// Cached setting manager, built lazily by GetSettingVM and replaced wholesale by
        /// SetSettingVM.
        /// </summary>
        private SettingManager _settings;
        /// <summary>
        /// Category list built once by GetCategoryValues; the same list instance is handed to every
        /// caller.
        /// </summary>
        private List<CategoryCheckData> _categoryMap;

        /// <summary>
        /// Manager for the main schema, whose fields "COBieDataStore" and "IDList" hold the
        /// settings/contacts XML and the reference ID list.
        /// </summary>
        public XSManager XSMgr { get; }
        /// <summary>
        /// Manager for the zones schema, whose "Zones" field holds the XML written by SaveZones.
        /// </summary>
        public XSManager XSMgrZones { get; }

        public ContactDialogVM GetContactVM(ParameterMap docParameterMap)
        {
            // The load runs only when nothing is cached and the main store started; with a startup
            // error the method returns null.
            if (_contactVM == null && !XSMgr.StartupError)
            {
                //Load
                LoadContactsAndReferences(docParameterMap);
            }
            // Returns null as well when loading found a read error, so the next call tries the
            // load again.
            return _contactVM;
        }

        public void SetContactVM(ContactDialogVM vm)
        {
            _contactVM = vm;
        }

        /// <summary>
        /// Builds the settings once: categories from the document, attributes from the parameter
        /// map, and then any stored XML laid over them.
        /// </summary>
        public SettingManager GetSettingVM(ParameterMap docParameterMap)
        {
            if (_settings == null && !XSMgr.StartupError)
            {
                //Load
                ObservableCollection<CategoryData> cats = SharedRevit.GetSettingsCategories(RevDoc);
                _settings = new SettingManager(cats);
                // Read before the attributes are set, but applied only after the category names
                // are updated, so the stored XML is matched against the current names.
                string rawSettings = XSMgr.GetFieldData("COBieDataStore", true, CobieResources.TransactionName_SetExtensible);

                _settings.Attributes = SharedRevit.GetParamsByCategory(docParameterMap, RevDoc, this);
                //Update category names if necessary
                SharedRevit.UpdateSettingCategoryNames(_settings, RevDoc);

                // When the field is empty (a new document or one that was cleared), the manager
                // keeps the defaults built from the document.
                if (!string.IsNullOrEmpty(rawSettings))
                {
                    SharedRevit.SetSettingsFromXml(RevDoc, _settings, rawSettings);
                }

                // Clean runs last, after both document data and stored XML are in place.
                _settings.Clean();
            }

            // Null when the main store had a startup error and nothing was set through
            // SetSettingVM.
            return _settings;
        }

        public void SetSettingVM(SettingManager vm)
        {
            _settings = vm;
        }

        public Document RevDoc { get; }
        public string DocumentPath { get; }
        /// <summary>
        /// Falls back to an empty string if reading the document title throws, so callers never
        /// have to handle that exception.
        /// </summary>
        public string DocumentTitle
        {
            get
            {
                try
                {
                    return RevDoc.Title;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Creating an instance migrates data from the fallback schemas, so it can write to the
        /// document on first use.
        /// </summary>
        public COBieXS(Document myDoc)
        {
            RevDoc = myDoc;
            _contactVM = null;
            _settings = null;
            DocumentPath = RevDoc.PathName;
            
            //See if we are upgrading from a previous spec and store it's data in another place to be merged when settings are created/loaded
            //This is defensive code to account for people still having old COBie data stored in the document's extensible storage.
            bool newSchemaNotAvailable = Schema.Lookup(new Guid("6f6a9a2a-414a-4973-9307-96b37b79878d")) == null;

            //Load caches
            XSMgr = new XSManager(myDoc, "6f6a9a2a-414a-4973-9307-96b37b79878d", "", "COBie_XS", "Extensible storage data related to COBie extension.", SharedData.GetFields(), CobieResources.TransactionName_AddExtensible);
            XSMgrZones = new XSManager(myDoc, "e0fc673a-2f54-4f88-b168-186716faaff4", "", "COBie_XS_Zones", "Extensible storage data related to COBie extension Zones.", SharedData.GetFieldsZones(), CobieResources.TransactionName_AddExtensibleZones);

            // UpgradeOld writes through XSMgr and XSMgrZones, so it can only run after both are
            // assigned above.
            if (newSchemaNotAvailable)
            {
                //Lookup old schemas and create new schema if needed
                UpgradeOld(myDoc);
            }

            // A failed manager is still kept; later calls check StartupError and skip loading, so
            // only this message shows the failure.
            if (XSMgr.StartupError || XSMgrZones.StartupError)
            {
                AutodeskMessagebox.Show(CobieResources.Application_Title_Short, CobieResources.Warning_ErrorTitle, CobieResources.Warning_ExtensibleStartFailed, AutodeskMessagebox.AutodeskMessageboxImages.Critical, null);
            }
        }

        /// <summary>
        /// Reports failure by returning an Exception rather than throwing; null means the zones XML
        /// was stored.
        /// </summary>
        public Exception SaveZones(ZoneManagerVM vm)
        {
            if (XSMgrZones == null || XSMgrZones.StartupError)
            {
                return new Exception(CobieResources.Warning_ExtensibleStartFailed_Zones);
            }

            //get data from vm
            string data = vm.TempSaveData.OuterXml;

            if (!XSMgrZones.SetFieldData("Zones", data, CobieResources.TransactionName_SaveZones, "Set Extensible Storage"))
            {
                return new Exception(CobieResources.Warning_SaveZonesFailed_XS);
            }
            return null;
        }

        /// <summary>
        /// Loads the category names from the embedded BaseCategories.txt list the first time, then
        /// returns the cached list.
        /// </summary>
        public List<CategoryCheckData> GetCategoryValues()
        {
            if (_categoryMap != null)
            {
                return _categoryMap;
            }

            _categoryMap = new List<CategoryCheckData>();
            List<string> parts = SharedData.GetValuesFromEmbeddedText(typeof(SharedData).Namespace + ".Resources.BaseCategories.txt");
            foreach (string s in parts)
            {
                try
                {
                    // This name is skipped and never appears in the list.
                    if (s == "OST_FabricationParts")
                    {
                        continue;
                    }
                    // Enum.Parse throws for a name that is not a BuiltInCategory member, and the
                    // lookup below can fail or return null; either case is logged and the entry is
                    // left out, so the list can be shorter than the text file.
                    BuiltInCategory bc = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), s);
                    Category c = RevDoc.Settings.Categories.get_Item(bc);
                    // Subcategories are shown with their parent, so a child "B" under parent "A"
                    // becomes "A » B"; top-level categories use their own name. All entries start
                    // unchecked.
                    CategoryCheckData d = new CategoryCheckData((int)bc, c.Parent == null ? c.Name : c.Parent.Name + " » " + c.Name, false);
                    _categoryMap.Add(d);
                }
                catch (Exception ex)
                {
                    SharedData.Log.AddLine(string.Format("Exception parsing string '{0}' into BuiltInCategory or creating check data: {1}", s, ex), true);
                }
            }
            return _categoryMap;
        }

        /// <summary>
        /// Writes empty strings to the IDList, COBieDataStore and Zones fields and returns one
        /// status line per step, joined with CRLF.
        /// </summary>
        public static string ClearStorage(Document myDoc)
        {
            ProjectInfo info = myDoc.ProjectInformation;
            if (info == null)
            {
                return CobieResources.Warning_ProjectInfoNull;
            }
            XSManager xsManager = new XSManager(myDoc, "6f6a9a2a-414a-4973-9307-96b37b79878d", "", "COBie_XS", "Extensible storage data related to COBie extension.", SharedData.GetFields(), CobieResources.TransactionName_AddExtensible);
            List<string> stuff = new List<string>();
            XSManager xsZonesManager;
            // If the main manager fails to start, the zones reset below still runs, so one store
            // can be cleared while the other is not.
            if (xsManager.StartupError)
            {
                stuff.Add(CobieResources.Warning_MainXsManagerStartup);
            }
            else
            {
                try
                {
                    // The bool result of SetFieldData is not checked; only a thrown exception
                    // turns this step into a failure message.
                    xsManager.SetFieldData("IDList", string.Empty, CobieResources.TransactionName_ResetContactIds, "Set Extensible Storage");
                    stuff.Add(CobieResources.Info_ContactIdResetSuccessful);
                }
                catch (Exception ex)
                {
                    stuff.Add(string.Format(CobieResources.Warning_ContactInfoIdResetFailed, ex));
                }
                try
                {
                    xsManager.SetFieldData("COBieDataStore", string.Empty, CobieResources.TransactionName_ResetSettingsAndContacts, "Set Extensible Storage");
                    stuff.Add(CobieResources.Info_ResetSettingsAndContactsSuccess);
                }
                catch (Exception ex2)
                {
                    stuff.Add(string.Format(CobieResources.Warning_ResetSettingsAndContactsFailed, ex2));
                }
            }
            xsZonesManager = new XSManager(myDoc, "e0fc673a-2f54-4f88-b168-186716faaff4", "", "COBie_XS_Zones", "Extensible storage data related to COBie extension Zones.", SharedData.GetFieldsZones(), CobieResources.TransactionName_AddExtensibleZones);
            if (xsZonesManager.StartupError)
            {
                stuff.Add(CobieResources.Warning_ExtensibleStartupFailed_Zones);
            }
            else
            {
                try
                {
                    xsZonesManager.SetFieldData("Zones", string.Empty, CobieResources.TransactionName_ResetZones, "Set Extensible Storage");
                    stuff.Add(CobieResources.Info_ResetZonesSuccess);
                }
                catch (Exception ex4)
                {
                    stuff.Add(string.Format(CobieResources.Warning_ResetZonesFailed, ex4));
                }
            }
            // Drops the shared reference once storage has been cleared.
            SharedRevit.MyXS = null;
            return string.Join("\r\n", stuff);
        }

        /// <summary>
        /// Returns the stored settings/contacts XML for display, indented when it parses, or a list
        /// of error lines otherwise.
        /// </summary>
        public static string GetRawSettings(Document myDoc)
        {
            ProjectInfo info = myDoc.ProjectInformation;
            if (info == null)
            {
                return CobieResources.Warning_ProjectInfoNull;
            }
            XSManager xsManager = new XSManager(myDoc, "6f6a9a2a-414a-4973-9307-96b37b79878d", "", "COBie_XS", "Extensible storage data related to COBie extension.", SharedData.GetFields(), CobieResources.TransactionName_AddExtensible);
            List<string> output = new List<string>();

            if (xsManager.StartupError)
            {
                output.Add(CobieResources.Warning_ExtensibleStartupError_Data);
            }
            else
            {
                try
                {
                    string data = xsManager.GetFieldData("COBieDataStore", true, CobieResources.TransactionName_SetExtensible);
                    if (!string.IsNullOrEmpty(data))
                    {
                        //Attempt to reformat returned settings to something more readable
                        try
                        {
                            // XDocument.ToString re-serializes the XML with indentation; if
                            // parsing fails the text is logged and shown exactly as stored.
                            data = XDocument.Parse(data).ToString();
                        }
                        catch(Exception ex)
                        {
                            SharedData.Log.AddLine($"Exception parsing xml document from data {data}: {ex}", true);
                        }
                    }
                    // The success path returns here, so the output list only ever collects error
                    // lines; an empty field yields just the label and blank lines.
                    return $"{CobieResources.Label_RawData}\r\n\r\n{data}";
                }
                catch(Exception ex)
                {
                    output.Add(string.Format(CobieResources.Warning_ReadSettingsAndContactsFailed, ex));
                }
            }

            return string.Join("\r\n", output);
        }

        /// <summary>
        /// Same flow as GetRawSettings, but reads the IDList field of the main schema.
        /// </summary>
        public static string GetRawReferences(Document myDoc)
        {
            ProjectInfo info = myDoc.ProjectInformation;
            if (info == null)
            {
                return CobieResources.Warning_ProjectInfoNull;
            }
            
            List<string> output = new List<string>();
            XSManager xsManager = new XSManager(myDoc, "6f6a9a2a-414a-4973-9307-96b37b79878d", "", "COBie_XS", "Extensible storage data related to COBie extension.", SharedData.GetFields(), CobieResources.TransactionName_AddExtensible);
            
            if (xsManager.StartupError)
            {
                output.Add(CobieResources.Warning_ExtensibleStartupError_Data);
            }
            else
            {
                try
                {
                    // The ID list is pretty-printed only if it parses as XML; otherwise the raw
                    // text is returned after logging.
                    string data = xsManager.GetFieldData("IDList", true, CobieResources.TransactionName_SetExtensible);
                    if (!string.IsNullOrEmpty(data))
                    {
                        //Attempt to reformat returned settings to something more readable
                        try
                        {
                            data = XDocument.Parse(data).ToString();
                        }
                        catch(Exception ex)
                        {
                            SharedData.Log.AddLine($"Exception parsing xml document from data {data}: {ex}", true);
                        }
                    }
                    return $"{CobieResources.Label_RawData}\r\n\r\n{data}";
                }
                catch(Exception ex)
                {
                    output.Add(string.Format(CobieResources.Warning_ReadContactIdsFailed, ex));
                }
            }
            

            return string.Join("\r\n", output);
        }

        /// <summary>
        /// Same flow again against the zones schema and its single "Zones" field.
        /// </summary>
        public static string GetRawZones(Document myDoc)
        {
            ProjectInfo info = myDoc.ProjectInformation;
            if (info == null)
            {
                return CobieResources.Warning_ProjectInfoNull;
            }

            List<string> output = new List<string>();
            XSManager xsManager = new XSManager(myDoc, "e0fc673a-2f54-4f88-b168-186716faaff4", "", "COBie_XS_Zones", "Extensible storage data related to COBie extension Zones.", SharedData.GetFieldsZones(), CobieResources.TransactionName_AddExtensibleZones);
            if (xsManager.StartupError)
            {
                output.Add(CobieResources.Warning_ExtensibleStartupError_Zones_Data);
            }
            else
            {
                try
                {
                    // A zones manager that starts but has no stored value returns the label with
                    // nothing after it.
                    string data = xsManager.GetFieldData("Zones", true, CobieResources.TransactionName_SetExtensible);
                    if (!string.IsNullOrEmpty(data))
                    {
                        //Attempt to reformat returned settings to something more readable
                        try
                        {
                            data = XDocument.Parse(data).ToString();
                        }
                        catch(Exception ex)
                        {
                            SharedData.Log.AddLine($"Exception parsing xml document from data {data}: {ex}", true);
                        }
                    }
                    return $"{CobieResources.Label_RawData}\r\n\r\n{data}";
                }
                catch(Exception ex)
                {
                    output.Add(string.Format(CobieResources.Warning_ZoneReadFailed, ex));
                }
            }
            return string.Join("\r\n", output);
        }

        #region Privates

        /// <summary>
        /// Copies contacts, IDs and settings from the first schema found by the two fallback GUIDs
        /// into the main store, then copies zones from the fallback zones schema, erasing each
        /// source schema after its copy.
        /// </summary>
        private void UpgradeOld(Document myDoc)
        {
            ProjectInfo info = myDoc.ProjectInformation;
            // The second GUID is tried only when the first is not registered.
            Schema schemaOld = Schema.Lookup(new Guid("b17817ab-bebb-4b67-a256-2c5534eaa86c")) ?? Schema.Lookup(new Guid("9de4afdf-2410-4a07-bb5a-31533f8536e8"));

            // Migration needs a working main manager; otherwise the main data stays in the
            // fallback schema and only the zones step below runs.
            if (schemaOld != null && (XSMgr != null && !XSMgr.StartupError))
            {
                Entity entity = info.GetEntity(schemaOld);
                // An invalid entity means the project information holds no data under that schema,
                // so nothing is copied or erased for it.
                if (entity.IsValid())
                {
                    string contactXmlOld = entity.Get<string>(schemaOld.GetField("Contacts"));
                    string contactIdsOld = entity.Get<string>(schemaOld.GetField("IDList"));
                    string settingsOld = entity.Get<string>(schemaOld.GetField("Settings"));
                    XmlDocument mergedXmlDoc = new XmlDocument();
                    XmlDeclaration xmldecl = mergedXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
                    mergedXmlDoc.AppendChild(xmldecl);
                    // The merged document has a COBieData root with Version="2.0" holding
                    // ContactList and COBieSettings, which is the single string written to
                    // COBieDataStore.
                    XmlNode newRoot = mergedXmlDoc.CreateElement("COBieData");
                    XmlAttribute att = mergedXmlDoc.CreateAttribute("Version");
                    att.Value = "2.0";
                    newRoot.Attributes?.Append(att);

                    //Reconstruct schema data, append to new doc without stepping into old namespaces.
                    XmlDocument contactsOld = new XmlDocument();
                    try
                    {
                        contactsOld.LoadXml(contactXmlOld);
                        // If the string does not parse or has no ContactList element, the node is
                        // null or LoadXml throws; either way the failure is logged and the
                        // contacts section is left out of the merged root.
                        XmlNode contactNodes = contactsOld.GetElementsByTagName("ContactList")[0];
                        // ImportNode is needed because a node from contactsOld cannot be appended
                        // to mergedXmlDoc directly.
                        XmlNode newContactsNode = mergedXmlDoc.ImportNode(contactNodes, true);
                        newRoot.AppendChild(newContactsNode);
                    }
                    catch (Exception ex)
                    {
                        SharedData.Log.AddLine($"Exception reading old contacts: {ex}", true);
                    }

                    //Settings
                    XmlDocument settings = new XmlDocument();
                    try
                    {
                        settings.LoadXml(settingsOld);
                        // Same handling as contacts: a failed parse or a missing COBieSettings
                        // element is logged and the merged XML goes on without settings.
                        XmlNode settingsNode = settings.GetElementsByTagName("COBieSettings")[0];
                        XmlNode newSettingsNode = mergedXmlDoc.ImportNode(settingsNode, true);
                        newRoot.AppendChild(newSettingsNode);
                    }
                    catch (Exception ex2)
                    {
                        SharedData.Log.AddLine($"Exception reading old settings: {ex2}", true);
                    }
                    // The root is attached after both sections, so the merged root can hold both,
                    // one or neither of them.
                    mergedXmlDoc.AppendChild(newRoot);
                    bool idsSaved = XSMgr.SetFieldData("IDList", contactIdsOld, CobieResources.TransactionName_UpgradeReferences, "Set Extensible Storage");
                    bool dataSaved = XSMgr.SetFieldData("COBieDataStore", mergedXmlDoc.OuterXml, CobieResources.TransactionName_UpgradeSettings, "Set Extensible Storage");
                    // The fallback schema is erased only when both writes report success, so a
                    // failed write leaves the source data for the next attempt.
                    if (idsSaved && dataSaved)
                    try
                    {
                        using (Transaction tDelete = new Transaction(myDoc, CobieResources.TransactionName_DeleteOldXs))
                        {
                            tDelete.Start();
                            // Erasing the schema removes all its entities from the document, so it
                            // must stay after the copies above.
                            myDoc.EraseSchemaAndAllEntities(schemaOld);
                            tDelete.Commit();
                        }
                    }
                    catch(Exception ex)
                    {
                        SharedData.Log.AddLine($"Exception erasing old schema: {ex}", true);
                    }
                }
            }

            Schema zonesSchemaOld = Schema.Lookup(new Guid("aeccc270-1699-451a-a27f-ba7d9ddaa207"));
            // With no fallback zones schema or no working zones manager there is nothing to
            // migrate and the method ends.
            if (zonesSchemaOld == null || XSMgrZones == null || XSMgrZones.StartupError)
            {
                return;
            }

            Entity zonesEntity = info.GetEntity(zonesSchemaOld);
            // When the entity is invalid there is no zone data to copy, and the schema is erased
            // below anyway.
            if (zonesEntity.IsValid())
            {
                string zones = zonesEntity.Get<string>(zonesSchemaOld.GetField("Zones"));
                // A failed write returns before the erase, so the zone data stays under the
                // fallback schema.
                if (!XSMgrZones.SetFieldData("Zones", zones, CobieResources.TransactionName_UpgradeZones, "Set Extensible Storage"))
                {
                    return;
                }
            }
            try
            {
                using (Transaction tDelete = new Transaction(myDoc, CobieResources.TransactionName_DeleteOldXs))
                {
                    tDelete.Start();
                    myDoc.EraseSchemaAndAllEntities(zonesSchemaOld);
                    tDelete.Commit();
                }
            }
            catch(Exception ex)
            {
                SharedData.Log.AddLine($"Exception erasing old zone schema: {ex}", true);
            }
        }

        /// <summary>
        /// Fills _contactVM, first from the "AcCOBie_StoredCOBieContacts" project parameter when
        /// the map is set to Toolkit, otherwise from the COBieDataStore XML.
        /// </summary>
        private void LoadContactsAndReferences(ParameterMap docParameterMap)
        {
            //First check for Toolkit contact upgrade and load and remove contacts if found.
            bool loaded = false;

            if (docParameterMap.System == Core.Enums.ParameterSystems.Toolkit)
            {
                Parameter loader = RevDoc.ProjectInformation.LookupParameter("AcCOBie_StoredCOBieContacts");
                if (loader != null)
                {
                    try

                    {
                        string toLoad = loader.AsString();
                        if (!string.IsNullOrEmpty(toLoad))
                        {
                            // The parameter holds a Base64 string of a binary stream; Simple
                            // assembly format and the custom binder control how stored type names
                            // are resolved while deserializing.
                            BinaryFormatter binaryFormatter = new BinaryFormatter();
                            binaryFormatter.AssemblyFormat = FormatterAssemblyStyle.Simple;
                            binaryFormatter.Binder = new SimpleSerializationBinder();
                            byte[] rb = Convert.FromBase64String(toLoad);
                            BitConverter.ToInt32(rb, 0);

                            //The stored binary stream is offset by 4 bytes.
                            MemoryStream ms = new MemoryStream(rb, 4, rb.Length - 4) { Position = 0 };
                            StoredCOBieContacts contacts = (StoredCOBieContacts)binaryFormatter.Deserialize(ms);
                            // Set before the save and clear steps, so if one of those throws the
                            // method still returns with the converted contacts and skips the
                            // stored XML.
                            loaded = true;
                            _contactVM = new ContactDialogVM();
                            //Add default item first
                            Contact unknown = new Contact("toolkit@upgrade", "toolkit@upgrade", CobieResources.DefaultText_Unknown, CobieResources.DefaultText_Unknown, DateTime.Now, "", "", "", "", "", "", "", "", "", "", "", "");
                            _contactVM.Contacts.Add(unknown);

                            //convert legacy object to new Document Stored results
                            foreach (KeyValuePair<string, COBieContact> kvp in contacts.DictContacts)
                            {
                                COBieContact cc = kvp.Value;
                                // Every converted contact gets the same created-by value and the
                                // current time; the dictionary key is not used.
                                Contact c = new Contact("toolkit@upgrade", cc.Email, cc.Company, cc.Phone, DateTime.Now, cc.GivenName, cc.FamilyName, cc.Department, cc.OrganizationCode, cc.Street, cc.PostalBox, cc.Town, cc.StateRegion, cc.PostalCode, cc.Country, String.Empty, cc.Category);
                                _contactVM.Contacts.Add(c);
                            }

                            //Save and clear
                            SharedRevit.SaveData();
                            using (Transaction t = new Transaction(RevDoc, CobieResources.TransactionName_RemoveToolkitContacts))
                            {
                                t.Start();
                                loader.Set(String.Empty);
                                t.Commit();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        AutodeskMessagebox.Show(CobieResources.Application_Title_Short, CobieResources.Warning_ToolkitContactUpgradeFailed, ex.Message, AutodeskMessagebox.AutodeskMessageboxImages.Critical, null);
                    }
                }
            }
            // After a successful conversion the stored XML is not read, so contacts already in
            // COBieDataStore are not merged in here.
            if (loaded)
            {
                return;
            }

            //Continue normally
            string data = XSMgr.GetFieldData("COBieDataStore", true, CobieResources.TransactionName_SetExtensible);

            // The XML is parsed by SharedRevit; a parse problem comes back in LoadError instead of
            // being thrown.
            _contactVM = SharedRevit.GetContactDialogVMFromXml(data);
            if (_contactVM.LoadError != null)
            {
                AutodeskMessagebox.Show(CobieResources.Application_Title_Short, CobieResources.Warning_ContactReadFailedTitle, CobieResources.Warning_ContactReadFailedText + "\r\n\r\n" + _contactVM.LoadError.Message, AutodeskMessagebox.AutodeskMessageboxImages.Error, null);
                // Resetting to null means GetContactVM returns null this time and tries the load
                // again on its next call.
                _contactVM = null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Passed to copy operations so that, when a copied type's name already exists in the target
    /// document, the existing target type is used and the incoming one is dropped.
    /// </summary>
    public class CopyOptions : IDuplicateTypeNamesHandler
    {
        public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args)
        {
            return DuplicateTypeAction.UseDestinationTypes;
        }
    }
}
