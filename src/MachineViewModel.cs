namespace LicenseManagerViewModel
{
    #region Using directives.
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ElleLix.Diagnostics;
    using LicenseManagerEntity;
    using LicenseManagerModel;
    #endregion

    /// <summary>
    /// Keeps the machine and the license selected in the machine trees of the System tab, for the
    /// other view models to act on.
    /// </summary>
    public class MachineViewModel
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MachineViewModel"/> class, which follows
        /// the selections of the machine trees.
        /// </summary>
        public MachineViewModel()
        {
            TreeViewModel.MachineTreeSelectionChangedHandler += this.TreeViewModel_MachineTreeSelectionChangedHandler;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the machine selected in the machine tree.
        /// </summary>
        public static Machine SelectedMachine { get; private set; }

        /// <summary>
        /// Gets or sets the machine chosen in the assign-to-node tree.
        /// </summary>
        public static Machine SelectedAssignToNodeMachine { get; set; }

        /// <summary>
        /// Gets the license selected under a machine in the machine tree.
        /// </summary>
        public static LicenseNode ManageLicenseFromSystem { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the license-server configuration grid holds an
        /// edit that is not committed yet.
        /// </summary>
        public static bool LicenseServerConfigGridCellValueChanged { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Fetches the nodes of a host that take licenses of a type: its license servers for a
        /// named-user license, else its nodes of that type.
        /// </summary>
        /// <param name="machineName">The host name.</param>
        /// <param name="licenseType">The license type.</param>
        /// <returns>The nodes, in the order they are configured.</returns>
        public static IEnumerable<Machine> FetchMachineNodesWithChilds(string machineName, MachineOrLicenseType licenseType)
        {
            MachineOrLicenseType nodeType = licenseType == MachineOrLicenseType.NamedUserLicense ? MachineOrLicenseType.Server : licenseType;
            return (ManageDataModel.MachinesCollection ?? Enumerable.Empty<Machine>()).Where(a => string.Equals(a.MachineName, machineName, StringComparison.OrdinalIgnoreCase) && a.NodeType == nodeType).ToList();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Finds the stored machine whose key ("HOST" or "HOST(SERVICE)") is the caption of the
        /// machine level above or at a tree node.
        /// </summary>
        /// <param name="node">The selected node.</param>
        /// <param name="levelType">Reads the level of a node.</param>
        /// <param name="caption">Reads the caption of a node.</param>
        /// <returns>The machine, or null when the node is not under a machine.</returns>
        private static Machine FetchMachineOfNode(TreeViewModel node, Func<TreeViewModel, TreeViewItemNodeType> levelType, Func<TreeViewModel, string> caption)
        {
            while (node != null && levelType(node) != TreeViewItemNodeType.Node)
            {
                node = node.ParentNode;
            }

            if (node == null || ManageDataModel.MachinesCollection == null)
            {
                return null;
            }

            string machineKey = caption(node);
            return ManageDataModel.MachinesCollection.FirstOrDefault(a => LicenseManagerUtility.FetchTheMachineName(a) == machineKey);
        }

        /// <summary>
        /// Takes the machine, and the license under it, from the node selected in a machine tree.
        /// </summary>
        /// <param name="sender">The selected tree node.</param>
        /// <param name="e">The event data.</param>
        private void TreeViewModel_MachineTreeSelectionChangedHandler(object sender, EventArgs e)
        {
            TreeViewModel selectedNode = sender as TreeViewModel;
            if (selectedNode == null)
            {
                return;
            }

            if (selectedNode.MachineNode != null)
            {
                SelectedMachine = FetchMachineOfNode(selectedNode, a => a.MachineNode.LevelType, a => a.MachineTreeRootName);
                ManageLicenseFromSystem = null;
                if (SelectedMachine != null && selectedNode.MachineNode.LevelType == TreeViewItemNodeType.SerialNumber && ManageDataModel.AssignedLicenses != null)
                {
                    string serialNumber = LicenseManagerUtility.FetchTheSerialNumberValue(selectedNode.MachineTreeRootName);
                    string machineKey = LicenseManagerUtility.FetchTheMachineName(SelectedMachine);
                    ManageLicenseFromSystem = ManageDataModel.AssignedLicenses.FirstOrDefault(a => a.SerialNumber == serialNumber && a.MachinesList.Contains(machineKey));
                }

                LicenseManagerLogger2.LogInfo("MachineViewModel: machine tree selection changed.");
            }
            else if (selectedNode.MachineAssignToNode != null)
            {
                SelectedAssignToNodeMachine = FetchMachineOfNode(selectedNode, a => a.MachineAssignToNode.LevelType, a => a.MachineAssignToNodeTreeRootName);
            }
        }

        #endregion
    }
}
