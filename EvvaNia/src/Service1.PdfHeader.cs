/*
 * Draws the header block at the top of a report PDF page. A left column pairs grey underlined
 * labels with values: the report type (chosen by frequency), the run mode, and the start, end and
 * generation times. A title sits to the right at a fixed offset, followed by metro blocks and a
 * grey divider line. The vertical position is threaded through the ref y parameter, so the caller
 * resumes drawing below the divider.
 */
using Microsoft.Win32;
using Spire.Pdf;
using Spire.Pdf.Graphics;
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Net.Mail;
using System.ServiceProcess;
using VG_REPORTING;

namespace EvvaNia
{
	public partial class Service1: ServiceBase
	{

		private void create_header(PdfPageBase page, PdfMargins margin, ref float y, ref float pageindheight, ref float pageindwidth, DateTime starttime,
				DateTime endtime, int frequency, string headtext, STATQUEUE stattotal, STATQUEUE metroblockheader, string bedrijfslogo, float y_bedrijfslogo, float zoom_bedrijfslogo, int queuenameid, bool schedulemode)
		{
			DateTime now;
			string datetime;
			float x;
			string reporttypetekst;

			now = DateTime.Now;
			try
			{
				y = 10;
				// x is 1.75/7.75 of the canvas width, about 22.6%; for example, a 550-unit canvas
				// gives x ≈ 124.2. The title and metro blocks start here, to the right of the
				// label column.
				x = page.Canvas.ClientSize.Width * 1.75f / 7.75f;

				// Any frequency other than monthly or weekly, including unrecognised values, falls
				// back to text 1.
				if (frequency == (int)reportfrequency.monthly)
					reporttypetekst = get_tekst(3);
				else if (frequency == (int)reportfrequency.weekly)
					reporttypetekst = get_tekst(2);
				else
					reporttypetekst = get_tekst(1);

				PdfRGBColor labelcolor = new PdfRGBColor(Color.FromArgb(157, 156, 156));

				PdfSolidBrush labelbrush = new PdfSolidBrush(labelcolor);

				PdfTrueTypeFont labelfont = new PdfTrueTypeFont(new Font("Calibri Light", 10f, FontStyle.Underline));
				PdfStringFormat formatleft = new PdfStringFormat(PdfTextAlignment.Left);

				page.Canvas.DrawString(get_tekst(4), labelfont, labelbrush,
						0,
						y, formatleft);
				y = y + labelfont.MeasureString(get_tekst(4), formatleft).Height;

				PdfTrueTypeFont reporttypefont = new PdfTrueTypeFont(new Font("Calibri", 11f, FontStyle.Bold));

				page.Canvas.DrawString(reporttypetekst, reporttypefont, PdfBrushes.Black,
						0,
						y, formatleft);
				// Records the top and the width of the report-type text so the caller can locate
				// that line on the page.
				pageindheight = y;
				pageindwidth = reporttypefont.MeasureString(reporttypetekst, formatleft).Width;

				// Each value line adds 4 units of spacing after its height, while labels add none,
				// so every label sits tight above its value.
				y = y + reporttypefont.MeasureString(reporttypetekst, formatleft).Height + 4;

				page.Canvas.DrawString(get_tekst(5), labelfont, labelbrush,
						0,
						y, formatleft);

				y = y + labelfont.MeasureString(get_tekst(5), formatleft).Height;

				PdfTrueTypeFont boldfont = new PdfTrueTypeFont(new Font("Calibri", 11f, FontStyle.Bold));
				PdfTrueTypeFont valuefont = new PdfTrueTypeFont(new Font("Calibri", 11f, FontStyle.Regular));

				if (schedulemode)
				{
					page.Canvas.DrawString(get_tekst(6), valuefont, PdfBrushes.Black,
							0,
							y, formatleft);
					y = y + valuefont.MeasureString(get_tekst(6), formatleft).Height + 4;
				}
				else
				{
					page.Canvas.DrawString(get_tekst(54), valuefont, PdfBrushes.Black,
							0,
							y, formatleft);
					y = y + valuefont.MeasureString(get_tekst(54), formatleft).Height + 4;
				}

				page.Canvas.DrawString(get_tekst(7), labelfont, labelbrush,
						0,
						y, formatleft);

				y = y + labelfont.MeasureString(get_tekst(7), formatleft).Height;

				// Day, month, hour and minute are padded to two digits and the year is not; day 5,
				// month 3, hour 9, minute 7 render as 05-03-<year> | 09:07.
				datetime = String.Format("{0:00}-{1:00}-{2} | {3:00}:{4:00}",
		starttime.Day,
		starttime.Month,
		starttime.Year,
		starttime.Hour,
		starttime.Minute);

				page.Canvas.DrawString(datetime, valuefont, PdfBrushes.Black,
						0,
						y, formatleft);

				y = y + valuefont.MeasureString(datetime, formatleft).Height + 4;

				page.Canvas.DrawString(get_tekst(8), labelfont, labelbrush,
						0,
						y, formatleft);

				y = y + labelfont.MeasureString(get_tekst(8), formatleft).Height;


				datetime = String.Format("{0:00}-{1:00}-{2} | {3:00}:{4:00}",
		endtime.Day,
		endtime.Month,
		endtime.Year,
		endtime.Hour,
		endtime.Minute);

				page.Canvas.DrawString(datetime, valuefont, PdfBrushes.Black,
						0,
						y, formatleft);

				y = y + valuefont.MeasureString(datetime, formatleft).Height + 4;

				page.Canvas.DrawString(get_tekst(9), labelfont, labelbrush,
						0,
						y, formatleft);

				y = y + labelfont.MeasureString(get_tekst(9), formatleft).Height;

				datetime = String.Format("{0:00}-{1:00}-{2} | {3:00}:{4:00}",
		now.Day,
		now.Month,
		now.Year,
		now.Hour,
		now.Minute);

				page.Canvas.DrawString(datetime, valuefont, PdfBrushes.Black,
						0,
						y, formatleft);

				y = y + valuefont.MeasureString(datetime, formatleft).Height;

				y = y + boldfont.MeasureString(get_tekst(4), formatleft).Height;

				string vglogo = String.Empty;
				float y_vglogo = 1;
				float zoom_vglogo = 1;
				// get_vglogo fills the path, offset and zoom through its ref parameters, and
				// PdfImage.FromFile then loads the file at the returned path.
				get_vglogo(ref vglogo, ref y_vglogo, ref zoom_vglogo);

				PdfImage vglogoimage = PdfImage.FromFile(vglogo);

				datetime = "Velvodex VisualGroups";
				PdfTrueTypeFont titlefont = new PdfTrueTypeFont(new Font("Calibri", 24f, FontStyle.Bold));

				// The title is placed at x and a fixed height of 12, level with the top of the
				// label column.
				page.Canvas.DrawString(datetime, titlefont, PdfBrushes.Black,
						x,
						12, formatleft);
				// The metro blocks start at a fixed 50, however far down the label column reached.
				// create_metroblocks receives y by reference, and the divider is drawn at whatever
				// y it leaves.
				y = 50;

				create_metroblocks(page, headtext, stattotal, metroblockheader, ref y, x, queuenameid);

				PointF[] pointFs = new PointF[2];
				pointFs[0] = new PointF(0, y);
				pointFs[1] = new PointF(page.Canvas.ClientSize.Width, y);
				PdfPath path = new PdfPath();
				path.AddLine(pointFs[0], pointFs[1]);

				// Save and Restore bracket the divider drawing so that any graphics-state change
				// made there does not carry into later drawing on the page.
				PdfGraphicsState state = page.Canvas.Save();

				PdfPen dividerpen = new PdfPen(Color.DarkGray, 2f);
				PdfBrush dividerbrush = new PdfSolidBrush(Color.DarkGray);

				page.Canvas.DrawPath(dividerpen, dividerbrush, path);

				page.Canvas.Restore(state);
				// Leaves 10 units of space below the divider for the caller's next content.
				y = y + 10;

			}
			catch (Exception ex)
			{
				// Failures are logged rather than rethrown, so the caller continues with y,
				// pageindheight and pageindwidth as they stood when the error occurred.
				global_log_to_file(string.Format("Error in create_header {0}", ex.Message), 120, 0);
			}
		}

	}
}
