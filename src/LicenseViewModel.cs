namespace LicenseManagerViewModel
{
    using System;
    using System.Linq;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;

    using LicenseManagerLogger;
    using LicenseManagerModel;
    using LicenseManagerEntity;

    /// <summary>
    /// LicenseViewModel
    /// </summary>
    public partial class LicenseViewModel : ViewModelBase, IComponentPurchaseViewColumns
    {
        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether [date visibility].
        /// </summary>
        /// <value><c>true</c> if [date visibility]; otherwise, <c>false</c>.</value>
        [DisplayName("Date time")]
        public bool DateVisibility
        {
            get
            {
                return this.dateVisibility;
            }

            set
            {
                this.dateVisibility = value;
                // Raises change notification so the date column's bound visibility updates.
                this.OnPropertyChanged("DateVisibility");
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Fetches the license text.
        /// </summary>
        /// <param name="licenseItem">The license item.</param>
        /// <returns>Returns string description.</returns>
        public static string FetchLicenseText(LicenseNode licenseItem)
        {
            string licenseDescriptionText = string.Empty;

            if (licenseItem != null && licenseItem.FeaturesList != null)
            {
                foreach (var feature in licenseItem.FeaturesList)
                {
                    if (!string.IsNullOrEmpty(feature.Description))
                    {
                        // TrimStart with an empty array trims leading white space. Each following
                        // line is indented with a tab and two spaces so multi-line descriptions
                        // line up under their first line.
                        var description = feature.Description.TrimStart(
                                new char[0]).Replace("\n", "\n\t  ");

                        // Both branches append the description and a newline, so the result always
                        // ends with "\n" unless no feature has a description, in which case it is
                        // empty.
                        if (!string.IsNullOrEmpty(licenseDescriptionText))
                        {
                            licenseDescriptionText = licenseDescriptionText + description + "\n";
                        }
                        else
                        {
                            licenseDescriptionText = description + "\n";
                        }
                    }
                }
            }

            return licenseDescriptionText;
        }

        /// <summary>
        /// Sets the model overwrite value. This method used since the setting should have done from front end.
        /// </summary>
        /// <param name="value">if true, update the license /if false, throws error when license is already installed.</param>
        public static void SetModelOverwriteValue(bool value)
        {
            // LicenseModel.IsOverwrite is static, so this setting applies to every later install
            // in the process, not just the current view.
            LicenseModel.IsOverwrite = value;
        }

        /// <summary>
        /// This method used to set the default value of the overwrite property in LicenseModel.
        /// </summary>
        public static void SetModelOverwriteValue()
        {
            // Set the overwrite property of the LicenseModel
            LicenseModel.IsOverwrite = true;
        }

        /// <summary>
        /// Fetches list of license assigned against the selected machine.
        /// </summary>
        /// <param name="machineObject">Machine object which is currently active/selected in client</param>
        /// <param name="nodeType">Node type</param>
        /// <returns>List of licenses</returns>
        public static ObservableCollection<LicenseNode> FetchLicenseForMachine(Machine machineObject, MachineOrLicenseType nodeType)
        {
            if (ManageDataModel.AssignedLicenses != null)
            {
                return new ObservableCollection<LicenseNode>(
                    ManageDataModel.AssignedLicenses.Where(node => node.MachinesList.Contains(LicenseManagerUtility.FetchTheMachineName(machineObject))));
            }
            else
            {
                return new ObservableCollection<LicenseNode>();
            }
        }

        /// <summary>
        /// Validates the product installation.
        /// </summary>
        /// <param name="machineObject">Machine Object</param>
        /// <returns>Returns message</returns>
        public static string FetchValidLicensesToInstall(Machine machineObject)
        {
            if (machineObject == null)
            {
                return "Install License Failed. Input is empty.";
            }

            string validationMessage = string.Empty;

            // Path, product and service checks are made only for local machines; remote machines
            // go straight to the license availability checks.
            if (!machineObject.RemoteMachine)
            {
                // Validations - Even before license is selected
                // check for license path
                if (string.IsNullOrEmpty(machineObject.LicenseFilePath))
                {
                    validationMessage = "Install License Failed. License file path is not configured.";
                }
                else
                {
                    // Product validation and service service running validation to install license to machine
                    if (machineObject.NodeType.Equals(MachineOrLicenseType.Machine))
                    {
                        validationMessage = LicenseViewModel.ValidateProductsInformation(machineObject);
                    }
                    else
                    {
                        // A server whose service status reads "UNKNOWN" in any letter case is
                        // treated as having no server service.
                        if (ServerServiceStatusResult(machineObject).ToUpper(CultureInfo.InvariantCulture).Equals("UNKNOWN"))
                        {
                            validationMessage = "Install License Failed. Selected server machine does not have server service.";
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(validationMessage))
            {
                return validationMessage;
            }

            // Fetching list of purchase license based on node type
            System.Collections.Generic.IEnumerable<LicenseNode> purchaseLicenseNodeNodes = LicenseTreeModel.FetchLicenseNodesBasedOnSelectedNodeType(machineObject.NodeType, machineObject);

            if (purchaseLicenseNodeNodes != null && purchaseLicenseNodeNodes.ToList().Count > 0)
            {
                // Expired licenses are dropped only after the list is known to be non-empty, so an
                // empty or null source falls through to the "No licenses" check below.
                purchaseLicenseNodeNodes = purchaseLicenseNodeNodes.Where(a => a.IsExpired.Equals(false));
            }

            // If license count is zero, error message to return from here
            if (purchaseLicenseNodeNodes == null || purchaseLicenseNodeNodes.ToList().Count == 0)
            {
                return "No licenses";
            }

            var machineName = machineObject.MachineName;

            if (machineObject.NodeType.Equals(MachineOrLicenseType.Server))
            {
                // For server machines the name is server name + (service name)
                machineName = machineObject.MachineName + "(" + machineObject.ServiceName + ")";
            }

            // fetch license for which service version not installed in the selected machine
            var validlicenseNodeNodes = new ObservableCollection<LicenseNode>(purchaseLicenseNodeNodes.Where(a => a.MachinesList == null || !a.MachinesList.Contains(machineName)));

            if (validlicenseNodeNodes.ToList().Count == 0)
            {
                return "No licenses";
            }

            // Reaching this point means validation passed and at least one license can still be
            // installed, so the empty message signals success.
            return validationMessage;
        }

        /// <summary>
        /// Fetches list of unassigned license that belongs to product based on version support.
        /// </summary>
        /// <param name="nodeType">Node type</param>
        /// <returns>License nodes list</returns>
        public static ObservableCollection<LicenseNode> FetchAllNonAssignedLicenses(MachineOrLicenseType nodeType)
        {
            var purchasedLicenses = new ObservableCollection<LicenseNode>();

            if (ManageDataModel.NonAssignedLicenses != null && ManageDataModel.NonAssignedLicenses.ToList().Count > 0)
            {
                switch (nodeType)
                {
                    case MachineOrLicenseType.Group:
                        {
                            // Group level shows every unassigned license regardless of its license
                            // type.
                            purchasedLicenses = new ObservableCollection<LicenseNode>(ManageDataModel.NonAssignedLicenses);

                            break;
                        }
                    case MachineOrLicenseType.Server:
                        {
                            purchasedLicenses = LicenseViewModel.FetchServerRelatedNonAssignedLicenses();

                            break;
                        }

                    // Component and any unlisted node type both filter the unassigned licenses by
                    // matching license type.
                    case MachineOrLicenseType.Component:
                    default:
                        {
                            purchasedLicenses = new ObservableCollection<LicenseNode>(
                                        ManageDataModel.NonAssignedLicenses.Where(
                                            a => a.LicenseType.Equals(nodeType)));

                            break;
                        }
                }
            }

            // Fetch all purchase license from assigned license to sync-up in non- assigned license
            if (purchasedLicenses == null || purchasedLicenses.ToList().Count == 0)
            {
                if (ManageDataModel.AssignedLicenses != null)
                {
                    // In case of server when there is no license in non-assigned license, 
                    // pulling purchases from purchase licenses which have ANY string within the component name
                    if (nodeType.Equals(MachineOrLicenseType.Server))
                    {
                        // Fallback for servers takes from all purchased licenses, not only
                        // unassigned ones, limited to server licenses whose component name
                        // contains "ANY". PurchaseLicenses is not checked for null here.
                        purchasedLicenses = new ObservableCollection<LicenseNode>(ManageDataModel.PurchaseLicenses.Where(
                                        a => a.LicenseType.Equals(MachineOrLicenseType.Server) && a.ComponentName.ToUpperInvariant().Contains("ANY")));
                    }

                    // When the configuration type is set, allow to pick license which is already assigned to some machine
                    else if (ManageDataModel.LicenseConfigurationType.ToUpper(CultureInfo.InvariantCulture).Equals("TRUE"))
                    {
                        purchasedLicenses = new ObservableCollection<LicenseNode>(
                                        ManageDataModel.AssignedLicenses.Where(a => a.LicenseType.Equals(nodeType)));
                    }
                }
            }

            return purchasedLicenses;
        }

        /// <summary>
        /// Fetches list of license assigned against the selected Non Machine.
        /// </summary>
        /// <param name="nodeType">Node type</param>
        /// <returns>Returns list of assigned licenses.</returns>
        public static ObservableCollection<LicenseNode> FetchAllAssignedLicenses(MachineOrLicenseType nodeType)
        {
            var assignedLicenses = new ObservableCollection<LicenseNode>();

            if (ManageDataModel.AssignedLicenses != null)
            {
                switch (nodeType)
                {
                    case MachineOrLicenseType.Group:
                        // Group level returns every assigned license with no type filter.
                        assignedLicenses = new ObservableCollection<LicenseNode>(ManageDataModel.AssignedLicenses);
                        break;

                    case MachineOrLicenseType.Machine:
                        assignedLicenses = new ObservableCollection<LicenseNode>(ManageDataModel.AssignedLicenses.Where(a => a.LicenseType.Equals(nodeType)));
                        break;

                    case MachineOrLicenseType.Component:
                        assignedLicenses = new ObservableCollection<LicenseNode>(ManageDataModel.AssignedLicenses.Where(a => a.LicenseType.Equals(nodeType)));
                        break;

                    case MachineOrLicenseType.Server:
                        assignedLicenses = new ObservableCollection<LicenseNode>(ManageDataModel.AssignedLicenses.Where(a => a.LicenseType.Equals(nodeType)));
                        break;
                }
            }

            return assignedLicenses;
        }

        /// <summary>
        /// Fetches list of list of license assigned against the selected group.
        /// </summary>
        /// <param name="groupName">Group Name</param>
        /// <param name="nodeType">Selected Node type</param>
        /// <returns>Returns list of group assigned licenses.</returns>
        public static ObservableCollection<LicenseNode> FetchAllAssignedGroupLicenses(string groupName, MachineOrLicenseType nodeType)
        {
            var assignedLicenses = new ObservableCollection<LicenseNode>();

            if (ManageDataModel.AssignedLicenses == null)
            {
                return assignedLicenses;
            }

            switch (nodeType)
            {
                case MachineOrLicenseType.Group:
                    assignedLicenses =
                        new ObservableCollection<LicenseNode>(
                        ManageDataModel.AssignedLicenses.Where(a => a.GroupName.ToUpperInvariant().Equals(groupName.ToUpperInvariant())));

                    break;

                case MachineOrLicenseType.Machine:
                    assignedLicenses =
                        new ObservableCollection<LicenseNode>(
                            ManageDataModel.AssignedLicenses.Where(
                                a =>
                                a.GroupName.ToUpperInvariant().Equals(groupName.ToUpperInvariant())
                                && a.LicenseType.Equals(nodeType)));

                    break;

                case MachineOrLicenseType.Component:
                    assignedLicenses =
                        new ObservableCollection<LicenseNode>(
                            ManageDataModel.AssignedLicenses.Where(
                                a =>
                                a.GroupName.ToUpperInvariant().Equals(groupName.ToUpperInvariant())
                                && a.LicenseType.Equals(nodeType)));

                    break;

                case MachineOrLicenseType.Server:
                    assignedLicenses =
                        new ObservableCollection<LicenseNode>(
                            ManageDataModel.AssignedLicenses.Where(
                                a =>
                                a.GroupName.ToUpperInvariant().Equals(groupName.ToUpperInvariant())
                                && a.LicenseType.Equals(nodeType)));

                    break;
            }

            return assignedLicenses;
        }

        /// <summary>
        /// Fetches list of unassigned license that belongs to product based on version in selected group level.
        /// </summary>
        /// <param name="groupName">Group name</param>
        /// <param name="nodeType">Selected node type</param>
        /// <param name="serviceVersion">service Version of the service which is bubbled up from server(might be licenseserver/priceserver/locationserver)</param>
        /// <returns>License nodes list</returns>
        public static ObservableCollection<LicenseNode> FetchAllNonAssignedGroupLicenses(string groupName, MachineOrLicenseType nodeType, string serviceVersion)
        {
            var purchaseLicense = new ObservableCollection<LicenseNode>();

            if (ManageDataModel.PurchaseLicenses == null || ManageDataModel.NonAssignedLicenses == null)
            {
                return purchaseLicense;
            }

            switch (nodeType)
            {
                case MachineOrLicenseType.Group:
                    // With the configuration type set to "TRUE", all purchased licenses of the
                    // group are offered, assigned or not; otherwise only the unassigned licenses
                    // of that group, of any type.
                    if (ManageDataModel.LicenseConfigurationType.ToUpper(CultureInfo.InvariantCulture).Equals("TRUE"))
                    {
                        purchaseLicense = new ObservableCollection<LicenseNode>(
                                ManageDataModel.PurchaseLicenses.Where(a => a.GroupName.ToUpperInvariant().Equals(groupName.ToUpperInvariant())));
                    }
                    else
                    {
                        purchaseLicense = new ObservableCollection<LicenseNode>(
                            ManageDataModel.NonAssignedLicenses.Where(a =>
                                                            a.GroupName.ToUpperInvariant().Equals(groupName.ToUpperInvariant())));
                    }

                    break;

                case MachineOrLicenseType.Machine:
                case MachineOrLicenseType.Component:
                    purchaseLicense = FetchGroupRelatedLicenses(groupName, nodeType);
                    break;

                case MachineOrLicenseType.Server:
                    purchaseLicense = LicenseViewModel.FetchNonAssignedLicenseForServiceVersion(serviceVersion, nodeType, groupName);
                    break;
            }

            return purchaseLicense;
        }

        /// <summary>
        /// Fetches list of license assigned against the selected machine.
        /// </summary>
        /// <param name="componentName">Component Name</param>
        /// <param name="nodeType">Selected Node Type</param>
        /// <returns>Many assigned license</returns>
        public static ObservableCollection<LicenseNode> FetchAssignedLicenses(string componentName, MachineOrLicenseType nodeType)
        {
            // AssignedLicenses is not checked for null here, unlike the sibling methods.
            return new ObservableCollection<LicenseNode>(
                ManageDataModel.AssignedLicenses.Where(
                        a => a.LicenseType.Equals(nodeType)
                        && a.ComponentName.ToUpperInvariant().Equals(componentName.ToUpperInvariant())));
        }

        /// <summary>
        /// Fetches list of license assigned against the search criteria.
        /// </summary>
        /// <param name="serialNumber">Serial Number</param>
        /// <param name="nodeType">Selected Node Type</param>
        /// <returns>Many non assigned license</returns>
        public static ObservableCollection<LicenseNode> FetchAssignedLicenseForSerialNumber(string serialNumber, MachineOrLicenseType nodeType)
        {
            if (ManageDataModel.AssignedLicenses != null)
            {
                return new ObservableCollection<LicenseNode>(
                        ManageDataModel.AssignedLicenses.Where(
                            a => a.SerialNumber.ToUpperInvariant().Contains(serialNumber.ToUpperInvariant())
                            && (a.LicenseType.Equals(nodeType))));
            }
            else
            {
                return new ObservableCollection<LicenseNode>();
            }
        }

        /// <summary>
        /// Fetches list of license non assigned against the selected license.
        /// </summary>
        /// <param name="componentName">Machine Name</param>
        /// <param name="nodeType">Selected Node Type</param>
        /// <returns>Many non assigned license</returns>
        public static ObservableCollection<LicenseNode> FetchNonAssignedLicenses(string componentName, MachineOrLicenseType nodeType)
        {
            if (ManageDataModel.NonAssignedLicenses != null)
            {
                return new ObservableCollection<LicenseNode>(
                        ManageDataModel.NonAssignedLicenses.Where(
                            a => a.LicenseType.Equals(nodeType)
                            && a.ComponentName.ToUpperInvariant().Equals(componentName.ToUpperInvariant())));
            }
            else
            {
                return new ObservableCollection<LicenseNode>();
            }
        }

        /// <summary>
        /// Fetches list of license non assigned against the search criteria.
        /// </summary>
        /// <param name="serialNumber">Serial Number</param>
        /// <param name="nodeType">Selected Node Type</param>
        /// <returns>Many non assigned license</returns>
        public static ObservableCollection<LicenseNode> FetchNonAssignedLicenseForSerialNumber(string serialNumber, MachineOrLicenseType nodeType)
        {
            if (ManageDataModel.NonAssignedLicenses != null)
            {
                return new ObservableCollection<LicenseNode>(
                        ManageDataModel.NonAssignedLicenses.Where(a => a.SerialNumber.ToUpperInvariant().Contains(serialNumber.ToUpperInvariant()) && a.LicenseType.Equals(nodeType)));
            }
            else
            {
                return new ObservableCollection<LicenseNode>();
            }
        }

        /// <summary>
        /// Fetches non assigned license for group/copmpute/service based on service version/selected node type.
        /// </summary>
        /// <param name="serviceVersion">Service version</param>
        /// <param name="nodeType">Selected node type</param>
        /// <param name="groupName">Selected group name</param>
        /// <returns>Returns list of non assigned license based on selected node type and service version.</returns>
        public static ObservableCollection<LicenseNode> FetchNonAssignedLicenseForServiceVersion(string serviceVersion, MachineOrLicenseType nodeType, string groupName)
        {
            var versionLicenses = new ObservableCollection<LicenseNode>();

            // In "TRUE" configuration mode the service version match is taken from all purchased
            // licenses; otherwise from unassigned ones only.
            if (ManageDataModel.LicenseConfigurationType.ToUpper(CultureInfo.InvariantCulture).Equals("TRUE"))
            {
                // fetch license for which service version not installed in the selected machine
                if (ManageDataModel.PurchaseLicenses != null)
                {
                    versionLicenses =
                        new ObservableCollection<LicenseNode>(
                            ManageDataModel.PurchaseLicenses.Where(a => a.LicenseType.Equals(nodeType) && a.GroupName.ToUpperInvariant().Equals(groupName.ToUpperInvariant()) && a.LicenseServerVersion.Contains(serviceVersion)));
                }
                else
                {
                    versionLicenses = new ObservableCollection<LicenseNode>();
                }
            }
            else
            {
                // fetch license for which service version not installed in the selected machine
                if (ManageDataModel.NonAssignedLicenses != null)
                {
                    versionLicenses =
                        new ObservableCollection<LicenseNode>(
                            ManageDataModel.NonAssignedLicenses.Where(a => a.LicenseType.Equals(nodeType) && a.GroupName.ToUpperInvariant().Equals(groupName.ToUpperInvariant()) && a.LicenseServerVersion.Contains(serviceVersion)));
                }
                else
                {
                    versionLicenses = new ObservableCollection<LicenseNode>();
                }
            }

            var anyComponentLicenses = new ObservableCollection<LicenseNode>();

            if (ManageDataModel.PurchaseLicenses != null)
            {
                // fetch license for which service version not installed in the selected machine
                anyComponentLicenses =
                    new ObservableCollection<LicenseNode>(
                        ManageDataModel.PurchaseLicenses.Where(
                            a => a.LicenseType.Equals(nodeType)
                            && a.ComponentName.ToUpperInvariant().Contains(LicenseMessages.ANY.ToUpperInvariant())
                            && a.GroupName.ToUpperInvariant().Equals(groupName.ToUpperInvariant())
                            && a.LicenseServerVersion.Contains(serviceVersion)));

                if (anyComponentLicenses != null && anyComponentLicenses.ToList().Count > 0)
                {
                    foreach (var item in anyComponentLicenses.Except(versionLicenses).ToList())
                    {
                        versionLicenses.Add(item);
                    }
                }
            }

            return versionLicenses;
        }

        /// <summary>
        /// Fetches the list of license present in DataModel. Not based on linkage.
        /// </summary>
        /// <returns>List of Licenses</returns>
        public static ObservableCollection<LicenseNode> FetchAllLicenses()
        {
            if (ManageDataModel.PurchaseLicenses != null)
            {
                return new ObservableCollection<LicenseNode>(
                    ManageDataModel.PurchaseLicenses.Where(a => a.IsActive || (a.MachinesList != null && a.MachinesList.ToList().Count > 0)));
            }
            else
            {
                return new ObservableCollection<LicenseNode>();
            }
        }

        /// <summary>
        /// Verify server machines license present to install in nonassigned license view.
        /// </summary>
        /// <param name="machineObject">Selected server machine</param>
        /// <returns>return true or false</returns>
        public static bool VerifyServerLicensePresentToInstall(Machine machineObject)
        {
            if (machineObject != null)
            {
                // Fetching list of purchase license based on node type
                var licenseNodes = LicenseViewModel.FetchAllNonAssignedLicenses(machineObject.NodeType);

                // Keeps licenses that either carry no features or belong to the TEAMCENTERENG
                // component with a serial number lacking "TC"; these are the licenses present to
                // install.
                var noFeatureLicenseNodes =
                    new ObservableCollection<LicenseNode>(
                        licenseNodes.Where(
                            nodeItem => nodeItem.FeaturesList == null || nodeItem.FeaturesList.Count == 0 ||
                                        (nodeItem.ComponentName.Contains(LicenseMessages.TEAMCENTERENG) && !nodeItem.SerialNumber.Contains("TC"))));

                // True when at least one license matched the filter above.
                return noFeatureLicenseNodes.Count() > 0;
            }

            return false;
        }
        
        /// <summary>
        /// Verify server machines license present in systemt that not assigned to any machine: 28-Nov-2011
        /// this will floor users from trying to add license that is not there in the server
        /// need not have this method here, but since serviceViewModel is in client, invoked from here
        /// </summary>
        /// <param name="machineObject">Selected machine</param>
        /// <returns>return true or false</returns>
        public static bool IsServerLicensesAvailableInInventoryForSelectedMachine(Machine machineObject)
        {
            // Starts false and is set true only when exactly one candidate license remains; every
            // other count, including zero and the case where more than one is unassigned, returns
            // false.
            bool valueReturn = false;

            if (machineObject != null)
            {
                // Fetching list of purchase license based on node type
                ObservableCollection<LicenseNode> licenseNodes = LicenseViewModel.FetchAllNonAssignedLicenses(machineObject.NodeType);

                var noFeatureLicenseNodes =
                    new ObservableCollection<LicenseNode>(
                        licenseNodes.Where(
                            nodeItem => nodeItem.FeaturesList == null || nodeItem.FeaturesList.Count == 0 ||
                                        (nodeItem.ComponentName.Contains(LicenseMessages.TEAMCENTERENG) && !nodeItem.SerialNumber.Contains("TC"))));

                // More than one candidate without machines leaves the result false; this block
                // only reassigns the starting value, and the exact-one check below decides the
                // outcome.
                if (noFeatureLicenseNodes.Where(nodeItem => (nodeItem != null) && (nodeItem.MachinesList == null || nodeItem.MachinesList.Count == 0)).Count() > 1)
                {
                    // If more than one license is there, we cannot continue with install with log server address
                    valueReturn = false;
                }

                if (noFeatureLicenseNodes.Count() == 1)
                {
                    // The single remaining candidate is stored as the selected non-assigned
                    // license, so a true result also changes shared selection state that later
                    // install steps read.
                    LicenseViewModel.SelectedNonAssignedLicense = noFeatureLicenseNodes[0];
                    valueReturn = true;
                }
            }
            else
            {
                valueReturn = false;
            }

            return valueReturn;
        }

        #endregion
    }
}
