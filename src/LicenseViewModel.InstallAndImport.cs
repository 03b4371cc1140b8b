/*
 * Handles the install, import and uninstall side of the licence view model. Static helpers read
 * the shared ManageDataModel collections, or open a short-lived data model, to decide whether an
 * install may go ahead, whether context menus are enabled, and to regroup licences.
 * CreateNonAssignedLicenseObjects runs an import. It subscribes to LicenseModel events, builds the
 * imported nodes, filters them through FetchToBeInstalledLicenses and, in direct-install mode,
 * installs the first candidate. Its finally block then reports the outcome and asks for a tree
 * refresh. The two configured-mode install methods store the selected machine and licence, plus
 * the static SelectedLicense and SelectedNonAssignedLicense, before calling
 * InstallLicenseFileBasedOnMachineType. They report outcomes through events such as
 * AppendOrOverwriteDialogEventHandler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ElleLix.Diagnostics;
using LicenseManagerEntity;
using LicenseManagerModel;

namespace LicenseManagerViewModel
{
    /// <summary>
    /// License View Model class
    /// </summary>
    public partial class LicenseViewModel : ViewModelBase, IComponentPurchaseViewColumns
    {
        #region Methods

        /// <summary>
        /// Checks for install proceed.
        /// </summary>
        /// <param name="machineObject"> machine object parameter.</param>
        /// <param name="licenseObject"> license object parameter</param>
        /// <returns> an integer result.</returns>
        public static int FetchFolderBasedInstallProceedResult(Machine machineObject, LicenseNode licenseObject)
        {
            // The result codes are 0 when nothing blocks the install, 2 when the node already
            // holds a watchdog licence, and 1 when the install folder already has a matching
            // licence file. A failed null check, or a node with no assigned licences, leaves 0.
            // InstallLicensesInfolderConfiguredMode maps each code to an action.
            int result = 0;
            if (LicenseManagerUtility.CheckNotNull(machineObject, licenseObject, ManageDataModel.AssignedLicenses))
            {
                // Assigned licences belong to this machine when their NodeName equals this name by
                // exact, case-sensitive string equality.
                string localComponentName = LicenseManagerUtility.FetchTheMachineName(machineObject);
                ObservableCollection<LicenseNode> selectedMachineInstalledLicenses = new ObservableCollection<LicenseNode>(from license in ManageDataModel.AssignedLicenses
                                          where license.NodeName == localComponentName
                                          select license);
                // With no licence assigned to the node, the result stays 0 and the folder is never
                // scanned.
                if (selectedMachineInstalledLicenses != null
                    && selectedMachineInstalledLicenses.ToList().Count > 0)
                {
                    // The watchdog test comes before the folder scan, so a node with a watchdog
                    // returns 2 even if a matching file also exists.
                    ObservableCollection<LicenseNode> watchDogLicense =
                        new ObservableCollection<LicenseNode>(from watchDog in selectedMachineInstalledLicenses where
                        watchDog.LicenseType == MachineOrLicenseType.Watchdog select watchDog);
                    if (watchDogLicense != null
                        && watchDogLicense.ToList().Count > 0)
                    {
                        result = 2;
                    }
                    else
                    {
                        // The folder is the installed-directory path for the machine joined with
                        // the last segment of the machine's LicenseFilePath. For example, a
                        // LicenseFilePath ending in "\lics" adds "lics" as the final folder name.
                        string filePath =
                        Path.Combine(
                        LicenseManagerUtility.FetchLicenseInstalledDirectoryPath(
                        machineObject.MachineName, machineObject.LicenseFilePath),
                        Path.GetFileName(machineObject.LicenseFilePath));
                        // If the folder does not exist, the result stays 0 and the install
                        // proceeds.
                        if (Directory.Exists(filePath))
                        {
                            // Directory.GetFiles with no search option lists only the top folder,
                            // so licence files in subfolders are not compared.
                            string[] filesList = Directory.GetFiles(filePath);
                            foreach (string fileName in filesList)
                            {
                                // The substring test looks at the whole upper-cased path, not only
                                // the extension.
                                if (fileName.ToUpper(CultureInfo.InvariantCulture)
                                        .Contains(".LIC"))
                                {
                                    // Both sides are upper-cased with the invariant culture before
                                    // their file names are compared, so "site.lic" in the folder
                                    // matches an inventory path ending in "SITE.LIC". The first
                                    // match sets 1 and stops the scan.
                                    if (
                                        Path.GetFileName(
                                            fileName.ToUpper(CultureInfo.InvariantCulture)).Equals(
                                                        Path.GetFileName(
                                                            licenseObject.LicenseFilePathInInventory.ToUpper(
                                                                CultureInfo.InvariantCulture))))
                                    {
                                        result = 1;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Checks for install proceed.
        /// </summary>
        /// <param name="machineObject"> machine object parameter.</param>
        /// <param name="licenseObject"> license object parameter</param>
        /// <returns> a boolean result.</returns>
        public static bool FetchInstallProceedResult(Machine machineObject, LicenseNode licenseObject)
        {
            // The result starts as true, so a null machine or licence returns true, which callers
            // read as already installed. A missing AssignedLicenses collection, or a node with no
            // licences, returns false.
            bool result = true;
            if (machineObject != null
                && licenseObject != null)
            {
                // The node is matched with the same name comparison as the folder-based check.
                string localComponentName = LicenseManagerUtility.FetchTheMachineName(machineObject);
                if (ManageDataModel.AssignedLicenses != null)
                {
                    ObservableCollection<LicenseNode> selectedMachineInstalledLicenses =
                        new ObservableCollection<LicenseNode>(
                        ManageDataModel.AssignedLicenses.Where(
                        license => license.NodeName == localComponentName));
                    if (selectedMachineInstalledLicenses != null
                        && selectedMachineInstalledLicenses.ToList().Count > 0)
                    {
                        // Any assigned licence on the node that carries installed features counts
                        // as installed.
                        ObservableCollection<LicenseNode> licenses =
                            new ObservableCollection<LicenseNode>(from license in selectedMachineInstalledLicenses
                                                                  where ((license.Features != null) && (license.Features.Count > 0))
                                                                  select license);
                        if (licenses != null
                            && licenses.ToList().Count > 0)
                        {
                            result = true;
                        }
                        else
                        {
                            // The node has licences, but none of them carries features, so the
                            // install may proceed.
                            result = false;
                        }
                    }
                    else
                    {
                        // No licence is assigned to this node, so nothing counts as installed.
                        result = false;
                    }
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// this method is used to enable / disable Upgrade / Purchase node.
        /// </summary>
        /// <param name="value">value input parameter</param>
        /// <returns> a boolean variable.</returns>
        public static bool EnableManageUpgradePurchaseViewContextMenu(bool value)
        {
            // This reads the static SelectedLicense shared across the view model. With nothing
            // selected, the menu stays enabled.
            if (SelectedLicense != null)
            {
                // A watchdog selection always disables the menu, whatever the value argument is.
                if (SelectedLicense.LicenseType == MachineOrLicenseType.Watchdog)
                {
                    return false;
                }

                // This collects purchase licences of the same type with exactly the same serial
                // that are assigned to more than one machine. For example, serial "A1" listed on
                // two machines gives one match.
                ObservableCollection<LicenseNode> result =
                new ObservableCollection<LicenseNode>(
                    ManageDataModel.PurchaseLicenses.Where(
                        a =>
                        SelectedLicense.LicenseType.Equals(a.LicenseType) &&
                        a.SerialNumber.Equals(SelectedLicense.SerialNumber)
                        && a.MachinesList.Count() > 1));
                // The menu is disabled only when such a shared licence exists and value is true.
                // With value false it stays enabled.
                if (result.Count > 0 && value)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Determines whether the selected license is installed on local machine.
        /// </summary>
        /// <param name="machineObject">The machine object.</param>
        /// <param name="nodeType">node type of license.</param>
        /// <returns>
        ///   <c>true</c> if the licenses are installed; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsLicensesInstalled(Machine machineObject, MachineOrLicenseType nodeType)
        {
            // The empty collection is the default, so a null or empty store, or a null machine,
            // returns false.
            ObservableCollection<LicenseNode> result = new ObservableCollection<LicenseNode>();
            IEnumerable<LicenseNode> nodes = null;
            // Nodes are loaded through a LicenseDataModel that is disposed right after the fetch.
            // Filtering then works on the returned sequence.
            using (LicenseDataModel licenseModel = new LicenseDataModel())
            {
                nodes = licenseModel.FetchAllLicenseNodes();
            }

            if (nodes != null && nodes.ToList().Count > 0 && machineObject != null)
            {
                // Non-watchdog types match any licence of any type listing the machine. Only the
                // watchdog case also filters on licence type.
                if (nodeType != MachineOrLicenseType.Watchdog)
                {
                    result = new ObservableCollection<LicenseNode>(from license in nodes
                                                                   where ((license.MachinesList != null)
                                                                   && license.MachinesList.Contains(machineObject.MachineName))
                                                                   select license);
                }
                else
                {
                    result = new ObservableCollection<LicenseNode>(from license in nodes
                                                                   where ((license.LicenseType == MachineOrLicenseType.Watchdog)
                                                                   && (license.MachinesList != null)
                                                                   && license.MachinesList.Contains(machineObject.MachineName))
                                                                   select license);
                }
            }

            // Any single matching licence is enough to report the machine as installed.
            if (result != null && result.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// this method shows the machine name along with product information.
        /// </summary>
        /// <param name="machineObject">machine input parameter.</param>
        /// <returns>a string variable.</returns>
        public static string ValidateProductsInformation(Machine machineObject)
        {
            // An empty string means validation passed. Any other value is a ready-to-show failure
            // message.
            string error = string.Empty;
            if (machineObject != null)
            {
                // Only a local server node is checked against its installed products. Client nodes
                // and remote machines pass without checks.
                if (machineObject.NodeType != MachineOrLicenseType.Server
                    || machineObject.RemoteMachine)
                {
                    error = string.Empty;
                }
                else
                {
                    // ValidateProducts returning false turns into the unsupported-products
                    // message.
                    if (!LicenseModel.ValidateProducts(machineObject))
                    {
                        error = "Install License failed. Supported products are not installed.";
                    }
                }
            }
            else
            {
                error = "Install License failed. Inputs are empty.";
            }
            return error;
        }

        /// <summary>
        /// this method needs to be called to fetch the component name
        /// </summary>
        /// <param name="componentItem">component Item input parameter</param>
        /// <returns>An instance of server component name</returns>
        public static string FetchServerComponentName(TreeViewModel componentItem)
        {
            // A null tree item gives an empty name instead of an exception.
            if (componentItem == null)
            {
                return string.Empty;
            }

            // This rebuilds PurchaseTreeRootName with the child-count suffix removed from its last
            // underscore-separated segment. For example, with "Plant_Line_Server (3)" and three
            // child nodes, the segments are "Plant", "Line" and "Server (3)". The last becomes
            // "Server " and then "Server", and the rejoined result is "Plant_Line_Server".
            StringBuilder comNames = new StringBuilder();
            try
            {
                string result = componentItem.PurchaseTreeRootName;
                string filteredName = string.Empty;
                string[] comNamesList = componentItem.PurchaseTreeRootName.Split('_');
                result = componentItem.PurchaseTreeRootName.Split('_')[comNamesList.Length - 1];
                // The suffix is removed only when the number in brackets equals ChildNodes.Count.
                // TrimEnd(null) then strips trailing white space left by the removal.
                filteredName = result.Replace("(" + componentItem.ChildNodes.Count + ")", string.Empty).TrimEnd(null);
                comNamesList[comNamesList.Length - 1] = filteredName;
                foreach (string comName in comNamesList)
                {
                    // An underscore is added only once the builder holds text. A root such as "_A"
                    // splits into "" and "A", and comes back as "A" without its leading
                    // underscore.
                    if (string.IsNullOrEmpty(comNames.ToString()))
                    {
                        comNames.Append(comName);
                    }
                    else
                    {
                        comNames.Append("_" + comName);
                    }
                }

                return comNames.ToString();
            }
            catch (IndexOutOfRangeException ex)
            {
                // On IndexOutOfRangeException the trace is logged and whatever was appended so far
                // is returned.
                LicenseManagerLogger2.LogTrace("LicenseViewModel::FetchServerComponentName():" + ex.Message + ex.StackTrace);
                return comNames.ToString();
            }
        }

        /// <summary>
        /// verifies for proceed to append license file
        /// </summary>
        /// <param name="machineObject">machine info</param>
        /// <param name="licenseObject">license info</param>
        /// <returns>an integer value</returns>
        public static int VerifyProceedForAppend(Machine machineObject, LicenseNode licenseObject)
        {
            // This delegates to InstallLicenseModel and disposes it afterwards. The returned code
            // is read the same way as in InstallLicensesInFileConfiguredMode, where 0 installs and
            // 1 or 2 raise the append-or-overwrite dialog.
            using (InstallLicenseModel installLicenseModel = new InstallLicenseModel())
            {
                return installLicenseModel.VerifyProceedForAppend(machineObject, licenseObject);
            }
        }

        /// <summary>
        /// Fetch the license by provided serial number and license type
        /// </summary>
        /// <param name="licenseType">requested license type</param>
        /// <param name="serialNumber">requested serial number</param>
        /// <returns>license node</returns>
        public static IEnumerable<LicenseNode> FetchLicense(MachineOrLicenseType licenseType, string serialNumber)
        {
            IEnumerable<LicenseNode> licenses = null;
            using (LicenseDataModel licenseModel = new LicenseDataModel())
            {
                // The lookup uses both licence type and serial. The sequence is obtained before
                // the model is disposed and returned unchanged, which may be null.
                licenses = licenseModel.FetchLicenseBySerialNumber(licenseType, serialNumber);
            }

            return licenses;
        }

        /// <summary>
        /// Updates the groupname of component.
        /// </summary>
        /// <param name="serialNumber">serial number</param>
        /// <param name="licenseType">license type</param>
        /// <param name="groupName">the group name</param>
        /// <returns>An instance of string</returns>
        public static string UpdateGroupNameInComponent(IList<string> serialNumber, MachineOrLicenseType licenseType, string groupName)
        {
            // The data model's UpdateGroupNameInComponent is called even when no serials are
            // given. In that case it receives an empty collection.
            string result = string.Empty;
            List<LicenseNode> licenses = new List<LicenseNode>();
            ObservableCollection<LicenseNode> licensesToUpdate = new ObservableCollection<LicenseNode>();
            if (serialNumber != null
                && serialNumber.Count > 0)
            {
                if (licenseType != MachineOrLicenseType.Watchdog)
                {
                    foreach (string serial in serialNumber)
                    {
                        string serialNum = serial;
                        // A hyphenated serial is cut back to its base before the lookup. For
                        // example, "12345-2" becomes "12345", so licences of the base serial are
                        // the ones regrouped.
                        if (serial.Contains('-'))
                        {
                            serialNum = serial.Split('-')[0];
                        }

                        licenses.AddRange(FetchLicense(licenseType, serialNum).ToList());
                    }
                }
                else
                {
                    string watchDogSerialNum = string.Empty;
                    // For a watchdog only the first serial is used, taken as given without hyphen
                    // trimming. The licence is fetched together with its component data.
                    watchDogSerialNum = serialNumber[0].ToString();
                    LicenseNode watchDogLicense = null;
                    using (LicenseDataModel licenseModel = new LicenseDataModel())
                    {
                        watchDogLicense = licenseModel.FetchLicenseWithComponent(licenseType, watchDogSerialNum);
                    }

                    // If no watchdog licence is found, the list stays empty and an empty
                    // collection is passed on.
                    if (watchDogLicense != null)
                    {
                        licenses.Add(watchDogLicense);
                    }
                }

                licensesToUpdate = new ObservableCollection<LicenseNode>(licenses);
            }

            using (LicenseDataModel licenseModel = new LicenseDataModel())
            {
                // The string returned by the data model is passed back to the caller as is.
                result = licenseModel.UpdateGroupNameInComponent(licensesToUpdate, licenseType, groupName);
            }

            return result;
        }

        /// <summary>
        /// Updates license node in hierarchical tree structure.
        /// </summary>
        /// <param name="groupName"> group name</param>
        /// <param name="parentGroupName"> parent name</param>
        /// <returns>An instance of string</returns>
        public static string UpdateParentGroupName(string groupName, string parentGroupName)
        {
            string result = string.Empty;
            using (LicenseDataModel licenseModel = new LicenseDataModel())
            {
                // This is a thin pass-through to the data model. A new LicenseDataModel is created
                // and disposed for each call.
                result = licenseModel.UpdateParentGroupName(groupName, parentGroupName);
            }

            return result;
        }

        /// <summary>
        /// Returns server service status
        /// </summary>        
        /// <param name="machineObject">selected component object</param>
        /// <returns>result</returns>
        public static string ServerServiceStatusResult(Machine machineObject)
        {
            // This forwards to the static LicenseServerModel and returns its status text
            // unchanged.
            return LicenseServerModel.ServerServiceStatusResult(machineObject);
        }

        #endregion
    
        #region Public Methods

        /// <summary>
        /// Fetches to be installed licenses.
        /// </summary>
        /// <param name="importLicenseList">license list parameter.</param>
        /// <returns> an observable collection value.</returns>
        public ObservableCollection<LicenseNode> FetchToBeInstalledLicenses(IEnumerable<LicenseNode> importLicenseList)
        {
            // A null or empty import list gives a fresh empty collection.
            ObservableCollection<LicenseNode> licensesToBeInstalled = new ObservableCollection<LicenseNode>();
            if (importLicenseList == null || importLicenseList.ToList().Count == 0)
            {
                return licensesToBeInstalled;
            }

            ObservableCollection<LicenseNode> allLicenses = new ObservableCollection<LicenseNode>();
            List<LicenseNode> nonWatchDogLicenses = new List<LicenseNode>();
            foreach (LicenseNode license in importLicenseList)
            {
                // Expired licences are never candidates. The flag they set is read in the finally
                // block of CreateNonAssignedLicenseObjects to show the expiry notice.
                if (license.IsExpired)
                {
                    isContainsExpired = true;
                    continue;
                }

                if (license.LicenseType == MachineOrLicenseType.Watchdog)
                {
                    // Watchdog licences are validated one by one and added in input order.
                    if (ValidateForValidLicenseForInstall(license))
                    {
                        licensesToBeInstalled.Add(license);
                    }
                }
                else
                {
                    // Non-watchdog licences already in allLicenses are skipped. That collection is
                    // passed to PrepareCollectionForInstall together with the full import list.
                    if (allLicenses.Contains(license))
                    {
                        continue;
                    }

                    PrepareCollectionForInstall(licensesToBeInstalled, nonWatchDogLicenses, importLicenseList, allLicenses, license);
                }
            }

            // Only active licences from nonWatchDogLicenses are appended, after everything the
            // loop added. CreateNonAssignedLicenseObjects installs only the first element of the
            // result.
            ObservableCollection<LicenseNode> activeLicenses =
                new ObservableCollection<LicenseNode>(nonWatchDogLicenses.Where(a => a.IsActive));
            foreach (LicenseNode license in activeLicenses)
            {
                licensesToBeInstalled.Add(license);
            }

            return licensesToBeInstalled;
        }

        /// <summary>
        /// this method is used to enable / disable Manage/Upgrade node.
        /// </summary>
        /// <returns> a boolean variable.</returns>
        public bool EnableManageUpgradeContextMenu()
        {
            // This is true only for a non-watchdog selection whose base serial is shared by more
            // than one purchase licence of the same type, at least one of them hyphenated. For
            // example, a selection of "777-1" with purchases "777" and "777-1" gives true. A lone
            // "777" gives false.
            bool result = false;
            this.FetchTheSelectedValuesForUnInstall();
            if (this.selectedLicenseToInstall != null
                && !this.selectedLicenseToInstall.LicenseType.Equals(MachineOrLicenseType.Watchdog))
            {
                // The ordinal StartsWith on the base serial plus "-" keeps "7770-1" from matching
                // base "777". The Equals branch picks up the plain base serial itself.
                var sameBaseSerialLicenses = ManageDataModel.PurchaseLicenses.Where(
                    a =>
                    this.selectedLicenseToInstall.LicenseType.Equals(a.LicenseType)
                    && ((a.SerialNumber.StartsWith(this.selectedLicenseToInstall.SerialNumber.Split('-')[0] + "-", StringComparison.Ordinal))
                    || a.SerialNumber.Equals(this.selectedLicenseToInstall.SerialNumber.Split('-')[0])));
                ObservableCollection<LicenseNode> commonLicense =
                    new ObservableCollection<LicenseNode>(sameBaseSerialLicenses);
                if (commonLicense != null && commonLicense.Count > 1)
                {
                    var matchedLicense =
                        commonLicense.Where(
                        a => a.SerialNumber.Contains('-'));
                    if (matchedLicense != null
                        && matchedLicense.ToList().Count > 0)
                    {
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Checks whether the component can be assigned.
        /// </summary>
        /// <returns>A boolean value indicating whether mark or unmark context menu in selected node</returns>
        public bool AssignToMachineCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Loads the model data.
        /// </summary>
        /// <param name="sender">sender input parameter.</param>
        /// <param name="e">event arguments input parameter.</param>
        public void LicenseModelShowData(object sender, LicenseModelEventArgs e)
        {
            if (e != null)
            {
                // Only ComponentName and SerialNumber are copied into the view-model arguments,
                // and the sender is replaced by null.
                LicenseModelViewEventArgs licenseViewModelEventArgs = new LicenseModelViewEventArgs();
                licenseViewModelEventArgs.ComponentName = e.ComponentName;
                licenseViewModelEventArgs.SerialNumber = e.SerialNumber;
                // The event is raised through LicenseImported without a null check, so it assumes a handler is
                // attached.
                this.LicenseImported(null, licenseViewModelEventArgs);
            }
        }

        /// <summary>
        /// Starts the progress once import activity is started
        /// </summary>
        /// <param name="sender">sender input parameter.</param>
        /// <param name="e">event arguments input parameter.</param>
        public void StartProgressImportData(object sender, LicenseModelEventArgs e)
        {
            if (e != null)
            {
                // Only MaxValue is forwarded to start the progress display.
                LicenseModelViewEventArgs licenseViewModelEventArgs = new LicenseModelViewEventArgs();
                licenseViewModelEventArgs.MaxValue = e.MaxValue;
                this.ImportProgressStart(null, licenseViewModelEventArgs);
            }
        }

        /// <summary>
        /// updating the import activity progress
        /// </summary>
        /// <param name="sender">sender input parameter.</param>
        /// <param name="e">event arguments input parameter.</param>
        public void UpdateProgressImportData(object sender, LicenseModelEventArgs e)
        {
            if (e != null)
            {
                // The current progress value and the serial being imported are forwarded. The
                // sender is dropped.
                LicenseModelViewEventArgs licenseViewModelEventArgs = new LicenseModelViewEventArgs();
                licenseViewModelEventArgs.CurrentValue = e.CurrentValue;
                licenseViewModelEventArgs.SerialNumber = e.SerialNumber;
                this.ImportUpdateProgressValue(null, licenseViewModelEventArgs);
            }
        }

        /// <summary>
        /// close the import activity progress
        /// </summary>
        /// <param name="sender">sender input parameter.</param>
        /// <param name="e">event arguments input parameter.</param>
        public void CloseProgressImportData(object sender, LicenseModelEventArgs e)
        {
            // Closing the progress carries no arguments. Like LicenseImported, ImportProgressStart and ImportUpdateProgressValue, it is invoked without
            // a null check.
            this.ImportProgressComplete(null, null);
        }

        /// <summary>
        /// Handles the OnShowMessageForImportOnSingleNodeEventHandler event of the LicenseModel control.
        /// </summary>
        /// <param name="sender">sender input parameter.</param>
        /// <param name="e">event arguments input parameter.</param>
        public void LicenseModelShowMessageForImportOnSingleNodeEventHandler(object sender, EventArgs e)
        {
            if (this.ShowMessageForImportOnSingleNodeEventHandler != null)
            {
                // The sender, which carries the message text, is forwarded. The event arguments
                // are replaced by null.
                this.ShowMessageForImportOnSingleNodeEventHandler(sender, null);
            }
        }

        /// <summary>
        /// Verifies the overwrite / append license.
        /// </summary>
        /// <param name="sender">sender input parameter.</param>
        /// <param name="e">event arguments input parameter.</param>
        public void LicenseModelImportCountResultEventHandler(object sender, EventArgs e)
        {
            if (this.ImportCountResultEventHandler != null)
            {
                // Sender and arguments are passed through unchanged when a handler is attached.
                this.ImportCountResultEventHandler(sender, e);
            }
        }

        /// <summary>
        /// this method installs license file in configurable mode.
        /// </summary>
        /// <param name="machineObject">machine object parameter.</param>
        /// <param name="licenseObject">license object parameter.</param>
        /// <returns> an string value.</returns>
        public string InstallLicensesInFileConfiguredMode(Machine machineObject, LicenseNode licenseObject)
        {
            // Null inputs return a failure message before any selection state is touched.
            if (machineObject == null || licenseObject == null)
            {
                return "InstallLicense Failed. Inputs are empty.";
            }

            string result = string.Empty;
            // The machine is stored before the proceed check, so it stays set even when the
            // install is refused. The licence fields are set only afterwards.
            this.selectedMachineToInstall = machineObject;
            // True means a licence with features is already on the node, so nothing is installed.
            bool proceedResult = FetchInstallProceedResult(machineObject, licenseObject);
            if (proceedResult)
            {
                // The "already exist" message is held back while a single-node install is running,
                // and the result stays empty.
                if (!IsInstallStartedForSingleNode)
                {
                    if (this.ShowMessageForImportOnSingleNodeEventHandler != null)
                    {
                        this.ShowMessageForImportOnSingleNodeEventHandler("Install License Failed. License already exist.", null);
                    }
                }

                return result;
            }

            // The selected licence fields are set here, before any install call in this method.
            this.selectedLicenseToInstall = licenseObject;
            SelectedLicense = licenseObject;
            SelectedNonAssignedLicense = licenseObject;
            string filePath = string.Empty;
            using (LicenseModel licenseModel = new LicenseModel())
            {
                // If the returned path has no existing file, nothing is installed and an empty
                // result is returned.
                filePath = licenseModel.LicenseFileCheckOnLocalMachine(this.selectedLicenseToInstall);
            }

            if (File.Exists(filePath))
            {
                FileInfo fileInfo = new FileInfo(filePath);
                // An existing but empty licence file is installed directly, without the append
                // check.
                if (fileInfo.Length == 0)
                {
                    result = this.InstallLicenseFileBasedOnMachineType();
                    // The result is kept so that the finally block of
                    // CreateNonAssignedLicenseObjects can report it.
                    this.installationResultInSingleNode = result;
                }
                else
                {
                    int appendResult = 0;
                    using (InstallLicenseModel installLicense = new InstallLicenseModel())
                    {
                        appendResult = installLicense.VerifyProceedForAppend(machineObject, licenseObject);
                    }

                    // An append result of 0 installs straight away. A result of 1 or 2 asks the
                    // user through AppendOrOverwriteDialogEventHandler, with true or false, and leaves the result empty. Any other
                    // value does nothing.
                    if (appendResult == 0)
                    {
                        result = this.InstallLicenseFileBasedOnMachineType();
                        this.installationResultInSingleNode = result;
                    }
                    else if (appendResult == 1)
                    {
                        if (this.AppendOrOverwriteDialogEventHandler != null)
                        {
                            this.AppendOrOverwriteDialogEventHandler(true, null);
                        }
                    }
                    else if (appendResult == 2)
                    {
                        if (this.AppendOrOverwriteDialogEventHandler != null)
                        {
                            this.AppendOrOverwriteDialogEventHandler(false, null);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// this method installs license file in configurable mode.
        /// </summary>
        /// <param name="machineObject">machine object parameter.</param>
        /// <param name="licenseObject">license object parameter.</param>
        /// <returns> an string value.</returns>
        public string InstallLicensesInfolderConfiguredMode(Machine machineObject, LicenseNode licenseObject)
        {
            if (machineObject == null || licenseObject == null)
            {
                return "InstallLicense Failed. Inputs are empty.";
            }

            string result = string.Empty;
            // Unlike file mode, the machine and licence are both stored before the proceed check
            // runs.
            this.selectedMachineToInstall = machineObject;
            this.selectedLicenseToInstall = licenseObject;
            SelectedLicense = licenseObject;
            SelectedNonAssignedLicense = licenseObject;
            // The folder results map as follows: 1 asks through AppendOrOverwriteDialogEventHandler(false), 0 installs, and 2
            // reports that the licence already exists, again only outside a single-node install.
            int proceedResult = FetchFolderBasedInstallProceedResult(machineObject, licenseObject);
            {
                if (proceedResult == 1)
                {
                    if (this.AppendOrOverwriteDialogEventHandler != null)
                    {
                        this.AppendOrOverwriteDialogEventHandler(false, null);
                    }
                }
                else if (proceedResult == 0)
                {
                    // A 0 result installs straight away. The result is kept in
                    // installationResultInSingleNode for later reporting.
                    result = this.InstallLicenseFileBasedOnMachineType();
                    this.installationResultInSingleNode = result;
                }
                else
                {
                    if (!IsInstallStartedForSingleNode)
                    {
                        if (this.ShowMessageForImportOnSingleNodeEventHandler != null)
                        {
                            this.ShowMessageForImportOnSingleNodeEventHandler("Install License Failed. License already exist.", null);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// this method is used to create non-assigned license objects.
        /// </summary>
        public void CreateNonAssignedLicenseObjects()
        {
            // Both flags are reset for each run. FetchToBeInstalledLicenses may set the expiry
            // flag again during this import.
            this.isContainsExpired = false;
            this.installationResultInSingleNode = string.Empty;
            using (LicenseModel licenseModel = new LicenseModel())
            {
                try
                {
                    // The model's install target comes from MachineViewModel.SelectedMachine,
                    // while this view model's own selections are cleared.
                    licenseModel.SelectedMachineToInstall = MachineViewModel.SelectedMachine;
                    this.selectedMachineToInstall = null;
                    this.selectedLicenseToInstall = null;

                    IsInstallStartedForSingleNode = false;

                    // Six handlers are attached before any model work, so progress and messages
                    // raised during the import reach this view model.
                    licenseModel.LicenseModelEvent += this.LicenseModelShowData;
                    licenseModel.StartImportProgressEvent += this.StartProgressImportData;
                    licenseModel.UpdateImportProgressEvent += this.UpdateProgressImportData;
                    licenseModel.CloseImportProgressEvent += this.CloseProgressImportData;
                    licenseModel.ShowMessageForImportOnSingleNodeEventHandler += this.LicenseModelShowMessageForImportOnSingleNodeEventHandler;
                    licenseModel.ImportCountResultEventHandler += this.LicenseModelImportCountResultEventHandler;
                    // The multiple-component check runs before the non-assigned nodes are created,
                    // as ordered here.
                    licenseModel.VerifyForMultipleComponent(false);
                    IEnumerable<LicenseNode> importedLicenses = licenseModel.CreateNonAssignedLicenseNodes();
                    // The imported nodes are copied into listOfLicense, which feeds the install
                    // filter below.
                    this.listOfLicense = new Collection<LicenseNode>(importedLicenses.ToList());
                    // A direct install happens when the model mode is DirectInstallFromFolder or
                    // the global IsDirectInstall flag is set. Only the first filtered candidate is
                    // installed.
                    if (licenseModel.ModeType.Equals(ConfigurationModeType.DirectInstallFromFolder)
                        || LicenseManagerUtility.IsDirectInstall)
                    {
                        Collection<LicenseNode> installLicenses =
                            this.FetchToBeInstalledLicenses(this.listOfLicense);
                        if (installLicenses.Count > 0)
                        {
                            LicenseNode license = installLicenses[0];
                            if (license != null)
                            {
                                this.InstallLicenseInSingleNodeBasedOnType(license);
                            }
                        }
                    }

                    // DoReread runs when IsInstallStartedForSingleNode was set during this run but
                    // no install result string was recorded.
                    if (string.IsNullOrEmpty(this.installationResultInSingleNode) && IsInstallStartedForSingleNode)
                    {
                        DoReread();
                    }
                }
                catch (Exception exception)
                {
                    // The failure is logged and rethrown, and the finally block still clears state
                    // and raises its notifications.
                    LicenseManagerLogger2.LogTrace("LicenseViewModel::" + "CreateNonAssignedLicenseObjects():" + exception.Message + exception.StackTrace);
                    throw;
                }
                finally
                {
                    // The finally block always clears the single-node flag and shows the expiry
                    // notice. When OperationResultEventHandler is attached, any install result is sent first, followed by
                    // an empty-string notification. TreeRefreshEventHandler then always signals completion.
                    IsInstallStartedForSingleNode = false;
                    // Only the three progress handlers are detached here. The other three stay on
                    // this model instance, which the using block disposes.
                    licenseModel.StartImportProgressEvent -= this.StartProgressImportData;
                    licenseModel.UpdateImportProgressEvent -= this.UpdateProgressImportData;
                    licenseModel.CloseImportProgressEvent -= this.CloseProgressImportData;
                    if (this.isContainsExpired)
                    {
                        if (this.ShowMessageForImportOnSingleNodeEventHandler != null)
                        {
                            this.ShowMessageForImportOnSingleNodeEventHandler(
                            "Expired licenses are not installed and moved to Uninstalled Licenses node.", null);
                        }
                    }

                    if (this.OperationResultEventHandler != null)
                    {
                        if (!string.IsNullOrEmpty(this.installationResultInSingleNode))
                        {
                            this.OperationResultEventHandler(this.installationResultInSingleNode, null);
                        }

                        this.OperationResultEventHandler(string.Empty, null);
                    }

                    if (this.TreeRefreshEventHandler != null)
                    {
                        this.TreeRefreshEventHandler(null, null);
                    }
                }
            }
        }

        /// <summary>
        /// this method is to uninstall node.
        /// </summary>
        public void UninstallSingleComponentFromMachine()
        {
            string result = string.Empty;
            // IsWaiting stays true for the whole uninstall and is reset in the finally block.
            this.IsWaiting = true;
            try
            {
                // IO, null-reference and argument exceptions become one generic failure message.
                // Any other exception propagates after the finally block has reported the
                // still-empty result.
                this.FetchTheSelectedValuesForUnInstall();
                result = this.UninstallTheSelectedComponentBasedOnType();
            }
            catch (IOException ex)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::UninstallSingleComponentFromMachine():" + ex.Message + ex.StackTrace);
                result = "Uninstall License Failed. Access denied or License(s) are not available to uninstall.";
            }
            catch (NullReferenceException ex)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::UninstallSingleComponentFromMachine():" + ex.Message + ex.StackTrace);
                result = "Uninstall License Failed. Access denied or License(s) are not available to uninstall.";
            }
            catch (ArgumentException ex)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel:: UninstallSingleComponentFromMachine():" + ex.Message + ex.StackTrace);
                result = "Uninstall License Failed. Access denied or License(s) are not available to uninstall.";
            }
            finally
            {
                // The result is sent even when it is empty, so listeners always hear that the
                // uninstall has finished.
                if (this.OperationResultEventHandler != null)
                {
                    this.OperationResultEventHandler(result, null);
                }

                this.IsWaiting = false;
            }
        }

        #endregion
    }
}
