using Microsoft.Win32;
using Spire.Pdf;
using Spire.Pdf.Graphics;
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Net.Mail;
using System.ServiceProcess;

namespace EvvaNia
{
	public partial class Service1: ServiceBase
	{

		/// <summary>
		/// Draws the first-page header and sets y below the divider line. pageindheight and
		/// pageindwidth return the top and width of the bold report-type line. Any exception is
		/// only logged, so the header may be partly drawn and y left mid-way.
		/// </summary>
		private void create_header(PdfPageBase page, PdfMargins margin, ref float y, ref float pageindheight, ref float pageindwidth, DateTime starttime,
				DateTime endtime, int frequency, string headtext, STATQUEUE stattotal, STATQUEUE metroblockheader, string bedrijfslogo, float y_bedrijfslogo, float zoom_bedrijfslogo, int queuenameid, bool schedulemode)
		{
			DateTime now;
			string datetime;
			float x;
			string stringtekst;

			now = DateTime.Now;
			try
			{
				y = 10;
				// The title and tiles start 1.75/7.75 of the page width in; on a 515-point-wide
				// page that is about 116 points.
				x = page.Canvas.ClientSize.Width * 1.75f / 7.75f;

				// Frequency 4 picks text 3 and frequency 1 picks text 2. Every other value,
				// including 0 or unknown codes, falls back to text 1.
				if (frequency == 4)
					stringtekst = get_tekst(3);
				else if (frequency == 1)
					stringtekst = get_tekst(2);
				else
					stringtekst = get_tekst(1);

				PdfRGBColor color998 = new PdfRGBColor(Color.FromArgb(157, 156, 156));

				PdfSolidBrush solidBrush998 = new PdfSolidBrush(color998);

				PdfTrueTypeFont pdfTrueTypeFont2188 = new PdfTrueTypeFont(new Font("Calibri Light", 10f, FontStyle.Underline));
				PdfStringFormat format2187 = new PdfStringFormat(PdfTextAlignment.Left);

				page.Canvas.DrawString(get_tekst(4), pdfTrueTypeFont2188, solidBrush998,
						0,
						y, format2187);
				y = y + pdfTrueTypeFont2188.MeasureString(get_tekst(4), format2187).Height;

				PdfTrueTypeFont pdfTrueTypeFont21880 = new PdfTrueTypeFont(new Font("Calibri", 11f, FontStyle.Bold));

				page.Canvas.DrawString(stringtekst, pdfTrueTypeFont21880, PdfBrushes.Black,
						0,
						y, format2187);
				pageindheight = y;
				pageindwidth = pdfTrueTypeFont21880.MeasureString(stringtekst, format2187).Width;

				// Value lines get 4 points of padding and grey labels get none, so each label
				// stays close to its value.
				y = y + pdfTrueTypeFont21880.MeasureString(stringtekst, format2187).Height + 4;

				page.Canvas.DrawString(get_tekst(5), pdfTrueTypeFont2188, solidBrush998,
						0,
						y, format2187);

				y = y + pdfTrueTypeFont2188.MeasureString(get_tekst(5), format2187).Height;

				PdfTrueTypeFont pdfTrueTypeFont21880Bold = new PdfTrueTypeFont(new Font("Calibri", 11f, FontStyle.Bold));
				PdfTrueTypeFont pdfTrueTypeFont21880Regular = new PdfTrueTypeFont(new Font("Calibri", 11f, FontStyle.Regular));

				if (schedulemode)
				{
					page.Canvas.DrawString(get_tekst(6), pdfTrueTypeFont21880Regular, PdfBrushes.Black,
							0,
							y, format2187);
					y = y + pdfTrueTypeFont21880Regular.MeasureString(get_tekst(6), format2187).Height + 4;
				}
				else
				{
					page.Canvas.DrawString(get_tekst(54), pdfTrueTypeFont21880Regular, PdfBrushes.Black,
							0,
							y, format2187);
					y = y + pdfTrueTypeFont21880Regular.MeasureString(get_tekst(54), format2187).Height + 4;
				}

				page.Canvas.DrawString(get_tekst(7), pdfTrueTypeFont2188, solidBrush998,
						0,
						y, format2187);

				y = y + pdfTrueTypeFont2188.MeasureString(get_tekst(7), format2187).Height;

				// Built from numeric fields so the output does not depend on the service's
				// culture. Day 5, hour 9 and minute 7 print as 05 and 09:07.
				datetime = String.Format("{0:00}-{1:00}-{2} | {3:00}:{4:00}",
		starttime.Day,
		starttime.Month,
		starttime.Year,
		starttime.Hour,
		starttime.Minute);

				page.Canvas.DrawString(datetime, pdfTrueTypeFont21880Regular, PdfBrushes.Black,
						0,
						y, format2187);

				y = y + pdfTrueTypeFont21880Regular.MeasureString(datetime, format2187).Height + 4;

				page.Canvas.DrawString(get_tekst(8), pdfTrueTypeFont2188, solidBrush998,
						0,
						y, format2187);

				y = y + pdfTrueTypeFont2188.MeasureString(get_tekst(8), format2187).Height;


				datetime = String.Format("{0:00}-{1:00}-{2} | {3:00}:{4:00}",
		endtime.Day,
		endtime.Month,
		endtime.Year,
		endtime.Hour,
		endtime.Minute);

				page.Canvas.DrawString(datetime, pdfTrueTypeFont21880Regular, PdfBrushes.Black,
						0,
						y, format2187);

				y = y + pdfTrueTypeFont21880Regular.MeasureString(datetime, format2187).Height + 4;

				page.Canvas.DrawString(get_tekst(9), pdfTrueTypeFont2188, solidBrush998,
						0,
						y, format2187);

				y = y + pdfTrueTypeFont2188.MeasureString(get_tekst(9), format2187).Height;

				datetime = String.Format("{0:00}-{1:00}-{2} | {3:00}:{4:00}",
		now.Day,
		now.Month,
		now.Year,
		now.Hour,
		now.Minute);

				page.Canvas.DrawString(datetime, pdfTrueTypeFont21880Regular, PdfBrushes.Black,
						0,
						y, format2187);

				y = y + pdfTrueTypeFont21880Regular.MeasureString(datetime, format2187).Height;

				y = y + pdfTrueTypeFont21880Bold.MeasureString(get_tekst(4), format2187).Height;

				string imageFilename = String.Empty;
				float imageWidth = 1;
				float imageHeight = 1;
				get_vglogo(ref imageFilename, ref imageWidth, ref imageHeight);

				PdfImage image998 = PdfImage.FromFile(imageFilename);

				datetime = "Velvodex VisualGroups";
				PdfTrueTypeFont pdfTrueTypeFont998 = new PdfTrueTypeFont(new Font("Calibri", 24f, FontStyle.Bold));

				page.Canvas.DrawString(datetime, pdfTrueTypeFont998, PdfBrushes.Black,
						x,
						12, format2187);
				// The tiles start at a fixed 50, whatever height the left text column reached.
				// They sit right of x, so the two columns do not overlap.
				y = 50;

				create_metroblocks(page, headtext, stattotal, metroblockheader, ref y, x, queuenameid);

				// The divider spans the full client width at the y returned by create_metroblocks,
				// so it falls below the tiles.
				PointF[] pointFs = new PointF[2];
				pointFs[0] = new PointF(0, y);
				pointFs[1] = new PointF(page.Canvas.ClientSize.Width, y);
				PdfPath path = new PdfPath();
				path.AddLine(pointFs[0], pointFs[1]);

				// Saving and restoring the state keeps the grey pen and brush from affecting later
				// drawing.
				PdfGraphicsState state = page.Canvas.Save();

				PdfPen pen195 = new PdfPen(Color.DarkGray, 2f);
				PdfBrush brush195 = new PdfSolidBrush(Color.DarkGray);

				page.Canvas.DrawPath(pen195, brush195, path);

				page.Canvas.Restore(state);
				y = y + 10;

			}
			catch (Exception ex)
			{
				global_log_to_file(string.Format("Error in create_header {0}", ex.Message), 120, 0);
			}
		}

	}
}
