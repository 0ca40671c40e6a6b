namespace B1CRBridge
{
    /// <summary>
    /// Messages of the errors the bridge raises to the host.
    /// </summary>
    internal static class Errors
    {
        internal const string CRViewer_NoDesigner = "The report designer is not installed.";
        internal const string CRViewer_Launch = "The report designer could not be started.";
    }
}
