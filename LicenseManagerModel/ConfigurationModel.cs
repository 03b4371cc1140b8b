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
    /// The configuration of this PC: its mode in the registry, its node configuration and the grid column layout in isolated storage.
    /// </summary>
    public partial class ConfigurationModel
    {
        public bool IsColumnConfigurationExist { get { throw new NotImplementedException("Issue 4"); } }
        public IEnumerable<GridColumn> IsolatedStorageGridColumnRead() { throw new NotImplementedException("Issue 4"); }
        public void IsolatedStorageForGridColum(IEnumerable<GridColumn> columns) { throw new NotImplementedException("Issue 4"); }
    }
}
