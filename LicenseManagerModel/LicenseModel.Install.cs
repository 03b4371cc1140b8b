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
    /// The assignment of licenses to machines, and their removal from license files.
    /// </summary>
    public partial class LicenseModel
    {
        public string UpdateLicenseDataModel(Machine machine, LicenseNode license, bool assign) { throw new NotImplementedException("Issue 6"); }
        public string UpdateMachineDataModel(Machine machine) { throw new NotImplementedException("Issue 6"); }
        public string DeleteAndUpdateSelectedLicenseContent(LicenseNode license, Machine machine) { throw new NotImplementedException("Issue 6"); }
        public string DeleteTheSelectedLicenseRelatedFile(LicenseNode license, Machine machine) { throw new NotImplementedException("Issue 6"); }
    }
}
