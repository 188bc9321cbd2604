using System.Windows;
using System.Windows.Controls;

namespace DORRENO.Revit.ModelChecker.MCCommon.Wizard
{
    /// <summary>
    /// A <see cref="DataTemplateSelector"/> for selecting the UI for each of the filter pages
    /// </summary>
    public class ContentSelectorPages : DataTemplateSelector
    {
        /// <summary>
        /// A <see cref="DataTemplate"/> for the done page output UI
        /// </summary>
        public DataTemplate DoneTemplate { get; set; }

        /// <summary>
        /// A <see cref="DataTemplate"/> for the level filter page UI
        /// </summary>
        public DataTemplate LevelTemplate { get; set; }

        /// <summary>
        /// A <see cref="DataTemplate"/> for the list filter page UI
        /// </summary>
        public DataTemplate ListTemplate { get; set; }

        /// <summary>
        /// A <see cref="DataTemplate"/> for the naming page UI
        /// </summary>
        public DataTemplate NameTemplate { get; set; }

        /// <summary>
        /// A <see cref="DataTemplate"/> for the parameter filter page UI
        /// </summary>
        public DataTemplate ParameterTemplate { get; set; }

        /// <summary>
        /// A <see cref="DataTemplate"/> for the questions page UI
        /// </summary>
        public DataTemplate QuestionsTemplate { get; set; }

        /// <summary>
        /// A <see cref="DataTemplate"/> for the text and options page UI
        /// </summary>
        public DataTemplate TextAndOptionsTemplate { get; set; }

        /// <summary>
        /// A <see cref="DataTemplate"/> for the text entry page UI
        /// </summary>
        public DataTemplate TextTemplate { get; set; }

        /// <summary>
        /// A <see cref="DataTemplate"/> for the yes/no filter page UI
        /// </summary>
        public DataTemplate YesNoTemplate { get; set; }

        /// <summary>
        /// A <see cref="DataTemplate"/> for the user-defined filter page UI
        /// </summary>
        public DataTemplate UserDefinedTemplate { get; set; }

        /// <summary>
        /// A <see cref="DataTemplate"/> for the error reporting UI
        /// </summary>
        public DataTemplate ErrorTemplate { get; set; }

        /// <summary>
        /// Returns the associated <see cref="DataTemplate"/> for the page object
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Cases are tested in order and the first match wins, so a page type deriving from a
            // type listed earlier gets that earlier template. More specific types must sit above
            // their base types.
            switch (item)
            {
                case PageDone _:
                    return DoneTemplate;
                case PageLevel _:
                    return LevelTemplate;
                case PageListSelect _:
                    return ListTemplate;
                case PageName _:
                    return NameTemplate;
                case PageParameter _:
                    return ParameterTemplate;
                case PageQuestions _:
                    // A PageTextAndOptions only reaches its own template through this case, that
                    // is when it is also a PageQuestions. Otherwise it falls through to
                    // ErrorTemplate.
                    return (item is PageTextAndOptions) ? TextAndOptionsTemplate : QuestionsTemplate;
                case PageTextEntry _:
                    return TextTemplate;
                case PageYesNoFilter _:
                    return YesNoTemplate;
                case PageUserDefined _:
                    return UserDefinedTemplate;
                // Type patterns never match null, so this case must stay separate from them. A
                // missing page yields no template at all rather than the error UI.
                case null:
                    return null;
                // Any unrecognised page object shows the error UI instead of throwing.
                default:
                    return ErrorTemplate;
            }
        }
    }
}
