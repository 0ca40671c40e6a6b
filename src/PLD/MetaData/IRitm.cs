using System;
using System.Runtime.InteropServices;

namespace B1CRBridge.PLD.MetaData
{
    /// <summary>
    /// One item of a PLD layout; the host feeds its data under its ApplID.
    /// </summary>
    [ComVisible(false)]
    public interface IRitm
    {
        int ApplID { get; }
    }

    [ComVisible(false)]
    public class RITM : IRitm
    {
        public int ApplID { get; set; }
    }
}
