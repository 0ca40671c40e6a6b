// Stand-in for the report engine's viewer control (CrystalDecisions.Windows.Forms): it shows the plain text
// rendering of the report a page at a time, opens a subreport in a tab of its own when its line is clicked,
// prints the active view on the default printer and raises ClickPage for a hyperlinked object.
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;

namespace CrystalDecisions.Windows.Forms
{
    public class ObjectInfo
    {
        public string Hyperlink { get; internal set; }
    }

    public class PageMouseEventArgs : EventArgs
    {
        public ObjectInfo ObjectInfo { get; internal set; }
    }

    public delegate void PageMouseEventHandler(object source, PageMouseEventArgs e);

    public class CrystalReportViewer : UserControl
    {
        private const string HyperlinkMark = " hyperlink=";
        private const string SubreportMark = "Subreport ";

        private readonly ToolStrip m_toolbar = new ToolStrip();
        private readonly ToolStripLabel m_pageLabel = new ToolStripLabel();
        private readonly TabControl m_tabs = new TabControl();
        private readonly List<ReportDocument> m_views = new List<ReportDocument>();
        private readonly List<int> m_pages = new List<int>();
        private object m_reportSource;

        public CrystalReportViewer()
        {
            m_tabs.Dock = DockStyle.Fill;
            m_tabs.SelectedIndexChanged += (sender, e) => ShowPage();
            m_toolbar.Items.Add("|<", null, (sender, e) => ShowNthPage(1));
            m_toolbar.Items.Add("<", null, (sender, e) => ShowNthPage(GetCurrentPageNumber() - 1));
            m_toolbar.Items.Add(">", null, (sender, e) => ShowNthPage(GetCurrentPageNumber() + 1));
            m_toolbar.Items.Add(">|", null, (sender, e) => ShowLastPage());
            m_toolbar.Items.Add("Print", null, (sender, e) => PrintReport());
            m_toolbar.Items.Add(m_pageLabel);
            Controls.Add(m_tabs);
            Controls.Add(m_toolbar);
        }

        public event PageMouseEventHandler ClickPage;

        public object ReportSource
        {
            get
            {
                return m_reportSource;
            }
            set
            {
                m_reportSource = value;
                m_views.Clear();
                m_pages.Clear();
                m_tabs.TabPages.Clear();
                // Only a ReportDocument is taken here; a file-path string, which the real viewer
                // also accepts as ReportSource, fails this cast.
                AddView((ReportDocument)value, "Main Report");
            }
        }

        public bool DisplayToolbar
        {
            get { return m_toolbar.Visible; }
            set { m_toolbar.Visible = value; }
        }

        /// <summary>
        /// The tab shown: 0 for the main report, then one per subreport opened.
        /// </summary>
        public int ActiveViewIndex
        {
            get { return m_tabs.SelectedIndex; }
        }

        public int GetCurrentPageNumber()
        {
            return m_pages[ActiveViewIndex] + 1;
        }

        public void ShowLastPage()
        {
            ShowNthPage(int.MaxValue);
        }

        public void ShowNthPage(int pageNumber)
        {
            int count = ReportDocument.Paginate(m_views[ActiveViewIndex].Render(null)).Count;
            m_pages[ActiveViewIndex] = Math.Max(1, Math.Min(pageNumber, count)) - 1;
            ShowPage();
        }

        /// <summary>
        /// Prints the active view on the default printer.
        /// </summary>
        public void PrintReport()
        {
            // Prints at once on the default printer with its default page settings, whereas the
            // real viewer's PrintReport first shows a print dialog.
            PrinterSettings settings = new PrinterSettings();
            ReportDocument.Print(m_views[ActiveViewIndex].Render(null), settings, settings.DefaultPageSettings);
        }

        private void AddView(ReportDocument report, string title)
        {
            ListBox lines = new ListBox { Dock = DockStyle.Fill, Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9) };
            lines.SelectedIndexChanged += (sender, e) => OnLineClicked((string)lines.SelectedItem);
            TabPage tab = new TabPage(title);
            tab.Controls.Add(lines);
            m_views.Add(report);
            m_pages.Add(0);
            m_tabs.TabPages.Add(tab);
            m_tabs.SelectedIndex = m_views.Count - 1;
            ShowPage();
        }

        private void ShowPage()
        {
            int view = ActiveViewIndex;
            if (view < 0)
            {
                return;
            }
            List<List<string>> pages = ReportDocument.Paginate(m_views[view].Render(null));
            ListBox lines = (ListBox)m_tabs.TabPages[view].Controls[0];
            lines.Items.Clear();
            lines.Items.AddRange(pages[Math.Min(m_pages[view], pages.Count - 1)].ToArray());
            m_pageLabel.Text = string.Format("{0} / {1}", m_pages[view] + 1, pages.Count);
        }

        private void OnLineClicked(string line)
        {
            if (line == null)
            {
                return;
            }
            string text = line.Trim();
            int link = text.IndexOf(HyperlinkMark);
            if (link >= 0 && ClickPage != null)
            {
                ClickPage(this, new PageMouseEventArgs { ObjectInfo = new ObjectInfo { Hyperlink = text.Substring(link + HyperlinkMark.Length) } });
            }
            else if (text.StartsWith(SubreportMark))
            {
                string name = text.Substring(SubreportMark.Length);
                ReportDocument subreport = m_views[ActiveViewIndex].Subreports.Find(s => s.Name == name);
                if (subreport != null)
                {
                    AddView(subreport, name);
                }
            }
        }
    }
}
