/*
 * Chooses the options editor template for a prebuilt check: the item must be a CheckVM, and the
 * runtime type of its PrebuiltOptions object selects the file-name, workset, design-option or
 * warning template.
 */
using System.Windows;
using System.Windows.Controls;
using DORRENO.Revit.ModelChecker.MCCommon.PrebuiltConfig;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

namespace DORRENO.Revit.ModelChecker.MCConfigurator
{
    internal class ContentSelectorPrebuiltConfig : DataTemplateSelector
    {
        public DataTemplate FileNameTemplate { get; set; }

        public DataTemplate WorksetTemplate { get; set; }

        public DataTemplate DesignOptionTemplate { get; set; }

        public DataTemplate WarningTemplate { get; set; }

        public DataTemplate ErrorTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var check = item as CheckVM;
            // Any item that is not a CheckVM, null included, gets ErrorTemplate.
            if (check == null)
                return ErrorTemplate;

            switch (check.PrebuiltOptions)
            {
                case OptionsFileName _:
                    return FileNameTemplate;

                case OptionsWorksets _:
                    return WorksetTemplate;

                case OptionsDesignOptions _:
                    return DesignOptionTemplate;

                case OptionsWarnings _:
                    return WarningTemplate;

                // Unrecognised or null options get a new, empty DataTemplate built on each call
                // rather than ErrorTemplate.
                default:
                    return new DataTemplate();
            }
        }
    }
}
