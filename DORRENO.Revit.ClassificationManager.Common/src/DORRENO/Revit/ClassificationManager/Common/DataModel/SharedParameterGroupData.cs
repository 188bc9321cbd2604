using System.Collections.Generic;

namespace DORRENO.Revit.ClassificationManager.Common.DataModel
{
    /// <summary>
    ///     A group of shared parameters (a *GROUP of a shared parameter file).
    /// </summary>
    public class SharedParameterGroupData
    {
        public SharedParameterGroupData(int id, string name)
        {
            ID = id;
            Name = name;
        }

        public int ID { get; }
        public string Name { get; }
        /// <summary>
        /// Created empty and never replaced, so callers add to this list rather than assigning a
        /// new one.
        /// </summary>
        public List<SharedParameterData> Parameters { get; } = new List<SharedParameterData>();
    }
}
