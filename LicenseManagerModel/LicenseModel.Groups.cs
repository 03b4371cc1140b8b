namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using LicenseManagerEntity;
    #endregion

    /// <summary>
    /// The license groups.
    /// </summary>
    public partial class LicenseModel
    {
        #region Public Methods

        /// <summary>
        /// Adds a license group under a parent group, or at the top level for an empty parent name.
        /// </summary>
        /// <param name="groupName">The name of the new group.</param>
        /// <param name="parentGroupName">The parent group.</param>
        /// <returns>Empty on success, else the error message.</returns>
        public string AddLicenseGroup(string groupName, string parentGroupName)
        {
            List<LicenseGroup> groups = ManageDataModel.ReadGroups();
            LicenseGroup parentGroup = FindGroup(groups, parentGroupName);
            if (string.IsNullOrEmpty(groupName))
            {
                return "AddLicenseGroup failed. Group name is empty.";
            }

            if (FindGroup(groups, groupName) != null)
            {
                return "AddLicenseGroup failed. Group already exists.";
            }

            if (parentGroup == null && !string.IsNullOrEmpty(parentGroupName))
            {
                return "AddLicenseGroup failed. Parent group does not exist.";
            }

            groups.Add(new LicenseGroup { GroupName = groupName, ParentGroupName = parentGroup == null ? string.Empty : parentGroup.GroupName });
            ManageDataModel.WriteGroups(groups);
            return string.Empty;
        }

        /// <summary>
        /// Deletes a license group; "Default Group" is never deleted. Its child groups move up to
        /// its parent, and its licenses to its parent, or to "Default Group" for a top-level group.
        /// </summary>
        /// <param name="groupName">The group.</param>
        /// <returns>Empty on success, else the error message.</returns>
        public string DeleteLicenseGroup(string groupName)
        {
            List<LicenseGroup> groups = ManageDataModel.ReadGroups();
            LicenseGroup group = FindGroup(groups, groupName);
            if (group == null)
            {
                return "DeleteLicenseGroup failed. Group does not exist.";
            }

            if (group.GroupName == ManageDataModel.DefaultGroup)
            {
                return "DeleteLicenseGroup failed. Default Group cannot be deleted.";
            }

            string licenseGroupName = string.IsNullOrEmpty(group.ParentGroupName) ? ManageDataModel.DefaultGroup : group.ParentGroupName;
            MoveGroupContent(groups, group.GroupName, group.ParentGroupName, licenseGroupName);
            groups.Remove(group);
            ManageDataModel.WriteGroups(groups);
            return string.Empty;
        }

        /// <summary>
        /// Renames a license group, with the parent name of its child groups and the group name of
        /// its licenses; "Default Group" is never renamed.
        /// </summary>
        /// <param name="oldName">The group.</param>
        /// <param name="newName">Its new name.</param>
        /// <returns>Empty on success, else the error message.</returns>
        public string RenameLicenseGroup(string oldName, string newName)
        {
            List<LicenseGroup> groups = ManageDataModel.ReadGroups();
            LicenseGroup group = FindGroup(groups, oldName);
            LicenseGroup sameNamedGroup = FindGroup(groups, newName);
            if (group == null)
            {
                return "RenameLicenseGroup failed. Group does not exist.";
            }

            if (group.GroupName == ManageDataModel.DefaultGroup)
            {
                return "RenameLicenseGroup failed. Default Group cannot be renamed.";
            }

            if (sameNamedGroup != null && sameNamedGroup != group)
            {
                return "RenameLicenseGroup failed. Group already exists.";
            }

            MoveGroupContent(groups, group.GroupName, newName, newName);
            group.GroupName = newName;
            ManageDataModel.WriteGroups(groups);
            return string.Empty;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Finds a group by its name in any letter case.
        /// </summary>
        /// <param name="groups">The groups.</param>
        /// <param name="groupName">The group name.</param>
        /// <returns>The group, or null for no or an unknown name.</returns>
        internal static LicenseGroup FindGroup(IEnumerable<LicenseGroup> groups, string groupName)
        {
            return string.IsNullOrEmpty(groupName) ? null : groups.FirstOrDefault(a => string.Equals(a.GroupName, groupName, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gives the child groups of a group another parent and its licenses another group, and
        /// writes the licenses.
        /// </summary>
        /// <param name="groups">The groups, written by the caller.</param>
        /// <param name="groupName">The group.</param>
        /// <param name="parentGroupName">The new parent of its child groups.</param>
        /// <param name="licenseGroupName">The new group of its licenses.</param>
        private static void MoveGroupContent(IEnumerable<LicenseGroup> groups, string groupName, string parentGroupName, string licenseGroupName)
        {
            foreach (LicenseGroup childGroup in groups.Where(a => a.ParentGroupName == groupName))
            {
                childGroup.ParentGroupName = parentGroupName;
            }

            List<LicenseNode> licenses = ManageDataModel.ReadLicenses();
            foreach (LicenseNode license in licenses.Where(a => string.Equals(a.GroupName, groupName, StringComparison.OrdinalIgnoreCase)))
            {
                license.GroupName = licenseGroupName;
            }

            ManageDataModel.WriteLicenses(licenses);
        }

        #endregion
    }
}
