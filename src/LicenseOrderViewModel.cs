namespace LicenseManagerViewModel
{
    using ElleLix.Diagnostics;
    using LicenseManagerEntity;
    using LicenseManagerModel;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;

    /// <summary>
    /// Model for LicenseOrderPage
    /// </summary>
    public class LicenseOrderViewModel : INotifyPropertyChanged
    {
        #region Private Members

        /// <summary>
        /// Component Identity name for LicenseOrderViewModel
        /// </summary>
        private const string ComponentIdentityName = "LicenseManagerViewModel";

        /// <summary>
        /// Boolean flag for wait icon
        /// </summary>
        private bool isWaiting = false;

        /// <summary>
        /// License Node of the License File
        /// </summary>
        private LicenseNode selectedLicenseToInstall;

        /// <summary>
        /// Machine object for which License is being installed
        /// </summary>
        private Machine selectedMachineToInstall;

        /// <summary>
        /// LicenseNode item selected in license grid
        /// </summary>
        private LicenseNode selectedInstalledLicense;

        /// <summary>
        /// LicenseOrder Header
        /// </summary>
        private string licenseOrderHeader;

        /// <summary>
        /// Move Up Command
        /// </summary>
        private DelegateCommand licenseMoveUpCommand;

        /// <summary>
        /// Move Down Command
        /// </summary>
        private DelegateCommand licenseMoveDownCommand;

        /// <summary>
        /// License Selection Command
        /// </summary>
        private DelegateCommand licenseRowSelectionCommand;

        /// <summary>
        /// License Re Order Command
        /// </summary>
        private DelegateCommand licenseOrderCommand;

        /// <summary>
        /// Page up command
        /// </summary>
        private DelegateCommand pageUpCommand;

        /// <summary>
        /// Page down command
        /// </summary>
        private DelegateCommand pageDownCommand;

        #region Properties

        /// <summary>
        /// Collection of License Nodes which are not expired
        /// </summary>
        private IEnumerable<LicenseNode> notExpiredLicenseList;

        /// <summary>
        /// Collection of License Nodes which are expired
        /// </summary>
        private IEnumerable<LicenseNode> expiredLicenseList;

        /// <summary>
        /// Collection of License Node in license file
        /// </summary>
        private IEnumerable<LicenseNode> installedLicenseList;

        /// <summary>
        /// Collections of Active Features
        /// </summary>
        private IEnumerable<Feature> activeFeaturesList;

        /// <summary>
        /// Collection of Non Active Features
        /// </summary>
        private IEnumerable<Feature> inActiveFeaturesList;

        /// <summary>
        /// Flag to check whether move up button can be enabled
        /// </summary>
        private bool canMoveUpButtonEnable;

        /// <summary>
        /// Flag to check whether move down button can be enabled
        /// </summary>
        private bool canMoveDownButtonEnable;
        #endregion

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseOrderViewModel"/> class.
        /// </summary>
        public LicenseOrderViewModel()
        {
            LicenseManagerLogger2.LogSetIdentityName(LicenseOrderViewModel.ComponentIdentityName);
        }

        /// <summary>
        /// Event used to call back to refresh the tree view
        /// </summary>
        public event EventHandler RefreshEventHandler;

        /// <summary>
        /// View bindings such as the Grid positioning, etc are maintained in cs code behind file
        /// This event handler is for notifying ScrollIntoViewEvent in code behind file
        /// </summary>
        public event EventHandler ScrollIntoViewEventHandler;

        /// <summary>
        /// Event for notifying property changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Public Properties

        /// <summary>
        /// Gets or sets the License Header
        /// </summary>
        public string LicenseOrderHeader
        {
            get
            {
                return this.licenseOrderHeader;
            }

            set
            {
                this.licenseOrderHeader = value;
                this.OnPropertyChanged("LicenseOrderHeader");
            }
        }

        /// <summary>
        /// Gets MoveUp ICommand for moving license features up
        /// </summary>
        public ICommand LicenseMoveUpCommand
        {
            get
            {
                if (this.licenseMoveUpCommand == null)
                {
                    // Each command is created on first access and then reused.
                    this.licenseMoveUpCommand = new DelegateCommand(() => this.LicenseObjectToMoveUp());
                }

                return this.licenseMoveUpCommand;
            }
        }

        /// <summary>
        /// Gets MoveDown ICommand for moving license features down
        /// </summary>
        public ICommand LicenseMoveDownCommand
        {
            get
            {
                if (this.licenseMoveDownCommand == null)
                {
                    this.licenseMoveDownCommand = new DelegateCommand(() => this.LicenseObjectToMoveDown());
                }

                return this.licenseMoveDownCommand;
            }
        }

        /// <summary>
        /// Gets row selection Command to control the row selection
        /// </summary>
        public ICommand LicenseRowSelectionCommand
        {
            get
            {
                if (this.licenseRowSelectionCommand == null)
                {
                    this.licenseRowSelectionCommand = new DelegateCommand(() => this.LicenseRowSelectionSuppression());
                }

                return this.licenseRowSelectionCommand;
            }
        }

        /// <summary>
        /// Gets ICommand to click the License Re Order
        /// </summary>
        public ICommand LicenseOrderCommand
        {
            get
            {
                if (this.licenseOrderCommand == null)
                {
                    this.licenseOrderCommand = new DelegateCommand(() => this.PerformLicenseReOrder());
                }

                return this.licenseOrderCommand;
            }
        }

        /// <summary>
        /// Gets Dispatcher Page Up Command
        /// </summary>
        public ICommand PageUpCommand
        {
            get
            {
                if (this.pageUpCommand == null)
                {
                    this.pageUpCommand = new DelegateCommand(() => this.PerfromPageUp());
                }

                return this.pageUpCommand;
            }
        }

        /// <summary>
        /// Gets  Dispatcher Page Down
        /// </summary>
        public ICommand PageDownCommand
        {
            get
            {
                if (this.pageDownCommand == null)
                {
                    this.pageDownCommand = new DelegateCommand(() => this.PerformPageDown());
                }

                return this.pageDownCommand;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether CanMoveUpButtonEnable
        /// </summary>
        public bool CanMoveUpButtonEnable
        {
            get
            {
                return this.canMoveUpButtonEnable;
            }

            set
            {
                this.canMoveUpButtonEnable = value;
                this.OnPropertyChanged("CanMoveUpButtonEnable");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether CanMoveDownButtonEnable
        /// </summary>
        public bool CanMoveDownButtonEnable
        {
            get
            {
                return this.canMoveDownButtonEnable;
            }

            set
            {
                this.canMoveDownButtonEnable = value;
                this.OnPropertyChanged("CanMoveDownButtonEnable");
            }
        }

        /// <summary>
        /// Gets or sets IsWaiting
        /// </summary>
        public bool IsWaiting
        {
            get
            {
                return this.isWaiting;
            }

            set
            {
                this.isWaiting = value;
                this.OnPropertyChanged("IsWaiting");
            }
        }

        /// <summary>
        /// Gets or sets InstalledLicenseList
        /// </summary>
        public IEnumerable<LicenseNode> InstalledLicenseList
        {
            get
            {
                return this.installedLicenseList;
            }

            set
            {
                this.installedLicenseList = value;
                this.OnPropertyChanged("InstalledLicenseList");
            }
        }

        /// <summary>
        /// Gets or sets ActiveFeaturesList
        /// </summary>
        public IEnumerable<Feature> ActiveFeaturesList
        {
            get
            {
                return this.activeFeaturesList;
            }

            set
            {
                this.activeFeaturesList = value;
                this.OnPropertyChanged("ActiveFeaturesList");
            }
        }

        /// <summary>
        /// Gets or sets NonActiveFeaturesList
        /// </summary>
        public IEnumerable<Feature> NonActiveFeaturesList
        {
            get
            {
                return this.inActiveFeaturesList;
            }

            set
            {
                this.inActiveFeaturesList = value;
                this.OnPropertyChanged("NonActiveFeaturesList");
            }
        }

        /// <summary>
        /// Gets or Sets the selected LicenseNode object from Datagrid
        /// </summary>
        public LicenseNode SelectedInstalledLicense
        {
            get
            {
                return this.selectedInstalledLicense;
            }

            set
            {
                // Button states are recomputed on every selection change, including selection by
                // the grid.
                this.selectedInstalledLicense = value;
                this.EnableMoveUpDownButton();
                this.OnPropertyChanged("SelectedInstalledLicense");
            }
        }
        #endregion

        /// <summary>
        /// To Validate for duplicate features in the current licenses.
        /// </summary>
        /// <param name="machineObject">Object of machine class</param>
        /// <returns>Returns true if the current licenses are not unique, else false</returns>
        public static bool ValidateForDuplicateFeatures(Machine machineObject)
        {
            // A true result here means a repeated name and version pair was found.
            bool hasDuplicates = false;

            if (machineObject == null)
            {
                return hasDuplicates;
            }

            // A license counts as assigned when the machine name is in its machine list and its
            // type equals the machine's node type.
            ObservableCollection<LicenseNode> assignedNodes = new ObservableCollection<LicenseNode>(ManageDataModel.AssignedLicenses.Where(a => a.MachinesList.ToList().Contains(machineObject.MachineName) && a.LicenseType.Equals(machineObject.NodeType)));

            // Returns false when every assigned license is expired, and also when none match,
            // since 0 equals 0. Expired licenses still take part in the comparison below when at
            // least one license is live.
            if (assignedNodes.Count == assignedNodes.Where(a => a.IsExpired).ToList().Count)
            {
                return hasDuplicates;
            }

            ObservableCollection<Feature> seenFeatures = new ObservableCollection<Feature>();
            foreach (LicenseNode node in assignedNodes)
            {
                foreach (Feature feature in node.FeaturesList)
                {
                    // A duplicate needs both name and version to match. The same name with a
                    // different version does not count.
                    if (seenFeatures.Where(a => a.FeatureName.Equals(feature.FeatureName) && a.FeatureVersion.Equals(feature.FeatureVersion)).ToList().Count > 0)
                    {
                        hasDuplicates = true;
                        // Leaves only the inner loop. The outer loop keeps scanning, but the
                        // result is already true and cannot be reset.
                        break;
                    }

                    seenFeatures.Add(feature);
                }
            }

            return hasDuplicates;
        }

        /// <summary>
        /// To Validate for duplicate features in the current licenses including which has to be appened.
        /// </summary>
        /// <param name="machineObject">Object of machine class</param>
        /// <param name="licenseObject">Object of License Class</param>
        /// <returns>Returns true if the current licenses are not unique, else false</returns>
        public static bool ValidateForDuplicateFeatures(Machine machineObject, LicenseNode licenseObject)
        {
            bool hasDuplicates = false;

            if (machineObject == null || licenseObject == null)
            {
                return hasDuplicates;
            }

            ObservableCollection<LicenseNode> assignedNodes = new ObservableCollection<LicenseNode>(ManageDataModel.AssignedLicenses.Where(a => a.MachinesList.ToList().Contains(machineObject.MachineName) && a.LicenseType.Equals(machineObject.NodeType)));

            ObservableCollection<Feature> installedFeatures = new ObservableCollection<Feature>();
            foreach (LicenseNode node in assignedNodes)
            {
                foreach (Feature item in node.FeaturesList)
                {
                    installedFeatures.Add(item);
                }
            }

            // Only the incoming license's features are checked against the installed ones.
            // Duplicates that exist only among the installed licenses do not make this overload
            // return true.
            foreach (Feature item in licenseObject.FeaturesList)
            {
                ObservableCollection<Feature> matchingFeatures = new ObservableCollection<Feature>(installedFeatures.Where(a => a.FeatureName.Equals(item.FeatureName) && a.FeatureVersion.Equals(item.FeatureVersion)));
                if (matchingFeatures != null && matchingFeatures.Count > 0)
                {
                    hasDuplicates = true;
                    break;
                }
            }

            return hasDuplicates;
        }

        /// <summary>
        /// Function to Populate Data For License
        /// </summary>
        /// <param name="sender">string sender</param>
        /// <returns>error message, or empty string on success</returns>
        public string PopulateLicenseData(string sender)
        {
            string returnString = string.Empty;

            try
            {
                this.FetchTheSelectedValuesForInstall(sender);
                // Returns an empty string with nothing loaded when no machine is selected, and
                // also after a successful load.
                if (this.selectedMachineToInstall != null)
                {
                    using (InstallLicenseModel installLicenseModel = new InstallLicenseModel())
                    {
                        // The sort is stable and false orders before true, so the list keeps the
                        // file order but places every non-expired license ahead of every expired
                        // one. The move, page and button logic all assume this split, with a
                        // non-expired prefix and an expired tail.
                        this.installedLicenseList = installLicenseModel.FetchInstalledObjectsFromLicenseFile(this.selectedMachineToInstall, this.selectedLicenseToInstall).OrderBy(a => a.IsExpired);
                    }

                    // An empty or null list is reported as a failure to read the license file,
                    // worded for an import or a reorder depending on the sender.
                    if (this.installedLicenseList == null || this.InstalledLicenseList.ToList().Count == 0)
                    {
                        if (!string.IsNullOrEmpty(sender) && sender.Equals(LicenseInstallType.ImportLicense.ToString()))
                        {
                            returnString = "AppendLicense Failed. Unable to access the license file.";
                        }
                        else
                        {
                            returnString = "ReOrderLicense Failed. Unable to access the license file.";
                        }
                    }
                    else
                    {
                        this.FillExpiredAndNotExpiredCollection();
                        // Starts the selection on the last non-expired license, at index
                        // notExpired count minus one, or on the first license when all have
                        // expired. For example, three non-expired and two expired licenses select
                        // index 2. This writes the field and bypasses the setter, so the button
                        // states are refreshed explicitly once the lists are built.
                        this.selectedInstalledLicense = this.installedLicenseList.ToList()[Math.Max(this.notExpiredLicenseList.ToList().Count - 1, 0)];
                        this.PopulateFeatureDetails();
                        this.PopulateHeaderText(sender);
                        this.EnableMoveUpDownButton();
                    }
                }
            }
            catch (Exception e)
            {
                // Logged and rethrown, so callers still see the exception.
                LicenseManagerLogger2.LogTrace("ImportLicenseViewModel: PopulateLicenseData()" + e.Message + e.StackTrace);
                throw;
            }
            
            return returnString;
        }

        /// <summary>
        /// Clears all the Detail views, called from license manager model
        /// </summary>
        public void ClearAllTheValues()
        {
            this.InstalledLicenseList = new List<LicenseNode>();
            this.ActiveFeaturesList = new List<Feature>();
            this.NonActiveFeaturesList = new List<Feature>();
        }

        /// <summary>
        /// Identify an item as conflicting item
        /// </summary>
        /// <param name="item">Conflcting Items in the Loop</param>
        /// <param name="conflictingFeatures">Conflicting Features</param>
        private static void GetFeaturesColorIdentification(Feature item, ObservableCollection<Feature> conflictingFeatures)
        {
            bool isMatched = false;

            // Each feature is compared with the first entry of its name and version group. A
            // mismatch lowers the flag on both. An empty Count skips the count comparison. These
            // flags are only ever set to false here, never back to true.
            if (!string.IsNullOrEmpty(item.Count) && !item.Count.Equals(conflictingFeatures[0].Count))
            {
                conflictingFeatures[0].IsCountMatched = isMatched = false;
                item.IsCountMatched = isMatched;
            }

            if (!item.VendorString.Equals(conflictingFeatures[0].VendorString))
            {
                conflictingFeatures[0].IsVendorStringMatched = isMatched = false;
                item.IsVendorStringMatched = isMatched;
            }
        }

        /// <summary>
        /// this function is used to PopulateFeatureDetails
        /// </summary>
        private void PopulateFeatureDetails()
        {
            ObservableCollection<Feature> activeFeatureList = new ObservableCollection<Feature>();
            ObservableCollection<Feature> nonActiveFeatureList = new ObservableCollection<Feature>();

            List<Feature> allFeatures = new List<Feature>();

            foreach (LicenseNode node in this.InstalledLicenseList)
            {
                foreach (Feature item in node.FeaturesList)
                {
                    // Writes the owning license's serial number onto each Feature object, so each
                    // feature row can be traced to the license that supplied it.
                    item.SerialNumber = node.SerialNumber;
                    allFeatures.Add(item);
                }
            }

            foreach (var item in allFeatures)
            {
                ObservableCollection<Feature> conflictingFeatures = new ObservableCollection<Feature>(allFeatures.Where(a => a.FeatureName.Equals(item.FeatureName) && a.FeatureVersion.Equals(item.FeatureVersion)));
                // The group always contains the item itself, so it is never empty, and
                // conflictingFeatures[0] is always valid.
                if (conflictingFeatures != null && conflictingFeatures.Count > 0)
                {
                    GetFeaturesColorIdentification(item, conflictingFeatures);
                }
            }

            // The first license in list order that carries a given name and version makes that
            // feature active. Every later copy is shadowed and goes to the non-active list. For
            // example, A(f1 v1, f2 v1) followed by B(f1 v1) gives active A.f1 and A.f2 and
            // non-active B.f1. Because of this, every reorder must rerun this method.
            for (int i = 0; i < allFeatures.Count; i++)
            {
                if (activeFeatureList.Where(a => a.FeatureName.Equals(allFeatures[i].FeatureName) && a.FeatureVersion.Equals(allFeatures[i].FeatureVersion)).Count() > 0)
                {
                    nonActiveFeatureList.Add(allFeatures[i]);
                }
                else
                {
                    activeFeatureList.Add(allFeatures[i]);
                }
            }

            this.ActiveFeaturesList = activeFeatureList;
            this.NonActiveFeaturesList = nonActiveFeatureList;
        }

        /// <summary>
        /// function to populate Header Text
        /// </summary>
        /// <param name="sender">object</param>
        private void PopulateHeaderText(string sender)
        {
            if (sender != null && sender.Equals(LicenseInstallType.ImportLicense.ToString()))
            {
                // Writes the backing field, so no change notification is raised. Bindings see the
                // new header only when they next read the property.
                this.licenseOrderHeader = "The license file you are installing contains duplicate feature lines.\nThe license has been appended to the existing features. To change the order in which the licenses are evaluated, use the arrow keys.";
            }
            else
            {
                this.licenseOrderHeader = "The licenses installed in " + this.selectedMachineToInstall.MachineName + " have duplicate feature lines.\nTo change the order in which the licenses are evaluated, use the arrow keys.";
            }
        }
        
        /// <summary>
        /// Fetch The Selected Values For Installation
        /// </summary>
        /// <param name="sender">string</param>
        private void FetchTheSelectedValuesForInstall(string sender)
        {
            // The tab header is compared to "SYSTEM" without regard to case.
            if (LicenseViewModel.SelectedTabItem.ToUpper(CultureInfo.InvariantCulture).Equals("SYSTEM"))
            {
                this.selectedMachineToInstall = MachineViewModel.SelectedMachine;
                // On this tab, a reorder lists only the installed licenses. An import adds the
                // selected non-assigned license as well.
                this.selectedLicenseToInstall = null;
                if (sender.Equals(LicenseInstallType.ImportLicense.ToString()))
                {
                    this.selectedLicenseToInstall = LicenseViewModel.SelectedNonAssignedLicense;
                }
            }
            else
            {
                // On other tabs, the assign-to-node machine and the selected license are used
                // whatever the sender is.
                this.selectedMachineToInstall = MachineViewModel.SelectedAssignToNodeMachine;
                this.selectedLicenseToInstall = LicenseViewModel.SelectedLicense;
            }
        }

        /// <summary>
        /// function to populate Expired and non Expired License Collection
        /// </summary>
        private void FillExpiredAndNotExpiredCollection()
        {
            this.notExpiredLicenseList = new ObservableCollection<LicenseNode>(this.installedLicenseList.Where(a => !a.IsExpired));
            this.expiredLicenseList = new ObservableCollection<LicenseNode>(this.installedLicenseList.Where(a => a.IsExpired));
        }

        /// <summary>
        /// function to MoveUp Selected License Object
        /// </summary>
        private void LicenseObjectToMoveUp()
        {
            if (this.SelectedInstalledLicense != null)
            {
                // Expired licenses are never moved, so they stay in the tail.
                if (this.SelectedInstalledLicense.IsExpired)
                {
                    return;
                }

                this.SwapLicenseNode(true);
                this.PopulateFeatureDetails();

                if (this.ScrollIntoViewEventHandler != null)
                {
                    // Raised with null sender and args. The receiver reads the current selection
                    // itself.
                    this.ScrollIntoViewEventHandler(null, null);
                }
            }
        }

        /// <summary>
        /// function to move down Selected License Object
        /// </summary> 
        private void LicenseObjectToMoveDown()
        {
            if (this.SelectedInstalledLicense != null)
            {
                if (this.SelectedInstalledLicense.IsExpired)
                {
                    return;
                }

                this.SwapLicenseNode(false);
                this.PopulateFeatureDetails();

                if (this.ScrollIntoViewEventHandler != null)
                {
                    this.ScrollIntoViewEventHandler(null, null);
                }
            }
        }

        /// <summary>
        /// function to SwapLicenseNode
        /// </summary>
        /// <param name="isMoveUP">boolean value</param>
        private void SwapLicenseNode(bool isMoveUP)
        {
            try
            {
                int index = this.InstalledLicenseList.ToList().IndexOf(this.SelectedInstalledLicense);
                List<LicenseNode> licenseList = this.InstalledLicenseList.ToList();

                LicenseNode licenseNode = this.InstalledLicenseList.ToList()[index];

                // Moving up swaps with the previous entry. Callers have already rejected expired
                // selections, so this only reorders within the non-expired prefix.
                if (index > 0 && isMoveUP)
                {
                    licenseList[index] = licenseList[index - 1];
                    licenseList[index - 1] = licenseNode;
                    this.InstalledLicenseList = licenseList;
                    // Going through the setter recomputes the button states for the new position.
                    this.SelectedInstalledLicense = this.InstalledLicenseList.ToList()[index - 1];
                }
                else if (this.InstalledLicenseList.ToList().Count - 1 > index && !isMoveUP)
                {
                    // Stops a move down from the last non-expired position, so a license never
                    // crosses into the expired tail. For example, with three non-expired licenses,
                    // index 2 stays put.
                    if (index == this.notExpiredLicenseList.ToList().Count - 1)
                    {
                        return;
                    }

                    licenseList[index] = licenseList[index + 1];
                    licenseList[index + 1] = licenseNode;
                    this.InstalledLicenseList = licenseList;
                    this.SelectedInstalledLicense = this.InstalledLicenseList.ToList()[index + 1];
                }

                // Rebuilt after the swap to track the new order. The number of non-expired
                // licenses does not change, so the button states already computed by the selection
                // setter stay correct.
                this.FillExpiredAndNotExpiredCollection();
            }
            catch (IndexOutOfRangeException e)
            {
                LicenseManagerLogger2.LogTrace("LicenseOrderViewModel: SwapLicenseNode()" + e.Message + e.StackTrace);
            }
        }

        /// <summary>
        /// function to enable or disable Moveup and MoveDown Button
        /// </summary>
        private void EnableMoveUpDownButton()
        {
            if (this.SelectedInstalledLicense == null)
            {
                this.CanMoveUpButtonEnable = false;
                this.CanMoveDownButtonEnable = false;
            }
            else if (this.SelectedInstalledLicense.IsExpired)
            {
                this.CanMoveUpButtonEnable = false;
                this.CanMoveDownButtonEnable = false;
            }
            else
            {
                // Move up is enabled anywhere except the top row.
                if (this.installedLicenseList.ToList().IndexOf(this.SelectedInstalledLicense) > 0)
                {
                    this.CanMoveUpButtonEnable = true;
                }
                else
                {
                    this.CanMoveUpButtonEnable = false;
                }

                // Move down is enabled only before the last non-expired license. Expired licenses
                // have both buttons disabled.
                if (this.installedLicenseList.ToList().IndexOf(this.SelectedInstalledLicense) < (this.notExpiredLicenseList.ToList().Count - 1))
                {
                    this.CanMoveDownButtonEnable = true;
                }
                else
                {
                    this.CanMoveDownButtonEnable = false;
                }
            }
        }

        /// <summary>
        /// function to resolve OnPropertyChanged
        /// </summary>
        /// <param name="propertyName">string propertyName</param>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// function to perform License ReOrder
        /// </summary>
        private void PerformLicenseReOrder()
        {
            string returnvalue = string.Empty;

            // Set before the try so that the finally block always clears the wait state.
            this.IsWaiting = true;
            try
            {
                if (this.installedLicenseList != null)
                {
                    // The new order is written to the machine's license file first. The data model
                    // is updated only when that write returns an empty string, which marks
                    // success.
                    returnvalue = InstallLicenseModel.REOrderSelectedMachineLicense(this.installedLicenseList, this.selectedMachineToInstall);
                    if (string.IsNullOrEmpty(returnvalue))
                    {
                        using (LicenseDataModel licenseModel = new LicenseDataModel())
                        {
                            returnvalue = licenseModel.UpdateLicensesByOrder(this.selectedMachineToInstall, this.installedLicenseList);
                        }
                    }
                }
                else
                {
                    returnvalue = "ReOrder of license failed. No licenses are avilable to re order.";
                }
            }
            catch (IOException e)
            {
                LicenseManagerLogger2.LogTrace("ImportLicenseViewModel: PerformLicenseReOrder()" + e.Message + e.StackTrace);
                returnvalue = "ReOrder of license Failed. Access denied or License not exist for reorder";
            }
            finally
            {
                this.IsWaiting = false;

                // Raised on success and failure alike, with the result string as sender. An empty
                // string means the reorder succeeded, and anything else is the message to show.
                // Only IOException is turned into a message. Other exceptions still pass through
                // this block before they propagate.
                if (this.RefreshEventHandler != null)
                {
                    this.RefreshEventHandler(returnvalue, null);
                }
            }
        }

        /// <summary>
        /// function to PerfromPageUp
        /// It navigates to first item in the license order node
        /// </summary> 
        private void PerfromPageUp()
        {
            try
            {
                if (this.SelectedInstalledLicense.IsExpired)
                {
                    return;
                }

                // A selection outside the non-expired part leaves the order unchanged. The finally
                // block still raises the scroll event.
                int selectedIndex = this.notExpiredLicenseList.ToList().IndexOf(this.SelectedInstalledLicense);
                if (selectedIndex == -1)
                {
                    return;
                }

                List<LicenseNode> licenseList = this.notExpiredLicenseList.ToList();
                LicenseNode licenseNode = this.notExpiredLicenseList.ToList()[selectedIndex];

                licenseList.RemoveAt(selectedIndex);
                // The selected license moves to the front of the non-expired part, and the others
                // keep their relative order. For example, non-expired [A,B,C] and expired [D] with
                // C selected gives [C,A,B,D].
                licenseList.Insert(0, licenseNode);

                // Appending the expired licenses after the rebuilt non-expired part keeps them in
                // the tail.
                licenseList.AddRange(this.expiredLicenseList);
                this.InstalledLicenseList = licenseList;

                this.SelectedInstalledLicense = this.InstalledLicenseList.ToList()[0];

                this.PopulateFeatureDetails();
                this.EnableMoveUpDownButton();
                this.FillExpiredAndNotExpiredCollection();
            }
            catch (IndexOutOfRangeException e)
            {
                LicenseManagerLogger2.LogTrace("ImportLicenseViewModel: PerfromPageUp()" + e.Message + e.StackTrace);
            }
            catch (ArgumentNullException e)
            {
                LicenseManagerLogger2.LogTrace("ImportLicenseViewModel: PerfromPageUp()" + e.Message + e.StackTrace);
            }
            finally
            {
                // Runs after the early returns too, so the view is asked to scroll on every page
                // command.
                if (this.ScrollIntoViewEventHandler != null)
                {
                    this.ScrollIntoViewEventHandler(null, null);
                }
            }
        }

        /// <summary>
        /// function to PerformPageDown
        /// It naviagtes the last item of unexpired item 
        /// </summary>  
        private void PerformPageDown()
        {
            try
            {
                if (this.SelectedInstalledLicense.IsExpired)
                {
                    return;
                }

                // A selection outside the non-expired part leaves the order unchanged.
                int selectedIndex = this.notExpiredLicenseList.ToList().IndexOf(this.SelectedInstalledLicense);
                if (selectedIndex == -1)
                {
                    return;
                }

                List<LicenseNode> licenseList = this.notExpiredLicenseList.ToList();
                LicenseNode licenseNode = this.notExpiredLicenseList.ToList()[selectedIndex];

                licenseList.RemoveAt(selectedIndex);
                // After RemoveAt the list holds count minus one non-expired items, so inserting at
                // count minus one appends to the end of that part. For example, [A,B,C] with A
                // selected becomes [B,C] and then [B,C,A], and the expired tail follows.
                licenseList.Insert(this.notExpiredLicenseList.ToList().Count - 1, licenseNode);

                licenseList.AddRange(this.expiredLicenseList);
                this.InstalledLicenseList = licenseList;

                // Selects the moved license at its new index, which is the last non-expired
                // position.
                this.SelectedInstalledLicense = this.InstalledLicenseList.ToList()[this.notExpiredLicenseList.ToList().Count - 1];

                this.PopulateFeatureDetails();
                this.EnableMoveUpDownButton();
                this.FillExpiredAndNotExpiredCollection();
            }
            catch (IndexOutOfRangeException e)
            {
                LicenseManagerLogger2.LogTrace("ImportLicenseViewModel: PerformPageDown()" + e.Message + e.StackTrace);
            }
            catch (ArgumentNullException e)
            {
                LicenseManagerLogger2.LogTrace("ImportLicenseViewModel: PerformPageDown()" + e.Message + e.StackTrace);
            }
            finally
            {
                if (this.ScrollIntoViewEventHandler != null)
                {
                    this.ScrollIntoViewEventHandler(null, null);
                }
            }
        }

        /// <summary>
        /// function to LicenseRowSelectionSuppression
        /// </summary>
        private void LicenseRowSelectionSuppression()
        {
        }
    }
}
