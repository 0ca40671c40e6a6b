using System;
using System.Collections.Generic;
using System.Data;
using B1CRBridge.PLD.MetaData;
using CrystalDecisions.CrystalReports.Engine;

namespace B1CRBridge.PLD.VirtualPrinter
{
    /// <summary>
    /// Receives a document that the host prints line by line and keeps it as the rows of the PLD
    /// item table, which ExportXML writes as the XML data set the report's PLD tables read.
    /// </summary>
    internal class PrintPort
    {
        /// <summary>
        /// One item per F_{ApplID} field of the report's item tables.
        /// </summary>
        internal List<IRitm> itemsList = new List<IRitm>();
        private IRdoc m_reportHeader;
        private DataSet m_document;
        private DataTable m_lines;
        private DataRow m_line;
        private Dictionary<string, int> m_lineNumbers;

        internal IRdoc ReportHeader
        {
            get
            {
                return m_reportHeader;
            }
        }

        /// <summary>
        /// Finds the items of the item tables of the report and its subreports.
        /// </summary>
        internal void Load(ReportDocument report)
        {
            m_reportHeader = new RDOC { DocName = report.SummaryInfo.ReportTitle };
            foreach (ReportDocument document in CrystalReportUtil.GetAllReportDocument(report))
            {
                foreach (Table table in document.Database.Tables)
                {
                    if (!DataSource.IsItemTable(table.Name))
                    {
                        continue;
                    }
                    foreach (DatabaseFieldDefinition field in table.Fields)
                    {
                        int applId;
                        if (field.Name.StartsWith(DataSource.FieldPrefixItem) && !field.Name.EndsWith(DataSource.FieldSuffixItemFormat)
                            && int.TryParse(field.Name.Substring(DataSource.FieldPrefixItem.Length), out applId)
                            && !itemsList.Exists(item => item.ApplID == applId))
                        {
                            itemsList.Add(new RITM { ApplID = applId });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Begins a document: an empty item table with a content and a format column per item.
        /// </summary>
        internal void ReportStart()
        {
            m_document = new DataSet();
            m_lines = m_document.Tables.Add(DataSource.DefaultLinesTableName);
            m_lines.Columns.Add(DataSource.DefaultSectionFieldName, typeof(String));
            m_lines.Columns.Add(DataSource.DefaultLineFieldName, typeof(int));
            m_lines.Columns.Add(DataSource.DefaultPageFieldName, typeof(int));
            m_lines.Columns.Add(DataSource.DefaultOrderFieldName, typeof(int));
            foreach (RITM item in itemsList)
            {
                m_lines.Columns.Add(DataSource.GetCrystalFieldName(item), typeof(String));
                m_lines.Columns.Add(DataSource.GetCrystalFormatFieldName(item), typeof(int));
            }
            m_lineNumbers = new Dictionary<string, int>();
        }

        /// <summary>
        /// Begins a row: _Line numbers the rows of its section, _Order all rows of the document.
        /// </summary>
        internal void ReportLineStart(int section, int sectionSlave, int page)
        {
            string sectionCode = SectionSuffix.GetSectionCode(section, sectionSlave);
            int lineNumber;
            m_lineNumbers.TryGetValue(sectionCode, out lineNumber);
            m_lineNumbers[sectionCode] = ++lineNumber;

            m_line = m_lines.NewRow();
            m_line[DataSource.DefaultSectionFieldName] = sectionCode;
            m_line[DataSource.DefaultLineFieldName] = lineNumber;
            m_line[DataSource.DefaultPageFieldName] = page;
            m_line[DataSource.DefaultOrderFieldName] = m_lines.Rows.Count + 1;
        }

        /// <summary>
        /// Puts an item's data and format code in the current row.
        /// </summary>
        internal void ReportData(int applId, string itemData, long dateTime, long value, string symbol, int format)
        {
            RITM item = new RITM { ApplID = applId };
            m_line[DataSource.GetCrystalFieldName(item)] = itemData;
            m_line[DataSource.GetCrystalFormatFieldName(item)] = format;
        }

        internal void ReportLineEnd()
        {
            m_lines.Rows.Add(m_line);
            m_line = null;
        }

        internal void ReportEnd()
        {
            m_document.AcceptChanges();
        }

        /// <summary>
        /// Writes the rows, with their schema, as an XML data set.
        /// </summary>
        internal void ExportXML(String file)
        {
            m_document.WriteXml(file, XmlWriteMode.WriteSchema);
        }
    }
}
