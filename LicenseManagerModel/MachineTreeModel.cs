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
    /// The tree data of the machines.
    /// </summary>
    public class MachineTreeModel : IDisposable
    {
        public IList<TreeViewItem> FetchMachineTreeViewData() { throw new NotImplementedException("Issue 10"); }
        public IList<TreeViewItem> FetchAssignToNodeMachineTreeViewData(LicenseNode selectedNode) { throw new NotImplementedException("Issue 10"); }

        public void Dispose()
        {
        }
    }
}
