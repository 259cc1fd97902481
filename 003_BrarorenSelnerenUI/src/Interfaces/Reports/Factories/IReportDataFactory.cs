/*
 * Builds report data: a commissioning report from a list of product items plus the project name
 * and notes, and a testing report from one device's information plus notes and the requester.
 */
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.Reports.Commissioning;
using System.Collections.Generic;

namespace Braroren.Selneren.UI.Interfaces.Reports.Factories
{
    public interface IReportDataFactory
    {
        CommissioningReportData
            GetDataForCommissioningReport(IList<ProductInformationItem> infoList, string projectName, string notes);

        TestingReportData GetDataForTestingReport(ProductInformationItem deviceInfo, string notes,
            ReportRequesterEnum reportRequesterEnum);
    }
}
