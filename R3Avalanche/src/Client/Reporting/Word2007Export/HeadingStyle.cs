/*
 * Heading levels one to four, accepted by IDocumentWriter.WriteHeading.
 */
namespace R3.Avalanche.Client.Reporting.Word2007Export
{
    public enum HeadingStyle
    {
        Heading_One,
        Heading_Two,
        Heading_Three,
        Heading_Four
    }
}
