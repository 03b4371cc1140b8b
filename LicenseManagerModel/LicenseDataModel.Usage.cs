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
    /// The usage of the licenses on a license server.
    /// </summary>
    public partial class LicenseDataModel
    {
        public ObservableCollection<LicenseServerUsage> FetchLicenseServerUsage2(LicenseNode license, string serverName, ref string error) { throw new NotImplementedException("Issue 8"); }
    }
}
