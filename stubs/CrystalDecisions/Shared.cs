// Stand-in for the report engine's shared types (CrystalDecisions.Shared): only the members B1CRBridge calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CrystalDecisions.Shared
{
    public class NameValuePair2
    {
        public NameValuePair2(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// Named values; names compare ignoring case. A lookup of an absent name gives an empty string.
    /// </summary>
    public class NameValuePairs2
    {
        internal const string LogonPropertiesName = "QE_LogonProperties";
        internal readonly List<NameValuePair2> m_pairs = new List<NameValuePair2>();
        /// <summary>
        /// Set on a connection's attributes: its logon properties, reachable as QE_LogonProperties.
        /// </summary>
        internal NameValuePairs2 m_logonProperties;

        public void Set(string name, object value)
        {
            NameValuePair2 pair = m_pairs.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            if (pair == null)
            {
                m_pairs.Add(new NameValuePair2(name, value));
            }
            else
            {
                pair.Value = value;
            }
        }

        public object Lookup(string name)
        {
            NameValuePair2 pair = LookupNameValuePair(name);
            return pair == null ? string.Empty : pair.Value;
        }

        public NameValuePair2 LookupNameValuePair(string name)
        {
            // When logon properties are linked, a lookup of QE_LogonProperties builds a new
            // wrapper around them on each call and ignores any pair stored under that name, unlike
            // the library, where the attributes hold that entry as an ordinary stored pair.
            if (m_logonProperties != null && string.Equals(name, LogonPropertiesName, StringComparison.OrdinalIgnoreCase))
            {
                return new NameValuePair2(name, new DbConnectionAttributes(m_logonProperties));
            }
            return m_pairs.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public bool ContainsKey(string name)
        {
            return LookupNameValuePair(name) != null;
        }

        public void Clear()
        {
            m_pairs.Clear();
        }

        internal void CopyFrom(NameValuePairs2 other)
        {
            m_pairs.Clear();
            foreach (NameValuePair2 pair in other.m_pairs)
            {
                m_pairs.Add(new NameValuePair2(pair.Name, pair.Value));
            }
        }
    }

    public class DbConnectionAttributes
    {
        public DbConnectionAttributes()
        {
            Collection = new NameValuePairs2();
        }

        internal DbConnectionAttributes(NameValuePairs2 collection)
        {
            Collection = collection;
        }

        public NameValuePairs2 Collection { get; private set; }
    }

    public interface IConnectionInfo
    {
        NameValuePairs2 LogonProperties { get; }
        DbConnectionAttributes Attributes { get; }
        string ServerName { get; set; }
        string DatabaseName { get; set; }
        string UserID { get; set; }
        bool IntegratedSecurity { get; set; }
        void SetConnection(string server, string database, bool useIntegratedSecurity);
        void SetConnection(string server, string database, string user, string password);
        void SetLogonProperties(NameValuePairs2 logonProperties);
    }

    /// <summary>
    /// One data source connection of a report; its tables share it.
    /// </summary>
    public class ConnectionInfo : IConnectionInfo
    {
        private readonly NameValuePairs2 m_logonProperties = new NameValuePairs2();
        private readonly DbConnectionAttributes m_attributes = new DbConnectionAttributes();

        public ConnectionInfo()
        {
            m_attributes.Collection.m_logonProperties = m_logonProperties;
            ServerName = DatabaseName = UserID = Password = string.Empty;
        }

        public NameValuePairs2 LogonProperties { get { return m_logonProperties; } }
        public DbConnectionAttributes Attributes { get { return m_attributes; } }
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
        public bool IntegratedSecurity { get; set; }
        public bool AllowCustomConnection { get; set; }

        /// <summary>
        /// With integrated security the connection logs on with no user and password.
        /// </summary>
        public void SetConnection(string server, string database, bool useIntegratedSecurity)
        {
            ServerName = server;
            DatabaseName = database;
            IntegratedSecurity = useIntegratedSecurity;
            if (useIntegratedSecurity)
            {
                UserID = Password = string.Empty;
            }
        }

        public void SetConnection(string server, string database, string user, string password)
        {
            ServerName = server;
            DatabaseName = database;
            UserID = user;
            Password = password;
        }

        public void SetLogonProperties(NameValuePairs2 logonProperties)
        {
            m_logonProperties.CopyFrom(logonProperties);
        }

        internal void CopyFrom(ConnectionInfo other)
        {
            SetConnection(other.ServerName, other.DatabaseName, other.UserID, other.Password);
            IntegratedSecurity = other.IntegratedSecurity;
            AllowCustomConnection = other.AllowCustomConnection;
            m_logonProperties.CopyFrom(other.m_logonProperties);
            m_attributes.Collection.CopyFrom(other.m_attributes.Collection);
        }
    }

    public class TableLogOnInfo
    {
        public TableLogOnInfo()
        {
            ConnectionInfo = new ConnectionInfo();
        }

        public ConnectionInfo ConnectionInfo { get; set; }
        public string ReportName { get; set; }
        public string TableName { get; set; }

        public object Clone()
        {
            TableLogOnInfo copy = new TableLogOnInfo();
            copy.ConnectionInfo.CopyFrom(ConnectionInfo);
            copy.ReportName = ReportName;
            copy.TableName = TableName;
            return copy;
        }
    }

    public enum DiscreteOrRangeKind
    {
        DiscreteValue,
        RangeValue
    }

    [Flags]
    public enum ParameterFieldUsage2
    {
        InUse = 1
    }

    public enum RangeBoundType
    {
        NoBound,
        BoundInclusive
    }

    public abstract class ParameterValue
    {
        internal abstract ParameterValue Copy();
    }

    public class ParameterDiscreteValue : ParameterValue
    {
        public object Value { get; set; }

        internal override ParameterValue Copy()
        {
            return new ParameterDiscreteValue { Value = Value };
        }

        public override string ToString()
        {
            return Convert.ToString(Value);
        }
    }

    public class ParameterRangeValue : ParameterValue
    {
        public ParameterRangeValue()
        {
            LowerBoundType = UpperBoundType = RangeBoundType.BoundInclusive;
        }

        public object StartValue { get; set; }
        public object EndValue { get; set; }
        public RangeBoundType LowerBoundType { get; set; }
        public RangeBoundType UpperBoundType { get; set; }

        internal override ParameterValue Copy()
        {
            return (ParameterValue)MemberwiseClone();
        }

        public override string ToString()
        {
            return string.Format("[{0} .. {1}]", LowerBoundType == RangeBoundType.NoBound ? "*" : Convert.ToString(StartValue),
                UpperBoundType == RangeBoundType.NoBound ? "*" : Convert.ToString(EndValue));
        }
    }

    public class ParameterValues : Collection<ParameterValue>
    {
        public bool IsNoValue { get; set; }

        public void AddValue(object value)
        {
            Add(new ParameterDiscreteValue { Value = value });
        }

        internal ParameterValues Copy()
        {
            ParameterValues copy = new ParameterValues { IsNoValue = IsNoValue };
            foreach (ParameterValue value in this)
            {
                copy.Add(value.Copy());
            }
            return copy;
        }
    }

    public enum PaperOrientation
    {
        DefaultPaperOrientation,
        Portrait,
        Landscape
    }

    /// <summary>
    /// Paper sizes carry the printer's raw paper kinds (9 is A4).
    /// </summary>
    public enum PaperSize
    {
        /// <summary>
        /// Only the default member is named in this stub, while the library's enum names each paper
        /// kind, such as PaperA4, so any other value shows here as a bare number.
        /// </summary>
        DefaultPaperSize = 0
    }

    public struct PageMargins
    {
        public int leftMargin;
        public int topMargin;
        public int rightMargin;
        public int bottomMargin;
    }

    public enum ExportFormatType
    {
        PortableDocFormat,
        WordForWindows,
        Excel,
        Xml,
        TabSeperatedText
    }

    public enum ExportDestinationType
    {
        DiskFile
    }

    /// <summary>
    /// Options of an export format; the stand-in writes every format the same way.
    /// </summary>
    public class FormatOptions
    {
    }

    public class DiskFileDestinationOptions
    {
        public string DiskFileName { get; set; }
    }

    public class ExportOptions
    {
        public FormatOptions ExportFormatOptions { get; set; }
        public ExportFormatType ExportFormatType { get; set; }
        public ExportDestinationType ExportDestinationType { get; set; }
        public object ExportDestinationOptions { get; set; }

        /// <summary>
        /// Each factory here returns a plain FormatOptions with no settings, unlike the library,
        /// which returns the format's own options type, such as PdfRtfWordFormatOptions or
        /// ExcelFormatOptions.
        /// </summary>
        public static FormatOptions CreatePdfFormatOptions() { return new FormatOptions(); }
        public static FormatOptions CreatePdfRtfWordFormatOptions() { return new FormatOptions(); }
        public static FormatOptions CreateExcelFormatOptions() { return new FormatOptions(); }
        public static FormatOptions CreateXmlExportFormatOptions() { return new FormatOptions(); }
        public static FormatOptions CreateTextFormatOptions() { return new FormatOptions(); }

        public static DiskFileDestinationOptions CreateDiskFileDestinationOptions()
        {
            return new DiskFileDestinationOptions();
        }
    }
}
