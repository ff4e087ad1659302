namespace Analytics
{
    /// <summary>
    /// Defines log levels to use with gameanalytics in the object inspector
    /// </summary>
    public enum LogLevel
    {
        None,
        CriticalOnly,
        Debug,
        All
    }
}
