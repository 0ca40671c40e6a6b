namespace B1CRBridge
{
    /// <summary>
    /// When a report's data source is applied.
    /// </summary>
    internal enum RptLoadTime
    {
        crRunTime = 0,
        crDesignTime = 1,
        crSetDataTime = 2
    }
}
