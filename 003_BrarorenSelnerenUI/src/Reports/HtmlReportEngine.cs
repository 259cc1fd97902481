/*
 * Builds HtmlReport objects from a template folder and converts their generated HTML into PDF
 * bytes through the injected converter. LoadReport only reads the template. The caller must run
 * PreprocessReport on the report before RenderPdf, because RenderPdf asks the report for its
 * generated HTML.
 */
using System;
using Braroren.Selneren.UI.Interfaces.Reports;
using Braroren.Selneren.UI.Interfaces.Providers;
using Braroren.Selneren.Common.Interfaces.Wrappers.IO;
using WkHtmlToPdfDotNet;
using WkHtmlToPdfDotNet.Contracts;

namespace Braroren.Selneren.UI.Reports
{
    public class HtmlReportEngine : IReportEngine
    {
        private readonly ITextProvider _textProvider;

        private readonly IConverter _converter;

        private readonly IFileWrapper _fileWrapper;

        private readonly string _templateFolderPath;

        public HtmlReportEngine(   ITextProvider textProvider
                                 , string templateFolder
                                 , IConverter pdfConverter
                                 , IFileWrapper fileWrapper)
        {
            if (string.IsNullOrEmpty(templateFolder))
            {
                throw new ArgumentNullException(nameof(templateFolder));
            }

            _textProvider = textProvider ?? throw new ArgumentNullException(nameof(textProvider));
            _converter = pdfConverter ?? throw new ArgumentNullException(nameof(pdfConverter));
            _fileWrapper = fileWrapper;

            _templateFolderPath = templateFolder;
        }

        public IHtmlReport LoadReport(string reportId)
        {
            // The literal "\\\\" inserts two backslashes, so folder C:\T and id Summary give
            // C:\T\\Summary.html.
            return new HtmlReport(_templateFolderPath + "\\\\" + reportId + ".html", _textProvider, _fileWrapper);
        }

        /// <summary>
        /// Lays out an A4 portrait colour PDF at 72 DPI with page counting. Local file access is
        /// left unblocked so the header and footer HTML files, and local resources referenced by
        /// the report, can load.
        /// </summary>
        public byte[] RenderPdf(IHtmlReport report)
        {
            var doc = new HtmlToPdfDocument
                      {
                          GlobalSettings =
                          {
                              ColorMode = ColorMode.Color,
                              Orientation = Orientation.Portrait,
                              PaperSize = PaperKind.A4,
                              DPI = 72,
                              DocumentTitle = "Braroren Power Setup v1.5.0"
                          },
                          Objects =
                          {
                              new ObjectSettings
                              {
                                  // The header and footer paths below are joined to the folder
                                  // with no separator, so the folder string needs its trailing
                                  // separator: C:\T\ gives C:\T\Footer.html.
                                  PagesCount = true,
                                  LoadSettings = new LoadSettings{BlockLocalFileAccess  = false},
                                  WebSettings =
                                  {
                                      EnableJavascript = true,
                                      EnableIntelligentShrinking = false,
                                      DefaultEncoding = "utf-8",
                                      PrintMediaType = true
                                  },
                                  HtmlContent = report.GetGeneratedHtmlReport(),
                                  FooterSettings =
                                  {
                                      HtmlUrl = _templateFolderPath + "Footer.html"
                                  },
                                  HeaderSettings =
                                  {
                                      HtmlUrl = _templateFolderPath + "Header.html"
                                  }
                              }
                          }
                      };

            // Returns the converter's PDF bytes; when the engine comes from
            // HtmlReportEngineFactory, this is the converter shared by all its engines.
            return _converter.Convert(doc);
        }
    }
}
