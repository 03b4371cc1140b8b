namespace LicenseManagerModel
{
    #region Using directives.
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using LicenseManagerEntity;
    #endregion

    /// <summary>
    /// The assignment of licenses to machines, and their removal from license files.
    /// </summary>
    public partial class LicenseModel
    {
        #region Public Methods

        /// <summary>
        /// Records in the store that a license is installed on a machine, or no longer is.
        /// </summary>
        /// <param name="machine">The machine.</param>
        /// <param name="license">The license.</param>
        /// <param name="assign">True to assign, false to unassign.</param>
        /// <returns>Empty on success, else the error text.</returns>
        public string UpdateLicenseDataModel(Machine machine, LicenseNode license, bool assign)
        {
            if (!LicenseManagerUtility.CheckNotNull(machine, license))
            {
                return "Update license failed. Inputs are empty.";
            }

            List<LicenseNode> licenses = ManageDataModel.ReadLicenses();
            LicenseNode storedLicense = licenses.FirstOrDefault(a => ManageDataModel.IsSameLicense(a, license));
            if (storedLicense == null)
            {
                return "Update license failed. License '" + license.ComponentName + "' is not available in the inventory.";
            }

            UpdateAssignment(storedLicense, LicenseManagerUtility.FetchTheMachineName(machine), assign);
            ManageDataModel.WriteLicenses(licenses);
            license.MachinesList = storedLicense.MachinesList;
            license.NodeName = storedLicense.NodeName;
            return string.Empty;
        }

        /// <summary>
        /// Writes a machine's record back to the store.
        /// </summary>
        /// <param name="machine">The machine.</param>
        /// <returns>Empty on success, else the error text.</returns>
        public string UpdateMachineDataModel(Machine machine)
        {
            if (machine == null)
            {
                return "Update machine failed. Inputs are empty.";
            }

            string machineKey = LicenseManagerUtility.FetchTheMachineName(machine);
            List<Machine> machines = ManageDataModel.ReadMachines();
            int index = machines.FindIndex(a => LicenseManagerUtility.FetchTheMachineName(a) == machineKey);
            if (index < 0)
            {
                return "Update machine failed. Machine '" + machineKey + "' is not available.";
            }

            machines[index] = machine;
            ManageDataModel.WriteMachines(machines);
            return string.Empty;
        }

        /// <summary>
        /// Cuts a license's block out of the machine's single license file and unassigns it.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <param name="machine">The machine.</param>
        /// <returns>Empty on success, else the error text.</returns>
        public string DeleteAndUpdateSelectedLicenseContent(LicenseNode license, Machine machine)
        {
            if (!LicenseManagerUtility.CheckNotNull(license, machine) || string.IsNullOrEmpty(machine.LicenseFilePath))
            {
                return "UninstallLicense Failed. Inputs are empty.";
            }

            List<LicenseNode> installedLicenses = LicenseFile.Read(machine.LicenseFilePath);
            installedLicenses.RemoveAll(a => ManageDataModel.IsSameLicense(a, license));
            File.WriteAllText(machine.LicenseFilePath, LicenseFile.Format(installedLicenses));
            return this.UpdateLicenseDataModel(machine, license, false);
        }

        /// <summary>
        /// Deletes a license's own file from the machine's license folder and unassigns it.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <param name="machine">The machine.</param>
        /// <returns>Empty on success, else the error text.</returns>
        public string DeleteTheSelectedLicenseRelatedFile(LicenseNode license, Machine machine)
        {
            if (!LicenseManagerUtility.CheckNotNull(license, machine) || string.IsNullOrEmpty(machine.LicenseFilePath) || string.IsNullOrEmpty(license.LicenseFilePathInInventory))
            {
                return "UninstallLicense Failed. Inputs are empty.";
            }

            File.Delete(Path.Combine(machine.LicenseFilePath, Path.GetFileName(license.LicenseFilePathInInventory)));
            return this.UpdateLicenseDataModel(machine, license, false);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Adds a machine key to a license's machines, as the node it was installed on last, or
        /// takes it out.
        /// </summary>
        /// <param name="license">The stored license.</param>
        /// <param name="machineKey">The machine key ("HOST" or "HOST(SERVICE)").</param>
        /// <param name="assign">True to assign, false to unassign.</param>
        internal static void UpdateAssignment(LicenseNode license, string machineKey, bool assign)
        {
            license.MachinesList.Remove(machineKey);
            if (assign)
            {
                license.MachinesList.Add(machineKey);
                license.NodeName = machineKey;
            }
            else if (license.NodeName == machineKey)
            {
                license.NodeName = license.MachinesList.LastOrDefault();
            }
        }

        #endregion
    }
}
