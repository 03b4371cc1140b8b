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
    /// The model's in-memory view of the data files: the inventory, the machines, the groups and the configuration, kept current after each change.
    /// </summary>
    public class ManageDataModel
    {
        public static IEnumerable<LicenseNode> PurchaseLicenses { get; set; }
        public static IEnumerable<LicenseNode> AssignedLicenses { get; set; }
        public static IEnumerable<LicenseNode> NonAssignedLicenses { get; set; }
        public static ObservableCollection<Machine> MachinesCollection { get; set; }
        public static IEnumerable<LicenseGroup> LicenseGroups { get; set; }
        public static string LicenseConfigurationType { get; set; }
        public static void Refresh() { throw new NotImplementedException("Issue 4"); }
        public static Machine FetchValidConfiguredServer(string machineName, string licenseServerVersion, StringBuilder errors) { throw new NotImplementedException("Issue 6"); }
        public bool TestService(string machineName) { throw new NotImplementedException("Issue 8"); }
    }
}
