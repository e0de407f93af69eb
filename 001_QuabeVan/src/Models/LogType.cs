namespace QuabeVan.Models
{
    /// <summary>
    /// Kind of a log entry; DefaultLogger stamps it on every LogInfo.
    /// </summary>
    public enum LogType
    {
        Information,
        Error
    }
}
