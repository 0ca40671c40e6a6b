/*
 * Gives the host a report table, read through the wrapped engine Table, with only its name and its
 * location exposed.
 */
using System.Runtime.InteropServices;
using CrystalDecisions.CrystalReports.Engine;

namespace B1CRBridge
{
    /// <summary>
    /// A table of a report.
    /// </summary>
    [ComVisible(false)]
    public class TableMD
    {
        private Table m_table;

        internal TableMD(Table table)
        {
            m_table = table;
        }

        public string getName()
        {
            return m_table.Name;
        }

        public string getLocation()
        {
            return m_table.Location;
        }
    }
}
