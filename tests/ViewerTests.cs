/*
 * Opens the preview window of Report and drives it as a user would, selecting lines in the
 * viewer's list boxes and pumping messages with Application.DoEvents. The native callbacks for
 * viewer load, preview finish and link buttons are given libc's time function. Its write into a
 * zeroed cell shows that a call happened. The checks cover page counts, the main and subreport
 * tabs, printing the current tab, link buttons and the busy cursor.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CrystalDecisions.Windows.Forms;
using Xunit;

namespace B1CRBridge.Tests
{
    public class ViewerTests
    {
        /// <summary>
        /// There are three pictures: two with $b1$ links naming a table and key, and one with a
        /// plain web link that must not reach the host.
        /// </summary>
        private const string LINKS = "<area name='PageHeader'><section name='S1' kind='crAreaSectionKindPageHeader'>"
            + "<picture name='P1' hyperlink='$b1$OCRD$C20000' /><picture name='P2' hyperlink='$b1$OITM$A$1' /><picture name='P3' hyperlink='http://localhost/' />"
            + "</section></area>";

        private static ListBox Lines(Report report, int view)
        {
            CrystalReportViewer viewer = report.GetViewerWindow().Controls.OfType<CrystalReportViewer>().Single();
            // Tab page 0 shows the main report and page 1 the subreport, and each page's first
            // control is the list box of rendered lines.
            return (ListBox)viewer.Controls.OfType<TabControl>().Single().TabPages[view].Controls[0];
        }

        private static void Click(Report report, string text)
        {
            ListBox lines = Lines(report, report.IsMainReportActive() ? 0 : 1);
            // FindIndex gives -1 when no line matches, which clears the selection instead of
            // selecting a line.
            lines.SelectedIndex = lines.Items.Cast<string>().ToList().FindIndex(line => line.Contains(text));
            Application.DoEvents();
        }

        private static Report Preview(string file)
        {
            Report report = TestFiles.Load(file);
            Assert.NotEqual(IntPtr.Zero, report.PrintPreview());
            report.ShowViewer();
            // PrintPreview returns a nonzero window handle, but the window is shown only after
            // ShowViewer and a round of message pumping.
            Application.DoEvents();
            return report;
        }

        [Fact]
        public void PreviewShowsTheReportUntilClosed()
        {
            Report report = Preview(TestFiles.Sample("Invoice.rpt"));
            CrystalReportForm form = report.GetViewerWindow();
            Assert.True(form.Visible);
            Assert.Equal("A/R Invoice", form.Text);
            Assert.Contains("Report: A/R Invoice", Lines(report, 0).Items.Cast<string>());
            report.Close();
            // Close disposes the viewer form.
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void TotalPagesAreTheSameWithAndWithoutTheViewer()
        {
            string tables = "";
            // Thirty tables make the report run past one page.
            for (int i = 0; i < 30; i++)
            {
                tables += "<table name='T" + i + "' location='T" + i + "' connection='c0' />";
            }
            Report report = TestFiles.Load(TestFiles.Report("<attribute name='QE_DatabaseType' value='ODBC (RDO)' />", tables));
            long pages = report.GetTotalPages();
            Assert.True(pages > 1);
            report.PrintPreview();
            report.ShowViewer();
            Assert.Equal(pages, report.GetTotalPages());
            // Toolbar item 5 shows the current page over the total, as "1 / N".
            Assert.Equal("1 / " + pages, report.GetViewerWindow().Controls.OfType<CrystalReportViewer>().Single().Controls.OfType<ToolStrip>().Single().Items[5].Text);
            report.Close();
        }

        [Fact]
        public void SubreportTabIsNotTheMainReportAndPrintsAlone()
        {
            Report report = Preview(TestFiles.Sample("Invoice.rpt"));
            Assert.True(report.IsMainReportActive());
            // Selecting the subreport's line opens its tab, which makes the main report inactive.
            Click(report, "Subreport Lines");
            Assert.False(report.IsMainReportActive());
            Assert.Contains("Report: Lines", Lines(report, 1).Items.Cast<string>());

            // Only the active tab is printed, so the main report's title is absent from the
            // output.
            string printed = TestFiles.PdfText(TestFiles.Printed(report.PrintCurrentTab));
            Assert.Contains("Report: Lines", printed);
            Assert.DoesNotContain("A/R Invoice", printed);
            report.Close();
        }

        /// <summary>
        /// The host's callbacks are native functions: libc's time(), which writes the time where the
        /// callback's first argument, the host's user data, points.
        /// </summary>
        [DllImport("libc")]
        private static extern IntPtr dlsym(IntPtr handle, string symbol);

        private static IntPtr UserData()
        {
            // Eight zeroed bytes hold the time that time() writes there when the callback runs.
            IntPtr data = Marshal.AllocHGlobal(8);
            Marshal.WriteInt64(data, 0);
            return data;
        }

        private static bool Called(IntPtr userData)
        {
            // Reads and resets the cell, so each check sees only calls made since the last check.
            bool called = Marshal.ReadInt64(userData) != 0;
            Marshal.WriteInt64(userData, 0);
            return called;
        }

        [Fact]
        public void CallbacksReachTheHost()
        {
            // A zero handle makes dlsym search the default symbol scope, which finds time in libc.
            IntPtr callback = dlsym(IntPtr.Zero, "time");
            IntPtr onLink = UserData(), onPreview = UserData(), onLoad = UserData();
            Report report = TestFiles.Load(TestFiles.Report("", LINKS));
            report.SetCallbackProc(callback, onLink);
            report.SetCallbackProcForPreview(callback, onPreview);
            report.SetCallbackProcForLoad(callback, onLoad);
            report.PrintPreview();
            // PrintPreview alone fires neither the load nor the preview callback. Both fire once
            // the viewer is shown and messages are pumped.
            Assert.False(Called(onLoad) || Called(onPreview));
            report.ShowViewer();
            Application.DoEvents();
            Assert.True(Called(onLoad));
            Assert.True(Called(onPreview));
            Assert.False(Called(onLink));

            Click(report, "$b1$OCRD");
            Assert.True(Called(onLink));
            // The link's text after $b1$ splits at the next $: OCRD is the table, and the rest,
            // C20000 or A$1, is the key, with any further dollar signs kept.
            Assert.Equal("OCRD", report.GetLinkButtonInfo().table);
            Assert.Equal("C20000", report.GetLinkButtonInfo().key);
            Click(report, "$b1$OITM");
            Assert.True(Called(onLink));
            Assert.Equal("A$1", report.GetLinkButtonInfo().key);
            Click(report, "http://localhost/");
            // A link without the $b1$ prefix doesn't call the host.
            Assert.False(Called(onLink));
            report.Close();
        }

        [Fact]
        public void ZeroAddressLeavesTheEventUnset()
        {
            IntPtr onLoad = UserData(), onPreview = UserData();
            Report report = TestFiles.Load(TestFiles.Sample("Invoice.rpt"));
            report.SetCallbackProcForLoad(dlsym(IntPtr.Zero, "time"), onLoad);
            // Setting a zero address after a real one clears the load callback, so firing the
            // events calls nothing.
            report.SetCallbackProcForLoad(IntPtr.Zero, onLoad);
            report.SetCallbackProcForPreview(IntPtr.Zero, onPreview);
            report.FireViewerLoadEvent();
            report.FirePreviewFinishEvent();
            Assert.False(Called(onLoad) || Called(onPreview));
        }

        [Fact]
        public void RemoveLinkButtonRemovesOnlyLinkButtons()
        {
            Report report = TestFiles.Load(TestFiles.Report("", LINKS));
            // Only pictures with $b1$ links are removed, and P3 with its web link stays.
            report.RemoveLinkButton();
            string text = TestFiles.Export(report);
            Assert.DoesNotContain("$b1$", text);
            Assert.Contains("Picture P3", text);
        }

        [Fact]
        public void TimeOutClearsTheBusyCursor()
        {
            Report report = Preview(TestFiles.Sample("Invoice.rpt"));
            report.GetViewerWindow().SetBusyCursor(true);
            // The time-out event sets the viewer's cursor back to the default.
            report.CallTimeOutEvent();
            Assert.Equal(Cursors.Default, report.GetViewerWindow().Cursor);
            report.Close();
        }
    }
}
