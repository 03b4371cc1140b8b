namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml;
    using LicenseManagerEntity;
    #endregion

    /// <summary>
    /// A session of queries and edits of the stored licenses.
    /// </summary>
    public partial class LicenseDataModel : IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Fetches every stored license, with its machines and comment.
        /// </summary>
        /// <returns>The licenses, read into a list, so they can be used after the session ends.</returns>
        public IEnumerable<LicenseNode> FetchAllLicenseNodes()
        {
            return ManageDataModel.ReadLicenses();
        }

        /// <summary>
        /// Fetches the licenses of a type that share the serial number before '-': every upgrade
        /// level of the serial, the one of that exact serial number first.
        /// </summary>
        /// <param name="licenseType">The license type.</param>
        /// <param name="serialNumber">The serial number, with or without its upgrade level.</param>
        /// <returns>The licenses; empty when none matches.</returns>
        public IEnumerable<LicenseNode> FetchLicenseBySerialNumber(MachineOrLicenseType licenseType, string serialNumber)
        {
            string baseSerialNumber = (serialNumber ?? string.Empty).Split('-')[0];
            return ManageDataModel.ReadLicenses()
                .Where(a => a.LicenseType == licenseType && string.Equals(a.SerialNumber.Split('-')[0], baseSerialNumber, StringComparison.OrdinalIgnoreCase))
                .OrderBy(a => !string.Equals(a.SerialNumber, serialNumber, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// Fetches the license of a type with that exact serial number.
        /// </summary>
        /// <param name="licenseType">The license type.</param>
        /// <param name="serialNumber">The serial number, upgrade level included.</param>
        /// <returns>The license, or null.</returns>
        public LicenseNode FetchLicense(MachineOrLicenseType licenseType, string serialNumber)
        {
            return ManageDataModel.ReadLicenses().FirstOrDefault(a => a.LicenseType == licenseType && string.Equals(a.SerialNumber, serialNumber, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Fetches the license whose file in the inventory is at that path.
        /// </summary>
        /// <param name="licensePath">The path of the license file in the inventory.</param>
        /// <returns>The license, or null.</returns>
        public LicenseNode FetchLicenseByLicensePath(string licensePath)
        {
            if (string.IsNullOrEmpty(licensePath))
            {
                return null;
            }

            return ManageDataModel.ReadLicenses().FirstOrDefault(a => string.Equals(a.LicenseFilePathInInventory, licensePath, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Fetches a watchdog license, with its component, by its full serial number: a watchdog
        /// serial is not cut at '-' as the upgrade levels of other licenses are.
        /// </summary>
        /// <param name="licenseType">The license type.</param>
        /// <param name="serialNumber">The serial number.</param>
        /// <returns>The license, or null.</returns>
        public LicenseNode FetchLicenseWithComponent(MachineOrLicenseType licenseType, string serialNumber)
        {
            return this.FetchLicense(licenseType, serialNumber);
        }

        /// <summary>
        /// Fetches the licenses installed on a machine, named by its key ("HOST" or
        /// "HOST(SERVICE)"); for a license server the bare machine name stands for each of its
        /// services. Names are compared ignoring case.
        /// </summary>
        /// <param name="machineName">The machine name or key.</param>
        /// <param name="nodeType">The node type of the machine.</param>
        /// <returns>The licenses; empty when none is installed.</returns>
        public ObservableCollection<LicenseNode> FetchLicenseByMachineName(string machineName, MachineOrLicenseType nodeType)
        {
            string machineKey = machineName ?? string.Empty;
            return new ObservableCollection<LicenseNode>(ManageDataModel.ReadLicenses().Where(
                a => a.MachinesList.Any(entry => nodeType == MachineOrLicenseType.Server
                    ? entry.Contains("(") && (string.Equals(entry, machineKey, StringComparison.OrdinalIgnoreCase) || entry.StartsWith(machineKey + "(", StringComparison.OrdinalIgnoreCase))
                    : string.Equals(entry, machineKey, StringComparison.OrdinalIgnoreCase))));
        }

        /// <summary>
        /// Moves licenses into a group.
        /// </summary>
        /// <param name="licenses">The licenses to move.</param>
        /// <param name="licenseType">The license type.</param>
        /// <param name="groupName">The group.</param>
        /// <returns>Empty on success, else the error message.</returns>
        public string UpdateGroupNameInComponent(ObservableCollection<LicenseNode> licenses, MachineOrLicenseType licenseType, string groupName)
        {
            if (licenses == null || licenses.Count == 0)
            {
                return "UpdateGroupNameInComponent failed. Inputs are empty.";
            }

            LicenseGroup group = LicenseModel.FindGroup(ManageDataModel.ReadGroups(), groupName);
            if (group == null)
            {
                return "UpdateGroupNameInComponent failed. Group does not exist.";
            }

            List<LicenseNode> allLicenses = ManageDataModel.ReadLicenses();
            foreach (LicenseNode license in allLicenses.Where(a => licenses.Any(b => ManageDataModel.IsSameLicense(a, b))))
            {
                license.GroupName = group.GroupName;
            }

            ManageDataModel.WriteLicenses(allLicenses);
            return string.Empty;
        }

        /// <summary>
        /// Moves a group under another group, or to the top level for an empty parent name. A
        /// group is never moved under itself or one of its child groups.
        /// </summary>
        /// <param name="groupName">The group.</param>
        /// <param name="parentGroupName">The new parent group.</param>
        /// <returns>Empty on success, else the error message.</returns>
        public string UpdateParentGroupName(string groupName, string parentGroupName)
        {
            List<LicenseGroup> groups = ManageDataModel.ReadGroups();
            LicenseGroup group = LicenseModel.FindGroup(groups, groupName);
            LicenseGroup parentGroup = LicenseModel.FindGroup(groups, parentGroupName);
            if (group == null || (parentGroup == null && !string.IsNullOrEmpty(parentGroupName)))
            {
                return "UpdateParentGroupName failed. Group does not exist.";
            }

            for (LicenseGroup item = parentGroup; item != null; item = LicenseModel.FindGroup(groups, item.ParentGroupName))
            {
                if (item == group)
                {
                    return "UpdateParentGroupName failed. A group cannot be moved under itself or its child group.";
                }
            }

            group.ParentGroupName = parentGroup == null ? string.Empty : parentGroup.GroupName;
            ManageDataModel.WriteGroups(groups);
            return string.Empty;
        }

        /// <summary>
        /// Stores the comment of a license; an empty comment removes it. A comment with a
        /// character that XML can't hold is refused before the file is touched (the XML writer
        /// would stop halfway and leave the file broken).
        /// </summary>
        /// <param name="componentName">The component name.</param>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="licenseType">The license type (a license is known by its serial number and component).</param>
        /// <param name="comment">The comment.</param>
        /// <returns>Empty on success, else the error message.</returns>
        public string UpdateLicenseComment(string componentName, string serialNumber, MachineOrLicenseType licenseType, string comment)
        {
            LicenseNode license = ManageDataModel.ReadLicenses().FirstOrDefault(a => a.ComponentName == componentName && a.SerialNumber == serialNumber);
            if (license == null)
            {
                return "UpdateLicenseComment failed. License does not exist.";
            }

            try
            {
                XmlConvert.VerifyXmlChars(comment ?? string.Empty);
            }
            catch (XmlException)
            {
                return "UpdateLicenseComment failed. The comment holds a character that can't be stored.";
            }

            ManageDataModel.WriteComment(license, comment);
            return string.Empty;
        }

        /// <summary>
        /// Ends the session.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
