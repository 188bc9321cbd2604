using System.ComponentModel;

namespace DORRENO.Revit.ClassificationManager.Common.Enums
{
    /// <summary>
    ///     What a classification system classifies; a workbook names it in cell B4 of the system's sheet
    ///     ("contact", "facility", "space", "element"). The Revit side names the same functions by what they
    ///     write to: those names are aliases of the same values.
    /// </summary>
    public enum SystemFunctions
    {
        /// <summary>
        /// Invalid is 0, so an unset SystemFunctions field or default(SystemFunctions) reads as
        /// Invalid. The order Contact to Element is the order used when the manager groups systems
        /// by (int)Function.
        /// </summary>
        Invalid,
        Contact,
        Facility,
        Space,
        Element,

        /// <summary>No valid function.</summary>
        InternalError = Invalid,
        /// <summary>Contacts: nothing in the model takes them.</summary>
        None = Contact,
        /// <summary>The facility: written to the project information.</summary>
        Project = Facility,
        /// <summary>Spaces: written to rooms, spaces, areas and zones.</summary>
        Zone = Space,
        /// <summary>Spaces: their parameters are bound to rooms, spaces, areas and HVAC zones.</summary>
        Zones = Space,
        /// <summary>Elements: written to the elements, their types or the family types.</summary>
        Type = Element
    }

    /// <summary>
    ///     The COBie parameters whose names the COBie add-in gives.
    /// </summary>
    public enum CobieParameterType
    {
        System,
        Type,
        Facility,
        Space,
        Category,
        ComponentDescription,
        SystemDescription
    }

    /// <summary>
    ///     The template a document's classification setup follows (the text after '|' in the stored path).
    /// </summary>
    public enum TemplateTypes
    {
        COBieUK2012
    }

    public static class DisplayNames
    {
        /// <summary>
        ///     The name of a function as a workbook writes it, capitalised; the aliases of a value share its name.
        /// </summary>
        [Localizable(false)]
        public static string GetDisplayFunction(SystemFunctions function)
        {
            // An alias lands in the same case as its value, so for example Zone and Space both
            // give "Space".
            switch (function)
            {
                case SystemFunctions.Contact:
                    return "Contact";
                case SystemFunctions.Facility:
                    return "Facility";
                case SystemFunctions.Space:
                    return "Space";
                case SystemFunctions.Element:
                    return "Element";
                default:
                    return "Invalid";
            }
        }
    }
}
