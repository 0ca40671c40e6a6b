/*
 * Prints the Invoice sample with System.Drawing.Printing settings and reads back the PDF the
 * default queue produces, using pdftotext and pdfinfo through TestFiles. SetPrinterInfo fills a
 * PrinterSettings object from plain numbers and strings, and SendToPrinter prints with it. The
 * page is reformatted only when paper or orientation differs from the report's own and dissociate
 * is off. The file also covers the report's stored paper settings, paper name lookup and archiving
 * a PDF copy into a folder.
 */
using System;
using System.Drawing.Printing;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace B1CRBridge.Tests
{
    public class PrintTests
    {
        [Fact]
        public void PrintsToTheDefaultPrinter()
        {
            Report report = TestFiles.Load(TestFiles.Sample("Invoice.rpt"));
            string pdf = TestFiles.Printed(report.Print);
            Assert.Contains("Report: A/R Invoice", TestFiles.PdfText(pdf));
            Assert.Contains("Table OADM_ONLY location=OADM", TestFiles.PdfText(pdf));
            // The sample's print element has paperSize 9, which comes out as A4.
            Assert.Contains("(A4)", TestFiles.Run("pdfinfo", pdf));
        }

        [Fact]
        public void SendToPrinterWithSetPrinterInfo()
        {
            Report report = TestFiles.Load(TestFiles.Sample("Invoice.rpt"));
            PrinterSettings settings = new PrinterSettings();
            // Two copies of a landscape US Letter page give a two-page PDF of 792 by 612 points.
            report.SetPrinterInfo(settings, 1, 1, 2, settings.PrinterName, true, true, 2, false, 1, 0, 0, 300, 300, 0, "US Letter");
            string pdf = TestFiles.Printed(() => report.SendToPrinter(settings));
            Assert.Contains("Report: A/R Invoice", TestFiles.PdfText(pdf));
            Assert.Contains("Pages:           2", TestFiles.Run("pdfinfo", pdf));
            Assert.Contains("792 x 612 pts (letter)", TestFiles.Run("pdfinfo", pdf));

            settings = new PrinterSettings();
            // Paper size 256 with width 500 and height 800 uses those sizes in hundredths of an
            // inch: 5 by 8 inches, or 360 by 576 points.
            report.SetPrinterInfo(settings, 1, 1, 1, settings.PrinterName, false, false, 1, false, 256, 500, 800, 0, 0, 0, "Card");
            pdf = TestFiles.Printed(() => report.SendToPrinter(settings));
            Assert.Contains("Page size:       360 x 576 pts", TestFiles.Run("pdfinfo", pdf));

            try
            {
                settings.PrinterName = "NoSuchPrinter";
            }
            catch (NullReferenceException)
            {
                // Mono's printer settings throw on loading an unknown printer, after taking its name.
            }
            // Printing with a printer name that doesn't exist gives "@6".
            Assert.Equal("@6", TestFiles.Error(() => report.SendToPrinter(settings)));
        }

        /// <summary>
        /// The report's margins (twips, as hundredths of an inch) replace the printer's only when the page must be reformatted.
        /// </summary>
        [Fact]
        public void ReformatOnlyForAnotherPage()
        {
            // Rewrites the sample copy to paper size 1 with the given dissociate flag, prints with
            // a left margin of 50, and returns the margin left afterwards.
            Func<string, bool, string, int> leftMargin = (dissociate, landscape, paperName) =>
            {
                string file = TestFiles.Sample("Invoice.rpt");
                File.WriteAllText(file, File.ReadAllText(file).Replace("paperSize=\"9\"", "paperSize=\"1\"").Replace("dissociate=\"false\"", "dissociate=\"" + dissociate + "\""));
                Report report = TestFiles.Load(file);
                PrinterSettings settings = new PrinterSettings();
                report.SetPrinterInfo(settings, 1, 1, 1, settings.PrinterName, landscape, false, 1, false, paperName == "A4" ? 9 : 1, 0, 0, 0, 0, 0, paperName);
                settings.DefaultPageSettings.Margins.Left = 50;
                TestFiles.Printed(() => report.SendToPrinter(settings));
                return settings.DefaultPageSettings.Margins.Left;
            };
            // The same paper and orientation keep 50. Landscape, or A4 against the report's
            // portrait paper size 1, brings in the report's 25. With dissociate true, the margin
            // stays 50 even for landscape A4.
            Assert.Equal(50, leftMargin("false", false, "US Letter"));
            Assert.Equal(25, leftMargin("false", true, "US Letter"));
            Assert.Equal(25, leftMargin("false", false, "A4"));
            Assert.Equal(50, leftMargin("true", true, "A4"));
        }

        [Fact]
        public void SetPrinterInfoBranches()
        {
            Report report = new Report();
            PrinterSettings settings = new PrinterSettings();
            PaperSource source = settings.DefaultPageSettings.PaperSource;
            // Pages 2 to 3 give PrintRange.SomePages. Duplex 99 falls back to Simplex, resolution
            // -4 with a zero Y picks the High kind, and paper source 0 leaves the source as it
            // was.
            report.SetPrinterInfo(settings, 2, 3, 4, settings.PrinterName, false, true, 99, false, 0, 0, 0, -4, 0, 0, "");
            Assert.Equal(PrintRange.SomePages, settings.PrintRange);
            Assert.Equal(3, settings.ToPage);
            Assert.Equal(4, settings.Copies);
            Assert.Equal(Duplex.Simplex, settings.Duplex);
            Assert.Equal(PrinterResolutionKind.High, settings.DefaultPageSettings.PrinterResolution.Kind);
            Assert.Equal(source.RawKind, settings.DefaultPageSettings.PaperSource.RawKind);

            // Duplex 3 gives Horizontal, an unmatched negative resolution such as -99 gives Low,
            // and source 7 sets RawKind to 7.
            report.SetPrinterInfo(settings, 1, 1, 1, settings.PrinterName, false, false, 3, false, 0, 0, 0, -99, 0, 7, "");
            Assert.Equal(Duplex.Horizontal, settings.Duplex);
            Assert.Equal(PrinterResolutionKind.Low, settings.DefaultPageSettings.PrinterResolution.Kind);
            Assert.Equal(7, settings.DefaultPageSettings.PaperSource.RawKind);
            // A positive X and Y set a custom resolution of 600 by 300.
            report.SetPrinterInfo(settings, 1, 1, 1, settings.PrinterName, false, false, 3, false, 0, 0, 0, 600, 300, 7, "");
            Assert.Equal(600, settings.DefaultPageSettings.PrinterResolution.X);
            Assert.Equal(300, settings.DefaultPageSettings.PrinterResolution.Y);
        }

        [Fact]
        public void ReportPaperAndPaperNames()
        {
            Report report = TestFiles.Load(TestFiles.Sample("Invoice.rpt"));
            PrintSettings settings = report.GetReportPrinterSettings();
            Assert.Equal(9, settings.getPaperSize());
            Assert.Equal(11160, settings.getPaperWidth());
            Assert.False(settings.getLandscape());
            Assert.Equal("A4", report.GetNameFromPaperSize(9));
            // An unknown paper size gives its own number back as text.
            Assert.Equal("999", report.GetNameFromPaperSize(999));
            Assert.Equal(1, report.GetPaperSizeFromName("Letter"));
            Assert.Equal(9, report.GetPaperSizeFromName("letter"));
        }

        [Fact]
        public void ArchivedPdf()
        {
            string folder = TestFiles.NewPath("");
            Report report = TestFiles.Load(TestFiles.Sample("Invoice.rpt"));
            // An empty folder gives "@15".
            Assert.Equal("@15", TestFiles.Error(() => report.GeneratePDFInPrinting("")));
            report.GeneratePDFInPrinting(folder);
            // Without document layout parameters nothing is archived, although the Archived
            // Documents subfolder is created, since GetFiles would throw without it.
            Assert.Empty(Directory.GetFiles(Path.Combine(folder, "Archived Documents")));

            report.SetDocumentLayoutParams("7", "13", "man/ager", false);
            report.GeneratePDFInPrinting(folder);
            string pdf = Path.GetFileName(Directory.GetFiles(Path.Combine(folder, "Archived Documents"))[0]);
            // The file name starts with the second layout argument, then the first, then an
            // eight-digit and a six-digit stamp. It ends with the user code, whose slash is
            // dropped.
            Assert.Matches(new Regex(@"^13_7_\d{8}_\d{6}_b1crtest_manager\.pdf$"), pdf);

            // A file path given in place of a folder gives "@17", and a report whose table has no
            // rows gives "@16".
            Assert.Equal("@17", TestFiles.Error(() => report.GeneratePDFInPrinting(TestFiles.Sample("Invoice.rpt"))));
            Report noData = TestFiles.Load(TestFiles.Report("<attribute name='QE_DatabaseType' value='ADO.NET (XML)' />", "<table name='Rows' location='Rows' connection='c0' />"));
            noData.SetDocumentLayoutParams("7", "13", "manager", false);
            Assert.Equal("@16", TestFiles.Error(() => noData.GeneratePDFInPrinting(folder)));
        }
    }
}
