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
    /// The installs of server and named-user licenses on a license server.
    /// </summary>
    public partial class LicenseServerModel
    {
        public static bool LicenseComponentNamedUserOrDevice(LicenseNode license) { throw new NotImplementedException("Issue 6"); }
        public string InstallServerLicenseFiles(Machine machine, LicenseNode license, string licenseFilePath, LicenseInstallType installType, bool updateDataModel) { throw new NotImplementedException("Issue 6"); }
        public void UpdateLicenseServerConfigOnUninstallSingleLicense(Machine machine, LicenseNode license) { throw new NotImplementedException("Issue 6"); }
    }
}
