namespace DORRENO.Revit.ClassificationManager.Common
{
    /// <summary>
    ///     The value an entry maps to in another classification system.
    /// </summary>
    public class ValueMapping
    {
        /// <summary>
        /// Fixed at construction. When multipleMapping is true, value holds several keys.
        /// </summary>
        public ValueMapping(ClassificationSystem mappedSystem, string value, bool multipleMapping)
        {
            MappedSystem = mappedSystem;
            Value = value;
            MultipleMapping = multipleMapping;
        }

        public ClassificationSystem MappedSystem { get; }

        /// <summary>
        ///     The key of the entry in <see cref="MappedSystem" />, or the keys when there are several.
        /// </summary>
        public string Value { get; }

        /// <summary>
        ///     True when the entry maps to several entries of the other system, so none can be chosen.
        /// </summary>
        public bool MultipleMapping { get; }
    }
}
