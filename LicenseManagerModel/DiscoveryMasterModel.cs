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
    /// Finds masters on the network and reads the mode of a machine.
    /// </summary>
    public class DiscoveryMasterModel
    {
        public List<string> NetworkComputers { get; private set; }
        public string ValidateMachineByRegistryReading(string machineName) { throw new NotImplementedException("Issue 9"); }
        public void FetchNetworkComputers() { throw new NotImplementedException("Issue 9"); }
    }
}
