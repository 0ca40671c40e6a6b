// Stand-in for the report engine (CrystalDecisions.CrystalReports.Engine): only the members B1CRBridge calls.
// A report file is this stand-in's own plain XML form; Export writes a plain text rendering of the report
// and PrintToPrinter prints that rendering. There is no layout, no formula and no query.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using CrystalDecisions.ReportAppServer.ClientDoc;
using CrystalDecisions.ReportAppServer.DataDefModel;
using CrystalDecisions.ReportAppServer.ReportDefModel;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class FormattingException : Exception
    {
    }

    public class SummaryInfo
    {
        public string ReportTitle { get; set; }
    }

    public class DatabaseFieldDefinition
    {
        public string Name { get; set; }
    }

    public class Table
    {
        public Table()
        {
            LogOnInfo = new TableLogOnInfo();
            Fields = new List<DatabaseFieldDefinition>();
        }

        public string Name { get; set; }
        public string Location { get; set; }
        public TableLogOnInfo LogOnInfo { get; private set; }
        public List<DatabaseFieldDefinition> Fields { get; private set; }

        /// <summary>
        /// Applies the logon to the table's connection, which the report's other tables on it share.
        /// </summary>
        public void ApplyLogOnInfo(TableLogOnInfo logOnInfo)
        {
            LogOnInfo.ConnectionInfo.CopyFrom(logOnInfo.ConnectionInfo);
        }
    }

    public class Database
    {
        public Database()
        {
            Tables = new List<Table>();
        }

        public List<Table> Tables { get; private set; }
    }

    public class ParameterFieldDefinition
    {
        private ParameterValues m_currentValues = new ParameterValues();
        internal ParameterValues m_appliedValues = new ParameterValues();

        public string Name { get; set; }
        public DiscreteOrRangeKind DiscreteOrRangeKind { get; set; }
        public bool EnableAllowMultipleValue { get; set; }
        public bool IsOptionalPrompt { get; set; }
        public ParameterFieldUsage2 ParameterFieldUsage2 { get; set; }
        internal bool m_linked;

        /// <summary>
        /// The values being edited; ApplyCurrentValues makes them the report's values.
        /// </summary>
        public ParameterValues CurrentValues { get { return m_currentValues; } }

        public void ApplyCurrentValues(ParameterValues values)
        {
            m_appliedValues = values.Copy();
            if (values != m_currentValues)
            {
                m_currentValues = values.Copy();
            }
        }

        public bool IsLinked()
        {
            return m_linked;
        }
    }

    public class ParameterFieldDefinitions : List<ParameterFieldDefinition>
    {
        /// <summary>
        /// Throws for a name the report lacks.
        /// </summary>
        public ParameterFieldDefinition this[string name]
        {
            get
            {
                ParameterFieldDefinition field = Find(p => p.Name == name);
                if (field == null)
                {
                    throw new ArgumentException("Invalid parameter field name: " + name);
                }
                return field;
            }
        }
    }

    public class DataDefinition
    {
        public DataDefinition()
        {
            ParameterFields = new ParameterFieldDefinitions();
        }

        public ParameterFieldDefinitions ParameterFields { get; private set; }
    }

    public class PrintOptions
    {
        public CrystalDecisions.Shared.PaperSize PaperSize { get; set; }
        public PaperOrientation PaperOrientation { get; set; }
        public PageMargins PageMargins { get; set; }
        public int PageContentWidth { get; set; }
        public int PageContentHeight { get; set; }
        public bool DissociatePageSizeAndPrinterPaperSize { get; set; }

        /// <summary>
        /// Puts the report's paper, orientation and margins (twips) on the printer's settings.
        /// </summary>
        public void CopyTo(PrinterSettings printerSettings, PageSettings pageSettings)
        {
            foreach (System.Drawing.Printing.PaperSize size in printerSettings.PaperSizes)
            {
                if (size.RawKind == (int)PaperSize)
                {
                    pageSettings.PaperSize = size;
                    break;
                }
            }
            pageSettings.Landscape = PaperOrientation == PaperOrientation.Landscape;
            pageSettings.Margins = new Margins(PageMargins.leftMargin * 100 / 1440, PageMargins.rightMargin * 100 / 1440,
                PageMargins.topMargin * 100 / 1440, PageMargins.bottomMargin * 100 / 1440);
        }
    }

    public class ReportDocument
    {
        internal const string XmlFilePathProperty = "File Path ";
        internal const int LinesPerPage = 40;

        private bool m_loaded;
        internal int m_majorVersion;
        internal int m_minorVersion;
        internal CrystalDecisions.ReportAppServer.DataDefModel.DataDefinition m_resultFields;
        internal ReportDefinition m_definition;
        internal List<SubreportLink> m_links;
        private List<IConnectionInfo> m_connections;
        private ISCDReportClientDocument m_clientDocument;

        public ReportDocument()
        {
            Clear();
        }

        public string Name { get; private set; }
        public bool IsSubreport { get; private set; }
        public bool IsLoaded { get { return m_loaded; } }
        public bool HasSavedData { get; private set; }
        public SummaryInfo SummaryInfo { get; private set; }
        public PrintOptions PrintOptions { get; private set; }
        public Database Database { get; private set; }
        public DataDefinition DataDefinition { get; private set; }
        public ParameterFieldDefinitions ParameterFields { get { return DataDefinition.ParameterFields; } }
        public List<IConnectionInfo> DataSourceConnections { get { return m_connections; } }
        public List<ReportDocument> Subreports { get; private set; }
        public ISCDReportClientDocument ReportClientDocument { get { return m_clientDocument; } }

        /// <summary>
        /// Reads a report file; a missing or unreadable file throws.
        /// </summary>
        public void Load(string fileName)
        {
            // This stub reads its own XML report format, with a root element "report", whereas
            // Crystal Reports loads .rpt report files.
            XmlDocument xml = new XmlDocument();
            xml.Load(fileName);
            if (xml.DocumentElement.Name != "report")
            {
                throw new FormatException("Not a report file: " + fileName);
            }
            Clear();
            Name = Path.GetFileNameWithoutExtension(fileName);
            Read(xml.DocumentElement);
            m_loaded = true;
        }

        /// <summary>
        /// Discards the data saved with the report.
        /// </summary>
        public void Refresh()
        {
            // This stub only clears HasSavedData, whereas the engine's Refresh also makes the
            // report query its data sources again the next time it is viewed, printed or exported.
            HasSavedData = false;
        }

        public void Close()
        {
            Clear();
        }

        public void SaveAs(string fileName)
        {
            SaveAs(fileName, HasSavedData);
        }

        /// <summary>
        /// This stub writes its own XML form and not an .rpt file as Crystal Reports does; the data
        /// flag is only recorded as an attribute, and no data is stored.
        /// </summary>
        public void SaveAs(string fileName, bool saveDataWithReport)
        {
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true };
            using (XmlWriter writer = XmlWriter.Create(fileName, settings))
            {
                writer.WriteStartElement("report");
                writer.WriteAttributeString("title", SummaryInfo.ReportTitle);
                writer.WriteAttributeString("savedData", saveDataWithReport ? "true" : "false");
                writer.WriteAttributeString("major", m_majorVersion.ToString());
                writer.WriteAttributeString("minor", m_minorVersion.ToString());
                writer.WriteStartElement("print");
                writer.WriteAttributeString("paperSize", ((int)PrintOptions.PaperSize).ToString());
                writer.WriteAttributeString("orientation", PrintOptions.PaperOrientation.ToString());
                writer.WriteAttributeString("left", PrintOptions.PageMargins.leftMargin.ToString());
                writer.WriteAttributeString("top", PrintOptions.PageMargins.topMargin.ToString());
                writer.WriteAttributeString("right", PrintOptions.PageMargins.rightMargin.ToString());
                writer.WriteAttributeString("bottom", PrintOptions.PageMargins.bottomMargin.ToString());
                writer.WriteAttributeString("contentWidth", PrintOptions.PageContentWidth.ToString());
                writer.WriteAttributeString("contentHeight", PrintOptions.PageContentHeight.ToString());
                writer.WriteAttributeString("dissociate", PrintOptions.DissociatePageSizeAndPrinterPaperSize ? "true" : "false");
                writer.WriteEndElement();
                Write(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes the plain text rendering of the report to the disk file, whatever the format.
        /// </summary>
        public void Export(ExportOptions options)
        {
            // This stub accepts only a disk file destination, since the cast throws for any other,
            // and writes plain text whatever ExportFormatType asks for. Crystal Reports writes the
            // chosen format, such as PDF, Word or Excel.
            string fileName = ((DiskFileDestinationOptions)options.ExportDestinationOptions).DiskFileName;
            File.WriteAllLines(fileName, Render(options.ExportFormatType.ToString()).ToArray());
        }

        /// <summary>
        /// Prints the rendering with exactly the given settings; the text has no layout to reformat.
        /// </summary>
        public void PrintToPrinter(PrinterSettings printerSettings, PageSettings pageSettings, bool reformatReportPageSettings)
        {
            // This stub ignores reformatReportPageSettings and prints the text rendering as given,
            // whereas Crystal Reports can reformat the report's page settings to fit the printer.
            Print(Render(null), printerSettings, pageSettings);
        }

        /// <summary>
        /// The plain text rendering: title, tables with their connections and data, parameter values,
        /// report objects and subreports.
        /// </summary>
        internal List<string> Render(string format)
        {
            List<string> lines = new List<string>();
            if (format != null)
            {
                lines.Add("Format: " + format);
            }
            lines.Add("Report: " + SummaryInfo.ReportTitle);
            Render(lines, "");
            return lines;
        }

        internal static List<List<string>> Paginate(List<string> lines)
        {
            List<List<string>> pages = new List<List<string>>();
            for (int i = 0; i < lines.Count || pages.Count == 0; i += LinesPerPage)
            {
                pages.Add(lines.GetRange(i, Math.Min(LinesPerPage, lines.Count - i)));
            }
            return pages;
        }

        internal static void Print(List<string> lines, PrinterSettings printerSettings, PageSettings pageSettings)
        {
            List<List<string>> pages = Paginate(lines);
            int page = 0;
            int lastPage = pages.Count - 1;
            if (printerSettings.PrintRange == PrintRange.SomePages)
            {
                page = Math.Max(printerSettings.FromPage, 1) - 1;
                lastPage = Math.Min(printerSettings.ToPage, pages.Count) - 1;
            }
            if (page > lastPage)
            {
                return;
            }
            using (PrintDocument document = new PrintDocument())
            using (Font font = new Font(FontFamily.GenericMonospace, 9))
            {
                document.PrinterSettings = printerSettings;
                document.DefaultPageSettings = pageSettings;
                document.PrintController = new StandardPrintController();
                document.PrintPage += (sender, e) =>
                {
                    float y = e.MarginBounds.Top;
                    foreach (string line in pages[page])
                    {
                        e.Graphics.DrawString(line, font, Brushes.Black, e.MarginBounds.Left, y);
                        y += font.GetHeight(e.Graphics);
                    }
                    page++;
                    e.HasMorePages = page <= lastPage;
                };
                document.Print();
            }
        }

        private void Render(List<string> lines, string indent)
        {
            foreach (Table table in Database.Tables)
            {
                ConnectionInfo connection = table.LogOnInfo.ConnectionInfo;
                lines.Add(indent + string.Format("Table {0} location={1}", table.Name, table.Location));
                lines.Add(indent + HidePassword(string.Format("  connection type={0} server={1} database={2} user={3} integrated={4}",
                    connection.Attributes.Collection.Lookup("QE_DatabaseType"), connection.ServerName, connection.DatabaseName, connection.UserID, connection.IntegratedSecurity)));
                foreach (NameValuePair2 pair in connection.LogonProperties.m_pairs)
                {
                    lines.Add(indent + HidePassword("  logon " + pair.Name.Trim() + "=" + pair.Value));
                }
                string xmlFile = connection.LogonProperties.Lookup(XmlFilePathProperty) as string;
                if (!string.IsNullOrEmpty(xmlFile))
                {
                    DataSet data = new DataSet();
                    data.ReadXml(xmlFile);
                    DataTable rows = data.Tables[table.Location] ?? data.Tables[table.Name];
                    foreach (DataRow row in rows == null ? new DataRow[0] : rows.Select())
                    {
                        List<string> values = new List<string>();
                        foreach (DataColumn column in rows.Columns)
                        {
                            values.Add(column.ColumnName + "=" + row[column]);
                        }
                        lines.Add(indent + "  row " + string.Join("; ", values.ToArray()));
                    }
                }
            }
            foreach (ParameterFieldDefinition field in DataDefinition.ParameterFields)
            {
                List<string> values = new List<string>();
                foreach (ParameterValue value in field.m_appliedValues)
                {
                    values.Add(value.ToString());
                }
                lines.Add(indent + string.Format("Parameter {0} = {1}", field.Name, field.m_appliedValues.IsNoValue ? "(no value)" : string.Join(", ", values.ToArray())));
            }
            foreach (Area area in m_definition.Areas)
            {
                foreach (Section section in area.m_sections)
                {
                    Formula hide;
                    section.Format.ConditionFormulas.m_formulas.TryGetValue(CrSectionAreaFormatConditionFormulaTypeEnum.crSectionAreaConditionFormulaTypeEnableHideForDrillDown, out hide);
                    lines.Add(indent + string.Format("Section {0} in {1}{2}{3}", section.Name, area.Name, section.Format.EnableUnderlaySection ? " underlay" : "",
                        hide == null || string.IsNullOrEmpty(hide.Text) ? "" : " hidden when " + hide.Text));
                    foreach (ReportObject item in section.ReportObjects)
                    {
                        lines.Add(indent + string.Format("  Picture {0} {1} at {2},{3} size {4}x{5}{6}", item.Name, item.FilePath, item.Left, item.Top, item.Width, item.Height,
                            string.IsNullOrEmpty(item.Format.HyperlinkText) ? "" : " hyperlink=" + item.Format.HyperlinkText));
                    }
                }
            }
            foreach (ReportDocument subreport in Subreports)
            {
                lines.Add(indent + "Subreport " + subreport.Name);
                subreport.Render(lines, indent + "  ");
            }
        }

        private static string HidePassword(string text)
        {
            return Regex.Replace(text, @"(?i)\b(pwd|password)=[^;]*", "$1=***");
        }

        private void Clear()
        {
            m_loaded = false;
            HasSavedData = false;
            SummaryInfo = new SummaryInfo { ReportTitle = string.Empty };
            PrintOptions = new PrintOptions();
            Database = new Database();
            DataDefinition = new DataDefinition();
            Subreports = new List<ReportDocument>();
            m_connections = new List<IConnectionInfo>();
            m_resultFields = new CrystalDecisions.ReportAppServer.DataDefModel.DataDefinition();
            m_definition = new ReportDefinition();
            m_links = new List<SubreportLink>();
            m_clientDocument = new ReportClientDocument(this);
        }

        private static string Attr(XmlElement element, string name)
        {
            return element.GetAttribute(name);
        }

        private static int IntAttr(XmlElement element, string name)
        {
            string value = element.GetAttribute(name);
            return value.Length == 0 ? 0 : int.Parse(value);
        }

        private static bool BoolAttr(XmlElement element, string name)
        {
            return element.GetAttribute(name) == "true";
        }

        private void Read(XmlElement root)
        {
            SummaryInfo.ReportTitle = Attr(root, "title");
            HasSavedData = BoolAttr(root, "savedData");
            m_majorVersion = IntAttr(root, "major");
            m_minorVersion = IntAttr(root, "minor");
            Dictionary<string, ConnectionInfo> connections = new Dictionary<string, ConnectionInfo>();
            foreach (XmlElement element in root.ChildNodes.OfType<XmlElement>())
            {
                switch (element.Name)
                {
                    case "print":
                        PrintOptions.PaperSize = (CrystalDecisions.Shared.PaperSize)IntAttr(element, "paperSize");
                        PrintOptions.PaperOrientation = (PaperOrientation)Enum.Parse(typeof(PaperOrientation), Attr(element, "orientation"));
                        PrintOptions.PageMargins = new PageMargins
                        {
                            leftMargin = IntAttr(element, "left"),
                            topMargin = IntAttr(element, "top"),
                            rightMargin = IntAttr(element, "right"),
                            bottomMargin = IntAttr(element, "bottom")
                        };
                        PrintOptions.PageContentWidth = IntAttr(element, "contentWidth");
                        PrintOptions.PageContentHeight = IntAttr(element, "contentHeight");
                        PrintOptions.DissociatePageSizeAndPrinterPaperSize = BoolAttr(element, "dissociate");
                        break;
                    case "connection":
                        ConnectionInfo connection = new ConnectionInfo();
                        connection.SetConnection(Attr(element, "server"), Attr(element, "database"), Attr(element, "user"), string.Empty);
                        connection.IntegratedSecurity = BoolAttr(element, "integrated");
                        foreach (XmlElement pair in element.ChildNodes.OfType<XmlElement>())
                        {
                            (pair.Name == "attribute" ? connection.Attributes.Collection : connection.LogonProperties).Set(Attr(pair, "name"), Attr(pair, "value"));
                        }
                        connections[Attr(element, "id")] = connection;
                        m_connections.Add(connection);
                        break;
                    case "table":
                        Table table = new Table { Name = Attr(element, "name"), Location = Attr(element, "location") };
                        table.LogOnInfo.ConnectionInfo = connections[Attr(element, "connection")];
                        table.LogOnInfo.ReportName = Name;
                        table.LogOnInfo.TableName = table.Name;
                        foreach (XmlElement field in element.ChildNodes.OfType<XmlElement>())
                        {
                            table.Fields.Add(new DatabaseFieldDefinition { Name = Attr(field, "name") });
                        }
                        Database.Tables.Add(table);
                        break;
                    case "parameter":
                        DataDefinition.ParameterFields.Add(ReadParameter(element));
                        break;
                    case "resultField":
                        m_resultFields.ResultFields.Add(new Field { Name = Attr(element, "name") });
                        break;
                    case "area":
                        Area area = Attr(element, "name") == "PageHeader" ? m_definition.m_pageHeader : m_definition.m_reportHeader;
                        area.Format.EnableSuppress = BoolAttr(element, "suppress");
                        area.Format.EnableHideForDrillDown = BoolAttr(element, "hideForDrillDown");
                        foreach (XmlElement section in element.ChildNodes.OfType<XmlElement>())
                        {
                            area.m_sections.Add(ReadSection(section));
                        }
                        break;
                    case "subreport":
                        ReportDocument subreport = new ReportDocument { Name = Attr(element, "name"), IsSubreport = true, m_loaded = true };
                        subreport.Read(element);
                        subreport.SummaryInfo.ReportTitle = subreport.Name;
                        Subreports.Add(subreport);
                        break;
                    case "link":
                        m_links.Add(new SubreportLink { MainReportFieldName = Attr(element, "main") });
                        break;
                }
            }
        }

        private static ParameterFieldDefinition ReadParameter(XmlElement element)
        {
            ParameterFieldDefinition field = new ParameterFieldDefinition
            {
                Name = Attr(element, "name"),
                DiscreteOrRangeKind = Attr(element, "kind") == "range" ? DiscreteOrRangeKind.RangeValue : DiscreteOrRangeKind.DiscreteValue,
                EnableAllowMultipleValue = BoolAttr(element, "multiple"),
                IsOptionalPrompt = BoolAttr(element, "optional"),
                ParameterFieldUsage2 = Attr(element, "inUse") == "false" ? (ParameterFieldUsage2)0 : ParameterFieldUsage2.InUse,
                m_linked = BoolAttr(element, "linked")
            };
            ParameterValues values = new ParameterValues { IsNoValue = BoolAttr(element, "noValue") };
            foreach (XmlElement value in element.ChildNodes.OfType<XmlElement>())
            {
                if (value.Name == "range")
                {
                    ParameterRangeValue range = new ParameterRangeValue { StartValue = Attr(value, "start"), EndValue = Attr(value, "end") };
                    range.LowerBoundType = value.HasAttribute("start") ? RangeBoundType.BoundInclusive : RangeBoundType.NoBound;
                    range.UpperBoundType = value.HasAttribute("end") ? RangeBoundType.BoundInclusive : RangeBoundType.NoBound;
                    values.Add(range);
                }
                else
                {
                    values.AddValue(value.InnerText);
                }
            }
            field.ApplyCurrentValues(values);
            return field;
        }

        private static Section ReadSection(XmlElement element)
        {
            Section section = new Section
            {
                Name = Attr(element, "name"),
                Kind = (CrAreaSectionKindEnum)Enum.Parse(typeof(CrAreaSectionKindEnum), Attr(element, "kind")),
                Width = IntAttr(element, "width")
            };
            section.Format.EnableUnderlaySection = BoolAttr(element, "underlay");
            if (element.HasAttribute("hideWhen"))
            {
                section.Format.ConditionFormulas.get_Formula(CrSectionAreaFormatConditionFormulaTypeEnum.crSectionAreaConditionFormulaTypeEnableHideForDrillDown).Text = Attr(element, "hideWhen");
            }
            foreach (XmlElement picture in element.ChildNodes.OfType<XmlElement>())
            {
                ReportObject item = new ReportObject
                {
                    Name = Attr(picture, "name"),
                    Kind = CrReportObjectKindEnum.crReportObjectKindPicture,
                    Left = IntAttr(picture, "left"),
                    Top = IntAttr(picture, "top"),
                    Width = IntAttr(picture, "width"),
                    Height = IntAttr(picture, "height"),
                    FilePath = Attr(picture, "file")
                };
                item.Format.HyperlinkText = Attr(picture, "hyperlink");
                section.ReportObjects.Add(item);
            }
            return section;
        }

        private void Write(XmlWriter writer)
        {
            foreach (IConnectionInfo item in m_connections)
            {
                ConnectionInfo connection = (ConnectionInfo)item;
                writer.WriteStartElement("connection");
                writer.WriteAttributeString("id", "c" + m_connections.IndexOf(item));
                writer.WriteAttributeString("server", connection.ServerName);
                writer.WriteAttributeString("database", connection.DatabaseName);
                writer.WriteAttributeString("user", connection.UserID);
                writer.WriteAttributeString("integrated", connection.IntegratedSecurity ? "true" : "false");
                WritePairs(writer, "attribute", connection.Attributes.Collection);
                WritePairs(writer, "logon", connection.LogonProperties);
                writer.WriteEndElement();
            }
            foreach (Table table in Database.Tables)
            {
                writer.WriteStartElement("table");
                writer.WriteAttributeString("name", table.Name);
                writer.WriteAttributeString("location", table.Location);
                writer.WriteAttributeString("connection", "c" + m_connections.IndexOf(table.LogOnInfo.ConnectionInfo));
                foreach (DatabaseFieldDefinition field in table.Fields)
                {
                    writer.WriteStartElement("field");
                    writer.WriteAttributeString("name", field.Name);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            foreach (ParameterFieldDefinition field in DataDefinition.ParameterFields)
            {
                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("name", field.Name);
                writer.WriteAttributeString("kind", field.DiscreteOrRangeKind == DiscreteOrRangeKind.RangeValue ? "range" : "discrete");
                writer.WriteAttributeString("multiple", field.EnableAllowMultipleValue ? "true" : "false");
                writer.WriteAttributeString("optional", field.IsOptionalPrompt ? "true" : "false");
                writer.WriteAttributeString("inUse", field.ParameterFieldUsage2 == ParameterFieldUsage2.InUse ? "true" : "false");
                writer.WriteAttributeString("linked", field.m_linked ? "true" : "false");
                writer.WriteAttributeString("noValue", field.m_appliedValues.IsNoValue ? "true" : "false");
                foreach (ParameterValue value in field.m_appliedValues)
                {
                    ParameterRangeValue range = value as ParameterRangeValue;
                    if (range == null)
                    {
                        writer.WriteElementString("value", value.ToString());
                        continue;
                    }
                    writer.WriteStartElement("range");
                    if (range.LowerBoundType != RangeBoundType.NoBound)
                    {
                        writer.WriteAttributeString("start", Convert.ToString(range.StartValue));
                    }
                    if (range.UpperBoundType != RangeBoundType.NoBound)
                    {
                        writer.WriteAttributeString("end", Convert.ToString(range.EndValue));
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            foreach (ISCRField field in m_resultFields.ResultFields)
            {
                writer.WriteStartElement("resultField");
                writer.WriteAttributeString("name", field.Name);
                writer.WriteEndElement();
            }
            foreach (Area area in m_definition.Areas)
            {
                writer.WriteStartElement("area");
                writer.WriteAttributeString("name", area.Name);
                writer.WriteAttributeString("suppress", area.Format.EnableSuppress ? "true" : "false");
                writer.WriteAttributeString("hideForDrillDown", area.Format.EnableHideForDrillDown ? "true" : "false");
                foreach (Section section in area.m_sections)
                {
                    WriteSection(writer, section);
                }
                writer.WriteEndElement();
            }
            foreach (ReportDocument subreport in Subreports)
            {
                writer.WriteStartElement("subreport");
                writer.WriteAttributeString("name", subreport.Name);
                subreport.Write(writer);
                writer.WriteEndElement();
            }
            foreach (SubreportLink link in m_links)
            {
                writer.WriteStartElement("link");
                writer.WriteAttributeString("main", link.MainReportFieldName);
                writer.WriteEndElement();
            }
        }

        private static void WritePairs(XmlWriter writer, string element, NameValuePairs2 pairs)
        {
            foreach (NameValuePair2 pair in pairs.m_pairs)
            {
                writer.WriteStartElement(element);
                writer.WriteAttributeString("name", pair.Name);
                writer.WriteAttributeString("value", Convert.ToString(pair.Value));
                writer.WriteEndElement();
            }
        }

        private static void WriteSection(XmlWriter writer, Section section)
        {
            writer.WriteStartElement("section");
            writer.WriteAttributeString("name", section.Name);
            writer.WriteAttributeString("kind", section.Kind.ToString());
            writer.WriteAttributeString("width", section.Width.ToString());
            writer.WriteAttributeString("underlay", section.Format.EnableUnderlaySection ? "true" : "false");
            Formula hide;
            if (section.Format.ConditionFormulas.m_formulas.TryGetValue(CrSectionAreaFormatConditionFormulaTypeEnum.crSectionAreaConditionFormulaTypeEnableHideForDrillDown, out hide))
            {
                writer.WriteAttributeString("hideWhen", hide.Text);
            }
            foreach (ReportObject item in section.ReportObjects)
            {
                writer.WriteStartElement("picture");
                writer.WriteAttributeString("name", item.Name);
                writer.WriteAttributeString("left", item.Left.ToString());
                writer.WriteAttributeString("top", item.Top.ToString());
                writer.WriteAttributeString("width", item.Width.ToString());
                writer.WriteAttributeString("height", item.Height.ToString());
                writer.WriteAttributeString("file", item.FilePath);
                writer.WriteAttributeString("hyperlink", item.Format.HyperlinkText);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
