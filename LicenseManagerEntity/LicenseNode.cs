namespace LicenseManagerEntity
{
    #region Using directives.
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml.Serialization;
    #endregion

    /// <summary>
    /// One purchased license: a block of a license file, with its features, its place in the
    /// inventory and the machines it is installed on.
    /// </summary>
    public class LicenseNode : INotifyPropertyChanged
    {
        #region Private Members

        /// <summary>
        /// The "In Use" text of the usage grid.
        /// </summary>
        private string inUse;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseNode"/> class.
        /// </summary>
        public LicenseNode()
        {
            this.IsActive = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseNode"/> class as a copy of another
        /// license, for one grid row.
        /// </summary>
        /// <param name="source">The license to copy.</param>
        public LicenseNode(LicenseNode source)
        {
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(this))
            {
                if (!property.IsReadOnly)
                {
                    property.SetValue(this, property.GetValue(source));
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when the In Use text changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        /// <summary>Gets or sets the component name.</summary>
        public string ComponentName { get; set; }

        /// <summary>Gets or sets the serial number ("base-n" for an upgrade level).</summary>
        public string SerialNumber { get; set; }

        /// <summary>Gets or sets the serial number without its "-n" upgrade suffix.</summary>
        public string OriginalSerialNo { get; set; }

        /// <summary>Gets or sets the serial number as the tree shows it.</summary>
        [XmlIgnore]
        public string SelectedSerialNumber { get; set; }

        /// <summary>Gets or sets the kind of license.</summary>
        public MachineOrLicenseType LicenseType { get; set; }

        /// <summary>Gets or sets the node kind of a license: always License.</summary>
        public MachineOrLicenseType NodeType { get; set; } = MachineOrLicenseType.License;

        /// <summary>Gets or sets the node kind as text: "Local" or "Server".</summary>
        public string LicenseNodeType { get; set; }

        /// <summary>Gets or sets the machines the license is installed on ("HOST" or "HOST(SERVICE)").</summary>
        [XmlIgnore]
        public List<string> MachinesList { get; set; }

        /// <summary>Gets or sets the machine column of a grid row.</summary>
        [XmlIgnore]
        public string MachineName { get; set; }

        /// <summary>Gets or sets the node the license was installed on last.</summary>
        public string NodeName { get; set; }

        /// <summary>Gets or sets the server the license belongs to.</summary>
        public string ServerName { get; set; }

        /// <summary>Gets or sets the license server version, e.g. "v11.1"; empty for other licenses.</summary>
        public string LicenseServerVersion { get; set; } = string.Empty;

        /// <summary>Gets or sets the license group.</summary>
        public string GroupName { get; set; }

        /// <summary>Gets or sets a value indicating whether the license has expired.</summary>
        [XmlIgnore]
        public bool IsExpired { get; set; }

        /// <summary>Gets or sets a value indicating whether this is the active level of its upgrade batch.</summary>
        public bool IsActive { get; set; }

        /// <summary>Gets or sets a value indicating whether the last import added the license.</summary>
        [XmlIgnore]
        public bool IsAdded { get; set; }

        /// <summary>Gets or sets the upgrade level inside the batch; higher is newer.</summary>
        public int UpgradeIndex { get; set; }

        /// <summary>Gets or sets the path of the license file in the inventory.</summary>
        public string LicenseFilePathInInventory { get; set; }

        /// <summary>Gets or sets the features of the license.</summary>
        public List<Feature> FeaturesList { get; set; }

        /// <summary>Gets or sets the features of the license as installed.</summary>
        [XmlIgnore]
        public List<Feature> Features { get; set; }

        /// <summary>Gets or sets the name of the first feature.</summary>
        public string FeatureName { get; set; }

        /// <summary>Gets or sets the expiry date as the license file gives it.</summary>
        public string ExpiryDate { get; set; }

        /// <summary>Gets or sets the "In Use" text of the usage grid.</summary>
        [XmlIgnore]
        public string InUse
        {
            get
            {
                return this.inUse;
            }

            set
            {
                this.inUse = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("InUse"));
                }
            }
        }

        /// <summary>Gets or sets the user's comment.</summary>
        [XmlIgnore]
        public string LicenseComment { get; set; }

        /// <summary>Gets or sets the licensee company.</summary>
        public string CompanyName { get; set; }

        /// <summary>Gets or sets the part number.</summary>
        public string PartNumber { get; set; }

        #endregion
    }
}
