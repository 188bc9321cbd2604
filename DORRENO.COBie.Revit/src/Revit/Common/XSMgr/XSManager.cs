/*
 * Keeps a named set of string fields in Revit extensible storage on one element per document: the
 * project information in a project, or the owner family in a family document. The constructor
 * finds the schema by GUID or creates it, and creating it also attaches a blank entity. Reads go
 * through GetFieldData and writes through SetFieldData, and both attach a blank entity first when
 * none is present. Every write first tries its own Transaction and, if that throws, retries in a
 * SubTransaction, which needs a transaction the caller already has open. When neither can start at
 * setup, StartupError is set; reads then return empty and writes return false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB;

namespace DORRENO.Revit.Common.XSMgr
{
    /// <summary>
    /// Stores data in revit document
    /// </summary>
    public class XSManager
    {
        #region Private Fields

        /// <summary>
        /// Set only by InitializeXs when neither a transaction nor a sub-transaction could be
        /// started to create the schema.
        /// </summary>
        private bool _startupError;
        /// <summary>
        /// Parsed with new Guid, so a string that is not in GUID format makes the constructor
        /// throw.
        /// </summary>
        private readonly string _myId = string.Empty;
        /// <summary>
        /// An empty vendor ID gives the schema public read and write access.
        /// </summary>
        private readonly string _vendorId = string.Empty;
        private readonly string _schemaName = string.Empty;
        private readonly string _schemaDescription = string.Empty;
        /// <summary>
        /// Maps each field name to its documentation text; every field is created as a string.
        /// </summary>
        private readonly Dictionary<string, string> _fields = null;
        /// <summary>
        /// Stays null until InitializeXs finds or builds the schema, and remains null after a
        /// startup error.
        /// </summary>
        private Schema _schema = null;

        #endregion

        #region Ctors

        /// <summary>
        /// Default ctor.
        /// Instantiates a XsManager for storing data in a Revit document
        /// </summary>
        /// <param name="doc">revit Document</param> 
        /// <param name="myGuid">unique identifier for this dataset </param>
        /// <param name="vendorId">VendorID for data - empty defaults to limited permissions.</param>
        /// <param name="schName">Name used for pulling up schema</param>
        /// <param name="schDesc">Schema description</param>
        /// <param name="fields">Dictionary of Key=>Value data where key is field name and value is a description for that field</param>
        public XSManager(Document doc, 
            [Localizable(false)]string myGuid, 
            [Localizable(false)]string vendorId, 
            [Localizable(false)]string schName, 
            [Localizable(false)]string schDesc, 
            Dictionary<string, string> fields,
            string transactionName = "Add Extensible Storage")
        {
            // RevitDoc must be set before InitializeXs, which opens transactions on it; if it is
            // reassigned later, reads and writes target the new document with the same schema.
            RevitDoc = doc;
            _myId = myGuid;
            _vendorId = vendorId;
            _schemaName = schName;
            _schemaDescription = schDesc;
            _fields = fields;
            InitializeXs(transactionName);
        }

        #endregion

        #region Public Properties

        public bool StartupError
        {
            get
            {
                return _startupError;
            }
        }

        public Schema mySchema
        {
            get
            {
                return _schema;
            }
        }

        public Document RevitDoc { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the stored string for fieldName. It returns empty after a startup error, or when
        /// no entity exists and attachEntityIfInvalid is false; otherwise it attaches a blank
        /// entity, whose fields are all empty, and reads from it.
        /// </summary>
        public string GetFieldData(string fieldName, bool attachEntityIfInvalid = true, string transactionName = "Set Extensible Storage")
        {
            if (StartupError)
            {
                return string.Empty;
            }
            Element addTo;
            // Family documents have no project information, so their data goes on OwnerFamily.
            if (RevitDoc.IsFamilyDocument)
            {
                addTo = RevitDoc.OwnerFamily;
            }
            else
            {
                addTo = RevitDoc.ProjectInformation;
            }
            var entity = addTo.GetEntity(_schema);
            if (!entity.IsValid())
            {
                if (!attachEntityIfInvalid)
                {
                    return string.Empty;
                }
                // Attaching writes to the document, so even a read can open a transaction named
                // transactionName.
                AttachEntity(transactionName);
                entity = addTo.GetEntity(_schema);
            }
            return entity.Get<string>(_schema.GetField(fieldName));
        }

        /// <summary>
        /// Writes one field and returns true. It returns false after a startup error or when any
        /// step throws. transactionName names the write, and setTransactionName names the attach of
        /// a missing entity.
        /// </summary>
        public bool SetFieldData(
            string fieldName,
            string fieldValue,
            string transactionName,
            string setTransactionName = "Set Extensible Storage")
        {
            if (StartupError)
            {
                return false;
            }
            try
            {
                Element addTo;
                if (RevitDoc.IsFamilyDocument)
                {
                    addTo = RevitDoc.OwnerFamily;
                }
                else
                {
                    addTo = RevitDoc.ProjectInformation;
                }
                var entity = addTo.GetEntity(_schema);
                if (!entity.IsValid())
                {
                    AttachEntity(setTransactionName);
                    entity = addTo.GetEntity(_schema);
                }

                var field = _schema.GetField(fieldName);
                // If starting an own transaction throws, the write is retried in a SubTransaction;
                // if that also throws, the outer catch returns false.
                try
                {
                    using (var t = new Transaction(RevitDoc, transactionName))
                    {
                        t.Start();
                        entity.Set<string>(field, fieldValue);
                        addTo.SetEntity(entity);
                        t.Commit();
                    }
                }
                catch
                {
                    using (SubTransaction st = new SubTransaction(RevitDoc))
                    {
                        st.Start();
                        entity.Set<string>(field, fieldValue);
                        addTo.SetEntity(entity);
                        st.Commit();
                    }
                }
                
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Static check that needs no instance. It returns true only when the schema is registered,
        /// the element has an entity for it, and the field is non-empty; it never attaches or
        /// writes.
        /// </summary>
        public static bool DoesDocumentHaveFieldData(Document doc, string schemaId, string fieldName)
        {
            // schemaId must be in GUID format, or new Guid throws before the lookup.
            Schema schema = Schema.Lookup(new Guid(schemaId));
            if (schema == null)
            {
                return false;
            }
            Element addTo;
            if (doc.IsFamilyDocument == false)
            {
                addTo = doc.ProjectInformation;
            }
            else
            {
                addTo = doc.OwnerFamily;
            }
            var entity = addTo.GetEntity(schema);
            if (!entity.IsValid())
            {
                return false;
            }
            return !string.IsNullOrEmpty(entity.Get<string>(schema.GetField(fieldName)));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Schema.Lookup searches schemas registered in the Revit session. When the schema is found
        /// it is only cached, and the entity is attached later on first access; a new schema is
        /// built and given a blank entity in the same transaction.
        /// </summary>
        private void InitializeXs(string transactionName)
        {
            Schema schema = Schema.Lookup(new Guid(_myId));
            if (schema == null)
            {
                try
                {
                    using (Transaction trans = new Transaction(RevitDoc, transactionName))
                    {
                        // A status other than Started marks a startup error and leaves _schema
                        // null.
                        if (trans.Start() != TransactionStatus.Started)
                        {
                            _startupError = true;
                            return;
                        }
                        CreateSchema();
                        trans.Commit();
                    }
                }
                catch
                {
                    using (SubTransaction st = new SubTransaction(RevitDoc))
                    {
                        if (st.Start() != TransactionStatus.Started)
                        {
                            _startupError = true;
                            return;
                        }
                        CreateSchema();
                        st.Commit();
                    }
                }
            }
            else
            {
                _schema = schema;
            }
        }

        // Attaches the entity in a transaction of its own, or in a sub-transaction of the one already open.
        private void AttachEntity(string transactionName)
        {
            try
            {
                using (var t = new Transaction(RevitDoc, transactionName))
                {
                    t.Start();
                    AttachEntity();
                    t.Commit();
                }
            }
            catch
            {
                using (SubTransaction st = new SubTransaction(RevitDoc))
                {
                    st.Start();
                    AttachEntity();
                    st.Commit();
                }
            }
        }

        /// <summary>
        /// Builds an entity with every configured field set to empty and stores it on the element.
        /// SetEntity replaces any existing entity of this schema, so values already there are lost;
        /// the method must run inside an open transaction or sub-transaction.
        /// </summary>
        private void AttachEntity()
        {
            var entity = new Entity(_schema);
            foreach (var field in _fields)
            {
                var field2 = _schema.GetField(field.Key);
                entity.Set<string>(field2, string.Empty);
            }
            Element addTo;
            if (RevitDoc.IsFamilyDocument == false)
            {
                addTo = RevitDoc.ProjectInformation;
            }
            else
            {
                addTo = RevitDoc.OwnerFamily;
            }
            addTo.SetEntity(entity);
        }

        private void CreateSchema()
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder(new Guid(_myId));
            // Vendor access limits the schema to add-ins whose vendor ID matches this value.
            if (!string.IsNullOrEmpty(_vendorId))
            {
                schemaBuilder.SetReadAccessLevel(AccessLevel.Vendor);
                schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
                schemaBuilder.SetVendorId(_vendorId);
            }
            else
            {
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
            }

            schemaBuilder.SetSchemaName(_schemaName);
            schemaBuilder.SetDocumentation(_schemaDescription);

            // Every field is added as a simple string field, and its dictionary value becomes the
            // field's documentation.
            foreach (var field in _fields)
            {
                // Revit XS supports more complex data types than currently used.  This has the 
                //  benefit of failing in a very obvious way if all instance don't get updated,
                //  minimizing or at least localizing bugs.
                schemaBuilder.AddSimpleField(field.Key, typeof(string)).SetDocumentation(field.Value);
            }

            // Finish registers the schema in the session; the entity is then attached inside the
            // same transaction the caller started.
            _schema = schemaBuilder.Finish();
            AttachEntity(); 
        }

        #endregion
    }

}
