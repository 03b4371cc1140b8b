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
    /// The license groups.
    /// </summary>
    public partial class LicenseModel
    {
        public string AddLicenseGroup(string groupName, string parentGroupName) { throw new NotImplementedException("Issue 4"); }
        public string DeleteLicenseGroup(string groupName) { throw new NotImplementedException("Issue 4"); }
        public string RenameLicenseGroup(string oldName, string newName) { throw new NotImplementedException("Issue 4"); }
    }
}
