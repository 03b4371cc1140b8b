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
    /// The order of the licenses installed on a machine.
    /// </summary>
    public partial class LicenseDataModel
    {
        public string UpdateLicensesByOrder(Machine machine, IEnumerable<LicenseNode> licenses) { throw new NotImplementedException("Issue 6"); }
    }
}
