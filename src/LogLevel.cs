namespace B1CRBridge
{
    /// <summary>
    /// Levels of Logger's messages; a higher value is more detailed.
    /// </summary>
    internal enum LogLevel
    {
        None = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        Perf = 4
    }
}
