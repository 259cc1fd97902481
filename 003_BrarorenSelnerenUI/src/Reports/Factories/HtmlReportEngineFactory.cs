/*
 * Creates report engines that all share one HTML-to-PDF converter, built once in the constructor
 * over the native PDF tools. Each Create call returns a new HtmlReportEngine bound to the given
 * template folder. Dispose disposes that shared converter, which engines created earlier still
 * hold.
 */
using System;
using Braroren.Selneren.UI.Interfaces.Reports;
using Braroren.Selneren.UI.Interfaces.Reports.Factories;
using Braroren.Selneren.UI.Interfaces.Providers;
using Braroren.Selneren.Common.Interfaces.Wrappers.IO;
using WkHtmlToPdfDotNet;
using WkHtmlToPdfDotNet.Contracts;

namespace Braroren.Selneren.UI.Reports.Factories
{
    public class HtmlReportEngineFactory : IReportEngineFactory, IDisposable
    {
        private readonly ITextProvider _textProvider;

        private readonly IFileWrapper _fileWrapper;

        private readonly IConverter _converter;

        public HtmlReportEngineFactory(ITextProvider textProvider, IFileWrapper fileWrapper)
        {
            _textProvider = textProvider ?? throw new ArgumentNullException(nameof(textProvider));

            _fileWrapper = fileWrapper ?? throw new ArgumentNullException(nameof(fileWrapper));

            // Created once per factory rather than per engine, so every report rendered through
            // engines from this factory goes through the same converter.
            _converter = new BasicConverter(new PdfTools());
        }

        public IReportEngine Create(string templateFolder)
        {
            return new HtmlReportEngine(_textProvider, templateFolder, _converter, _fileWrapper);
        }

        public void Dispose()
        {
            ((IDisposable)_converter).Dispose();
        }
    }
}
