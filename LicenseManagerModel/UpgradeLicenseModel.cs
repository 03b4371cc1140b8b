namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using ElleLix.Diagnostics;
    using LicenseManagerEntity;
    using LicenseManagerModel.XmlSerializerBase;
    #endregion

    /// <summary>
    /// A session of license upgrades: another level of an upgrade batch ("123-0", "123-1", ...)
    /// takes the place of the installed one, and the batch's active level follows.
    /// </summary>
    public class UpgradeLicenseModel : IDisposable
    {
        #region Constants

        /// <summary>The message for missing inputs.</summary>
        private const string InputsEmpty = "Upgrade license failed. Inputs are empty.";

        #endregion

        #region Public Methods

        /// <summary>
        /// Replaces the license installed on a machine by another level of its batch: in the
        /// machine's license file (the block of a single .lic file, or the license's file in a
        /// license folder) and in the store, where the machine moves from the old level to the new
        /// one in the old one's place. The new level becomes active; the old one stays active only
        /// while another machine holds it.
        /// </summary>
        /// <param name="machine">The machine or license server.</param>
        /// <param name="currentLicense">The installed license.</param>
        /// <param name="replacement">The license that replaces it.</param>
        /// <returns>Empty on success, else the error text.</returns>
        public string ManageUpgradeForAssignedLicense(Machine machine, LicenseNode currentLicense, LicenseNode replacement)
        {
            if (!LicenseManagerUtility.CheckNotNull(machine, currentLicense, replacement) || string.IsNullOrEmpty(machine.LicenseFilePath))
            {
                return InputsEmpty;
            }

            List<LicenseNode> licenses = ManageDataModel.ReadLicenses();
            LicenseNode oldLicense = licenses.FirstOrDefault(a => ManageDataModel.IsSameLicense(a, currentLicense));
            LicenseNode newLicense = licenses.FirstOrDefault(a => ManageDataModel.IsSameLicense(a, replacement));
            string machineKey = LicenseManagerUtility.FetchTheMachineName(machine);
            string notInstalled = "Upgrade license failed. " + currentLicense.ComponentName + "-" + currentLicense.SerialNumber + " is not installed on " + machine.MachineName + ".";
            if (oldLicense == null || newLicense == null || !oldLicense.MachinesList.Contains(machineKey))
            {
                return notInstalled;
            }

            if (newLicense.IsExpired)
            {
                return "Upgrade license failed. " + newLicense.ComponentName + "-" + newLicense.SerialNumber + " is expired.";
            }

            try
            {
                if (!ReplaceInLicenseFile(machine.LicenseFilePath, oldLicense, newLicense))
                {
                    return notInstalled;
                }
            }
            catch (IOException ex)
            {
                LicenseManagerLogger2.LogTrace("UpgradeLicenseModel::ManageUpgradeForAssignedLicense():" + ex.Message + ex.StackTrace);
                return "Upgrade license failed. Target Machine is an offline machine.";
            }
            catch (UnauthorizedAccessException ex)
            {
                LicenseManagerLogger2.LogTrace("UpgradeLicenseModel::ManageUpgradeForAssignedLicense():" + ex.Message + ex.StackTrace);
                return "Upgrade license failed. Access denied.";
            }

            // The machine's order of licenses, with the new level in the old one's place.
            XElement order = DataFile.Load(ManageDataModel.MachineLicensesFile, "MachineLicenses").Root.Elements("Machine").First(a => (string)a.Attribute("Name") == machineKey);
            List<LicenseNode> machineLicenses = order.Elements("License")
                .Select(entry => licenses.FirstOrDefault(a => a.SerialNumber == (string)entry.Attribute("SerialNumber") && a.ComponentName == (string)entry.Attribute("ComponentName")))
                .Where(a => a != null).Select(a => a == oldLicense ? newLicense : a).Distinct().ToList();

            oldLicense.MachinesList.Remove(machineKey);
            oldLicense.IsActive = oldLicense.MachinesList.Count > 0;
            if (!newLicense.MachinesList.Contains(machineKey))
            {
                newLicense.MachinesList.Add(machineKey);
            }

            newLicense.NodeName = machineKey;
            newLicense.IsActive = true;
            ManageDataModel.WriteLicenses(licenses);
            ManageDataModel.WriteLicenseOrder(machineKey, machineLicenses);
            LicenseManagerLogger2.LogInfo(oldLicense.ComponentName + "-" + oldLicense.SerialNumber + " is upgraded to " + newLicense.ComponentName + "-" + newLicense.SerialNumber + " on " + machine.MachineName);
            return string.Empty;
        }

        /// <summary>
        /// Switches the active level of a batch from the old license to its replacement.
        /// </summary>
        /// <param name="oldLicense">The level that was active.</param>
        /// <param name="replacement">The level that becomes active.</param>
        /// <returns>Empty on success, else the error text.</returns>
        public string UpdateLicenseActiveStatus(LicenseNode oldLicense, LicenseNode replacement)
        {
            if (oldLicense == null)
            {
                return InputsEmpty;
            }

            return this.UpdateLicensesStatus(new ObservableCollection<LicenseNode> { oldLicense }, replacement);
        }

        /// <summary>
        /// Makes a license the active level of its batch and the other levels inactive.
        /// </summary>
        /// <param name="otherLicenses">The other levels of the batch.</param>
        /// <param name="license">The level that becomes active.</param>
        /// <returns>Empty on success, else the error text.</returns>
        public string UpdateLicensesStatus(ObservableCollection<LicenseNode> otherLicenses, LicenseNode license)
        {
            if (!LicenseManagerUtility.CheckNotNull(otherLicenses, license))
            {
                return InputsEmpty;
            }

            List<LicenseNode> licenses = ManageDataModel.ReadLicenses();
            LicenseNode activeLicense = licenses.FirstOrDefault(a => ManageDataModel.IsSameLicense(a, license));
            if (activeLicense == null)
            {
                return "Upgrade license failed. " + license.ComponentName + "-" + license.SerialNumber + " is not in the inventory.";
            }

            foreach (LicenseNode item in licenses.Where(a => otherLicenses.Any(other => ManageDataModel.IsSameLicense(a, other))))
            {
                item.IsActive = false;
            }

            activeLicense.IsActive = true;
            ManageDataModel.WriteLicenses(licenses);
            return string.Empty;
        }

        /// <summary>
        /// Disposes the session.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Replaces the old license by the new one in a machine's license path: its block in a
        /// single .lic file, or its file in a license folder (the file keeps the inventory's name).
        /// </summary>
        /// <param name="licenseFilePath">The machine's license path.</param>
        /// <param name="oldLicense">The installed license.</param>
        /// <param name="newLicense">The license that replaces it.</param>
        /// <returns>False when the old license is not in the license path.</returns>
        private static bool ReplaceInLicenseFile(string licenseFilePath, LicenseNode oldLicense, LicenseNode newLicense)
        {
            if (licenseFilePath.ToUpperInvariant().Contains(".LIC"))
            {
                List<LicenseNode> blocks = File.Exists(licenseFilePath) ? LicenseFile.Read(licenseFilePath) : new List<LicenseNode>();
                int index = blocks.FindIndex(a => ManageDataModel.IsSameLicense(a, oldLicense));
                if (index < 0)
                {
                    return false;
                }

                blocks[index] = newLicense;
                File.WriteAllText(licenseFilePath, LicenseFile.Format(blocks));
                return true;
            }

            string oldFile = Path.Combine(licenseFilePath, Path.GetFileName(oldLicense.LicenseFilePathInInventory ?? string.Empty));
            if (!File.Exists(oldFile))
            {
                return false;
            }

            File.Delete(oldFile);
            File.WriteAllText(Path.Combine(licenseFilePath, Path.GetFileName(newLicense.LicenseFilePathInInventory)), LicenseFile.Format(new[] { newLicense }));
            return true;
        }

        #endregion
    }
}
