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
    /// A session of queries of the stored machines.
    /// </summary>
    public class MachineDataModel : IDisposable
    {
        public ObservableCollection<Machine> FetchAllMachineNodes() { throw new NotImplementedException("Issue 4"); }
        public Machine FetchMachineByMachineName(string machineName, MachineOrLicenseType nodeType) { throw new NotImplementedException("Issue 4"); }
        public Machine FetchSimsciMachineByMachineName(string machineName, MachineOrLicenseType nodeType, string licenseServerVersion) { throw new NotImplementedException("Issue 4"); }
        public string FetchLicenseConfigurationType() { throw new NotImplementedException("Issue 4"); }

        public void Dispose()
        {
        }
    }
}
