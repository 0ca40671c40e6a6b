/*
 * Checks the PLD path of Report: a report whose data source holds PLD tables accepts printed lines
 * one at a time and writes them as rows of those tables, which the text export shows. A run is
 * bracketed by PldStart and PldEnd. Each line is bracketed by PldLineStart and PldLineEnd, with
 * PldLineData calls between them. The static helpers of DataSource and SectionSuffix, which build
 * and parse PLD table names and section codes, are tested directly, as are TempFileManager's
 * temporary files.
 */
using System;
using System.IO;
using B1CRBridge.PLD.MetaData;
using Xunit;

namespace B1CRBridge.Tests
{
    public class PldTests
    {
        private static Report LoadPld()
        {
            Report report = TestFiles.Load(TestFiles.Sample("PldInvoice.rpt"));
            Assert.True(report.IsContainPldDataSource());
            return report;
        }

        /// <summary>
        /// Sends one line: item i of the report gets data[i], and i is also passed as the last
        /// argument, which the export shows as the F_n_Format value. A line with fewer values than
        /// items leaves the remaining fields and formats empty.
        /// </summary>
        private static void Line(Report report, int section, int slave, int page, params string[] data)
        {
            report.PldLineStart(section, slave, page);
            for (int i = 0; i < data.Length; i++)
            {
                report.PldLineData(report.PldGetItem(i).ApplID, data[i], 0, 0, "", i);
            }
            report.PldLineEnd();
        }

        [Fact]
        public void PrintedLinesReachThePldTable()
        {
            Report report = LoadPld();
            Assert.Equal("PLD Invoice", report.PldGetReportHeader().DocName);
            // The three items have application IDs 1, 2 and 3, so their data lands in columns F_1,
            // F_2 and F_3.
            Assert.Equal(3, report.PldGetItemCount());
            Assert.Equal(new[] { 1, 2, 3 }, new[] { report.PldGetItem(0).ApplID, report.PldGetItem(1).ApplID, report.PldGetItem(2).ApplID });

            report.PldStart();
            Line(report, PLDSection.repeatAreaDetail, 1, 1, "A100", "Chair", "12.50");
            Line(report, PLDSection.repeatAreaDetail, 1, 1, "A200", "Table");
            Line(report, PLDSection.pageHeader, 0, 1, "Invoice 7");
            report.PldEnd();

            string text = TestFiles.Export(report);
            Assert.Contains("row _Section=RAD1; _Line=1; _Page=1; _Order=1; F_1=A100; F_1_Format=0; F_2=Chair; F_2_Format=1; F_3=12.50; F_3_Format=2", text);
            Assert.Contains("row _Section=RAD1; _Line=2; _Page=1; _Order=2; F_1=A200; F_1_Format=0; F_2=Table; F_2_Format=1; F_3=; F_3_Format=", text);
            Assert.Contains("row _Section=PH; _Line=1; _Page=1; _Order=3; F_1=Invoice 7;", text);
        }

        [Fact]
        public void RowsAreNumberedPerSectionAndInOrder()
        {
            Report report = LoadPld();
            report.PldStart();
            Line(report, PLDSection.repeatAreaHeader, 2, 1, "h");
            Line(report, PLDSection.repeatAreaFooter, 2, 1, "f");
            Line(report, PLDSection.repeatAreaHeader, 2, 2, "h");
            Line(report, PLDSection.reportFooter, 5, 2, "end");
            // The item kind has no section code, so a line can't be started in it.
            Assert.ThrowsAny<Exception>(() => report.PldLineStart(PLDSection.item, 0, 2));
            report.PldEnd();
            string text = TestFiles.Export(report);
            Assert.Contains("_Section=RAH2; _Line=1; _Page=1; _Order=1;", text);
            Assert.Contains("_Section=RAF2; _Line=1; _Page=1; _Order=2;", text);
            Assert.Contains("_Section=RAH2; _Line=2; _Page=2; _Order=3;", text);
            // For the report footer, slave 5 is dropped and the code is just RF.
            Assert.Contains("_Section=RF; _Line=1; _Page=2; _Order=4;", text);

            // A new PldStart discards the earlier rows and restarts both counters, so the single
            // new row is order 1 and no order 2 remains.
            report.PldStart();
            Line(report, PLDSection.repeatAreaHeader, 2, 1, "again");
            report.PldEnd();
            text = TestFiles.Export(report);
            Assert.Contains("_Section=RAH2; _Line=1; _Page=1; _Order=1; F_1=again", text);
            Assert.DoesNotContain("_Order=2", text);
        }

        [Fact]
        public void ReportWithoutPldTablesHasNoPldDataSource()
        {
            Assert.False(TestFiles.Load(TestFiles.Sample("Invoice.rpt")).IsContainPldDataSource());
            // Here the PLD-named table holds only the section and a format column, and the data
            // field F_2 sits in a table without the PLD prefix, so no PLD data source is found.
            string onlyFormats = TestFiles.Report("<attribute name='QE_DatabaseType' value='ADO.NET (XML)' />",
                "<table name='PLD__ITEMS' location='PLD__ITEMS' connection='c0'><field name='_Section' /><field name='F_1_Format' /></table>"
                + "<table name='ITEMS' location='ITEMS' connection='c0'><field name='F_2' /></table>");
            Assert.False(TestFiles.Load(onlyFormats).IsContainPldDataSource());
        }

        [Fact]
        public void TableNames()
        {
            // A section code sits between "PLD_" and the table name. A null code leaves it out,
            // but an empty one still adds its separator, which gives two underscores.
            Assert.Equal("PLD_OWOR_RAH1_ORDERS", DataSource.BuildTableName("ORDERS", "OWOR_RAH1"));
            Assert.Equal("PLD_ORDERS", DataSource.BuildTableName("ORDERS", null));
            Assert.Equal("PLD__ORDERS", DataSource.BuildTableName("ORDERS", ""));
            Assert.Equal("PLD_ORDERS", DataSource.BuildInternalTableName("ORDERS"));
            Assert.True(DataSource.IsTableInSection("PLD_RAH1_ORDERS", "RAH1"));
            // Section matching compares the whole code, so RAH10 does not match RAH1.
            Assert.False(DataSource.IsTableInSection("PLD_RAH10_ORDERS", "RAH1"));
            Assert.True(DataSource.IsPLDTable("PLD_X"));
            Assert.False(DataSource.IsPLDTable("OINV"));
            Assert.Equal("RAH1", DataSource.GetSectionCode("PLD_RAH1_ORDERS"));
            // The code is the text after "PLD_" up to the next underscore, so PLD_X_ORDERS gives
            // "X". The result is null when that text is empty or there is no further underscore,
            // and a name without the prefix throws.
            Assert.Null(DataSource.GetSectionCode("PLD__ITEMS"));
            Assert.Equal("X", DataSource.GetSectionCode("PLD_X_ORDERS"));
            Assert.Null(DataSource.GetSectionCode("PLD_ORDERS"));
            Assert.ThrowsAny<Exception>(() => DataSource.GetSectionCode("ORDERS"));
            // The section is removed whether it trails the name, as in PLD__ITEMS_RAD1, or follows
            // the prefix, as in PLD_RAH1_ORDERS.
            Assert.Equal("PLD__ITEMS", DataSource.GetInternalTableName("PLD__ITEMS_RAD1"));
            Assert.Equal("PLD_ORDERS", DataSource.GetInternalTableName("PLD_RAH1_ORDERS"));
            Assert.True(DataSource.IsItemTable("PLD_RAD1__ITEMS"));
            Assert.False(DataSource.IsItemTable("OINV_ITEMS"));
            // Crystal field names come from the item's ApplID: 7 gives F_7 and F_7_Format.
            Assert.Equal("F_7", DataSource.GetCrystalFieldName(new RITM { ApplID = 7 }));
            Assert.Equal("F_7_Format", DataSource.GetCrystalFormatFieldName(new RITM { ApplID = 7 }));
        }

        [Fact]
        public void SectionSuffixes()
        {
            Assert.Equal(PLDSection.pageHeader, SectionSuffix.ToPLDContainer("PH"));
            Assert.Equal(PLDSection.reportHeader, SectionSuffix.ToPLDContainer("RH"));
            Assert.Equal(PLDSection.repeatAreaHeader, SectionSuffix.ToPLDContainer("RAH3"));
            Assert.Equal(PLDSection.repeatAreaDetail, SectionSuffix.ToPLDContainer("RAD1"));
            Assert.Equal(PLDSection.repeatAreaFooter, SectionSuffix.ToPLDContainer("RAF2"));
            Assert.Equal(PLDSection.reportFooter, SectionSuffix.ToPLDContainer("RF"));
            Assert.Equal(PLDSection.pageFooter, SectionSuffix.ToPLDContainer("PF"));
            // A code with no known prefix maps to 0 rather than throwing.
            Assert.Equal(0, SectionSuffix.ToPLDContainer("XX"));
            // Only a single digit after the three-letter prefix counts: RAD12 gives index 1 and is
            // not a repeat-area section, and neither RADX nor PH12 is one.
            Assert.Equal(1, SectionSuffix.GetRepeatAreaIndex("RAD12"));
            Assert.Equal(0, SectionSuffix.GetRepeatAreaIndex("RAD"));
            Assert.True(SectionSuffix.IsRepeatAreaSection("RAF9"));
            Assert.False(SectionSuffix.IsRepeatAreaSection("RAD12"));
            Assert.False(SectionSuffix.IsRepeatAreaSection("RADX"));
            Assert.False(SectionSuffix.IsRepeatAreaSection("PH12"));
            Assert.Equal("RAD2", SectionSuffix.GetSectionCode(PLDSection.repeatAreaDetail, 2));
            // The index matters only for repeat-area kinds, so pageFooter with 2 still gives PF.
            Assert.Equal("PF", SectionSuffix.GetSectionCode(PLDSection.pageFooter, 2));
            Assert.ThrowsAny<Exception>(() => SectionSuffix.GetSectionCode(PLDSection.item));
        }

        [Fact]
        public void TempFiles()
        {
            TempFileManager files = new TempFileManager();
            Assert.EndsWith("\\", files.GetTempFolder());
            string pldFile = files.GetPldXmlFile();
            // The PLD XML file lies in the temp folder, the same path comes back on each call, and
            // Close deletes the file.
            Assert.StartsWith(files.GetTempFolder(), pldFile);
            Assert.Equal(pldFile, files.GetPldXmlFile());
            File.WriteAllText(pldFile, "<x />");
            Assert.True(File.Exists(pldFile));
            files.Close();
            Assert.False(File.Exists(pldFile));
        }
    }
}
