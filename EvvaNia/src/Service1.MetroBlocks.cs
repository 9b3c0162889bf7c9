using System;
using System.Drawing;
using System.ServiceProcess;
using Spire.Pdf;
using Spire.Pdf.Graphics;
using Spire.Pdf.Grid;

namespace EvvaNia
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Draws headtext over the space right of x at y and below it one tile per figure column of stattotal,
        /// captioned by the same column of metroblockheader: columns 1 to 6, plus 7 when the
        /// header has an eighth column (the rule of create_data). The tiles take the colours of the
        /// matching header cells of the queue table and fill two rows up to the right edge. y is
        /// left below the tiles.
        /// </summary>
        private void create_metroblocks(PdfPageBase page, string headtext, STATQUEUE stattotal, STATQUEUE metroblockheader, ref float y, float x, int queuenameid)
        {
            global_log_to_file(String.Format("create_metroblocks queuenameid {0}", queuenameid), 140, 4);
            string[] figures = { stattotal.statqueuestring1, stattotal.statqueuestring2, stattotal.statqueuestring3, stattotal.statqueuestring4,
                stattotal.statqueuestring5, stattotal.statqueuestring6, stattotal.statqueuestring7 };
            string[] captions = { metroblockheader.statqueuestring1, metroblockheader.statqueuestring2, metroblockheader.statqueuestring3, metroblockheader.statqueuestring4,
                metroblockheader.statqueuestring5, metroblockheader.statqueuestring6, metroblockheader.statqueuestring7 };
            PdfRGBColor[] colors = { new PdfRGBColor(0, 191, 255), new PdfRGBColor(107, 176, 54), new PdfRGBColor(244, 28, 84), new PdfRGBColor(168, 191, 18),
                new PdfRGBColor(255, 194, 0), new PdfRGBColor(229, 227, 233), new PdfRGBColor(229, 227, 233) };
            int tiles = ((metroblockheader.statqueuestring7.ToUpper() == "EMPTY") || (metroblockheader.statqueuestring7 == String.Empty)) ? 6 : 7;

            PdfTrueTypeFont headfont = new PdfTrueTypeFont(new Font("Calibri", 14f, FontStyle.Bold));
            PdfTrueTypeFont figurefont = new PdfTrueTypeFont(new Font("Calibri", 16f, FontStyle.Bold));
            PdfTrueTypeFont captionfont = new PdfTrueTypeFont(new Font("Calibri", 7f, FontStyle.Regular));
            PdfStringFormat formatcenter = new PdfStringFormat(PdfTextAlignment.Center);

            // Centred over the tiles, clear of the page number create_pagenumbering puts after the
            // report-type line.
            page.Canvas.DrawString(headtext, headfont, PdfBrushes.Black, x + (page.Canvas.ClientSize.Width - x) / 2, y, formatcenter);
            y = y + headfont.MeasureString(headtext, formatcenter).Height + 4;

            int perrow = (tiles + 1) / 2;
            float gap = 4;
            float tilewidth = (page.Canvas.ClientSize.Width - x - (perrow - 1) * gap) / perrow;
            float tileheight = 44;

            for (int i = 0; i < tiles; i++)
            {
                float left = x + (i % perrow) * (tilewidth + gap);
                float top = y + (i / perrow) * (tileheight + gap);
                PdfPath tile = new PdfPath();
                tile.AddLine(new PointF(left, top), new PointF(left + tilewidth, top));
                tile.AddLine(new PointF(left + tilewidth, top), new PointF(left + tilewidth, top + tileheight));
                tile.AddLine(new PointF(left + tilewidth, top + tileheight), new PointF(left, top + tileheight));
                tile.AddLine(new PointF(left, top + tileheight), new PointF(left, top));
                page.Canvas.DrawPath(new PdfPen(colors[i], 0.2f), new PdfSolidBrush(colors[i]), tile);

                // White text on the coloured tiles, black on the whitish ones.
                PdfBrush textbrush = (i < 5) ? PdfBrushes.White : PdfBrushes.Black;
                page.Canvas.DrawString(figures[i], figurefont, textbrush, left + tilewidth / 2, top + 3, formatcenter);
                page.Canvas.DrawString(captions[i].Replace("<br>", "\n"), captionfont, textbrush, left + tilewidth / 2, top + 3 + figurefont.Height, formatcenter);
            }
            y = y + ((tiles + perrow - 1) / perrow) * (tileheight + gap) + 4;
        }

        /// <summary>
        /// Gives the grid 7 columns, or 8 when repcolumns is 8, as create_gridhead and
        /// create_proptable index cells 0 to 6 or 7: the first column width wide, the others
        /// column_width.
        /// </summary>
        private void create_griddefaults(PdfGrid grid, int repcolumns, float column_width, float width)
        {
            int columns = (repcolumns == 8) ? 8 : 7;
            for (int i = 0; i < columns; i++)
            {
                PdfGridColumn column = grid.Columns.Add();
                column.Width = (i == 0) ? width : column_width;
            }
        }
    }
}
