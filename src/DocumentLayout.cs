using System;
using CrystalDecisions.CrystalReports.Engine;
using System.Runtime.InteropServices;

namespace B1CRBridge
{
    /// <summary>
    /// Used to print a documents with a document layout.
    /// </summary>
    [ComVisible(false)]
    public class DocumentLayout
    {
        /// <summary>
        /// The token used to set the document's key.
        /// </summary>
        internal const String TOKEN_DOCKEY = "DocKey@";

        /// <summary>
        /// The token used to set the document's object id.
        /// </summary>
        internal const String TOKEN_OBJECTID = "ObjectId@";

        /// <summary>
        /// The key to set the document's current user.
        /// </summary>
        internal const String TOKEN_USERCODE = "UserCode@";

        /// <summary>
        /// The token used to set the folio number's preference.
        /// </summary>
        internal const String TOKEN_FOLIOPREF = "FolioPref@";

        /// <summary>
        /// The token used to set the folio number.
        /// </summary>
        internal const String TOKEN_FOLIONUM = "FolioNum@";

        /// <summary>
        /// The suffix for all tables whose datasource names should be fixed i.e. will not
        /// change from design time to run time.
        /// </summary>
        internal const String TOKEN_ONLY = "_ONLY";// xdb dataSource name token: only table

        /// <summary>
        /// an empty String object.
        /// </summary>
        internal readonly static String STR_EMPTY = ""; // xdb dataSource name token: empty

        /// <summary>
        /// The token used to identify main arrays.
        /// </summary>
        internal readonly static String STR_MainArrayOffset = "O"; // xdb dataSource name token: no offset

        /// <summary>
        /// The token used to identify the system draft table.
        /// </summary>
        internal readonly static String STR_DraftTable = "DRF";

        /// <summary>
        /// The token that comes before a line number or document key in the columns name of a item table.
        /// </summary>        
        internal readonly static String STR_AT = "@"; // xdb dataSource name token: basic

        /// <summary>
        /// The token used to set the ExtParam to Anywhere.
        /// </summary>
        internal const string TOKEN_EXTPARAM = "ExtParam@";

        // Keep the Lead @ in each token, if in the future newer data types are 
        // added require a lead @ identifier they can bets without antoher token
        // being overwritten by replace with blank. 

        /// <summary>
        /// Document key passed in the constructor
        /// </summary>
        private String m_docKey;

        /// <summary>
        /// Canonical identifier for the document type passed in the constructor.
        /// </summary>
        private int m_docType;

        /// <summary>
        /// Flag identifying if the draft or actual document passed in the constructor.
        /// </summary>
        private bool m_isDraft;

        /// <summary>
        /// Current user code passed in the constructor.
        /// </summary>
        private String m_userCode;

        /// <summary>
        /// Folio number preference set by SetFolio.
        /// </summary>
        private String m_folioPref;

        /// <summary>
        /// Folio number set by SetFolio.
        /// </summary>
        private int m_folioNum = -1;

        /// <summary>
        /// The extensability parameter.
        /// </summary>
        private string m_extParam;

        /// <summary>
        /// Get Document key.
        /// </summary>
        internal String DocKey
        {
            get
            {
                return this.m_docKey;
            }
        }

        /// <summary>
        /// Get document object id.        
        /// </summary>
        internal int DocType
        {
            get
            {
                return this.m_docType;
            }
        }

        /// <summary>
        /// Get user code.        
        /// </summary>
        internal String UserCode
        {
            get
            {
                return this.m_userCode;
            }
        }

        /// <summary>
        /// Creates an instance of DocumentLayout for reports containing document data.
        /// </summary>
        /// <param name="docKey">The key of the document to print</param>
        /// <param name="docType">The object ID of the document to print</param>
        /// <param name="userCode">The code of the user printing the document</param>
        /// <param name="isDraft">Flag stating if the document to print is a draft or the actual document</param>
        public DocumentLayout(String docKey, int docType, String userCode, bool isDraft)
        {
            // map parameters 
            this.m_docKey = docKey;
            this.m_docType = docType;
            this.m_userCode = userCode;
            this.m_isDraft = isDraft;
        }    

        /// <summary>    
        /// Sets the folio number to use.
        /// </summary>    
        /// <param name="folioPref">The folio preference to use</param>
        /// <param name="folioNum">The folio number to use</param>
        public void SetFolio(String folioPref, int folioNum)
        {
            this.m_folioPref = folioPref;
            this.m_folioNum = folioNum;
        }

        /// <summary>
        /// Sets the external parameter to use.
        /// </summary>
        /// <param name="extParam">Format : ExtensionCode~ExtensionOptions</param>
        public void SetExtParam(string extParam)
        {
            this.m_extParam = extParam;
        }

        /// <summary>
        /// Sets up the report's parameters fields for this document layout
        /// configuration.
        /// </summary>
        /// <param name="report">The report to apply the parameters fields to</param>
        public void ApplyDocumentParams(Report report)
        {
            // Each parameter is set only when its value was supplied; a report without the
            // parameter only logs a warning.
            if (this.m_docKey != null)
            {
                //set the current document key
                try
                {
                    //check if the report has the TOKEN_DOCKEY, throws if it is missing
                    report.GetParameterByName(TOKEN_DOCKEY);
                    report.SetParameterValue(TOKEN_DOCKEY, this.m_docKey);
                }
                catch (Exception ex)
                {
                    Logger.LogException(LogLevel.Warning, "", ex);
                }
            }
            // A document type of 0 is treated as not given.
            if (this.m_docType != 0)
            {
                //set the current document object ID
                try
                {
                    //check if the report has the TOKEN_OBJECTID, throws if it is missing
                    report.GetParameterByName(TOKEN_OBJECTID);

                    report.SetParameterValue(TOKEN_OBJECTID, this.m_docType.ToString());
                }
                catch (Exception ex)
                {
                    Logger.LogException(LogLevel.Warning, "No ObjectId@", ex);
                }
            }
            if (this.m_userCode != null)
            {
                //set the current user code
                try
                {
                    //check if the report has the TOKEN_USERCODE, throws if it is missing
                    report.GetParameterByName(TOKEN_USERCODE);

                    report.SetParameterValue(TOKEN_USERCODE, this.m_userCode);
                }
                catch (Exception ex)
                {
                    Logger.LogException(LogLevel.Warning, "No UserCode@", ex);
                }
            }
            // -1 is the default, meaning SetFolio was never called; folio 0 is still applied.
            if (this.m_folioNum > -1)
            {
                //if the folio num is not default then set folio
                try
                {
                    //check if the report has the TOKEN_FOLIOPREF, throws if it is missing
                    report.GetParameterByName(TOKEN_FOLIOPREF);

                    // If FolioPref@ is missing, FolioNum@ is skipped too, since both share one try
                    // block.
                    report.SetParameterValue(TOKEN_FOLIOPREF, this.m_folioPref);

                    //check if the report has the TOKEN_FOLIONUM, throws if it is missing
                    report.GetParameterByName(TOKEN_FOLIONUM);
                    report.SetParameterValue(TOKEN_FOLIONUM, this.m_folioNum);
                }
                catch (Exception ex)
                {
                    Logger.LogException(LogLevel.Warning, "No FolioNum@", ex);
                }
            }

            if (this.m_extParam != null)
            {
                try
                {
                    // A missing ExtParam@ parameter is ignored silently, not logged.
                    report.GetParameterByName(TOKEN_EXTPARAM);
                    report.SetParameterValue(TOKEN_EXTPARAM, this.m_extParam);
                }
                catch (Exception)
                {
                    // doesn't have the extension code parameter
                }
            }
        }

        /// <summary>
        /// Calculates the target table name for a given source table.
        /// </summary>
        /// <param name="sourceTableName">The table name to get target table name for</param>
        /// <param name="sourceTableLocation">The location of the source table</param>
        /// <returns>The name of the target table</returns>
        public String GetTargetTableLocation(String sourceTableName, String sourceTableLocation)
        {
            // if this is a table that should be fixed, do not change
            if (sourceTableName.EndsWith(TOKEN_ONLY))
            {
                // Tables ending in _ONLY keep their design-time data source.
                return STR_EMPTY;
            }

            // Dates like @20100201 was treated as @2010
            // this will make sure that the location that has date string as input will not throw Exception 
            if (sourceTableLocation.StartsWith(STR_AT))
            {
                // Locations starting with "@" are returned as given, so a value like "@20100201"
                // is never parsed as a line number.
                return sourceTableLocation;
            }

            String docTable = "";

            if (this.m_isDraft)
            {
                docTable = DocumentLayout.STR_DraftTable;
            }
            else
            {
                //for not draft doc, look up the table of the document object
                if (!SystemSettings.GetObjects().ContainsKey(m_docType))
                {
                    // An unknown document type gives no mapping.
                    return "";
                }
                docTable = this.GetObjectTableByObjectID(m_docType);
            }

            String tableLocation = STR_EMPTY;
            String r = STR_EMPTY;
            int lineNum = 0;

            // A four-character location starting with "O" is a main-array location; for "OINV" the
            // table location is "INV".
            if (sourceTableLocation.StartsWith(STR_MainArrayOffset) && sourceTableLocation.Length == 4)
            {
                tableLocation = sourceTableLocation.Substring(1);
                r = STR_MainArrayOffset; // we will use this as flag for main array
            }
            else if (sourceTableLocation.Length == 4 || sourceTableLocation.Length == 5)
            {
                // Otherwise the last one or two characters must be a line number from 1 to 14,
                // e.g. "INV12" gives "INV" and 12.
                if (int.TryParse(sourceTableLocation.Substring(3), out lineNum) && lineNum >= 1 && lineNum <= 14)
                {
                    tableLocation = sourceTableLocation.Substring(0, 3);
                    r = lineNum.ToString();
                }
            }

            // A location whose table is not among the known object tables yields no mapping.
            if (!SystemSettings.GetObjects().ContainsValue(tableLocation))
            {
                return STR_EMPTY;
            }

            String crystalTableName = "";
            if (r == STR_MainArrayOffset)
            {
                // For a main array the result is "O" followed by the document table.
                crystalTableName = STR_MainArrayOffset + docTable;
            }
            else if (r != STR_EMPTY)
            {
                // For a line number the result is the document table followed by the number, e.g.
                // "DRF3" for a draft.
                crystalTableName = docTable + r;
            }
            else
            {
                crystalTableName = STR_EMPTY;
            }
            return crystalTableName;
        }

        /// <summary>
        /// Returns the table that holds the document's data, for a specific
        /// document object code.
        /// </summary>
        /// <param name="objectId">Document object ID</param>
        /// <returns>Table name</returns>
        private String GetObjectTableByObjectID(Int32 objectId)
        {
            return SystemSettings.GetObjects()[objectId]; 
        }
    }
}
