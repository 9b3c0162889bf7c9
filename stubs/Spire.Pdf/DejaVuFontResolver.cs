// Stand-in for Spire.PDF (not served here), drawing through PDFsharp 6: PDFsharp finds no system
// fonts on Mono/Linux, so every family name (Calibri, Calibri Light, Helvetica...) is served from
// Debian's DejaVu Sans files (package fonts-dejavu-extra, which holds the condensed and extra-light
// faces read below), the condensed faces being closest in width to Calibri.
using System.IO;
using PdfSharp.Fonts;

namespace Spire.Pdf.Graphics
{
    internal class DejaVuFontResolver : IFontResolver
    {
        private const string folder = "/usr/share/fonts/truetype/dejavu/";
        private static readonly object sync = new object();

        internal static void Install()
        {
            lock (sync)
            {
                if (!(GlobalFontSettings.FontResolver is DejaVuFontResolver))
                    GlobalFontSettings.FontResolver = new DejaVuFontResolver();
            }
        }

        // The face name is the DejaVu file name; a "Light" family without bold takes the extra-light face.
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            string face;
            if (bold)
                face = italic ? "DejaVuSansCondensed-BoldOblique" : "DejaVuSansCondensed-Bold";
            else if (italic)
                face = "DejaVuSansCondensed-Oblique";
            else if (familyName.IndexOf("Light", System.StringComparison.OrdinalIgnoreCase) >= 0)
                face = "DejaVuSans-ExtraLight";
            else
                face = "DejaVuSansCondensed";
            return new FontResolverInfo(face);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(folder + faceName + ".ttf");
        }
    }
}
