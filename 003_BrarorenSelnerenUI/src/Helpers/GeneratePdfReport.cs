/*
 * Builds a PDF report from an HTML template and opens it in the shell's default viewer.
 * GenerateReport and GenerateTestingReport each load a named template from the report engine and
 * fill it with data from the report data factory. Each then writes the filled HTML to test.html in
 * the local application data resources folder and calls SaveReport. SaveReport reads that same
 * file back and converts it to a PDF at the given path. Because test.html is the handoff between
 * the two steps, SaveReport only gives the intended report when the HTML was written just before
 * it.
 */
using ExpertPdf.HtmlToPdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Interfaces.Helpers;
using Braroren.Selneren.Common.Interfaces.Wrappers.IO;
using Braroren.Selneren.UI.Interfaces.Reports;
using Braroren.Selneren.UI.Interfaces.Reports.Factories;
using Braroren.Selneren.UI.DTOs;
using NLog;
using Application = System.Windows.Application;
using File = System.IO.File;
using Path = System.IO.Path;

namespace Braroren.Selneren.UI.Helpers
{
    public class GeneratePdfReport
    {
        private readonly IDeveloperHelper _developerHelper;
        private readonly IReportEngine _reportEngine;
        private readonly IFileWrapper _fileWrapper;
        private readonly IReportDataFactory _reportDataFactory;
        private readonly IProcessWrapper _processWrapper;
        /// <summary>
        /// Resource keys looked up in the WPF application resources, so the footer wording follows
        /// whichever language dictionary is merged at the time of the call.
        /// </summary>
        private const string FooterLabelForCommisioning = "Footer";
        private const string FooterLabelForTesting = "Footer1";
        private const string FooterLabelForAtText = "DateTimeAtText";
        /// <summary>
        /// Receives exceptions caught by the two generate methods before the localized error box is
        /// shown.
        /// </summary>
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public GeneratePdfReport(IDeveloperHelper developerHelper, IReportEngine reportEngine, IFileWrapper fileWrapper, IReportDataFactory reportDataFactory, IProcessWrapper processWrapper)
        {
            _developerHelper = developerHelper ?? throw new ArgumentNullException(nameof(developerHelper));
            _reportEngine = reportEngine ?? throw new ArgumentNullException(nameof(reportEngine));
            _fileWrapper = fileWrapper ?? throw new ArgumentNullException(nameof(fileWrapper));
            _reportDataFactory = reportDataFactory;
            _processWrapper = processWrapper ?? throw new ArgumentNullException(nameof(processWrapper));
        }

        /// <summary>
        /// Converts the fixed test.html file to an A4 PDF and writes it to path, replacing any file
        /// there. The flag only chooses the footer label: the Footer key for commissioning, Footer1
        /// otherwise. No exception is caught here, so a missing resource key, a conversion error or
        /// an unwritable path reaches the caller.
        /// </summary>
        public void SaveReport(string path, bool isCommissionningReport)
        {
            var converter = new PdfConverter();
            converter.PdfDocumentOptions.PdfPageSize = PdfPageSize.A4;
            converter.PdfDocumentOptions.PdfCompressionLevel = PdfCompressionLevel.Normal;

            converter.PdfDocumentOptions.ShowHeader = false;
            converter.PdfDocumentOptions.ShowFooter = true;
            converter.PageWidth = 805;
            converter.PageHeight = 1122;
            converter.PdfDocumentOptions.TopMargin = 12;
            // With RenderOnTimeout set, the converter renders what has loaded once the navigation
            // timeout of 10 passes, rather than failing the conversion.
            converter.RenderOnTimeout = true;
            converter.NavigationTimeout = 10;
            converter.InternetSecurityZone = InternetSecurityZone.AllowAll;
            converter.PdfDocumentOptions.JpegCompressionEnabled = false;

            // FitWidth and StretchToFit scale the rendered page to the A4 width, while FitHeight
            // off lets long content flow onto further pages.
            converter.PdfDocumentOptions.FitHeight = false;
            converter.PdfDocumentOptions.FitWidth = true;
            converter.PdfDocumentOptions.StretchToFit = true;
            converter.PdfDocumentOptions.GenerateSelectablePdf = true;

            // Thirty spaces of padding go before the footer text and after the page-number text,
            // moving both away from the page edges.
            var spaceCharacters = new string(' ', 30);

            // Add footer label
            if (isCommissionningReport)
            {
                // The footer reads: padding, label, version in brackets, the "at" text, then the
                // current time. DateTime.Now is formatted with the current thread culture, which
                // LanguageSelection sets along with the language. For example, a label L, version
                // V and at-text A give "<30 spaces>L (V) A <date time>".
                converter.PdfFooterOptions.FooterText = String.Format("{0}{1} ({2}) {3} {4}", spaceCharacters,
                    Application.Current.FindResource(FooterLabelForCommisioning),
                    ConstantsProperties.SoftwareVersion.Version,
                    Application.Current.FindResource(FooterLabelForAtText),
                    DateTime.Now);
            }
            else
            {
                converter.PdfFooterOptions.FooterText = String.Format("{0}{1} ({2}) {3} {4}", spaceCharacters,
                    Application.Current.FindResource(FooterLabelForTesting),
                    ConstantsProperties.SoftwareVersion.Version,
                    Application.Current.FindResource(FooterLabelForAtText),
                    DateTime.Now);
            }

            converter.PdfFooterOptions.DrawFooterLine = false;
            converter.PdfFooterOptions.PageNumberText = Application.Current.FindResource("Page").ToString();
            // The converter replaces &p; with the current page number and &P; with the page count,
            // so this gives text like "Page 2 Of 5" in the active language, followed by the
            // padding.
            converter.PdfFooterOptions.PageNumberingFormatString = String.Format("{0} &p; {1} &P;{2}",
                Application.Current.FindResource("Page"), Application.Current.FindResource("Of"), spaceCharacters);

            converter.PdfFooterOptions.PageNumberTextColor =
                System.Drawing.ColorTranslator.FromHtml("#A2A2A2");
            converter.PdfFooterOptions.PageNumberTextFontName = "Arial";
            converter.PdfFooterOptions.PageNumberTextFontSize = 5.25f;
            converter.PdfFooterOptions.ShowPageNumber = true;

            converter.PdfFooterOptions.FooterTextFontName = "Arial";
            converter.PdfFooterOptions.FooterTextFontSize = 5.25f;
            converter.PdfFooterOptions.FooterTextColor =
                System.Drawing.ColorTranslator.FromHtml("#A2A2A2");
            converter.LicenseKey = "YOUR-EXPERTPDF-LICENSE-KEY";

            // Reads the HTML that GenerateReport or GenerateTestingReport wrote just before this
            // call; whatever test.html holds at that moment is what is converted.
            var buffer = converter.GetPdfBytesFromUrl(Braroren.Selneren.Common.Utils.RessourcesLocalApplicationDataFolder + "\\test.html");
            File.WriteAllBytes(path, buffer);
        }

        /// <summary>
        /// Produces the commissioning report for the given devices. The project name and notes come
        /// from the currently selected project in ConstantsProperties. Every exception is logged
        /// and reported with a localized message box, and nothing is rethrown.
        /// </summary>
        public void GenerateReport(List<ProductInformationItem> selectedDevices)
        {
            try
            {
                // GetTempFileName creates an empty temp file and returns its name. Only its base
                // name is kept, as a unique suffix: a temp name tmp1A2B.tmp gives
                // Report_tmp1A2B.pdf in the temp folder.
                var extension = Path.GetFileNameWithoutExtension(Path.GetTempFileName());
                var reportPath = Path.GetTempPath() + "Report_" + extension + ".pdf";
                var htmlReport = _reportEngine.LoadReport("CommissioningReportTemplate");

                #region Generate the report
                var data = _reportDataFactory.GetDataForCommissioningReport(selectedDevices, ConstantsProperties.SelectedBrarorenCadProject.ProjectName, ConstantsProperties.SelectedBrarorenCadProject.Notes);
                // When preprocessing returns false, no HTML or PDF is written and no viewer opens;
                // the user sees no message either.
                if (htmlReport.PreprocessReport(data))
                {
                    File.WriteAllText(
                        Braroren.Selneren.Common.Utils.RessourcesLocalApplicationDataFolder + "\\test.html",
                        htmlReport.GetGeneratedHtmlReport());

                    // Passing true selects the commissioning footer label.
                    SaveReport(reportPath, true);

                    // UseShellExecute lets Windows open the .pdf with its associated application,
                    // which receives the "-n" argument and is started maximized.
                    var startInfo = new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = reportPath,
                        WindowStyle = System.Diagnostics.ProcessWindowStyle.Maximized,
                        Arguments = "-n",
                        UseShellExecute = true
                    };

                    System.Diagnostics.Process.Start(startInfo);
                }
                #endregion
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                MessageBox.Show(Application.Current.FindResource("ErrorMessageGenerateReport").ToString());
            }
        }

        /// <summary>
        /// Same flow as GenerateReport, for a single device with the TestingReport template and the
        /// Footer1 label. The output is named TestingReport_&lt;suffix&gt;.pdf. When the requester
        /// is omitted, the enum's default value is passed on to the data factory.
        /// </summary>
        public void GenerateTestingReport(ProductInformationItem device, ReportRequesterEnum reportRequesterEnum = default)
        {
            try
            {
                var extension = Path.GetFileNameWithoutExtension(Path.GetTempFileName());
                var reportPath = Path.GetTempPath() + "TestingReport_" + extension + ".pdf";
                var htmlReport = _reportEngine.LoadReport("TestingReport");

                #region Generate the report
                // A single space is passed as the second argument to the data factory.
                var data = _reportDataFactory.GetDataForTestingReport(device, " ", reportRequesterEnum);
                if (htmlReport.PreprocessReport(data))
                {
                    File.WriteAllText(
                        Braroren.Selneren.Common.Utils.RessourcesLocalApplicationDataFolder + "\\test.html",
                        htmlReport.GetGeneratedHtmlReport());

                    SaveReport(reportPath, false);

                    var startInfo = new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = reportPath,
                        WindowStyle = System.Diagnostics.ProcessWindowStyle.Maximized,
                        Arguments = "-n",
                        UseShellExecute = true
                    };

                    System.Diagnostics.Process.Start(startInfo);
                }
                #endregion
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                MessageBox.Show(Application.Current.FindResource("ErrorMessageGenerateReport").ToString());
            }
        }

    }
}
