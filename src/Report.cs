/*
 * Wraps one Crystal Reports ReportDocument so a caller can load an rpt file, give it database
 * logons, XML data, layout settings and parameter values, and then preview, print or export it.
 * Load opens the file and may set its connections right away. The preview, print, page-count and
 * export paths each call initialize, which runs once and takes one of two routes: a per-connection
 * route (ApplyMultiDBDataSource) or a single-logon route (UpdateReportSource, ApplyDataSource,
 * SetReportConnection). Connections and tables are classed by getDataSourceType, and AllTables
 * covers the main report and its subreports. PLD line data goes through PrintPort into a temporary
 * XML file, and native function pointers become delegates that fire back to the caller.
 */
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportAppServer.Controllers;
using CrystalDecisions.ReportAppServer.ReportDefModel;
using CrystalDecisions.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;
using ExportOptions = CrystalDecisions.Shared.ExportOptions;
using PaperSize = System.Drawing.Printing.PaperSize;
using PaperSource = System.Drawing.Printing.PaperSource;
using Section = CrystalDecisions.ReportAppServer.ReportDefModel.Section;

namespace B1CRBridge
{
	/// <summary>
	/// Holds one report document and every setting aimed at it. Most Set* methods only store
	/// values, and initialize reads them once, on the first preview, print, page count or export.
	/// Settings stored after that first call are therefore never applied to the document by
	/// initialize.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class Report
	{
		internal const string STR_DOT = ".";
		/// <summary>
		/// Used by applyMasterLayout to rebuild a table location as company database, this infix,
		/// then the table name, for example CompanyDB.dbo.TABLE1.
		/// </summary>
		internal const string STR_DBO = ".dbo.";
		/// <summary>
		/// Attribute key holding the connection type text that getDataSourceType and
		/// UpdateReportSource test with Contains or equality.
		/// </summary>
		internal const string STR_DATA_SOURCE_DB_TYPE = "QE_DatabaseType";
		/// <summary>
		/// Attribute key holding the database DLL name; it is consulted only when the type text
		/// under STR_DATA_SOURCE_DB_TYPE is blank.
		/// </summary>
		internal const string STR_DATA_SOURCE_DB_DLL = "Database DLL";
		/// <summary>
		/// Logon property key for the XML file path set by applyXMLDatasource; the trailing space
		/// is part of the key as written.
		/// </summary>
		internal const string STR_DATA_SOURCE_XML_FILE_PATH = "File Path ";

		/// <summary>
		/// The two driver names are compared exactly, case-sensitively, against the text inside
		/// DRIVER={...} by IsIMCEDriverTypeConnectionString; the 32-bit name is also written into
		/// generated connection strings and into m_dbDriver.
		/// </summary>
		internal const string STR_HDB_ODBC_VER32 = "HDBODBC32";
		internal const string STR_HDB_ODBC_VER64 = "HDBODBC";
		/// <summary>
		/// Key of the full connection string, both in a connection's LogonProperties and in the
		/// nested QE_LogonProperties collection read by IsIMCEDriverTypeConnection.
		/// </summary>
		internal const string STR_HDB_CONNECT_STR = "Connection String";
		/// <summary>
		/// Only XML table locations beginning with this prefix are candidates in
		/// GetFirstB1_CR_XMLDataSourceName.
		/// </summary>
		internal const string B1_CR_XML_DATA_SOURCE_NAME_PREFIX = "B1_CR_";
		/// <summary>
		/// These four pieces drive the parsing in GetConnectionInfo: the string is split on the
		/// separator and each piece keeps the text after its first assign symbol.
		/// </summary>
		internal const string STR_HDB_CONNECTION_SERVERNODE = "SERVERNODE";
		internal const string STR_HDB_CONNECTION_DATABASE = "DATABASE";
		internal const string STR_HDB_CONNECTION_SPLIT_SYMBOL = ";";
		internal const string STR_HDB_CONNECTION_ASSGIN_SYMBOL = "=";

		/// <summary>
		/// IsMultiSchema counts in-use parameters whose upper-cased name contains this suffix
		/// upper-cased, so the match ignores case.
		/// </summary>
		internal const string STR_HDB_MULTICOMPANY_PARAM_SUFFIX = "@MultiCompany";

		/// <summary>
		/// Default logon set by SetLoginInfo; it is used for any connection that has no entry in
		/// m_dbLogonInfos. When trusted, the user and password are blank.
		/// </summary>
		private string m_dbServerName = string.Empty;
		private string m_dbUserName = string.Empty;
		private string m_dbPassword = string.Empty;
		private string m_companyDBName = string.Empty;

		/// <summary>
		/// Set to null by Close, after which almost every member that touches the document cannot
		/// run.
		/// </summary>
		private ReportDocument m_rptDocument;
		/// <summary>
		/// Only read by GeneratePDFInPrinting, which takes up to eight characters of its base name
		/// for the archive file name.
		/// </summary>
		private String m_rptFileName = String.Empty;
		private PrintSettings m_printerSettings;
		private FormatSettings m_formatSettings;
		private DocumentLayout m_documentLayoutSettings;
		private SpecialLayout m_specialLayoutSettings;
		private string m_xmlFilePath;
		/// <summary>
		/// Picks the Provider logon property and the Driver part of BuildConnectionString.
		/// applyDatabaseDatasource overwrites it with STR_HDB_ODBC_VER32 whenever it meets a
		/// connection of that driver kind, and every later call then sees the new value.
		/// </summary>
		private string m_dbDriver;
		private bool m_useTrusted;
		/// <summary>
		/// Credentials set by SetIMCELoginInfo and used for every connection whose driver text
		/// matches the constants above, in place of the default logon.
		/// </summary>
		private string m_dbIMCEServer;
		private string m_dbIMCEUser;
		private string m_dbIMCEPwd;
		private string m_dbIMCEDatabase;
		/// <summary>
		/// Per-connection logons keyed by a zero-based ordinal over supported connections, main
		/// report first and then subreports in order. The numbering is the same in
		/// GetConnectionInfo and ApplyMultiDBDataSource. The first registration for a key wins.
		/// </summary>
		private Dictionary<long, DBLogonInfo> m_dbLogonInfos;
		/// <summary>
		/// Schema per subreport name; the key "[Default_Main_Report]" serves parameters not linked
		/// to any registered subreport.
		/// </summary>
		private Dictionary<string, string> m_subReportSchemaInfos;
		private CrystalReportForm m_viewer;
		/// <summary>
		/// Windows language identifier passed to the viewer form; 1033 is the default until
		/// SetViewerLanguage runs.
		/// </summary>
		private int m_viewerLanguage = 1033;
		private ViewerStyle m_viewerStyle;
		/// <summary>
		/// Set only at the end of a successful initialize, so a failed run is retried in full on
		/// the next call.
		/// </summary>
		private bool m_bInited = false;
		private string m_tempReportNameForDebug;

		/// <summary>
		/// Null when no report is loaded or when PrintPort found no items; IsContainPldDataSource
		/// reports exactly this.
		/// </summary>
		PLD.VirtualPrinter.PrintPort m_pldReport = null;
		/// <summary>
		/// Created by Load and closed by Close. It supplies the PLD XML path that PldEnd writes and
		/// that the data source methods give to PLD tables.
		/// </summary>
		TempFileManager m_tempFiles;


		/// <summary>
		/// One registered connection logon, filled from SetDBConnection arguments and stored in
		/// m_dbLogonInfos.
		/// </summary>
		private class DBLogonInfo
		{
			public string m_dbServerName;
			public string m_dbUserName;
			public string m_dbPassword;
			public string m_companyDBName;
			public bool m_useTrusted;
		}

		/// <summary>
		/// Classification produced by getDataSourceType; only oleDB, odbc and b1DB count as
		/// database connections for IsSupportedDBDataBase, and xml is what ADO.NET connections map
		/// to.
		/// </summary>
		private enum DataSourceType
		{
			xml = 0,
			b1DB = 1,
			odbc = 2,
			oleDB = 3,
			others = 4
		}

		/// <summary>
		/// Signature used to call native function pointers; every call made here passes the stored
		/// user data first and IntPtr.Zero second.
		/// </summary>
		private delegate void NativeCallBack(IntPtr userData1, IntPtr userData2);
		private NativeCallBack callBackProc;
		private NativeCallBack callBackProcForPreview;
		private NativeCallBack callBackProcForLoad;
		private IntPtr callBackUserData;
		private IntPtr callBackUserDataForPreview;
		private IntPtr callBackUserDataForLoad;
		/// <summary>
		/// Last LinkButtonInfo given to FireLinkButtonEvent; GetLinkButtonInfo casts and returns
		/// it, so it is null until the first event.
		/// </summary>
		private object callBackInfo;

		/// <summary>
		/// Starts with an empty, unloaded document and empty logon and schema tables. The IMCE
		/// fields start as empty strings, so string.Format and SetConnection get text even if
		/// SetIMCELoginInfo is never called.
		/// </summary>
		public Report()
		{
			Logger.LogInfo("constructor Report()");
			m_rptDocument = new ReportDocument();
			m_dbLogonInfos = new Dictionary<long, DBLogonInfo>();
			m_subReportSchemaInfos = new Dictionary<string, string>();

			m_dbIMCEServer = "";
			m_dbIMCEUser = "";
			m_dbIMCEPwd = "";
			m_dbIMCEDatabase = "";
		}

		/// <summary>
		/// Launch the time out event. 
		/// </summary>
		public void CallTimeOutEvent()
		{
			// Only clears the viewer's busy cursor; it does nothing when no preview window exists.
			if (m_viewer != null)
			{
				m_viewer.SetBusyCursor(false);
			}
		}

		/// <summary>
		/// Close Opened Report
		/// </summary>
		public void Close()
		{
			// Shuts down the viewer, then the document, then the temporary files, nulling each one
			// so a second Close does nothing. The instance is not usable for further report calls
			// afterwards.
			Logger.LogInfo("Report:Close()");
			if (m_viewer != null)
			{
				m_viewer.Close();
				m_viewer = null;
			}
			if (m_rptDocument != null)
			{
				m_rptDocument.Close();
				m_rptDocument = null;
			}

			if(m_tempFiles != null)
			{
				m_tempFiles.Close();
				m_tempFiles = null;
			}
		}

		/// <summary>
		/// Load an existing report document (rpt file) 
		/// </summary>
		/// <param name="fileName">Document (rpt file) to be Loded.</param>
		/// <remarks>
		/// * Load the rpt document specified.
		/// * Initialize the viewer for rendering the document.
		/// </remarks>
		public void Load(string fileName)
		{
			// Loads the file, refreshes saved data, applies the default logon when the report is
			// simple enough, and scans for PLD items. Any failure leaves as the single code "@5".
			Logger.LogPerf("Start Report:Load()");

			Logger.LogInfo("Report:Load({0})", fileName);
			// Created before the document loads, so a later ApplyDataSource or PldEnd on this
			// instance has a temp file manager to ask for the PLD XML path.
			m_tempFiles = new TempFileManager();

			try
			{
				Logger.LogPerf("Start ReportDocument:Load()");

				m_rptDocument.Load(fileName);
				m_rptFileName = fileName;
				// A report saved with data is refreshed so it is not shown from the snapshot
				// stored in the file.
				if (m_rptDocument.HasSavedData)
				{
					m_rptDocument.Refresh();
				}
				Logger.LogPerf("End ReportDocument:Load()");

				// The default logon is applied here only when no per-index logons are registered
				// and the main report has at most one connection. Otherwise connections wait for
				// initialize. SetLoginInfo and SetIMCELoginInfo must come before Load for this
				// early pass to use real credentials.
				if (m_dbLogonInfos.Count <= 0 && m_rptDocument.DataSourceConnections.Count <= 1)
				{
					SetReportConnection();
				}

				Logger.LogPerf("Start PldLoadReport()");
				// Must run on the loaded document; it may leave m_pldReport null, which turns off
				// the PLD members.
				PldLoadReport(m_rptDocument);
				Logger.LogPerf("End PldLoadReport()");
			}
			catch (Exception e)
			{
				// The original exception is only logged; callers see a plain Exception carrying
				// "@5".
				Logger.LogException("Load Report Error", e);
				throw new Exception("@5");
			}
			// Verify the load process
			if (!m_rptDocument.IsLoaded)
			{
				Logger.LogError("Failed to load document");
				throw new Exception("@5");
			}

			Logger.LogPerf("End Report:Load()");
		}

		/// <summary>
		/// Built on first access from the TEMP environment variable, a backslash and a new GUID,
		/// then cached, so every later read returns the same path.
		/// </summary>
		internal string TempReportNameForDebug
		{
			get
			{
				if (m_tempReportNameForDebug == null)
				{
					m_tempReportNameForDebug = Environment.GetEnvironmentVariable("TEMP") + "\\" + Guid.NewGuid().ToString();
				}
				return m_tempReportNameForDebug;
			}
		}

		/// <summary>
		/// Get Report Title
		/// </summary>
		/// <returns>String with report title</returns>
		public string GetReportTitle()
		{
			Logger.LogInfo("Report:GetReportTitle()");
			return m_rptDocument.SummaryInfo.ReportTitle;
		}

		/// <summary>
		/// Set Report Title in current report.
		/// Note: Since CR SDK doesn't support save the report title, if you want to save the report title, you should call SaveAs method after set report title. 
		/// </summary>
		public void SetReportTitle(string rptFileName, string reportName)
		{
			// The title is written and then saved at once with the one-argument SaveAs, unlike
			// SaveAs below, which passes HasSavedData.
			Logger.LogInfo("Report:SetReportTitle({0},{1})", rptFileName, reportName);
			m_rptDocument.SummaryInfo.ReportTitle = reportName;
			m_rptDocument.SaveAs(rptFileName);
		}

		/// <summary>
		/// Send Report to Printer
		/// </summary>
		public void SendToPrinter(PrinterSettings tempPrinterSettings)
		{
			// Prints with the given settings after deciding whether the report must be repaginated
			// for the printer's page. Invalid settings and formatting failures give "@6"; any
			// other failure is logged and gives "@7".
			Logger.LogInfo("Report:SendToPrinter()");
			if (!tempPrinterSettings.IsValid)
			{
				throw new Exception("@6");
			}

			try
			{
				// True only when the report page is tied to the printer paper and the orientation
				// or paper kind differs, as decided in IsReformatReportNeeded.
				bool reformatReport = IsReformatReportNeeded(tempPrinterSettings.DefaultPageSettings);
				if (reformatReport)
				{
					// The report margins (twips) become hundredths of an inch with integer truncation
					// before they are given to the printer page settings; for example 1440 gives 100.
					// Margins are only overwritten when the report has to be reformatted for a different page.
					tempPrinterSettings.DefaultPageSettings.Margins.Left = (int)(m_rptDocument.PrintOptions.PageMargins.leftMargin * 100 / 1440);
					tempPrinterSettings.DefaultPageSettings.Margins.Top = (int)(m_rptDocument.PrintOptions.PageMargins.topMargin * 100 / 1440);
					tempPrinterSettings.DefaultPageSettings.Margins.Right = (int)(m_rptDocument.PrintOptions.PageMargins.rightMargin * 100 / 1440);
					tempPrinterSettings.DefaultPageSettings.Margins.Bottom = (int)(m_rptDocument.PrintOptions.PageMargins.bottomMargin * 100 / 1440);
				}
				// The reformat flag goes to PrintToPrinter, so an unchanged page keeps the
				// report's own layout.
				m_rptDocument.PrintToPrinter(tempPrinterSettings, tempPrinterSettings.DefaultPageSettings, reformatReport);
			}
			catch (FormattingException)
			{
				throw new Exception("@6");
			}
			catch (Exception e)
			{
				Logger.LogException(null, e);
				throw new Exception("@7");
			}
		}

		/// <summary>
		/// Copies raw values from the caller into a PrinterSettings object that SendToPrinter can
		/// use. PrintRange is always SomePages, so fromPage and toPage always limit the output.
		/// </summary>
		public void SetPrinterInfo(PrinterSettings tempPrinterSettings, int fromPage, int toPage, short copies, string printerName, bool landscape, bool collate, int duplex, bool color, int paperSize, int paperWidth, int paperHeight, int printerResolutionX, int printerResolutionY, int paperSource, string paperName)
		{
			tempPrinterSettings.Copies = copies;
			tempPrinterSettings.PrinterName = printerName;

			tempPrinterSettings.FromPage = fromPage;
			tempPrinterSettings.ToPage = toPage;
			tempPrinterSettings.PrintRange = PrintRange.SomePages;
			tempPrinterSettings.Collate = collate;

			// Values outside the Duplex enum fall back to Simplex; for example 0 is not a Duplex
			// member and becomes Simplex.
			if (Enum.IsDefined(typeof(Duplex), duplex))
			{
				tempPrinterSettings.Duplex = (Duplex)Enum.ToObject(typeof(Duplex), duplex);
			}
			else
			{
				tempPrinterSettings.Duplex = Duplex.Simplex;
			}

			tempPrinterSettings.DefaultPageSettings.Landscape = landscape;
			tempPrinterSettings.DefaultPageSettings.Color = color;

			// The paper is changed only when the requested kind differs from the current one and
			// is positive, so 0 or a negative value keeps the printer default.
			if (tempPrinterSettings.DefaultPageSettings.PaperSize.RawKind != paperSize)
			{
				if (paperSize > 0)
				{
					// The printer's list is searched by paper name, not by kind. The first entry
					// whose name equals paperName exactly is used.
					int size = tempPrinterSettings.PaperSizes.Count;
					int pos = -1;

					for (int i = 0; i < size; i++)
					{
						if (paperName == tempPrinterSettings.PaperSizes[i].PaperName)
						{
							pos = i;
							break;
						}
					}
					if (pos != -1)
					{
						tempPrinterSettings.DefaultPageSettings.PaperSize = tempPrinterSettings.PaperSizes[pos];
					}
					else
					{
						// When no listed paper has that name, a new PaperSize carries the
						// requested kind and name. Width and height are copied only if either is
						// nonzero, in the hundredths of an inch that PaperSize uses.
						PaperSize ps = new PaperSize();
						ps.RawKind = paperSize;
						ps.PaperName = paperName;
						if (paperHeight != 0 || paperWidth != 0)
						{
							ps.Width = paperWidth;
							ps.Height = paperHeight;
						}
						tempPrinterSettings.DefaultPageSettings.PaperSize = ps;
					}
				}
			}

			{
				// A positive X means a custom resolution of X by Y. Otherwise X is read as a
				// PrinterResolutionKind value: -4 gives High, 0 gives Custom, and an undefined
				// value such as -9 gives Low.
				PrinterResolution pr = new PrinterResolution();
				if (printerResolutionX > 0)
				{
					pr.Kind = PrinterResolutionKind.Custom;
					pr.X = printerResolutionX;
					pr.Y = printerResolutionY;
				}
				else if (Enum.IsDefined(typeof(PrinterResolutionKind), printerResolutionX))
				{
					pr.Kind = (PrinterResolutionKind)Enum.ToObject(typeof(PrinterResolutionKind), printerResolutionX);
				}
				else
				{
					pr.Kind = PrinterResolutionKind.Low;
				}

				// The resolution is assigned only when its kind differs from the current one, so a
				// custom resolution with new X and Y but the same Custom kind is not applied.
				if (pr.Kind != tempPrinterSettings.DefaultPageSettings.PrinterResolution.Kind)
				{
					tempPrinterSettings.DefaultPageSettings.PrinterResolution = pr;
				}
			}

			{
				// A paper source is applied only for a positive raw kind; 0 or less keeps the
				// printer's current tray.
				PaperSource ps = new PaperSource();
				ps.RawKind = paperSource;
				if (ps.RawKind > 0)
				{
					tempPrinterSettings.DefaultPageSettings.PaperSource = ps;
				}
			}
		}

		/// <summary>
		/// Set Printer Information
		/// </summary>
		/// <param name="val">Printer Settings Data</param>
		public void SetPrinterSettings(PrintSettings val)
		{
			Logger.LogInfo("Report:SetPrinterSettings()");
			m_printerSettings = val;
		}

		/// <summary>
		/// Set Formatting Information
		/// </summary>
		/// <param name="val">Format Settings Data</param>
		public void SetFormatSettings(FormatSettings val)
		{
			Logger.LogInfo("Report:SetFormatSettings()");
			m_formatSettings = val;
		}

		/// <summary>
		/// Set Database User and Password 
		/// </summary>
		/// <param name="DBServerName">Database Server Name</param>
		/// <param name="CompanyDBName">Company Database Name</param>
		/// <param name="DBUserName">Database UserName</param>
		/// <param name="DBPassword">Database Password</param>
		/// <param name="DBDriver">Database Driver Name</param>
		/// <param name="UseTrusted">Use Trusted Connection</param>
		public void SetLoginInfo(string DBServerName, string CompanyDBName, string DBUserName, string DBPassword, string DBDriver, bool UseTrusted)
		{
			Logger.LogInfo("Report:SetLoginInfo()");
			m_dbServerName = DBServerName;
			// With a trusted connection the user and password are blanked, so later SetConnection
			// and BuildConnectionString calls take their trusted branch without stored
			// credentials.
			if (UseTrusted)
			{
				m_dbUserName = "";
				m_dbPassword = "";
			}
			else
			{
				m_dbUserName = DBUserName;
				m_dbPassword = DBPassword;
			}
			m_companyDBName = CompanyDBName;
			m_useTrusted = UseTrusted;
			// The driver name stored here later chooses Provider and Server Type in
			// applyDatabaseDatasource and SetReportConnection, and the Driver part of
			// BuildConnectionString.
			m_dbDriver = DBDriver;
		}

		public void SetIMCELoginInfo(string strServerName, string strDatabase, string strDBUser, string strDBPassword, bool bUserTrusted)
		{
			Logger.LogInfo("Report:SetIMCEInfo()");
			// These four values are used for every connection detected as IMCE, in
			// SetReportConnection, initialize and applyDatabaseDatasource.
			m_dbIMCEServer = strServerName;
			m_dbIMCEDatabase = strDatabase;
			m_dbIMCEUser = strDBUser;
			m_dbIMCEPwd = strDBPassword;
		}

		public void SetSpecialLayoutParams(string parameters)
		{
			// The parameters are parsed by SpecialLayout now but applied only in initialize.
			m_specialLayoutSettings = new SpecialLayout(parameters);
		}

		/// <summary>
		/// Set Document Layout Parameters
		/// </summary>
		/// <param name="docKey">Document Entity Key</param>
		/// <param name="docType">Document Type(see BoObjectTypes)</param>
		/// <param name="userCode">Current User Code</param>
		/// <param name="isDraft">Is Draft</param>
		public void SetDocumentLayoutParams(string docKey, string docType, string userCode, bool isDraft)
		{
			Logger.LogInfo("Report:SetDocumentLayoutParams()");
			// A docType that does not parse as an integer becomes 0 without error; for example
			// "abc" gives 0.
			int docTypeInt = 0;
			try
			{
				docTypeInt = int.Parse(docType);
			}
			catch (Exception) { }

			// A draft always uses the draft report type, whatever docType held.
			if (isDraft)
			{
				docTypeInt = (int)LayoutDataInfoType.reportTypeDraft;
			}

			// Having layout settings turns on the layout steps in initialize and the archive
			// export in GeneratePDFInPrinting; SetFolio and SetExtParam need this object to exist.
			m_documentLayoutSettings = new DocumentLayout(docKey, docTypeInt, userCode, isDraft);
		}

		/// <summary>
		/// Set DocumentLayout folio
		/// </summary>
		/// <param name="folioPref">Folio Prefix</param>
		/// <param name="folioNum">Folio Number</param>
		public void SetFolio(string folioPref, int folioNum)
		{
			Logger.LogInfo("Report:SetFolio()");
			// Requires SetDocumentLayoutParams first, because it calls straight into
			// m_documentLayoutSettings.
			m_documentLayoutSettings.SetFolio(folioPref, folioNum);
		}

		public void SetExtParam(string extParam)
		{
			// Also requires SetDocumentLayoutParams first; the extra parameter is stored on the
			// same layout object.
			m_documentLayoutSettings.SetExtParam(extParam);
		}

		/// <summary>
		/// Set XML datasource file path only, not apply to Report
		/// </summary>
		/// <param name="xmlFilePath">Dataset File path</param>
		public void SetXMLFilePathOnly(string xmlFilePath)
		{
			Logger.LogInfo("Report:SetXMLFilePath()");
			// Stores the path without reading or rewriting the file, unlike SetXMLFilePath; the
			// file is used as it is when the data source is applied.
			m_xmlFilePath = xmlFilePath;
		}

		/// <summary>
		/// Set XML datasource file path
		/// </summary>
		/// <param name="xmlFilePath">Dataset File path</param>
		/// <remarks>
		/// * Tune XML formating
		/// * Set Data source
		/// </remarks>
		public void SetXMLFilePath(string xmlFilePath)
		{
			Logger.LogInfo("Report:SetXMLFilePath()");
			m_xmlFilePath = xmlFilePath;

			// The whole file is read into memory before the writer opens the same path. Opening
			// the writer first would truncate the input before it is read.
			XPathDocument xpath = new XPathDocument(m_xmlFilePath);
			XslCompiledTransform transformer = new XslCompiledTransform();
			// This embedded resource is loaded as the stylesheet for XslCompiledTransform.
			Stream stream = Assembly.GetAssembly(GetType()).GetManifestResourceStream("B1CRBridge.ScreenForm.FormDataSource.xsd");
			XmlReader reader = XmlReader.Create(stream);
			transformer.Load(reader);
			// The writer overwrites the source file in place; with a null encoding XmlTextWriter
			// writes UTF-8.
			XmlTextWriter textWriter = new XmlTextWriter(m_xmlFilePath, null);
			transformer.Transform(xpath, null, textWriter);
			textWriter.Close();
			reader.Close();
			stream.Close();
		}

		/// <summary>
		/// Set Viewer Language to double-byte Language
		/// </summary>
		/// <param name="viewerLanguage">Viewer Language</param>
		public void SetViewerLanguage(int viewerLanguage)
		{
			Logger.LogInfo("Report:SetViewerLanguage()");
			m_viewerLanguage = viewerLanguage;
		}

		/// <summary>
		/// Set viewer display style
		/// </summary>
		/// <param name="styleCode">viewer display style code</param>
		public void SetViewerStyle(int styleCode)
		{
			Logger.LogInfo("Report:SetViewerStyle()");
			m_viewerStyle = (ViewerStyle)styleCode;
		}

		/// <summary>
		/// Is contaion XML data source?
		/// </summary>
		/// <returns>returns true if containing XML data source</returns>
		public bool IsContainXMLDataSource()
		{
			Logger.LogInfo("Report:IsContainXMLDataSource()");
			// Looks at every table of the main report and of each subreport; only connections
			// whose type text contains "ADO.NET" count as XML.
			foreach (var pair in AllTables)
			{
				Table table = pair.Value;
				if (getDataSourceType(table) == DataSourceType.xml)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Get the first B1_CR_*.xml data source name.
		/// </summary>
		/// <returns>first found data source name</returns>
		public string GetFirstB1_CR_XMLDataSourceName()
		{
			Logger.LogInfo("Report:GetFirstB1_CR_XMLDataSourceName()");
			string ret = "";
			foreach (var pair in AllTables)
			{
				Table table = pair.Value;
				if (getDataSourceType(table) == DataSourceType.xml)
				{
					// For XML tables the Location holds the data source name that is tested for
					// the prefix.
					String dataSourceName = table.Location;
					if (dataSourceName.StartsWith(B1_CR_XML_DATA_SOURCE_NAME_PREFIX))
					{
						// Keeps the smallest name by string.Compare rather than the first one
						// found. For example, between B1_CR_2 and B1_CR_10 it returns B1_CR_10,
						// since '1' sorts before '2'. It returns "" when no name has the prefix.
						if ("" == ret || string.Compare(dataSourceName, ret) < 0)
						{
							ret = dataSourceName;
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Apply data source to all tables
		/// </summary>
		public void ApplyDataSource(int loadTime)
		{
			// Binds every table of the main report and its subreports to its data. XML tables get
			// a file path, and database tables get the default logon. loadTime is an RptLoadTime
			// value.
			Logger.LogInfo("Report:ApplyDataSource({0})", loadTime);
			foreach (var pair in AllTables)
			{
				Table table = pair.Value;
				// Edits go to a clone of the table's logon, which takes effect only through
				// ApplyLogOnInfo.
				TableLogOnInfo dbLogonInfo = (TableLogOnInfo) table.LogOnInfo.Clone() ;
				DataSourceType sourceType = getDataSourceType(table);
				if (sourceType == DataSourceType.xml)
				{
					// At crSetDataTime XML tables are left as they are; their file path is applied
					// only at other load times.
					if (loadTime != (int)RptLoadTime.crSetDataTime) 
					{

						String xmlFile = null;
						// Tables recognised as PLD tables read the temporary PLD XML written by
						// PldEnd; all other XML tables read m_xmlFilePath.
						if (PLD.MetaData.DataSource.IsPLDTable(table.Name))
						{
							xmlFile = m_tempFiles.GetPldXmlFile();
						}
						else
						{
							xmlFile = m_xmlFilePath;
						}

						applyXMLDatasource(dbLogonInfo, xmlFile);
						table.ApplyLogOnInfo(dbLogonInfo);
					}
				}
				else if (IsSupportedDBDataBase(sourceType))
				{
					// m_companyDBName starts as an empty string, so "@13" comes only from a null
					// database name passed to SetLoginInfo.
					if (m_companyDBName == null)
					{
						throw new Exception("@13");
					}
					// Without a logonInfo argument the default logon from SetLoginInfo is written
					// into the clone.
					applyDatabaseDatasource(dbLogonInfo, sourceType, (RptLoadTime)loadTime);
					// Only IMCE reports apply the edited clone to the table. For other reports the
					// connection-level SetReportConnection, which initialize calls next, sets the
					// logon.
					if (IsIMCEDataBasedRpt())
					{
						table.ApplyLogOnInfo(dbLogonInfo);
					}
				}
			}
		}

		/// <summary>
		/// Save Report to File
		/// </summary>
		/// <param name="fileName">file path</param>
		public void SaveAs(string fileName)
		{
			Logger.LogInfo("Report:SaveAs()");
			// Keeps data in the saved file only if the document already had saved data.
			m_rptDocument.SaveAs(fileName, m_rptDocument.HasSavedData);
		}

		/// <summary>
		/// Get the major version of CrystalEngine(Assembly version)
		/// </summary>
		/// <returns>one number indicate the major version of CrystalEngine</returns>
		public int GetCrystalEngineMajorVersion()
		{
			Logger.LogInfo("Report:GetCrystalEngineMajorVersion()");
			// Reads the major version of the assembly that defines ReportDocument, not the version
			// stored in the rpt file.
			return (Assembly.GetAssembly(typeof(ReportDocument))).GetName().Version.Major;
		}

		/// <summary>
		/// Get major version of report
		/// </summary>
		/// <returns>one number indicate the major version of report</returns>
		public int GetRptFormatMajorVersion()
		{
			Logger.LogInfo("Report:GetRptFormatMajorVersion()");
			return m_rptDocument.ReportClientDocument.MajorVersion;
		}

		/// <summary>
		/// Get minor version of report
		/// </summary>
		/// <returns>one number indicate the minor version of report</returns>
		public int GetRptFormatMinorVersion()
		{
			Logger.LogInfo("Report:GetRptFormatMinorVersion()");
			return m_rptDocument.ReportClientDocument.MinorVersion;
		}

		/// <summary>
		/// Get the count of tables
		/// </summary>
		/// <returns>the count of tables</returns>
		public int GetTableMDCount()
		{
			Logger.LogInfo("Report:GetTableMDCount()");
			// Counts tables of the main report only; subreport tables are not included.
			return m_rptDocument.Database.Tables.Count;
		}

		/// <summary>
		/// Get the table by index, 0 based
		/// </summary>
		/// <param name="index">index of a table, 0 based</param>
		/// <returns>Table instance</returns>
		public TableMD GetTableMDByIndex(int index)
		{
			Logger.LogInfo("Report:GetTableMDByIndex()");
			// Any index outside 0 to count-1 gives "@4"; for example, with 3 tables, index 3
			// fails.
			if (index < 0 || index >= m_rptDocument.Database.Tables.Count)
			{
				throw new Exception("@4");
			}

			Table rptTable = m_rptDocument.Database.Tables[index];
			TableMD aTable = new TableMD(rptTable);

			return aTable;
		}

		/// <summary>
		/// Get the count of result fields
		/// </summary>
		/// <returns>the count of result fields</returns>
		public int GetResultFieldMDCount()
		{
			Logger.LogInfo("Report:GetResultFieldMDCount()");
			// Reads the result fields through the ReportClientDocument data definition of the main
			// report.
			return m_rptDocument.ReportClientDocument.DataDefinition.ResultFields.Count;
		}

		/// <summary>
		/// Get the result field by index, 0 based
		/// </summary>
		/// <param name="index">index of the result field, 0 based</param>
		/// <returns>the ResultField instance</returns>
		public ResultFieldMD GetResultFieldMDByIndex(int index)
		{
			Logger.LogInfo("Report:GetResultFieldMDByIndex()");
			if (index < 0 || index >= m_rptDocument.ReportClientDocument.DataDefinition.ResultFields.Count)
			{
				throw new Exception("@4");
			}

			CrystalDecisions.ReportAppServer.DataDefModel.ISCRField rfield = (CrystalDecisions.ReportAppServer.DataDefModel.ISCRField)m_rptDocument.ReportClientDocument.DataDefinition.ResultFields[index];
			ResultFieldMD aField = new ResultFieldMD(rfield);

			return aField;
		}

		/// <summary>
		/// Create Background Watermark Object in Report
		/// </summary>
		/// <param name="picFilePath">Picture File Path</param>
		/// <remarks>
		/// * Add a new underlay section "B1_Background_PIC_PH" in the Page Header of report document.
		/// * If the Report Header is visible, add a new underlay section "B1_Background_PIC_RH" in it.
		/// * Add the picture given, centered on the page, in these new sections.
		/// </remarks>
		public void InsertBackgroundPicture(string picFilePath)
		{
			// Adds an underlay section with the picture to the page header and, when the report
			// header is shown, another to the report header. Each picture is centred on the page
			// content area.
			Logger.LogInfo("Report:InsertBackgroundPicture()");

			//Get Page Content Size
			int pageWidth = m_rptDocument.PrintOptions.PageContentWidth;
			// Page content width and height come from the report's PrintOptions and are used both
			// for the section width and for centring.
			int pageHeight = m_rptDocument.PrintOptions.PageContentHeight;

			//Get Report Document
			CrystalDecisions.ReportAppServer.ClientDoc.ISCDReportClientDocument clientDoc = m_rptDocument.ReportClientDocument;

			// An underlay section prints beneath the sections that follow it, so the picture lies
			// behind the page content.
			Section bkPagSection = new Section();
			bkPagSection.Name = "B1_Background_PIC_PH";
			bkPagSection.Kind = CrAreaSectionKindEnum.crAreaSectionKindPageHeader;
			bkPagSection.Width = pageWidth;
			bkPagSection.Format.EnableUnderlaySection = true;

			ISCRArea rHeader = ((ISCRReportDefController2)clientDoc.ReportDefController).ReportDefinition.ReportHeaderArea;
			ISCRArea pHeader = ((ISCRReportDefController2)clientDoc.ReportDefController).ReportDefinition.PageHeaderArea;
			// Runs only when the report header is neither suppressed nor hidden for drill-down.
			// The same test later decides whether the report header gets its own picture section.
			if (!rHeader.Format.EnableHideForDrillDown && !rHeader.Format.EnableSuppress)
			{
				String firstPageFormula = "PageNumber = 1";
				/// If for the report header, this H condition is true, Print on first page behaves as false.
				bkPagSection.Format.ConditionFormulas.get_Formula(CrSectionAreaFormatConditionFormulaTypeEnum.crSectionAreaConditionFormulaTypeEnableHideForDrillDown).Text = firstPageFormula;
			}

			((ISCRReportSectionController)((ISCRReportDefController2)clientDoc.ReportDefController).ReportSectionController).Add(bkPagSection, pHeader, 0);


			((ISCRReportObjectController)((ISCRReportDefController2)clientDoc.ReportDefController).ReportObjectController).ImportPicture(picFilePath, bkPagSection, 0, 0);
			// The section is new, so the imported picture is its first object, and its clone
			// carries the new position for Modify.
			ISCRReportObject copyFromPageH = ((ISCRReportObject)bkPagSection.ReportObjects[0]);
			ISCRReportObject copyToPageH = copyFromPageH.Clone(true);
			// Centring example: content width 11000 and picture width 3000 give Left (11000 -
			// 3000) / 2 = 4000, with integer division.
			copyToPageH.Left = (pageWidth - copyToPageH.Width) / 2;
			copyToPageH.Top = (pageHeight - copyToPageH.Height) / 2;
			((ISCRReportObjectController)((ISCRReportDefController2)clientDoc.ReportDefController).ReportObjectController).Modify(copyFromPageH, copyToPageH);

			// The report header gets a second underlay section with its own copy of the picture,
			// placed by the same centring rule.
			if (!rHeader.Format.EnableHideForDrillDown && !rHeader.Format.EnableSuppress)
			{
				Section bkRptSection = new Section();
				bkRptSection.Name = "B1_Background_PIC_RH";
				bkRptSection.Kind = CrAreaSectionKindEnum.crAreaSectionKindReportHeader;
				bkRptSection.Format.EnableUnderlaySection = true;
				bkRptSection.Width = pageWidth;
				((ISCRReportSectionController)((ISCRReportDefController2)clientDoc.ReportDefController).ReportSectionController).Add(bkRptSection, rHeader, 0);
				((ISCRReportObjectController)((ISCRReportDefController2)clientDoc.ReportDefController).ReportObjectController).ImportPicture(picFilePath, bkRptSection, 0, 0);
				copyFromPageH = ((ISCRReportObject)bkRptSection.ReportObjects[0]);
				copyToPageH = copyFromPageH.Clone(true);
				copyToPageH.Left = (pageWidth - copyToPageH.Width) / 2;
				copyToPageH.Top = (pageHeight - copyToPageH.Height) / 2;
				((ISCRReportObjectController)((ISCRReportDefController2)clientDoc.ReportDefController).ReportObjectController).Modify(copyFromPageH, copyToPageH);
			}
		}


		public void PrintCurrentTab()
		{
			// Prints the tab now shown in the preview window; it does nothing if PrintPreview has
			// not created a viewer.
			Logger.LogInfo("Report:PrintCurrentTab()");
			if (m_viewer != null)
				m_viewer.PrintReport();
		}

		public bool IsMainReportActive()
		{
			Logger.LogInfo("Report:IsMainReportActive()");
			bool isMainReportActive = true;
			if (m_viewer != null)
			{
				// Index 0 is taken as the main report; with no viewer the answer is always true.
				isMainReportActive = (m_viewer.GetViewIndex() == 0);
			}
			return isMainReportActive;
		}

		public long GetTotalPages()
		{
			Logger.LogInfo("Report:GetTotalPages()");
			// initialize runs first, so the count reflects the applied connections, layout and
			// parameters.
			initialize();
			int totalPages = 0;

			// With an open viewer, link buttons are removed from the document before counting; the
			// hidden-form branch does not remove them.
			if (m_viewer != null)
			{
				RemoveLinkButton();
				totalPages = m_viewer.GetTotalPages();
			}
			else
			{
				// Without a preview, a hidden viewer form is built with the same language and
				// style, used only to count pages, and then disposed.
				CrystalReportForm reportForm = new CrystalReportForm();
				reportForm.Visible = false;
				reportForm.report = this;
				reportForm.SetReportSource(m_rptDocument);
				reportForm.SetLanguage(m_viewerLanguage);
				reportForm.SetStyle(m_viewerStyle);
				totalPages = reportForm.GetTotalPages();
				reportForm.Dispose();
			}

			return totalPages;
		}

		/// <summary>
		/// 生成PDF,搜索文档的专用方法
		/// </summary>
		/// <param name="archiveFolder">PDF生成路径，指定到目录即可</param>
		public void GeneratePDFInPrinting(string archiveFolder)
		{
			Logger.LogInfo("Report:GeneratePDFInPrinting()");

			// A null or empty folder gives "@15" before anything is created.
			if (String.IsNullOrEmpty(archiveFolder))
			{
				throw new Exception("@15");
			}

			// The "Archived Documents" subfolder is created when missing; failure to create it
			// gives "@17".
			string archivePath = Path.Combine(archiveFolder, "Archived Documents");
			try
			{
				if (!Directory.Exists(archivePath))
				{
					Directory.CreateDirectory(archivePath);
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("Create Archive Folder Error", ex);
				throw new Exception("@17");
			}

			// Without layout settings no PDF is written, but the archive folder has already been
			// created by this point.
			if (!isLayout())
			{
				return;
			}

			// Only the first eight characters of the rpt base name are used; for example
			// SalesOrderLayout.rpt becomes SalesOrd.
			string reportName = Path.GetFileNameWithoutExtension(m_rptFileName);
			if (reportName.Length > 8)
			{
				reportName = reportName.Substring(0, 8);
			}
			// The name is document type, document key, a timestamp, the shortened report name and
			// the user code, joined by underscores.
			string fileName = String.Format("{0}_{1}_{2}_{3}_{4}.pdf", m_documentLayoutSettings.DocType, m_documentLayoutSettings.DocKey, DateTime.Now.ToString("yyyyMMdd_hhmmss"), reportName, m_documentLayoutSettings.UserCode);

			try
			{
				// Every character that is invalid in a file name is deleted, not replaced; for
				// example a key of 12/3 becomes 123.
				char[] invalid = Path.GetInvalidFileNameChars();
				foreach (char ch in invalid) {
					fileName = fileName.Replace(ch.ToString(), "");
				}

				String destinationPath = Path.Combine(archivePath, fileName).Trim();
				// Export failures are logged and surface as "@16".
				ExportToPDF(destinationPath);	// create the pdf
			}
			catch (Exception ex) {
				Logger.LogException("Archive File Error", ex);
				throw new Exception("@16");
			}
		}

		/// <summary>
		/// Print to the default printer in silence. 
		/// </summary>
		public void Print()
		{
			Logger.LogInfo("Report:Print()");
			initialize();

			// get the default printer setting
			PrinterSettings settings = new PrinterSettings();
			// A new PrinterSettings starts from the system default printer, and the report's print
			// options are copied onto it before SendToPrinter.
			m_rptDocument.PrintOptions.CopyTo(settings, settings.DefaultPageSettings);
			SendToPrinter(settings);
		}

		public IntPtr PrintPreview()
		{
			Logger.LogPerf("Start Report:PrintPreview()");
			Logger.LogInfo("Report:PrintPreview()");
			initialize();

			// Each call builds a new viewer form over the initialized document and returns its
			// window handle. ShowViewer needs this call first.
			m_viewer = new CrystalReportForm();
			m_viewer.report = this;

			m_viewer.SetReportSource(m_rptDocument);
			m_viewer.SetLanguage(m_viewerLanguage);
			m_viewer.SetStyle(m_viewerStyle);

			Logger.LogPerf("End Report:PrintPreview()");
			return m_viewer.Handle;
		}

		public void ShowViewer()
		{
			Logger.LogPerf("Start Report:ShowViewer()");
			Logger.LogInfo("Report:ShowViewer()");
			// Needs a prior PrintPreview; m_viewer is null until then.
			m_viewer.Show();
			Logger.LogPerf("End Report:ShowViewer()");
		}

		public CrystalReportForm GetViewerWindow()
		{
			return m_viewer;
		}

		/// <summary>
		/// Get paper size name from paper code list
		/// </summary>
		/// <param name="paparSize">Size Code, from ListDB</param>
		/// <returns>Paper Size Name</returns>
		public string GetNameFromPaperSize(int paparSize)
		{
			Logger.LogInfo("Report:GetPaperSizeName()");
			// Casts the raw number to PaperKind and returns the member name; for example 9 gives
			// "A4", and an undefined number such as 999 gives "999".
			PaperKind nPaper = (PaperKind)paparSize;
			string strPaperSizeName = nPaper.ToString();

			return strPaperSizeName;
		}

		/// <summary>
		/// Convert Paper Name to Size
		/// </summary>
		/// <param name="paperName">Name to convert</param>
		/// <returns>Size ID</returns>
		public int GetPaperSizeFromName(string paperName)
		{
			Logger.LogInfo("Report:GetPaperSizeName()");
			PaperKind paperKind;
			try
			{
				// Enum.Parse is case-sensitive and also accepts numeric text, so "A3" and "8" both
				// give 8.
				paperKind = (PaperKind)Enum.Parse(typeof(PaperKind), paperName);
			}
			catch (Exception)
			{
				// Any name that cannot be parsed falls back to A4, whose value is 9.
				paperKind = PaperKind.A4;
			}

			return System.Convert.ToInt32(paperKind);
		}

		/// <summary>
		/// Get Printer Setting of Current Report
		/// </summary>
		/// <returns>PrintSettings</returns>
		public PrintSettings GetReportPrinterSettings()
		{
			Logger.LogInfo("Report:GetPrinterSettings()");
			// Returns null after Close. Otherwise it reports only paper size, content width and
			// height, and landscape.
			if (m_rptDocument == null)
			{
				return null;
			}

			PrintSettings printSettings = new PrintSettings();

			printSettings.setPaperSize((int)m_rptDocument.PrintOptions.PaperSize, m_rptDocument.PrintOptions.PageContentWidth, m_rptDocument.PrintOptions.PageContentHeight);
			printSettings.setLandscape((m_rptDocument.PrintOptions.PaperOrientation == CrystalDecisions.Shared.PaperOrientation.Landscape));

			return printSettings;
		}

		/// <summary>
		/// Export Report to PDF
		/// </summary>
		/// <param name="destinationPath">PDF file path</param>
		public void ExportToPDF(string destinationPath)
		{
			Logger.LogInfo("Report:ExportToPDF()");

			// Every export runs initialize first, so connections, layouts and parameters are
			// applied before the document renders to disk.
			initialize();
			// The helper fixes a disk file destination; each export then sets only the format
			// options and format type.
			ExportOptions exportOptions = CreateExportFormatOptions(destinationPath);

			exportOptions.ExportFormatOptions = ExportOptions.CreatePdfFormatOptions();
			exportOptions.ExportFormatType = ExportFormatType.PortableDocFormat;
			m_rptDocument.Export(exportOptions);
		}

		/// <summary>
		/// Export Report to DOC, based on RTF
		/// </summary>
		/// <param name="destinationPath">DOC file path</param>
		public void ExportToDOC(string destinationPath)
		{
			Logger.LogInfo("Report:ExportToDOC()");

			initialize();
			ExportOptions exportOptions = CreateExportFormatOptions(destinationPath);
			// The Word export uses the shared PDF, RTF and Word format options object.
			exportOptions.ExportFormatOptions = ExportOptions.CreatePdfRtfWordFormatOptions();
			exportOptions.ExportFormatType = ExportFormatType.WordForWindows;
			m_rptDocument.Export(exportOptions);
		}

		/// <summary>
		/// Export Report to XLS
		/// </summary>
		/// <param name="destinationPath">XLS file path</param>
		public void ExportToXLS(string destinationPath)
		{
			Logger.LogInfo("Report:ExportToXLS()");

			initialize();
			ExportOptions exportOptions = CreateExportFormatOptions(destinationPath);
			exportOptions.ExportFormatOptions = ExportOptions.CreateExcelFormatOptions();
			exportOptions.ExportFormatType = ExportFormatType.Excel;
			m_rptDocument.Export(exportOptions);
		}

		/// <summary>
		/// Export Report to XML
		/// </summary>
		/// <param name="destinationPath">XML file path</param>
		public void ExportToXML(string destinationPath)
		{
			Logger.LogInfo("Report:ExportToXML()");

			initialize();
			ExportOptions exportOptions = CreateExportFormatOptions(destinationPath);
			exportOptions.ExportFormatOptions = ExportOptions.CreateXmlExportFormatOptions();
			exportOptions.ExportFormatType = ExportFormatType.Xml;
			m_rptDocument.Export(exportOptions);
		}

		/// <summary>
		/// Export Report to TXT
		/// </summary>
		/// <param name="destinationPath">TXT file path</param>
		public void ExportToTXT(string destinationPath)
		{
			Logger.LogInfo("Report:ExportToTXT()");

			initialize();
			ExportOptions exportOptions = CreateExportFormatOptions(destinationPath);
			exportOptions.ExportFormatOptions = ExportOptions.CreateTextFormatOptions();
			// Text export uses the tab-separated format type.
			exportOptions.ExportFormatType = ExportFormatType.TabSeperatedText;
			m_rptDocument.Export(exportOptions);
		}
		/// <summary>
		/// Remove Button infomation in current Report.
		/// Note: Button is always placed in a emty field, and it is hypelinked by "$b1$".
		/// This button is used for link to other object such as BPs or Items.
		/// </summary>
		public void RemoveLinkButton()
		{
			Logger.LogInfo("Report:RemoveLinkButton()");
			CrystalDecisions.ReportAppServer.ClientDoc.ISCDReportClientDocument clientDoc = m_rptDocument.ReportClientDocument;
			CrystalDecisions.ReportAppServer.Controllers.ReportObjectController ctrlObj = ((CrystalDecisions.ReportAppServer.Controllers.ISCRReportDefController2)clientDoc.ReportDefController).ReportObjectController;
			// Only picture objects are checked; other object kinds keep their hyperlinks.
			foreach (CrystalDecisions.ReportAppServer.ReportDefModel.ReportObject p in ((CrystalDecisions.ReportAppServer.Controllers.ISCRReportObjectController)ctrlObj).GetReportObjectsByKind(CrReportObjectKindEnum.crReportObjectKindPicture))
			{
				string hyperlink = ((CrystalDecisions.ReportAppServer.ReportDefModel.ISCRObjectFormat)p.Format).HyperlinkText;
				// A picture is removed when its hyperlink text contains "$b1$" anywhere; a null
				// hyperlink is skipped.
				if (hyperlink != null && hyperlink.IndexOf("$b1$") > -1)
				{
					((CrystalDecisions.ReportAppServer.Controllers.ISCRReportObjectController)((CrystalDecisions.ReportAppServer.Controllers.ISCRReportDefController2)clientDoc.ReportDefController).ReportObjectController).Remove(p);
				}
			}
		}

		/// <summary>
		/// Get parameter by index, 0 based
		/// </summary>
		/// <param name="paramIndex">index of Parameters, 0 based</param>
		/// <returns>Parameter instance</returns>
		public Parameter GetParameterByIndex(int paramIndex)
		{
			Logger.LogInfo("Report:GetParameterByIndex()");
			// Uses the same range check and "@4" code as the other index-based parameter members.
			if (paramIndex < 0 || paramIndex >= m_rptDocument.DataDefinition.ParameterFields.Count)
			{
				throw new Exception("@4");
			}

			ParameterFieldDefinition paramDef = m_rptDocument.DataDefinition.ParameterFields[paramIndex];
			Parameter aParameter = new Parameter(paramDef);

			return aParameter;
		}

		/// <summary>
		/// Get parameter by name.
		/// </summary>
		/// <param name="paramName">name of parameter</param>
		/// <returns>Parameter instance</returns>
		public Parameter GetParameterByName(string paramName)
		{
			Logger.LogInfo("Report:GetParameterByName()");
			// Looks the parameter up by name in the main report's data definition.
			ParameterFieldDefinition paramDef = m_rptDocument.DataDefinition.ParameterFields[paramName];
			Parameter aParameter = new Parameter(paramDef);

			return aParameter;
		}

		/// <summary>
		/// Get the count of parameters
		/// </summary>
		/// <returns>the count of parameters</returns>
		public int GetParameterCount()
		{
			Logger.LogInfo("Report:GetParameterCount()");
			return m_rptDocument.ParameterFields.Count;
		}

		/// <summary>
		/// Set the value of parameter by name
		/// </summary>
		/// <param name="parameterName">name of parameter</param>
		/// <param name="value">value to set</param>
		public void SetParameterValue(string parameterName, object value)
		{
			Logger.LogInfo("Report:SetParameterValue()");
			// Builds a single value and applies it, replacing the parameter's current values.
			ParameterValues pvs = new ParameterValues();
			pvs.AddValue(value);
			m_rptDocument.DataDefinition.ParameterFields[parameterName].ApplyCurrentValues(pvs);
		}

		/// <summary>
		/// Set a discrete value for the parameter by index
		/// </summary>
		/// <param name="index">index of parameter, 0 based</param>
		/// <param name="value">value to set</param>
		public void SetDiscreteParameterValue(int index, object value)
		{
			Logger.LogInfo("Report:SetDiscreteParameterValue()");
			if (index < 0 || index >= m_rptDocument.DataDefinition.ParameterFields.Count)
			{
				throw new Exception("@4");
			}

			// A range-only parameter cannot take a discrete value and gives "@9".
			if (m_rptDocument.DataDefinition.ParameterFields[index].DiscreteOrRangeKind == DiscreteOrRangeKind.RangeValue)
			{
				throw new Exception("@9");
			}

			ParameterValues pvs = new ParameterValues();
			// for optional prompt, and no value input
			if (m_rptDocument.DataDefinition.ParameterFields[index].IsOptionalPrompt)
			{
				// For an optional prompt, null or a value whose text is empty is applied as "no
				// value" instead of as a discrete value.
				if (value == null || string.IsNullOrEmpty(value.ToString()))
				{
					pvs.IsNoValue = true;
					m_rptDocument.DataDefinition.ParameterFields[index].ApplyCurrentValues(pvs);
					return;
				}
			}

			// A non-optional parameter receives the value as given, even when it is empty text.
			ParameterDiscreteValue pdv = new ParameterDiscreteValue();
			pdv.Value = value;
			pvs.Add(pdv);
			m_rptDocument.DataDefinition.ParameterFields[index].ApplyCurrentValues(pvs);
		}

		/// <summary>
		/// Set a range for the parameter
		/// </summary>
		/// <param name="index">index of parameter, 0 based</param>
		/// <param name="valueFrom">range start value</param>
		/// <param name="valueTo">range end value</param>
		/// <param name="noFrom">if the start value is given</param>
		/// <param name="noTo">if the end value is given</param>
		public void SetRangeParameterValue(int index, object valueFrom, object valueTo, bool noFrom, bool noTo)
		{
			Logger.LogInfo("Report:SetRangeParameterValue()");
			if (index < 0 || index >= m_rptDocument.DataDefinition.ParameterFields.Count)
			{
				throw new Exception("@4");
			}

			// A discrete-only parameter cannot take a range and gives "@9".
			if (m_rptDocument.DataDefinition.ParameterFields[index].DiscreteOrRangeKind == DiscreteOrRangeKind.DiscreteValue)
			{
				throw new Exception("@9");
			}

			// A range open at both ends is refused with "@10" before the optional-prompt check.
			if (noFrom && noTo)
			{
				throw new Exception("@10");
			}

			ParameterValues pvs = new ParameterValues();
			// for optional prompt, and no value input
			if (m_rptDocument.DataDefinition.ParameterFields[index].IsOptionalPrompt)
			{
				// For an optional prompt, no value is applied only when both ends are null or
				// empty; one empty end still builds a range.
				if ((valueFrom == null || string.IsNullOrEmpty(valueFrom.ToString())) && (valueTo == null || string.IsNullOrEmpty(valueTo.ToString())))
				{
					pvs.IsNoValue = true;
					m_rptDocument.DataDefinition.ParameterFields[index].ApplyCurrentValues(pvs);
					return;
				}
			}

			ParameterRangeValue prv = new ParameterRangeValue();
			// An open end sets its bound type to NoBound and leaves that value unset. For example,
			// noFrom true with valueTo 100 gives a range with no lower bound, up to 100.
			if (noFrom)
			{
				prv.LowerBoundType = RangeBoundType.NoBound;
			}
			else
			{
				prv.StartValue = valueFrom;
			}
			if (noTo)
			{
				prv.UpperBoundType = RangeBoundType.NoBound;
			}
			else
			{
				prv.EndValue = valueTo;
			}
			pvs.Add(prv);
			m_rptDocument.DataDefinition.ParameterFields[index].ApplyCurrentValues(pvs);
		}


		/// <summary>
		/// Add the discrete value to the buffer of the parameter identified by the index
		/// </summary>
		/// <param name="index">index of parameter, 0 based</param>
		/// <param name="value">value to add</param>
		public void AddDiscreteParameterValueToBuffer(int index, object value)
		{
			// Adds a value to the parameter's CurrentValues without applying it;
			// ApplyParamaterValuesInBuffer applies the collected values later.
			Logger.LogInfo("Report:AddDiscreteParameterValueToBuffer()");

			if (index < 0 || index >= m_rptDocument.DataDefinition.ParameterFields.Count)
			{
				throw new Exception("@4");
			}

			if (m_rptDocument.DataDefinition.ParameterFields[index].DiscreteOrRangeKind == DiscreteOrRangeKind.RangeValue)
			{
				throw new Exception("@9");
			}

			// Buffering needs a multi-value parameter; a single-value parameter gives "@11".
			if (!m_rptDocument.DataDefinition.ParameterFields[index].EnableAllowMultipleValue)
			{
				throw new Exception("@11");
			}

			// for optional prompt, and no value input
			if (m_rptDocument.DataDefinition.ParameterFields[index].IsOptionalPrompt)
			{
				if (value == null || string.IsNullOrEmpty(value.ToString()))
				{
					// An empty value on an optional prompt marks the buffer as "no value" and adds
					// nothing.
					m_rptDocument.DataDefinition.ParameterFields[index].CurrentValues.IsNoValue = true;
					return;
				}
			}

			ParameterDiscreteValue pdv = new ParameterDiscreteValue();
			pdv.Value = value;

			m_rptDocument.DataDefinition.ParameterFields[index].CurrentValues.Add(pdv);
		}

		/// <summary>
		/// Add the range value to the buffer of the parameter identified by the index
		/// </summary>
		/// <param name="index"></param>
		/// <param name="valueFrom">The start value</param>
		/// <param name="valueTo">The end value</param>
		/// <param name="noFrom">is no start value
		/// </param>
		/// <param name="noTo">is no end value
		/// </param>
		public void AddRangeParameterValueToBuffer(int index, object valueFrom, object valueTo, bool noFrom, bool noTo)
		{
			// Range counterpart of AddDiscreteParameterValueToBuffer, with the same checks and the
			// same "no value" rule when both ends are empty.
			Logger.LogInfo("Report:AddRangeParameterValueToBuffer()");

			if (index < 0 || index >= m_rptDocument.DataDefinition.ParameterFields.Count)
			{
				throw new Exception("@4");
			}

			if (m_rptDocument.DataDefinition.ParameterFields[index].DiscreteOrRangeKind == DiscreteOrRangeKind.DiscreteValue)
			{
				throw new Exception("@9");
			}

			if (!m_rptDocument.DataDefinition.ParameterFields[index].EnableAllowMultipleValue)
			{
				throw new Exception("@11");
			}

			// for optional prompt, and no value input
			if (m_rptDocument.DataDefinition.ParameterFields[index].IsOptionalPrompt)
			{
				if ((valueFrom == null || string.IsNullOrEmpty(valueFrom.ToString())) && (valueTo == null || string.IsNullOrEmpty(valueTo.ToString())))
				{
					m_rptDocument.DataDefinition.ParameterFields[index].CurrentValues.IsNoValue = true;
					return;
				}
			}

			ParameterRangeValue prv = new ParameterRangeValue();
			if (noFrom)
			{
				prv.LowerBoundType = RangeBoundType.NoBound;
			}
			else
			{
				prv.StartValue = valueFrom;
			}
			if (noTo)
			{
				prv.UpperBoundType = RangeBoundType.NoBound;
			}
			else
			{
				prv.EndValue = valueTo;
			}

			m_rptDocument.DataDefinition.ParameterFields[index].CurrentValues.Add(prv);
		}

		/// <summary>
		/// Remove the parameters in the buffer of the parameter identified by the index
		/// </summary>
		/// <param name="index">index of parameter, 0 based</param>
		public void ClearParamaterValuesInBuffer(int index)
		{
			Logger.LogInfo("Report:ClearParamaterValuesInBuffer()");

			if (index < 0 || index >= m_rptDocument.DataDefinition.ParameterFields.Count)
			{
				throw new Exception("@4");
			}

			// Empties the buffer so later Add calls start fresh.
			m_rptDocument.DataDefinition.ParameterFields[index].CurrentValues.Clear();
		}

		/// <summary>
		/// Set discrete or range parameter value 
		/// </summary>
		/// <param name="index"> index of parameter, 0 based </param>
		public void ApplyParamaterValuesInBuffer(int index)
		{
			Logger.LogInfo("Report:ApplyParamaterValuesInBuffer()");

			if (index < 0 || index >= m_rptDocument.DataDefinition.ParameterFields.Count)
			{
				throw new Exception("@4");
			}

			// Re-applies the parameter's own CurrentValues, making the values collected by the
			// buffer methods take effect.
			m_rptDocument.DataDefinition.ParameterFields[index].ApplyCurrentValues(m_rptDocument.DataDefinition.ParameterFields[index].CurrentValues);

		}

		/// <summary>
		/// Is the parameter linked
		/// </summary>
		/// <param name="index"> index of parameter, 0 based </param>
		public bool IsParameterLinked(int index)
		{
			Logger.LogInfo("Report:IsParameterLinked()");
			if (index < 0 || index >= m_rptDocument.DataDefinition.ParameterFields.Count)
			{
				throw new Exception("@4");
			}

			// A linked parameter receives its value from a main report field through a subreport
			// link; SetParametersInBatch skips such parameters.
			bool isLinked = m_rptDocument.DataDefinition.ParameterFields[index].IsLinked();
			return isLinked;
		}

		public long GetSubReportCount()
		{
			return m_rptDocument.Subreports.Count;
		}

		public string GetSubReportName(long subIndex)
		{
			// The index is cast to int and passed to Subreports as it is, with no range check.
			return m_rptDocument.Subreports[(int)subIndex].Name;
		}

		/// <summary>
		/// Get the count of supported database connection
		/// </summary>
		/// <returns>the count of SAP b1 supported database connection</returns>
		public long GetMultiConnectionCount2()
		{
			// -1 selects the main report in GetMultiConnectionCount.
			return GetMultiConnectionCount(-1);
		}

		/// <summary>
		/// Counts only oleDB, ODBC and b1DB connections of one report: -1 for the main report,
		/// otherwise that subreport index. XML and unknown connections are not counted.
		/// </summary>
		public long GetMultiConnectionCount(long subIndex)
		{
			Logger.LogInfo("Report:GetMultiConnectionCount()");
			long cnt = 0;

			ReportDocument rpt = null;
			if (subIndex == -1)
			{
				rpt = m_rptDocument;
			}
			else
			{
				rpt = m_rptDocument.Subreports[(int)subIndex];
			}

			foreach (IConnectionInfo connInfo in rpt.DataSourceConnections)
			{
				DataSourceType sourceType = getDataSourceType(connInfo);
				if (IsSupportedDBDataBase(sourceType))
				{
					cnt++;
				}
			}

			return cnt;
		}

		public void GetConnectionInfo(long connIndex, ref string serverName, ref string database, ref string userName)
		{
			Logger.LogInfo("Report:GetConnectionInfo()");

			// connIndex is zero-based over supported connections, counting the main report first
			// and then each subreport in order, the same numbering that m_dbLogonInfos uses.
			long supportedCount = 0;
			IConnectionInfo connInfo = null;
			foreach (IConnectionInfo ci in m_rptDocument.DataSourceConnections)
			{
				DataSourceType sourceType = getDataSourceType(ci);
				if (IsSupportedDBDataBase(sourceType))
				{
					supportedCount++;
				}

				// Compared with connIndex + 1 because the counter has already been incremented for
				// the current connection; for example connIndex 0 matches the first supported
				// connection.
				if (supportedCount == connIndex + 1)
				{
					connInfo = ci;
					break;
				}
			}

			// Subreports are searched only when the main report has fewer supported connections
			// than needed, and the count continues from there.
			if (connInfo == null)
			{
				foreach (ReportDocument rpt in m_rptDocument.Subreports)
				{
					foreach (IConnectionInfo ci in rpt.DataSourceConnections)
					{
						DataSourceType sourceType = getDataSourceType(ci);
						if (IsSupportedDBDataBase(sourceType))
						{
							supportedCount++;
							if (supportedCount == connIndex + 1)
							{
								connInfo = ci;
								break;
							}
						}
					}
				}
			}

			if (connInfo != null)
			{
				// For IMCE reports the server and database come from the stored connection string,
				// not from the connection's own properties.
				if (IsIMCEDataBasedRpt())
				{
					string sLogonProperties = string.Empty;
					if (connInfo.LogonProperties.ContainsKey(STR_HDB_CONNECT_STR))
					{
						sLogonProperties = connInfo.LogonProperties.Lookup(STR_HDB_CONNECT_STR).ToString();
					}
					// An empty or absent connection string leaves serverName and database as the
					// caller passed them.
					int nVal = sLogonProperties.Length;
					if (nVal > 0)
					{
						String[] split = new String[] { STR_HDB_CONNECTION_SPLIT_SYMBOL }; //以分号分割串
						int nPosition = -1;
						// For example "DRIVER={X};UID=u;SERVERNODE=h:1;DATABASE=D" yields
						// serverName "h:1" and database "D". A piece containing DATABASE is tested
						// before SERVERNODE.
						String[] strTemp = sLogonProperties.Split(split, StringSplitOptions.RemoveEmptyEntries);
						foreach (String s in strTemp)
						{
							if (s.Contains(STR_HDB_CONNECTION_DATABASE))
							{
								nPosition = s.IndexOf(STR_HDB_CONNECTION_ASSGIN_SYMBOL);
								database = s.Substring(nPosition + 1).Trim();
							}
							else if (s.Contains(STR_HDB_CONNECTION_SERVERNODE))
							{
								nPosition = s.IndexOf(STR_HDB_CONNECTION_ASSGIN_SYMBOL);
								serverName = s.Substring(nPosition + 1).Trim();
							}
						}
					}
					// With no matching connection the ref arguments are not touched, so the
					// wrappers below return their initial empty strings.
					userName = connInfo.UserID;
				}
				else
				{
					serverName = connInfo.ServerName;
					database = connInfo.DatabaseName;
					userName = connInfo.UserID;
				}
			}
		}

		public string GetConnInfoServerName(long connIndex)
		{
			Logger.LogInfo("Report:GetConnInfoServerName()");

			string serverName = string.Empty;
			string database = string.Empty;
			string userName = string.Empty;
			GetConnectionInfo(connIndex, ref serverName, ref database, ref userName);

			return serverName;
		}

		public string GetConnInfoDBName(long connIndex)
		{
			Logger.LogInfo("Report:GetConnInfoDBName()");

			string serverName = string.Empty;
			string database = string.Empty;
			string userName = string.Empty;
			GetConnectionInfo(connIndex, ref serverName, ref database, ref userName);

			return database;
		}

		public string GetConnInfoUserName(long connIndex)
		{
			Logger.LogInfo("Report:GetConnInfoUserName()");

			string serverName = string.Empty;
			string database = string.Empty;
			string userName = string.Empty;
			GetConnectionInfo(connIndex, ref serverName, ref database, ref userName);

			return userName;
		}

		public bool HasAnotherDBServer()
		{
			// Compares server names only; databases on the same server do not count as another
			// server.
			return IsMultiConnection(false);
		}

		public bool HasAnotherDBConnection()
		{
			// IMCE reports count as multi-connection when they use multiple schemas. Other reports
			// count when the server or the database differs between supported connections.
			if (IsIMCEDataBasedRpt())
			{
				return IsMultiSchema();
			}
			return IsMultiConnection(true);
		}

		public void SetDBConnection2(long connIndex, string serverName, string database, string userName, string password)
		{
			Logger.LogInfo("Report:SetDBConnection2()");

			// Same as SetDBConnection with a non-trusted logon.
			SetDBConnection(connIndex, serverName, database, userName, password, false);
		}

		public void SetDBConnection(long connIndex, string serverName, string database, string userName, string password, bool useTrust)
		{
			Logger.LogInfo("Report:SetDBConnection()");
			// Only the first registration for an index is kept; later calls with the same index
			// change nothing. Any registration makes initialize take the per-connection route.
			if (!m_dbLogonInfos.ContainsKey(connIndex))
			{
				DBLogonInfo info = new DBLogonInfo();
				info.m_dbServerName = serverName;
				info.m_companyDBName = database;
				info.m_dbUserName = userName;
				info.m_dbPassword = password;
				info.m_useTrusted = useTrust;
				m_dbLogonInfos.Add(connIndex, info);
			}
		}

		/// <summary>
		/// If it is a multiSchema report on HANA platform.
		/// </summary>
		/// <returns></returns>
		private bool IsMultiSchema()
		{
			Logger.LogInfo("Report::IsMultiSchema()");
			bool b_isMultiSchema = false;
			int cnt = 0;
			foreach (ParameterFieldDefinition pfd in m_rptDocument.DataDefinition.ParameterFields)
			{
				// A parameter counts only when its usage flags include InUse and its name contains
				// the multi-company suffix.
				if (((int)pfd.ParameterFieldUsage2 & (int)ParameterFieldUsage2.InUse) > 0 && pfd.Name.ToUpper().Contains(STR_HDB_MULTICOMPANY_PARAM_SUFFIX.ToUpper()))
				{
					cnt++;
					// Two such parameters are enough; one alone gives false.
					if (cnt == 2)
					{
						b_isMultiSchema = true;
						break;
					}
				}
			}
			return b_isMultiSchema;
		}

		public void AddSubreportSchemaRelation(string subName, string dbSchema)
		{
			// The first schema registered for a subreport name is kept; later duplicates are
			// ignored.
			if (!m_subReportSchemaInfos.ContainsKey(subName))
			{
				m_subReportSchemaInfos.Add(subName, dbSchema);
			}
		}

		private bool IsMultiConnection(bool includeDB)
		{
			Logger.LogInfo("Report:IsMultiConnection()");
			string prevServer = string.Empty;
			string prevDB = string.Empty;

			foreach (IConnectionInfo connInfo in m_rptDocument.DataSourceConnections)
			{
				DataSourceType sourceType = getDataSourceType(connInfo);
				if (IsSupportedDBDataBase(sourceType))
				{
					// The first supported main connection with a non-empty server name becomes the
					// reference; every later one is compared with it.
					if (prevServer == string.Empty)
					{
						prevServer = connInfo.ServerName;
						prevDB = connInfo.DatabaseName;
					}
					else
					{
						if (prevServer != connInfo.ServerName)
						{
							return true;
						}
						else if (includeDB)
						{
							if (prevDB != connInfo.DatabaseName)
							{
								return true;
							}
						}
					}
				}
			}

			// Subreport connections are compared with the same reference. If the main report set
			// none, the reference is empty, and any supported subreport connection with a
			// non-empty server returns true.
			foreach (ReportDocument rpt in m_rptDocument.Subreports)
			{
				foreach (IConnectionInfo connInfo in rpt.DataSourceConnections)
				{
					DataSourceType sourceType = getDataSourceType(connInfo);
					if (IsSupportedDBDataBase(sourceType))
					{
						if (prevServer != connInfo.ServerName)
						{
							return true;
						}
						else if (includeDB)
						{
							if (prevDB != connInfo.DatabaseName)
							{
								return true;
							}
						}
					}
				}
			}

			return false;
		}

		private void SetConnectionInfo(IConnectionInfo connInfo, long supportedCount)
		{
			Logger.LogInfo("Report:SetConnectionInfo({0})", supportedCount);

			DBLogonInfo logonInfo = null;
			// Looks up the logon registered for this ordinal; with none, the default logon from
			// SetLoginInfo is used.
			if (m_dbLogonInfos.ContainsKey(supportedCount))
			{
				logonInfo = m_dbLogonInfos[supportedCount];
			}
			if (logonInfo == null)
			{
				// The trusted overload sets no user or password; otherwise the stored credentials
				// are passed.
				if (m_useTrusted)
				{
					connInfo.SetConnection(m_dbServerName, m_companyDBName, true);
				}
				else
				{
					connInfo.SetConnection(m_dbServerName, m_companyDBName, m_dbUserName, m_dbPassword);
				}
				Logger.LogInfo("SetConnection({4} - logonInfo==NULL), Server={0}, DB={1}, Trusted={2}, User={3}", m_dbServerName, m_companyDBName, m_useTrusted, m_dbUserName, supportedCount);
			}
			else
			{
				if (logonInfo.m_useTrusted)
				{
					connInfo.SetConnection(logonInfo.m_dbServerName, logonInfo.m_companyDBName, true);
				}
				else
				{
					connInfo.SetConnection(logonInfo.m_dbServerName, logonInfo.m_companyDBName, logonInfo.m_dbUserName, logonInfo.m_dbPassword);
				}
				Logger.LogInfo("SetConnection({4}), Server={0}, DB={1}, Trusted={2}, User={3}", logonInfo.m_dbServerName, logonInfo.m_companyDBName, logonInfo.m_useTrusted, logonInfo.m_dbUserName, supportedCount);
			}
		}

		/// <summary>
		/// Applies one connection's logon to every database table of rpt that belongs to that
		/// connection, using the logon registered for supportedCount or the default logon.
		/// </summary>
		private void SetConnectionInfo(IConnectionInfo connInfo, long supportedCount, ReportDocument rpt, int loadTime)
		{
			Logger.LogInfo("Report:SetConnectionInfo({0}, report={1}, loadTime={2})", supportedCount, rpt.Name, loadTime);

			DBLogonInfo logonInfo = null;
			if (m_dbLogonInfos.ContainsKey(supportedCount))
			{
				logonInfo = m_dbLogonInfos[supportedCount];
			}
			// Not only by using the IConnectionInfo object,  but also by server name 
			string serverName = connInfo.ServerName;
			// The table is matched by identity or by equal server and database names. The names
			// are taken before the loop, while the connection is still unchanged.
			string dbName = connInfo.DatabaseName;
			int tableIndex = -1;
			// tableIndex tracks the enumeration position so the edited logon is applied to the
			// same table through the collection indexer.
			foreach (Table table in rpt.Database.Tables)
			{
				tableIndex++;
				Logger.LogInfo("Table[{0}] of report {1}: '{2}'", tableIndex, rpt.Name, table.Name);
				DataSourceType sourceType = getDataSourceType(table);
				if (IsSupportedDBDataBase(sourceType))
				{
					var tableConnInfo = table.LogOnInfo.ConnectionInfo;
					if (ReferenceEquals(tableConnInfo, connInfo) || (tableConnInfo.ServerName == serverName && tableConnInfo.DatabaseName == dbName))
					{
						// The clone is edited by applyDatabaseDatasource and then applied; a null
						// logonInfo there means the defaults.
						TableLogOnInfo dbLogonInfo = (TableLogOnInfo)table.LogOnInfo.Clone();
						applyDatabaseDatasource(dbLogonInfo, sourceType, (RptLoadTime)loadTime, logonInfo);
						rpt.Database.Tables[tableIndex].ApplyLogOnInfo(dbLogonInfo);
					}
				}
			}
		}

		/// <summary>
		/// Per-connection route of initialize. Main report connections are numbered from 0 and
		/// given their registered logons, XML tables get file paths, and subreport database tables
		/// get the default logon. Subreport connections then continue the numbering with their
		/// registered logons.
		/// </summary>
		private void ApplyMultiDBDataSource(int loadTime)
		{
			Logger.LogInfo("Report:ApplyMultiDBDataSource()");

			/*
			 * If there are more than one database connection, we try to configure for each
			 * connection by the configured DB (server) logon infomation. In the case, we 
			 * only care about the matched connections. For other unmatched connections we
			 * needn't care about.
			 */
			long supportedCount = 0;
			// supportedCount advances only for supported connections, so ordinals line up with
			// GetConnectionInfo and with keys passed to SetDBConnection.
			foreach (IConnectionInfo connInfo in m_rptDocument.DataSourceConnections)
			{
				DataSourceType sourceType = getDataSourceType(connInfo);
				if (IsSupportedDBDataBase(sourceType))
				{
					SetConnectionInfo(connInfo, supportedCount, m_rptDocument, loadTime);
					supportedCount++;
				}
			}
			// Main report database tables are skipped in this pass, so the per-connection logons
			// set above stay in place.
			foreach (var pair in AllTables)
			{
				Table table = pair.Value;
				TableLogOnInfo dbLogonInfo = (TableLogOnInfo) table.LogOnInfo.Clone();
				DataSourceType sourceType = getDataSourceType(table);
				if (sourceType == DataSourceType.xml)
				{
					String xmlFile = null;
					if (PLD.MetaData.DataSource.IsPLDTable(table.Name))
					{
						xmlFile = m_tempFiles.GetPldXmlFile();
					}
					else
					{
						xmlFile = m_xmlFilePath;
					}

					if (loadTime != (int)RptLoadTime.crSetDataTime)
					{
						applyXMLDatasource(dbLogonInfo, xmlFile);
						table.ApplyLogOnInfo(dbLogonInfo);
					}
				}
				else if (pair.Key.IsSubreport && IsSupportedDBDataBase(sourceType))
				{
					// The default logon goes on subreport tables first; the subreport loop below
					// then overrides tables whose connection has a registered logon.
					applyDatabaseDatasource(dbLogonInfo, sourceType, (RptLoadTime)loadTime);
					table.ApplyLogOnInfo(dbLogonInfo);
				}
			}

			/*
			 * Also handle subreports
			 */
			for (int i = 0; i < m_rptDocument.Subreports.Count; i++)
			{
				// Numbering continues from the main report's count, so the first supported
				// subreport connection gets the next ordinal after the last main one.
				ReportDocument sub = m_rptDocument.Subreports[i];
				Logger.LogInfo("Now the subreport" + sub.Name);
				for (int j = 0; j < sub.DataSourceConnections.Count; j++)
				{
					IConnectionInfo connInfo = sub.DataSourceConnections[j];
					DataSourceType sourceType = getDataSourceType(connInfo);
					Logger.LogInfo("Now the connection = " + connInfo.ServerName + " - " + connInfo.DatabaseName);
					if (IsSupportedDBDataBase(sourceType))
					{
						SetConnectionInfo(connInfo, supportedCount, sub, loadTime);
						supportedCount++;
					}
				}
			}
		}

		/// <summary>
		/// Reads a serialized Params document and sets each main report parameter from the first
		/// entry with the same name. Null or empty input does nothing.
		/// </summary>
		public void SetParametersInBatch(string parameterXml)
		{
			try
			{
				if (string.IsNullOrEmpty(parameterXml))
				{
					return;
				}
				// XmlSerializer reports malformed input as InvalidOperationException; any such
				// exception in this method becomes "@14".
				XmlSerializer xs = new XmlSerializer(typeof(Params));
				using (StringReader sr = new StringReader(parameterXml))
				{
					Params ps = xs.Deserialize(sr) as Params;
					int paramCount = GetParameterCount();
					// Walks parameters by index, so each Param entry is matched by name against
					// parameter names in index order.
					for (int i = 0; i < paramCount; i++)
					{
						Parameter systemParam = GetParameterByIndex(i);

						// If link with database, cannot set
						if (m_rptDocument.DataDefinition.ParameterFields[i].IsLinked())
						{
							// Linked parameters get their values through subreport links and are
							// skipped.
							continue;
						}

						// Try to search values to insert to this subreport parameter
						bool insertValueFlag = false;

						foreach (Param p in ps.Param)
						{
							if (p.Name == systemParam.getName())
							{
								// Multi-value
								if (systemParam.getAllowMultipleValues())
								{
									// Multi-value parameters go through the buffer methods and are
									// then applied together. A range parameter reads the array in
									// start/end pairs, and an odd length gives "@11".
									object[] values = p.Value;
									if (systemParam.getDiscreteOrRangeKind() == (int)DiscreteOrRangeKind.RangeValue)
									{
										// A range parameter takes its values in pairs: start, then end.
										if (values.Length % 2 != 0)
										{
											throw new Exception("@11");
										}
										for (int k = 0; k < values.Length; k += 2)
										{
											// A null element makes that bound open; for example
											// values [1, null, 5, 9] give a range from 1 with no
											// upper bound and a range from 5 to 9.
											AddRangeParameterValueToBuffer(i, values[k], values[k + 1], (values[k] == null), (values[k + 1] == null));
										}
									}
									else
									{
										// Each discrete value is buffered separately; an empty or
										// null value on an optional prompt marks the buffer "no
										// value".
										Array.ForEach<object>(values, val => AddDiscreteParameterValueToBuffer(i, val));
									}
									ApplyParamaterValuesInBuffer(i);
									insertValueFlag = true;
								}
								// Discrete
								else if (systemParam.getDiscreteOrRangeKind() == (int)DiscreteOrRangeKind.DiscreteValue)
								{
									// A single-value discrete parameter needs exactly one value;
									// zero or several give "@11".
									if (p.Value.Length <= 0 || p.Value.Length > 1)
									{
										throw new Exception("@11");
									}
									SetDiscreteParameterValue(i, p.Value[0]);
									ApplyParamaterValuesInBuffer(i);
									insertValueFlag = true;
								}
								// Range
								else if (systemParam.getDiscreteOrRangeKind() == (int)DiscreteOrRangeKind.RangeValue)
								{
									// A single-value range parameter needs exactly two values,
									// start and end; a null end makes that side open, and two
									// nulls make SetRangeParameterValue throw "@10".
									if (p.Value.Length != 2)
									{
										throw new Exception("@11");
									}
									object valueFrom = p.Value[0];
									object valueTo = p.Value[1];
									SetRangeParameterValue(i, valueFrom, valueTo, (valueFrom == null), (valueTo == null));
									ApplyParamaterValuesInBuffer(i);
									insertValueFlag = true;
								}
								// Stops at the first matching entry that set a value; later
								// entries with the same name are not read.
								if (insertValueFlag)
								{
									break;
								}
							}
						}
					}
				}
			}
			catch (InvalidOperationException)
			{
				throw new Exception("@14");
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		private void UpdateReportSource(ReportDocument report)
		{
			// Rewrites b1DB-style connections of a report into ODBC connections built from the
			// default server and company database, then repeats for each subreport when called on
			// the main report.
			if (report.DataSourceConnections.Count == 0)
			{
				return;
			}
			for (int i = 0; i < report.DataSourceConnections.Count; i++)
			{
				DbConnectionAttributes attributes = report.DataSourceConnections[i].Attributes;
				// The type test here is stricter than getDataSourceType: a blank type with the
				// b1DB DLL, or a type exactly equal to that text, while getDataSourceType only
				// needs Contains.
				string type = attributes.Collection.Lookup(STR_DATA_SOURCE_DB_TYPE).ToString();
				if ((type.Trim().Length == 0 && attributes.Collection.Lookup(STR_DATA_SOURCE_DB_DLL).ToString().ToLower() == "crdb_b1.dll")  || type == "SAP Business One")
				{
					// All attributes and logon properties are cleared before the new values are
					// set, so nothing from the old connection stays.
					report.DataSourceConnections[i].Attributes.Collection.Clear();
					report.DataSourceConnections[i].Attributes.Collection.Set(STR_DATA_SOURCE_DB_DLL, "crdb_odbc.dll");
					report.DataSourceConnections[i].Attributes.Collection.Set(STR_DATA_SOURCE_DB_TYPE, "ODBC (RDO)");
					report.DataSourceConnections[i].Attributes.Collection.Set("QE_DatabaseName", m_companyDBName);
					report.DataSourceConnections[i].Attributes.Collection.Set("QE_ServerDescription", m_dbServerName);
					report.DataSourceConnections[i].LogonProperties.Clear();
					NameValuePairs2 np = new NameValuePairs2();
					np.Set(STR_HDB_CONNECT_STR, "Driver={SQL Server}");
					np.Set("Database", m_companyDBName);
					np.Set("Server", m_dbServerName);
					np.Set("UseDSNProperties", false);
					// After this the connection is classed as odbc, which is why initialize calls
					// this before ApplyDataSource.
					report.DataSourceConnections[i].SetLogonProperties(np);
				}

			}
			// Subreports do not recurse further; the main report call reaches each subreport once.
			if (!report.IsSubreport)
			{
				for (int i = 0; i < report.Subreports.Count; i++)
				{
					UpdateReportSource(report.Subreports[i]);
				}
			}
			return;
		}

		/// <summary>
		/// Configure the datasource connections, cross-servers are also considered.
		/// </summary>
		private void SetReportConnection()
		{
			// Puts the default logon on the main report's connections, or the IMCE logon where the
			// server text names that driver. For IMCE reports the same is done for matching
			// subreport connections.
			Logger.LogPerf("Start ReportDocument:SetConnection()");

			for (int i = 0; i < m_rptDocument.DataSourceConnections.Count; i++)
			{
				// The IMCE test reads the connection's ServerName as connection string text and
				// matches its DRIVER={...} part.
				if (IsIMCEDriverTypeConnectionString(m_rptDocument.DataSourceConnections[i].ServerName))
				{
					if (m_rptDocument.DataSourceConnections[i].IntegratedSecurity)
					{
						m_rptDocument.DataSourceConnections[i].IntegratedSecurity = false;
					}
					m_rptDocument.DataSourceConnections[i].SetConnection(m_dbIMCEServer, m_dbIMCEDatabase, m_dbIMCEUser, m_dbIMCEPwd);
				}
				else
				{
					DataSourceType sourceType = getDataSourceType(m_rptDocument.DataSourceConnections[i]);
					if (IsSupportedDBDataBase(sourceType))
					{
						// Integrated security is switched to match SetLoginInfo's choice before
						// SetConnection runs.
						if (m_rptDocument.DataSourceConnections[i].IntegratedSecurity != m_useTrusted)
						{
							m_rptDocument.DataSourceConnections[i].IntegratedSecurity = m_useTrusted;
						}
						// 1033 English
						m_rptDocument.DataSourceConnections[i].LogonProperties.Set("Locale Identifier", 1033);
						// Only the three driver names below set a Provider here; any other driver
						// leaves the connection's Provider as it was.
						switch (m_dbDriver)
						{
							case "SQL Native Client":
								{
									m_rptDocument.DataSourceConnections[i].LogonProperties.Set("Provider", "sqlncli");
								}
								break;
							case "SQL Server Native Client 10.0":
								{
									m_rptDocument.DataSourceConnections[i].LogonProperties.Set("Provider", "sqlncli10");
								}
								break;
							case "SQL Server Native Client 11.0":
								{
									m_rptDocument.DataSourceConnections[i].LogonProperties.Set("Provider", "sqlncli11");
								}
								break;
						}

						String serverName = m_dbServerName;
						// An ODBC connection defined by DSN or FILEDSN gets a full connection
						// string as its server name, built from the default logon and m_dbDriver.
						if(getDataSourceType(m_rptDocument.DataSourceConnections[i]) == DataSourceType.odbc)
						{ 
							if(m_rptDocument.DataSourceConnections[i].LogonProperties.ContainsKey("DSN") ||
							   m_rptDocument.DataSourceConnections[i].LogonProperties.ContainsKey("FILEDSN"))
							{
								serverName = BuildConnectionString(m_dbServerName, m_companyDBName, m_dbUserName, m_dbPassword, m_useTrusted);
							}
						}

						// The trusted overload passes no credentials, matching the blanks
						// SetLoginInfo stores for a trusted logon.
						if (m_useTrusted)
						{
							m_rptDocument.DataSourceConnections[i].SetConnection(serverName, m_companyDBName, true);
						}
						else
						{
							m_rptDocument.DataSourceConnections[i].SetConnection(serverName, m_companyDBName, m_dbUserName, m_dbPassword);
						}
					}
				}
			}

			/*在主报表中修改连接信息，如果其他报表连接信息和主报表不一致，需要在子报表中也切换连接信息*/
			if (IsIMCEDataBasedRpt())
			{
				// Subreport connections are changed only in IMCE reports, and only those whose
				// server text names the IMCE driver.
				for (int iSubIndex = 0; iSubIndex < m_rptDocument.Subreports.Count; iSubIndex++)
				{
					ReportDocument   t_Subreport = m_rptDocument.Subreports[iSubIndex];
					for (int i = 0; i < t_Subreport.DataSourceConnections.Count; i++)
					{
						if (IsIMCEDriverTypeConnectionString(t_Subreport.DataSourceConnections[i].ServerName))
						{
							t_Subreport.DataSourceConnections[i].IntegratedSecurity = false;
							t_Subreport.DataSourceConnections[i].SetConnection(m_dbIMCEServer, m_dbIMCEDatabase, m_dbIMCEUser, m_dbIMCEPwd);
						}
					}
				}
			}
			Logger.LogPerf("End ReportDocument:SetConnection()");
		}

		/// <summary>
		/// Initialize the report document
		/// </summary>
		private void initialize()
		{
			Logger.LogPerf("Start Report:initialize()");
			// Runs only once per instance; later output calls reuse the document as already set
			// up.
			if (m_bInited)
			{
				return;
			}

			// Registered per-index logons, or connections that differ in server, database or IMCE
			// schema, select the per-connection route. HasAnotherDBConnection is evaluated only
			// when no logons are registered.
			if (m_dbLogonInfos.Count > 0 || HasAnotherDBConnection())
			{
				ApplyMultiDBDataSource((int)RptLoadTime.crRunTime);
				// After the per-connection pass, IMCE subreport connections are set to the IMCE
				// logon, overriding what the pass gave them.
				foreach (ReportDocument sub in m_rptDocument.Subreports)
				{
					for (int i = 0; i < sub.DataSourceConnections.Count; i++)
					{
						if (IsIMCEDriverTypeConnectionString(sub.DataSourceConnections[i].ServerName))
						{
							if (sub.DataSourceConnections[i].IntegratedSecurity)
							{
								sub.DataSourceConnections[i].IntegratedSecurity = false;
							}
							sub.DataSourceConnections[i].SetConnection(m_dbIMCEServer, m_dbIMCEDatabase, m_dbIMCEUser, m_dbIMCEPwd);
						}
					}
				}
			}
			else
			{
				// The order matters: UpdateReportSource turns b1DB connections into ODBC ones,
				// ApplyDataSource then classes tables by the new types, and SetReportConnection
				// sets the connection-level logon last.
				UpdateReportSource(m_rptDocument);
				ApplyDataSource((int)RptLoadTime.crRunTime);
				SetReportConnection();
			}


			// Special layout parameters are applied after connections are set, and before the
			// document layout step.
			if (m_specialLayoutSettings != null)
			{
				m_specialLayoutSettings.ApplySpeicalLayoutParameters(this);
			}

			// The document layout step first relocates tables, then applies the document
			// parameters.
			if (isLayout())
			{
				applyMasterLayout(this.AllTables);
				m_documentLayoutSettings.ApplyDocumentParams(this);
			}

			// Reached only when every step succeeded, so an exception leaves the flag false and
			// the next call runs the whole sequence again.
			m_bInited = true;
			Logger.LogPerf("End Report:initialize()");
		}

		private bool isLayout()
		{
			return (m_documentLayoutSettings != null);
		}

		private void applyXMLDatasource(TableLogOnInfo dbLogonInfo, string xmlFile)
		{
			Logger.LogInfo("Report:applyXMLDatasource()");
			// A null path gives "@12"; the path itself is not checked for existence here.
			if (xmlFile == null)
			{
				throw new Exception("@12");
			}
			dbLogonInfo.ConnectionInfo.LogonProperties.Set(STR_DATA_SOURCE_XML_FILE_PATH, xmlFile);
		}

		private void applyDatabaseDatasource(TableLogOnInfo dbLogonInfo, DataSourceType sourceType, RptLoadTime loadTime)
		{
			Logger.LogInfo("Report:applyDatabaseDatasource()");
			// Passes a null logonInfo, which selects the default logon from SetLoginInfo.
			applyDatabaseDatasource(dbLogonInfo, sourceType, loadTime, null);
		}

		private bool IsIMCEDriverTypeConnectionString(string strServerInfo)
		{

			bool bIMCE = false;
			string strTemp = "";
			// Matches DRIVER={...} where the braces hold letters followed by digits. The match is
			// case-sensitive, and only the first match is used. For example
			// "DRIVER={HDBODBC32};SERVERNODE=h" yields HDBODBC32, while "DRIVER={SQL Server}" does
			// not match because of the space.
			Regex reg = new Regex(@"DRIVER=\{[a-zA-Z]*[0-9]*\}");
			bool bMatch = reg.IsMatch(strServerInfo);
			if (bMatch)
			{
				Match ret = reg.Match(strServerInfo);
				if (ret != null)
				{
					string strMatch = ret.Value;
					int nPos = strMatch.IndexOf("{");
					int nEndPos = strMatch.IndexOf("}");
					if (nEndPos > nPos && nPos >= 0)
					{
						strTemp = strMatch.Substring(nPos + 1, nEndPos - nPos - 1);
					}
				}
			}
			// True only when the text inside the braces equals one of the two driver constants
			// exactly.
			bIMCE = ((string.Compare(strTemp, STR_HDB_ODBC_VER32) == 0) || (string.Compare(strTemp, STR_HDB_ODBC_VER64) == 0));
			return bIMCE;
		}

		private bool IsIMCEDriverTypeConnection(TableLogOnInfo dbLogonInfo)
		{
			if (dbLogonInfo == null)
			{
				return false;
			}

			bool bIMCE = false;
			// Reads the nested QE_LogonProperties attribute collection and tests its Connection
			// String entry; a null logon info gives false.
			NameValuePair2 nvp = (NameValuePair2)dbLogonInfo.ConnectionInfo.Attributes.Collection.LookupNameValuePair("QE_LogonProperties");
			DbConnectionAttributes logonProperties = (DbConnectionAttributes)nvp.Value;
			if (logonProperties != null)
			{
				if (logonProperties.Collection.ContainsKey(STR_HDB_CONNECT_STR))
				{
					string strServerInfo = logonProperties.Collection.Lookup(STR_HDB_CONNECT_STR).ToString();
					bIMCE = IsIMCEDriverTypeConnectionString(strServerInfo);
				}
			}
			return bIMCE;
		}

		private void applyDatabaseDatasource(TableLogOnInfo dbLogonInfo, DataSourceType sourceType, RptLoadTime loadTime, DBLogonInfo logonInfo)
		{
			// Fills a table logon clone according to the connection kind, then sets Provider,
			// Server Type and locale from m_dbDriver. A non-null logonInfo replaces the defaults
			// from SetLoginInfo.
			Logger.LogInfo("Report:applyDatabaseDatasource()");

			// ODBC connections are handled first: DSN-based ones at run time, then IMCE ones.
			if (sourceType == DataSourceType.odbc)
			{
				if (dbLogonInfo.ConnectionInfo.LogonProperties.ContainsKey("DSN") ||
					dbLogonInfo.ConnectionInfo.LogonProperties.ContainsKey("FILEDSN"))
				{
					// At run time a DSN-based ODBC connection only gets a full connection string
					// as its server name. The early return skips custom connection, credentials,
					// provider and locale.
					if (loadTime == RptLoadTime.crRunTime)
					{
						String serverName = null;
						if (logonInfo == null) 
						{
							serverName = BuildConnectionString(m_dbServerName, m_companyDBName, m_dbUserName, m_dbPassword, m_useTrusted);
						}
						else
						{
							serverName = BuildConnectionString(logonInfo.m_dbServerName, logonInfo.m_companyDBName, logonInfo.m_dbUserName, logonInfo.m_dbPassword, logonInfo.m_useTrusted);
						}

						dbLogonInfo.ConnectionInfo.ServerName = serverName;
						return;
					}
				}

				// An IMCE ODBC connection gets a connection string built from the IMCE logon. The
				// doubled braces in the format yield literal braces around the driver name.
				bool bIMCE = IsIMCEDriverTypeConnection(dbLogonInfo);
				if (bIMCE)
				{
					// For example, user u, password p, server h:1 and database D give
					// DRIVER={HDBODBC32};UID=u;PWD=p;SERVERNODE=h:1;DATABASE=D.
					string dsnStr1 = "DRIVER={{" + STR_HDB_ODBC_VER32 + "}};UID={0};PWD={1};SERVERNODE={2};DATABASE={3}";
					string dsn1 = string.Format(dsnStr1, m_dbIMCEUser, m_dbIMCEPwd, m_dbIMCEServer, m_dbIMCEDatabase);
					dbLogonInfo.ConnectionInfo.ServerName = dsn1;
					dbLogonInfo.ConnectionInfo.DatabaseName = m_dbIMCEDatabase;
					dbLogonInfo.ConnectionInfo.UserID = m_dbIMCEUser;
					dbLogonInfo.ConnectionInfo.Password = m_dbIMCEPwd;
					dbLogonInfo.ConnectionInfo.IntegratedSecurity = false;
					dbLogonInfo.ConnectionInfo.Attributes.Collection.Set("QE_ServerDescription", dsn1);
					NameValuePair2 nvp = (NameValuePair2)dbLogonInfo.ConnectionInfo.Attributes.Collection.LookupNameValuePair("QE_LogonProperties");
					DbConnectionAttributes logonProperties = (DbConnectionAttributes)nvp.Value;
					logonProperties.Collection.Set(STR_HDB_CONNECT_STR, dsn1);

					// The shared driver name changes here, so the switch below sets the 32-bit
					// provider and later BuildConnectionString calls use this driver too.
					m_dbDriver = STR_HDB_ODBC_VER32;

				}
			}
			else if (sourceType == DataSourceType.b1DB)
			{
				// b1DB connections are marked with RUNTIME=1 only for run-time loads.
				if (loadTime == RptLoadTime.crRunTime)
				{
					dbLogonInfo.ConnectionInfo.LogonProperties.Set("RUNTIME", "1");
				}
			}

			dbLogonInfo.ConnectionInfo.AllowCustomConnection = true;

			bool bLoginIMCE = IsIMCEDriverTypeConnection(dbLogonInfo);

			// IMCE connections keep the IMCE values set above; all others take server, database,
			// user, password and trust from logonInfo or the defaults.
			if (logonInfo == null)
			{
				if (!bLoginIMCE)
				{
					dbLogonInfo.ConnectionInfo.ServerName = m_dbServerName;
					dbLogonInfo.ConnectionInfo.IntegratedSecurity = m_useTrusted;
					dbLogonInfo.ConnectionInfo.DatabaseName = m_companyDBName;
					dbLogonInfo.ConnectionInfo.UserID = m_dbUserName;
					dbLogonInfo.ConnectionInfo.Password = m_dbPassword;
				}
			}
			else
			{
				if (!bLoginIMCE)
				{
					dbLogonInfo.ConnectionInfo.ServerName = logonInfo.m_dbServerName;
					dbLogonInfo.ConnectionInfo.IntegratedSecurity = logonInfo.m_useTrusted;
					dbLogonInfo.ConnectionInfo.DatabaseName = logonInfo.m_companyDBName;
					dbLogonInfo.ConnectionInfo.UserID = logonInfo.m_dbUserName;
					dbLogonInfo.ConnectionInfo.Password = logonInfo.m_dbPassword;
				}
			}

			// Provider follows the driver name; for b1DB connections a matching Server Type is
			// also set.
			switch (m_dbDriver)
			{
				// The 64-bit driver name sets no Provider or Server Type.
				case STR_HDB_ODBC_VER64:
					break;
				case "SQL Native Client":
					dbLogonInfo.ConnectionInfo.LogonProperties.Set("Provider", "sqlncli");
					if (sourceType == DataSourceType.b1DB)
					{
						dbLogonInfo.ConnectionInfo.LogonProperties.Set("Server Type", "MSSQL2005");
					}
					break;
				case "SQL Server Native Client 10.0":
					dbLogonInfo.ConnectionInfo.LogonProperties.Set("Provider", "sqlncli10");
					if (sourceType == DataSourceType.b1DB)
					{
						dbLogonInfo.ConnectionInfo.LogonProperties.Set("Server Type", "MSSQL2008");
					}
					break;
				case "SQL Server Native Client 11.0":
					dbLogonInfo.ConnectionInfo.LogonProperties.Set("Provider", "sqlncli11");
					if (sourceType == DataSourceType.b1DB)
					{
						dbLogonInfo.ConnectionInfo.LogonProperties.Set("Server Type", "MSSQL2012");
					}
					break;
				case STR_HDB_ODBC_VER32:
					dbLogonInfo.ConnectionInfo.LogonProperties.Set("Provider", "libODBCHDB32");
					break;

				// Any other driver name, including null, uses the sqlsrv32 provider and, for b1DB
				// connections, MSSQL2000.
				default:
					dbLogonInfo.ConnectionInfo.LogonProperties.Set("Provider", "sqlsrv32");
					if (sourceType == DataSourceType.b1DB)
					{
						dbLogonInfo.ConnectionInfo.LogonProperties.Set("Server Type", "MSSQL2000");
					}
					break;
			}

			// 1033 English			
			dbLogonInfo.ConnectionInfo.LogonProperties.Set("Locale Identifier", "1033");
		}

		private void applyMasterLayout(List<KeyValuePair<ReportDocument, Table>> tables)
		{
			// For each database table, asks the layout settings for a target table name and, when
			// the location would change, re-applies the default logon and moves the table to the
			// company database.
			Logger.LogInfo("Report:applyMasterLayout()");
			foreach (var pair in tables)
			{
				Table table = pair.Value;
				DataSourceType sourceType = getDataSourceType(table);
				if (!IsSupportedDBDataBase(sourceType))
				{
					continue;
				}
				String tableName = table.Name;
				String existTableName = table.Location;
				// Locations longer than five characters keep only the text after the last dot; for
				// example db.dbo.TABLE1 gives TABLE1, while ABC stays whole.
				if (existTableName.Length > 5)
				{
					existTableName = existTableName.Substring(existTableName.LastIndexOf(STR_DOT) + 1);
				}
				String newTableName = m_documentLayoutSettings.GetTargetTableLocation(tableName, existTableName);

				// An empty answer means no substitution, so the current short name is kept.
				if (newTableName == "")
				{
					newTableName = existTableName;
				}

				// The comparison uses the full Location, so a qualified location such as db.dbo.T1
				// differs from T1 and is rewritten to the company database even when the table
				// name stays the same.
				if (table.Location != newTableName)
				{

					sourceType = getDataSourceType(table);
					if (IsSupportedDBDataBase(sourceType))
					{
						TableLogOnInfo dbLogonInfo = (TableLogOnInfo)table.LogOnInfo.Clone();
						applyDatabaseDatasource(dbLogonInfo, sourceType, RptLoadTime.crRunTime);
						table.ApplyLogOnInfo(dbLogonInfo);
						// The logon is applied before the location is changed, and the new
						// location is the company database, ".dbo.", then the target name.
						table.Location = m_companyDBName + STR_DBO + newTableName;
					}
				}
			}
		}
		private bool IsReformatReportNeeded(PageSettings pageSettings)
		{
			// When the report's page is dissociated from the printer paper, no reformat is needed.
			if (!m_rptDocument.PrintOptions.DissociatePageSizeAndPrinterPaperSize)
			{
				bool reportLandscape = (m_rptDocument.PrintOptions.PaperOrientation == PaperOrientation.Landscape);
				bool printerLandscape = pageSettings.Landscape;
				if (reportLandscape != printerLandscape)
				{
					return true;
				}

				CrystalDecisions.Shared.PaperSize reportPs = m_rptDocument.PrintOptions.PaperSize;
				PaperSize printerPs = pageSettings.PaperSize;
				// Paper kinds are compared as raw numbers by casting the printer's RawKind to the
				// report's paper size enum.
				if (reportPs != (CrystalDecisions.Shared.PaperSize)printerPs.RawKind)
				{
					// A printer paper with raw kind, width and height all 0 is treated as unknown,
					// and the mismatch is ignored.
					if (printerPs.RawKind == 0 && printerPs.Width == 0 && printerPs.Height == 0)
					{
						return false;
					}
					else
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool IsIMCEDataBasedRpt()
		{
			if (m_rptDocument != null)
			{
				// Scans every table of every report document on each call and returns true at the
				// first IMCE connection; a closed instance gives false.
				List<ReportDocument> lstRpts = CrystalReportUtil.GetAllReportDocument(m_rptDocument);

				foreach (ReportDocument rpt in lstRpts)
				{
					foreach (Table tbl in rpt.Database.Tables)
					{
						TableLogOnInfo tableLogin = (TableLogOnInfo)tbl.LogOnInfo.Clone();
						if (IsIMCEDriverTypeConnection(tableLogin))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		public void SetSchemaForParam(long index)
		{
			// Sets the parameter at index to a registered schema. The first subreport whose link
			// field contains the parameter name and has a schema supplies it; otherwise the
			// "[Default_Main_Report]" entry does, when present.
			ParameterFieldDefinition aParam;
			aParam = m_rptDocument.DataDefinition.ParameterFields[(int)index];

			String schemaParamName = aParam.Name;
			bool b_isMainParameter = false;

			for (int subIndex = 0; subIndex < m_rptDocument.Subreports.Count; subIndex++)
			{
				String cursubName = GetSubReportName(subIndex);
				for (int i = 0, cnt = m_rptDocument.ReportClientDocument.SubreportController.GetSubreportLinks(cursubName).Count; i < cnt; i++)
				{
					String mainName = m_rptDocument.ReportClientDocument.SubreportController.GetSubreportLinks(cursubName)[i].MainReportFieldName;
					// Contains is a substring test, so a link field whose name includes the
					// parameter name also matches.
					if (mainName.Contains(schemaParamName) && m_subReportSchemaInfos.ContainsKey(cursubName))
					{
						SetDiscreteParameterValue((int)index, m_subReportSchemaInfos[cursubName]);
						b_isMainParameter = true;
						return;
					}
				}
			}
			if (!b_isMainParameter)
			{
				// With no matching subreport and no default entry, the parameter is left
				// unchanged.
				String subName = "[Default_Main_Report]";
				if (m_subReportSchemaInfos.ContainsKey(subName)) 
					SetDiscreteParameterValue((int)index, m_subReportSchemaInfos[subName]);
			}
		}
		public void SetPackageForParam(long index)
		{
			ParameterFieldDefinition aParam;
			aParam = m_rptDocument.DataDefinition.ParameterFields[(int)index];

			String schemaParamName = aParam.Name;
			bool b_isMainParameter = false;

			for (int subIndex = 0; subIndex < m_rptDocument.Subreports.Count; subIndex++)
			{
				String cursubName = GetSubReportName(subIndex);
				for (int i = 0, cnt = m_rptDocument.ReportClientDocument.SubreportController.GetSubreportLinks(cursubName).Count; i < cnt; i++)
				{
					String mainName = m_rptDocument.ReportClientDocument.SubreportController.GetSubreportLinks(cursubName)[i].MainReportFieldName;
					if (mainName.Contains(schemaParamName) && m_subReportSchemaInfos.ContainsKey(cursubName))
					{
						String schemaName = m_subReportSchemaInfos[cursubName];
						// For example a schema MY_DB_1 becomes mydb1.
						schemaName = schemaName.Replace("_", "").ToLower();
						SetDiscreteParameterValue((int)index, schemaName);
						b_isMainParameter = true;
						return;
					}
				}
			}

			if (!b_isMainParameter)
			{
				String subName = "[Default_Main_Report]";
				if (m_subReportSchemaInfos.ContainsKey(subName))
				{
					String schemaName = m_subReportSchemaInfos[subName];
					schemaName = schemaName.Replace("_", "").ToLower();
					SetDiscreteParameterValue((int)index, schemaName);
				}
			}
		}
		private DataSourceType getDataSourceType(DbConnectionAttributes attributes)
		{
			Logger.LogInfo("Report:getDataSourceType(DbConnectionAttributes)");
			// Any type text not listed below gives others.
			DataSourceType sourceType = DataSourceType.others;
			string type = attributes.Collection.Lookup(STR_DATA_SOURCE_DB_TYPE).ToString();
			// A blank type is b1DB only when the DLL name, lower-cased, is crdb_b1.dll; any other
			// DLL gives others.
			if (type.Trim().Length == 0)
			{
				string value = attributes.Collection.Lookup(STR_DATA_SOURCE_DB_DLL).ToString().ToLower();
				if (value == "crdb_b1.dll")
				{
					sourceType = DataSourceType.b1DB;
				}
			}
			else if (type.Contains("OLE DB (ADO)"))
			{
				// The Contains tests run in this order, so the first match decides.
				sourceType = DataSourceType.oleDB;
			}
			else if (type.Contains("ODBC (RDO)"))
			{
				sourceType = DataSourceType.odbc;
			}
			else if (type.Contains("SAP Business One"))
			{
				sourceType = DataSourceType.b1DB;
			}
			else if (type.Contains("ADO.NET"))
			{
				sourceType = DataSourceType.xml;
			}

			return sourceType;
		}

		private DataSourceType getDataSourceType(Table table)
		{
			Logger.LogInfo("Report:getDataSourceType(Table)");
			return getDataSourceType(table.LogOnInfo.ConnectionInfo.Attributes);
		}

		private DataSourceType getDataSourceType(IConnectionInfo connInfo)
		{
			Logger.LogInfo("Report:getDataSourceType(IConnectionInfo)");
			return getDataSourceType(connInfo.Attributes);
		}

		private bool IsSupportedDBDataBase(DataSourceType sourceType)
		{
			// Only the three database kinds are supported; xml and others are excluded from every
			// database step.
			if (sourceType == DataSourceType.oleDB
				|| sourceType == DataSourceType.odbc
				|| sourceType == DataSourceType.b1DB)
			{
				return true;
			}
			return false;
		}


		private string BuildConnectionString(string dbServerName, string companyDBName, string dbUserName, string dbPassword, bool useTrusted)
		{
			Logger.LogInfo("Report:BuildConnectionString()");
			string connectionStr;
			if (useTrusted)
			{
				// The triple braces produce one literal brace around the driver. For example
				// server srv, database DB1 and driver D1 give
				// Driver={D1};Server=srv;Database=DB1;Trusted_Connection=yes;.
				connectionStr = "Driver={{{2}}};Server={0};Database={1};Trusted_Connection=yes;";
				return string.Format(connectionStr, dbServerName, companyDBName, m_dbDriver);
			}

			connectionStr = "Driver={{{4}}};Server={0};Database={1};Uid={2};Pwd={3};";
			return string.Format(connectionStr, dbServerName, companyDBName, dbUserName, dbPassword, m_dbDriver);
		}

		private List<KeyValuePair<ReportDocument, Table>> AllTables
		{
			get
			{
				List<ReportDocument> docs = CrystalReportUtil.GetAllReportDocument(m_rptDocument);
				List<KeyValuePair<ReportDocument, Table>> tables = new List<KeyValuePair<ReportDocument, Table>>();
				foreach (ReportDocument doc in docs)
				{
					int count = 0;
					foreach (Table t in doc.Database.Tables)
					{
						count++;
						tables.Add(new KeyValuePair<ReportDocument, Table>(doc, t));
					}
					Logger.LogInfo("There are {0} tables found in report {1}", count, doc.Name);
				}
				return tables;
			}
		}

		private ExportOptions CreateExportFormatOptions(string destinationPath)
		{
			Logger.LogInfo("Report:CreateExportFormatOptions()");
			// Destination only; each export then sets its own format options and type.
			DiskFileDestinationOptions diskFileDestinationOptions = ExportOptions.CreateDiskFileDestinationOptions();
			diskFileDestinationOptions.DiskFileName = destinationPath;

			return new ExportOptions
			{
				ExportDestinationType = ExportDestinationType.DiskFile,
				ExportDestinationOptions = diskFileDestinationOptions
			};
		}

		public PLD.MetaData.IRdoc PldGetReportHeader()
		{
			// These PLD accessors need a loaded report with PLD items; m_pldReport is null
			// otherwise.
			return m_pldReport.ReportHeader;
		}

		public int PldGetItemCount()
		{
			return m_pldReport.itemsList.Count;
		}

		public PLD.MetaData.IRitm PldGetItem(int zeroBasedIndex)
		{
			return m_pldReport.itemsList[zeroBasedIndex];
		}

		private void PldLoadReport(ReportDocument rptDocument)
		{
			// The PrintPort reads the loaded document, and is dropped when it finds no items, so
			// IsContainPldDataSource reports false.
			m_pldReport = new PLD.VirtualPrinter.PrintPort();
			m_pldReport.Load(rptDocument);
			if (m_pldReport.itemsList.Count <= 0)
			{
				m_pldReport = null;
			}
		}

		public bool IsContainPldDataSource()
		{
			return (m_pldReport != null);
		}

		public void PldStart()
		{
			// A PLD run is PldStart, then PldLineStart, PldLineData and PldLineEnd for each line,
			// then PldEnd.
			m_pldReport.ReportStart();
		}

		public void PldLineStart(int section, int sectionSlave, int page)
		{
			m_pldReport.ReportLineStart(section, sectionSlave, page);
		}

		public void PldLineEnd()
		{
			m_pldReport.ReportLineEnd();
		}

		public void PldLineData(int applId, string itemData, long dateTime, long value, string symbol, int format)
		{
			m_pldReport.ReportData(applId, itemData, dateTime, value, symbol, format);
		}

		public void PldEnd()
		{
			m_pldReport.ReportEnd();
			// The XML is written to the temp file path that ApplyDataSource and
			// ApplyMultiDBDataSource give to PLD tables.
			String xmlFile = m_tempFiles.GetPldXmlFile();
			m_pldReport.ExportXML(xmlFile);
		}

		public LinkButtonInfo GetLinkButtonInfo()
		{
			Logger.LogInfo("Report:GetLinkButtonInfo()");
			return (LinkButtonInfo)callBackInfo;
		}

		public void FireLinkButtonEvent(LinkButtonInfo info)
		{
			Logger.LogInfo("Report:FireLinkButtonEvent(table={0}, key={1})", info.table, info.key);
			// The info is stored before the native call so the callee can read it back through
			// GetLinkButtonInfo during the call.
			callBackInfo = info;
			// Requires SetCallbackProc with a nonzero address first; the delegate is called here
			// without a null check.
			callBackProc(callBackUserData, IntPtr.Zero);
		}

		public void SetCallbackProc(IntPtr address, IntPtr callBackUserData)
		{
			Logger.LogInfo("Report:SetCallbackProc()");

			// The function pointer becomes a delegate of the NativeCallBack signature and is kept
			// with its user data for FireLinkButtonEvent.
			callBackProc = (NativeCallBack)GetDelegateFromIntPtr(address, typeof(NativeCallBack));
			this.callBackUserData = callBackUserData;
		}

		public static System.Delegate GetDelegateFromIntPtr(IntPtr address, Type t)
		{
			Logger.LogInfo("Report:GetDelegateFromIntPtr()");

			// A zero address gives null, which FirePreviewFinishEvent and FireViewerLoadEvent
			// treat as "no callback".
			if (address == IntPtr.Zero)
				return null;
			else
				return System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(address, t);
		}

		public void FirePreviewFinishEvent()
		{
			Logger.LogInfo("Report:FirePreviewFinishEvent()");

			// Nothing happens unless SetCallbackProcForPreview supplied a nonzero address.
			if (callBackProcForPreview != null)
			{
				callBackProcForPreview(callBackUserDataForPreview, IntPtr.Zero);
			}
		}

		public void SetCallbackProcForPreview(IntPtr address, IntPtr callBackUserData)
		{
			Logger.LogInfo("Report:SetCallbackProcForPreview()");

			callBackProcForPreview = (NativeCallBack)GetDelegateFromIntPtr(address, typeof(NativeCallBack));
			callBackUserDataForPreview = callBackUserData;
		}

		public void FireViewerLoadEvent()
		{
			Logger.LogInfo("Report:FireViewerLoadEvent()");

			// Nothing happens unless SetCallbackProcForLoad supplied a nonzero address.
			if (callBackProcForLoad != null)
			{
				callBackProcForLoad(callBackUserDataForLoad, IntPtr.Zero);
			}
		}

		public void SetCallbackProcForLoad(IntPtr address, IntPtr callBackUserData)
		{
			Logger.LogInfo("Report:SetCallbackProcForLoad()");

			this.callBackProcForLoad = (NativeCallBack)GetDelegateFromIntPtr(address, typeof(NativeCallBack));
			this.callBackUserDataForLoad = callBackUserData;
		}

		// I just put this method here to make it easy for code search
		private void Log_ApplyLogOnInfoToTable(ReportDocument p_reportDocument, Table p_table, TableLogOnInfo p_dbLogonInfo)
		{
			Logger.LogInfo("Apply LogOn Info of Document '{0}' to Table '{1}' with '{2}-{3}'", p_reportDocument.Name, p_table.Name, p_dbLogonInfo.ConnectionInfo.ServerName, p_dbLogonInfo.ConnectionInfo.DatabaseName);
			// Logs an error when the report or table name stored in the logon info differs from
			// the document and table given.
			if (p_reportDocument.Name != p_dbLogonInfo.ReportName || p_table.Name != p_dbLogonInfo.TableName)
			{
				Logger.LogError("Error! Inconsistent of document-report:{0} {1} vs. {2} {3}", p_reportDocument.Name, p_table.Name, p_dbLogonInfo.ReportName, p_dbLogonInfo.TableName);
			}
		}
	}
}
