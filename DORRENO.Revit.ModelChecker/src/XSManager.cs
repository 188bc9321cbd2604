/*
 * Keeps per-document string settings in an extensible storage entity attached to a DataStorage
 * element. The constructor looks up the schema by a fixed GUID or builds it with three string
 * fields inside a transaction. If that transaction cannot start, StartupError makes every later
 * read return an empty string and every write return false. Data stored under an older schema on
 * ProjectInformation is copied across through SetFieldData, and the storage element is found or
 * created lazily and cached in _storageElement.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

using DORRENO.Revit.ModelChecker.MCCommon.Localization;

#pragma warning disable 1591

namespace DORRENO.Revit.ModelChecker.MCCommands
{
    public class XSManager
    {
        #region Fields

        private readonly Document               _revitDoc               = null;
        /// <summary>
        /// Set only when the schema transaction fails to start and never cleared, so the instance
        /// stays unusable for its whole lifetime.
        /// </summary>
        private          bool                   _startupError           = false;
        private          Schema                 _schema                 = null;
        /// <summary>
        /// Null until the first GetFieldData or SetFieldData call finds or creates it; afterwards
        /// later calls reuse it instead of searching the document again.
        /// </summary>
        private          DataStorage            _storageElement         = null;
        /// <summary>
        /// Identifies the schema for every read and write; changing it would leave data saved under
        /// the old GUID unread.
        /// </summary>
        private readonly Guid                   _currentSchemaGuid      = new Guid("db15bdfa-23ba-4e05-bcf6-4637dcd1c74a");

        #endregion // Fields

        /// <summary>
        /// Initialize the XS Manager class to save data to the Revit document
        /// </summary>
        /// <param name="doc">The Revit document to save data to</param>
        public XSManager(Document doc)
        {
            _revitDoc = doc;

            InitializeXs();
        }

        #region Properties

        public bool StartupError => _startupError;

        public Schema mySchema => _schema;

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Returns the named field's string, or an empty string on startup error, when no storage
        /// element exists or when its entity is invalid. Unlike SetFieldData, it never creates
        /// storage.
        /// </summary>
        public string GetFieldData([Localizable(false)] string fieldName)
        {
            if (StartupError)
            {
                return string.Empty;
            }

            // make sure we have the storage element
            _storageElement = _storageElement ?? GetDataStorage();
            if (_storageElement == null)
            {
                return string.Empty;
            }

            // get the entity
            Entity entity = _storageElement.GetEntity(_schema);
            if (!entity.IsValid())
            {
                return string.Empty;
            }

            return entity.Get<string>(_schema.GetField(fieldName));
        }

        /// <summary>
        /// Writes one field inside its own transaction, creating the storage element first when the
        /// document has none. Returns false on startup error, on an invalid entity or on any
        /// exception.
        /// </summary>
        public bool SetFieldData([Localizable(false)] string fieldName, string fieldValue)
        {
            if (StartupError)
            {
                return false;
            }

            try
            {
                // make sure we have the storage element
                _storageElement = _storageElement ?? GetDataStorage();
                // CreateDataStorage commits its own transaction, so it completes before the
                // transaction below starts.
                _storageElement = _storageElement ?? CreateDataStorage();
       
                // get the entity
                Entity entity = _storageElement.GetEntity(_schema);
                if (!entity.IsValid())
                {
                    return false;
                }

                // set our values
                Field configPathField = _schema.GetField(fieldName);
                using (Transaction trans = new Transaction(_revitDoc, MCResources.TransactionNames_StoreConfigPath))
                {
                    trans.Start();

                    entity.Set(configPathField, fieldValue);
                    // The entity obtained above is a separate object; the field change only
                    // reaches the element once SetEntity writes the entity back.
                    _storageElement.SetEntity(entity);

                    trans.Commit();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        private void InitializeXs()
        {
            // try to get the schema we use to store data
            Schema otherSchema = Schema.Lookup(_currentSchemaGuid);
            // Schema.Lookup searches the schemas loaded in the session, so the schema can be found
            // while this document still has no storage element; the conversion runs only for such
            // documents.
            if (otherSchema != null)
            {
                _schema = otherSchema;

                // convert the old extensible storage configuration if this document has no data storage yet
                if (GetDataStorage() == null)
                {
                    CheckPreviousVersionUpgrade();
                }
            }
            else
            {
                using (Transaction trans = new Transaction(_revitDoc, MCResources.TransactionNames_AddExtensible))
                {
                    if (trans.Start() != TransactionStatus.Started)
                    {
                        // _schema stays null here, and the flag keeps GetFieldData and
                        // SetFieldData from using it.
                        _startupError = true;
                        return;
                    }

                    SchemaBuilder schemaBuilder = new SchemaBuilder(_currentSchemaGuid);
                    // Application access limits reading and writing of entities to the add-in
                    // whose GUID is set below.
                    schemaBuilder.SetReadAccessLevel(AccessLevel.Application);
                    schemaBuilder.SetWriteAccessLevel(AccessLevel.Application);
                    schemaBuilder.SetApplicationGUID(_revitDoc.Application.ActiveAddInId.GetGUID());
                    schemaBuilder.SetSchemaName("ModelChecker_XS7");
                    schemaBuilder.SetDocumentation("The extensible storage data related to the Revit Model Checker starting at version 7.0.");
                    schemaBuilder.SetVendorId("ADSK");

                    // These three field names are the names that GetFieldData, SetFieldData,
                    // CheckPreviousVersionUpgrade and CreateDataStorage look up, so a rename must
                    // match in every place.
                    schemaBuilder.AddSimpleField("ConfigPath", typeof(string)).SetDocumentation("The current path to the configuration file.");
                    schemaBuilder.AddSimpleField("LastReport", typeof(string)).SetDocumentation("The xml string giving data from the last report in this file");
                    schemaBuilder.AddSimpleField("CheckData", typeof(string)).SetDocumentation("The xml string that stored check states and ids for this model");

                    _schema = schemaBuilder.Finish();
                    trans.Commit();
                }

                // also convert the old extensible storage configuration if we are upgrading from the previous pinfo extensible storage version
                CheckPreviousVersionUpgrade();
            }
        }

        /// <summary>
        /// Copies ConfigPath and LastReport from the older schema's entity on ProjectInformation
        /// into the new storage. Returns quietly when that schema is not loaded or its entity is
        /// missing or invalid. CheckData has no counterpart, so it stays empty as CreateDataStorage
        /// set it.
        /// </summary>
        private void CheckPreviousVersionUpgrade()
        {
            Schema upgradeSchema = Schema.Lookup(new Guid("57b85df3-1346-4183-8d82-c0dc6d29f443"));
            if (upgradeSchema == null)
            {
                return;
            }

            Entity pInfoInitData = _revitDoc.ProjectInformation?.GetEntity(upgradeSchema);
            if (pInfoInitData == null || !pInfoInitData.IsValid())
            {
                return;
            }

            // get the previous data if valid
            string confPath = pInfoInitData.Get<string>(upgradeSchema.GetField("ConfigPath"));
            string lastRep = pInfoInitData.Get<string>(upgradeSchema.GetField("LastReport"));

            // convert the data
            SetFieldData("ConfigPath", confPath);
            // The first SetFieldData call above creates the storage element if none existed, so
            // this call reuses it through _storageElement.
            SetFieldData("LastReport", lastRep);
        }

        /// <summary>
        /// Returns the first DataStorage holding a valid entity of this schema, or null when there
        /// is none; any further such elements are ignored.
        /// </summary>
        private DataStorage GetDataStorage()
        {
            return new FilteredElementCollector(_revitDoc).OfClass(typeof(DataStorage)).Cast<DataStorage>()
                .FirstOrDefault(x => x.GetEntity(_schema).IsValid());
        }

        /// <summary>
        /// Creates the element with all three fields set to empty strings, so GetEntity later
        /// returns a valid entity that SetFieldData can update one field at a time.
        /// </summary>
        private DataStorage CreateDataStorage()
        {
            using (Transaction trans = new Transaction(_revitDoc, MCResources.TransactionName_CreateDataStorage))
            {
                trans.Start();

                DataStorage dataStorage = DataStorage.Create(_revitDoc);
                Entity entity = new Entity(_schema);
                Field configPathField = _schema.GetField("ConfigPath");
                Field lastReportField = _schema.GetField("LastReport");
                Field checkDataField = _schema.GetField("CheckData");

                entity.Set(configPathField, string.Empty);
                entity.Set(lastReportField, string.Empty);
                entity.Set(checkDataField, string.Empty);

                dataStorage.SetEntity(entity);

                trans.Commit();

                return dataStorage;
            }
        }

        #endregion
    }
}
