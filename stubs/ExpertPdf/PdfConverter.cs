// Stand-in for the ExpertPdf HTML-to-PDF converter (ExpertPdf.HtmlToPdf), which NuGet does not
// serve: the options the report code sets and GetPdfBytesFromUrl. The HTML file is laid out on A4
// by iTextSharp's simple HTML parser, then the footer text and page numbers are stamped on each page.
using System;
using System.Drawing;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;
using Font = iTextSharp.text.Font;

namespace ExpertPdf.HtmlToPdf
{
    public enum PdfPageSize { A4 }

    public enum PdfCompressionLevel { NoCompression, Normal, Best }

    public enum InternetSecurityZone { LocalMachine, Intranet, Trusted, Internet, AllowAll }

    public class PdfDocumentOptions
    {
        public PdfPageSize PdfPageSize { get; set; }
        public PdfCompressionLevel PdfCompressionLevel { get; set; }
        public bool ShowHeader { get; set; }
        public bool ShowFooter { get; set; }
        public int TopMargin { get; set; }
        public bool JpegCompressionEnabled { get; set; }
        public bool FitHeight { get; set; }
        public bool FitWidth { get; set; }
        public bool StretchToFit { get; set; }
        public bool GenerateSelectablePdf { get; set; }
    }

    public class PdfFooterOptions
    {
        public string FooterText { get; set; }
        public string FooterTextFontName { get; set; }
        public float FooterTextFontSize { get; set; }
        public Color FooterTextColor { get; set; }
        public bool DrawFooterLine { get; set; }
        public string PageNumberText { get; set; }
        public string PageNumberingFormatString { get; set; }
        public Color PageNumberTextColor { get; set; }
        public string PageNumberTextFontName { get; set; }
        public float PageNumberTextFontSize { get; set; }
        public bool ShowPageNumber { get; set; }
    }

    public class PdfConverter
    {
        public PdfDocumentOptions PdfDocumentOptions { get; } = new PdfDocumentOptions();
        public PdfFooterOptions PdfFooterOptions { get; } = new PdfFooterOptions();
        public int PageWidth { get; set; }
        public int PageHeight { get; set; }
        public bool RenderOnTimeout { get; set; }
        public int NavigationTimeout { get; set; }
        public InternetSecurityZone InternetSecurityZone { get; set; }
        public string LicenseKey { get; set; }

        public byte[] GetPdfBytesFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException(nameof(url));
            }

            var html = File.ReadAllText(url.StartsWith("file:") ? new Uri(url).LocalPath : url);
            var body = new MemoryStream();
            var document = new Document(PageSize.A4, 36, 36, 36 + PdfDocumentOptions.TopMargin, 48);
            PdfWriter.GetInstance(document, body);
            document.Open();
            // Installed fonts (Arial on Windows) carry the letters of every language but Chinese.
            if (!FontFactory.IsRegistered("Arial"))
            {
                FontFactory.RegisterDirectories();
            }
            var style = new StyleSheet();
            style.LoadTagStyle("body", "face", "Arial");
            style.LoadTagStyle("body", "encoding", BaseFont.IDENTITY_H);
            style.LoadTagStyle("h1", "size", "18pt");
            style.LoadTagStyle("h2", "size", "14pt");
            style.LoadTagStyle("h3", "size", "12pt");
            foreach (var element in HtmlWorker.ParseToList(new StringReader(html), style))
            {
                document.Add(element);
            }
            document.Close();
            if (!PdfDocumentOptions.ShowFooter)
            {
                return body.ToArray();
            }

            // &p; and &P; in the numbering format are the current and the total page.
            var reader = new PdfReader(body.ToArray());
            var output = new MemoryStream();
            var stamper = new PdfStamper(reader, output);
            for (var page = 1; page <= reader.NumberOfPages; page++)
            {
                var canvas = stamper.GetOverContent(page);
                var width = reader.GetPageSize(page).Width;
                ShowText(canvas, Element.ALIGN_LEFT, 36, PdfFooterOptions.FooterText, PdfFooterOptions.FooterTextFontName, PdfFooterOptions.FooterTextFontSize, PdfFooterOptions.FooterTextColor);
                if (PdfFooterOptions.ShowPageNumber)
                {
                    var number = (PdfFooterOptions.PageNumberingFormatString ?? PdfFooterOptions.PageNumberText + " &p;")
                        .Replace("&p;", page.ToString()).Replace("&P;", reader.NumberOfPages.ToString());
                    ShowText(canvas, Element.ALIGN_RIGHT, width - 36, number, PdfFooterOptions.PageNumberTextFontName, PdfFooterOptions.PageNumberTextFontSize, PdfFooterOptions.PageNumberTextColor);
                }
                if (PdfFooterOptions.DrawFooterLine)
                {
                    canvas.MoveTo(36, 36);
                    canvas.LineTo(width - 36, 36);
                    canvas.Stroke();
                }
            }
            stamper.Close();
            return output.ToArray();
        }

        private static void ShowText(PdfContentByte canvas, int alignment, float x, string text, string fontName, float size, Color color)
        {
            var fontColor = new BaseColor(color.R, color.G, color.B);
            var font = fontName == null
                ? new Font(Font.HELVETICA, size > 0 ? size : 8, Font.NORMAL, fontColor)
                : FontFactory.GetFont(fontName, BaseFont.IDENTITY_H, BaseFont.EMBEDDED, size > 0 ? size : 8, Font.NORMAL, fontColor);
            ColumnText.ShowTextAligned(canvas, alignment, new Phrase(text ?? string.Empty, font), x, 24, 0);
        }
    }
}
