namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;
    using LicenseManagerEntity;
    using LicenseManagerModel.XmlSerializerBase;
    #endregion

    /// <summary>
    /// A session of queries of the stored machines.
    /// </summary>
    public class MachineDataModel : IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Fetches every machine and license server of the site.
        /// </summary>
        /// <returns>The machines.</returns>
        public ObservableCollection<Machine> FetchAllMachineNodes()
        {
            return new ObservableCollection<Machine>(ManageDataModel.ReadMachines());
        }

        /// <summary>
        /// Fetches the machine record of a name (any letter case) and node type.
        /// </summary>
        /// <param name="machineName">The machine name.</param>
        /// <param name="nodeType">The node type.</param>
        /// <returns>The machine, or null when the machine is not managed as that type.</returns>
        public Machine FetchMachineByMachineName(string machineName, MachineOrLicenseType nodeType)
        {
            return ManageDataModel.ReadMachines().FirstOrDefault(a => a.NodeType == nodeType
                && (string.Equals(a.MachineName, machineName, StringComparison.OrdinalIgnoreCase) || string.Equals(LicenseManagerUtility.FetchTheMachineName(a), machineName, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Fetches the license server on a machine whose version the license needs.
        /// </summary>
        /// <param name="machineName">The machine name.</param>
        /// <param name="nodeType">The node type (a license server).</param>
        /// <param name="licenseServerVersion">The license server version of the license, e.g. "v11.1".</param>
        /// <returns>The server, or null.</returns>
        public Machine FetchSimsciMachineByMachineName(string machineName, MachineOrLicenseType nodeType, string licenseServerVersion)
        {
            return ManageDataModel.FetchValidConfiguredServer(machineName, licenseServerVersion, new StringBuilder());
        }

        /// <summary>
        /// Fetches the AllowMultilpleInstallation setting of the license configuration.
        /// </summary>
        /// <returns>"True" (any case) when an installed license may be installed again; "False" when it is not set.</returns>
        public string FetchLicenseConfigurationType()
        {
            XElement setting = DataFile.Load(ManageDataModel.ConfigurationFile, "Configuration").Root.Element("AllowMultilpleInstallation");
            return setting == null ? "False" : setting.Value;
        }

        /// <summary>
        /// Ends the session.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
