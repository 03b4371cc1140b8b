/*
 * Builds the rows of a batch license upgrade screen and then runs the upgrades those rows call
 * for. Licenses are grouped into batches by the serial text before the first '-'. Each batch
 * yields one non-assigned row, or one row per machine for assigned licenses, and each row's combo
 * list holds the batch members. While rows are built or a component is picked, FetchImagePath
 * decides from the license state whether a row enters one of two private work lists, and it sets
 * CanOkButtonEnable from their sizes. ManageBatchUpgradeLicenses processes the non-assigned work
 * list before the assigned one, reports progress through the UpgradeProcess events with one shared
 * argument object, gathers failures in ErrorMessages and ends with TreeRefreshEventHandler. The
 * constructor leaves both work lists empty, and only row building and component selection add to
 * them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using ElleLix.Diagnostics;
using LicenseManagerEntity;
using LicenseManagerModel;

namespace LicenseManagerViewModel
{
    /// <summary>
    /// Represents the BatchUpgradeViewModel class. 
    /// This is responsible for providing the batch upgrade template and also responsible for updating the suitable attribute to provide the batch upgrade
    /// </summary>
    public class BatchUpgradeViewModel : INotifyPropertyChanged
    {
        #region Constants

        /// <summary>
        /// The Component Identity Name
        /// </summary>
        private const string ComponentIdentityName = "LicenseManagerViewModel";


        #endregion

        #region Private members

        /// <summary>
        /// The Upgrade non assigned license collection
        /// </summary>
        private IEnumerable<ManageUpgrades> upgradeNonAssignedLicenseCollection;

        /// <summary>
        /// The Selected Non Assigned Component
        /// </summary>
        private LicenseNode selectedNonAssignedComponent;

        /// <summary>
        /// The Upgrade non assigned license features
        /// </summary>
        private IEnumerable<Feature> upgradeNonAssignedLicenseFeatures;

        /// <summary>
        /// The Upgrade assigned license collection
        /// </summary>
        private IEnumerable<ManageUpgrades> upgradeAssignedLicenseCollection;

        /// <summary>
        /// The Selected Assigned Component
        /// </summary>
        private LicenseNode selectedAssignedComponent;

        /// <summary>
        /// The Upgrade assigned license features
        /// </summary>
        private IEnumerable<Feature> upgradeAssignedLicenseFeatures;

        /// <summary>
        /// The Selected Non Assigned Row
        /// </summary>
        private ManageUpgrades selectedNonAssignedRow;

        /// <summary>
        /// The Selected Assigned Row
        /// </summary>
        private ManageUpgrades selectedAssignedRow;

        /// <summary>
        /// The OK button enable
        /// </summary>
        private bool canOkButtonEnable;

        /// <summary>
        /// The Manage Non Assigned Licenses
        /// </summary>
        private ObservableCollection<ManageUpgrades> manageNonAssignedLicenses;

        /// <summary>
        /// The Manage Assigned Licenses
        /// </summary>
        private ObservableCollection<ManageUpgrades> manageAssignedLicenses;

        /// <summary>
        /// The Event Arguments
        /// </summary>
        private BatchUpgradeModelViewEventArgs eventArgs;

        /// <summary>
        /// The Error Messages
        /// </summary>
        private StringBuilder errorMessages;

        #endregion

        #region Public Events

        /// <summary>
        /// The instance of PropertyChanged event handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The instance of TreeRefreshEventHandler event handler
        /// </summary>
        public event EventHandler TreeRefreshEventHandler;

        /// <summary>
        /// The instance of UpgradeProcessStart event handler
        /// </summary>
        public event EventHandler<BatchUpgradeModelViewEventArgs> UpgradeProcessStart;

        /// <summary>
        /// UpgradeProcessValue event is responsible for carrying out the upgrade process.
        /// </summary>
        public event EventHandler<BatchUpgradeModelViewEventArgs> UpgradeProcessValue;

        /// <summary>
        /// The instance of UpgradeProcessComplete event handler
        /// </summary>
        public event EventHandler<BatchUpgradeModelViewEventArgs> UpgradeProcessComplete;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets UpgradeNonAssignedLicenseCollection property.
        /// </summary>
        public IEnumerable<ManageUpgrades> UpgradeNonAssignedLicenseCollection
        {
            get
            {
                return this.upgradeNonAssignedLicenseCollection;
            }

            set
            {
                this.upgradeNonAssignedLicenseCollection = value;
                // Only the displayed rows are announced here; the rows the upgrade run acts on are
                // kept separately in manageNonAssignedLicenses, which FetchImagePath maintains.
                this.OnPropertyChanged("UpgradeNonAssignedLicenseCollection");
            }
        }

        /// <summary>
        /// Gets or sets SelectedNonAssignedComponent property.
        /// </summary>
        public LicenseNode SelectedNonAssignedComponent
        {
            get
            {
                return this.selectedNonAssignedComponent;
            }

            set
            {
                // The component is stored before PopulateNonAssignedLicenseData runs because that
                // method reads the field; a null component is stored but leaves the selected row
                // and the feature list as they were.
                this.selectedNonAssignedComponent = value;
                // Picking a component rewrites the current selected row in place with that
                // component's name, serial, part number and type, and re-decides through
                // FetchImagePath whether the row belongs in the non-assigned work list.
                this.PopulateNonAssignedLicenseData();
                this.OnPropertyChanged("SelectedNonAssignedComponent");
            }
        }

        /// <summary>
        /// Gets or sets UpgradeNonAssignedLicenseFeatures property.
        /// </summary>
        public IEnumerable<Feature> UpgradeNonAssignedLicenseFeatures
        {
            get
            {
                return this.upgradeNonAssignedLicenseFeatures;
            }

            set
            {
                this.upgradeNonAssignedLicenseFeatures = value;
                this.OnPropertyChanged("UpgradeNonAssignedLicenseFeatures");
            }
        }

        /// <summary>
        /// Gets or sets UpgradeAssignedLicenseCollection property.
        /// </summary>
        public IEnumerable<ManageUpgrades> UpgradeAssignedLicenseCollection
        {
            get
            {
                return this.upgradeAssignedLicenseCollection;
            }

            set
            {
                this.upgradeAssignedLicenseCollection = value;
                this.OnPropertyChanged("UpgradeAssignedLicenseCollection");
            }
        }

        /// <summary>
        /// Gets or sets SelectedAssignedComponent property.
        /// </summary>
        public LicenseNode SelectedAssignedComponent
        {
            get
            {
                return this.selectedAssignedComponent;
            }

            set
            {
                // Unlike the non-assigned setter, this only stores and announces the value; the
                // selected assigned row is refreshed from it when PopulateAssignedLicenseData is
                // called.
                this.selectedAssignedComponent = value;
                this.OnPropertyChanged("SelectedAssignedComponent");
            }
        }

        /// <summary>
        /// Gets or sets UpgradeAssignedLicenseFeatures property.
        /// </summary>
        public IEnumerable<Feature> UpgradeAssignedLicenseFeatures
        {
            get
            {
                return this.upgradeAssignedLicenseFeatures;
            }

            set
            {
                this.upgradeAssignedLicenseFeatures = value;
                this.OnPropertyChanged("UpgradeAssignedLicenseFeatures");
            }
        }

        /// <summary>
        /// Gets or sets CanOkButtonEnable property.
        /// </summary>
        public bool CanOkButtonEnable
        {
            get
            {
                return this.canOkButtonEnable;
            }

            set
            {
                // FetchImagePath sets this after each add or remove, so it is true when either
                // work list held a row at the last such decision.
                this.canOkButtonEnable = value;
                this.OnPropertyChanged("CanOkButtonEnable");
            }
        }

        /// <summary>
        /// Gets or sets SelectedNonAssignedRow property.
        /// </summary>
        public ManageUpgrades SelectedNonAssignedRow
        {
            get
            {
                return this.selectedNonAssignedRow;   
            }

            set
            {
                // The field is set first because PopulateSelectedRowValues reads it to find the
                // row's feature list; a null row leaves the displayed features unchanged.
                this.selectedNonAssignedRow = value;
                this.PopulateSelectedRowValues(false);
                this.OnPropertyChanged("SelectedNonAssignedRow");
            }
        }

        /// <summary>
        /// Gets or sets SelectedAssignedRow property.
        /// </summary>
        public ManageUpgrades SelectedAssignedRow
        {
            get
            {
                return this.selectedAssignedRow;
            }

            set
            {
                // Same order as the non-assigned row: store, refresh
                // UpgradeAssignedLicenseFeatures from the row's combo list, then announce.
                this.selectedAssignedRow = value;
                this.PopulateSelectedRowValues(true);
                this.OnPropertyChanged("SelectedAssignedRow");
            }
        }

        /// <summary>
        /// Gets or sets ErrorMessages property.
        /// </summary>
        public StringBuilder ErrorMessages
        {
            get
            {
                // The builder is null until ManageBatchUpgradeLicenses first runs or a value is
                // assigned here, since the constructor does not create it.
                return this.errorMessages;
            }

            set
            {
                // No change notification is raised, and ManageBatchUpgradeLicenses replaces the
                // builder at the start of every run, so a builder assigned here is kept only until
                // then.
                this.errorMessages = value;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the BatchUpgradeViewModel class.
        /// It handles the initialisation section of all manage collection 
        /// </summary>
        public BatchUpgradeViewModel()
        {
            LicenseManagerLogger2.LogSetIdentityName(ComponentIdentityName);
            // With both work lists empty, an upgrade run before any rows are built raises no start
            // or progress events, only the completion and tree-refresh events.
            this.manageAssignedLicenses = new ObservableCollection<ManageUpgrades>();
            this.manageNonAssignedLicenses = new ObservableCollection<ManageUpgrades>();
            // The shared event-argument object exists from construction, and
            // ManageBatchUpgradeLicenses replaces it at the start of each run.
            this.eventArgs = new BatchUpgradeModelViewEventArgs();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Represents the FetchUpgradeLicenseLists method.
        /// </summary>
        /// <returns>Return the value 'True' if upgrades available </returns>
        public static bool FetchUpgradeLicenseLists()
        {
            var isUpgradesAvailable = false;

            IEnumerable<LicenseNode> allLicenseNodes = null;
            using (LicenseDataModel licenseData = new LicenseDataModel())
            {
                allLicenseNodes = licenseData.FetchAllLicenseNodes();
            }

            // Gives true when at least one stored license node has IsActive false; a null or empty
            // result, or one where every node is active, gives false. Example: three nodes with
            // one inactive give true.
            if (allLicenseNodes != null && allLicenseNodes.ToList().Count > 0)
            {
                var inactiveLicenseNodes =
                    new ObservableCollection<LicenseNode>(
                        allLicenseNodes.Where(a => a.IsActive == false));

                if (inactiveLicenseNodes.Count > 0)
                {
                    isUpgradesAvailable = true;
                }
            }

            return isUpgradesAvailable;
        }

        /// <summary>
        /// Represents the ManageBatchUpgradeLicenses method.
        /// </summary>
        public void ManageBatchUpgradeLicenses()
        {
            // progressMessage receives the error text each pass returns, but the finally block
            // always empties it, so TreeRefreshEventHandler is raised with an empty string as
            // sender.
            string progressMessage = string.Empty;
            try
            {
                // Fresh arguments and error text are made per run, so values from an earlier run
                // do not reach this run's events or its final error check.
                this.eventArgs = new BatchUpgradeModelViewEventArgs();
                this.errorMessages = new StringBuilder();
                // The start event is raised only when there is work and a subscriber. MaxValue is
                // N+2 for N non-assigned rows, plus 4 for each SERVER row and 2 for each other
                // assigned row.
                if ((this.manageNonAssignedLicenses.Count > 0 || this.manageAssignedLicenses.Count > 0) && this.UpgradeProcessStart != null)
                {
                    this.eventArgs.MaxValue = this.FetchTheProgressCount();
                    this.eventArgs.LicenseUpgradeMessage = this.FetchProgressMessage();
                    this.UpgradeProcessStart(null, this.eventArgs);
                }

                if (this.manageNonAssignedLicenses.Count > 0)
                {
                    // The non-assigned pass runs first and reports steps 1 to N+1 for N rows.
                    progressMessage = this.UpdateNonAssignedLicensesStatus();
                }

                if (this.manageAssignedLicenses.Count > 0)
                {
                    // The assigned pass starts counting at N+2, one past the non-assigned pass's
                    // summary step; with no non-assigned rows it starts at 2.
                    progressMessage = this.UpdateAssignedLicensesContent(this.manageNonAssignedLicenses.Count + 2);
                }
                
                // The run counts as failed when any step appended text to errorMessages, including
                // a failed stop or start during a server restart; the failure case sends the
                // shared arguments with message ERROR, and the success case sends null arguments.
                if (this.errorMessages != null && !string.IsNullOrEmpty(errorMessages.ToString()))
                {
                    this.eventArgs.LicenseUpgradeMessage = "ERROR";
                    if (this.UpgradeProcessComplete != null)
                    {
                        this.UpgradeProcessComplete(null, this.eventArgs);
                    }
                }
                else
                {
                    if (this.UpgradeProcessComplete != null)
                    {
                        this.UpgradeProcessComplete(null, null);
                    }
                }
            }
            catch (InvalidOperationException operationException)
            {
                // Only InvalidOperationException is handled: its message and stack trace are
                // logged, the message is added to errorMessages, and an ERROR completion is
                // raised. Other exception types leave the method after the finally block runs.
                LicenseManagerLogger2.LogTrace(
                    "BatchUpgradeViewModel::ManageBatchUpgradeLicenses():" + operationException.Message
                    + operationException.StackTrace);
                progressMessage = operationException.Message;
                this.errorMessages.AppendLine(progressMessage);
                this.eventArgs.LicenseUpgradeMessage = "ERROR";
                if (this.UpgradeProcessComplete != null)
                {
                    this.UpgradeProcessComplete(null, this.eventArgs);
                }
            }
            finally
            {
                if (!string.IsNullOrEmpty(progressMessage))
                {
                    progressMessage = string.Empty;
                }
                
                // The tree refresh is raised after success, after a handled failure and while an
                // unhandled exception propagates, always with null arguments.
                if (this.TreeRefreshEventHandler != null)
                {
                    this.TreeRefreshEventHandler(progressMessage, null);
                }
            }
        }

        /// <summary>
        /// Represents the PopulateUpgradesCollection method.
        /// </summary>
        public void PopulateUpgradesCollection()
        {
            // Each rebuild starts from empty work lists and empty feature lists; rows re-enter the
            // work lists only through FetchImagePath while the row lists below are built. The
            // feature fields are set directly, so no PropertyChanged is raised for them here.
            this.manageNonAssignedLicenses = new ObservableCollection<ManageUpgrades>();
            this.manageAssignedLicenses = new ObservableCollection<ManageUpgrades>();
            this.upgradeAssignedLicenseFeatures = new ObservableCollection<Feature>();
            this.upgradeNonAssignedLicenseFeatures = new ObservableCollection<Feature>();

            // When PurchaseLicenses is null nothing is rebuilt: both row lists keep their old
            // contents while the work lists stay empty.
            if (ManageDataModel.PurchaseLicenses != null)
            {
                // LicenseConfigurationType is compared with TRUE case-insensitively: 'true' or
                // 'True' picks the builder that does not check batches for machines, and any other
                // text picks the builder that skips batches with a member on a machine.
                if (ManageDataModel.LicenseConfigurationType.ToUpper(CultureInfo.InvariantCulture).Equals("TRUE"))
                {
                    this.UpgradeNonAssignedLicenseCollection = this.PopulateNonAssignedDataWithTrueType();
                }
                else
                {
                    this.UpgradeNonAssignedLicenseCollection = this.PopulateNonAssignedDataWithFalseType();
                }

                // Assigned rows are built only when both AssignedLicenses and PurchaseLicenses are
                // present, since each assigned license's batch is looked up among the purchased
                // ones.
                if (ManageDataModel.AssignedLicenses != null)
                {
                    this.UpgradeAssignedLicenseCollection = this.PopulateAssignedLicensesData();
                }
            }
        }

        /// <summary>
        /// Represents the PopulateNonAssignedLicenseData method.
        /// </summary>
        public void PopulateNonAssignedLicenseData()
        {
            // Does nothing until a component is chosen. A missing selected row is created here,
            // but it is only stored in the field, not announced, and it has no LicenseCollection.
            if (this.selectedNonAssignedComponent != null)
            {
                if (this.selectedNonAssignedRow == null)
                {
                    this.selectedNonAssignedRow = new ManageUpgrades();
                }

                this.selectedNonAssignedRow.ComponentName = this.selectedNonAssignedComponent.ComponentName;
                this.selectedNonAssignedRow.SerialNumber = this.selectedNonAssignedComponent.SerialNumber;
                // The part number is stored without its 'P/N' marker and the surrounding spaces,
                // so 'P/N ABC' becomes 'ABC'; FetchModifiedLicense strips stored part numbers the
                // same way before comparing.
                this.selectedNonAssignedRow.PartNumber = this.selectedNonAssignedComponent.PartNumber.Replace("P/N", string.Empty).Trim();
                this.selectedNonAssignedRow.LicenseType = this.selectedNonAssignedComponent.LicenseNodeType;
                // FetchImagePath runs after the row is updated, because it adds this row object to
                // or removes it from the non-assigned work list and refreshes CanOkButtonEnable.
                this.selectedNonAssignedRow.ImagePath = this.FetchImagePath(this.selectedNonAssignedComponent, this.selectedNonAssignedRow, false);
                this.UpgradeNonAssignedLicenseFeatures = this.selectedNonAssignedComponent.FeaturesList;
            }
        }

        /// <summary>
        /// Represents the PopulateAssignedLicenseData method.
        /// </summary>
        public void PopulateAssignedLicenseData()
        {
            // Assigned counterpart of PopulateNonAssignedLicenseData. FetchImagePath with the
            // assigned flag checks the row's MachineName against the component's MachinesList, and
            // this method does not set MachineName on a row it creates.
            if (this.selectedAssignedComponent != null)
            {
                if (this.selectedAssignedRow == null)
                {
                    this.selectedAssignedRow = new ManageUpgrades();
                }

                this.selectedAssignedRow.ComponentName = this.selectedAssignedComponent.ComponentName;
                this.selectedAssignedRow.SerialNumber = this.selectedAssignedComponent.SerialNumber;
                this.selectedAssignedRow.PartNumber = this.selectedAssignedComponent.PartNumber.Replace("P/N", string.Empty).Trim();
                this.selectedAssignedRow.LicenseType = this.selectedAssignedComponent.LicenseNodeType;
                this.selectedAssignedRow.ImagePath = this.FetchImagePath(this.selectedAssignedComponent, this.selectedAssignedRow, true);
                this.UpgradeAssignedLicenseFeatures = this.selectedAssignedComponent.FeaturesList;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Represents the OnPropertyChanged method.
        /// </summary>
        /// <param name="propertyName">Name of the Property</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Raised with this view model as sender; nothing is sent when there are no
            // subscribers.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// This method returns the available upgrade licenses
        /// </summary>
        /// <returns>Returns the upgrade license list</returns>
        private static ObservableCollection<LicenseNode> FetchUpgradeLicenses()
        {
            // Upgrade candidates are purchased licenses that are not of type License and whose
            // serial contains '-', so '123-7' qualifies while '123' does not. A null
            // PurchaseLicenses gives an empty list, not null.
            if (ManageDataModel.PurchaseLicenses != null)
            {
                return new ObservableCollection<LicenseNode>(
                    ManageDataModel.PurchaseLicenses.Where
                        (a => a.LicenseType != MachineOrLicenseType.License && a.SerialNumber.Contains("-")));
            }

            return new ObservableCollection<LicenseNode>();
        }

        /// <summary>
        /// This method returns the available upgrade licenses based on serialnumber related batch(like 123-7)
        /// </summary>
        /// <param name="licenseNodes">The licenses to search</param>
        /// <param name="item">The License Node's Object</param>
        /// <returns>Returns the upgrade license list</returns>
        private static ObservableCollection<LicenseNode> FetchUpgradeLicensesRelatedBatch(IEnumerable<LicenseNode> licenseNodes, LicenseNode item)
        {
            // A null list or item gives an empty list. The item matches itself, so a batch of one
            // means there is no other member to move to. Example: for '123-7', members '123-0'
            // (UpgradeIndex 0) and '123-7' (UpgradeIndex 7) come back as '123-7', '123-0'.
            if (licenseNodes != null && item != null)
            {
                // Batch membership compares the exact key before the first '-', so "1234-0" does
                // not join batch "123". Members come back with the highest UpgradeIndex first.
                return new ObservableCollection<LicenseNode>(
                            licenseNodes.Where(a => a.LicenseType.Equals(item.LicenseType) && a.SerialNumber.Split('-')[0].Equals(item.SerialNumber.Split('-')[0])).OrderByDescending(a => a.UpgradeIndex));
            }

            return new ObservableCollection<LicenseNode>();
        }

        /// <summary>
        /// Represents the IsAssignedLicense method.
        /// </summary>
        /// <param name="licenseObjects">The License objects</param>
        /// <returns>Returns whether it is assigned</returns>
        private static bool IsAssignedLicense(IEnumerable<LicenseNode> licenseObjects)
        {
            // Returns true as soon as one batch member lists at least one machine; a null or empty
            // input, or members whose MachinesList is null or empty, give false.
            if (licenseObjects == null)
            {
                return false;
            }

            foreach (var item in licenseObjects)
            {
                if (item.MachinesList != null && item.MachinesList.Count() > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Represents the ValidateItemExistsInTheCollection method.
        /// </summary>
        /// <param name="rows">The upgrade rows to search</param>
        /// <param name="item">The License Node's Object</param>
        /// <returns>Returns the already exists manage upgrades</returns>
        private static ObservableCollection<ManageUpgrades> ValidateItemExistsInTheCollection(ObservableCollection<ManageUpgrades> rows, LicenseNode item)
        {
            // Callers run this before building a batch's row, so a batch that already produced a
            // row through any of its members is skipped. A null list or item gives an empty
            // result.
            if (rows != null && item != null)
            {
                // Like the batch lookup, this compares the exact text before the first '-'.
                // Server items match rows typed "SERVER", and other items match on their node type
                // text, compared case-insensitively.
                if (item.LicenseType.Equals(MachineOrLicenseType.Server))
                {
                    return new ObservableCollection<ManageUpgrades>(
                        rows.Where(a => a.LicenseType.ToUpper(CultureInfo.InvariantCulture).Equals(
                                "SERVER") && a.SerialNumber.Split('-')[0].Equals(item.SerialNumber.Split('-')[0])));
                }
                else
                {
                    return new ObservableCollection<ManageUpgrades>(
                        rows.Where(a => a.LicenseType.ToUpper(CultureInfo.InvariantCulture).Equals(item.LicenseNodeType.ToUpper(CultureInfo.InvariantCulture))
                            && a.SerialNumber.Split('-')[0].Equals(item.SerialNumber.Split('-')[0])));
                }               
            }

            return new ObservableCollection<ManageUpgrades>();
        }

        /// <summary>
        /// Represents the FetchExpiredLicensesFromCollection method.
        /// </summary>
        /// <param name="licenseNodes">The License Nodes</param>
        /// <returns>Returns the expired licenses</returns>
        private static ObservableCollection<LicenseNode> FetchExpiredLicensesFromCollection(ObservableCollection<LicenseNode> licenseNodes)
        {
            // Returns the IsExpired members in their incoming order; callers compare this count
            // with the batch size to tell whether every member is expired.
            if (licenseNodes != null)
            {
                return new ObservableCollection<LicenseNode>(licenseNodes.Where(a => a.IsExpired));
            }

            return new ObservableCollection<LicenseNode>();
        }

        /// <summary>
        /// This method returns the Machine object based machine name and license type
        /// </summary>
        /// <param name="machineName">Name of the Machine</param>
        /// <param name="machineType">Type of the Machine</param>
        /// <returns>Returns the Machne object</returns>
        private static Machine FetchMachineObject(string machineName, string machineType)
        {
            // The type text is matched to SERVER case-insensitively; any other text looks the
            // machine up as the MachineName type.
            using (MachineDataModel machines = new MachineDataModel())
            {
                if (machineType.ToUpper(CultureInfo.InvariantCulture).Equals("SERVER"))
                {
                    return machines.FetchMachineByMachineName(machineName, MachineOrLicenseType.Server);
                }
                else
                {
                    return machines.FetchMachineByMachineName(machineName, MachineOrLicenseType.MachineName);
                }
            }
        }

        /// <summary>
        /// This method returns the existing assigned License Node object
        /// </summary>
        /// <param name="machineName">Name of the Machine</param>
        /// <param name="serialNumber">The Serial Number</param>
        /// <param name="machineType">Type of the Machine</param>
        /// <returns>Returns an existing assigned License Node  Object</returns>
        private static LicenseNode FetchExistingAssignedLicense(string machineName, string serialNumber, string machineType)
        {
            LicenseNode assignedLicense = null;
            // The serial is cut to its batch key, so '123-7' becomes '123' and the search finds
            // whichever member of that batch the machine holds, not only the exact serial. A null,
            // empty or dash-free serial is used as given.
            if (!string.IsNullOrEmpty(serialNumber) && serialNumber.Contains("-"))
            {
                serialNumber = serialNumber.Split('-')[0];
            }

            IEnumerable<LicenseNode> licenseNodes = null;
            using (LicenseDataModel license = new LicenseDataModel())
            {
                if (machineType.ToUpper(CultureInfo.InvariantCulture).Equals("SERVER"))
                {
                    licenseNodes = license.FetchLicenseByMachineName(machineName, MachineOrLicenseType.Server);
                }
                else
                {
                    licenseNodes = license.FetchLicenseByMachineName(machineName, MachineOrLicenseType.MachineName);
                }
            }

            // Returns the first license on the machine whose batch key matches, or null when the
            // machine has no licenses or none match.
            if (licenseNodes != null && licenseNodes.ToList().Count > 0)
            {
                assignedLicense = licenseNodes.Where(a => a.SerialNumber.Split('-')[0].Equals(serialNumber)).FirstOrDefault();
            }

            return assignedLicense;
        }

        /// <summary>
        /// This method returns the modified License Node object
        /// </summary>
        /// <param name="partNumber">The Part Number</param>
        /// <param name="serialNumber">The Serial Number</param>
        /// <param name="licenseType">Type of the License</param>
        /// <returns>Returns the modified License Node object</returns>
        private static LicenseNode FetchModifiedLicense(string partNumber, string serialNumber, string licenseType)
        {
            LicenseNode modifiedLicense = null;

            using (LicenseDataModel licenses = new LicenseDataModel())
            {
                IEnumerable<LicenseNode> licenseNodes = null;
                // This lookup uses the full serial, so it finds the exact member chosen for the
                // row, while FetchExistingAssignedLicense matches on the batch key.
                if (licenseType.ToUpper(CultureInfo.InvariantCulture).Equals("SERVER"))
                {
                    licenseNodes = licenses.FetchLicenseBySerialNumber(MachineOrLicenseType.Server, serialNumber);
                }
                else
                {
                    licenseNodes = licenses.FetchLicenseBySerialNumber(MachineOrLicenseType.MachineName, serialNumber);
                }

                if (licenseNodes != null && licenseNodes.ToList().Count > 0)
                {
                    modifiedLicense = licenseNodes.Where(a => a.SerialNumber.Equals(serialNumber)).FirstOrDefault();
                }
            }

            // The license is returned only when its part number, with 'P/N' removed and trimmed,
            // equals the row's part number; a mismatch or a failed lookup gives null, which the
            // caller passes on to ManageUpgradeForAssignedLicense.
            if (modifiedLicense != null && modifiedLicense.PartNumber.Replace("P/N", string.Empty).Trim().Equals(partNumber))
            {
                return modifiedLicense;
            }

            return null;
        }

        /// <summary>
        /// Preapres the combo box collection.
        /// </summary>
        /// <param name="licenseNodes">The License Nodes</param>
        /// <returns>Returns the suitable license node that should be available in combo box collection</returns>
        private static ObservableCollection<LicenseNode> PrepareComboBoxCollection(ObservableCollection<LicenseNode> licenseNodes)
        {
            ObservableCollection<LicenseNode> manageNodes = null;
            if (licenseNodes != null)
            {
                // Builds a row's combo list: non-expired members first, then expired ones, each
                // group ordered by UpgradeIndex descending. Example: indexes 3 (expired), 2, 1
                // (expired), 0 give 2, 0, 3, 1. A null input returns null.
                manageNodes =
                    new ObservableCollection<LicenseNode>(
                        licenseNodes.Where(a => a.IsExpired == false).OrderByDescending(a => a.UpgradeIndex));

                // Expired members are appended only when the non-expired list is shorter than the
                // input, that is, when at least one member is expired.
                if (manageNodes == null
                    || manageNodes.ToList().Count != licenseNodes.Count)
                {
                    var expiredLicNodes = licenseNodes.Where(a => a.IsExpired).OrderByDescending(a => a.UpgradeIndex);
                    foreach (LicenseNode item in expiredLicNodes)
                    {
                        manageNodes.Add(item);
                    }                    
                }
            }

            return manageNodes;
        }

        /// <summary>
        /// Represents the FetchImagePath method.
        /// </summary>
        /// <param name="licenseObject">The License Object</param>
        /// <param name="manageNode">The manage Nodes</param>
        /// <param name="assignFlag">if set to <c>true</c> [assign flag]</param>
        /// <returns>Returns the image path based on the status</returns>
        private string FetchImagePath(LicenseNode licenseObject, ManageUpgrades manageNode, bool assignFlag)
        {
            var imagePath = string.Empty;
            // A non-assigned row gets the stop image and leaves the work list when its license is
            // active or expired, and gets the start image and joins the list when inactive and
            // unexpired. An assigned row defers to FetchImageForAssignedLicense unless its license
            // is both inactive and expired.
            if (licenseObject.IsActive)
            {
                if (assignFlag)
                {
                    imagePath = this.FetchImageForAssignedLicense(licenseObject, manageNode, assignFlag);
                }
                else
                {
                    this.RemoveManageNodeFromCollection(manageNode, assignFlag);
                    imagePath = "..\\Images\\Server_Stop.PNG";
                }
            }
            else
            {
                if (licenseObject.IsExpired)
                {
                    this.RemoveManageNodeFromCollection(manageNode, assignFlag);
                    imagePath = "..\\Images\\Server_Stop.PNG";
                }
                else
                {
                    if (assignFlag)
                    {
                        imagePath = this.FetchImageForAssignedLicense(licenseObject, manageNode, assignFlag);
                    }
                    else
                    {
                        this.AddManageNodeToCollection(manageNode, assignFlag);
                        imagePath = "..\\Images\\Server_Start.PNG";
                    }
                }
            }

            // CanOkButtonEnable is recomputed after every decision from the combined size of both
            // work lists at that moment.
            if (this.manageAssignedLicenses.Count == 0 && this.manageNonAssignedLicenses.Count == 0)
            {
                this.CanOkButtonEnable = false;
            }
            else
            {
                this.CanOkButtonEnable = true;
            }

            return imagePath;
        }

        /// <summary>
        /// Represents the FetchImageForAssignedLicense method.
        /// </summary>
        /// <param name="licenseObject">The License Object</param>
        /// <param name="manageNode">The manage Nodes</param>
        /// <param name="assignFlag">if set to <c>true</c> [assign flag]</param>
        /// <returns>Returns the image</returns>
        private string FetchImageForAssignedLicense(LicenseNode licenseObject, ManageUpgrades manageNode, bool assignFlag)
        {
            var imagePath = string.Empty;
            // A machine that already lists this batch member gets the stop image and the row
            // leaves the assigned work list; otherwise the row gets the start image and is queued.
            // A null MachinesList counts as not holding it.
            if (licenseObject.MachinesList != null 
                && licenseObject.MachinesList.Contains(manageNode.MachineName))
            {
                this.RemoveManageNodeFromCollection(manageNode, assignFlag);
                imagePath = "..\\Images\\Server_Stop.PNG";
            }
            else
            {
                this.AddManageNodeToCollection(manageNode, assignFlag);
                imagePath = "..\\Images\\Server_Start.PNG";
            }

            return imagePath;
        }

        /// <summary>
        /// Represents the UpdateLicensesContent method.
        /// </summary>
        /// <param name="count">The count value</param>
        /// <returns>Returns the progress message</returns>
        private string UpdateAssignedLicensesContent(int count)
        {
            // count arrives by value and advances locally for each report, so the caller's value
            // does not change.
            var modifyError = string.Empty;
            string progressMessage = string.Empty;
            using (UpgradeLicenseModel upgradeLicenseModel = new UpgradeLicenseModel())
            {
                // Each row reports 'started' and then 'completed' or 'failed', which is two steps,
                // and a server row that succeeds adds two more for the restart. Example from 5
                // with one server row: started 5, completed 6, stop 7, start 8, and count ends at
                // 9.
                foreach (ManageUpgrades manageUpgrade in this.manageAssignedLicenses)
                {
                    progressMessage = string.Format(CultureInfo.InvariantCulture, "Upgrade for {0} is started.", manageUpgrade.MachineName);

                    this.UpdateProgressValue(progressMessage, count++);

                    // Three lookups feed the model: the machine record by name and type, the batch
                    // member now on that machine through the batch key, and the chosen member
                    // through its exact serial and part number; the last two give null when
                    // nothing matches.
                    var machineObject = FetchMachineObject(manageUpgrade.MachineName, manageUpgrade.LicenseType);

                    var existingAssignedLicense = FetchExistingAssignedLicense(
                        manageUpgrade.MachineName,
                        manageUpgrade.SerialNumber,
                        manageUpgrade.LicenseType);

                    var modifiedLicense = FetchModifiedLicense(manageUpgrade.PartNumber, manageUpgrade.SerialNumber, manageUpgrade.LicenseType);

                    // Empty text from the model means success; any other text is treated as the
                    // error and appended to errorMessages.
                    modifyError = upgradeLicenseModel.ManageUpgradeForAssignedLicense(machineObject, existingAssignedLicense, modifiedLicense);
                    if (string.IsNullOrEmpty(modifyError))
                    {
                        progressMessage = string.Format(CultureInfo.InvariantCulture, "Upgrade for {0} is completed.", manageUpgrade.MachineName);

                        this.UpdateProgressValue(progressMessage, count++);

                        // Only a successful upgrade of a row typed SERVER, compared
                        // case-insensitively, triggers the stop and start; failed rows and other
                        // types restart nothing.
                        if (manageUpgrade.LicenseType.ToUpper(CultureInfo.InvariantCulture) == "SERVER")
                        {
                            // RefreshServerStatus reports two steps from count, so the counter
                            // moves past them.
                            this.RefreshServerStatus(machineObject, count, progressMessage);
                            count += 2;
                        }
                    }
                    else
                    {
                        this.errorMessages.AppendLine(modifyError);
                        progressMessage = string.Format(CultureInfo.InvariantCulture, "Upgrade for {0} is failed.", manageUpgrade.MachineName);

                        this.UpdateProgressValue(progressMessage, count++);
                    }
                }
            }

            // Only the last row's error text is returned, empty when the last row succeeded;
            // errors from earlier rows are kept only in errorMessages, which
            // ManageBatchUpgradeLicenses checks.
            return modifyError;
        }

        /// <summary>
        /// Represents the RefreshServerStatus method.
        /// </summary>
        /// <param name="machine">The server machine to restart</param>
        /// <param name="count">The upgrade count</param>
        /// <param name="progressMessage">The progress message details</param>
        private void RefreshServerStatus(Machine machine, int count, string progressMessage)
        {
            var isSuccessful = false;

            // A true result from StopServer is reported as a successful stop. A failed stop is
            // recorded as an error, and the start is still attempted.
            isSuccessful = LicenseServerModel.StopServer(machine);
            if (isSuccessful)
            {
                progressMessage = string.Format(CultureInfo.InvariantCulture, "Server is stopped on {0}.", machine.MachineName);
            }
            else
            {
                progressMessage = string.Format(CultureInfo.InvariantCulture, "Failed Server stopped on {0}.", machine.MachineName);
                this.errorMessages.AppendLine(progressMessage);
            }

            // The incoming progressMessage is replaced before use. Stop is reported at count and
            // start at count + 1, whatever each outcome was.
            this.UpdateProgressValue(progressMessage, count++);

            isSuccessful = LicenseServerModel.StartServer(machine);

            if (isSuccessful)
            {
                progressMessage = string.Format(CultureInfo.InvariantCulture, "Server is started successfully on {0}.", machine.MachineName);
            }
            else
            {
                progressMessage = string.Format(CultureInfo.InvariantCulture, "Failed to start Server on {0}.", machine.MachineName);
                this.errorMessages.AppendLine(progressMessage);
            }

            this.UpdateProgressValue(progressMessage, count++);
        }

        /// <summary>
        /// Represents the FetchProgressMessage method.
        /// </summary>
        /// <returns>Returns the progess message</returns>
        private string FetchProgressMessage()
        {
            // The opening message depends only on whether the non-assigned pass will run first.
            if (this.manageNonAssignedLicenses.Count > 0)
            {
                return "Upgrade for unassigned linceses is started.";
            }

            return "Upgrade started.";
        }

        /// <summary>
        /// Represents the UpdateProgressValue method.
        /// </summary>
        /// <param name="progressMessage">The progress message</param>
        /// <param name="count">The progress count</param>
        private void UpdateProgressValue(string progressMessage, int count)
        {
            // The same argument object is changed and re-sent at every step, so its message and
            // current value hold only the latest step, while MaxValue keeps the value set at the
            // start of the run.
            this.eventArgs.LicenseUpgradeMessage = progressMessage;
            this.eventArgs.CurrentValue = count;
            if (this.UpgradeProcessValue != null)
            {
                this.UpgradeProcessValue(null, this.eventArgs);
            }
        }

        /// <summary>
        /// Represents the FetchTheProgressCount method.
        /// </summary>
        /// <returns>Returns the total progress count</returns>
        private int FetchTheProgressCount()
        {
            var count = 0;

            // Example: 3 non-assigned rows, one SERVER row and one other assigned row give 3 + 2 =
            // 5, plus 4, plus 2, for a total of 11. With no non-assigned rows the base is 0, not
            // 2.
            if (this.manageNonAssignedLicenses.Count > 0)
            {
                count = this.manageNonAssignedLicenses.Count + 2;
            }

            if (this.manageAssignedLicenses.Count > 0)
            {
                foreach (ManageUpgrades node in this.manageAssignedLicenses)
                {
                    // Server rows count four steps (started, completed, stop, start) and others
                    // two, the most that UpdateAssignedLicensesContent can report for each type.
                    if (node.LicenseType.ToUpper(CultureInfo.InvariantCulture).Equals("SERVER"))
                    {
                        count = count + 4;
                    }
                    else
                    {
                        count = count + 2;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Represents the AddManageNodeToCollection method.
        /// </summary>
        /// <param name="manageNode">The manage license details</param>
        /// <param name="assignFlag">if set to <c>true</c> [assign flag]</param>
        private void AddManageNodeToCollection(ManageUpgrades manageNode, bool assignFlag)
        {
            ObservableCollection<ManageUpgrades> matchingRows = null;
            // A duplicate is refused, not replaced. Assigned rows match on serial, type text and
            // machine name, so the same member can be queued once per machine; non-assigned rows
            // match on serial and type text only, all with exact, case-sensitive comparison.
            if (assignFlag)
            {
                if (this.manageAssignedLicenses != null)
                {
                    matchingRows =
                        new ObservableCollection<ManageUpgrades>(
                            this.manageAssignedLicenses.Where(
                                a =>
                                a.SerialNumber.Equals(manageNode.SerialNumber) && a.LicenseType.Equals(manageNode.LicenseType) && a.MachineName.Equals(manageNode.MachineName)));

                    if (matchingRows == null || matchingRows.ToList().Count == 0)
                    {
                        this.manageAssignedLicenses.Add(manageNode);
                    }
                }
            }
            else
            {
                if (this.manageNonAssignedLicenses != null)
                {
                    matchingRows =
                        new ObservableCollection<ManageUpgrades>(
                            this.manageNonAssignedLicenses.Where(a => a.SerialNumber.Equals(manageNode.SerialNumber) && a.LicenseType.Equals(manageNode.LicenseType)));

                    if (matchingRows == null || matchingRows.ToList().Count == 0)
                    {
                        this.manageNonAssignedLicenses.Add(manageNode);
                    }
                }
            }        
        }

        /// <summary>
        /// Represents the RemoveManageNodeFromCollection method.
        /// </summary>
        /// <param name="manageNode">The manage nodes</param>
        /// <param name="assignFlag">if set to <c>true</c> [assign flag]</param>
        private void RemoveManageNodeFromCollection(ManageUpgrades manageNode, bool assignFlag)
        {
            // Removing a row that is not in the list, or removing from an empty list, leaves the
            // list unchanged.
            if (assignFlag)
            {
                if (this.manageAssignedLicenses != null && this.manageAssignedLicenses.ToList().Count > 0)
                {
                    this.manageAssignedLicenses.Remove(manageNode);
                }
            }
            else
            {
                if (this.manageNonAssignedLicenses != null && this.manageNonAssignedLicenses.ToList().Count > 0)
                {
                    this.manageNonAssignedLicenses.Remove(manageNode);
                }
            }
        }

        /// <summary>
        /// Represents the PopulateAssignedLicensesData method.
        /// </summary>
        /// <returns>Returns the upgrade namanged details</returns>
        private IEnumerable<ManageUpgrades> PopulateAssignedLicensesData()
        {
            var manageNodeCollection = new ObservableCollection<ManageUpgrades>();
            // Assigned licenses of type License are left out, the same exclusion
            // FetchUpgradeLicenses applies to purchased ones.
            var assignedLicenses =
                new ObservableCollection<LicenseNode>(
                    ManageDataModel.AssignedLicenses.Where(a => a.LicenseType != MachineOrLicenseType.License));

            foreach (LicenseNode item in assignedLicenses)
            {
                // refer batches
                var batchLicenseObjects = FetchUpgradeLicensesRelatedBatch(ManageDataModel.PurchaseLicenses, item);

                // A batch of one member holds only the assigned license itself, so no row is made.
                // An empty batch is not skipped here, but it yields no rows because the inner loop
                // has nothing to pick.
                if (batchLicenseObjects == null || batchLicenseObjects.ToList().Count == 1)
                {
                    continue;
                }

                var expiredObjects = FetchExpiredLicensesFromCollection(batchLicenseObjects);

                // One row is made for each machine on the assigned license, each from the first
                // batch member that passes the expiry rule; the break stops after that member.
                foreach (var machine in item.MachinesList)
                {
                    foreach (var component in batchLicenseObjects)
                    {
                        // Expired members are skipped unless every member is expired, in which
                        // case the highest-UpgradeIndex member is used and FetchImagePath gives it
                        // the stop image. Example: indexes 2 (expired), 1, 0 pick index 1.
                        if (expiredObjects.Count != batchLicenseObjects.Count && component.IsExpired)
                        {
                            continue;
                        }

                        var manageNode = new ManageUpgrades();
                        manageNode.ComponentName = component.ComponentName;
                        manageNode.SerialNumber = component.SerialNumber;
                        manageNode.PartNumber = component.PartNumber.Replace("P/N", string.Empty).Trim();
                        manageNode.LicenseType = component.LicenseNodeType;
                        manageNode.MachineName = machine;
                        manageNode.ImagePath = this.FetchImagePath(component, manageNode, true);
                        // Each row gets its own combo list built from the whole batch, with
                        // expired members last.
                        manageNode.LicenseCollection = PrepareComboBoxCollection(batchLicenseObjects);
                        manageNodeCollection.Add(manageNode);
                        break;
                    }
                }
            }

            // The field is replaced before the property is set, and the setter then loads
            // UpgradeAssignedLicenseFeatures from the first row's combo list.
            if (manageNodeCollection.ToList().Count > 0)
            {
                this.selectedAssignedRow = new ManageUpgrades();
                this.SelectedAssignedRow = manageNodeCollection[0];
            }

            return manageNodeCollection;
        }

        /// <summary>
        /// Represents the PopulateNonAssignedDataWithTrueType method.
        /// </summary>
        /// <returns>Returns the upgrade license objects</returns>
        private IEnumerable<ManageUpgrades> PopulateNonAssignedDataWithTrueType()
        {
            // Unlike the false-type builder, batches are not checked for machine assignments, so a
            // batch with members on machines can still produce a non-assigned row.
            var manageNodeCollection = new ObservableCollection<ManageUpgrades>();
            if (ManageDataModel.PurchaseLicenses != null)
            {
                var batchLicenseObjects = new ObservableCollection<LicenseNode>();
                var upgradeLicenses = FetchUpgradeLicenses();

                foreach (LicenseNode item in upgradeLicenses)
                {
                    // Candidates from one batch share a key, so only the first of them to reach
                    // this check produces a row and the rest are skipped.
                    var existingRows = ValidateItemExistsInTheCollection(manageNodeCollection, item);
                    if (existingRows != null && existingRows.ToList().Count > 0)
                    {
                        continue;
                    }

                    batchLicenseObjects = FetchUpgradeLicensesRelatedBatch(ManageDataModel.PurchaseLicenses, item);
                    // Single-member batches are skipped, since the only member is the candidate
                    // itself.
                    if (batchLicenseObjects.ToList().Count > 1)
                    {
                        var expiredObjects = FetchExpiredLicensesFromCollection(batchLicenseObjects);
                        
                        foreach (var component in batchLicenseObjects)
                        {
                            if (expiredObjects.Count != batchLicenseObjects.Count && component.IsExpired)
                            {
                                continue;
                            }

                            var manageNode = new ManageUpgrades();
                            manageNode.ComponentName = component.ComponentName;
                            manageNode.SerialNumber = component.SerialNumber;
                            manageNode.PartNumber = component.PartNumber.Replace("P/N", string.Empty).Trim();
                            manageNode.LicenseType = component.LicenseNodeType;
                            // The row comes from the first eligible member in UpgradeIndex order,
                            // and the break then ends the loop, so each batch gives at most one
                            // row.
                            manageNode.ImagePath = this.FetchImagePath(component, manageNode, false);
                            manageNode.LicenseCollection = PrepareComboBoxCollection(batchLicenseObjects);
                            manageNodeCollection.Add(manageNode);
                            break;
                        }
                    }
                }
            }

            // The first row becomes the selected row through the property, which also loads its
            // feature list for display.
            if (manageNodeCollection.ToList().Count > 0)
            {
                this.selectedNonAssignedRow = new ManageUpgrades();
                this.SelectedNonAssignedRow = manageNodeCollection[0];
            }

            return manageNodeCollection;
        }

        /// <summary>
        /// Represents the PopulateNonAssignedDataWithFalseType method.
        /// </summary>
        /// <returns>Returns the upgrade license details</returns>
        private IEnumerable<ManageUpgrades> PopulateNonAssignedDataWithFalseType()
        {
            var manageNodeCollection = new ObservableCollection<ManageUpgrades>();
            // NonAssignedLicenses only decides whether the build runs; the candidates still come
            // from PurchaseLicenses. When it is null the result is an empty list.
            if (ManageDataModel.NonAssignedLicenses != null)
            {
                var batchLicenseObjects = new ObservableCollection<LicenseNode>();
                var upgradeLicenses = FetchUpgradeLicenses();

                foreach (LicenseNode item in upgradeLicenses)
                {
                    var existingRows = ValidateItemExistsInTheCollection(manageNodeCollection, item);
                    if (existingRows != null && existingRows.ToList().Count > 0)
                    {
                        continue;
                    }

                    batchLicenseObjects = FetchUpgradeLicensesRelatedBatch(ManageDataModel.PurchaseLicenses, item);
                    if (batchLicenseObjects.ToList().Count > 1)
                    {
                        // A whole batch is skipped when any member lists a machine, so here only
                        // batches with no member on any machine yield rows.
                        if (IsAssignedLicense(batchLicenseObjects))
                        {
                            continue;
                        }

                        var expiredObjects = FetchExpiredLicensesFromCollection(batchLicenseObjects);
                        foreach (var component in batchLicenseObjects)
                        {
                            // As in the other builders, expired members are used only when no
                            // unexpired member exists.
                            if (expiredObjects.Count != batchLicenseObjects.Count && component.IsExpired)
                            {
                                continue;
                            }

                            var manageNode = new ManageUpgrades();
                            manageNode.ComponentName = component.ComponentName;
                            manageNode.SerialNumber = component.SerialNumber;
                            manageNode.PartNumber = component.PartNumber.Replace("P/N", string.Empty).Trim();
                            manageNode.LicenseType = component.LicenseNodeType;
                            manageNode.ImagePath = this.FetchImagePath(component, manageNode, false);
                            manageNode.LicenseCollection = PrepareComboBoxCollection(batchLicenseObjects);
                            manageNodeCollection.Add(manageNode);
                            break;
                        }
                    }
                }
            }

            if (manageNodeCollection.ToList().Count > 0)
            {
                this.selectedNonAssignedRow = new ManageUpgrades();
                this.SelectedNonAssignedRow = manageNodeCollection[0];
            }

            return manageNodeCollection;
        }

        /// <summary>
        /// Represents the PopulateSelectedRowValues method.
        /// </summary>
        /// <param name="assignedFlag">if set to <c>true</c> [assigned flag]</param>
        private void PopulateSelectedRowValues(bool assignedFlag)
        {
            if (assignedFlag)
            {
                if (this.selectedAssignedRow != null)
                {
                    // The row's component name and serial are matched against its combo list; when
                    // nothing matches, the feature list shown before stays.
                    var collectionItems = this.selectedAssignedRow.LicenseCollection.ToList();
                    var licenseNode =
                        collectionItems.Where(
                            a =>
                            a.ComponentName.Equals(this.selectedAssignedRow.ComponentName)
                            && a.SerialNumber.Equals(this.selectedAssignedRow.SerialNumber)).
                            FirstOrDefault();

                    if (licenseNode != null)
                    {
                        this.UpgradeAssignedLicenseFeatures = licenseNode.FeaturesList;
                    }
                }
            }
            else
            {
                if (this.selectedNonAssignedRow != null)
                {
                    // Non-assigned counterpart of the lookup above; it updates
                    // UpgradeNonAssignedLicenseFeatures only when a match is found.
                    var collectionItems = this.selectedNonAssignedRow.LicenseCollection.ToList();
                    var licenseNode =
                        collectionItems.Where(
                            a =>
                            a.ComponentName.Equals(this.selectedNonAssignedRow.ComponentName)
                            && a.SerialNumber.Equals(this.selectedNonAssignedRow.SerialNumber)).
                            FirstOrDefault();

                    if (licenseNode != null)
                    {
                        this.UpgradeNonAssignedLicenseFeatures = licenseNode.FeaturesList;
                    }
                }
            }
        }

        /// <summary>
        /// Represents the UpdateNonAssignedLicensesStatus method.
        /// </summary>
        /// <returns>Returns the progress message</returns>
        private string UpdateNonAssignedLicensesStatus()
        {
            // Counting starts at 1. Each row reports one step before its update and one summary
            // step follows the loop, so N rows report 1 to N+1.
            var count = 1;
            string progressMessage = string.Empty;

            var errorData = string.Empty;
            using (UpgradeLicenseModel upgradeLicenseModel = new UpgradeLicenseModel())
            {
                foreach (ManageUpgrades manageNode in this.manageNonAssignedLicenses)
                {
                    // The same text is reported for every row; only the current value changes.
                    progressMessage = "Upgrade for uninstalled licenses is started.";

                    this.UpdateProgressValue(progressMessage, count++);

                    // A row without a combo list still uses up its step but is not updated.
                    if (manageNode.LicenseCollection == null)
                    {
                        continue;
                    }

                    // The row's chosen member, found by component name and serial, is passed with
                    // every other batch member, meaning those with a different serial; the model
                    // returns empty text on success.
                    var existingLicense = manageNode.LicenseCollection.Where(a => a.ComponentName.Equals(manageNode.ComponentName) && a.SerialNumber.Equals(manageNode.SerialNumber)).FirstOrDefault();
                    var collection = new ObservableCollection<LicenseNode>(manageNode.LicenseCollection.Where(a => !(a.SerialNumber.Equals(manageNode.SerialNumber))));
                    var rowError = upgradeLicenseModel.UpdateLicensesStatus(collection, existingLicense);
                    if (!string.IsNullOrEmpty(rowError))
                    {
                        // Row errors are joined with newlines, so two failing rows with texts e1
                        // and e2 give 'e1', a newline, then 'e2'.
                        errorData = string.IsNullOrEmpty(errorData) ? rowError : errorData + Environment.NewLine + rowError;
                    }
                }
            }

            // errorData collects the model's text of every row that failed, so the pass fails when
            // any row did. On failure, both that text and a summary line go into errorMessages.
            if (string.IsNullOrEmpty(errorData))
            {
                progressMessage = "Upgrade for uninstalled licenses is completed.";
            }
            else
            {
                this.errorMessages.AppendLine(errorData);
                progressMessage = "Upgrade for uninstalled licenses is failed.";

                this.errorMessages.AppendLine(progressMessage);
            }

            // The summary step is reported whether the pass succeeded or failed; the returned text
            // is empty only when every row succeeded.
            this.UpdateProgressValue(progressMessage, count++);
            return errorData;
        }

        #endregion
    }
}
