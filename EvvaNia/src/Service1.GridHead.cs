/*
 * Builds and styles the header row of a Spire.PDF report grid from one STATQUEUE record. A single
 * row is appended to the caller's grid, and cells 0 to 7 take their text from the record's string
 * fields, with "<br>" turned into line breaks. How many cells get text depends on repcolumns.
 * Fonts, text colours, backgrounds and borders are then chosen by reporttype. Type 6 follows its
 * own path and returns early, while the other types share the text filling and border setup before
 * applying their own colour scheme. Any exception is logged and swallowed, so the caller cannot
 * tell a fully styled row from one that stopped partway.
 */
using System;
using System.Drawing;
using System.Net.Mail;
using System.Data.OleDb;
using System.Data.Odbc;
using Spire.Pdf;
using Spire.Pdf.Graphics;
using Spire.Pdf.Grid;
using System.ServiceProcess;
using System.Timers;
using System.Net.Sockets;

namespace EvvaNia
{
    public partial class Service1 : ServiceBase
    {

        /// <summary>
        /// Appends one header row to grid and styles it in place, returning nothing. repcolumns
        /// picks how many cells are filled: 3, 4 with type 6, more than 3 for cells 3 to 6, and
        /// exactly 8 for cell 7. reporttype picks the height and colour scheme; the code acts on
        /// the values 1 through 6. The three pens are used only in the eight-column layout, and a
        /// type with no branch of its own keeps the library's default cell styling. Cells are
        /// addressed by index, so the grid must already have at least as many columns as the cells
        /// written.
        /// </summary>
        private void create_gridhead(PdfGrid grid, int repcolumns, STATQUEUE head, PdfPen thinborder, PdfPen thickborder, PdfPen doublethickborder, int reporttype)
        {
            try
            {
                // The entry is written before the grid is touched, so the log shows the requested
                // layout even when a later step throws.
                global_log_to_file(String.Format("create_gridhead: {0} columns, reporttype = {1}", repcolumns, reporttype), 55, 4);
                PdfTrueTypeFont headerfont = new PdfTrueTypeFont(new Font("Calibri", 28f, FontStyle.Bold));
                // These 0.2-point pens are used as text outlines and cell borders; a thin pen in
                // the same colour as a background makes the border blend into that cell.
                PdfPen whiteborder = new PdfPen(new PdfRGBColor(Color.White), 0.2f);
                PdfPen blackborder = new PdfPen(new PdfRGBColor(Color.Black), 0.2f);
                PdfPen grayborder = new PdfPen(new PdfRGBColor(Color.DarkGray), 0.2f);

                // Each palette colour gets a solid brush for cell backgrounds and a pen of the
                // same colour for borders, so a coloured cell's edge matches its fill.
                PdfRGBColor green = new PdfRGBColor(107, 176, 54);

                PdfSolidBrush greenbrush = new PdfSolidBrush(green);
                PdfPen greenborder = new PdfPen(green, 0.2f);

                PdfRGBColor red1 = new PdfRGBColor(244, 28, 84);
                PdfSolidBrush red_1 = new PdfSolidBrush(red1);
                PdfPen red1border = new PdfPen(red1, 0.2f);

                PdfRGBColor olive = new PdfRGBColor(168, 191, 18);
                PdfSolidBrush olivebrush = new PdfSolidBrush(olive);
                PdfPen oliveborder = new PdfPen(olive, 0.2f);

                PdfRGBColor amber = new PdfRGBColor(255, 194, 0);
                PdfSolidBrush amberbrush = new PdfSolidBrush(amber);
                PdfPen amberborder = new PdfPen(amber, 0.2f);

                // The three grays get lighter from gray to gray1 to gray2, giving near-white
                // backgrounds for cells with black text.
                PdfRGBColor gray = new PdfRGBColor(229, 227, 233);
                PdfSolidBrush whitish = new PdfSolidBrush(gray);
                PdfPen whitishborder = new PdfPen(gray, 0.2f);

                PdfRGBColor gray1 = new PdfRGBColor(239, 237, 243);
                PdfSolidBrush whitish1 = new PdfSolidBrush(gray1);
                PdfPen whitish1border = new PdfPen(gray1, 0.2f);

                PdfRGBColor gray2 = new PdfRGBColor(249, 249, 249);
                PdfSolidBrush whitish2 = new PdfSolidBrush(gray2);
                PdfPen whitish2border = new PdfPen(gray2, 0.2f);

                PdfRGBColor blue1 = new PdfRGBColor(0, 191, 255);
                PdfSolidBrush blue_1 = new PdfSolidBrush(blue1);
                PdfPen blue1border = new PdfPen(blue1, 0.2f);
                // The row is added before any styling, so if a later step throws, the grid keeps a
                // row that is only partly filled.
                PdfGridRow rowh = grid.Rows.Add();
                // Type 5 styles only three cells and gets the shorter 22-unit row; every other
                // type, type 6 included, gets 35 units so two-line captions fit.
                if (reporttype == 5)
                {
                    rowh.Height = 22;
                }
                else
                {
                    rowh.Height = 35;
                }
                // Cells 0 to 2 are filled for every type. If any of these strings is null, Replace
                // throws a NullReferenceException, which the catch at the end logs.
                rowh.Cells[0].Value = head.statqueuestring0.Replace("<br>", "\n");
                rowh.Cells[1].Value = head.statqueuestring1.Replace("<br>", "\n");
                rowh.Cells[2].Value = head.statqueuestring2.Replace("<br>", "\n");
                // Type 6 uses at most four columns and handles everything itself, returning before
                // the shared logic for wider layouts below.
                if (reporttype == 6)
                {
                    // Format index {6} is repcolumns and indexes {1} to {5} are the first five
                    // header strings, so statqueuestring4 is logged even though this branch never
                    // displays it.
                    global_log_to_file(String.Format("create_gridhead:  reporttype = {0} repcolumns {6} header {1} {2} {3} {4} {5}", reporttype, head.statqueuestring0, head.statqueuestring1, head.statqueuestring2, head.statqueuestring3, head.statqueuestring4, repcolumns), 55, 0);
                    rowh.Cells[0].StringFormat = new PdfStringFormat(PdfTextAlignment.Center, PdfVerticalAlignment.Top);
                    rowh.Cells[1].StringFormat = new PdfStringFormat(PdfTextAlignment.Center, PdfVerticalAlignment.Top);
                    rowh.Cells[2].StringFormat = new PdfStringFormat(PdfTextAlignment.Center, PdfVerticalAlignment.Top);

                    // A 10-point bold font is created here and in each typed branch below. It is
                    // the font that reaches the cells; sizes are in points.
                    PdfTrueTypeFont headerfont1 = new PdfTrueTypeFont(new Font("Calibri", 10f, FontStyle.Bold));
                    rowh.Cells[0].Style.Font = headerfont1;
                    rowh.Cells[0].Style.TextPen = whiteborder;
                    rowh.Cells[0].Style.TextBrush = PdfBrushes.White;
                    rowh.Cells[0].Style.BackgroundBrush = PdfBrushes.DarkGray;
                    rowh.Cells[1].Style.Font = headerfont1;
                    rowh.Cells[1].Style.TextPen = whiteborder;
                    rowh.Cells[1].Style.TextBrush = PdfBrushes.White;
                    rowh.Cells[1].Style.BackgroundBrush = blue_1;
                    rowh.Cells[2].Style.Font = headerfont1;
                    rowh.Cells[2].Style.TextPen = blackborder;
                    rowh.Cells[2].Style.TextBrush = PdfBrushes.Black;
                    rowh.Cells[2].Style.BackgroundBrush = whitish;

                    // Each border pen matches its cell's background colour, so the cells read as
                    // solid coloured blocks without visible gridlines.
                    rowh.Cells[0].Style.Borders.All = grayborder;
                    rowh.Cells[1].Style.Borders.All = blue1border;
                    rowh.Cells[2].Style.Borders.All = whitishborder;

                    // Only exactly four columns adds cell 3 in the lightest-but-one gray; with any
                    // other count, type 6 shows just three captions.
                    if (repcolumns == 4)
                    {
                        rowh.Cells[3].Value = head.statqueuestring3.Replace("<br>", "\n");
                        rowh.Cells[3].StringFormat = new PdfStringFormat(PdfTextAlignment.Center, PdfVerticalAlignment.Top);
                        rowh.Cells[3].Style.Font = headerfont1;
                        rowh.Cells[3].Style.TextPen = blackborder;
                        rowh.Cells[3].Style.TextBrush = PdfBrushes.Black;
                        rowh.Cells[3].Style.BackgroundBrush = whitish1;
                        rowh.Cells[3].Style.Borders.All = whitish1border;
                    }
                    // Returning here keeps the later blocks from writing cells 3 to 7 or from
                    // replacing type 6's colours.
                    return;
                }

                // For any count above 3, cells 3 to 6 are all written, so the grid needs at least
                // seven columns. With four columns, for example, indexing cell 4 throws and the
                // rest of the row stays unstyled.
                if (repcolumns > 3)
                {
                    rowh.Cells[3].Value = head.statqueuestring3.Replace("<br>", "\n");
                    rowh.Cells[4].Value = head.statqueuestring4.Replace("<br>", "\n");
                    rowh.Cells[5].Value = head.statqueuestring5.Replace("<br>", "\n");
                    rowh.Cells[6].Value = head.statqueuestring6.Replace("<br>", "\n");
                    // Only an eight-column layout fills cell 7; seven columns stops at cell 6.
                    if (repcolumns == 8)
                    {
                        rowh.Cells[7].Value = head.statqueuestring7.Replace("<br>", "\n");
                    }
                }
                // Captions are centred horizontally and pinned to the top, so single-line and
                // two-line headers start on the same baseline.
                rowh.Cells[0].StringFormat = new PdfStringFormat(PdfTextAlignment.Center, PdfVerticalAlignment.Top);
                rowh.Cells[1].StringFormat = new PdfStringFormat(PdfTextAlignment.Center, PdfVerticalAlignment.Top);
                rowh.Cells[2].StringFormat = new PdfStringFormat(PdfTextAlignment.Center, PdfVerticalAlignment.Top);
                if (repcolumns > 3)
                {
                    rowh.Cells[3].StringFormat = new PdfStringFormat(PdfTextAlignment.Center, PdfVerticalAlignment.Top);
                    rowh.Cells[4].StringFormat = new PdfStringFormat(PdfTextAlignment.Center, PdfVerticalAlignment.Top);
                    rowh.Cells[5].StringFormat = new PdfStringFormat(PdfTextAlignment.Center, PdfVerticalAlignment.Top);
                    rowh.Cells[6].StringFormat = new PdfStringFormat(PdfTextAlignment.Center, PdfVerticalAlignment.Top);
                    // Example: with repcolumns = 8, cell 6 gets thin side borders and cell 7 is
                    // framed with thick top and bottom and the double-thick pen on the right. This
                    // closes the right edge of the table using the caller's pens.
                    if (repcolumns == 8)
                    {
                        rowh.Cells[6].Style.Borders.Left = thinborder;
                        rowh.Cells[6].Style.Borders.Right = thinborder;
                        rowh.Cells[7].Style.Borders.Top = thickborder;
                        rowh.Cells[7].Style.Borders.Bottom = thickborder;
                        rowh.Cells[7].Style.Borders.Left = thinborder;
                        rowh.Cells[7].Style.Borders.Right = doublethickborder;
                        rowh.Cells[7].StringFormat = new PdfStringFormat(PdfTextAlignment.Center, PdfVerticalAlignment.Top);
                    }
                    else
                    {
                        // With seven columns, cell 6 is the last cell, and its whitish border
                        // makes it blend into its own gray background.
                        rowh.Cells[6].Style.Borders.All = whitishborder;
                    }
                }
                else
                {
                    // With three columns, cell 2 is the last cell and gets the same blending
                    // border.
                    rowh.Cells[2].Style.Borders.All = whitishborder;
                }

                // Types 1 and 2 share one scheme for cells 0 to 6. They index up to cell 6, so
                // they need the wide layout. Setting Borders.All on cell 6 replaces the thin side
                // borders given to it above in the eight-column case. Cell 7 is never restyled
                // here, so it keeps its framed borders and the default font.
                if (reporttype == 1 || reporttype == 2)
                {
                    PdfTrueTypeFont headerfont1 = new PdfTrueTypeFont(new Font("Calibri", 10f, FontStyle.Bold));
                    rowh.Cells[0].Style.Font = headerfont1;
                    rowh.Cells[0].Style.TextPen = whiteborder;
                    rowh.Cells[0].Style.TextBrush = PdfBrushes.White;
                    rowh.Cells[0].Style.BackgroundBrush = PdfBrushes.DarkGray;
                    rowh.Cells[1].Style.Font = headerfont1;
                    rowh.Cells[1].Style.TextPen = whiteborder;
                    rowh.Cells[1].Style.TextBrush = PdfBrushes.White;
                    rowh.Cells[1].Style.BackgroundBrush = blue_1;
                    rowh.Cells[2].Style.Font = headerfont1;
                    rowh.Cells[2].Style.TextPen = whiteborder;
                    rowh.Cells[2].Style.TextBrush = PdfBrushes.White;
                    rowh.Cells[2].Style.BackgroundBrush = greenbrush;
                    rowh.Cells[3].Style.Font = headerfont1;
                    rowh.Cells[3].Style.TextPen = whiteborder;
                    rowh.Cells[3].Style.TextBrush = PdfBrushes.White;
                    // White text on a coloured fill uses the white pen, while the light gray fill
                    // in cell 6 needs black text and the black pen to stay readable.
                    rowh.Cells[3].Style.BackgroundBrush = red_1;  //red1 = PdfRGBColor(244,28,84)
                    rowh.Cells[4].Style.Font = headerfont1;
                    rowh.Cells[4].Style.TextPen = whiteborder;
                    rowh.Cells[4].Style.TextBrush = PdfBrushes.White;
                    rowh.Cells[4].Style.BackgroundBrush = olivebrush;
                    rowh.Cells[5].Style.Font = headerfont1;
                    rowh.Cells[5].Style.TextPen = whiteborder;
                    rowh.Cells[5].Style.TextBrush = PdfBrushes.White;
                    rowh.Cells[5].Style.BackgroundBrush = amberbrush;
                    rowh.Cells[6].Style.Font = headerfont1;
                    rowh.Cells[6].Style.TextPen = blackborder;
                    rowh.Cells[6].Style.TextBrush = PdfBrushes.Black;
                    rowh.Cells[6].Style.BackgroundBrush = whitish;  //gray = PdfRGBColor(229,227,233)

                    rowh.Cells[0].Style.Borders.All = grayborder;
                    rowh.Cells[1].Style.Borders.All = blue1border;
                    rowh.Cells[2].Style.Borders.All = greenborder;
                    rowh.Cells[3].Style.Borders.All = red1border;
                    rowh.Cells[4].Style.Borders.All = oliveborder;
                    rowh.Cells[5].Style.Borders.All = amberborder;
                    rowh.Cells[6].Style.Borders.All = whitishborder;
                }
                // Type 3 alternates coloured cells (gray, green, red, olive) with light gray cells
                // holding black text. Each cell's border again matches its fill.
                if (reporttype == 3)  //ROS
                {
                    PdfTrueTypeFont headerfont1 = new PdfTrueTypeFont(new Font("Calibri", 10f, FontStyle.Bold));
                    rowh.Cells[0].Style.Font = headerfont1;
                    rowh.Cells[0].Style.TextPen = whiteborder;
                    rowh.Cells[0].Style.TextBrush = PdfBrushes.White;
                    rowh.Cells[0].Style.BackgroundBrush = PdfBrushes.DarkGray;
                    rowh.Cells[1].Style.Font = headerfont1;
                    rowh.Cells[1].Style.TextPen = whiteborder;
                    rowh.Cells[1].Style.TextBrush = PdfBrushes.White;
                    rowh.Cells[1].Style.BackgroundBrush = greenbrush;
                    rowh.Cells[2].Style.Font = headerfont1;
                    rowh.Cells[2].Style.TextPen = blackborder;
                    rowh.Cells[2].Style.TextBrush = PdfBrushes.Black;
                    rowh.Cells[2].Style.BackgroundBrush = whitish;  //gray = PdfRGBColor(229,227,233)
                    rowh.Cells[3].Style.Font = headerfont1;
                    rowh.Cells[3].Style.TextPen = whiteborder;
                    rowh.Cells[3].Style.TextBrush = PdfBrushes.White;
                    rowh.Cells[3].Style.BackgroundBrush = red_1;  //red1 = PdfRGBColor(244,28,84)
                    rowh.Cells[4].Style.Font = headerfont1;
                    rowh.Cells[4].Style.TextPen = blackborder;
                    rowh.Cells[4].Style.TextBrush = PdfBrushes.Black;
                    rowh.Cells[4].Style.BackgroundBrush = whitish;  //gray = PdfRGBColor(229,227,233)
                    rowh.Cells[5].Style.Font = headerfont1;
                    rowh.Cells[5].Style.TextPen = whiteborder;
                    rowh.Cells[5].Style.TextBrush = PdfBrushes.White;
                    rowh.Cells[5].Style.BackgroundBrush = olivebrush;
                    rowh.Cells[6].Style.Font = headerfont1;
                    rowh.Cells[6].Style.TextPen = blackborder;
                    rowh.Cells[6].Style.TextBrush = PdfBrushes.Black;
                    rowh.Cells[6].Style.BackgroundBrush = whitish;  //gray = PdfRGBColor(229,227,233)

                    rowh.Cells[0].Style.Borders.All = grayborder;
                    rowh.Cells[1].Style.Borders.All = greenborder;
                    rowh.Cells[2].Style.Borders.All = whitishborder;
                    rowh.Cells[3].Style.Borders.All = red1border;
                    rowh.Cells[4].Style.Borders.All = whitishborder;
                    rowh.Cells[5].Style.Borders.All = oliveborder;
                    rowh.Cells[6].Style.Borders.All = whitishborder;
                }

                // Type 4 uses only the dark gray and red fills; the other cells are light gray
                // with black text.
                if (reporttype == 4)  //ECHO
                {
                    PdfTrueTypeFont headerfont1 = new PdfTrueTypeFont(new Font("Calibri", 10f, FontStyle.Bold));
                    rowh.Cells[0].Style.Font = headerfont1;
                    rowh.Cells[0].Style.TextPen = whiteborder;
                    rowh.Cells[0].Style.TextBrush = PdfBrushes.White;
                    rowh.Cells[0].Style.BackgroundBrush = PdfBrushes.DarkGray;
                    rowh.Cells[1].Style.Font = headerfont1;
                    rowh.Cells[1].Style.TextPen = blackborder;
                    rowh.Cells[1].Style.TextBrush = PdfBrushes.Black;
                    rowh.Cells[1].Style.BackgroundBrush = whitish;
                    rowh.Cells[2].Style.Font = headerfont1;
                    rowh.Cells[2].Style.TextPen = blackborder;
                    rowh.Cells[2].Style.TextBrush = PdfBrushes.Black;
                    rowh.Cells[2].Style.BackgroundBrush = whitish;
                    rowh.Cells[3].Style.Font = headerfont1;
                    rowh.Cells[3].Style.TextPen = whiteborder;
                    rowh.Cells[3].Style.TextBrush = PdfBrushes.White;
                    rowh.Cells[3].Style.BackgroundBrush = red_1;  //red1 = PdfRGBColor(244,28,84)
                    rowh.Cells[4].Style.Font = headerfont1;
                    rowh.Cells[4].Style.TextPen = blackborder;
                    rowh.Cells[4].Style.TextBrush = PdfBrushes.Black;
                    rowh.Cells[4].Style.BackgroundBrush = whitish;  //gray = PdfRGBColor(229,227,233)
                    rowh.Cells[5].Style.Font = headerfont1;
                    rowh.Cells[5].Style.TextPen = blackborder;
                    rowh.Cells[5].Style.TextBrush = PdfBrushes.Black;
                    rowh.Cells[5].Style.BackgroundBrush = whitish;  //gray = PdfRGBColor(229,227,233)
                    rowh.Cells[6].Style.Font = headerfont1;
                    rowh.Cells[6].Style.TextPen = blackborder;
                    rowh.Cells[6].Style.TextBrush = PdfBrushes.Black;
                    rowh.Cells[6].Style.BackgroundBrush = whitish;  //gray = PdfRGBColor(229,227,233)

                    // Borders are set side by side so that gray edges appear only between cells 1
                    // and 2 and between cells 4, 5 and 6. The remaining edges match the light gray
                    // fill, so these cells read as groups separated by gray dividers.
                    rowh.Cells[0].Style.Borders.All = grayborder;
                    rowh.Cells[1].Style.Borders.Left = whitishborder;
                    rowh.Cells[1].Style.Borders.Top = whitishborder;
                    rowh.Cells[1].Style.Borders.Bottom = whitishborder;
                    rowh.Cells[1].Style.Borders.Right = grayborder;
                    rowh.Cells[2].Style.Borders.Left = grayborder;
                    rowh.Cells[2].Style.Borders.Top = whitishborder;
                    rowh.Cells[2].Style.Borders.Bottom = whitishborder;
                    rowh.Cells[2].Style.Borders.Right = whitishborder;
                    rowh.Cells[3].Style.Borders.All = red1border;
                    rowh.Cells[4].Style.Borders.Left = whitishborder;
                    rowh.Cells[4].Style.Borders.Top = whitishborder;
                    rowh.Cells[4].Style.Borders.Bottom = whitishborder;
                    rowh.Cells[4].Style.Borders.Right = grayborder;
                    rowh.Cells[5].Style.Borders.Left = grayborder;
                    rowh.Cells[5].Style.Borders.Top = whitishborder;
                    rowh.Cells[5].Style.Borders.Bottom = whitishborder;
                    rowh.Cells[5].Style.Borders.Right = grayborder;
                    rowh.Cells[6].Style.Borders.Left = grayborder;
                    rowh.Cells[6].Style.Borders.Top = whitishborder;
                    rowh.Cells[6].Style.Borders.Bottom = whitishborder;
                    rowh.Cells[6].Style.Borders.Right = whitishborder;
                }

                // Type 5 styles only cells 0 to 2, matching its shorter row. If repcolumns is
                // above 3, cells 3 to 6 still hold text from the shared block but keep the default
                // style.
                if (reporttype == 5)
                {
                    PdfTrueTypeFont headerfont1 = new PdfTrueTypeFont(new Font("Calibri", 10f, FontStyle.Bold));
                    rowh.Cells[0].Style.Font = headerfont1;
                    rowh.Cells[0].Style.TextPen = whiteborder;
                    rowh.Cells[0].Style.TextBrush = PdfBrushes.White;
                    rowh.Cells[0].Style.BackgroundBrush = PdfBrushes.DarkGray;
                    rowh.Cells[1].Style.Font = headerfont1;
                    rowh.Cells[1].Style.TextPen = whiteborder;
                    rowh.Cells[1].Style.TextBrush = PdfBrushes.White;
                    rowh.Cells[1].Style.BackgroundBrush = greenbrush;
                    rowh.Cells[2].Style.Font = headerfont1;
                    rowh.Cells[2].Style.TextPen = blackborder;
                    rowh.Cells[2].Style.TextBrush = PdfBrushes.Black;
                    rowh.Cells[2].Style.BackgroundBrush = whitish;

                    rowh.Cells[0].Style.Borders.All = grayborder;
                    rowh.Cells[1].Style.Borders.All = greenborder;
                    rowh.Cells[2].Style.Borders.All = whitishborder;
                }
            }
            catch (Exception e)
            {
                // The error is only logged and not rethrown, so the caller goes on with a grid
                // whose header row may be partly filled or styled.
                global_log_to_file(String.Format("Error in create_gridhead {0}", e.Message), 120, 0);

            }
        }



    }
}
