using System.Collections.Generic;
using System.Drawing;

namespace R3.Avalanche.Client.Reporting.Word2007Export
{
    /// <summary>
    /// Represents a class that has the sole purpose of writing content to a target document.
    /// </summary>
    public interface IDocumentWriter
    {
        /// <summary>
        /// Creates a style on demand. Returning its unique id..
        /// </summary>
        /// <param name="paragraphStyle"></param>
        /// <returns>Style Identification.</returns>
        string CreateStyle(ParagraphStyle paragraphStyle);

        /// <summary>
        /// Sets the style of the next write to match the one provided.
        /// </summary>
        /// <param name="styleId"></param>
        void SetStyle(string styleId);

        /// <summary>
        /// Sets an inline style that will be used during the 1st paragraph write.
        /// </summary>
        /// <param name="paragraphStyle"></param>
        void SetInlineStyle(ParagraphStyle paragraphStyle);

        /// <summary>
        /// Clears the previously set style.
        /// </summary>
        void ClearAllStyle();

        /// <summary>
        /// Creates a pointer for bullets indefinetly
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="hangingInCm"></param>
        /// <param name="relativeLeftInCm"></param>
        /// <param name="bulletChar"></param>
        /// <returns></returns>
        ListPointerObject CreateListPointerBullet(ListPointerObject parent, double hangingInCm, double relativeLeftInCm, string bulletChar);

        /// <summary>
        /// Creates a pointer for bullets indefinetly
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="hangingInCm"></param>
        /// <param name="relativeLeftInCm"></param>
        /// <param name="bulletPicture"></param>
        /// <returns></returns>
        ListPointerObject CreateListPointerBullet(ListPointerObject parent, double hangingInCm, double relativeLeftInCm, Image bulletPicture);

        /// <summary>
        /// Writes a table to the document.
        /// </summary>
        /// <param name="tableContent"></param>
        void WriteTable(DocumentWriterTable tableContent);

        /// <summary>
        /// Writes a heading with the specific style.
        /// </summary>
        /// <param name="headingStyle"></param>
        /// <param name="headingText"></param>
        void WriteHeading(HeadingStyle headingStyle, ParagraphObject headingText);

        /// <summary>
        /// Writes the page break.
        /// </summary>
        void WritePageBreak();

        /// <summary>
        /// Write a new line
        /// </summary>
        void WriteNewLine();

        /// <summary>
        /// Writes a paragraph to the document.
        /// </summary>
        /// <param name="paragraphText"></param>
        void WriteParagraph(ParagraphObject paragraphText);

        /// <summary>
        /// Writes a list to the document.
        /// </summary>
        /// <param name="listPointerObject"></param>
        /// <param name="listArguments"></param>
        void WriteList(ListPointerObject listPointerObject, List<ParagraphObject> listArguments);

        /// <summary>
        /// Writes an image to the document.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="description"></param>
        /// <param name="renderSizeInCm"></param>
        void WriteImage(Image image, string description, SizeF renderSizeInCm);

        /// <summary>
        /// Write a footer.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="middle"></param>
        /// <param name="right"></param>
        void WriteFooter(ParagraphObject left, ParagraphObject middle, ParagraphObject right);

        /// <summary>
        /// Write a header.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="middle"></param>
        /// <param name="right"></param>
        void WriteHeader(ParagraphObject left, ParagraphObject middle, ParagraphObject right);

        /// <summary>
        /// Closes any pending document that needs closing.
        /// </summary>
        void Close();
    }
}
