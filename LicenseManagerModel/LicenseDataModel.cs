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
    /// A session of queries and edits of the stored licenses.
    /// </summary>
    public partial class LicenseDataModel : IDisposable
    {
        public IEnumerable<LicenseNode> FetchAllLicenseNodes() { return ManageDataModel.ReadLicenses(); }
        public IEnumerable<LicenseNode> FetchLicenseBySerialNumber(MachineOrLicenseType licenseType, string serialNumber) { throw new NotImplementedException("Issue 4"); }
        public LicenseNode FetchLicense(MachineOrLicenseType licenseType, string serialNumber) { throw new NotImplementedException("Issue 4"); }
        public LicenseNode FetchLicenseByLicensePath(string licensePath) { throw new NotImplementedException("Issue 4"); }
        public LicenseNode FetchLicenseWithComponent(MachineOrLicenseType licenseType, string serialNumber) { throw new NotImplementedException("Issue 4"); }
        public ObservableCollection<LicenseNode> FetchLicenseByMachineName(string machineName, MachineOrLicenseType nodeType) { throw new NotImplementedException("Issue 4"); }
        public string UpdateGroupNameInComponent(ObservableCollection<LicenseNode> licenses, MachineOrLicenseType licenseType, string groupName) { throw new NotImplementedException("Issue 4"); }
        public string UpdateParentGroupName(string groupName, string parentGroupName) { throw new NotImplementedException("Issue 4"); }
        public string UpdateLicenseComment(string componentName, string serialNumber, MachineOrLicenseType licenseType, string comment) { throw new NotImplementedException("Issue 4"); }

        public void Dispose()
        {
        }
    }
}
