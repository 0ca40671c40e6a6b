/*
 * Checks that document layout calls repoint a report's tables and fill its parameters, that XML
 * data files are rewritten and bound to tables, and that a background picture lands in underlay
 * sections. Most tests load a report through TestFiles, apply calls and then inspect the Export
 * text. TargetTableLocations calls DocumentLayout's table-name mapping directly.
 */
using System.Drawing;
using System.IO;
using Xunit;

namespace B1CRBridge.Tests
{
    public class LayoutTests
    {
        /// <summary>
        /// Both tables sit on connection c0 and have locations prefixed with B1_CR_.
        /// </summary>
        private const string XML = "<attribute name='QE_DatabaseType' value='ADO.NET (XML)' />";
        private const string XML_TABLES = "<table name='Rows' location='B1_CR_Rows' connection='c0' /><table name='More' location='B1_CR_More' connection='c0' />";

        [Fact]
        public void AnotherDocumentTypeRepointsTablesAndSetsParameters()
        {
            Report report = TestFiles.Load(TestFiles.Sample("Invoice.rpt"));
            // With object type 17, OINV is expected to become ORDR and INV1 RDR1, qualified as
            // SBODemoUS.dbo., in the subreport (indented line) as well. OADM_ONLY keeps OADM, and
            // the six parameters follow in this order.
            report.SetDocumentLayoutParams("7", "17", "manager", false);
            report.SetFolio("INV", 42);
            report.SetExtParam("EXT~1");
            string text = TestFiles.Export(report);
            Assert.Contains("Table OINV location=SBODemoUS.dbo.ORDR", text);
            Assert.Contains("Table INV1 location=SBODemoUS.dbo.RDR1", text);
            Assert.Contains("Table OADM_ONLY location=OADM", text);
            Assert.Contains("  Table INV1 location=SBODemoUS.dbo.RDR1", text);
            Assert.Contains("Parameter DocKey@ = 7\nParameter ObjectId@ = 17\nParameter UserCode@ = manager\nParameter FolioPref@ = INV\nParameter FolioNum@ = 42\nParameter ExtParam@ = EXT~1", text);
        }

        [Fact]
        public void DraftRepointsToDraftTables()
        {
            Report report = TestFiles.Load(TestFiles.Sample("Invoice.rpt"));
            // With draft true, object 13 is expected to move to ODRF/DRF1, with ObjectId@ set to
            // 112 rather than 13.
            report.SetDocumentLayoutParams("7", "13", "manager", true);
            string text = TestFiles.Export(report);
            Assert.Contains("Table OINV location=SBODemoUS.dbo.ODRF", text);
            Assert.Contains("Table INV1 location=SBODemoUS.dbo.DRF1", text);
            Assert.Contains("Parameter ObjectId@ = 112", text);
        }

        [Fact]
        public void ReportWithoutTheParametersStillPrints()
        {
            Report report = TestFiles.Load(TestFiles.Report("<attribute name='QE_DatabaseType' value='ODBC (RDO)' />", "<table name='OINV' location='OINV' connection='c0' />"));
            // The report lacks all six parameters, and these calls are expected not to fail.
            // Object 15 maps OINV to ODLN.
            report.SetDocumentLayoutParams("7", "15", "manager", false);
            report.SetFolio("INV", 0);
            report.SetExtParam("EXT~1");
            Assert.Contains("Table OINV location=SBODemoUS.dbo.ODLN", TestFiles.Export(report));
        }

        [Fact]
        public void TargetTableLocations()
        {
            // "" means no new location. Worked cases for object 17: OINV→ORDR and INV12→RDR12;
            // OADM, INV15, INVA, OXYZ and OINVX all give "", and "@20100201" is returned
            // unchanged. Object 999 gives "". For draft 112: OPCH→ODRF and PCH3→DRF3.
            DocumentLayout order = new DocumentLayout("1", 17, "manager", false);
            Assert.Equal("", order.GetTargetTableLocation("OADM_ONLY", "OADM"));
            Assert.Equal("@20100201", order.GetTargetTableLocation("X", "@20100201"));
            Assert.Equal("ORDR", order.GetTargetTableLocation("X", "OINV"));
            Assert.Equal("RDR12", order.GetTargetTableLocation("X", "INV12"));
            Assert.Equal("", order.GetTargetTableLocation("X", "INV15"));
            Assert.Equal("", order.GetTargetTableLocation("X", "INVA"));
            Assert.Equal("", order.GetTargetTableLocation("X", "OXYZ"));
            Assert.Equal("", order.GetTargetTableLocation("X", "OINVX"));
            Assert.Equal("", new DocumentLayout("1", 999, "manager", false).GetTargetTableLocation("X", "OINV"));
            DocumentLayout draft = new DocumentLayout("1", 112, "manager", true);
            Assert.Equal("ODRF", draft.GetTargetTableLocation("X", "OPCH"));
            Assert.Equal("DRF3", draft.GetTargetTableLocation("X", "PCH3"));
        }

        [Fact]
        public void XmlFilePathRewritesTheFileAndPointsTheNonPldTables()
        {
            string data = TestFiles.NewPath(".xml");
            // The data is written on a single line; SetXMLFilePath is expected to rewrite it
            // indented.
            File.WriteAllText(data, "<DocumentElement><B1_CR_Rows><Code>A1</Code><Name>Chair</Name></B1_CR_Rows><B1_CR_More><Code>B2</Code></B1_CR_More></DocumentElement>");
            // PLD__ITEMS sits on a second connection, c1, which is expected not to receive the
            // file path.
            Report report = TestFiles.Load(TestFiles.Report(XML, XML_TABLES + "<connection id='c1'>" + XML + "</connection><table name='PLD__ITEMS' location='PLD__ITEMS' connection='c1'><field name='F_1' /></table>"));
            report.SetXMLFilePath(data);
            Assert.Contains("\n  <B1_CR_Rows>\n    <Code>A1</Code>", File.ReadAllText(data).Replace("\r", ""));
            // PldStart and PldEnd run before the export.
            report.PldStart();
            report.PldEnd();
            string text = TestFiles.Export(report);
            Assert.Contains("logon File Path=" + data + "\n  row Code=A1; Name=Chair\nTable More", text);
            Assert.Contains("row Code=B2", text);
            Assert.DoesNotContain(data, text.Substring(text.IndexOf("Table PLD__ITEMS")));
        }

        [Fact]
        public void XmlFilePathOnlyKeepsTheFile()
        {
            string data = TestFiles.NewPath(".xml");
            File.WriteAllText(data, "<DocumentElement><B1_CR_Rows><Code>A1</Code></B1_CR_Rows></DocumentElement>");
            Report report = TestFiles.Load(TestFiles.Report(XML, XML_TABLES));
            // The file is expected to stay on a single line, yet its rows are still read.
            report.SetXMLFilePathOnly(data);
            Assert.DoesNotContain("\n", File.ReadAllText(data));
            Assert.Contains("row Code=A1", TestFiles.Export(report));
        }

        [Fact]
        public void XmlDataSourceNames()
        {
            // Other is a third table whose location lacks the B1_CR_ prefix, and the export is
            // expected to fail with @12. The name expected is B1_CR_More.
            Report report = TestFiles.Load(TestFiles.Report(XML, XML_TABLES + "<table name='Other' location='Other' connection='c0' />"));
            Assert.True(report.IsContainXMLDataSource());
            Assert.Equal("B1_CR_More", report.GetFirstB1_CR_XMLDataSourceName());
            Assert.Equal("@12", TestFiles.Error(() => TestFiles.Export(report)));
            Report database = TestFiles.Load(TestFiles.Sample("Invoice.rpt"));
            Assert.False(database.IsContainXMLDataSource());
            Assert.Equal("", database.GetFirstB1_CR_XMLDataSourceName());
        }

        private static string Picture()
        {
            string file = TestFiles.NewPath(".png");
            // At 96 dpi, 96 × 48 pixels is 1 × 0.5 inch, which gives 1440 × 720 twips in the
            // expected picture size.
            using (Bitmap picture = new Bitmap(96, 48))
            {
                picture.SetResolution(96, 96);
                picture.Save(file);
            }
            return file;
        }

        [Fact]
        public void BackgroundPictureCenteredInUnderlaySections()
        {
            string picture = Picture();
            Report report = TestFiles.Load(TestFiles.Sample("Invoice.rpt"));
            report.InsertBackgroundPicture(picture);
            string saved = TestFiles.NewPath(".rpt");
            // Saved and reloaded, so the checks cover the inserted sections as written to the
            // file.
            report.SaveAs(saved);
            string text = TestFiles.Export(TestFiles.Load(saved));
            // The page-header copy is hidden on page 1, where the report-header copy appears
            // instead.
            Assert.Contains("Section B1_Background_PIC_PH in PageHeader underlay hidden when PageNumber = 1\n  Picture Picture1 " + picture + " at 4860,7640 size 1440x720\n", text);
            Assert.Contains("Section B1_Background_PIC_RH in ReportHeader underlay\n  Picture Picture1 " + picture + " at 4860,7640 size 1440x720\n", text);
        }

        [Fact]
        public void HiddenReportHeaderGetsNoBackgroundCopy()
        {
            // With the report header suppressed, only the page-header copy is expected, and
            // without the page-1 condition.
            Report report = TestFiles.Load(TestFiles.Report("", "<area name='ReportHeader' suppress='true' />"));
            report.InsertBackgroundPicture(Picture());
            string text = TestFiles.Export(report);
            Assert.Contains("Section B1_Background_PIC_PH in PageHeader underlay\n  Picture Picture1", text);
            Assert.DoesNotContain("B1_Background_PIC_RH", text);
        }
    }
}
