namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using LicenseManagerEntity;
    #endregion

    /// <summary>
    /// The tree data of the license usage: all machines, then the servers and the plain machines,
    /// each machine ("HOST (n)" or "HOST (n) (SERVICE)") with its components ("Comp (n)") and
    /// their serial numbers ("SERIAL (n)", n its features).
    /// </summary>
    public class UsageTreeModel : IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Fetches the usage tree.
        /// </summary>
        /// <returns>The root of the tree.</returns>
        public IList<TreeViewItem> FetchUsageTreeViewData()
        {
            return MachineTreeModel.BuildMachineHierarchy(ManageDataModel.MachinesCollection, machine =>
            {
                List<LicenseNode> licenses = MachineTreeModel.FetchInstalledLicenses(machine);
                string serviceName = machine.NodeType == MachineOrLicenseType.Server ? machine.ServiceName : null;
                TreeViewItem item = MachineTreeModel.MachineItem(machine, LicenseTreeModel.MachineCaption(machine.MachineName, serviceName, licenses.Count), licenses.Count);
                foreach (IGrouping<string, LicenseNode> component in licenses.GroupBy(a => a.ComponentName + "\n" + a.LicenseType))
                {
                    TreeViewItem componentItem = LicenseTreeModel.NewItem(LicenseTreeModel.Caption(component.First().ComponentName, component.Count()), component.First().LicenseType, TreeViewItemNodeType.Component);
                    foreach (LicenseNode license in component)
                    {
                        componentItem.SubNodes.Add(LicenseTreeModel.SerialItem(license, TreeViewItemNodeType.SerialNumber, license.FeaturesList == null ? 0 : license.FeaturesList.Count));
                    }

                    item.SubNodes.Add(componentItem);
                }

                return item;
            });
        }

        /// <summary>
        /// Releases the model.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
