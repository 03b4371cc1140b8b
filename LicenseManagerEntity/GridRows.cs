namespace LicenseManagerEntity
{
    #region Using directives.
    using System.Collections.ObjectModel;
    #endregion

    /// <summary>
    /// One row of the feature-usage grid.
    /// </summary>
    public class LicenseUsageInfo
    {
        public string StatusType { get; set; }

        public string FeatureName { get; set; }

        public MachineOrLicenseType LicenseType { get; set; }

        public string RemainingLicense { get; set; }

        public string LastLicenseUsed { get; set; }

        public string ExpiryDate { get; set; }

        public string LicenseSpare { get; set; }

        public string InUseCount { get; set; }

        public string Licensed { get; set; }

        public string MinCount { get; set; }

        public string MaxCount { get; set; }
    }

    /// <summary>
    /// One feature in use on a license server.
    /// </summary>
    public class LicenseServerUsage
    {
        /// <summary>Gets or sets the feature in use.</summary>
        public string FeatureName { get; set; }
    }

    /// <summary>
    /// One row of the batch-upgrade grid.
    /// </summary>
    public class ManageUpgrades
    {
        public string ComponentName { get; set; }

        public string SerialNumber { get; set; }

        public string PartNumber { get; set; }

        /// <summary>Gets or sets the license's node kind as text ("Local" or "Server").</summary>
        public string LicenseType { get; set; }

        public string MachineName { get; set; }

        public string ImagePath { get; set; }

        /// <summary>Gets or sets the levels of the batch offered in the row's combo box.</summary>
        public ObservableCollection<LicenseNode> LicenseCollection { get; set; }
    }

    /// <summary>
    /// One option line of a license server's options file: INCLUDE FeatureName EntityType LicenseOptionName.
    /// </summary>
    public class LicenseServerConfigurationNode
    {
        /// <summary>Gets or sets the user or host name the feature is given to; unique in the options.</summary>
        public string LicenseOptionName { get; set; }

        /// <summary>Gets or sets the feature the option applies to.</summary>
        public string FeatureName { get; set; }

        /// <summary>Gets or sets the entity type, e.g. USER or HOST.</summary>
        public string EntityType { get; set; }
    }

    /// <summary>
    /// One product option row of a Simsci license server.
    /// </summary>
    public class SimsciLicenseProductNode
    {
        public string EntityName { get; set; }

        public string ProductCode { get; set; }

        public string MemberType { get; set; }
    }
}
