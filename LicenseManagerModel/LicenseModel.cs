namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using ElleLix.Diagnostics;
    using LicenseManagerEntity;
    using LicenseManagerModel.XmlSerializerBase;
    #endregion

    /// <summary>
    /// A session of license operations: import, delete, assignment and groups.
    /// </summary>
    public partial class LicenseModel : IDisposable
    {
        #region Private Members

        /// <summary>
        /// Whether the import takes one license only (the wizard) rather than any number.
        /// </summary>
        private bool isMultipleComponentVerified;

        #endregion

        #region Events

        /// <summary>Raised for each license the import adds to the inventory.</summary>
        public event EventHandler<LicenseModelEventArgs> LicenseModelEvent;

        /// <summary>Raised when the import starts, with the number of licenses read.</summary>
        public event EventHandler<LicenseModelEventArgs> StartImportProgressEvent;

        /// <summary>Raised after each license of the import, with the number handled so far.</summary>
        public event EventHandler<LicenseModelEventArgs> UpdateImportProgressEvent;

        /// <summary>Raised when the import ends.</summary>
        public event EventHandler<LicenseModelEventArgs> CloseImportProgressEvent;

        /// <summary>Raised with a message as sender: a file that is not a license, an expired license.</summary>
        public event EventHandler ShowMessageForImportOnSingleNodeEventHandler;

        /// <summary>Raised at the end of the import with the summary as sender.</summary>
        public event EventHandler ImportCountResultEventHandler;

        #endregion

        #region Properties

        /// <summary>Gets or sets a value indicating whether an installed license is overwritten on install.</summary>
        public static bool IsOverwrite { get; set; }

        /// <summary>Gets the configuration mode the last import ran in.</summary>
        public ConfigurationModeType ModeType { get; private set; }

        /// <summary>
        /// Gets or sets the machine a direct install after the import goes to; with it, a license
        /// that is already in the inventory is given back too, so that it can be installed there.
        /// </summary>
        public Machine SelectedMachineToInstall { get; set; }

        /// <summary>Gets or sets a value indicating whether the wizard runs the import (it reports expiry itself).</summary>
        public bool IsWizardMode { get; set; }

        /// <summary>Gets the stored copies of the licenses the last import skipped as already in the inventory.</summary>
        public ObservableCollection<LicenseNode> SkippedLicenseNodes { get; private set; }

        /// <summary>Gets the folder the imported license files are extracted into (ImportLicenseViewModel.ImportPath).</summary>
        private static string ImportPath
        {
            get
            {
                return Path.GetTempPath() + "Import";
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Tells whether supported products are installed on a machine.
        /// </summary>
        /// <param name="machine">The machine.</param>
        /// <returns>True when the machine lists at least one product.</returns>
        public static bool ValidateProducts(Machine machine)
        {
            return machine != null && machine.ProductsList != null && machine.ProductsList.Count > 0;
        }

        /// <summary>
        /// Gives the configuration mode of this installation.
        /// </summary>
        /// <returns>The mode kept in LicenseConfiguration.xml; None when none is kept.</returns>
        public ConfigurationModeType FetchModeType()
        {
            return ReadModeType();
        }

        /// <summary>
        /// Turns the one-license check of the import on (the wizard) or off.
        /// </summary>
        /// <param name="verify">True to refuse an import of several components.</param>
        public void VerifyForMultipleComponent(bool verify)
        {
            this.isMultipleComponentVerified = verify;
        }

        /// <summary>
        /// Imports the license files of the import folder into the inventory: each new license is
        /// stored once as Inventory\Unassigned\SERIAL.lic, licenses already there are skipped,
        /// expired ones are flagged and files that hold no license are reported.
        /// </summary>
        /// <returns>The new licenses, marked as added.</returns>
        public IEnumerable<LicenseNode> CreateNonAssignedLicenseNodes()
        {
            List<LicenseNode> addedLicenses = new List<LicenseNode>();
            this.ModeType = this.FetchModeType();
            this.SkippedLicenseNodes = new ObservableCollection<LicenseNode>();
            ImportLicenseModel.IsContainsExpiredlicense = false;
            try
            {
                List<LicenseNode> importedLicenses = this.ReadImportedLicenses();
                if (this.isMultipleComponentVerified && importedLicenses.Select(a => a.ComponentName).Distinct().Count() > 1)
                {
                    this.ShowMessage("Multiple license(s) can't be imported in wizard mode");
                    return addedLicenses;
                }

                List<LicenseNode> allLicenses = ManageDataModel.ReadLicenses();
                string inventoryPath = Path.Combine(LicenseManagerUtility.ApplicationRunningPath, "Inventory", "Unassigned");
                Directory.CreateDirectory(inventoryPath);
                this.RaiseImportEvent(this.StartImportProgressEvent, new LicenseModelEventArgs { MaxValue = importedLicenses.Count });
                for (int index = 0; index < importedLicenses.Count; index++)
                {
                    LicenseNode license = importedLicenses[index];
                    LicenseNode storedLicense = allLicenses.FirstOrDefault(a => ManageDataModel.IsSameLicense(a, license));
                    if (storedLicense != null)
                    {
                        this.SkippedLicenseNodes.Add(storedLicense);
                    }
                    else
                    {
                        license.LicenseFilePathInInventory = InventoryFilePath(inventoryPath, license);
                        File.WriteAllText(license.LicenseFilePathInInventory, LicenseFile.Format(new[] { license }));
                        license.IsAdded = true;
                        allLicenses.Add(license);
                        addedLicenses.Add(license);
                        this.RaiseImportEvent(this.LicenseModelEvent, new LicenseModelEventArgs { ComponentName = license.ComponentName, SerialNumber = license.SerialNumber });
                    }

                    if (license.IsExpired)
                    {
                        ImportLicenseModel.IsContainsExpiredlicense = true;
                        if (!this.IsWizardMode)
                        {
                            this.ShowMessage(string.Format(CultureInfo.CurrentCulture, "{0} license '{1}' with serial number - {2} {3} ", license.LicenseNodeType, license.ComponentName, license.SerialNumber, "is expired."));
                        }
                    }

                    this.RaiseImportEvent(this.UpdateImportProgressEvent, new LicenseModelEventArgs { CurrentValue = index + 1, MaxValue = importedLicenses.Count, SerialNumber = license.SerialNumber });
                }

                if (addedLicenses.Count > 0)
                {
                    ActivateOneLevelOfEachBatch(addedLicenses, allLicenses);
                    ManageDataModel.WriteLicenses(allLicenses);
                }

                this.RaiseImportEvent(this.CloseImportProgressEvent, new LicenseModelEventArgs { MaxValue = importedLicenses.Count, CurrentValue = importedLicenses.Count });
                if (this.ImportCountResultEventHandler != null)
                {
                    string result = string.Format(CultureInfo.CurrentCulture, "{0} of {1} license(s) imported. {2} license(s) already exist in the inventory and are skipped.", addedLicenses.Count, importedLicenses.Count, this.SkippedLicenseNodes.Count);
                    this.ImportCountResultEventHandler(result, new LicenseModelEventArgs { MaxValue = importedLicenses.Count, CurrentValue = addedLicenses.Count });
                }

                LicenseManagerLogger2.LogInfo(addedLicenses.Count + " license(s) imported into the inventory.");
            }
            finally
            {
                // The files are read once: an old file left in the folder would come back with
                // the next import, and ImportLicenseViewModel does not copy over a file of the
                // same name.
                if (Directory.Exists(ImportPath))
                {
                    Directory.Delete(ImportPath, true);
                }
            }

            if (this.ModeType == ConfigurationModeType.DirectInstallFromFolder && this.SelectedMachineToInstall != null)
            {
                return addedLicenses.Concat(this.SkippedLicenseNodes).ToList();
            }

            return addedLicenses;
        }

        /// <summary>
        /// Gives the path of a license's file in the inventory, as this PC reaches it.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <returns>The path; empty for no license.</returns>
        public string LicenseFileCheckOnLocalMachine(LicenseNode license)
        {
            return license == null ? string.Empty : license.LicenseFilePathInInventory ?? string.Empty;
        }

        /// <summary>
        /// Fetches every upgrade level of a license from the inventory.
        /// </summary>
        /// <param name="licenseType">The license type.</param>
        /// <param name="serialNumber">The base serial number (without "-n").</param>
        /// <returns>The licenses of that type whose base serial number matches.</returns>
        public IList<LicenseNode> FetchLicense(MachineOrLicenseType licenseType, string serialNumber)
        {
            return ManageDataModel.ReadLicenses().Where(a => a.LicenseType == licenseType && string.Equals(a.OriginalSerialNo, serialNumber, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// Deletes a license's file (or folder) from the inventory and the license from the data files.
        /// </summary>
        /// <param name="result">The message of the licenses deleted before.</param>
        /// <param name="license">The license.</param>
        /// <returns>The message with this license's deletion added; unchanged when it could not be deleted.</returns>
        public string VerifyAndDeleteDirectory(string result, LicenseNode license)
        {
            if (license == null)
            {
                return result;
            }

            try
            {
                if (File.Exists(license.LicenseFilePathInInventory))
                {
                    File.Delete(license.LicenseFilePathInInventory);
                }
                else if (Directory.Exists(license.LicenseFilePathInInventory))
                {
                    Directory.Delete(license.LicenseFilePathInInventory, true);
                }
            }
            catch (Exception exception)
            {
                if (!(exception is IOException || exception is UnauthorizedAccessException))
                {
                    throw;
                }

                LicenseManagerLogger2.LogError("LicenseModel::VerifyAndDeleteDirectory():" + exception.Message + exception.StackTrace);
                return result;
            }

            ManageDataModel.WriteLicenses(ManageDataModel.ReadLicenses().Where(a => !ManageDataModel.IsSameLicense(a, license)));
            string message = "The component '" + license.ComponentName + "' with serial number '" + license.SerialNumber + "' is deleted.";
            return string.IsNullOrEmpty(result) ? message : result + Environment.NewLine + message;
        }

        /// <summary>
        /// Drops the subscribers of the session's events.
        /// </summary>
        public void Dispose()
        {
            this.LicenseModelEvent = null;
            this.StartImportProgressEvent = null;
            this.UpdateImportProgressEvent = null;
            this.CloseImportProgressEvent = null;
            this.ShowMessageForImportOnSingleNodeEventHandler = null;
            this.ImportCountResultEventHandler = null;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Reads the configuration mode, kept as &lt;ConfigurationMode&gt; in LicenseConfiguration.xml.
        /// </summary>
        /// <returns>The mode; None when none (or no known one) is kept.</returns>
        internal static ConfigurationModeType ReadModeType()
        {
            XElement setting = DataFile.Load(ManageDataModel.ConfigurationFile, "Configuration").Root.Element("ConfigurationMode");
            ConfigurationModeType mode;
            return setting != null && Enum.TryParse(setting.Value.Trim(), true, out mode) ? mode : ConfigurationModeType.None;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Keeps one active level in each upgrade batch (license type and serial number before
        /// '-') that the import adds to: the new levels of a batch that has an active level stay
        /// inactive (they are upgrades of it); in a new batch the highest level that has not
        /// expired is the active one, the one an install takes, with every component of that level.
        /// </summary>
        /// <param name="addedLicenses">The licenses the import adds.</param>
        /// <param name="allLicenses">Every license of the inventory, the added ones included.</param>
        private static void ActivateOneLevelOfEachBatch(List<LicenseNode> addedLicenses, List<LicenseNode> allLicenses)
        {
            foreach (IGrouping<string, LicenseNode> batch in addedLicenses.GroupBy(BatchKey))
            {
                bool hasActiveLevel = allLicenses.Except(addedLicenses).Any(a => a.IsActive && BatchKey(a) == batch.Key);
                LicenseNode activeLevel = batch.OrderBy(a => a.IsExpired).ThenByDescending(a => a.UpgradeIndex).First();
                foreach (LicenseNode license in batch)
                {
                    license.IsActive = !hasActiveLevel && license.UpgradeIndex == activeLevel.UpgradeIndex;
                }
            }
        }

        /// <summary>
        /// Gives the upgrade batch of a license: its type and its serial number before '-'.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <returns>The batch key.</returns>
        private static string BatchKey(LicenseNode license)
        {
            return license.LicenseType + "|" + (license.OriginalSerialNo ?? string.Empty).ToUpperInvariant();
        }

        /// <summary>
        /// Gives the inventory file of a new license: SERIAL.lic, or SERIAL_n.lic for another
        /// component of the same serial number.
        /// </summary>
        /// <param name="inventoryPath">The inventory folder.</param>
        /// <param name="license">The license.</param>
        /// <returns>A path that no file has yet.</returns>
        private static string InventoryFilePath(string inventoryPath, LicenseNode license)
        {
            string path = Path.Combine(inventoryPath, license.SerialNumber + ".lic");
            for (int number = 1; File.Exists(path); number++)
            {
                path = Path.Combine(inventoryPath, license.SerialNumber + "_" + number.ToString(CultureInfo.InvariantCulture) + ".lic");
            }

            return path;
        }

        /// <summary>
        /// Reads the licenses of every file in the import folder, in path order; a file that holds
        /// no license is reported. A Server license gets its inventory component name
        /// SERIAL_SERVERNAME_SERVERVERSION.
        /// </summary>
        /// <returns>The licenses read.</returns>
        private List<LicenseNode> ReadImportedLicenses()
        {
            List<LicenseNode> licenses = new List<LicenseNode>();
            if (!Directory.Exists(ImportPath))
            {
                return licenses;
            }

            foreach (string file in Directory.GetFiles(ImportPath, "*.*", SearchOption.AllDirectories).OrderBy(a => a, StringComparer.Ordinal))
            {
                List<LicenseNode> fileLicenses = LicenseFile.Read(file);
                if (fileLicenses.Count == 0)
                {
                    this.ShowMessage("License file '" + Path.GetFileName(file) + "' is corrupt or has an invalid format.");
                }

                foreach (LicenseNode license in fileLicenses)
                {
                    string serverPrefix = license.SerialNumber.ToUpperInvariant() + "_";
                    if (license.LicenseType == MachineOrLicenseType.Server && !license.ComponentName.StartsWith(serverPrefix, StringComparison.Ordinal))
                    {
                        license.ComponentName = serverPrefix + license.ServerName + "_" + license.LicenseServerVersion;
                    }

                    if (!licenses.Any(a => ManageDataModel.IsSameLicense(a, license)))
                    {
                        licenses.Add(license);
                    }
                }
            }

            return licenses;
        }

        /// <summary>
        /// Raises a message event with the message as sender.
        /// </summary>
        /// <param name="message">The message.</param>
        private void ShowMessage(string message)
        {
            LicenseManagerLogger2.LogWarning(message);
            if (this.ShowMessageForImportOnSingleNodeEventHandler != null)
            {
                this.ShowMessageForImportOnSingleNodeEventHandler(message, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises an import event when it has subscribers.
        /// </summary>
        /// <param name="importEvent">The event.</param>
        /// <param name="args">The event data.</param>
        private void RaiseImportEvent(EventHandler<LicenseModelEventArgs> importEvent, LicenseModelEventArgs args)
        {
            if (importEvent != null)
            {
                importEvent(this, args);
            }
        }

        #endregion
    }
}
