namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using LicenseManagerEntity;
    using LicenseManagerLogger;
    #endregion

    /// <summary>
    /// The tree data of the purchased licenses. The captions are the forms that the view models
    /// read back: a group by its name, a component as "Comp (n)" or "Comp (Server) (n)" with n its
    /// serial numbers, a serial number as "SERIAL (n)" and a machine as "HOST (n)" or
    /// "HOST (n) (SERVICE)" with n its licenses.
    /// </summary>
    public class LicenseTreeModel
    {
        #region Public Methods

        /// <summary>
        /// Fetches the candidate purchased licenses for a machine: the active licenses of its type
        /// (a server license only when its license server version contains the machine's service
        /// version) that no machine holds yet. A server license for ANY host, and with
        /// AllowMultilpleInstallation set every license, is a candidate even when it is installed.
        /// </summary>
        /// <param name="nodeType">The node type of the machine.</param>
        /// <param name="machine">The machine.</param>
        /// <returns>The candidate licenses.</returns>
        public static ObservableCollection<LicenseNode> FetchLicenseNodesBasedOnSelectedNodeType(MachineOrLicenseType nodeType, Machine machine)
        {
            if (ManageDataModel.PurchaseLicenses == null)
            {
                return new ObservableCollection<LicenseNode>();
            }

            bool allowMultiple = ManageDataModel.LicenseConfigurationType.ToUpper(CultureInfo.InvariantCulture).Equals("TRUE");
            string serviceVersion = machine.ServiceVersion.ToUpper(CultureInfo.InvariantCulture);
            return new ObservableCollection<LicenseNode>(ManageDataModel.PurchaseLicenses.Where(
                a => a.IsActive && (a.LicenseType.Equals(nodeType) || (nodeType == MachineOrLicenseType.Server && a.LicenseType == MachineOrLicenseType.NamedUserLicense))
                && (nodeType != MachineOrLicenseType.Server || a.LicenseServerVersion.ToUpper(CultureInfo.InvariantCulture).Contains(serviceVersion))
                && (allowMultiple || !IsAssigned(a) || (nodeType == MachineOrLicenseType.Server && a.ComponentName.ToUpper(CultureInfo.InvariantCulture).Contains(LicenseMessages.ANY)))));
        }

        /// <summary>
        /// Fetches the purchase tree: all licenses, then the unassigned licenses (always the first
        /// branch) and the assigned licenses, each by group (unless the groups are hidden),
        /// component and serial number; an assigned serial number holds its machines.
        /// </summary>
        /// <param name="groupType">How the groups are shown.</param>
        /// <returns>The root of the tree.</returns>
        public IList<TreeViewItem> FetchPurchaseTreeViewData(LicenseGroupVisibleType groupType)
        {
            // An inactive level of an upgrade batch is shown only while it is installed.
            List<LicenseNode> licenses = ManageDataModel.PurchaseLicenses == null ? new List<LicenseNode>()
                : ManageDataModel.PurchaseLicenses.Where(a => a.IsActive || IsAssigned(a)).ToList();
            TreeViewItem root = NewItem("All Licenses", MachineOrLicenseType.AllType, TreeViewItemNodeType.ProductAll);
            root.SubNodes.Add(BuildBranch("Unassigned Licenses", licenses.Where(a => !IsAssigned(a)), groupType, false));
            root.SubNodes.Add(BuildBranch("Assigned Licenses", licenses.Where(IsAssigned), groupType, true));
            return new List<TreeViewItem> { root };
        }

        /// <summary>
        /// Fetches the tree of the licenses that can be installed on a machine: its candidate
        /// licenses that have not expired and that it does not hold; without a machine, every
        /// active unassigned license.
        /// </summary>
        /// <param name="groupType">How the groups are shown.</param>
        /// <param name="machine">The machine, or null.</param>
        /// <returns>The root of the tree.</returns>
        public IList<TreeViewItem> FetchNonAssignedTreeViewData(LicenseGroupVisibleType groupType, Machine machine)
        {
            IEnumerable<LicenseNode> licenses;
            if (machine == null)
            {
                licenses = (ManageDataModel.NonAssignedLicenses ?? new List<LicenseNode>()).Where(a => a.IsActive);
            }
            else
            {
                string machineKey = LicenseManagerUtility.FetchTheMachineName(machine);
                licenses = FetchLicenseNodesBasedOnSelectedNodeType(machine.NodeType, machine).Where(a => !IsAssigned(a) || !a.MachinesList.Contains(machineKey));
            }

            return new List<TreeViewItem> { BuildBranch("Unassigned Licenses", licenses.Where(a => !a.IsExpired), groupType, false) };
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Builds a caption that counts the node's contents: "VALUE (n)".
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="count">The count.</param>
        /// <returns>The caption.</returns>
        internal static string Caption(string value, int count)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} ({1})", value, count);
        }

        /// <summary>
        /// Builds the caption of a machine: "HOST (n)", or "HOST (n) (SERVICE)" for a server.
        /// </summary>
        /// <param name="host">The host name.</param>
        /// <param name="serviceName">The service name of a server; null for other machines.</param>
        /// <param name="licenseCount">The number of licenses the machine holds.</param>
        /// <returns>The caption.</returns>
        internal static string MachineCaption(string host, string serviceName, int licenseCount)
        {
            string caption = Caption(host, licenseCount);
            return serviceName == null ? caption : caption + " (" + serviceName + ")";
        }

        /// <summary>
        /// Builds the node of a license at a serial number level: "SERIAL (n)", red when expired.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <param name="level">The level.</param>
        /// <param name="count">The count shown in the caption.</param>
        /// <returns>The node.</returns>
        internal static TreeViewItem SerialItem(LicenseNode license, TreeViewItemNodeType level, int count)
        {
            TreeViewItem item = NewItem(Caption(license.SerialNumber, count), license.LicenseType, level);
            item.Description = license.LicenseFilePathInInventory;
            item.ItemColor = license.IsExpired ? "Red" : null;
            return item;
        }

        /// <summary>
        /// Tells whether a license is installed on a machine.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <returns>True when it is.</returns>
        internal static bool IsAssigned(LicenseNode license)
        {
            return license.MachinesList != null && license.MachinesList.Count > 0;
        }

        /// <summary>
        /// Builds a tree node.
        /// </summary>
        /// <param name="caption">The caption.</param>
        /// <param name="itemType">The node kind.</param>
        /// <param name="level">The level.</param>
        /// <returns>The node.</returns>
        internal static TreeViewItem NewItem(string caption, MachineOrLicenseType itemType, TreeViewItemNodeType level)
        {
            return new TreeViewItem { ItemValue = caption, ItemType = itemType, ItemLevelType = level };
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the branch of the unassigned or the assigned licenses.
        /// </summary>
        /// <param name="caption">The caption of the branch.</param>
        /// <param name="licenses">The licenses of the branch.</param>
        /// <param name="groupType">How the groups are shown.</param>
        /// <param name="assigned">True for the assigned licenses.</param>
        /// <returns>The branch.</returns>
        private static TreeViewItem BuildBranch(string caption, IEnumerable<LicenseNode> licenses, LicenseGroupVisibleType groupType, bool assigned)
        {
            TreeViewItem branch = NewItem(caption, MachineOrLicenseType.AllType, assigned ? TreeViewItemNodeType.AssignedAll : TreeViewItemNodeType.NonAssignedAll);
            if (groupType == LicenseGroupVisibleType.None || ManageDataModel.LicenseGroups == null)
            {
                AddComponents(branch, licenses, assigned);
            }
            else
            {
                AddGroups(branch, string.Empty, licenses.ToList(), assigned);
            }

            return branch;
        }

        /// <summary>
        /// Adds the groups of a parent group (the top groups for an empty name), each with its
        /// child groups and the components of its own licenses.
        /// </summary>
        /// <param name="parent">The parent node.</param>
        /// <param name="parentGroupName">The parent group name.</param>
        /// <param name="licenses">The licenses of the branch.</param>
        /// <param name="assigned">True for the assigned licenses.</param>
        private static void AddGroups(TreeViewItem parent, string parentGroupName, List<LicenseNode> licenses, bool assigned)
        {
            foreach (LicenseGroup group in ManageDataModel.LicenseGroups.Where(a => string.Equals(a.ParentGroupName ?? string.Empty, parentGroupName, StringComparison.OrdinalIgnoreCase)))
            {
                TreeViewItem item = NewItem(group.GroupName, MachineOrLicenseType.AllType, assigned ? TreeViewItemNodeType.AssignedGroup : TreeViewItemNodeType.NonAssignedGroup);
                AddGroups(item, group.GroupName, licenses, assigned);
                AddComponents(item, licenses.Where(a => string.Equals(a.GroupName, group.GroupName, StringComparison.OrdinalIgnoreCase)), assigned);
                parent.SubNodes.Add(item);
            }
        }

        /// <summary>
        /// Adds a node for each component and license type, with a node for each of its serial
        /// numbers; an assigned serial number holds a node for each machine it is installed on.
        /// </summary>
        /// <param name="parent">The parent node.</param>
        /// <param name="licenses">The licenses.</param>
        /// <param name="assigned">True for the assigned licenses.</param>
        private static void AddComponents(TreeViewItem parent, IEnumerable<LicenseNode> licenses, bool assigned)
        {
            foreach (IGrouping<string, LicenseNode> component in licenses.GroupBy(a => a.ComponentName + "\n" + a.LicenseType))
            {
                LicenseNode first = component.First();
                TreeViewItem item = NewItem(null, first.LicenseType, assigned ? TreeViewItemNodeType.AssignedFeature : TreeViewItemNodeType.NonAssignedFeature);
                foreach (LicenseNode license in component)
                {
                    // The specific-license level finds its license by the serial number shown.
                    license.SelectedSerialNumber = license.SerialNumber;
                    TreeViewItem serial = SerialItem(license, assigned ? TreeViewItemNodeType.AssignedSerial : TreeViewItemNodeType.NonAssignedSerial, assigned ? license.MachinesList.Count : 0);
                    if (assigned)
                    {
                        foreach (string machineKey in license.MachinesList)
                        {
                            int licenseCount = ManageDataModel.AssignedLicenses.Count(a => a.MachinesList.Contains(machineKey));
                            string[] parts = machineKey.TrimEnd(')').Split('(');
                            serial.SubNodes.Add(NewItem(MachineCaption(parts[0], parts.Length > 1 ? parts[1] : null, licenseCount), license.LicenseType, TreeViewItemNodeType.SpecificLicense));
                        }
                    }

                    item.SubNodes.Add(serial);
                }

                item.ItemValue = Caption(first.LicenseNodeType == "Server" ? first.ComponentName + " (Server)" : first.ComponentName, item.SubNodes.Count);
                parent.SubNodes.Add(item);
            }
        }

        #endregion
    }
}
