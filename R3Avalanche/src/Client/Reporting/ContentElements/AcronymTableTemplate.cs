/*
 * Reads the template's acronyms.config through the data provider and turns it into a two-column
 * string table. GetAcronymList parses every acronym element into a name/meaning pair and keeps the
 * first meaning seen for each name. GetDataTable builds the table from that dictionary, or returns
 * null when there is nothing to show.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using R3.Avalanche.Reporting;

namespace R3.Avalanche.Client.Reporting.ContentElements
{
    public class AcronymTableTemplate : ITableContentTemplate
    {
        public string FieldName
        {
            get { return "ACRONYMS"; }
        }

        public string Description
        {
            get { return "Inserts a table of acronyms from the template"; }
        }

        /// <summary>
        /// This column order sets both the table schema and the order of the values passed to
        /// Rows.Add below.
        /// </summary>
        public IEnumerable<string> AvailableColumns {
            get { return new List<string>() { "ACRONYM", "MEANING" }; }
        }

        public DataTable GetDataTable(IReportDataProvider dataProvider)
        {
            var acronyms = GetAcronymList(dataProvider);

            // A missing config file, or one with no complete entries, gives null rather than an
            // empty table, so callers must handle null.
            if (acronyms.Count <= 0)
            {
                return null;
            }

            var table = new DataTable("ACRONYMS");
            foreach (var column in this.AvailableColumns)
            {
                table.Columns.Add(column, typeof(string));
            }

            foreach (var kvp in acronyms)
            {
                if (kvp.Key != null)
                {
                    table.Rows.Add(kvp.Key, kvp.Value);
                }
            }

            return table;
        }

        public static Dictionary<string, string> GetAcronymList(IReportDataProvider dataProvider)
        {
            var acronyms = new Dictionary<string, string>();
            // A null result means the template has no acronyms.config, and the method returns an
            // empty dictionary.
            var configFile = dataProvider.GetTemplateFile("acronyms.config");
            if (configFile == null)
            {
                return acronyms;
            }

            // The query matches acronym elements at any depth. Each match takes the first name and
            // first meaning descendant, and the string cast gives null when that element is
            // absent. The query is lazy, so the file is parsed when the loop below enumerates it.
            var glossary = XDocument.Load(configFile.FullName)
                                        .Descendants(XName.Get("acronym"))
                                        .Select(item => new
                                        {
                                            Acronym = (string) item.Descendants(XName.Get("name")).FirstOrDefault(),
                                            Meaning = (string) item.Descendants(XName.Get("meaning")).FirstOrDefault()
                                        });

            // Entries missing either part are dropped. With two entries named "ABC", only the
            // first meaning is kept and the later one is ignored.
            foreach (var a in glossary)
            {
                //only record a single entry per acronym
                if (a.Acronym != null && a.Meaning != null && !acronyms.ContainsKey(a.Acronym))
                {
                    acronyms.Add(a.Acronym, a.Meaning);
                }
            }
            return acronyms;
        }
    }
}
