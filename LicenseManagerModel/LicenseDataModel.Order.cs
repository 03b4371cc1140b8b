namespace LicenseManagerModel
{
    #region Using directives.
    using System.Collections.Generic;
    using System.Linq;
    using LicenseManagerEntity;
    #endregion

    /// <summary>
    /// The order of the licenses installed on a machine.
    /// </summary>
    public partial class LicenseDataModel
    {
        /// <summary>
        /// Stores the new order of a machine's licenses; a license appended with the reorder is
        /// recorded as installed on the machine.
        /// </summary>
        /// <param name="machine">The machine.</param>
        /// <param name="licenses">The machine's licenses in their new order.</param>
        /// <returns>Empty on success, else the error text.</returns>
        public string UpdateLicensesByOrder(Machine machine, IEnumerable<LicenseNode> licenses)
        {
            if (!LicenseManagerUtility.CheckNotNull(machine, licenses))
            {
                return "ReOrder of license failed. Inputs are empty.";
            }

            string machineKey = LicenseManagerUtility.FetchTheMachineName(machine);
            List<LicenseNode> storedLicenses = ManageDataModel.ReadLicenses();
            List<LicenseNode> orderedLicenses = licenses.Select(license => storedLicenses.FirstOrDefault(a => ManageDataModel.IsSameLicense(a, license))).Where(a => a != null).ToList();
            foreach (LicenseNode license in orderedLicenses.Where(a => !a.MachinesList.Contains(machineKey)))
            {
                LicenseModel.UpdateAssignment(license, machineKey, true);
            }

            ManageDataModel.WriteLicenses(storedLicenses);
            orderedLicenses.AddRange(storedLicenses.Where(a => a.MachinesList.Contains(machineKey)).Except(orderedLicenses));
            ManageDataModel.WriteLicenseOrder(machineKey, orderedLicenses);
            return string.Empty;
        }
    }
}
