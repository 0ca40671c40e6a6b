// Stand-in for the report engine's report application server model (CrystalDecisions.ReportAppServer.*):
// only the members B1CRBridge calls. It works on the same in-memory report as ReportDocument.
using System;
using System.Collections.Generic;
using System.Drawing;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportAppServer.Controllers;
using CrystalDecisions.ReportAppServer.DataDefModel;
using CrystalDecisions.ReportAppServer.ReportDefModel;

namespace CrystalDecisions.ReportAppServer.DataDefModel
{
    public interface ISCRField
    {
        string Name { get; }
    }

    internal class Field : ISCRField
    {
        public string Name { get; set; }
    }

    public class DataDefinition
    {
        public DataDefinition()
        {
            ResultFields = new List<ISCRField>();
        }

        public List<ISCRField> ResultFields { get; private set; }
    }
}

namespace CrystalDecisions.ReportAppServer.ReportDefModel
{
    public enum CrAreaSectionKindEnum
    {
        crAreaSectionKindReportHeader,
        crAreaSectionKindPageHeader
    }

    public enum CrReportObjectKindEnum
    {
        crReportObjectKindPicture
    }

    public enum CrSectionAreaFormatConditionFormulaTypeEnum
    {
        crSectionAreaConditionFormulaTypeEnableHideForDrillDown
    }

    public class Formula
    {
        public string Text { get; set; }
    }

    public class SectionAreaConditionFormulas
    {
        internal readonly Dictionary<CrSectionAreaFormatConditionFormulaTypeEnum, Formula> m_formulas = new Dictionary<CrSectionAreaFormatConditionFormulaTypeEnum, Formula>();

        public Formula get_Formula(CrSectionAreaFormatConditionFormulaTypeEnum type)
        {
            if (!m_formulas.ContainsKey(type))
            {
                m_formulas[type] = new Formula();
            }
            return m_formulas[type];
        }
    }

    public class SectionFormat
    {
        public SectionFormat()
        {
            ConditionFormulas = new SectionAreaConditionFormulas();
        }

        public bool EnableUnderlaySection { get; set; }
        public SectionAreaConditionFormulas ConditionFormulas { get; private set; }
    }

    public class Section
    {
        public Section()
        {
            Format = new SectionFormat();
            ReportObjects = new List<ReportObject>();
        }

        public string Name { get; set; }
        public CrAreaSectionKindEnum Kind { get; set; }
        public int Width { get; set; }
        public SectionFormat Format { get; private set; }
        public List<ReportObject> ReportObjects { get; private set; }
    }

    public class AreaFormat
    {
        public bool EnableHideForDrillDown { get; set; }
        public bool EnableSuppress { get; set; }
    }

    public interface ISCRArea
    {
        AreaFormat Format { get; }
    }

    public class Area : ISCRArea
    {
        internal readonly List<Section> m_sections = new List<Section>();

        public Area()
        {
            Format = new AreaFormat();
        }

        public string Name { get; set; }
        public AreaFormat Format { get; private set; }
    }

    public interface ISCRObjectFormat
    {
        string HyperlinkText { get; set; }
    }

    public interface ISCRReportObject
    {
        int Left { get; set; }
        int Top { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        ISCRReportObject Clone(bool deep);
    }

    public class ReportObject : ISCRReportObject
    {
        private class ObjectFormat : ISCRObjectFormat
        {
            public string HyperlinkText { get; set; }
        }

        public ReportObject()
        {
            Format = new ObjectFormat();
        }

        public string Name { get; set; }
        public CrReportObjectKindEnum Kind { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public ISCRObjectFormat Format { get; private set; }
        /// <summary>
        /// The picture file the object shows.
        /// </summary>
        internal string FilePath { get; set; }

        /// <summary>
        /// The deep argument is ignored here: every copy gets a new format object holding the same
        /// hyperlink text, and all other members are copied as MemberwiseClone copies them, whereas
        /// the library makes a deep or a shallow copy as the argument asks.
        /// </summary>
        public ISCRReportObject Clone(bool deep)
        {
            ReportObject copy = (ReportObject)MemberwiseClone();
            copy.Format = new ObjectFormat { HyperlinkText = Format.HyperlinkText };
            return copy;
        }
    }

    public class ReportDefinition
    {
        internal readonly Area m_reportHeader = new Area { Name = "ReportHeader" };
        internal readonly Area m_pageHeader = new Area { Name = "PageHeader" };

        public ISCRArea ReportHeaderArea { get { return m_reportHeader; } }
        public ISCRArea PageHeaderArea { get { return m_pageHeader; } }

        /// <summary>
        /// Only the report header and page header areas exist in this stub, so only their sections
        /// are ever searched, while the library's report definition also has details, footer and
        /// group areas.
        /// </summary>
        internal Area[] Areas { get { return new Area[] { m_reportHeader, m_pageHeader }; } }
    }

    public class SubreportLink
    {
        public string MainReportFieldName { get; set; }
    }
}

namespace CrystalDecisions.ReportAppServer.Controllers
{
    public interface ISCRReportSectionController
    {
        void Add(Section section, ISCRArea area, int index);
    }

    public interface ISCRReportObjectController
    {
        void ImportPicture(string pictureFile, Section section, int left, int top);
        void Modify(ISCRReportObject from, ISCRReportObject to);
        void Remove(ISCRReportObject reportObject);
        List<ReportObject> GetReportObjectsByKind(CrReportObjectKindEnum kind);
    }

    public interface ISCRReportDefController2
    {
        ReportDefinition ReportDefinition { get; }
        ISCRReportSectionController ReportSectionController { get; }
        ReportObjectController ReportObjectController { get; }
    }

    public class ReportObjectController : ISCRReportObjectController
    {
        private readonly ReportDefinition m_definition;

        internal ReportObjectController(ReportDefinition definition)
        {
            m_definition = definition;
        }

        /// <summary>
        /// Adds the picture at the given position, sized from the image at its resolution, in twips.
        /// </summary>
        public void ImportPicture(string pictureFile, Section section, int left, int top)
        {
            using (Image image = Image.FromFile(pictureFile))
            {
                section.ReportObjects.Add(new ReportObject
                {
                    Name = "Picture" + (section.ReportObjects.Count + 1),
                    Kind = CrReportObjectKindEnum.crReportObjectKindPicture,
                    Left = left,
                    Top = top,
                    Width = (int)(image.Width * 1440 / image.HorizontalResolution),
                    Height = (int)(image.Height * 1440 / image.VerticalResolution),
                    FilePath = pictureFile
                });
            }
        }

        public void Modify(ISCRReportObject from, ISCRReportObject to)
        {
            foreach (Section section in Sections())
            {
                int index = section.ReportObjects.IndexOf((ReportObject)from);
                if (index >= 0)
                {
                    section.ReportObjects[index] = (ReportObject)to;
                }
            }
        }

        public void Remove(ISCRReportObject reportObject)
        {
            foreach (Section section in Sections())
            {
                section.ReportObjects.Remove((ReportObject)reportObject);
            }
        }

        /// <summary>
        /// A new plain list is built on each call from the sections of the two areas, where the
        /// library returns its own ReportObjects collection.
        /// </summary>
        public List<ReportObject> GetReportObjectsByKind(CrReportObjectKindEnum kind)
        {
            List<ReportObject> found = new List<ReportObject>();
            foreach (Section section in Sections())
            {
                found.AddRange(section.ReportObjects.FindAll(o => o.Kind == kind));
            }
            return found;
        }

        private IEnumerable<Section> Sections()
        {
            foreach (Area area in m_definition.Areas)
            {
                foreach (Section section in area.m_sections)
                {
                    yield return section;
                }
            }
        }
    }

    internal class ReportDefController : ISCRReportDefController2, ISCRReportSectionController
    {
        internal ReportDefController(ReportDefinition definition)
        {
            ReportDefinition = definition;
            ReportObjectController = new ReportObjectController(definition);
        }

        public ReportDefinition ReportDefinition { get; private set; }
        public ISCRReportSectionController ReportSectionController { get { return this; } }
        public ReportObjectController ReportObjectController { get; private set; }

        public void Add(Section section, ISCRArea area, int index)
        {
            ((Area)area).m_sections.Insert(index, section);
        }
    }

    public class SubreportController
    {
        private readonly ReportDocument m_report;

        internal SubreportController(ReportDocument report)
        {
            m_report = report;
        }

        public List<SubreportLink> GetSubreportLinks(string subreportName)
        {
            return m_report.Subreports.Find(s => s.Name == subreportName).m_links;
        }
    }
}

namespace CrystalDecisions.ReportAppServer.ClientDoc
{
    public interface ISCDReportClientDocument
    {
        int MajorVersion { get; }
        int MinorVersion { get; }
        DataDefModel.DataDefinition DataDefinition { get; }
        ISCRReportDefController2 ReportDefController { get; }
        SubreportController SubreportController { get; }
    }

    internal class ReportClientDocument : ISCDReportClientDocument
    {
        private readonly ReportDocument m_report;

        internal ReportClientDocument(ReportDocument report)
        {
            m_report = report;
            ReportDefController = new ReportDefController(report.m_definition);
            SubreportController = new SubreportController(report);
        }

        public int MajorVersion { get { return m_report.m_majorVersion; } }
        public int MinorVersion { get { return m_report.m_minorVersion; } }
        public DataDefModel.DataDefinition DataDefinition { get { return m_report.m_resultFields; } }
        public ISCRReportDefController2 ReportDefController { get; private set; }
        public SubreportController SubreportController { get; private set; }
    }
}
