using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace DORRENO.Revit.Common.XSMgr
{
    /// <summary>
    /// Keeps one extensible storage schema whose string fields are held on a single entity. In a
    /// project that entity is attached to ProjectInformation, and in a family document it is
    /// attached to OwnerFamily.
    /// </summary>
    public class XSManager
    {

        private bool _startupError;
        private readonly string _myId;
        private readonly string _vendorId;
        private readonly string _schemaName;
        private readonly string _schemaDescription;
        private readonly Dictionary<string, string> _fields;

        private Schema _schema;

        public XSManager(Document doc, [System.ComponentModel.Localizable(false)] string myGuid, [System.ComponentModel.Localizable(false)] string vendorId, [System.ComponentModel.Localizable(false)] string schName, [System.ComponentModel.Localizable(false)] string schDesc, Dictionary<string, string> fields, string transactionName = "Add Extensible Storage")
        {
            RevitDoc = doc;
            _myId = myGuid;
            _vendorId = vendorId;
            _schemaName = schName;
            _schemaDescription = schDesc;
            _fields = fields;
            // The schema is looked up or created right away. If that fails, StartupError stays
            // set, GetFieldData returns empty and SetFieldData returns false.
            InitializeXs(transactionName);
        }

        // Returns true if the schema could not be set up
        public bool StartupError { get { return _startupError; } }

        // Get mySchema
        public Schema mySchema { get { return _schema; } }

        // Local Document
        public Document RevitDoc { get; set; }

        // Attempt to retrieve a field value from the mySchema entity.
        // If there is no attached Entity, it will return empty or, if directed, attach an empty Entity first.
        // If value is empty it will return empty
        public string GetFieldData(string fieldName, bool attachEntityIfInvalid = true, string transactionName = "Set Extensible Storage")
        {
            // I'd call this fatal in calling object, but the host might insist on getting something, so...
            if (StartupError)
            {
                return string.Empty;
            }

            // Get the item holding our Entity, either the ProjectInfo element or the OwnerFamily element
            Element oProjInf;
            if (RevitDoc.IsFamilyDocument)
            {
                oProjInf = RevitDoc.OwnerFamily;
            }
            else
            {
                oProjInf = RevitDoc.ProjectInformation;
            }
            
            
            // GetEntity still returns an Entity when none is attached, so IsValid is the only test
            // for whether data exists.
            Entity myEntity = oProjInf.GetEntity(_schema);
            // If the Entity's not valid, we may need to add one.
            if (!myEntity.IsValid())
            {
                // But we might not...  if this is a formula-driven text box with no refresh event, it will keep trying and fail
                // in the course of each write-protected formula recalc event.  Between versions, Autodesk will change the behavior
                // of attempts to set entities from... ignoring it (fails silently) to throwing an exception which we can't work around
                // from here without doing this liitle dance.
                if (!attachEntityIfInvalid)
                {
                    return string.Empty;
                }
                AttachEntity(transactionName);
                // The entity fetched before attaching is still invalid, so it must be read again
                // from the element.
                myEntity = oProjInf.GetEntity(_schema);
            }

            // Return found value
            string retVal = myEntity.Get<string>(_schema.GetField(fieldName));
            return retVal;
        }


        
        // Set an existing field value in the mySchema entity.
        // First attempt sets the contents in a transaction; if this fails a sub-transaction is used and the action retried.
        public bool SetFieldData(string fieldName, string fieldValue, string transactionName, string setTransactionName = "Set Extensible Storage")
        {
            if (StartupError)
            {
                return false;
            }
            try
            {
                // Get the item holding our Entity
                Element oProjInf;
                if (RevitDoc.IsFamilyDocument)
                {
                    oProjInf = RevitDoc.OwnerFamily;
                }
                else
                {
                    oProjInf = RevitDoc.ProjectInformation;
                }

                Entity myEntity = oProjInf.GetEntity(_schema);
                // If the Entity's not valid, we need to add one.
                if (!myEntity.IsValid())
                {
                    AttachEntity(setTransactionName);
                    myEntity = oProjInf.GetEntity(_schema);
                }

                Field myField = _schema.GetField(fieldName);

                try
                {
                    // A Transaction cannot start while another one is open in the document. In
                    // that case the catch repeats the write as a SubTransaction inside the open
                    // transaction.
                    using (Transaction t = new Transaction(RevitDoc, transactionName))
                    {
                        t.Start();
                        myEntity.Set<string>(myField, fieldValue);
                        // Set only changes this Entity object. Nothing reaches the element until
                        // SetEntity stores it.
                        oProjInf.SetEntity(myEntity);
                        t.Commit();
                    }
                }
                catch 
                {
                    using (SubTransaction st = new SubTransaction(RevitDoc))
                    {
                        st.Start();
                        myEntity.Set<string>(myField, fieldValue);
                        oProjInf.SetEntity(myEntity);
                        st.Commit();
                    }
                }
                
                // Reached after either the transaction or the sub-transaction commits. An
                // exception from the sub-transaction path is caught by the outer catch and returns
                // false.
                return true;



            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Needs no instance, so it can check any document. schemaId must parse as a Guid, or the
        /// constructor throws.
        /// </summary>
        public static bool DoesDocumentHaveFieldData(Document doc, string schemaId, string fieldName)
        {
            Schema schemaThis = Schema.Lookup(new Guid(schemaId));
            // Need this for compatibility with worksharing, as schema entities and guids are cached in local sessions
            if (schemaThis == null)
            {
                return false;
            }
            // Get the item holding our Entity, in other words: either the ProjectInfo element or the OwnerFamily element
            Element oProjInf;
            if (!doc.IsFamilyDocument)
            {
                oProjInf = doc.ProjectInformation;
            }
            else
            {
                oProjInf = doc.OwnerFamily;
            }

            Entity myEntity = oProjInf.GetEntity(schemaThis);
            // If the Entity's not valid, there is no data.
            if (!myEntity.IsValid())
            {
                return false;
            }

            // A field that exists but holds an empty string counts as having no data.
            return !string.IsNullOrEmpty(myEntity.Get<string>(schemaThis.GetField(fieldName)));
        }

        /// <summary>
        /// Only creates the schema when Lookup finds none in the session. When the schema already
        /// exists, no entity is attached here; Get and Set attach one on first use.
        /// </summary>
        private void InitializeXs(string transactionName)
        {
            // Try to retrieve schema by guid, or create it
            Schema schemaThis = Schema.Lookup(new Guid(_myId));
            if (schemaThis == null)
            {
                try
                {
                    using (Transaction t = new Transaction(RevitDoc, transactionName))
                    {
                        // If the transaction does not start, _schema stays null and every later
                        // call is short-circuited by StartupError.
                        if (t.Start() != TransactionStatus.Started)
                        {
                            _startupError = true;
                            return;
                        }
                        CreateSchema();
                        t.Commit();
                    }
                }
                catch
                {
                    // Same fallback as SetFieldData: if an outer transaction is already open, the
                    // schema is created in a sub-transaction of it.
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
                // An existing schema is reused as it is, and its fields are not compared with
                // _fields.
                _schema = schemaThis;
            }
        }

        // Attaches the entity in a transaction of its own, or in a sub-transaction of the one already open.
        private void AttachEntity(string transactionName)
        {
            try
            {
                using (Transaction t = new Transaction(RevitDoc, transactionName))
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

        // Attaches a new Entity to the document with every field set to empty.
        private void AttachEntity()
        {
            // Get entity from schema
            Entity myEntity = new Entity(_schema);
            // Add values
            foreach (KeyValuePair<string, string> kvp in _fields)
            {
                // Every field in _fields gets an empty string, so a fresh entity reads as empty
                // rather than unset.
                Field myField = _schema.GetField(kvp.Key);
                myEntity.Set<string>(myField, string.Empty);
            }


            Element oProjInf;
            if (!RevitDoc.IsFamilyDocument)
            {
                oProjInf = RevitDoc.ProjectInformation;
            }
            else
            {
                oProjInf = RevitDoc.OwnerFamily;
            }

            // Write to document
            oProjInf.SetEntity(myEntity);
        }

        // Sets schema up, registers it and attaches an empty Entity to the document.
        private void CreateSchema()
        {
            // Built with the same Guid that InitializeXs looks up, so later lookups in the session
            // find this schema.
            SchemaBuilder schemaBuilder = new SchemaBuilder(new Guid(_myId));

            // If we're given the vendor id, restrict read and write access to that vendor. If not, allow public access.
            if (!String.IsNullOrEmpty(_vendorId))
            {
                // With a vendor id, only that vendor can read or write the entity. Without one,
                // the schema is public.
                schemaBuilder.SetReadAccessLevel(AccessLevel.Vendor);
                schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
                schemaBuilder.SetVendorId(_vendorId);
            }
            else
            {
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
            }

            // Set up descriptions and field
            schemaBuilder.SetSchemaName(_schemaName);
            schemaBuilder.SetDocumentation(_schemaDescription);
            foreach (KeyValuePair<string, string> kvp in _fields)
            {
                // Each key becomes a string field name, and its value becomes that field's
                // documentation.
                schemaBuilder.AddSimpleField(kvp.Key, typeof(string)).SetDocumentation(kvp.Value);
            }
            // register this thing
            _schema = schemaBuilder.Finish();

            // Attach the Entity to the document.
            AttachEntity();
        }
    }
}
