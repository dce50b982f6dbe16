/*
 * Writes a Word .docx with the Open XML SDK. The constructor creates the package with an empty
 * body. AddParagraph and AddDataTable append to that body in call order, and Save writes it before
 * Dispose closes it. The enums name the few styles AddParagraph supports. DataColumnExt lets a
 * DataTable column carry a relative width, which AddDataTable turns into a share of a fixed table
 * width.
 */
using System;
using System.Data;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using JalvaRel.Reporting;

namespace JalvaRel.Reporting
{
    public enum ColorsEd
    {
        Black,
        Red
    }

    public enum FontWeightEd
    {
        normal,
        bold
    }

    public enum TextAlignmentEd
    {
        left,
        center
    }

    /// <summary>
    /// A table column with its share of the page width.
    /// </summary>
    public class DataColumnExt : DataColumn
    {
        public DataColumnExt(string columnName, double width) : base(columnName)
        {
            Width = width;
        }

        public double Width { get; }
    }
}

namespace MonitorServer.UI.Reporting.Documents
{
    /// <summary>
    /// A Word document (.docx) written paragraph by paragraph and table by table.
    /// </summary>
    public class DocXExportDocument : IDisposable
    {
        /// <summary>
        /// Table width in twentieths of a point (Dxa), so 9600 is about 6.67 inches; cell widths
        /// are split from it.
        /// </summary>
        private const int PAGEWIDTH = 9600;
        private readonly WordprocessingDocument _document;
        private readonly Body _body;

        public DocXExportDocument(string path)
        {
            _document = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document);
            _document.AddMainDocumentPart().Document = new Document(_body = new Body());
        }

        /// <summary>
        /// A paragraph of the text in the size (points), colour, weight and alignment given.
        /// </summary>
        public void AddParagraph(string text, int size, ColorsEd color, FontWeightEd weight, TextAlignmentEd alignment)
        {
            // Word font sizes are in half-points, so size 12 becomes "24"; any colour other than
            // Red is written as black.
            var run = new RunProperties(new FontSize { Val = (size * 2).ToString() }, new Color { Val = color == ColorsEd.Red ? "FF0000" : "000000" });
            if (weight == FontWeightEd.bold)
                run.Append(new Bold());
            _body.Append(new Paragraph(
                new ParagraphProperties(new Justification { Val = alignment == TextAlignmentEd.center ? JustificationValues.Center : JustificationValues.Left }),
                new Run(run, new Text(text ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve })));
        }

        /// <summary>
        /// The table with borders, its columns sized by DataColumnExt.Width, with a bold header
        /// row when header is set.
        /// </summary>
        public void AddDataTable(DataTable table, bool header)
        {
            // Plain DataColumns count as width 1; for example, widths 2, 1, 1 give cells of 4800,
            // 2400 and 2400 Dxa.
            var widths = table.Columns.Cast<DataColumn>().Select(c => (c as DataColumnExt)?.Width ?? 1).ToArray();
            var border = new TableBorders(new TopBorder { Val = BorderValues.Single, Size = 4 }, new BottomBorder { Val = BorderValues.Single, Size = 4 },
                new LeftBorder { Val = BorderValues.Single, Size = 4 }, new RightBorder { Val = BorderValues.Single, Size = 4 },
                new InsideHorizontalBorder { Val = BorderValues.Single, Size = 4 }, new InsideVerticalBorder { Val = BorderValues.Single, Size = 4 });
            var result = new Table(new TableProperties(border, new TableWidth { Width = PAGEWIDTH.ToString(), Type = TableWidthUnitValues.Dxa }));
            TableRow Row(object[] cells, bool bold) => new TableRow(cells.Select((c, i) =>
            {
                // Convert.ToString gives an empty string for null and DBNull cells.
                var run = new Run(new Text(Convert.ToString(c) ?? string.Empty));
                if (bold)
                    run.PrependChild(new RunProperties(new Bold()));
                // The cast truncates: with seven equal widths each cell gets 1371, which totals
                // 9597 instead of 9600.
                return new TableCell(new TableCellProperties(new TableCellWidth { Width = ((int)(PAGEWIDTH * widths[i] / widths.Sum())).ToString(), Type = TableWidthUnitValues.Dxa }),
                    new Paragraph(run));
            }));
            if (header)
                result.Append(Row(table.Columns.Cast<DataColumn>().Select(c => (object)c.ColumnName).ToArray(), true));
            foreach (DataRow row in table.Rows)
                result.Append(Row(row.ItemArray, false));
            _body.Append(result);
        }

        public void Save() => _document.Save();

        public void Dispose() => _document.Dispose();
    }
}
