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
    /// The tree data of the purchased licenses.
    /// </summary>
    public class LicenseTreeModel
    {
        public IList<TreeViewItem> FetchPurchaseTreeViewData(LicenseGroupVisibleType groupType) { throw new NotImplementedException("Issue 10"); }
        public IList<TreeViewItem> FetchNonAssignedTreeViewData(LicenseGroupVisibleType groupType, Machine machine) { throw new NotImplementedException("Issue 10"); }
        public static ObservableCollection<LicenseNode> FetchLicenseNodesBasedOnSelectedNodeType(MachineOrLicenseType nodeType, Machine machine) { throw new NotImplementedException("Issue 10"); }
    }
}
