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
        /// <summary>Gets or sets the status text.</summary>
        public string StatusType { get; set; }

        /// <summary>Gets or sets the feature name.</summary>
        public string FeatureName { get; set; }

        /// <summary>Gets or sets the license type.</summary>
        public MachineOrLicenseType LicenseType { get; set; }

        /// <summary>Gets or sets the remaining count.</summary>
        public string RemainingLicense { get; set; }

        /// <summary>Gets or sets the date the license was used last.</summary>
        public string LastLicenseUsed { get; set; }

        /// <summary>Gets or sets the expiry date.</summary>
        public string ExpiryDate { get; set; }

        /// <summary>Gets or sets the spare text.</summary>
        public string LicenseSpare { get; set; }

        /// <summary>Gets or sets the count in use.</summary>
        public string InUseCount { get; set; }

        /// <summary>Gets or sets "Yes" or "No".</summary>
        public string Licensed { get; set; }

        /// <summary>Gets or sets the minimum count.</summary>
        public string MinCount { get; set; }

        /// <summary>Gets or sets the maximum count.</summary>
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
        /// <summary>Gets or sets the component name.</summary>
        public string ComponentName { get; set; }

        /// <summary>Gets or sets the serial number.</summary>
        public string SerialNumber { get; set; }

        /// <summary>Gets or sets the part number.</summary>
        public string PartNumber { get; set; }

        /// <summary>Gets or sets the license's node kind as text ("Local" or "Server").</summary>
        public string LicenseType { get; set; }

        /// <summary>Gets or sets the machine of an installed license.</summary>
        public string MachineName { get; set; }

        /// <summary>Gets or sets the icon path.</summary>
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
        /// <summary>Gets or sets the user or host name.</summary>
        public string EntityName { get; set; }

        /// <summary>Gets or sets the product code.</summary>
        public string ProductCode { get; set; }

        /// <summary>Gets or sets the member type, e.g. USER or HOST.</summary>
        public string MemberType { get; set; }
    }
}
