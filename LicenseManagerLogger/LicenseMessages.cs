namespace LicenseManagerLogger
{
    /// <summary>
    /// Markers that the License Manager finds in component names.
    /// </summary>
    public static class LicenseMessages
    {
        /// <summary>
        /// The marker of a server license for any host.
        /// </summary>
        public const string ANY = "ANY";

        /// <summary>
        /// The marker of a Teamcenter engineering component.
        /// </summary>
        public const string TEAMCENTERENG = "TEAMCENTERENG";
    }
}
