using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Windows.Forms;

namespace B1CRBridge
{
    /// <summary>
    /// The viewer window of a report.
    /// </summary>
    [ComVisible(false)]
    public class CrystalReportForm : Form
    {
        /// <summary>
        /// Marks the hyperlink of a link button: "$b1$" followed by the table, "$" and the key,
        /// e.g. "$b1$OCRD$C20000".
        /// </summary>
        private const string LINK_BUTTON_MARK = "$b1$";

        /// <summary>
        /// The report shown; it receives the viewer's events.
        /// </summary>
        public Report report;
        private CrystalReportViewer m_viewer = new CrystalReportViewer();

        public CrystalReportForm()
        {
            Width = 900;
            Height = 700;
            m_viewer.Dock = DockStyle.Fill;
            m_viewer.ClickPage += OnClickPage;
            Controls.Add(m_viewer);
            Load += (sender, e) =>
            {
                SetBusyCursor(true);
                report.FireViewerLoadEvent();
            };
            Shown += (sender, e) =>
            {
                report.FirePreviewFinishEvent();
                SetBusyCursor(false);
            };
        }

        public void SetReportSource(ReportDocument reportDocument)
        {
            Text = reportDocument.SummaryInfo.ReportTitle;
            m_viewer.ReportSource = reportDocument;
        }

        /// <summary>
        /// Sets the viewer's language by its id, e.g. 1033.
        /// </summary>
        public void SetLanguage(int language)
        {
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(language);
        }

        public void SetStyle(ViewerStyle style)
        {
            m_viewer.DisplayToolbar = (style != ViewerStyle.NoToolbar);
        }

        /// <summary>
        /// Counts the pages by going to the last one, then returns to the page shown.
        /// </summary>
        public int GetTotalPages()
        {
            int currentPage = m_viewer.GetCurrentPageNumber();
            m_viewer.ShowLastPage();
            int totalPages = m_viewer.GetCurrentPageNumber();
            m_viewer.ShowNthPage(currentPage);
            return totalPages;
        }

        /// <summary>
        /// The view shown: 0 for the main report, then one per subreport opened.
        /// </summary>
        public int GetViewIndex()
        {
            return m_viewer.ActiveViewIndex;
        }

        public void PrintReport()
        {
            m_viewer.PrintReport();
        }

        public void SetBusyCursor(bool busy)
        {
            Cursor = busy ? Cursors.WaitCursor : Cursors.Default;
        }

        private void OnClickPage(object source, PageMouseEventArgs e)
        {
            string hyperlink = e.ObjectInfo.Hyperlink;
            int mark = hyperlink.IndexOf(LINK_BUTTON_MARK);
            if (mark < 0)
            {
                return;
            }
            string[] parts = hyperlink.Substring(mark + LINK_BUTTON_MARK.Length).Split(new char[] { '$' }, 2);
            LinkButtonInfo info = new LinkButtonInfo();
            info.table = parts[0];
            info.key = (parts.Length > 1) ? parts[1] : string.Empty;
            report.FireLinkButtonEvent(info);
        }
    }
}
