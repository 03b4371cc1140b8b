namespace LicenseManagerModel
{
    #region Using directives.
    using Microsoft.Win32;
    #endregion

    /// <summary>
    /// The mode and the node configuration of this PC, kept in the registry.
    /// </summary>
    public partial class ConfigurationModel
    {
        #region Constants

        /// <summary>
        /// The key of the License Manager under HKEY_LOCAL_MACHINE, which another machine reads
        /// through its remote registry.
        /// </summary>
        internal const string RegistryKeyPath = @"SOFTWARE\Ixvoto\LicenseManager";

        /// <summary>The value that holds the mode of this PC (Master, Client, None ...).</summary>
        internal const string ModeValueName = "Mode";

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates the registry entry for Client or Master or Installer mode.
        /// </summary>
        /// <param name="mode">The mode, e.g. the name of a ConfigurationModeType.</param>
        public void CreateModeRegistryEntry(string mode)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryKeyPath))
            {
                key.SetValue(ModeValueName, mode ?? string.Empty);
            }
        }

        /// <summary>
        /// Creates the node configuration: the master node this PC works with and the group
        /// status on the master node.
        /// </summary>
        /// <param name="masterNodeName">The master node name; empty for none.</param>
        /// <param name="groupStatus">The name of a LicenseGroupVisibleType.</param>
        public void CreateNodeConfiguration(string masterNodeName, string groupStatus)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryKeyPath))
            {
                key.SetValue("MasterNode", masterNodeName ?? string.Empty);
                key.SetValue("GroupStatus", groupStatus ?? string.Empty);
            }
        }

        #endregion
    }
}
