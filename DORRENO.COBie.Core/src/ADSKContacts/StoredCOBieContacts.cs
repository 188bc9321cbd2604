using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace DORRENO.COBie.Core.ADSKContacts
{
    /// <summary>
    /// The contacts the Autodesk COBie toolkit stored (binary serialized) in the project parameter
    /// AcCOBie_StoredCOBieContacts; read once to upgrade them to COBie contacts.
    /// </summary>
    [Serializable]
    public class StoredCOBieContacts : ISerializable
    {
        public Dictionary<string, COBieContact> DictContacts { get; set; } = new Dictionary<string, COBieContact>();

        protected StoredCOBieContacts(SerializationInfo info, StreamingContext context)
        {
            SimpleSerializationBinder.ReadMembers(this, info);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(nameof(DictContacts), DictContacts);
        }
    }

    /// <summary>
    /// A contact of the Autodesk COBie toolkit.
    /// </summary>
    [Serializable]
    public class COBieContact : ISerializable
    {
        public string Email { get; set; }
        public string Company { get; set; }
        public string Phone { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string Department { get; set; }
        public string OrganizationCode { get; set; }
        public string Street { get; set; }
        public string PostalBox { get; set; }
        public string Town { get; set; }
        public string StateRegion { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string Category { get; set; }

        protected COBieContact(SerializationInfo info, StreamingContext context)
        {
            SimpleSerializationBinder.ReadMembers(this, info);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            foreach (PropertyInfo prop in GetType().GetProperties())
            {
                info.AddValue(prop.Name, prop.GetValue(this));
            }
        }
    }
}
