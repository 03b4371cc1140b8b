namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.DirectoryServices;
    using System.IO;
    using System.Linq;
    using System.Security.Principal;
    using System.ServiceProcess;
    using LicenseManagerEntity;
    using Microsoft.Win32;
    #endregion

    /// <summary>
    /// This PC as a single node, and the domains and machines of the network.
    /// </summary>
    public class SingleNodeModel : IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Checks whether this PC can be configured as single node: no other machine is configured
        /// in the data of this License Manager.
        /// </summary>
        /// <returns>True if this PC can be configured as single node.</returns>
        public static bool CanTurnAsSingleNode()
        {
            return ManageDataModel.ReadMachines().All(a => IsThisMachine(a.MachineName));
        }

        /// <summary>
        /// Fetches all domains (and workgroups) of the network.
        /// </summary>
        /// <returns>The domain names.</returns>
        public static IEnumerable<string> FetchAllDomains()
        {
            using (DirectoryEntry network = new DirectoryEntry("WinNT:"))
            {
                return network.Children.Cast<DirectoryEntry>().Select(NameOf).ToList();
            }
        }

        /// <summary>
        /// Fetches the machines of a domain.
        /// </summary>
        /// <param name="domain">The domain name.</param>
        /// <returns>The machine names.</returns>
        public static ObservableCollection<string> FetchMachinesByDomain(string domain)
        {
            using (DirectoryEntry domainEntry = new DirectoryEntry("WinNT://" + domain))
            {
                domainEntry.Children.SchemaFilter.Add("Computer");
                return new ObservableCollection<string>(domainEntry.Children.Cast<DirectoryEntry>().Select(NameOf));
            }
        }

        /// <summary>
        /// Checks whether the current user is an administrator on a machine: on this PC by the
        /// user's role, on another machine by access to its administrative share.
        /// </summary>
        /// <param name="machineName">The machine name.</param>
        /// <returns>True if the user is an administrator on the machine.</returns>
        public static bool ValidateAdminOrNotForMachine(string machineName)
        {
            if (IsThisMachine(machineName))
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }

            return Directory.Exists(@"\\" + machineName + @"\ADMIN$");
        }

        /// <summary>
        /// Adds a machine to the single node configuration, with its license path: the License
        /// folder of the data root on this PC, and the same folder through the administrative
        /// share (\\HOST\C$\...) of another machine. A machine already configured stays as it is.
        /// </summary>
        /// <param name="machineName">The machine name.</param>
        public void AddMachinesOnSingleNodeConfiguration(string machineName)
        {
            List<Machine> machines = ManageDataModel.ReadMachines();
            if (machines.Any(a => a.NodeType == MachineOrLicenseType.Machine && string.Equals(a.MachineName, machineName, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            string licenseFilePath = Path.Combine(LicenseManagerUtility.ApplicationRunningPath, "License");
            bool remoteMachine = !IsThisMachine(machineName);
            if (remoteMachine)
            {
                licenseFilePath = @"\\" + machineName + @"\" + licenseFilePath.Replace(':', '$');
            }
            else
            {
                Directory.CreateDirectory(licenseFilePath);
            }

            machines.Add(new Machine { MachineName = machineName, NodeType = MachineOrLicenseType.Machine, LicenseFilePath = licenseFilePath, RemoteMachine = remoteMachine });
            ManageDataModel.WriteMachines(machines);
        }

        /// <summary>
        /// Removes the license servers of this PC whose service is not installed.
        /// </summary>
        public void RemoveInvalidServicesRelatedServerMachines()
        {
            List<Machine> machines = ManageDataModel.ReadMachines();
            List<Machine> invalidServers = machines.Where(a => a.NodeType == MachineOrLicenseType.Server && IsThisMachine(a.MachineName)
                && !ServiceController.GetServices().Any(service => string.Equals(service.ServiceName, a.ServiceName, StringComparison.OrdinalIgnoreCase))).ToList();
            if (invalidServers.Count > 0)
            {
                ManageDataModel.WriteMachines(machines.Except(invalidServers));
            }
        }

        /// <summary>
        /// Turns this PC into a single node: enters it with its license path, checks its licenses
        /// and keeps the mode.
        /// </summary>
        /// <returns>The message for the user.</returns>
        public string TurnAsSingleNode()
        {
            return MachineModel.TurnThisMachine(ConfigurationModeType.None, "License Manager is configured as Single Node.");
        }

        /// <summary>
        /// Releases the model.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Reads the supported products installed on this PC: every key under the maker's key
        /// HKEY_LOCAL_MACHINE\SOFTWARE\Ixvoto other than the License Manager's own.
        /// </summary>
        /// <returns>The products.</returns>
        internal static List<Product> FetchInstalledProducts()
        {
            using (RegistryKey makerKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Ixvoto"))
            {
                return makerKey == null ? new List<Product>() : makerKey.GetSubKeyNames()
                    .Where(a => !string.Equals(a, "LicenseManager", StringComparison.OrdinalIgnoreCase)).Select(a => new Product { ProductName = a }).ToList();
            }
        }

        /// <summary>
        /// Tells whether a machine name is this PC.
        /// </summary>
        /// <param name="machineName">The machine name.</param>
        /// <returns>True for this PC.</returns>
        internal static bool IsThisMachine(string machineName)
        {
            return string.Equals(machineName, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gives the name of a directory entry and releases it.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns>Its name.</returns>
        private static string NameOf(DirectoryEntry entry)
        {
            using (entry)
            {
                return entry.Name;
            }
        }

        #endregion
    }
}
