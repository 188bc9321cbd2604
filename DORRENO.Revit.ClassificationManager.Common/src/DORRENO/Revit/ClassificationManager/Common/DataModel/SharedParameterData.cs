using System;

namespace DORRENO.Revit.ClassificationManager.Common.DataModel
{
    /// <summary>
    ///     One shared parameter of the workbook's "Parameters" sheet (a row of a Revit shared parameter file).
    /// </summary>
    public class SharedParameterData
    {
        /// <summary>
        /// ID, Name and DataType are fixed when the object is built. The other fields are set
        /// afterwards and keep their defaults (false or null) until they are assigned.
        /// </summary>
        public SharedParameterData(Guid id, string name, string dataType)
        {
            ID = id;
            Name = name;
            DataType = dataType;
        }

        public Guid ID { get; }
        public string Name { get; }
        public string DataType { get; }
        public bool Visible { get; set; }
        public string DataCategory { get; set; }
        public string Description { get; set; }
        public bool UserModifiable { get; set; }
        public bool HideWhenNoValue { get; set; }

        /// <summary>
        ///     True when the parameter must be bound to instances, false for types, null when the workbook leaves it open.
        /// </summary>
        public bool? Instance { get; set; }
    }
}
