namespace DORRENO.COBie.Core.Zone_Manager
{
    /// <summary>
    /// A Revit room or space as the zone manager shows it.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Number} {Name} : {ID}")]
    public class SpaceData
    {
        public string Name { get; }
        public string Number { get; }

        /// <summary>
        /// The UniqueId of the Revit element.
        /// </summary>
        public string ID { get; set; }
        public bool IsRoom { get; set; }
        /// <summary>
        /// Anything that is not a room counts as a space, so exactly one of IsRoom and IsSpace is
        /// true.
        /// </summary>
        public bool IsSpace => !IsRoom;
        /// <summary>
        /// The ID string is what drag, drop and the zone checks compare to decide whether a space
        /// is already in a zone.
        /// </summary>
        public int LevelID { get; set; }
        public bool HasValidOutline { get; set; }

        public SpaceData(string name, string number)
        {
            Name = name;
            Number = number;
        }
    }
}
