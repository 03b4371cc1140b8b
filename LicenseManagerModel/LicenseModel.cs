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
    /// A session of license operations: import, delete, assignment and groups.
    /// </summary>
    public partial class LicenseModel : IDisposable
    {
        public event EventHandler<LicenseModelEventArgs> LicenseModelEvent;
        public event EventHandler<LicenseModelEventArgs> StartImportProgressEvent;
        public event EventHandler<LicenseModelEventArgs> UpdateImportProgressEvent;
        public event EventHandler<LicenseModelEventArgs> CloseImportProgressEvent;
        public event EventHandler ShowMessageForImportOnSingleNodeEventHandler;
        public event EventHandler ImportCountResultEventHandler;
        public static bool IsOverwrite { get; set; }
        public ConfigurationModeType ModeType { get; private set; }
        public Machine SelectedMachineToInstall { get; set; }
        public bool IsWizardMode { get; set; }
        public ObservableCollection<LicenseNode> SkippedLicenseNodes { get; private set; }
        public static bool ValidateProducts(Machine machine) { throw new NotImplementedException("Issue 5"); }
        internal static ConfigurationModeType ReadModeType() { throw new NotImplementedException("Issue 5"); }
        public ConfigurationModeType FetchModeType() { throw new NotImplementedException("Issue 5"); }
        public void VerifyForMultipleComponent(bool verify) { throw new NotImplementedException("Issue 5"); }
        public IEnumerable<LicenseNode> CreateNonAssignedLicenseNodes() { throw new NotImplementedException("Issue 5"); }
        public string LicenseFileCheckOnLocalMachine(LicenseNode license) { throw new NotImplementedException("Issue 5"); }
        public IList<LicenseNode> FetchLicense(MachineOrLicenseType licenseType, string serialNumber) { throw new NotImplementedException("Issue 5"); }
        public string VerifyAndDeleteDirectory(string result, LicenseNode license) { throw new NotImplementedException("Issue 5"); }

        public void Dispose()
        {
        }
    }
}
