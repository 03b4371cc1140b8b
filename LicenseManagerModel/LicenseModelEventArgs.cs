namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    #endregion

    /// <summary>
    /// The data of the import events of the license model.
    /// </summary>
    public class LicenseModelEventArgs : EventArgs
    {
        /// <summary>Gets or sets the component of the imported license.</summary>
        public string ComponentName { get; set; }

        /// <summary>Gets or sets the serial number of the imported license.</summary>
        public string SerialNumber { get; set; }

        /// <summary>Gets or sets the number of licenses in the import.</summary>
        public int MaxValue { get; set; }

        /// <summary>Gets or sets the number of licenses imported so far.</summary>
        public int CurrentValue { get; set; }
    }
}
