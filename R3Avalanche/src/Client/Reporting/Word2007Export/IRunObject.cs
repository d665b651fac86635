namespace R3.Avalanche.Client.Reporting.Word2007Export
{
    /// <summary>
    /// One run of a paragraph: text or a field. The document writer converts each kind it knows.
    /// </summary>
    public interface IRunObject
    {
    }
}
