using System.Collections.Generic;
using System.Data;
using R3.Avalanche.Reporting;

namespace R3.Avalanche.Client.Reporting.ContentElements
{
    /// <summary>
    /// Defines a recognised piece of report content that is a table
    /// </summary>
    public interface ITableContentTemplate : IReportFieldTemplate
    {
        /// <summary>
        /// Returns the table to be placed into the report
        /// </summary>
        /// <param name="dataProvider"></param>
        /// <returns></returns>
        DataTable GetDataTable(IReportDataProvider dataProvider);

        /// <summary>
        /// The complete set of columns available from which to choose
        /// </summary>
        IEnumerable<string> AvailableColumns { get; }
    }
}
