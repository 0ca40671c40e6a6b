using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace B1CRBridge
{
    /// <summary>
    /// Parameter values set in one batch (Report.SetParametersInBatch), read with XmlSerializer.
    /// </summary>
    [ComVisible(false)]
    public class Params
    {
        [XmlElement("Param")]
        public Param[] Param;
    }

    /// <summary>
    /// The values of one parameter: one for a discrete parameter, start and end for a range
    /// (a nil end is open), any number for a multi-value parameter (start and end pairs for a range).
    /// </summary>
    [ComVisible(false)]
    public class Param
    {
        public string Name;

        [XmlElement("Value", IsNullable = true)]
        public object[] Value;
    }
}
