using Autodesk.Revit.DB;

namespace DORRENO.Revit.ClassificationManager
{
    /// <summary>
    /// The categories of a document that the classification parameters are bound to.
    /// </summary>
    public static class CategoryUtils
    {
        /// <summary>
        /// Every category of the document that can take bound parameters, Project Information among them
        /// (the Facility parameters are written there); set by <see cref="Initialize"/>.
        /// </summary>
        public static CategorySet BindingCategories { get; private set; }

        /// <summary>
        /// Rebuilds the set on each call, so it reflects only the last document passed in.
        /// </summary>
        public static void Initialize(Document doc)
        {
            BindingCategories = new CategorySet();
            foreach (Category category in doc.Settings.Categories)
            {
                if (category.AllowsBoundParameters)
                {
                    BindingCategories.Insert(category);
                }
            }
        }
    }
}
