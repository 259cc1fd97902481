/*
 * Builds GeneratePdfReport instances from dependencies supplied once. The constructor checks four
 * of its five arguments for null and stores all five. Each Create call returns a new report object
 * that shares those same dependency instances.
 */
using System;
using Braroren.Selneren.Common.Interfaces.Wrappers.IO;
using Braroren.Selneren.Common.Interfaces.Helpers;
using Braroren.Selneren.UI.Interfaces.Reports;
using Braroren.Selneren.UI.Interfaces.Reports.Factories;

namespace Braroren.Selneren.UI.Helpers.Factories
{
    public class GeneratePdfReportFactory : IGeneratePdfReportFactory
    {
        private readonly IDeveloperHelper _developerHelper;
        private readonly IReportEngine _reportEngine;
        private readonly IFileWrapper _fileWrapper;
        private readonly IReportDataFactory _reportDataFactory;
        private readonly IProcessWrapper _processWrapper;

        public GeneratePdfReportFactory(IDeveloperHelper developerHelper, IReportEngine reportEngine, IFileWrapper fileWrapper, IReportDataFactory reportDataFactory, IProcessWrapper processWrapper)
        {
            this._developerHelper = developerHelper ?? throw new ArgumentNullException(nameof(developerHelper));
            this._reportEngine = reportEngine ?? throw new ArgumentNullException(nameof(reportEngine));
            this._fileWrapper = fileWrapper ?? throw new ArgumentNullException(nameof(fileWrapper));
            this._reportDataFactory = reportDataFactory ?? throw new ArgumentNullException(nameof(reportDataFactory));
            // Null is accepted for the process wrapper and handed on to each report as it is.
            this._processWrapper = processWrapper;
        }
        /// <summary>
        /// Each call constructs a new report; nothing is kept between calls.
        /// </summary>
        public GeneratePdfReport Create()
        {
            return new GeneratePdfReport(_developerHelper, _reportEngine, _fileWrapper, _reportDataFactory, _processWrapper);
        }
    }
}
