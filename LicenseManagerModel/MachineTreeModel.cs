namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using LicenseManagerEntity;
    #endregion

    /// <summary>
    /// The tree data of the machines: all machines, then the servers and the plain machines
    /// ("clients"). A machine's caption in the machine trees is its key, "HOST" or "HOST(SERVICE)".
    /// </summary>
    public class MachineTreeModel : IDisposable
    {
        #region Constants

        /// <summary>The folder of the tree icons, as the legend names it.</summary>
        private const string ImageFolder = "..\\Images\\";

        #endregion

        #region Public Methods

        /// <summary>
        /// Fetches the machine tree; each machine holds the licenses installed on it, at the
        /// serial number level.
        /// </summary>
        /// <returns>The root of the tree.</returns>
        public IList<TreeViewItem> FetchMachineTreeViewData()
        {
            return BuildMachineHierarchy(ManageDataModel.MachinesCollection, machine =>
            {
                List<LicenseNode> licenses = FetchInstalledLicenses(machine);
                TreeViewItem item = MachineItem(machine, LicenseManagerUtility.FetchTheMachineName(machine), licenses.Count);
                foreach (LicenseNode license in licenses)
                {
                    item.SubNodes.Add(LicenseTreeModel.SerialItem(license, TreeViewItemNodeType.SerialNumber, license.FeaturesList == null ? 0 : license.FeaturesList.Count));
                }

                return item;
            });
        }

        /// <summary>
        /// Fetches the tree of the machines a license can be assigned to: those of its type, and
        /// for a server license the servers whose service version its license server version
        /// contains.
        /// </summary>
        /// <param name="selectedNode">The license to assign.</param>
        /// <returns>The root of the tree.</returns>
        public IList<TreeViewItem> FetchAssignToNodeMachineTreeViewData(LicenseNode selectedNode)
        {
            IEnumerable<Machine> machines = ((IEnumerable<Machine>)ManageDataModel.MachinesCollection ?? Enumerable.Empty<Machine>()).Where(
                a => a.NodeType.Equals(selectedNode.LicenseType == MachineOrLicenseType.NamedUserLicense ? MachineOrLicenseType.Server : selectedNode.LicenseType)
                && (a.NodeType != MachineOrLicenseType.Server || selectedNode.LicenseServerVersion.ToUpper(CultureInfo.InvariantCulture).Contains(a.ServiceVersion.ToUpper(CultureInfo.InvariantCulture))));
            return BuildMachineHierarchy(machines, machine => MachineItem(machine, LicenseManagerUtility.FetchTheMachineName(machine), FetchInstalledLicenses(machine).Count));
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
        /// Builds the machine hierarchy: all machines, then the servers (every machine that is not
        /// a plain machine) and the plain machines.
        /// </summary>
        /// <param name="machines">The machines, in their order.</param>
        /// <param name="machineItem">Builds the node of a machine.</param>
        /// <returns>The root of the tree.</returns>
        internal static IList<TreeViewItem> BuildMachineHierarchy(IEnumerable<Machine> machines, Func<Machine, TreeViewItem> machineItem)
        {
            TreeViewItem root = LicenseTreeModel.NewItem("All", MachineOrLicenseType.AllType, TreeViewItemNodeType.AllItems);
            TreeViewItem servers = LicenseTreeModel.NewItem("Servers", MachineOrLicenseType.Server, TreeViewItemNodeType.Server);
            TreeViewItem clients = LicenseTreeModel.NewItem("Clients", MachineOrLicenseType.Local, TreeViewItemNodeType.Client);
            root.ImagePath = ImageFolder + "Site.png";
            servers.ImagePath = clients.ImagePath = ImageFolder + "System.png";
            foreach (Machine machine in machines ?? Enumerable.Empty<Machine>())
            {
                (machine.NodeType == MachineOrLicenseType.Local ? clients : servers).SubNodes.Add(machineItem(machine));
            }

            root.SubNodes.Add(servers);
            root.SubNodes.Add(clients);
            return new List<TreeViewItem> { root };
        }

        /// <summary>
        /// Builds the node of a machine: its icon (remote, or online or offline, with or without
        /// licenses), the status icon of a server's service, and red when it holds invalid
        /// licenses.
        /// </summary>
        /// <param name="machine">The machine.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="licenseCount">The number of licenses installed on it.</param>
        /// <returns>The node.</returns>
        internal static TreeViewItem MachineItem(Machine machine, string caption, int licenseCount)
        {
            string licenses = licenseCount > 0 ? "licenses-installed" : "no-licenses-installed";
            TreeViewItem item = LicenseTreeModel.NewItem(caption, machine.NodeType, TreeViewItemNodeType.Node);
            item.ImagePath = ImageFolder + (machine.RemoteMachine ? "Remote-Machine-" + licenses : "Physical-Machine-" + licenses + (machine.ConnectionState ? "-online" : "-offline")) + ".png";
            item.RemoteMachine = machine.RemoteMachine || !machine.ConnectionState;
            item.ItemColor = machine.HasInvalidLicense ? "Red" : null;
            if (machine.NodeType == MachineOrLicenseType.Server)
            {
                // The service of a machine that can't be reached is not asked.
                bool running = !item.RemoteMachine && LicenseServerModel.ServerServiceStatusResult(machine).ToUpper(CultureInfo.InvariantCulture).Equals("RUNNING");
                item.ServerStatus = ImageFolder + (running ? "License-server-launched.png" : "License-server-stopped.png");
            }

            return item;
        }

        /// <summary>
        /// Fetches the licenses installed on a machine.
        /// </summary>
        /// <param name="machine">The machine.</param>
        /// <returns>The licenses.</returns>
        internal static List<LicenseNode> FetchInstalledLicenses(Machine machine)
        {
            string machineKey = LicenseManagerUtility.FetchTheMachineName(machine);
            return ManageDataModel.AssignedLicenses == null ? new List<LicenseNode>() : ManageDataModel.AssignedLicenses.Where(a => a.MachinesList.Contains(machineKey)).ToList();
        }

        #endregion
    }
}
