/*
 * Loads, saves, inspects and exports .rpt files through Report, each time loading with the fixed
 * login of TestFiles.Load. Saving happens through SetReportTitle, which writes the report with its
 * new title and its current parameter values to the given path.
 */
using System;
using System.IO;
using Xunit;

namespace B1CRBridge.Tests
{
    public class ReportFileTests
    {
        [Fact]
        public void LoadSetTitleSaveReloadAndClose()
        {
            string file = TestFiles.Sample("Invoice.rpt");
            Report report = TestFiles.Load(file);
            Assert.Equal("A/R Invoice", report.GetReportTitle());

            string saved = TestFiles.NewPath(".rpt");
            report.SetDiscreteParameterValue(0, "42");
            // The reload shows that both the new title and the value 42 set just before are in the
            // saved file.
            report.SetReportTitle(saved, "Invoice 42");
            report.Close();

            Report again = TestFiles.Load(saved);
            Assert.Equal("Invoice 42", again.GetReportTitle());
            Assert.Contains("Parameter DocKey@ = 42", TestFiles.Export(again));
            again.Close();
        }

        [Fact]
        public void LoadOfMissingOrUnreadableFileGives5()
        {
            // Both a path that doesn't exist and a file that isn't a report give "@5".
            Assert.Equal("@5", TestFiles.Error(() => TestFiles.Load(TestFiles.NewPath(".rpt"))));
            string garbage = TestFiles.NewPath(".rpt");
            File.WriteAllText(garbage, "not a report");
            Assert.Equal("@5", TestFiles.Error(() => TestFiles.Load(garbage)));
        }

        [Fact]
        public void Metadata()
        {
            Report report = TestFiles.Load(TestFiles.Sample("Invoice.rpt"));
            Assert.Equal(3, report.GetTableMDCount());
            Assert.Equal("OADM_ONLY", report.GetTableMDByIndex(2).getName());
            Assert.Equal("OADM", report.GetTableMDByIndex(2).getLocation());
            // Table and result field indexes run from 0 to count minus one, so 3 and -1 give "@4".
            Assert.Equal("@4", TestFiles.Error(() => report.GetTableMDByIndex(3)));
            Assert.Equal(3, report.GetResultFieldMDCount());
            Assert.Equal("{INV1.ItemCode}", report.GetResultFieldMDByIndex(2).getName());
            Assert.Equal("@4", TestFiles.Error(() => report.GetResultFieldMDByIndex(-1)));
            Assert.Equal(1, report.GetSubReportCount());
            Assert.Equal("Lines", report.GetSubReportName(0));
            // The engine version is the major version of the referenced Crystal Reports engine
            // assembly, while 14 and 2 come from the report file.
            Assert.Equal(typeof(CrystalDecisions.CrystalReports.Engine.ReportDocument).Assembly.GetName().Version.Major, report.GetCrystalEngineMajorVersion());
            Assert.Equal(14, report.GetRptFormatMajorVersion());
            Assert.Equal(2, report.GetRptFormatMinorVersion());
        }

        [Fact]
        public void ExportsEveryFormatWithWhatWasSet()
        {
            Report report = TestFiles.Load(TestFiles.Sample("Invoice.rpt"));
            report.SetParameterValue("UserCode@", "manager");
            Action<string>[] exports = { report.ExportToPDF, report.ExportToDOC, report.ExportToXLS, report.ExportToXML, report.ExportToTXT };
            // Each export writes the format's name on its first line, then the sample's tables and
            // a connection that shows the login from TestFiles.Load rather than the design-time
            // values.
            string[] formats = { "PortableDocFormat", "WordForWindows", "Excel", "Xml", "TabSeperatedText" };
            for (int i = 0; i < exports.Length; i++)
            {
                string output = TestFiles.NewPath(".out");
                exports[i](output);
                string text = File.ReadAllText(output);
                Assert.StartsWith("Format: " + formats[i], text);
                Assert.Contains("Table INV1 location=INV1", text);
                Assert.Contains("server=dbhost database=SBODemoUS user=manager integrated=False", text);
                Assert.Contains("Parameter UserCode@ = manager", text);
                // The fourth SetLoginInfo argument must not appear in any export.
                Assert.DoesNotContain("secret", text);
            }
        }
    }
}
