// Stand-in for Spire.PDF (not served here): the grid members the reporting service calls, drawing
// through PDFsharp 6.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using PdfSharp.Drawing;
using Spire.Pdf.Graphics;

namespace Spire.Pdf.Grid
{
    public class PdfGrid
    {
        private const float padding = 2f;
        private readonly PdfGridColumnCollection columns = new PdfGridColumnCollection();
        private readonly PdfGridRowCollection rows;

        public PdfGrid()
        {
            rows = new PdfGridRowCollection(columns);
        }

        public PdfGridColumnCollection Columns
        {
            get { return columns; }
        }

        public PdfGridRowCollection Rows
        {
            get { return rows; }
        }

        // Draws the rows top down from location (canvas coordinates) and returns the area covered.
        // A row is as high as its Height, or higher when its wrapped text needs more.
        public PdfLayoutResult Draw(PdfPageBase page, PointF location)
        {
            // This stub draws every row on the given page and never continues onto a new one, so
            // rows past the bottom of the page fall outside it, unlike Spire.PDF, whose grid
            // layout carries on onto further pages.
            PdfCanvas canvas = page.Canvas;
            float width = 0;
            foreach (PdfGridColumn column in columns)
                width += column.Width;

            List<float> heights = new List<float>();
            List<List<string>[]> texts = new List<List<string>[]>();
            for (int r = 0; r < rows.Count; r++)
            {
                PdfGridRow row = rows[r];
                float height = row.Height;
                List<string>[] celltexts = new List<string>[row.Cells.Count];
                for (int i = 0; i < row.Cells.Count; i++)
                {
                    PdfGridCell cell = row.Cells[i];
                    if (cell.Value == null)
                        continue;
                    celltexts[i] = cell.Style.Font.Wrap(cell.Value.ToString(), columns[i].Width - 2 * padding);
                    height = Math.Max(height, celltexts[i].Count * cell.Style.Font.Height + 2 * padding);
                }
                heights.Add(height);
                texts.Add(celltexts);
            }

            // Fills and text first, borders last, so no fill covers a neighbour's border.
            for (int pass = 0; pass < 2; pass++)
            {
                float y = location.Y;
                for (int r = 0; r < rows.Count; r++)
                {
                    float x = location.X;
                    PdfGridRow row = rows[r];
                    for (int i = 0; i < row.Cells.Count; i++)
                    {
                        PdfGridCell cell = row.Cells[i];
                        RectangleF rect = new RectangleF(x, y, columns[i].Width, heights[r]);
                        if (pass == 0)
                            DrawContent(canvas, cell, rect, texts[r][i]);
                        else
                            DrawBorders(canvas, cell.Style.Borders, rect);
                        x += columns[i].Width;
                    }
                    y += heights[r];
                }
            }

            float total = 0;
            foreach (float height in heights)
                total += height;
            return new PdfLayoutResult(new RectangleF(location.X, location.Y, width, total));
        }

        private static void DrawContent(PdfCanvas canvas, PdfGridCell cell, RectangleF rect, List<string> lines)
        {
            PdfGridCellStyle style = cell.Style;
            if (style.BackgroundBrush != null)
                canvas.Graphics.DrawRectangle(style.BackgroundBrush.Brush, rect.X, rect.Y, rect.Width, rect.Height);
            if (lines == null)
                return;
            // The text is filled with TextBrush; with only a TextPen set, in the pen's colour.
            PdfBrush brush = style.TextBrush;
            if (brush == null)
                brush = style.TextPen != null ? new PdfBrush(new XSolidBrush(style.TextPen.Pen.Color)) : PdfBrushes.Black;
            PdfStringFormat format = cell.StringFormat ?? new PdfStringFormat(PdfTextAlignment.Left);
            float x = format.Alignment == PdfTextAlignment.Center ? rect.X + rect.Width / 2 : rect.X + padding;
            canvas.DrawString(string.Join("\n", lines), style.Font, brush, x, rect.Y + padding, format);
        }

        private static void DrawBorders(PdfCanvas canvas, PdfGridBorders borders, RectangleF rect)
        {
            XGraphics g = canvas.Graphics;
            if (borders.Top != null)
                g.DrawLine(borders.Top.Pen, rect.Left, rect.Top, rect.Right, rect.Top);
            if (borders.Bottom != null)
                g.DrawLine(borders.Bottom.Pen, rect.Left, rect.Bottom, rect.Right, rect.Bottom);
            if (borders.Left != null)
                g.DrawLine(borders.Left.Pen, rect.Left, rect.Top, rect.Left, rect.Bottom);
            if (borders.Right != null)
                g.DrawLine(borders.Right.Pen, rect.Right, rect.Top, rect.Right, rect.Bottom);
        }
    }

    public class PdfGridColumnCollection : IEnumerable<PdfGridColumn>
    {
        private readonly List<PdfGridColumn> columns = new List<PdfGridColumn>();

        public PdfGridColumn Add()
        {
            PdfGridColumn column = new PdfGridColumn();
            columns.Add(column);
            return column;
        }

        internal int Count
        {
            get { return columns.Count; }
        }

        internal PdfGridColumn this[int index]
        {
            get { return columns[index]; }
        }

        public IEnumerator<PdfGridColumn> GetEnumerator()
        {
            return columns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return columns.GetEnumerator();
        }
    }

    public class PdfGridColumn
    {
        public float Width { get; set; }
    }

    public class PdfGridRowCollection
    {
        private readonly PdfGridColumnCollection columns;
        private readonly List<PdfGridRow> rows = new List<PdfGridRow>();

        internal PdfGridRowCollection(PdfGridColumnCollection columns)
        {
            this.columns = columns;
        }

        // The new row has one cell per column defined so far.
        public PdfGridRow Add()
        {
            PdfGridRow row = new PdfGridRow(columns.Count);
            rows.Add(row);
            return row;
        }

        internal int Count
        {
            get { return rows.Count; }
        }

        internal PdfGridRow this[int index]
        {
            get { return rows[index]; }
        }
    }

    public class PdfGridRow
    {
        private readonly PdfGridCellCollection cells;

        internal PdfGridRow(int count)
        {
            cells = new PdfGridCellCollection(count);
        }

        public float Height { get; set; }

        public PdfGridCellCollection Cells
        {
            get { return cells; }
        }
    }

    public class PdfGridCellCollection
    {
        private readonly List<PdfGridCell> cells = new List<PdfGridCell>();

        internal PdfGridCellCollection(int count)
        {
            for (int i = 0; i < count; i++)
                cells.Add(new PdfGridCell());
        }

        // An index with no column behind it throws ArgumentOutOfRangeException.
        public PdfGridCell this[int index]
        {
            get { return cells[index]; }
        }

        internal int Count
        {
            get { return cells.Count; }
        }
    }

    public class PdfGridCell
    {
        private readonly PdfGridCellStyle style = new PdfGridCellStyle();

        public object Value { get; set; }

        public PdfStringFormat StringFormat { get; set; }

        public PdfGridCellStyle Style
        {
            get { return style; }
        }
    }

    public class PdfGridCellStyle
    {
        private static readonly PdfTrueTypeFont defaultfont = new PdfTrueTypeFont(new Font("Helvetica", 8f));
        private readonly PdfGridBorders borders = new PdfGridBorders();

        public PdfGridCellStyle()
        {
            Font = defaultfont;
        }

        public PdfTrueTypeFont Font { get; set; }

        public PdfPen TextPen { get; set; }

        public PdfBrush TextBrush { get; set; }

        public PdfBrush BackgroundBrush { get; set; }

        public PdfGridBorders Borders
        {
            get { return borders; }
        }
    }

    // A side left unset is not drawn, so columns nobody styles stay invisible.
    public class PdfGridBorders
    {
        public PdfPen All
        {
            set { Left = Right = Top = Bottom = value; }
        }

        public PdfPen Left { get; set; }

        public PdfPen Right { get; set; }

        public PdfPen Top { get; set; }

        public PdfPen Bottom { get; set; }
    }
}
