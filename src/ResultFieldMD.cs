/*
 * Gives the host a report's result field, read through the wrapped field, with only its name
 * exposed.
 */
using System.Runtime.InteropServices;
using CrystalDecisions.ReportAppServer.DataDefModel;

namespace B1CRBridge
{
    /// <summary>
    /// A result field of a report.
    /// </summary>
    [ComVisible(false)]
    public class ResultFieldMD
    {
        private ISCRField m_field;

        internal ResultFieldMD(ISCRField field)
        {
            m_field = field;
        }

        public string getName()
        {
            return m_field.Name;
        }
    }
}
