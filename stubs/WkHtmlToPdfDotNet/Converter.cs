// Stand-in for WkHtmlToPdfDotNet (an HTML-to-PDF converter over wkhtmltopdf), which NuGet does not
// serve: the document settings the report engine fills and the converter it calls. Convert lays
// out each object's HTML with iTextSharp's simple HTML parser, with the header and footer HTML
// files, when they exist, on every page.
using System;
using System.Collections.Generic;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;
using WkHtmlToPdfDotNet.Contracts;

namespace WkHtmlToPdfDotNet.Contracts
{
    public interface IDocument
    {
    }

    public interface IConverter
    {
        byte[] Convert(IDocument document);
    }
}

namespace WkHtmlToPdfDotNet
{
    public enum ColorMode { Color, Grayscale }

    public enum Orientation { Portrait, Landscape }

    public enum PaperKind { A4 }

    public class GlobalSettings
    {
        public ColorMode ColorMode { get; set; }
        public Orientation Orientation { get; set; }
        public PaperKind PaperSize { get; set; }
        public int DPI { get; set; }
        public string DocumentTitle { get; set; }
    }

    public class LoadSettings
    {
        public bool BlockLocalFileAccess { get; set; }
    }

    public class WebSettings
    {
        public bool EnableJavascript { get; set; }
        public bool EnableIntelligentShrinking { get; set; }
        public string DefaultEncoding { get; set; }
        public bool PrintMediaType { get; set; }
    }

    public class HeaderSettings
    {
        public string HtmlUrl { get; set; }
    }

    public class FooterSettings
    {
        public string HtmlUrl { get; set; }
    }

    public class ObjectSettings
    {
        public bool PagesCount { get; set; }
        public string HtmlContent { get; set; }
        public LoadSettings LoadSettings { get; set; } = new LoadSettings();
        public WebSettings WebSettings { get; } = new WebSettings();
        public HeaderSettings HeaderSettings { get; } = new HeaderSettings();
        public FooterSettings FooterSettings { get; } = new FooterSettings();
    }

    public class HtmlToPdfDocument : IDocument
    {
        public GlobalSettings GlobalSettings { get; } = new GlobalSettings();
        public List<ObjectSettings> Objects { get; } = new List<ObjectSettings>();
    }

    public class PdfTools
    {
    }

    public class BasicConverter : IConverter, IDisposable
    {
        private readonly PdfTools _tools;

        public BasicConverter(PdfTools tools)
        {
            _tools = tools ?? throw new ArgumentNullException(nameof(tools));
        }

        public byte[] Convert(IDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            var settings = (HtmlToPdfDocument)document;
            var output = new MemoryStream();
            // The page is always A4 with fixed margins, and ColorMode, PaperSize and DPI are
            // ignored, whereas wkhtmltopdf applies the requested colour mode, paper size and
            // resolution.
            var pdf = new Document(settings.GlobalSettings.Orientation == Orientation.Landscape ? PageSize.A4.Rotate() : PageSize.A4, 36, 36, 72, 72);
            var writer = PdfWriter.GetInstance(pdf, output);
            pdf.AddTitle(settings.GlobalSettings.DocumentTitle ?? string.Empty);
            pdf.Open();
            foreach (var objectSettings in settings.Objects)
            {
                writer.PageEvent = new HeaderFooter(objectSettings);
                foreach (var element in Parse(objectSettings.HtmlContent))
                {
                    pdf.Add(element);
                }
            }
            pdf.Close();
            return output.ToArray();
        }

        private static IEnumerable<IElement> Parse(string html)
        {
            // HtmlWorker handles only simple HTML and inline styles, and WebSettings, LoadSettings
            // and PagesCount are not applied, unlike wkhtmltopdf, which renders the page with a
            // WebKit engine.
            return HtmlWorker.ParseToList(new StringReader(html ?? string.Empty), new StyleSheet());
        }

        public void Dispose()
        {
        }

        private class HeaderFooter : PdfPageEventHelper
        {
            private readonly ObjectSettings _settings;

            public HeaderFooter(ObjectSettings settings)
            {
                _settings = settings;
            }

            public override void OnEndPage(PdfWriter writer, Document document)
            {
                var page = document.PageSize;
                Write(writer, _settings.HeaderSettings.HtmlUrl, page.Height - 70, page.Height - 10, page.Width);
                Write(writer, _settings.FooterSettings.HtmlUrl, 10, 70, page.Width);
            }

            private static void Write(PdfWriter writer, string file, float bottom, float top, float width)
            {
                // HtmlUrl is read only as a local file path, and the band is left empty when no
                // such file exists.
                if (!File.Exists(file))
                {
                    return;
                }

                var column = new ColumnText(writer.DirectContent);
                column.SetSimpleColumn(36, bottom, width - 36, top);
                foreach (var element in Parse(File.ReadAllText(file)))
                {
                    column.AddElement(element);
                }
                column.Go();
            }
        }
    }
}
