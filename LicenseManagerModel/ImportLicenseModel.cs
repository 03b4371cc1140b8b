namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Text;
    using LicenseManagerEntity;
    #endregion

    /// <summary>
    /// What the license import found.
    /// </summary>
    public static class ImportLicenseModel
    {
        /// <summary>
        /// Gets a value indicating whether the last import read an expired license; the import
        /// (LicenseModel.CreateNonAssignedLicenseNodes) sets it.
        /// </summary>
        public static bool IsContainsExpiredlicense { get; internal set; }
    }
}
