namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Microsoft.Win32;
    #endregion

    /// <summary>
    /// Finds masters on the network and reads the mode of a machine.
    /// </summary>
    public class DiscoveryMasterModel
    {
        #region Properties

        /// <summary>
        /// Gets the computers found on the network by FetchNetworkComputers.
        /// </summary>
        public List<string> NetworkComputers { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads the License Manager mode of a machine from its registry: the local registry for
        /// this PC, the remote registry for another machine.
        /// </summary>
        /// <param name="machineName">The machine name.</param>
        /// <returns>The mode (Master, Client, None ...); empty when the machine has none.</returns>
        public string ValidateMachineByRegistryReading(string machineName)
        {
            using (RegistryKey baseKey = SingleNodeModel.IsThisMachine(machineName)
                ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)
                : RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, machineName))
            using (RegistryKey key = baseKey.OpenSubKey(ConfigurationModel.RegistryKeyPath))
            {
                return key == null ? string.Empty : Convert.ToString(key.GetValue(ConfigurationModel.ModeValueName), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Fetches the computers of every domain and workgroup of the network into NetworkComputers.
        /// </summary>
        public void FetchNetworkComputers()
        {
            this.NetworkComputers = SingleNodeModel.FetchAllDomains().SelectMany(SingleNodeModel.FetchMachinesByDomain).ToList();
        }

        #endregion
    }
}
