using System.Collections.Generic;
using R3.Avalanche.Reporting;

namespace R3.Avalanche.Client.Reporting.ContentElements
{
    /// <summary>
    /// Represents a repeated section of the document
    /// </summary>
    public interface IRepeaterContentTemplate : IReportFieldTemplate
    {
        /// <summary>
        /// The items to be repeated
        /// </summary>
        /// <param name="dataProvider"></param>
        /// <returns></returns>
        IEnumerable<string> GetItems(IReportDataProvider dataProvider);
    }
}
