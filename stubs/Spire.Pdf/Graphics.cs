// Stand-in for Spire.PDF (not served here): the canvas, colour, pen, brush, font, format, image and
// path members the reporting service calls, drawing through PDFsharp 6.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using PdfSharp.Drawing;

namespace Spire.Pdf.Graphics
{
    public class PdfCanvas
    {
        private readonly XGraphics graphics;
        private readonly SizeF clientsize;
        private bool flushed;

        internal PdfCanvas(XGraphics graphics, SizeF pagesize, PdfMargins margins)
        {
            this.graphics = graphics;
            clientsize = new SizeF(pagesize.Width - margins.Left - margins.Right, pagesize.Height - margins.Top - margins.Bottom);
            graphics.TranslateTransform(margins.Left, margins.Top);
        }

        internal XGraphics Graphics
        {
            get { return graphics; }
        }

        public SizeF ClientSize
        {
            get { return clientsize; }
        }

        // y is the top of the first line; x is the left end (Left) or the middle (Center) of each line.
        public void DrawString(string s, PdfTrueTypeFont font, PdfBrush brush, float x, float y, PdfStringFormat format)
        {
            XStringFormat xformat = new XStringFormat();
            xformat.Alignment = format.Alignment == PdfTextAlignment.Center ? XStringAlignment.Center : XStringAlignment.Near;
            xformat.LineAlignment = XLineAlignment.Near;
            foreach (string line in s.Split('\n'))
            {
                graphics.DrawString(line, font.Font, brush.Brush, x, y, xformat);
                y += font.Height;
            }
        }

        public void DrawPath(PdfPen pen, PdfBrush brush, PdfPath path)
        {
            graphics.DrawPath(pen.Pen, brush.Brush, path.Path);
        }

        public PdfGraphicsState Save()
        {
            return new PdfGraphicsState(graphics.Save());
        }

        public void Restore(PdfGraphicsState state)
        {
            graphics.Restore(state.State);
        }

        internal void Flush()
        {
            if (!flushed)
                graphics.Dispose();
            flushed = true;
        }
    }

    public class PdfGraphicsState
    {
        internal readonly XGraphicsState State;

        internal PdfGraphicsState(XGraphicsState state)
        {
            State = state;
        }
    }

    public enum PdfGraphicsUnit
    {
        Centimeter,
        Point
    }

    public class PdfUnitConvertor
    {
        public float ConvertUnits(float value, PdfGraphicsUnit from, PdfGraphicsUnit to)
        {
            return value * PointsPer(from) / PointsPer(to);
        }

        private static float PointsPer(PdfGraphicsUnit unit)
        {
            return unit == PdfGraphicsUnit.Centimeter ? 72f / 2.54f : 1f;
        }
    }

    public class PdfMargins
    {
        public float Top { get; set; }
        public float Bottom { get; set; }
        public float Left { get; set; }
        public float Right { get; set; }
    }

    public struct PdfRGBColor
    {
        internal readonly XColor Color;

        public PdfRGBColor(Color color)
        {
            Color = XColor.FromArgb(color.A, color.R, color.G, color.B);
        }

        public PdfRGBColor(byte r, byte g, byte b)
        {
            Color = XColor.FromArgb(r, g, b);
        }

        public static implicit operator PdfRGBColor(Color color)
        {
            return new PdfRGBColor(color);
        }
    }

    public class PdfPen
    {
        internal readonly XPen Pen;

        public PdfPen(PdfRGBColor color, float width)
        {
            Pen = new XPen(color.Color, width);
        }
    }

    public class PdfBrush
    {
        internal readonly XBrush Brush;

        internal PdfBrush(XBrush brush)
        {
            Brush = brush;
        }
    }

    public class PdfSolidBrush : PdfBrush
    {
        public PdfSolidBrush(PdfRGBColor color) : base(new XSolidBrush(color.Color))
        {
        }
    }

    public static class PdfBrushes
    {
        public static PdfBrush Black
        {
            get { return new PdfSolidBrush(System.Drawing.Color.Black); }
        }

        public static PdfBrush White
        {
            get { return new PdfSolidBrush(System.Drawing.Color.White); }
        }

        public static PdfBrush DarkGray
        {
            get { return new PdfSolidBrush(System.Drawing.Color.DarkGray); }
        }
    }

    public class PdfTrueTypeFont
    {
        // PDFsharp measures text on a graphics object; this one belongs to no page.
        private static readonly XGraphics measure;
        internal readonly XFont Font;

        static PdfTrueTypeFont()
        {
            DejaVuFontResolver.Install();
            measure = XGraphics.CreateMeasureContext(new XSize(595, 842), XGraphicsUnit.Point, XPageDirection.Downwards);
        }

        // The requested family name (e.g. "Calibri Light") is kept: the font resolver picks the face.
        public PdfTrueTypeFont(Font font)
        {
            XFontStyleEx style = XFontStyleEx.Regular;
            if (font.Bold) style |= XFontStyleEx.Bold;
            if (font.Italic) style |= XFontStyleEx.Italic;
            if (font.Underline) style |= XFontStyleEx.Underline;
            if (font.Strikeout) style |= XFontStyleEx.Strikeout;
            // Spire draws with the named TrueType font. Here the resolver serves DejaVu Sans for
            // every family, so text widths and wrapping differ from Spire's.
            Font = new XFont(font.OriginalFontName ?? font.Name, font.SizeInPoints, style);
        }

        // Line spacing in points.
        public float Height
        {
            get { return (float)Font.GetHeight(); }
        }

        // Width of the widest line, height of all lines ('\n' separates lines).
        public SizeF MeasureString(string s, PdfStringFormat format)
        {
            string[] lines = s.Split('\n');
            float width = 0;
            foreach (string line in lines)
                width = Math.Max(width, Width(line));
            return new SizeF(width, lines.Length * Height);
        }

        internal float Width(string s)
        {
            return (float)measure.MeasureString(s, Font).Width;
        }

        // Breaks each line at spaces so that no line is wider than width, unless a single word is.
        internal List<string> Wrap(string s, float width)
        {
            List<string> lines = new List<string>();
            foreach (string paragraph in s.Split('\n'))
            {
                string line = string.Empty;
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && Width(candidate) > width)
                    {
                        lines.Add(line);
                        line = word;
                    }
                    else
                        line = candidate;
                }
                lines.Add(line);
            }
            return lines;
        }
    }

    public enum PdfTextAlignment
    {
        Left,
        Center
    }

    public enum PdfVerticalAlignment
    {
        Top
    }

    public class PdfStringFormat
    {
        internal readonly PdfTextAlignment Alignment;

        public PdfStringFormat(PdfTextAlignment alignment)
        {
            Alignment = alignment;
        }

        // Top, the only vertical alignment, is how text is always placed.
        public PdfStringFormat(PdfTextAlignment alignment, PdfVerticalAlignment lineAlignment) : this(alignment)
        {
        }
    }

    public class PdfImage
    {
        internal readonly XImage Image;

        private PdfImage(XImage image)
        {
            Image = image;
        }

        // A missing file, or an empty name, throws FileNotFoundException.
        public static PdfImage FromFile(string filename)
        {
            if (!File.Exists(filename))
                throw new FileNotFoundException("Image file not found.", filename);
            return new PdfImage(XImage.FromFile(filename));
        }
    }

    public class PdfPath
    {
        internal readonly XGraphicsPath Path = new XGraphicsPath();

        public void AddLine(PointF point1, PointF point2)
        {
            Path.AddLine(point1.X, point1.Y, point2.X, point2.Y);
        }
    }

    public class PdfLayoutResult
    {
        private readonly RectangleF bounds;

        internal PdfLayoutResult(RectangleF bounds)
        {
            this.bounds = bounds;
        }

        // Where the drawn element lies, in canvas coordinates.
        public RectangleF Bounds
        {
            get { return bounds; }
        }
    }
}
