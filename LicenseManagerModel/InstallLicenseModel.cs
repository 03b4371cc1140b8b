namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using ElleLix.Diagnostics;
    using LicenseManagerEntity;
    #endregion

    /// <summary>
    /// A session of installs and uninstalls of license files on machines. A machine's license
    /// path is a single .lic file, which holds one block per license, or a folder, which holds one
    /// file per license under its inventory file name.
    /// </summary>
    public class InstallLicenseModel : IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Tells whether the license can be appended to the licenses installed on the machine.
        /// </summary>
        /// <param name="machine">The machine.</param>
        /// <param name="license">The license to append.</param>
        /// <returns>0 when the machine holds no license yet, 1 when the license can be appended, 2 when it is installed there already and can only be overwritten.</returns>
        public int VerifyProceedForAppend(Machine machine, LicenseNode license)
        {
            List<LicenseNode> installedLicenses = ReadInstalledLicenses(machine);
            if (installedLicenses.Count == 0)
            {
                return 0;
            }

            return installedLicenses.Any(a => ManageDataModel.IsSameLicense(a, license)) ? 2 : 1;
        }

        /// <summary>
        /// Installs a license on a machine: a license server takes it as a server license, any
        /// other machine as a machine license.
        /// </summary>
        /// <param name="machine">The machine.</param>
        /// <param name="license">The license.</param>
        /// <param name="licenseFilePath">The license's file on this PC.</param>
        /// <param name="installType">Install, append or overwrite.</param>
        /// <param name="updateDataModel">True to record the assignment in the store.</param>
        /// <returns>Empty on success, else the error text.</returns>
        public static string InstallLicenseFileBasedOnMachineType(Machine machine, LicenseNode license, string licenseFilePath, LicenseInstallType installType, bool updateDataModel)
        {
            if (!LicenseManagerUtility.CheckNotNull(machine, license))
            {
                return "InstallLicense Failed. Inputs are empty.";
            }

            if (machine.NodeType.Equals(MachineOrLicenseType.Server))
            {
                return new LicenseServerModel().InstallServerLicenseFiles(machine, license, licenseFilePath, installType, updateDataModel);
            }

            return InstallNonServerLicenseFiles(machine, license, licenseFilePath, installType, updateDataModel);
        }

        /// <summary>
        /// Installs or appends a machine license.
        /// </summary>
        /// <param name="machine">The machine.</param>
        /// <param name="license">The license.</param>
        /// <param name="licenseFilePath">The license's file on this PC.</param>
        /// <param name="installType">Install, append or overwrite.</param>
        /// <param name="updateDataModel">True to record the assignment in the store.</param>
        /// <returns>Empty on success, else the error text.</returns>
        public static string InstallNonServerLicenseFiles(Machine machine, LicenseNode license, string licenseFilePath, LicenseInstallType installType, bool updateDataModel)
        {
            return InstallLicenseFile(machine, license, licenseFilePath, installType, updateDataModel);
        }

        /// <summary>
        /// Uninstalls licenses from a machine; a license server's configuration follows.
        /// </summary>
        /// <param name="machine">The machine.</param>
        /// <param name="licenses">The licenses to uninstall.</param>
        /// <returns>Empty on success, else the error texts.</returns>
        public string UninstallAllLicensesFromSelectedMachine(Machine machine, ObservableCollection<LicenseNode> licenses)
        {
            if (!LicenseManagerUtility.CheckNotNull(machine, licenses))
            {
                return "UninstallLicense Failed. Inputs are empty.";
            }

            List<string> errors = new List<string>();
            foreach (LicenseNode license in licenses)
            {
                string result = this.RemoveComponentFromInstalledFile(license, machine);
                if (!string.IsNullOrEmpty(result))
                {
                    errors.Add(result);
                }
                else if (machine.NodeType.Equals(MachineOrLicenseType.Server))
                {
                    new LicenseServerModel().UpdateLicenseServerConfigOnUninstallSingleLicense(machine, license);
                }
            }

            return string.Join(Environment.NewLine, errors);
        }

        /// <summary>
        /// Uninstalls one license from a machine: its block leaves the single license file, or its
        /// file leaves the folder, and the store forgets the assignment.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <param name="machine">The machine.</param>
        /// <returns>Empty on success, else the error text.</returns>
        public string RemoveComponentFromInstalledFile(LicenseNode license, Machine machine)
        {
            using (LicenseModel licenseModel = new LicenseModel())
            {
                if (IsSingleLicenseFile(machine))
                {
                    return licenseModel.DeleteAndUpdateSelectedLicenseContent(license, machine);
                }

                return licenseModel.DeleteTheSelectedLicenseRelatedFile(license, machine);
            }
        }

        /// <summary>
        /// Deletes the machine's license file, or the license files of its folder, and unassigns
        /// every license of the machine in the store, before an overwrite.
        /// </summary>
        /// <param name="machine">The machine.</param>
        public void RemoveExistingFileAndUpdateDataModelOnOverwrite(Machine machine)
        {
            if (machine == null || string.IsNullOrEmpty(machine.LicenseFilePath))
            {
                return;
            }

            if (IsSingleLicenseFile(machine))
            {
                File.Delete(machine.LicenseFilePath);
            }
            else
            {
                foreach (string fileName in Directory.GetFiles(machine.LicenseFilePath).Where(IsLicenseFileName))
                {
                    File.Delete(fileName);
                }
            }

            string machineKey = LicenseManagerUtility.FetchTheMachineName(machine);
            List<LicenseNode> licenses = ManageDataModel.ReadLicenses();
            foreach (LicenseNode license in licenses.Where(a => a.MachinesList.Contains(machineKey)))
            {
                LicenseModel.UpdateAssignment(license, machineKey, false);
            }

            ManageDataModel.WriteLicenses(licenses);
            LicenseManagerLogger2.LogInfo("Existing licenses removed from " + machineKey + " for overwrite.");
        }

        /// <summary>
        /// Keeps a license server's configuration to the license that overwrites its licenses.
        /// </summary>
        /// <param name="machine">The machine.</param>
        /// <param name="license">The license that overwrites the machine's licenses.</param>
        /// <returns>Empty on success, else the error text.</returns>
        public static string UpdateTheServerConfigurationFileInOverwrite(Machine machine, LicenseNode license)
        {
            if (!LicenseManagerUtility.CheckNotNull(machine, license))
            {
                return "OverwriteLicense Failed. Inputs are empty.";
            }

            if (machine.NodeType.Equals(MachineOrLicenseType.Server))
            {
                LicenseServerModel.UpdateServerConfiguration(machine, new[] { license });
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads the licenses installed on a machine in their order, with the license to append
        /// after them.
        /// </summary>
        /// <param name="machine">The machine.</param>
        /// <param name="licenseToAppend">The license appended on import, or null.</param>
        /// <returns>The licenses; none when the license file can't be read.</returns>
        public IEnumerable<LicenseNode> FetchInstalledObjectsFromLicenseFile(Machine machine, LicenseNode licenseToAppend)
        {
            List<LicenseNode> licenses = ReadInstalledLicenses(machine);
            if (licenseToAppend != null && !licenses.Any(a => ManageDataModel.IsSameLicense(a, licenseToAppend)))
            {
                licenses.Add(licenseToAppend);
            }

            return licenses;
        }

        /// <summary>
        /// Rewrites the machine's license file with its licenses in a new order. A folder has no
        /// order of its own: only a license that is not in it yet (the one appended) is written.
        /// </summary>
        /// <param name="licenses">The licenses in their new order.</param>
        /// <param name="machine">The machine.</param>
        /// <returns>Empty on success, else the error text.</returns>
        public static string REOrderSelectedMachineLicense(IEnumerable<LicenseNode> licenses, Machine machine)
        {
            if (!LicenseManagerUtility.CheckNotNull(licenses, machine) || string.IsNullOrEmpty(machine.LicenseFilePath))
            {
                return "ReOrder of license failed. Inputs are empty.";
            }

            if (IsSingleLicenseFile(machine))
            {
                File.WriteAllText(machine.LicenseFilePath, LicenseFile.Format(licenses));
            }
            else
            {
                foreach (LicenseNode license in licenses.Where(a => !string.IsNullOrEmpty(a.LicenseFilePathInInventory)))
                {
                    File.Copy(license.LicenseFilePathInInventory, Path.Combine(machine.LicenseFilePath, Path.GetFileName(license.LicenseFilePathInInventory)), true);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Ends the session.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Tells whether a machine's license path is a single license file rather than a folder.
        /// </summary>
        /// <param name="machine">The machine.</param>
        /// <returns>True when the path names a .lic file.</returns>
        internal static bool IsSingleLicenseFile(Machine machine)
        {
            return machine != null && machine.LicenseFilePath != null && IsLicenseFileName(machine.LicenseFilePath);
        }

        /// <summary>
        /// Writes a license on a machine: its block joins the single license file (or replaces the
        /// file's content on overwrite), or its file is copied into the folder; then the store
        /// records the assignment.
        /// </summary>
        /// <param name="machine">The machine.</param>
        /// <param name="license">The license.</param>
        /// <param name="licenseFilePath">The license's file on this PC.</param>
        /// <param name="installType">Install, append or overwrite.</param>
        /// <param name="updateDataModel">True to record the assignment in the store.</param>
        /// <returns>Empty on success, else the error text.</returns>
        internal static string InstallLicenseFile(Machine machine, LicenseNode license, string licenseFilePath, LicenseInstallType installType, bool updateDataModel)
        {
            if (!LicenseManagerUtility.CheckNotNull(machine, license) || string.IsNullOrEmpty(machine.LicenseFilePath))
            {
                return "InstallLicense Failed. Inputs are empty.";
            }

            if (!File.Exists(licenseFilePath))
            {
                return "License file is not exist.";
            }

            if (LicenseFile.IsExpired(license.ExpiryDate))
            {
                return "Install License Failed. The license is expired.";
            }

            if (IsSingleLicenseFile(machine))
            {
                List<LicenseNode> licenses = installType.Equals(LicenseInstallType.OverWrite) || !File.Exists(machine.LicenseFilePath) ? new List<LicenseNode>() : LicenseFile.Read(machine.LicenseFilePath);
                licenses.RemoveAll(a => ManageDataModel.IsSameLicense(a, license));
                licenses.AddRange(LicenseFile.Read(licenseFilePath));
                File.WriteAllText(machine.LicenseFilePath, LicenseFile.Format(licenses));
            }
            else
            {
                File.Copy(licenseFilePath, Path.Combine(machine.LicenseFilePath, Path.GetFileName(licenseFilePath)), true);
            }

            LicenseManagerLogger2.LogInfo(license.ComponentName + "-" + license.SerialNumber + " license file written on " + machine.MachineName + " (" + installType.ToString() + ").");
            if (!updateDataModel)
            {
                return string.Empty;
            }

            using (LicenseModel licenseModel = new LicenseModel())
            {
                return licenseModel.UpdateLicenseDataModel(machine, license, true);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Tells whether a path names a license file: it holds ".LIC" in any case, as src/ tells.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>True for a license file.</returns>
        private static bool IsLicenseFileName(string path)
        {
            return path.ToUpper(CultureInfo.InvariantCulture).Contains(".LIC");
        }

        /// <summary>
        /// Reads the licenses installed on a machine: the blocks of its single license file, or
        /// those of the license files of its folder in name order.
        /// </summary>
        /// <param name="machine">The machine.</param>
        /// <returns>The licenses; none when the path can't be read.</returns>
        private static List<LicenseNode> ReadInstalledLicenses(Machine machine)
        {
            if (machine == null || string.IsNullOrEmpty(machine.LicenseFilePath))
            {
                return new List<LicenseNode>();
            }

            if (IsSingleLicenseFile(machine))
            {
                return File.Exists(machine.LicenseFilePath) ? LicenseFile.Read(machine.LicenseFilePath) : new List<LicenseNode>();
            }

            if (!Directory.Exists(machine.LicenseFilePath))
            {
                return new List<LicenseNode>();
            }

            return Directory.GetFiles(machine.LicenseFilePath).Where(IsLicenseFileName).OrderBy(a => a, StringComparer.OrdinalIgnoreCase).SelectMany(LicenseFile.Read).ToList();
        }

        #endregion
    }
}
