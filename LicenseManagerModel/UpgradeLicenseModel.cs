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
    /// A session of license upgrades.
    /// </summary>
    public class UpgradeLicenseModel : IDisposable
    {
        public string ManageUpgradeForAssignedLicense(Machine machine, LicenseNode currentLicense, LicenseNode replacement) { throw new NotImplementedException("Issue 7"); }
        public string UpdateLicenseActiveStatus(LicenseNode oldLicense, LicenseNode replacement) { throw new NotImplementedException("Issue 7"); }
        public string UpdateLicensesStatus(ObservableCollection<LicenseNode> otherLicenses, LicenseNode license) { throw new NotImplementedException("Issue 7"); }

        public void Dispose()
        {
        }
    }
}
