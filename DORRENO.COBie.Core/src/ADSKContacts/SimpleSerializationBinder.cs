using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace DORRENO.COBie.Core.ADSKContacts
{
    /// <summary>
    /// Binds the Autodesk COBie toolkit contact types (whatever their namespace and assembly) to
    /// StoredCOBieContacts and COBieContact, also inside generic types such as the contacts dictionary,
    /// and refuses every type that is not part of the stored contacts.
    /// </summary>
    public class SimpleSerializationBinder : SerializationBinder
    {
        // The types of the contacts dictionary, beside its key comparer; the data is read from the model, so no other type is created.
        private static readonly Type[] ContactTypes = { typeof(Dictionary<string, COBieContact>), typeof(KeyValuePair<string, COBieContact>), typeof(KeyValuePair<string, COBieContact>[]) };
        private static readonly Regex ToolkitType = new Regex(@"[\w.+]*?\b(StoredCOBieContacts|COBieContact)\b(,\s*[^\[\],]+(,\s*[^\[\],=]+=[^\[\],]*)*)?");

        public override Type BindToType(string assemblyName, string typeName)
        {
            string name = ToolkitType.Replace(typeName, m => m.Groups[1].Value == nameof(COBieContact)
                ? typeof(COBieContact).AssemblyQualifiedName
                : typeof(StoredCOBieContacts).AssemblyQualifiedName);
            if (name == typeof(COBieContact).AssemblyQualifiedName) return typeof(COBieContact);
            if (name == typeof(StoredCOBieContacts).AssemblyQualifiedName) return typeof(StoredCOBieContacts);
            Type type = Type.GetType(name + ", " + assemblyName);
            if (Array.IndexOf(ContactTypes, type) < 0 && !typeof(IEqualityComparer<string>).IsAssignableFrom(type))
            {
                throw new SerializationException($"The stored contacts hold the type '{typeName}', which is not a contact type.");
            }
            return type;
        }

        /// <summary>
        /// Sets the properties of <paramref name="target"/> from the serialized members of the same name
        /// (a field, an auto-property backing field or a property).
        /// </summary>
        internal static void ReadMembers(object target, SerializationInfo info)
        {
            foreach (SerializationEntry entry in info)
            {
                string name = Regex.Replace(entry.Name, @"^<(.+)>k__BackingField$|^_+", "$1");
                PropertyInfo prop = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (prop != null && entry.Value != null && prop.PropertyType.IsInstanceOfType(entry.Value))
                {
                    prop.SetValue(target, entry.Value);
                }
            }
        }
    }
}
