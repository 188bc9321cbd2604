/*
 * Adds an attached FormattedText property that lets a TextBlock show a string containing inline
 * WPF markup such as Bold elements. On each change, the handler wraps the string in a Span, parses
 * it with XamlReader and replaces the TextBlock's inlines with the result. Text that fails to
 * parse is shown escaped, as literal characters.
 */
using System.ComponentModel;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Xml;

namespace DORRENO.Revit.ModelChecker.MCCommon
{
    [Localizable(false)]
    public class TextBlockExt
    {
        #region Attached FormattedText dependency property

        /// <summary>
        /// The default is an empty string, and AffectsMeasure makes layout re-measure the TextBlock
        /// after the text changes.
        /// </summary>
        public static readonly DependencyProperty FormattedTextProperty =
            DependencyProperty.RegisterAttached(
                "FormattedText",
                typeof(string),
                typeof(TextBlockExt),
                new FrameworkPropertyMetadata(string.Empty,
                    FrameworkPropertyMetadataOptions.AffectsMeasure,
                    FormattedTextPropertyChanged));

        public static void SetFormattedText(DependencyObject textBlock, string value)
        {
            textBlock.SetValue(FormattedTextProperty, value);
        }

        public static string GetFormattedText(DependencyObject textBlock)
        {
            return (string)textBlock.GetValue(FormattedTextProperty);
        }

        private static void FormattedTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = d as TextBlock;
            // On any element other than a TextBlock, the value is stored but has no effect.
            if (textBlock == null)
                return;

            var newFormattedText = (string)e.NewValue ?? string.Empty;
            // xml:space preserve keeps leading and repeated spaces, and the default namespace lets
            // bare tags like <Bold> resolve to WPF types.
            var xaml = "<Span xml:space=\"preserve\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">"
                       + newFormattedText
                       + "</Span>";

            // Old inlines are cleared first, so if both parses fail the TextBlock is left empty.
            textBlock.Inlines.Clear();

            using (var reader = XmlReader.Create(new StringReader(xaml)))
            {
                try
                {
                    var span = (Span)XamlReader.Load(reader);
                    textBlock.Inlines.Add(span);
                }
                catch
                {
                    // Escaping turns <, >, & and quotes into entities, so "a < b" displays
                    // literally instead of breaking the parse.
                    newFormattedText = SecurityElement.Escape(newFormattedText);
                    xaml = "<Span xml:space=\"preserve\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">"
                           + newFormattedText
                           + "</Span>";

                    using (var reader2 = XmlReader.Create(new StringReader(xaml)))
                    {
                        try
                        {
                            dynamic span2 = (Span)XamlReader.Load(reader2);
                            textBlock.Inlines.Add(span2);
                        }
                        catch { }
                    }
                }
            }
        }

        #endregion
    }
}
