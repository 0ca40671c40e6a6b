using System.Runtime.InteropServices;

namespace B1CRBridge
{
    /// <summary>
    /// Display style of the viewer window, set by Report.SetViewerStyle.
    /// </summary>
    [ComVisible(false)]
    public enum ViewerStyle
    {
        Standard = 0,
        NoToolbar = 1
    }
}
