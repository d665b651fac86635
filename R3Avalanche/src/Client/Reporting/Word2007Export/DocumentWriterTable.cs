using System;
using System.Collections.Generic;
using System.Drawing;

namespace R3.Avalanche.Client.Reporting.Word2007Export
{
    /// <summary>
    /// Understands the structure of an openxml table (not to be confused with the concept of a .Net's Table object) 
    /// from row by row manner of which each single row is comprised of multiple cells which aligns vertically for each row
    /// 
    /// For details see http://office.microsoft.com/en-us/word-help/insert-a-table-into-an-existing-document-more-examples-HA001218139.aspx
    /// </summary>
    public class DocumentWriterTable
    {
        /// <summary>
        /// Cells are keyed by Point(column, row): X is the column and Y the row. Only cells written
        /// through SetContent have entries.
        /// </summary>
        private Dictionary<Point, List<ParagraphObject>> content = new Dictionary<Point, List<ParagraphObject>>();

        private Dictionary<Point, ParagraphStyle> contentStyle = new Dictionary<Point, ParagraphStyle>();

        /// <summary>
        /// Initializes a new instance for holding an openxml table with the listed specs
        /// </summary>
        /// <param name="columnSpecs"></param>
        /// <param name="rowSpecs"></param>
        public DocumentWriterTable(List<ColumnSpec> columnSpecs, List<RowSpec> rowSpecs)
        {
            this.ColumnSpecs = columnSpecs;
            this.RowSpecs = rowSpecs;
        }

        /// <summary>
        /// The lists are kept by reference, so the column and row counts follow later changes to
        /// the lists passed in, and the valid index ranges change with them.
        /// </summary>
        public List<ColumnSpec> ColumnSpecs
        {
            get;
            private set;
        }

        public List<RowSpec> RowSpecs
        {
            get;
            private set;
        }

        public int NumberOfColumn
        {
            get { return ColumnSpecs.Count; }
        }

        public int NumberOfRow
        {
            get { return RowSpecs.Count; }
        }

        /// <summary>
        /// Attempts to get the text within the content area based on the row-column,
        /// returns empty list if the targeted area has not been touch yet (will auto return empty list)
        /// </summary>
        /// <param name="targetColumn"></param>
        /// <param name="targetRow"></param>
        /// <param name="currentStyle"></param>
        /// <returns></returns>
        public List<ParagraphObject> GetContent(int targetColumn, int targetRow, out ParagraphStyle currentStyle)
        {
            // Both indices must lie in 0..count-1. With 3 columns, column 3 throws
            // ArgumentException. A table with no columns or rows rejects every index.
            assertValueValid(targetColumn, 0, this.NumberOfColumn - 1, string.Format("targetColumn (value = {0}) must be between {1} to {2}", targetColumn, 0, this.NumberOfColumn - 1));
            assertValueValid(targetRow, 0, this.NumberOfRow - 1, string.Format("targetRow (value = {0}) must be between {1} to {2}", targetRow, 0, this.NumberOfRow - 1));
            
            var coordinate = new Point(targetColumn, targetRow);
            currentStyle = null;

            // Style stays null for an untouched cell and for one written without a style.
            if (this.contentStyle.ContainsKey(coordinate))
            {
                currentStyle = this.contentStyle[coordinate];
            }

            if (this.content.ContainsKey(coordinate))
            {
                // Returns the stored list itself, so changes by the caller alter the cell. An
                // untouched cell gets a fresh list that is not stored.
                return this.content[coordinate];
            }

            //untouched row-column combination will yield empty list
            return new List<ParagraphObject>();
        }

        /// <summary>
        /// Generally the size of content dictionary should contain all the possible combinations of the op-xml table
        /// 
        /// Each row should contain the same amount of different columns index.
        /// 
        /// For example a 3x3 table should have record of (0,0), (0,1), (0,2) (1,0), (1,1), (1,2), (2,0), (2,1), (2,2).
        /// 
        /// Each item can be considered to be a cell within the op-xml table. By default there will be no text written to a cell until later
        /// explicitly written.
        /// 
        /// A cell is comprised of multiple text content and the text content will be isolated, meaning the engine will try to print the text from
        /// the first to the last in a top down manner.
        /// </summary>
        public void SetContent(int targetColumn, int targetRow, params ParagraphObject[] text)
        {
            // Passes a null style, which clears any style set earlier for the cell.
            this.SetContent(targetColumn, targetRow, null, text);
        }

        /// <summary>
        /// Attempts to set the text for the hidden content area, this method should be called by the wrapper
        /// when creating custom method for generating text and overriding the base DocumentWriter
        /// </summary>
        /// <param name="targetColumn"></param>
        /// <param name="targetRow"></param>
        /// <param name="text"></param>
        public void SetContent(int targetColumn, int targetRow, ParagraphStyle writingStyle, params ParagraphObject[] text)
        {
            assertValueValid(targetColumn, 0, this.NumberOfColumn - 1, string.Format("targetColumn (value = {0}) must be between {1} to {2}", targetColumn, 0, this.NumberOfColumn - 1));
            assertValueValid(targetRow, 0, this.NumberOfRow - 1, string.Format("targetRow (value = {0}) must be between {1} to {2}", targetRow, 0, this.NumberOfRow - 1));

            var coordinate = new Point(targetColumn, targetRow);

            // Replaces the cell's previous content. The array is copied, so later changes to it do
            // not reach the table, and a null array gives an empty cell.
            this.content[coordinate] = new List<ParagraphObject>(text ?? new ParagraphObject[] { });
            this.contentStyle[coordinate] = writingStyle;
        }

        private static void assertValueValid(int value, int minValue, int maxValue, string errorMessage)
        {
            if (!(minValue <= value && value <= maxValue))
            {
                throw new ArgumentException(errorMessage);
            }
        }

        /// <summary>
        /// Holds template for the width of each column, it applies to all rows within the column, i.e. there is no way of varying
        /// the width of each cell within a row respective to the row size
        /// </summary>
        public class ColumnSpec
        {
            public ColumnSpec(float widthInCm)
            {
                this.WidthInCm = widthInCm;
            }

            public float WidthInCm
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Holds template for the height of each row, it applies to all columns within the row, i.e. there is no way of varying
        /// the height of each cell within a row respective to the column size
        /// </summary>
        public class RowSpec
        {
            public RowSpec(float heightInCm)
            {
                this.HeightInCm = heightInCm;
            }

            public float HeightInCm
            {
                get;
                private set;
            }
        }
    }
}
