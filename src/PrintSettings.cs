/*
 * Holds one print job's options as private fields behind get/set method pairs. No setter validates
 * or clamps its value, so the object stores whatever it is given, such as a first page after the
 * last page.
 */
using CrystalDecisions.CrystalReports.Engine;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

namespace B1CRBridge
{
    /// <summary>
    /// Stores print settings.
    /// </summary>
    [ComVisible( false )]
    public class PrintSettings
    {
        /// <summary>
        /// Unset int fields stay 0 and bools false until their setter runs.
        /// </summary>
        private int numOfCopy;
        /// <summary>
        /// The page range bounds are stored separately and never checked against each other or a
        /// page count.
        /// </summary>
        private int rangeFirstPage;
        private int rangeLastPage;
        private bool landscape;
        private bool collate;
        /// <summary>
        /// Duplex and paper source are raw integer codes passed through unchanged.
        /// </summary>
        private int duplex;
        private bool printInColor;
        private int paperSize;
        private int paperWidth;
        private int paperHeight;
        private int printerResolutionX;
        private int printerResolutionY;
        private int paperSource;
        /// <summary>
        /// Null until setPaperName is called, unlike the two printer names, which start empty.
        /// </summary>
        private string paperName;
        public int getNumOfCopy() { return numOfCopy; }
        public void setNumOfCopy(int numOfCopy) { this.numOfCopy = numOfCopy; }
        public string getFirstPagePrinter() { return firstPagePrinter; }
        public void setFirstPagePrinter(string firstPagePrinter)
        {
            this.firstPagePrinter = firstPagePrinter;
        }
        public string getPrinter() { return printer; }
        public void setPrinter(string printer) { this.printer = printer; }
        public void setRangeFirstPage(int rangeFirstPage)
        {
            this.rangeFirstPage = rangeFirstPage;
        }
        public int getRangeFirstPage() { return rangeFirstPage; }
        public void setRangeLastPage(int rangeLastPage)
        {
            this.rangeLastPage = rangeLastPage;
        }
        public int getRangeLastPage() { return rangeLastPage; }
        public void setLandscape(bool landscape) { this.landscape = landscape; }
        public bool getLandscape() { return landscape; }
        public void setCollate(bool collate) { this.collate = collate; }
        public bool getCollate() { return collate; }
        public void setDuplex(int duplex) { this.duplex = duplex; }
        public int getDuplex() { return duplex; }
        public void setPrintInColor(bool printInColor)
        {
            this.printInColor = printInColor;
        }
        public bool getPrintInColor() { return printInColor; }
        /// <summary>
        /// Sets the paper code with its width and height in one call; there is no setter for width
        /// or height alone.
        /// </summary>
        public void setPaperSize(int paperSize, int paperWidth, int paperHeight)
        {
            this.paperSize = paperSize;
            this.paperWidth = paperWidth;
            this.paperHeight = paperHeight;
        }
        public int getPaperSize() { return paperSize; }
        public int getPaperWidth() { return paperWidth; }
        public int getPaperHeight() { return paperHeight; }
        /// <summary>
        /// Horizontal and vertical resolution are set as a pair.
        /// </summary>
        public void setPrinterResolution(int printerResolutionX, int printerResolutionY)
        {
            this.printerResolutionX = printerResolutionX;
            this.printerResolutionY = printerResolutionY;
        }
        public int getPrinterResolutionX() { return printerResolutionX; }
        public int getPrinterResolutionY() { return printerResolutionY; }
        public void setPaperSource(int paperSource) { this.paperSource = paperSource; }
        public int getPaperSource() { return paperSource; }
        public string getPaperName() { return paperName; }
        public void setPaperName(string paperName)
        {
            this.paperName = paperName;
        }
        /// <summary>
        /// Initialized to the empty string, so the getters return "" rather than null when no
        /// printer was set.
        /// </summary>
        private string firstPagePrinter = "";
        private string printer = "";
    }
}
