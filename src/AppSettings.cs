namespace API
{
    /// <summary>
    /// Values the views read from configuration, set once at start.
    /// </summary>
    public static class AppSettings
    {
        public static string KendoLicenseKey { get; set; }
    }
}
