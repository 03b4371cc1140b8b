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
    /// A session of installs and uninstalls of license files on machines.
    /// </summary>
    public class InstallLicenseModel : IDisposable
    {
        public int VerifyProceedForAppend(Machine machine, LicenseNode license) { throw new NotImplementedException("Issue 6"); }
        public static string InstallLicenseFileBasedOnMachineType(Machine machine, LicenseNode license, string licenseFilePath, LicenseInstallType installType, bool updateDataModel) { throw new NotImplementedException("Issue 6"); }
        public static string InstallNonServerLicenseFiles(Machine machine, LicenseNode license, string licenseFilePath, LicenseInstallType installType, bool updateDataModel) { throw new NotImplementedException("Issue 6"); }
        public string UninstallAllLicensesFromSelectedMachine(Machine machine, ObservableCollection<LicenseNode> licenses) { throw new NotImplementedException("Issue 6"); }
        public string RemoveComponentFromInstalledFile(LicenseNode license, Machine machine) { throw new NotImplementedException("Issue 6"); }
        public void RemoveExistingFileAndUpdateDataModelOnOverwrite(Machine machine) { throw new NotImplementedException("Issue 6"); }
        public static string UpdateTheServerConfigurationFileInOverwrite(Machine machine, LicenseNode license) { throw new NotImplementedException("Issue 6"); }
        public IEnumerable<LicenseNode> FetchInstalledObjectsFromLicenseFile(Machine machine, LicenseNode licenseToAppend) { throw new NotImplementedException("Issue 6"); }
        public static string REOrderSelectedMachineLicense(IEnumerable<LicenseNode> licenses, Machine machine) { throw new NotImplementedException("Issue 6"); }

        public void Dispose()
        {
        }
    }
}
