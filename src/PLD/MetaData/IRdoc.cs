using System;
using System.Runtime.InteropServices;

namespace B1CRBridge.PLD.MetaData
{
    /// <summary>
    /// The header of a loaded PLD layout.
    /// </summary>
    [ComVisible(false)]
    public interface IRdoc
    {
        /// <summary>
        /// Name of the layout, the report's title.
        /// </summary>
        String DocName { get; }
    }

    [ComVisible(false)]
    public class RDOC : IRdoc
    {
        public String DocName { get; set; }
    }
}
