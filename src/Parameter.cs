using System.Runtime.InteropServices;
using CrystalDecisions.CrystalReports.Engine;

namespace B1CRBridge
{
    /// <summary>
    /// A parameter field of a report.
    /// </summary>
    [ComVisible(false)]
    public class Parameter
    {
        private ParameterFieldDefinition m_paramDef;

        internal Parameter(ParameterFieldDefinition paramDef)
        {
            m_paramDef = paramDef;
        }

        public string getName()
        {
            return m_paramDef.Name;
        }

        public bool getAllowMultipleValues()
        {
            return m_paramDef.EnableAllowMultipleValue;
        }

        /// <summary>
        /// 0 for a discrete parameter, 1 for a range.
        /// </summary>
        public int getDiscreteOrRangeKind()
        {
            return (int)m_paramDef.DiscreteOrRangeKind;
        }
    }
}
