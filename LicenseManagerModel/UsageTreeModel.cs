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
    /// The tree data of the license usage.
    /// </summary>
    public class UsageTreeModel : IDisposable
    {
        public IList<TreeViewItem> FetchUsageTreeViewData() { throw new NotImplementedException("Issue 10"); }

        public void Dispose()
        {
        }
    }
}
