/*
 * Picks the WPF data template for each configuration tree item by its view-model type: HeadingVM,
 * SectionVM and CheckVM each get their own template, and anything else gets DefaultTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

namespace DORRENO.Revit.ModelChecker.MCConfigurator
{
    internal class ContentSelectorConfiguration : DataTemplateSelector
    {
        public DataTemplate HeadingTemplate { get; set; }

        public DataTemplate SectionTemplate { get; set; }

        public DataTemplate CheckTemplate { get; set; }

        public DataTemplate DefaultTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Cases are tested top to bottom, so a null item matches none and falls to the
            // default; a template property left unset yields null.
            switch (item)
            {
                case HeadingVM heading:
                    return HeadingTemplate;
                case SectionVM section:
                    return SectionTemplate;
                case CheckVM check:
                    return CheckTemplate;
                default:
                    return DefaultTemplate;
            }
        }
    }
}
