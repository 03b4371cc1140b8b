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
    /// The options of a license server's licenses.
    /// </summary>
    public class ServerLicenseOptionsModel : IDisposable
    {
        public IEnumerable<LicenseServerConfigurationNode> CreateServerLicenseOptions(string machineName, LicenseNode license) { throw new NotImplementedException("Issue 8"); }
        public IEnumerable<SimsciLicenseProductNode> CreateServerLicenseProductNodeDetails(string machineName, string serviceName, LicenseNode license) { throw new NotImplementedException("Issue 8"); }

        public void Dispose()
        {
        }
    }
}
