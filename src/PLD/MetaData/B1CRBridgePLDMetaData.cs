/*
 * Shared constants for converting PLD layouts: wrap modes, Y/N flags, item type codes, size
 * conversion factors, section container ids and data source kinds. PLDSection ids 1 to 7 are the
 * values SectionSuffix.GetSectionCode maps to section suffixes.
 */
using System;
using System.Runtime.InteropServices;


namespace B1CRBridge.PLD.MetaData
{
    [ComVisible(false)]
    public class PLDConst
    {
        
        public const int WRAP_AllowOverflow = 0;
        public const int WRAP_JustToCell = 1;
        public const int WRAP_DivideIntoRows = 2;

        public const String Yes = "Y";
        public const String No = "N";                

        public const int Type_PictureOrLogo = 11;
        public const int Type_ExternalData = 12;

        //conversion rate from PLD unit to FreeForm Designer unit
        public const int widthRate = 20;
        public const int heightRate = 20;

        public const int heightRateItem = 20;

        public const int verticalBorderSize = 40;
        public const int horizontalBorderSize = 40;
    }

    [ComVisible(false)]
    public class PLDSection
    {
        public const int pageHeader = 1;
        public const int reportHeader = 2;
        public const int repeatAreaHeader = 3;
        public const int repeatAreaDetail = 4;
        public const int repeatAreaFooter = 5;
        public const int reportFooter = 6;
        public const int pageFooter = 7;
        /// <summary>
        /// Outside the 1 to 7 range that GetSectionCode accepts; passing it there throws.
        /// </summary>
        public const int item = 10;
    }

    [ComVisible(false)]
    public class PldDataSource
    {
        public const int text = 1;
        public const int var = 2;
        public const int database = 3;
        public const int formula = 4;
    }
}
