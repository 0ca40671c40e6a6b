using System;
using System.Text;
using System.Runtime.InteropServices;

namespace B1CRBridge.PLD.MetaData
{
    /// <summary>
    /// Instances of the <see cref="DataSource"/> class are used to build the data source name for database tables in PLD.
    /// Table and data source name are automatically built by <see cref="DataSource.BuildTableName"/> method.
    /// Column name are not changed.
    /// In general, PLD_ prefix is added to all table names, and SectionCode_ is inserted before the name of each normal table.
    /// For example, a table Orders in Sales Order tenmplate section OWOR_RAH1, will be named as PLD_OWOR_RAH1_ORDERS.
    /// As for item tables (_ITEMS), PLD_SectionCode_ prefix is added.
    /// </summary>
    [ComVisible(false)]
public class DataSource
{
    /// <summary>
    /// All PLD table are of form {Prefix}_{Section Code}_{table name}
    /// </summary>
    public const string DefaultTablePrefix = "PLD_";
    
    /// <summary>
    /// Table name of the PLD_ITEMS table.
    /// </summary>
    public const String DefaultLinesTableName = "PLD__ITEMS";

    /// <summary>
    /// Substring of all table names which is for item tables.
    /// Any tables that have this in their names are known as item tables.
    /// </summary>
    public const String DefaultItemsTablePrefix = "_ITEMS";
        
    /// <summary>
    /// Name of the PLD_ITEMS field defining which section is being addressed.
    /// </summary>
    public const String DefaultSectionFieldName  = "_Section";

    /// <summary>
    /// Name of the PLD_ITEMS field defining which line is being addressed.
    /// </summary>     
    public const String DefaultLineFieldName     = "_Line";

    /// <summary>
    /// Name of the PLD_ITEMS field defining which page is being addressed.
    /// </summary>
    public const String DefaultPageFieldName     = "_Page";
    
    /// <summary>
    /// Name of the PLD_ITEMS field defining the order of an item.
    /// </summary>
    public const String DefaultOrderFieldName    = "_Order";

    /// <summary>
    /// Name of the prefix added to all PLD_ITEMS fields that contain item code data.
    /// </summary>
    public const String FieldPrefixItem          = "F_";

    /// <summary>
    /// Name of the suffix added to all PLD_ITEMS fields that contain item format codes.
    /// </summary>
    public const String FieldSuffixItemFormat    = "_Format";

    /// <summary>
    /// Builds the Crystal name of the field that will hold item content in the PLD_ITEMS table.
    /// </summary>
    /// <param name="item">The item to get Crystal name for.</param>    
    /// <returns>The field name for the item.</returns>
    public static string GetCrystalFieldName(RITM item)
    {
        // For an item whose ApplID is 7 this yields "F_7".
        return FieldPrefixItem + item.ApplID;
    }

    /// <summary>
    /// Builds the Crystal name of the field that will hold item format code in the PLD_ITEMS table.
    /// </summary>
    /// <param name="item">The item to get Crystal field name for</param>
    /// <returns>The item format field name for the item</returns>
    public static string GetCrystalFormatFieldName(RITM item)
    {
        // For ApplID 7 this yields "F_7_Format", so the format column always sits beside its
        // content column.
        return FieldPrefixItem + item.ApplID + FieldSuffixItemFormat;
    }

    /// <summary>
    /// Build PLD respository table name based on PLD design time table name and section code.
    /// PLD_ prefix and the section code are added before the pld design time table name.
    /// Without a section code, only the PLD_ prefix is added.
    /// </summary>
    /// <param name="tablename">table name of a table configured in PLD</param>
    /// <param name="sectionCode">section code, may be null.</param>
    /// <returns>built pld respository table name</returns>
    public static string BuildTableName(string tablename, string sectionCode)
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        
        // Only null skips the section part; an empty section code still gives "PLD__" plus the
        // table name, the same double-underscore form as PLD__ITEMS.
        if (sectionCode == null)
        {
            return stringBuilder.Append(DefaultTablePrefix).Append(tablename).ToString();
        }
        
        // For example, ("ORDERS", "OWOR_RAH1") gives "PLD_OWOR_RAH1_ORDERS".
        return stringBuilder.Append(DefaultTablePrefix).Append(sectionCode)
            .Append("_").Append(tablename).ToString();
    }

    /// <summary>
    /// build pld respository table name based on PLD design time table name.
    /// PLD_ prefix is added to pld design time table name.
    /// </summary>
    /// <param name="tablename">table name configured in PLD</param>
    /// <returns>built PLD respository table name</returns>
    public static string BuildInternalTableName(string tablename)
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

        return stringBuilder.Append(DefaultTablePrefix).Append(tablename).ToString();
    }

    /// <summary>
    /// check whether table is in specified section.
    /// </summary>
    /// <param name="tableName">PLD respository table name</param>
    /// <param name="sectionCode">section code</param>
    /// <returns>true if in the section</returns>
    public static bool IsTableInSection(String tableName, String sectionCode)
    {
        // The trailing underscore keeps section "RAH1" from matching a table of section "RAH10".
        return tableName.StartsWith(DefaultTablePrefix + sectionCode + "_");
    }

    /// <summary>
    /// check whether table is PLD table by checking prefix.
    /// </summary>
    /// <param name="tableName">PLD respository table name</param>
    /// <returns>true if it is PLD table</returns>
    public static bool IsPLDTable(String tableName)
    {
        return tableName.StartsWith(DefaultTablePrefix);
    }

    /// <summary>
    /// extract section code from PLD respository table name.
    /// null is returned for system level temporary table that is always
    /// available.
    /// </summary>
    /// <param name="tableName">PLD respository table name</param>
    /// <returns>section code or null for system level temporary table</returns>
    public static String GetSectionCode(String tableName)
    {
        // Only names built by BuildTableName are accepted; any other name throws rather than
        // returning null.
        if (!tableName.StartsWith(DefaultTablePrefix))
        {
            throw new Exception("Invalid Table Name.");
        }

        // The section code ends at the first underscore after "PLD_", so a section code must not
        // itself contain an underscore to be read back whole.
        int sectionCodeEndIndex = tableName.IndexOf("_", DefaultTablePrefix.Length);
        // No further underscore, or an underscore right after "PLD_" as in PLD__ITEMS, is treated as
        // a system-level table with no section.
        if (sectionCodeEndIndex < 0 || sectionCodeEndIndex == DefaultTablePrefix.Length)
        {
            return null;
        }

        // For "PLD_RAH1_ORDERS" the underscore is at index 8, so this returns "RAH1".
        return tableName.Substring( DefaultTablePrefix.Length, sectionCodeEndIndex - DefaultTablePrefix.Length);
    }

    /// <summary>
    /// extract pld design time table name from pld repository table name.
    /// </summary>
    /// <param name="tableName">PLD repository table name</param>
    /// <returns>PLD design time table name</returns>
    public static string GetInternalTableName(string tableName)
    {
        // Every item table of any section maps back to the shared PLD__ITEMS name.
        if (tableName.StartsWith(DefaultLinesTableName)) 
        { 
            return DefaultLinesTableName; 
        }
        // If no underscore follows the prefix, IndexOf returns -1 and the whole name is appended
        // after "PLD_" again.
        int startIndex = tableName.IndexOf("_", DefaultTablePrefix.Length);
        // For "PLD_RAH1_ORDERS" this returns "PLD_ORDERS", dropping the section code.
        return DefaultTablePrefix + tableName.Substring(startIndex + 1);
    }

    /// <summary>
    /// check whether table is a Item table, i.e., table name contains "_ITEMS".
    /// </summary>
    /// <param name="tableName">table name configured in PLD</param>
    /// <returns>true if it is a Item table</returns>
    public static bool IsItemTable(string tableName)
    {
        // Names without the PLD_ prefix are never item tables, even when they contain "_ITEMS".
        if (tableName.StartsWith(DefaultTablePrefix))
        {
            return tableName.Contains(DefaultItemsTablePrefix);
        }
        return false;
    }
}

    /// <summary>
    /// Identify the physical position on a page in PLD
    /// This class is designed to maintain compatible with PLD behavior, 
    /// so it need to stay in the PLD package
    /// </summary>
    [ComVisible(false)]
    public class SectionSuffix
    {
        /// <summary>
        /// These are public static fields rather than constants, so assigning to them changes every
        /// mapping below.
        /// </summary>
        public static string RH = "RH";
        public static string RF = "RF";
        public static string PH = "PH";
        public static string PF = "PF";
        public static string RAH = "RAH";
        public static string RAD = "RAD";
        public static string RAF = "RAF";

        /// <summary>
        /// convert section suffix to various PLD containers.
        /// </summary>
        /// <param name="sec">section suffix (reference to resources important to build rpt file.
        /// See SectionSuffix for details) </param>
        /// <returns>PLD container defined in PLDSection class (reference to resources important to build rpt file.</returns>
        public static int ToPLDContainer(string sec)
        {
            if (sec == SectionSuffix.PH)
            {
                return PLDSection.pageHeader;
            }
            if (sec == SectionSuffix.RH)
            {
                return PLDSection.reportHeader;
            }
            // Repeat-area suffixes are matched by prefix because they carry an area index, as in
            // "RAD2".
            if (sec.StartsWith(SectionSuffix.RAH))
            {
                return PLDSection.repeatAreaHeader;
            }
            if (sec.StartsWith(SectionSuffix.RAD))
            {
                return PLDSection.repeatAreaDetail;
            }
            if (sec.StartsWith(SectionSuffix.RAF))
            {
                return PLDSection.repeatAreaFooter;
            }
            if (sec == SectionSuffix.RF)
            {
                return PLDSection.reportFooter;
            }
            if (sec == SectionSuffix.PF)
            {
                return PLDSection.pageFooter;
            }
            // An unknown suffix returns 0, which matches none of the PLDSection values.
            return 0;
        }

        /// <summary>
        /// Get index number of the repeat area.
        /// </summary>
        /// <param name="sectionCode">section code of the section.</param>
        /// <returns>index number of the repeate area, 0 if it is not in a repeat area.</returns>
        public static int GetRepeatAreaIndex(string sectionCode)
        {
            if (sectionCode.Length <= 3)
            {
                return 0;
            }
            // Only the single character after the three-letter prefix is read, so "RAD12" gives 1;
            // a non-digit gives an arbitrary value.
            return sectionCode[3] - '0';
        }
        /// <summary>
        /// identify whether a section is a repeat area section.
        /// </summary>
        /// <param name="section"> section suffix (reference to resources important to build rpt file.
        /// See SectionSuffix for details) </param>
        /// <returns>true if it is repeat area section.</returns>
        public static bool IsRepeatAreaSection(string section)
        {
            // Only one-digit repeat areas, such as "RAH0" to "RAH9", count as repeat-area
            // sections.
            if (section.Length == 4)
            {
                if (section.StartsWith(SectionSuffix.RAD) ||
                section.StartsWith(SectionSuffix.RAH) ||
                section.StartsWith(SectionSuffix.RAF))
                {
                    return (section[3] >= '0' && section[3] <= '9');
                }
            }
            return false;
        }

        /// <summary>
        /// GetSectionCode takes container type id and slave nunmber and builds the suffix string of the section name in rpt file.
        /// Repeat area iteration postfix will be appended to PLD generated rpt section name.
        /// </summary>
        /// <param name="sectionId">containerType</param>
        /// <param name="slave">detail section number</param>
        /// <returns>PLD rpt section name suffix.</returns>
        public static string GetSectionCode( int sectionId, int slave )
        {        
            string sectionCode = GetSectionCode( sectionId );
            
            switch (sectionId)
            {
                case PLDSection.repeatAreaHeader:
                case PLDSection.repeatAreaDetail:
                case PLDSection.repeatAreaFooter:                
                    // For repeatAreaDetail with slave 2 this yields "RAD2"; other sections ignore
                    // slave.
                    sectionCode = sectionCode + slave.ToString();
                    break;
            }

            return sectionCode;
        }
        
        /// <summary>
        /// GetSectionCode takes container type id.
        /// It maps container type id to the suffix string of PLD generated rpt section name.
        /// </summary>
        /// <param name="sectionId">containerType</param>
        /// <returns>rpt section name suffux.</returns>
        public static string GetSectionCode( int sectionId )
        {
            String sectionCode;		

            switch (sectionId)
            {
                case PLDSection.pageHeader:
                    sectionCode = SectionSuffix.PH;
                    break;
                case PLDSection.reportHeader:
                    sectionCode = SectionSuffix.RH;
                    break;
                case PLDSection.repeatAreaHeader:
                    sectionCode = SectionSuffix.RAH;
                    break;
                case PLDSection.repeatAreaDetail:
                    sectionCode = SectionSuffix.RAD;
                    break;
                case PLDSection.repeatAreaFooter:
                    sectionCode = SectionSuffix.RAF;
                    break;
                case PLDSection.reportFooter:
                    sectionCode = SectionSuffix.RF;
                    break;
                case PLDSection.pageFooter:
                    sectionCode = SectionSuffix.PF;
                    break;
                default:
                    // Any id outside 1 to 7, including PLDSection.item, throws.
                    throw new Exception("Invalid");
            }
            return sectionCode;
        }
    }
}
