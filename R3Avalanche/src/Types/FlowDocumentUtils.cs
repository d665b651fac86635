using System.Windows.Documents;
using System.Windows.Markup;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A collection of extension utilities for converting a FlowDocument to/from XAML
    /// </summary>
    public static class FlowDocumentUtils
    {
        /// <summary>
        /// Converts a FlowDocument to its XAML representation. Used when serialising a FlowDocument with the WhiteboardTextItem
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static string ToXaml(this FlowDocument document)
        {
            if (document != null)
            {
                return XamlWriter.Save(document);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Construct a FlowDocument from its Xaml represenation. Used when deserialising and creating a WhiteboardTextItem
        /// </summary>
        /// <param name="textAsXaml"></param>
        /// <returns></returns>
        public static FlowDocument CreateFlowDocumentFromXaml(string textAsXaml)
        {
            if(textAsXaml != null)
            {
                return (FlowDocument)XamlReader.Parse(textAsXaml);
            }
            else
            {
                return new FlowDocument();
            }
        }

        public static string CreateDefaultXamlForText(string new_text)
        {
            return "<FlowDocument xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"><Paragraph>" + System.Security.SecurityElement.Escape(new_text) + "</Paragraph></FlowDocument>";
        }
    }
}
