using System.Collections.Generic;
using R3.Avalanche.Reporting;

namespace R3.Avalanche.Client.Reporting.ContentElements
{
    /// <summary>
    /// Abstract representation of report content that produces simple key/value pair fields
    /// </summary>
    public interface IFieldsContentTemplate
    {
        /// <summary>
        /// Returns fields to be placed into the report
        /// </summary>
        /// <param name="dataProvider"></param>
        /// <returns></returns>
        IDictionary<string, string> GetFields(IReportDataProvider dataProvider);
    }
}
