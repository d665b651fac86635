using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using R3.Avalanche.Reporting;

namespace R3.Avalanche.Client.Reporting.ContentElements
{
    /// <summary>
    /// Report content that is inserted directly into a document
    /// </summary>
    /// <remarks>Describes a placeholder in a document</remarks>
    public interface IDocxContentTemplate : IReportFieldTemplate
    {
        /// <summary>
        /// Creation semantic
        /// </summary>
        /// <param name="mainDocumentPart"></param>
        /// <param name="placeholder"></param>
        /// <param name="dataProvider"></param>
        void InsertContent(MainDocumentPart mainDocumentPart,
                           OpenXmlElement placeholder,
                           IReportDataProvider dataProvider);
    }
}
