using System.Runtime.InteropServices;

namespace B1CRBridge
{
    /// <summary>
    /// Formatting information the host hands to Report.SetFormatSettings.
    /// </summary>
    [ComVisible(false)]
    public class FormatSettings
    {
    }
}
