using System.Runtime.InteropServices;

namespace B1CRBridge
{
    /// <summary>
    /// The link button clicked in the viewer: the table and the key of the object it links to.
    /// </summary>
    [ComVisible(false)]
    public class LinkButtonInfo
    {
        public string table;
        public string key;
    }
}
