namespace LicenseManagerEntity
{
    #region Using directives.
    using System.Collections.Generic;
    #endregion

    /// <summary>
    /// One machine or license server of the site.
    /// </summary>
    public class Machine
    {
        /// <summary>Gets or sets the host name, without the service part.</summary>
        public string MachineName { get; set; }

        /// <summary>Gets or sets the node kind.</summary>
        public MachineOrLicenseType NodeType { get; set; }

        /// <summary>Gets or sets the license server's service name; empty for a plain machine.</summary>
        public string ServiceName { get; set; } = string.Empty;

        /// <summary>Gets or sets the license server's version without "V", e.g. "11.1".</summary>
        public string ServiceVersion { get; set; } = string.Empty;

        /// <summary>Gets or sets a value indicating whether the machine is remote.</summary>
        public bool RemoteMachine { get; set; }

        /// <summary>Gets or sets the license path: a single .lic file or a folder.</summary>
        public string LicenseFilePath { get; set; }

        /// <summary>Gets or sets a value indicating whether the machine can be reached.</summary>
        public bool ConnectionState { get; set; } = true;

        /// <summary>Gets or sets a value indicating whether the machine holds invalid licenses.</summary>
        public bool HasInvalidLicense { get; set; }

        /// <summary>Gets or sets the supported products installed on the machine.</summary>
        public List<Product> ProductsList { get; set; }
    }

    /// <summary>
    /// One supported product installed on a machine.
    /// </summary>
    public class Product
    {
        /// <summary>Gets or sets the product name.</summary>
        public string ProductName { get; set; }
    }

    /// <summary>
    /// One feature line of a license.
    /// </summary>
    public class Feature
    {
        /// <summary>Gets or sets the feature name.</summary>
        public string FeatureName { get; set; }

        /// <summary>Gets or sets the feature version.</summary>
        public string FeatureVersion { get; set; }

        /// <summary>Gets or sets the feature text shown for the license.</summary>
        public string Description { get; set; }

        /// <summary>Gets or sets the license count.</summary>
        public string Count { get; set; }

        /// <summary>Gets or sets the vendor string.</summary>
        public string VendorString { get; set; } = string.Empty;

        /// <summary>Gets or sets the expiry date of the feature.</summary>
        public string ExpiryDate { get; set; }

        /// <summary>Gets or sets a value indicating whether the count matches its duplicates.</summary>
        public bool IsCountMatched { get; set; } = true;

        /// <summary>Gets or sets a value indicating whether the vendor string matches its duplicates.</summary>
        public bool IsVendorStringMatched { get; set; } = true;

        /// <summary>Gets or sets the serial number of the license that supplies the feature.</summary>
        public string SerialNumber { get; set; }
    }

    /// <summary>
    /// One license group; groups nest through their parent's name.
    /// </summary>
    public class LicenseGroup
    {
        /// <summary>Gets or sets the group name.</summary>
        public string GroupName { get; set; }

        /// <summary>Gets or sets the parent group name; empty at the top level.</summary>
        public string ParentGroupName { get; set; } = string.Empty;
    }

    /// <summary>
    /// One node of the tree data that the model builds.
    /// </summary>
    public class TreeViewItem
    {
        /// <summary>Gets or sets the caption.</summary>
        public string ItemValue { get; set; }

        /// <summary>Gets or sets the icon path.</summary>
        public string ImagePath { get; set; }

        /// <summary>Gets or sets the server-status icon path.</summary>
        public string ServerStatus { get; set; }

        /// <summary>Gets or sets the license file path of the node.</summary>
        public string Description { get; set; }

        /// <summary>Gets or sets the node kind.</summary>
        public MachineOrLicenseType ItemType { get; set; }

        /// <summary>Gets or sets the tree level.</summary>
        public TreeViewItemNodeType ItemLevelType { get; set; }

        /// <summary>Gets or sets a value indicating whether the machine is remote or offline.</summary>
        public bool RemoteMachine { get; set; }

        /// <summary>Gets or sets the highlight colour; empty for a normal node.</summary>
        public string ItemColor { get; set; }

        /// <summary>Gets the child nodes.</summary>
        public IList<TreeViewItem> SubNodes { get; } = new List<TreeViewItem>();
    }
}
