/*
 * Gathers a report together with the subreports listed directly under it, so that callers can walk
 * the tables of all of them in a single loop.
 */
using System.Collections.Generic;
using CrystalDecisions.CrystalReports.Engine;

namespace B1CRBridge
{
    internal static class CrystalReportUtil
    {
        /// <summary>
        /// The report followed by its subreports.
        /// </summary>
        internal static List<ReportDocument> GetAllReportDocument(ReportDocument report)
        {
            List<ReportDocument> reports = new List<ReportDocument>();
            reports.Add(report);
            // Only the main report's own Subreports are added; the subreports are not searched for
            // further ones.
            foreach (ReportDocument subreport in report.Subreports)
            {
                reports.Add(subreport);
            }
            return reports;
        }
    }
}
