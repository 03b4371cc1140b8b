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
        public static bool IsContainsExpiredlicense { get; internal set; }
    }
}
