namespace LicenseManagerViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using ElleLix.Diagnostics;
    using LicenseManagerEntity;
    using LicenseManagerModel;

    /// <summary>
    /// View model for the usage view
    /// </summary>
    public class UsageViewModel : ViewModelBase, IComponentUsageViewColumns, IServerLicenseUsageViewColumns, INotifyPropertyChanged, IDisposable
    {
        #region Member variables

        /// <summary>
        /// Component identity to log the entries
        /// </summary>
        private const string ComponentIdentityName = "LicenseManagerViewModel";

        /// <summary>
        /// Fetch data in usage view progress message
        /// </summary>
        private const string InUseDataFetch = "Fetching...";

        /// <summary>
        /// Persisted value of selected node
        /// </summary>
        private static string persistSelectedNodeValue;

        /// <summary>
        /// Persisted value of selected node level
        /// </summary>
        private static string persistSelectedNodeLevel;

        /// <summary>
        /// Selected machine object from usage view
        /// </summary>
        private static Machine selectedMachineInUsageView;

        /// <summary>
        /// Selected license object from usage view
        /// </summary>
        private static LicenseNode selectedLicenseFromUsage;

        /// <summary>
        /// Clicked license row
        /// </summary>
        private object selectedUsageComponentRow;

        /// <summary>
        /// Selected serial number from usage view
        /// </summary>
        private string selectedSerialNumberFromUsage;

        /// <summary>
        /// Selected machine name from usage view
        /// </summary>
        private string selectedMachineFromUsage;

        /// <summary>
        /// Usage view license list
        /// </summary>
        private IEnumerable<LicenseNode> usageViewLicenseList;

        /// <summary>
        /// License server usage details list
        /// </summary>
        private IEnumerable<LicenseServerUsage> licenseServerUsageDetailsList;

        /// <summary>
        /// Refresh license server data command
        /// </summary>
        private DelegateCommand refreshUsageServerCommand;

        /// <summary>
        /// License usage details list
        /// </summary>
        private IEnumerable<LicenseUsageInfo> licenseUsageInfoDetailsList;

        /// <summary>
        /// Visibility of Machine Name column
        /// </summary>
        private bool machineNameVisibility;

        /// <summary>
        /// Visibility of Serial Number column
        /// </summary>
        private bool serialNumberVisibility;

        /// <summary>
        /// Visibility of Locked To column
        /// </summary>
        private bool lockedVisibility;

        /// <summary>
        /// Visibility of Component Name column
        /// </summary>
        private bool componentVisibility;

        /// <summary>
        /// Visibility of Status column
        /// </summary>
        private bool statusVisibility;

        /// <summary>
        /// Visibility of Expiry Date column
        /// </summary>
        private bool expiryDateVisibility;

        /// <summary>
        /// Visibility of Type column
        /// </summary>
        private bool typeVisibility;

        /// <summary>
        /// Visibility of Company Name column
        /// </summary>
        private bool companyNameVisibility;

        /// <summary>
        /// Visibility of Comment column
        /// </summary>
        private bool commentVisibility;

        /// <summary>
        /// Visibility of In Use column
        /// </summary>
        private bool inUseVisibility;

        /// <summary>
        /// Visibility of license Component Name column
        /// </summary>
        private bool licenseComponentVisibility;

        /// <summary>
        /// Visibility of Machine/Device column
        /// </summary>
        private bool machineDeviceVisibility;

        /// <summary>
        /// Visibility of license server Type column
        /// </summary>
        private bool licenseServerTypeVisibility;

        /// <summary>
        /// Visibility of User column
        /// </summary>
        private bool userVisibility;

        /// <summary>
        /// Visibility of Application column
        /// </summary>
        private bool applicationVisibility;

        /// <summary>
        /// Visibility of Last acquired column
        /// </summary>
        private bool lastAcquiredVisibility;

        /// <summary>
        /// Visibility of Will Expire column
        /// </summary>
        private bool willExpireDateVisibility;

        /// <summary>
        /// Visibility of In Use column in server grid
        /// </summary>
        private bool inUseServerVisibility;

        /// <summary>
        /// only one background worker thread will be executed
        /// </summary>
        private BackgroundWorker backGroundWorkerForUsageData = null;

        /// <summary>
        /// Visibility of server component details grid
        /// </summary>
        private Visibility serverLicenseDetailsGridVisibility = Visibility.Hidden;

        /// <summary> DataTemplate should depend on the persist object, so we are maintaining this object separately
        /// whenever persistant object changes, this object should be updated
        /// </summary>
        private ObservableCollection<GridColumn> persistedColumnList = new ObservableCollection<GridColumn>();

        /// <summary>
        /// Row span used to control GridSplitter
        /// </summary>
        private int rowSpanValue = 5;

        /// <summary>
        /// License server progress label visibility
        /// </summary>
        private Visibility progressLabelVisibility = Visibility.Hidden;

        /// <summary>
        /// Visibility of license server component details grid
        /// </summary>
        private Visibility gridDetailsVisibility = Visibility.Hidden;

        /// <summary>
        /// License server progress label text
        /// </summary>
        private string progressLabelText = "Loading Data...";

        /// <summary>
        /// Error while Retrieving Usage Data from License Server.
        /// </summary>
        private string usageDataError = string.Empty;

        /// <summary>
        /// true if Serial number node is selected in usage view.
        /// </summary>
        private bool isSerialNumberSelected = false;

        #endregion

        #region constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="UsageViewModel" /> class.
        /// </summary> 
        public UsageViewModel()
        {
            // The handler is attached to a static event, so that event keeps this instance
            // reachable while it is subscribed.
            TreeViewModel.UsageTreeSelectionChangedHandler += new EventHandler(TreeViewModel_UsageTreeSelectionChangedHandler);      
            InitializeBackGroundThread();
            LicenseManagerLogger2.LogSetIdentityName(ComponentIdentityName);
            // Column visibility is read after the worker exists. Both grids default to all columns
            // visible when nothing is stored.
            FillComponentColumnVisibilityStatus();
            FillLicenseServerColumnVisibilityStatus();
        }
        #endregion

        #region Public Events
        /// <summary>
        /// special event which is handled only by mainwindow
        /// this will enable/disable license server in all view and menus
        /// </summary>
        public event EventHandler EnableLicenseServer;   

        /// <summary>
        /// Implements INotifyPropertyChanged interface
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets persisted value of selected node
        /// </summary>
#pragma warning disable 1591
        public static string PersistSelectedNodeValue
        {
            get { return persistSelectedNodeValue; }
            set { persistSelectedNodeValue = value; }
        }

        /// <summary>
        /// Gets or sets persisted value of selected node level
        /// </summary>
        public static string PersistSelectedNodeLevel
        {
            get { return persistSelectedNodeLevel; }
            set { persistSelectedNodeLevel = value; }
        }

        /// <summary>
        /// Gets or sets hold the selected machine object from usage view
        /// </summary>
        public static Machine SelectedMachineInUsageView
        {
            get { return selectedMachineInUsageView; }
            set { selectedMachineInUsageView = value; }
        }

        /// <summary>
        /// Gets or sets hold the selected license object from usage view
        /// </summary>
        public static LicenseNode SelectedLicenseFromUsage
        {
            get { return selectedLicenseFromUsage; }
            set { selectedLicenseFromUsage = value; }
        }

        /// <summary>
        /// Gets refresh License server data Command
        /// </summary>
        public ICommand RefreshUsageServerCommand     
        {
            get
            {
                // Created once on first access. Its CanExecute always returns true, so the command
                // is never disabled.
                if (this.refreshUsageServerCommand == null)
                {
                    this.refreshUsageServerCommand = new DelegateCommand(this.RefreshUsageServerLicenseData, this.RefreshUsageServerLicenseDataCanExecute);
                }

                return this.refreshUsageServerCommand;
            }
        }

        /// <summary>
        /// Gets or sets clicked license row.
        /// </summary>
        public object SelectedUsageComponentRow
        {
            get { return selectedUsageComponentRow; }
            set 
            {
                // Null assignments are ignored, so the last clicked row is kept. Refresh re-runs
                // the fetch for that row.
                if (value != null)
                {
                    selectedUsageComponentRow = value;
                    OnPropertyChanged("SelectedUsageComponentRow");

                    // When a serial-number node is selected, the fetch was already started for its
                    // first row, and that row was assigned to the field directly. Row changes then
                    // update the selection only and start no new fetch, until the next tree
                    // selection resets the flag.
                    if (isSerialNumberSelected == false)
                    {
                        PopulateComponentGridSelectionChanged();
                    }
                }
            }  
        }

        /// <summary>
        /// Gets or sets Visibility for License server details grid 
        /// </summary>
        public Visibility ServerLicenseDetailsGridVisibility
        {
            get
            {
                return serverLicenseDetailsGridVisibility;
            }

            set
            {
                serverLicenseDetailsGridVisibility = value;
                OnPropertyChanged("ServerLicenseDetailsGridVisibility");
            }
        }

        /// <summary>
        /// Gets or sets Visibility of progress bar
        /// </summary>
        public Visibility ProgressLabelVisibility
        {
            get
            {
                return progressLabelVisibility;
            }

            set
            {
                progressLabelVisibility = value;
                OnPropertyChanged("ProgressLabelVisibility");
            }
        }

        /// <summary>
        /// Gets or sets Visibility of Grid Details 
        /// </summary>
        public Visibility GridDetailsVisibility
        {
            get
            {
                return gridDetailsVisibility;
            }

            set
            {
                gridDetailsVisibility = value;
                OnPropertyChanged("GridDetailsVisibility");
            }
        }
        
        /// <summary>
        /// Gets or sets rowspan of splitter 
        /// </summary>
        public int RowSpanValue
        {
            get
            {
                return rowSpanValue;
            }

            set
            {
                rowSpanValue = value;
                OnPropertyChanged("RowSpanValue");
            }
        }

        /// <summary>
        /// Gets or sets Proegress label text
        /// </summary>
        public string ProgressLabelText
        {
            get
            {
                return this.progressLabelText;
            }

            set
            {
                this.progressLabelText = value;
                OnPropertyChanged("ProgressLabelText");
            }
        }

        /// <summary>
        /// Gets or sets Usage view license list
        /// </summary>
        public IEnumerable<LicenseNode> UsageViewLicenseList
        {
            get 
            {
                return this.usageViewLicenseList ;
            }

            set
            {
                // Compared by reference. Assigning a new collection always notifies, while the
                // same instance does not.
                if (this.usageViewLicenseList != value)
                {
                    this.usageViewLicenseList = value;
                    OnPropertyChanged("UsageViewLicenseList");
                }
            }
        }

        /// <summary>
        /// Gets or sets License Server Usage details list
        /// </summary>
        public IEnumerable<LicenseServerUsage> LicenseServerUsageDetailsList
        {
            get
            {
                return this.licenseServerUsageDetailsList;
            }

            set
            {
                if (this.licenseServerUsageDetailsList != value)
                {
                    this.licenseServerUsageDetailsList = value;
                    OnPropertyChanged("LicenseServerUsageDetailsList");
                }
            }
        }

        /// <summary>
        /// Gets or sets License Usage details list
        /// </summary>
        public IEnumerable<LicenseUsageInfo> LicenseUsageInfoDetailsList
        {
            get
            {
                return this.licenseUsageInfoDetailsList;
            }

            set
            {
                if (this.licenseUsageInfoDetailsList != value)
                {
                    this.licenseUsageInfoDetailsList = value;
                    OnPropertyChanged("LicenseUsageInfoDetailsList");
                }
            }
        }        

        /// <summary>
        /// Gets or sets visibility of Machine Name column
        /// </summary>
        [DisplayName("Machine Name")]
        public bool MachineNameVisibility
        {
            get
            {
                return machineNameVisibility;
            }

            set
            {
                machineNameVisibility = value;
                OnPropertyChanged("MachineNameVisibility");
            }
        }

        /// <summary>
        /// Gets or sets visibility of Serial Number column
        /// </summary>
        [DisplayName("Serial #")]
        public bool SerialNumberVisibility
        {
            get
            {
                return serialNumberVisibility;
            }

            set
            {
                serialNumberVisibility = value;
                OnPropertyChanged("SerialNumberVisibility");
            }
        }

        /// <summary>
        /// Gets or sets visibility of Locked to column
        /// </summary>
        [DisplayName("Locked To")]
        public bool LockedVisibility
        {
            get
            {
                return lockedVisibility;
            }

            set
            {
                lockedVisibility = value;
                OnPropertyChanged("LockedVisibility");
            }
        }

        /// <summary>
        /// Gets or sets visibility of ComponentName column
        /// </summary>
        [DisplayName("Component Name")]
        public bool ComponentVisibility
        {
            get
            {
                return componentVisibility;
            }

            set
            {
                componentVisibility = value;
                OnPropertyChanged("ComponentVisibility");
            }
        }

        /// <summary>
        /// Gets or sets visibility of Status column
        /// </summary>
        [DisplayName("Status")]
        public bool StatusVisibility
        {
            get
            {
                return statusVisibility;
            }

            set
            {
                statusVisibility = value;
                OnPropertyChanged("StatusVisibility");
            }
        }

        /// <summary>
        /// Gets or sets visibility of ExpiryDate column
        /// </summary>
        [DisplayName("Expiry Date")]
        public bool ExpiryDateVisibility
        {
            get
            {
                return expiryDateVisibility;
            }

            set
            {
                expiryDateVisibility = value;
                OnPropertyChanged("ExpiryDateVisibility");
            }
        }

        /// <summary>
        /// Gets or sets visibility of Type column
        /// </summary>
        [DisplayName("Type")]
        public bool TypeVisibility
        {
            get
            {
                return typeVisibility;
            }

            set
            {
                typeVisibility = value;
                OnPropertyChanged("TypeVisibility");
            }
        }

        /// <summary>
        /// Gets or sets visibility of Company Name column
        /// </summary>
        [DisplayName("Company Name")]
        public bool CompanyNameVisibility
        {
            get
            {
                return companyNameVisibility;
            }

            set
            {
                companyNameVisibility = value;
                OnPropertyChanged("CompanyNameVisibility");
            }
        }

        /// <summary>
        /// Gets or sets visibility of Comment column
        /// </summary>
        [DisplayName("Comment")]
        public bool CommentVisibility
        {
            get
            {
                return commentVisibility;
            }

            set
            {
                commentVisibility = value;
                OnPropertyChanged("CommentVisibility");
            }
        }

        /// <summary>
        /// Gets or sets visibility of InUse column
        /// </summary>
        [DisplayName("In Use")]
        public bool InUseVisibility
        {
            get
            {
                return inUseVisibility;
            }

            set
            {
                inUseVisibility = value;
                OnPropertyChanged("InUseVisibility");
            }
        }

        /// <summary>
        /// Gets or sets Component Name Visibility.
        /// </summary>
        [DisplayName("Component Name")]
        public bool LicenseComponentVisibility
        {
            get
            {
                return licenseComponentVisibility;
            }

            set
            {
                licenseComponentVisibility = value;
                OnPropertyChanged("LicenseComponentVisibility");
            }
        }

        /// <summary>
        /// Gets or sets Machine/Device Visibility.
        /// </summary>
        [DisplayName("Machine/Device")]
        public bool MachineDeviceVisibility
        {
            get
            {
                return machineDeviceVisibility;
            }

            set
            {
                machineDeviceVisibility = value;
                OnPropertyChanged("MachineDeviceVisibility");
            }
        }

        /// <summary>
        /// Gets or sets License server type Visibility
        /// </summary>
        [DisplayName("Type")]
        public bool LicenseServerTypeVisibility
        {
            get
            {
                return licenseServerTypeVisibility;
            }

            set
            {
                licenseServerTypeVisibility = value;
                OnPropertyChanged("LicenseServerTypeVisibility");
            }
        }

        /// <summary>
        /// Gets or sets User Visibility
        /// </summary>
        [DisplayName("User")]
        public bool UserVisibility
        {
            get
            {
                return userVisibility;
            }

            set
            {
                userVisibility = value;
                OnPropertyChanged("UserVisibility");
            }
        }

        /// <summary>
        /// Gets or sets Application Visibility
        /// </summary>
        [DisplayName("Application")]
        public bool ApplicationVisibility
        {
            get
            {
                return applicationVisibility;
            }

            set
            {
                applicationVisibility = value;
                OnPropertyChanged("ApplicationVisibility");
            }
        }

        /// <summary>
        /// Gets or sets Last acquired Visibility
        /// </summary>
        [DisplayName("Last acquired")]
        public bool LastAcquiredVisibility
        {
            get
            {
                return this.lastAcquiredVisibility;
            }

            set
            {
                this.lastAcquiredVisibility = value;
                OnPropertyChanged("LastAcquiredVisibility");
            }
        }

        /// <summary>
        /// Gets or sets Will Expire Visibility
        /// </summary>
        [DisplayName("Will Expire")]
        public bool WillExpireDateVisibility
        {
            get
            {
                return this.willExpireDateVisibility;
            }

            set
            {
                this.willExpireDateVisibility = value;
                OnPropertyChanged("WillExpireDateVisibility");
            }
        }

        /// <summary>
        /// Gets or sets In use in server view Visibility
        /// </summary>
        [DisplayName("In Use")]
        public bool InUseServerVisibility
        {
            get
            {
                return this.inUseServerVisibility;
            }

            set
            {
                this.inUseServerVisibility = value;
                OnPropertyChanged("InUseServerVisibility");
            }
        }
      

#pragma warning restore 1591        
        #endregion        

        #region Public methods

        /// <summary>
        /// Fetch all machine nodes from license view
        /// </summary>
        /// <returns>Observable collection of machine nodes</returns>
        public static ObservableCollection<Machine> FetchAllMachineNodes()
        {
            // Returns a new collection, so callers can filter it without touching the model. It is
            // empty when nothing is loaded.
            return ManageDataModel.MachinesCollection != null ? new ObservableCollection<Machine>(ManageDataModel.MachinesCollection) : new ObservableCollection<Machine>();
        }

        /// <summary>
        /// Fetch all machine nodes from license view based on machine type
        /// </summary>
        /// <param name="machineType">Selected machine type</param>
        /// <returns>Observable collection of machine nodes</returns>
        public static ObservableCollection<Machine> FetchMachineNodesWithMachineType(MachineOrLicenseType machineType)
        {
            return ManageDataModel.MachinesCollection != null ? new ObservableCollection<Machine>(ManageDataModel.MachinesCollection.Where(a => a.NodeType.Equals(machineType))) : new ObservableCollection<Machine>();
        }

        /// <summary>
        /// Method to fetch component nodes from license view
        /// </summary>
        /// <param name="serialNumber">Selected serial number</param>
        /// <param name="nodeType">Selected node type</param>
        /// <returns>Observable collection of component nodes from license view</returns>
        public static ObservableCollection<LicenseNode> FetchAssignedLicenseForSerialNumber(string serialNumber, MachineOrLicenseType nodeType)
        {
            // Serial numbers are compared case-insensitively via invariant upper-casing.
            // AssignedLicenses and serialNumber must be non-null here.
            return new ObservableCollection<LicenseNode>(ManageDataModel.AssignedLicenses.Where(a => a.SerialNumber.ToUpper(CultureInfo.InvariantCulture).Equals(serialNumber.ToUpper(CultureInfo.InvariantCulture)) && a.LicenseType.Equals(nodeType)));
        }

        /// <summary>
        /// Method to fetch component nodes from license view
        /// </summary>
        /// <param name="licenseNode">Selected component node</param>
        /// <returns>Observable collection of features</returns>
        public static IEnumerable<LicenseUsageInfo> FetchLicenseUsageInfoObject(LicenseNode licenseNode)
        {
            List<LicenseUsageInfo> licenseUsageInfoList = new List<LicenseUsageInfo>();
            if (licenseNode != null)
            {
                LicenseUsageInfo licenseUsageInfo = null;
                foreach (Feature feature in licenseNode.FeaturesList)
                {
                    // One row per feature. Only FeatureName, LicenseType and ExpiryDate come from
                    // the node, and every other field gets the same fixed text for every row. A
                    // null node gives an empty list.
                    licenseUsageInfo = new LicenseUsageInfo();
                    licenseUsageInfo.StatusType = "OK";
                    licenseUsageInfo.FeatureName = feature.FeatureName;
                    licenseUsageInfo.LicenseType = licenseNode.LicenseType;
                    licenseUsageInfo.RemainingLicense = "5000";
                    licenseUsageInfo.LastLicenseUsed = "11/19/1999";
                    licenseUsageInfo.ExpiryDate = licenseNode.ExpiryDate;
                    licenseUsageInfo.LicenseSpare = "#SPARE";
                    licenseUsageInfo.InUseCount = "12";
                    licenseUsageInfo.Licensed = "Yes";
                    licenseUsageInfo.MinCount = "12";
                    licenseUsageInfo.MaxCount = "500";
                    licenseUsageInfoList.Add(licenseUsageInfo);
                }
            }

            return licenseUsageInfoList;
        }

        /// <summary>
        /// Method to fetch component nodes from license view
        /// </summary>
        /// <param name="machineName">Selected machine node</param>
        /// <param name="nodeType">Selected machine type</param>
        /// <returns>Observable collection of component nodes</returns>
        public static ObservableCollection<LicenseNode> FetchLicenseForMachine(string machineName, MachineOrLicenseType nodeType)
        {
            // Returns null, not an empty collection, when no licences are loaded. Machine names
            // must match a MachinesList entry exactly.
            return ManageDataModel.AssignedLicenses != null ? new ObservableCollection<LicenseNode>(ManageDataModel.AssignedLicenses.Where(a => a.MachinesList.ToList().Contains(machineName) && a.LicenseType.Equals(nodeType))) : null;
        }

        /// <summary>
        /// Method to fetch machine node details along with childs
        /// </summary>
        /// <param name="machineName">Selected machine node</param>
        /// <param name="nodeType">Selected machine type</param>
        /// <returns>Observable collection of machine nodes</returns>
        public static ObservableCollection<Machine> FetchMachineNodesWithChilds(string machineName, MachineOrLicenseType nodeType)
        {
            // MachinesCollection must be loaded. Name and type are compared exactly.
            return new ObservableCollection<Machine>(ManageDataModel.MachinesCollection.Where(a => a.MachineName.Equals(machineName) && a.NodeType.Equals(nodeType)));
        }
       
        #region IDisposable Members

        /// <summary>
        /// This method will perform all dispose related operations
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Update the visibility of all component names
        /// </summary>
        /// <param name="name"> component name</param>
        /// <param name="status">visibility status of the component</param>
        public void UpdateComponentVisibility(string name, bool status)
        {
            // Keys are the DisplayName texts of the component grid columns. Unknown names are
            // ignored.
            switch (name)
            {
                case "Machine Name":
                    MachineNameVisibility = status;
                    break;
                case "Serial #":
                    SerialNumberVisibility = status;
                    break;
                case "Locked To":
                    LockedVisibility = status;
                    break;
                case "Component Name":
                    ComponentVisibility = status;
                    break;
                case "Status":
                    StatusVisibility = status;
                    break;
                case "Expiry Date":
                    ExpiryDateVisibility = status;
                    break;
                case "Type":
                    TypeVisibility = status;
                    break;
                case "Company Name":
                    CompanyNameVisibility = status;
                    break;
                case "Comment":
                    CommentVisibility = status;
                    break;
                case "In Use":
                    InUseVisibility = status;
                    break;
            }
        }

        /// <summary>
        /// UpdateServerLicenseComponentVisibility method is to update Server license
        /// Details Grid component Columns.
        /// </summary>
        /// <param name="name">name param</param>
        /// <param name="status">status param</param>
        public void UpdateServerLicenseComponentVisibility(string name, bool status)
        {
            // Callers must pass these labels. Two differ from the DisplayName attributes:
            // "Component" sets LicenseComponentVisibility and "Return Date" sets
            // WillExpireDateVisibility. "Type" and "In Use" here address the server grid, not the
            // component grid.
            switch (name)
            {
                case "Component":
                    LicenseComponentVisibility = status;
                    break;
                case "Machine/Device":
                    MachineDeviceVisibility = status;
                    break;
                case "Type":
                    LicenseServerTypeVisibility = status;
                    break;
                case "User":
                    UserVisibility = status;
                    break;
                case "Application":
                    ApplicationVisibility = status;
                    break;
                case "Last acquired":
                    LastAcquiredVisibility = status;
                    break;
                case "Return Date":
                    WillExpireDateVisibility = status;
                    break;
                case "In Use":
                    InUseServerVisibility = status;
                    break;
            }
        }

        /// <summary>
        /// Method to fill all component grid column visibility status
        /// </summary>
        public void FillComponentColumnVisibilityStatus()
        {
            ConfigurationModel configurationData = new ConfigurationModel();
            if (configurationData.IsColumnConfigurationExist)
            {
                // The persisted list is replaced only when a saved configuration exists, so it
                // must be loaded before the visibility reads below.
                this.persistedColumnList = new ObservableCollection<GridColumn>(configurationData.IsolatedStorageGridColumnRead());
            }

            this.MachineNameVisibility = this.GetComponentItemVisibility("MachineNameVisibility");
            this.SerialNumberVisibility = this.GetComponentItemVisibility("SerialNumberVisibility");
            this.LockedVisibility = this.GetComponentItemVisibility("LockedVisibility");         
            this.ComponentVisibility = this.GetComponentItemVisibility("ComponentVisibility");
            this.StatusVisibility = this.GetComponentItemVisibility("StatusVisibility");
            this.ExpiryDateVisibility = this.GetComponentItemVisibility("ExpiryDateVisibility");
            this.TypeVisibility = this.GetComponentItemVisibility("TypeVisibility");
            this.CompanyNameVisibility = this.GetComponentItemVisibility("CompanyNameVisibility");
            this.CommentVisibility = this.GetComponentItemVisibility("CommentVisibility");
            this.InUseVisibility = this.GetComponentItemVisibility("InUseVisibility");
        }

        /// <summary>
        /// Method to fill all license server grid column visibility status
        /// </summary>
        public void FillLicenseServerColumnVisibilityStatus()
        {
            ConfigurationModel configurationData = new ConfigurationModel();
            if (configurationData.IsColumnConfigurationExist)
            {
                // Reloaded here as well, so this method gives the same result when called on its
                // own.
                this.persistedColumnList = new ObservableCollection<GridColumn>(configurationData.IsolatedStorageGridColumnRead());
            }

            this.LicenseComponentVisibility = this.GetServerComponentItemVisibility("LicenseComponentVisibility");
            this.LicenseServerTypeVisibility = this.GetServerComponentItemVisibility("LicenseServerTypeVisibility");
            this.MachineDeviceVisibility = this.GetServerComponentItemVisibility("MachineDeviceVisibility");
            this.UserVisibility = this.GetServerComponentItemVisibility("UserVisibility");
            this.ApplicationVisibility = this.GetServerComponentItemVisibility("ApplicationVisibility");
            this.LastAcquiredVisibility = this.GetServerComponentItemVisibility("LastAcquiredVisibility");
            this.WillExpireDateVisibility = this.GetServerComponentItemVisibility("WillExpireDateVisibility");
            this.InUseServerVisibility = this.GetServerComponentItemVisibility("InUseServerVisibility");
        }      

        /// <summary>
        /// FetchExistItem method to get Exist item.
        /// </summary>
        /// <param name="name">column name</param>
        /// <param name="gridName">GridName</param>
        /// <param name="viewName">viewName</param>
        /// <returns>GridColumn</returns>
        public GridColumn FetchExistItem(string name, string gridName, string viewName)
        {
            GridColumn item = null;
            try
            {
                // A column is taken only if exactly one entry matches Name, GridName and ViewName.
                // PrimaryColumnList wins over persistedColumnList. Duplicates or no match in both
                // lists give null.
                if (PrimaryColumnList.Where(a => a.Name.Equals(name) && a.GridName.Equals(gridName) && a.ViewName.Equals(viewName)).Count() == 1)
                {
                    item = PrimaryColumnList.Where(a => a.Name.Equals(name) && a.GridName.Equals(gridName) && a.ViewName.Equals(viewName)).FirstOrDefault();
                }
                else
                {
                    if (persistedColumnList.Where(a => a.Name.Equals(name) && a.GridName.Equals(gridName) && a.ViewName.Equals(viewName)).Count() == 1)
                    {
                        item = persistedColumnList.Where(a => a.Name.Equals(name) && a.GridName.Equals(gridName) && a.ViewName.Equals(viewName)).FirstOrDefault();
                    }
                }
            }
            catch (NullReferenceException exp)
            {
                LicenseManagerLogger2.LogInfo(exp.Message);
            }

            return item;
        }

        /// <summary>
        /// AddItem method to add item to PrimaryColumnList.
        /// </summary>
        /// <param name="item">GridColumn item.</param> 
        public void AddItem(GridColumn item)
        {
            // Adding the same Name, GridName and ViewName again has no effect, so repeated calls
            // are idempotent.
            if (PrimaryColumnList.Where(a => a.Name.Equals(item.Name) && a.GridName.Equals(item.GridName) && a.ViewName.Equals(item.ViewName)).Count().Equals(0))
            {
                PrimaryColumnList.Add(item);
            }
        }

        /// <summary>
        /// GetItemOrderIndex method to get item OrderIndex.
        /// </summary>
        /// <param name="name">column name</param>
        /// <param name="gridName">GridName</param> 
        /// <returns>int orderIndex.</returns>
        public int GetItemOrderIndex(string name, string gridName)
        {
            int orderIndex = 0;
            try
            {
                // The source list is chosen by whether it has any UsageView entry, but the lookup
                // does not filter on ViewName. If the chosen list lacks the column, the null from
                // FirstOrDefault is caught and 0 is returned, and the other list is not consulted.
                if (PrimaryColumnList.Where(a => a.ViewName.Equals("UsageView")).Count() > 0)
                {
                    orderIndex = PrimaryColumnList.Where(a => a.Name.Equals(name) && a.GridName.Equals(gridName)).FirstOrDefault().OrderIndex;
                }
                else if (persistedColumnList.Where(a => a.ViewName.Equals("UsageView")).Count() > 0)
                {
                    orderIndex = persistedColumnList.Where(a => a.Name.Equals(name) && a.GridName.Equals(gridName)).FirstOrDefault().OrderIndex;
                }
            }
            catch (NullReferenceException exp)
            {
                LicenseManagerLogger2.LogError(exp.Message + exp.StackTrace);
            }

            return orderIndex;
        }
        #endregion

        #region Protected Virtuals

        /// <summary>
        /// Executes on different cases
        /// </summary>
        /// <param name="disposing">true/false is passed</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the current worker is disposed. Workers replaced earlier were disposed when
            // they were replaced. The tree selection handler is detached from the static event.
            if (disposing)
            {
                TreeViewModel.UsageTreeSelectionChangedHandler -= new EventHandler(TreeViewModel_UsageTreeSelectionChangedHandler);
                if (this.backGroundWorkerForUsageData != null)
                {
                    this.backGroundWorkerForUsageData.Dispose();
                }
            }            
        }
        #endregion

        #region Event Handlers      

        /// <summary>
        /// This method will work on background thread to fetch usage data
        /// from license server
        /// </summary>
        /// <param name="sender">Delegate object</param>
        /// <param name="e">DoWorkEventArgs object</param>
        [ExcludeFromCodeCoverage]
        private void BGLicenseUsageDataDoWork(object sender, DoWorkEventArgs e)
        {
            CancellationTokenSource tokenSource = null;
            LicenseDataModel licenseDataModelObject = new LicenseDataModel();
            string error = string.Empty;
            try
            {
                tokenSource = new CancellationTokenSource();
                CancellationToken cancellationToken = tokenSource.Token;
                Task task = null;
                if (e != null)
                {
                    // Polls until either cancellation is requested or the fetch task has ended.
                    // The task is created only on the first pass. A task that ended by throwing
                    // also counts as completed here; Result is then left unset and the exception
                    // is the error.
                    while (true)
                    {
                        if (task == null)
                        {
                            // Result is assigned inside the task. The fetch's error text comes
                            // back through the ref into this run's own variable, which goes to
                            // the usageDataError field only when the run was not cancelled. The
                            // completion handler reads that field. A non-empty value there is
                            // treated as a failed fetch.
                            task = Task.Factory.StartNew<object>(() => e.Result = licenseDataModelObject.FetchLicenseServerUsage2(e.Argument as LicenseNode, "ElleLix License Server", ref error), cancellationToken);
                        }

                        if ((sender as BackgroundWorker).CancellationPending)
                        {
                            e.Cancel = true;
                            // Cancelling the token only keeps a task that has not yet started from
                            // running. The token is not passed into FetchLicenseServerUsage2, so a
                            // fetch that is already running goes on. It can still write Result and
                            // its own error variable after DoWork has returned.
                            tokenSource.Cancel();
                            break;
                        }

                        if (task != null && task.IsCompleted)
                        {
                            this.usageDataError = task.IsFaulted ? task.Exception.GetBaseException().Message : error;
                            break;
                        }
                    }
                }
            }
            finally
            {
                if (tokenSource != null)
                {
                    tokenSource.Dispose();
                }
            }
        }

        /// <summary>
        /// This method will called when background thread has been
        /// excecuted successfully
        /// </summary>
        /// <param name="sender">Delegate object</param>
        /// <param name="e">DoWorkEventArgs object</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Scope = "assembly", Justification = "Test runner is failing")]
        [ExcludeFromCodeCoverage]
        private void BGLicenseUsageDataRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e != null && !e.Cancelled)
                {
                    if (string.IsNullOrEmpty(usageDataError))
                    {
                        this.ServerLicenseDetailsGridVisibility = Visibility.Visible;
                        GridDetailsVisibility = Visibility.Visible;
                        ProgressLabelVisibility = Visibility.Hidden;
                        // A row span of 1 makes room for the details grid, and 5 is used whenever
                        // it is hidden. Keep these paired with ServerLicenseDetailsGridVisibility.
                        RowSpanValue = 1;
                        if (e.Result != null)
                        {
                            GetInuseData(e);
                        }
                    }
                    else
                    {
                        // On failure the grid stays hidden and the progress label shows the error
                        // text instead.
                        this.ProgressLabelText = usageDataError;                        
                    }                   
                }
                else
                {
                    // Cancelled runs, and calls with null args, reset the panel only when the
                    // current worker is idle. If a newer run has already replaced the worker and
                    // is busy, the old run's completion leaves that newer run's panel alone.
                    if (this.backGroundWorkerForUsageData != null && !this.backGroundWorkerForUsageData.IsBusy)
                    {
                        this.ServerLicenseDetailsGridVisibility = Visibility.Hidden;
                        this.RowSpanValue = 5;
                        this.LicenseServerUsageDetailsList = new ObservableCollection<LicenseServerUsage>();
                    }
                }
            }            
            catch (ThreadAbortException abortException)
            {
                // A caught ThreadAbortException is raised again automatically when this block
                // ends.
                LicenseManagerLogger2.LogError(abortException.Message + abortException.StackTrace);
            }
            catch (Exception exp)
            {
                LicenseManagerLogger2.LogError(exp.Message + exp.StackTrace);
            }
        }

        /// <summary>
        ///  Get inuse data from e.result and set it for inuse property.
        /// </summary>
        /// <param name="e">e parameter</param>        
        [ExcludeFromCodeCoverage]
        private void GetInuseData(RunWorkerCompletedEventArgs e)
        {
            // The result must be an ObservableCollection<LicenseServerUsage>. Any other type makes
            // the 'as' cast yield null.
            LicenseServerUsageDetailsList = e.Result as ObservableCollection<LicenseServerUsage>;
            string featureCount = string.Empty;
            if (this.usageViewLicenseList != null && this.usageViewLicenseList.ToList().Count > 0)
            {
                foreach (LicenseNode license in this.usageViewLicenseList)
                {
                    if (license.FeaturesList != null)
                    {
                        if (selectedUsageComponentRow != null)
                        {
                            LicenseNode selectedComponent = (LicenseNode)selectedUsageComponentRow;
                            featureCount = selectedComponent.FeaturesList.Count().ToString(CultureInfo.CurrentCulture);
                            if (selectedComponent.ComponentName.Equals(license.ComponentName) && selectedComponent.SerialNumber.Equals(license.SerialNumber) && selectedComponent.LicenseType.Equals(license.LicenseType) && selectedComponent.MachineName.Equals(license.MachineName))
                            {
                                // InUse becomes "distinct feature names in the server usage of
                                // feature count". For example, usage rows for features A, A and B
                                // on a component with 4 features give "2 of 4". Only the row that
                                // matches the selected component on all four keys is updated.
                                license.InUse = LicenseServerUsageDetailsList.GroupBy(category => category.FeatureName).Distinct().ToList().Count.ToString(CultureInfo.InvariantCulture) + " of " + featureCount;
                                break;
                            }
                        }
                        else
                        {                           
                            // With no selected row, only the first licence that has a non-null
                            // FeaturesList receives the text, because of the break below.
                            featureCount = license.FeaturesList.Count().ToString(CultureInfo.CurrentCulture);
                            license.InUse = LicenseServerUsageDetailsList.GroupBy(category => category.FeatureName).Distinct().ToList().Count.ToString(CultureInfo.InvariantCulture) + " of " + featureCount;
                            break;
                        }
                    }
                }
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// When combinations of node types selected from TreeView, below code wiil execute based on different
        /// types of conditions
        /// </summary>
        /// <param name="sender">It's a common T.V.Model object, which gives different types of combos of selected items</param>
        /// <param name="e">Additional EventArgs</param>
        private void TreeViewModel_UsageTreeSelectionChangedHandler(object sender, EventArgs e)
        {
            // All three lists are cleared first, so nothing from the previous node shows if a
            // branch below fills nothing. The sender must be a TreeViewModel, because the cast
            // throws otherwise.
            this.UsageViewLicenseList = null;
            this.LicenseServerUsageDetailsList = null;
            this.LicenseUsageInfoDetailsList = null;
            TreeViewModel currentSelectedItem = (TreeViewModel)sender;
            // A new tree selection always lets row clicks start fetches again.
            this.isSerialNumberSelected = false;
            if (currentSelectedItem != null)
            {                
                // A running fetch is only asked to stop here, once, while no cancellation is
                // pending. Because of the else-if, the details panel is not hidden in that case.
                // The cancelled run's completion handler hides it, unless a newer run is busy by
                // then.
                if (this.backGroundWorkerForUsageData != null && this.backGroundWorkerForUsageData.IsBusy && !this.backGroundWorkerForUsageData.CancellationPending)
                {
                    this.backGroundWorkerForUsageData.CancelAsync();
                    this.ProgressLabelText ="Cancelling the request";
                }
                else if (!currentSelectedItem.UsageNode.LevelType.Equals(TreeViewItemNodeType.UsageFeatures))
                {
                    this.ServerLicenseDetailsGridVisibility = Visibility.Hidden;
                    this.RowSpanValue = 5;
                }

                this.PopulateUsageViewControlsRelatedData(currentSelectedItem);
            }                    
        }

        /// <summary>
        /// This method will fill LicenseDetails grid and FeaturesView grid at a time
        /// </summary>
        /// <param name="currentSelectedItem">Selected node type</param>
        private void PopulateUsageViewControlsRelatedData(TreeViewModel currentSelectedItem)
        {
            //persit node value and node level
            persistSelectedNodeLevel = currentSelectedItem.UsageNode.LevelType.ToString();
            // Stored in static fields shared by all instances. The Component and SerialNumber
            // cases overwrite these with the owning machine node, one and two levels up.
            persistSelectedNodeValue = currentSelectedItem.UsageTreeRootName;
            
            //save the selected node type in the static property(LicenseViewModel class).
            LicenseViewModel.SelectedNodeType = currentSelectedItem.UsageNode.NodeType;
            LicenseViewModel.RemoteMachineType = currentSelectedItem.UsageNode.RemoteMachine;

            // Product, Version and Features selections repopulate nothing. The grids stay cleared
            // by the selection handler.
            switch (currentSelectedItem.UsageNode.LevelType)
            {
                case TreeViewItemNodeType.AllItems:
                    this.PopulateAllNodesData();
                    EnableLicenseServerEventWithLocalType();
                    break;
                case TreeViewItemNodeType.Server:                
                    this.PopulateServerNodesData();
                    EnableLicenseServerEventWithLocalType();
                    break;
                case TreeViewItemNodeType.Client:
                    this.PopulateLocalNodesData();
                    EnableLicenseServerEventWithLocalType();
                    break;
                case TreeViewItemNodeType.Node:
                    this.PopulateMachineNodeData(currentSelectedItem.UsageNode.TreeViewItemName);                    
                    break;
                case TreeViewItemNodeType.Component:
                    SelectedLicenseFromUsage = FetchSelectedLicense(currentSelectedItem);
                    persistSelectedNodeLevel = currentSelectedItem.ParentNode.UsageNode.LevelType.ToString();
                    persistSelectedNodeValue = currentSelectedItem.ParentNode.UsageTreeRootName;
                    this.PopulateUsageViewComponentNodeData(currentSelectedItem, currentSelectedItem.ParentNode.UsageNode.TreeViewItemName, currentSelectedItem.UsageNode.NodeType);   
                    EnableLicenseServerEventWithLocalType();
                    break;
                case TreeViewItemNodeType.SerialNumber:
                    SelectedLicenseFromUsage = FetchSelectedLicense(currentSelectedItem);
                    // Keeps the service part, as in "HOST(svc)". Refresh uses this name for Server
                    // licences.
                    selectedMachineFromUsage = GetMachineNameWithService(currentSelectedItem.ParentNode.ParentNode.UsageNode.TreeViewItemName);
                    persistSelectedNodeLevel = currentSelectedItem.ParentNode.ParentNode.UsageNode.LevelType.ToString();
                    persistSelectedNodeValue = currentSelectedItem.ParentNode.ParentNode.UsageTreeRootName;
                    this.PopulateUsageViewSerialNodeData(currentSelectedItem, currentSelectedItem.ParentNode.ParentNode.UsageNode.TreeViewItemName, currentSelectedItem.UsageNode.NodeType);
                    if (this.EnableLicenseServer != null)
                    {
                        // Passes the tree level enum as sender here, not a MachineOrLicenseType
                        // like the other branches.
                        this.EnableLicenseServer(currentSelectedItem.UsageNode.LevelType, null);
                    }

                    break;
                case TreeViewItemNodeType.Product:                  
                    break;
                case TreeViewItemNodeType.Version:
                    break;
                case TreeViewItemNodeType.Features:
                    break;
            }
        }

        /// <summary>
        /// local type node will enable license server
        /// </summary>
        private void EnableLicenseServerEventWithLocalType()
        {
            if (this.EnableLicenseServer != null)
            {
                this.EnableLicenseServer(MachineOrLicenseType.Local, null);
            }
        }

        /// <summary>
        /// Populate Machine node details
        /// </summary>
        /// <param name="machineName">machine name</param>
        private void PopulateMachineNodeData(string machineName)
        {
            string serviceName = string.Empty;
            // Splits "HOST (x) (svc)" into machine "HOST" and service "svc". A name with a single
            // '(' such as "HOST (x)" gives machine "HOST" and an empty service name. That empty
            // name then matches only machines whose ServiceName is empty.
            if (machineName.Contains("("))
            {
                if (machineName.Split('(').Length > 2)
                {
                    serviceName = machineName.Split('(')[2].TrimEnd();
                    serviceName = serviceName.Split(')')[0];
                    machineName = machineName.Split('(')[0].TrimEnd();
                }
                else
                {
                    machineName = machineName.Split('(')[0].TrimEnd();
                }
            }

            // No null check on MachinesCollection, because FetchMachineNodesWithChilds
            // dereferences it directly.
            var filteredMachines = FetchMachineNodesWithChilds(machineName, LicenseViewModel.SelectedNodeType);
            ObservableCollection<Machine> machines = null;

            if (filteredMachines != null && filteredMachines.Count > 0)
            {
                machines = new ObservableCollection<Machine>(filteredMachines.Where(a => a.ServiceName.Equals(serviceName)));
            }

            if (machines != null && machines.Count > 0)
            {
                // The first machine matching name, type and service wins. EnableLicenseServer is
                // raised only when a match exists.
                SelectedMachineInUsageView = machines[0];
                PopulateUsageViewDataBasedOnMachine(machines);
                if (machines[0].NodeType.Equals(MachineOrLicenseType.Local))
                {
                    EnableLicenseServerEventWithLocalType();
                }
                else
                {
                    if (this.EnableLicenseServer != null)
                    {
                        this.EnableLicenseServer(machines[0].NodeType, null);
                    }
                }
            }
        }

        /// <summary>
        /// Populates the component grid data when component grid selection changed.
        /// </summary> 
        private void PopulateComponentGridSelectionChanged()
        {
            try
            {
                // The selected row must be a LicenseNode. The cast only lets null through.
                LicenseNode selectedComponent = (LicenseNode)selectedUsageComponentRow;
                if (selectedComponent != null)
                {
                    //If there is already inUse data for the selected component then bind it to inUse.
                    this.BindEmptyInUseData(selectedComponent);
                    // This branch tests the string LicenseNodeType, while the next one tests the
                    // LicenseType enum. A Local row never starts a fetch, and it asks a running
                    // fetch to stop.
                    if (selectedComponent.LicenseNodeType.Equals("Local"))
                    {
                        this.PopulateLocalComponent(selectedComponent);
                        // The worker is never null after the constructor, since
                        // InitializeBackGroundThread always assigns a new one.
                        if (this.backGroundWorkerForUsageData.IsBusy)
                        {
                            this.backGroundWorkerForUsageData.CancelAsync();
                        }
                    }
                    else if (selectedComponent.LicenseType.Equals(MachineOrLicenseType.License) || (selectedComponent.LicenseType.Equals(MachineOrLicenseType.Server) && selectedComponent.LicenseServerVersion.Contains("11.8")))
                    {
                        LicenseViewModel.SelectedNodeType = selectedComponent.LicenseType;
                        this.selectedSerialNumberFromUsage = selectedComponent.SerialNumber;
                        if (this.EnableLicenseServer != null)
                        {
                            // Receivers of EnableLicenseServer get different sender types
                            // depending on the caller: a MachineOrLicenseType, a
                            // TreeViewItemNodeType, the string "MachineSerial", or an empty
                            // string.
                            this.EnableLicenseServer("MachineSerial", null);
                        }

                        // CancelAsync only requests a stop, so the old worker is still busy when
                        // RunUsageDataBGAsync runs below. That call then disposes and replaces it.
                        // The old run finishes as cancelled and its result is ignored.
                        if (this.backGroundWorkerForUsageData != null && this.backGroundWorkerForUsageData.IsBusy && !this.backGroundWorkerForUsageData.CancellationPending)
                        {
                            this.ProgressLabelText = "Cancelling the request";
                            this.backGroundWorkerForUsageData.CancelAsync();
                        }

                        //Make Inuse property visible to any other indicator to avoid in modifying the datatemplate.
                        if (selectedComponent.LicenseNodeType.Equals("Server"))
                        {
                            // The "Fetching..." marker is set on the clicked row object itself.
                            // BindEmptyInUseData clears it when a different row is clicked later.
                            selectedComponent.InUse = InUseDataFetch;
                        }

                        this.RunUsageDataBGAsync(selectedComponent);
                    }
                }
            }
            catch (InvalidOperationException exp)
            {
                LicenseManagerLogger2.LogError(exp.Message + exp.StackTrace);
            }
        }

        /// <summary>
        ///  Filter out the grid view columns with empty inuse value.
        /// </summary>
        /// <param name="selectedComponent">LicenseNode selectedComponent</param>
        private void BindEmptyInUseData(LicenseNode selectedComponent)
        {
            if (selectedUsageComponentRow != null && usageViewLicenseList != null)
            {
                // Rows differing from the selection by component name or serial number are
                // scanned. Only the first one still showing "Fetching..." is reset to a single
                // space.
                ObservableCollection<LicenseNode> otherComponents = new ObservableCollection<LicenseNode>(this.usageViewLicenseList.Where(a => (!a.ComponentName.Equals(selectedComponent.ComponentName) || !a.SerialNumber.Equals(selectedComponent.SerialNumber))));
                foreach (LicenseNode license in otherComponents)
                {
                    if (!string.IsNullOrEmpty(license.InUse) && license.InUse.Equals(InUseDataFetch))
                    {
                        license.InUse = " ";
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Populates Local type component data
        /// </summary>
        /// <param name="selectedComponent">clicked license row.</param>        
        private void PopulateLocalComponent(LicenseNode selectedComponent)
        {
            this.ServerLicenseDetailsGridVisibility = Visibility.Hidden;
            this.RowSpanValue = 5;
            LicenseUsageInfoDetailsList = FetchLicenseUsageInfoObject(selectedComponent);
            LicenseServerUsageDetailsList = null;
            if (this.EnableLicenseServer != null)
            {
                this.EnableLicenseServer(string.Empty, null);
            }
        }

        /// <summary>
        /// Runs BackGround Thread, To fetch Usage Data.
        /// </summary>
        /// <param name="licenseNode">Selected license node </param>
        private void RunUsageDataBGAsync(LicenseNode licenseNode)
        {
            // RunWorkerAsync throws InvalidOperationException on a worker that is still busy. A
            // busy worker is therefore disposed and replaced with a fresh one before the new run
            // starts. Disposing does not stop the old DoWork. When its fetch ends, the old worker
            // still raises RunWorkerCompleted into this instance, which is why the completion
            // handler checks the current worker before it touches the panel.
            this.RowSpanValue = 1;
            this.ServerLicenseDetailsGridVisibility = Visibility.Visible;
            this.GridDetailsVisibility = Visibility.Hidden;
            this.ProgressLabelVisibility = Visibility.Visible;
            this.ProgressLabelText = "Loading Data...";
            if (this.backGroundWorkerForUsageData.IsBusy)
            {
                this.backGroundWorkerForUsageData.Dispose();
                InitializeBackGroundThread();
            }

            this.backGroundWorkerForUsageData.RunWorkerAsync(licenseNode);
        }

        /// <summary>
        /// Method to populate all data in usage view corresponds to all
        /// </summary>
        private void PopulateAllNodesData()
        {
            SelectedMachineInUsageView = null;
            ObservableCollection<Machine> machines = FetchAllMachineNodes();
            PopulateUsageViewDataBasedOnMachine(machines);
        }

        /// <summary>
        /// Method to populate all data in usage view corresponds to server nodes
        /// </summary>
        private void PopulateServerNodesData()
        {
            SelectedMachineInUsageView = null;
            // Server nodes are all machines whose type is not Local.
            ObservableCollection<Machine> machines = new ObservableCollection<Machine>(FetchAllMachineNodes().Where(a => !a.NodeType.Equals(MachineOrLicenseType.Local)));
            PopulateUsageViewDataBasedOnMachine(machines);
        }

        /// <summary>
        /// Method to initialize Background thread
        /// </summary>
        private void InitializeBackGroundThread()
        {
            backGroundWorkerForUsageData = new BackgroundWorker();
            backGroundWorkerForUsageData.WorkerSupportsCancellation = true;
            backGroundWorkerForUsageData.DoWork += new DoWorkEventHandler(this.BGLicenseUsageDataDoWork);
            backGroundWorkerForUsageData.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BGLicenseUsageDataRunWorkerCompleted);
        }

        /// <summary>
        /// Method to populate all data in usage view corresponds to clientNodes
        /// </summary>
        private void PopulateLocalNodesData()
        {
            SelectedMachineInUsageView = null;
            ObservableCollection<Machine> machines = FetchMachineNodesWithMachineType(MachineOrLicenseType.Local);
            PopulateUsageViewDataBasedOnMachine(machines);
        }

        /// <summary>
        /// Method to populate the usage view grid and fill corresponds data
        /// </summary>
        /// <param name="machineNodes">Selected machine node</param>
        private void PopulateUsageViewDataBasedOnMachine(ObservableCollection<Machine> machineNodes)
        {
            ObservableCollection<LicenseNode> componentList = new ObservableCollection<LicenseNode>();
            if (machineNodes != null && ManageDataModel.AssignedLicenses != null)
            {
                foreach (Machine item in machineNodes)
                {
                    // A licence belongs to a machine when three things hold: the machine's name is
                    // in MachinesList, LicenseType equals the machine's NodeType, and
                    // LicenseServerVersion contains ServiceVersion, ignoring case.
                    var machineDetails = ManageDataModel.AssignedLicenses.Where(a => a.MachinesList.ToList().Contains(LicenseManagerUtility.FetchTheMachineName(item)) && a.LicenseType.Equals(item.NodeType) && a.LicenseServerVersion.ToUpper(CultureInfo.InvariantCulture).Contains(item.ServiceVersion.ToUpper(CultureInfo.InvariantCulture)));
                    ObservableCollection<LicenseNode> machineResults = machineDetails != null ? new ObservableCollection<LicenseNode>(machineDetails) : null;
                    if (machineResults != null && machineResults.ToList().Count > 0)
                    {
                        foreach (LicenseNode node in machineResults)
                        {
                            //To show machine name together with its service name
                            node.MachineName = item.MachineName;
                            LicenseNode newNode = new LicenseNode(node);
                            newNode.IsExpired = node.IsExpired;
                            newNode.LicenseNodeType = node.LicenseNodeType;
                            newNode.CompanyName = node.CompanyName;
                            componentList.Add(newNode);
                        }
                    }
                }      
            }

            // The detail lists are reset to empty collections after every repopulation, so no
            // detail from the previous selection stays on screen.
            this.UsageViewLicenseList = componentList;
            this.LicenseServerUsageDetailsList = new ObservableCollection<LicenseServerUsage>();
            LicenseUsageInfoDetailsList = new ObservableCollection<LicenseUsageInfo>();
        }

        /// <summary>
        /// Method to populate the usage view grid and fill corresponds data
        /// </summary>
        /// <param name="currentSelectedItem">currently selected item</param>
        /// <param name="machineName">Selected machine name</param>
        /// <param name="nodeType">Selected serial number node type</param>
        private void PopulateUsageViewSerialNodeData(TreeViewModel currentSelectedItem, string machineName, MachineOrLicenseType nodeType)
        {
            ObservableCollection<LicenseNode> componentList = new ObservableCollection<LicenseNode>();
            try
            {
                if (ManageDataModel.AssignedLicenses != null)
                {
                    machineName = GetMachineName(machineName);
                    string serialName = LicenseManagerUtility.FetchTheSerialNumberValue(currentSelectedItem.UsageTreeRootName);                    
                    selectedSerialNumberFromUsage = serialName;
                    string componentName = currentSelectedItem.ParentNode.UsageTreeRootName;
                    if (componentName.Contains("("))
                    {
                        componentName = LicenseManagerUtility.FetchTheComponentName(componentName);
                    }

                    // Rows are matched on serial number, licence type and component name only. The
                    // machine name is used for display and does not filter.
                    var serialComponents = new ObservableCollection<LicenseNode>(ManageDataModel.AssignedLicenses.Where(a => a.SerialNumber.Equals(serialName) && a.LicenseType.Equals(nodeType) && a.ComponentName.Equals(componentName)));
                    if (serialComponents != null && serialComponents.ToList().Count > 0)
                    {
                        foreach (LicenseNode node in serialComponents)
                        {
                            node.MachineName = machineName;
                            LicenseNode newNode = new LicenseNode(node);
                            newNode.IsExpired = node.IsExpired;
                            newNode.LicenseNodeType = node.LicenseNodeType;
                            newNode.CompanyName = node.CompanyName;
                            if (node.LicenseType.Equals(MachineOrLicenseType.License) || (node.LicenseType.Equals(MachineOrLicenseType.Server) && node.LicenseServerVersion.Contains("11.8")))
                            {
                                //Make Inuse property visible to any other indicator to avoid in modifying the datatemplate.
                                newNode.InUse = InUseDataFetch;
                            }

                            componentList.Add(newNode);
                        }
                    }
                }

                // Only the first matching row drives the fetch. Fetching runs only for
                // License-type rows, or Server-type rows whose LicenseServerVersion contains
                // "11.8".
                if (componentList != null && componentList.ToList().Count > 0 && (componentList[0].LicenseType.Equals(MachineOrLicenseType.License) || (componentList[0].LicenseType.Equals(MachineOrLicenseType.Server) && componentList[0].LicenseServerVersion.Contains("11.8"))))
                {
                    // Set before the fetch starts. It blocks later row clicks from starting their
                    // own fetch until the tree selection changes.
                    this.isSerialNumberSelected = true;
                    // The field is set directly, not through the property. This raises no
                    // PropertyChanged and skips PopulateComponentGridSelectionChanged, which would
                    // start a second fetch for the same row.
                    this.selectedUsageComponentRow = componentList[0];
                    this.RunUsageDataBGAsync(componentList[0]);
                }
            }
            catch (InvalidOperationException exp)
            {
                LicenseManagerLogger2.LogError(exp.Message + exp.StackTrace);
            }
            finally
            {
                // The list is published in finally, so the grid is refilled even after an
                // InvalidOperationException. The two detail lists are reset to empty collections,
                // not null.
                this.UsageViewLicenseList = componentList;
                this.LicenseServerUsageDetailsList = new ObservableCollection<LicenseServerUsage>();
                LicenseUsageInfoDetailsList = new ObservableCollection<LicenseUsageInfo>();
            }
        }

        /// <summary>
        /// Method to populate the usage view grid with the licenses of the selected component
        /// </summary>
        /// <param name="currentSelectedItem">currently selected item</param>
        /// <param name="machineName">Selected machine name</param>
        /// <param name="nodeType">Selected component node type</param>
        private void PopulateUsageViewComponentNodeData(TreeViewModel currentSelectedItem, string machineName, MachineOrLicenseType nodeType)
        {
            ObservableCollection<LicenseNode> componentList = new ObservableCollection<LicenseNode>();
            if (ManageDataModel.AssignedLicenses != null)
            {
                if (machineName.Contains("("))
                {
                    string[] machineSplitter = machineName.Split('(');
                    if (machineSplitter.Length > 2)
                    {
                        // Keeps the first and third parenthesised parts. "HOST (x) (svc)" becomes
                        // "HOST(svc)", the form looked up in MachinesList, and "HOST (x)" becomes
                        // "HOST".
                        machineName = machineSplitter[0].TrimEnd() + "(" + machineSplitter[2];
                    }
                    else
                    {
                        machineName = machineSplitter[0].TrimEnd();
                    }
                }

                string componentName = currentSelectedItem.UsageTreeRootName;
                if (componentName.Contains("("))
                {
                    componentName = LicenseManagerUtility.FetchTheComponentName(componentName);
                }

                var components = new ObservableCollection<LicenseNode>(ManageDataModel.AssignedLicenses.Where(a => a.ComponentName.Equals(componentName) && a.LicenseType.Equals(nodeType) && a.MachinesList.ToList().Contains(machineName)));
                if (components != null && components.ToList().Count > 0)
                {
                    foreach (LicenseNode node in components)
                    {
                        if (machineName.Contains("("))
                        {
                            // The display name drops everything from the first '('. In the example
                            // above, "HOST(svc)" shows as "HOST".
                            node.MachineName = machineName.Split('(')[0].TrimEnd();
                        }
                        else
                        {
                            node.MachineName = machineName;
                        }

                        LicenseNode newNode = new LicenseNode(node);
                        newNode.IsExpired = node.IsExpired;
                        newNode.LicenseNodeType = node.LicenseNodeType;
                        newNode.CompanyName = node.CompanyName;
                        componentList.Add(newNode);
                    }
                }
            }

            this.UsageViewLicenseList = componentList;
            this.LicenseServerUsageDetailsList = new ObservableCollection<LicenseServerUsage>();
            LicenseUsageInfoDetailsList = new ObservableCollection<LicenseUsageInfo>();
        }

        /// <summary>
        /// FetchSelectedLicense method to get Selected license
        /// </summary>
        /// <param name="currentSelectedItem">Selected item</param>
        /// <returns>LicenseNode</returns>
        private static LicenseNode FetchSelectedLicense(TreeViewModel currentSelectedItem)
        {
            LicenseNode license = new LicenseNode();
            string componentName = string.Empty;
            string serialName = string.Empty;
            string machineName = string.Empty;
            // A node with subnodes is treated as a component node, and its serial is read from the
            // first subnode. Otherwise the node is treated as a serial node, and the machine and
            // component are read from its ancestors.
            if (currentSelectedItem.UsageNode.SubNodes != null && currentSelectedItem.UsageNode.SubNodes.ToList().Count > 0)
            {
                machineName = currentSelectedItem.ParentNode.UsageNode.TreeViewItemName;
                componentName = currentSelectedItem.UsageNode.TreeViewItemName;
                serialName = currentSelectedItem.UsageNode.SubNodes[0].TreeViewItemName;
            }
            else
            {
                machineName = currentSelectedItem.ParentNode.ParentNode.UsageNode.TreeViewItemName;
                componentName = currentSelectedItem.ParentNode.UsageNode.TreeViewItemName;
                serialName = LicenseManagerUtility.FetchTheSerialNumberValue(currentSelectedItem.UsageNode.TreeViewItemName);
            }

            if (machineName.Contains("("))
            {
                string[] machineSplitter = machineName.Split(new char[] { '(' });
                machineName = machineSplitter[0].TrimEnd();
                if (machineSplitter.Length > 2)
                {
                    machineName = machineName + "(" + machineSplitter[2];
                }
            }

            ObservableCollection<LicenseNode> filteredComponents = FetchLicenseForMachine(machineName, currentSelectedItem.UsageNode.NodeType);
            if (filteredComponents != null && filteredComponents.Count > 0)
            {
                foreach (LicenseNode node in filteredComponents)
                {
                    // Matching is by substring. The tree strings only need to contain the node's
                    // serial number and component name, and the first hit wins.
                    if (serialName.Contains(node.SerialNumber) && componentName.Contains(node.ComponentName))
                    {
                        license = node;
                        break;
                    }
                }
            }

            // Returns an empty LicenseNode, never null, when nothing matches.
            return license;
        }

        /// <summary>
        /// This method remove the subnode string from the machine name.
        /// </summary>
        /// <param name="machineName">machineName parameter</param>
        /// <returns>modified machine name.</returns>
        private static string GetMachineName(string machineName)
        {
            if (machineName.Contains("("))
            {
                // Everything from the first '(' is dropped, so "HOST (x) (svc)" gives "HOST".
                machineName = machineName.Split('(')[0].TrimEnd();
            }

            return machineName;
        }

        /// <summary>
        /// This method to get MachineName with Service.
        /// </summary>
        /// <param name="machineName">machineName Param</param>
        /// <returns>machineName.</returns>
        private static string GetMachineNameWithService(string machineName)
        {
            if (!string.IsNullOrEmpty(machineName) && machineName.Contains("("))
            {
                // Same reduction as in the component lookup: "HOST (x) (svc)" gives "HOST(svc)",
                // and "HOST (x)" gives "HOST". Null or empty names pass through unchanged.
                string[] machineSplitter = machineName.Split(new char[] { '(' });
                machineName = machineSplitter[0].TrimEnd();
                if (machineSplitter.Length > 2)
                {
                    machineName = machineName + "(" + machineSplitter[2];
                }
            }

            return machineName; 
        }

        /// <summary>
        /// This function will be called to raise the event
        /// Since notification needs to update in MainWindow
        /// </summary>
        /// <param name="propertyName">Name of the selected property</param>
        private void OnPropertyChanged(string propertyName)
        {
           if (this.PropertyChanged != null)
           {
              this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
           }
        }  
 
        /// <summary>
        /// Populate realted serial node data in the grid.
        /// </summary>
        /// <param name="serialNumber">The serial Number param</param>
        /// <param name="machineName">The machine Name param</param>
        /// <param name="nodeType">The nodeType param</param>
        [ExcludeFromCodeCoverage]
        private void PopulateUsageViewRelatedSerialNodeData(string serialNumber, string machineName, MachineOrLicenseType nodeType)
        {
            // Cleared first and set again only if a fetch is actually started below.
            this.isSerialNumberSelected = false;
            ObservableCollection<LicenseNode> componentList = new ObservableCollection<LicenseNode>();
            try
            {
                if (ManageDataModel.AssignedLicenses != null)
                {
                    // Unlike the tree path, this also requires machineName to be in MachinesList.
                    // The name is matched exactly, and only the display name is stripped.
                    var serialComponents = new ObservableCollection<LicenseNode>(ManageDataModel.AssignedLicenses.Where(a => a.SerialNumber.Equals(serialNumber) && a.LicenseType.Equals(nodeType) && a.MachinesList.Contains(machineName)));
                    if (serialComponents != null && serialComponents.ToList().Count > 0)
                    {
                        foreach (LicenseNode node in serialComponents)
                        {
                            node.MachineName = GetMachineName(machineName);
                            LicenseNode newNode = new LicenseNode(node);
                            newNode.IsExpired = node.IsExpired;
                            newNode.LicenseNodeType = node.LicenseNodeType;
                            newNode.CompanyName = node.CompanyName;
                            if (node.LicenseType.Equals(MachineOrLicenseType.License) || (node.LicenseType.Equals(MachineOrLicenseType.Server) && node.LicenseServerVersion.Contains("11.8")))
                            {
                                //Make Inuse property visible to any other indicator to avoid in modifying the datatemplate.
                                newNode.InUse = InUseDataFetch;
                            }

                            componentList.Add(newNode);
                        }
                    }
                }

                //Calling the method that starts the usage server consumation.
                if (componentList != null && componentList.ToList().Count > 0 && (componentList[0].LicenseType.Equals(MachineOrLicenseType.License) || (componentList[0].LicenseType.Equals(MachineOrLicenseType.Server) && componentList[0].LicenseServerVersion.Contains("11.8"))))
                {
                    this.isSerialNumberSelected = true;
                    this.RunUsageDataBGAsync(componentList[0]);
                }
            }
            catch (InvalidOperationException exp)
            {
                LicenseManagerLogger2.LogError(exp.Message + exp.StackTrace);
            }
            finally
            {
                this.UsageViewLicenseList = componentList;
                this.LicenseServerUsageDetailsList = new ObservableCollection<LicenseServerUsage>();
                LicenseUsageInfoDetailsList = new ObservableCollection<LicenseUsageInfo>();
            }
        }

        /// <summary>
        /// Method to Refresh the Usage server data.
        /// </summary>
        private void RefreshUsageServerLicenseData()
        {
            // When a row is selected, refresh behaves like clicking it again. Otherwise the last
            // serial number is used, with License licences tried before Server ones.
            if (selectedUsageComponentRow != null)
            {
                this.PopulateComponentGridSelectionChanged();
            }
            else
            {
                if (!string.IsNullOrEmpty(this.selectedSerialNumberFromUsage))
                {
                    string serialNumber = string.Empty;
                    ObservableCollection<LicenseNode> licenseNodes;
                    serialNumber = LicenseManagerUtility.FetchTheSerialNumberValue(this.selectedSerialNumberFromUsage);
                    licenseNodes = new ObservableCollection<LicenseNode>(ManageDataModel.AssignedLicenses.Where(a => a.SerialNumber.Equals(serialNumber) && a.LicenseType.Equals(MachineOrLicenseType.License)));

                    if (licenseNodes != null && licenseNodes.ToList().Count > 0)
                    {
                        // For License licences, the machine comes from the first model node with
                        // that serial.
                        this.PopulateUsageViewRelatedSerialNodeData(serialNumber, licenseNodes[0].MachineName, MachineOrLicenseType.License);
                    }
                    else
                    {                        
                        licenseNodes = new ObservableCollection<LicenseNode>(ManageDataModel.AssignedLicenses.Where(a => a.SerialNumber.Equals(serialNumber) && a.LicenseType.Equals(MachineOrLicenseType.Server) && a.LicenseServerVersion.Contains("11.8")));
                        if (licenseNodes != null && licenseNodes.ToList().Count > 0)
                        {
                            // Server licences have no machine taken from the model here. The name
                            // saved from the serial-number selection is used, in the "HOST(svc)"
                            // form.
                            this.PopulateUsageViewRelatedSerialNodeData(serialNumber, this.selectedMachineFromUsage, MachineOrLicenseType.Server);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether the command to Refresh data is executable or not.
        /// </summary>
        /// <returns>Indicates whether the command to Refresh data is executable or not. </returns>
        private bool RefreshUsageServerLicenseDataCanExecute()
        {
            // Refresh is always allowed. The handler itself decides whether there is anything to
            // refetch.
            return true;
        }

        /// <summary>
        /// Method to Get the Component Item Visibility of the Column and Grid View Name
        /// </summary>
        /// <param name="propertyName">Visibility of the name</param>
        /// <returns> visibility of the Grid Column </returns>
        private bool GetComponentItemVisibility(string propertyName)
        {
            var isVisible = true;
            try
            {
                // The property name is turned into its DisplayName attribute, which must equal the
                // stored column Name in "Component Grid". With no UsageView entries the column
                // stays visible. If entries exist but this column is missing, the
                // NullReferenceException is caught and the column also stays visible.
                if (this.PrimaryColumnList.Where(a => a.ViewName.Equals("UsageView")).Count() > 0)
                {
                    isVisible = this.PrimaryColumnList.Where(a => a.Name.Equals(this.GetAttributeValue(typeof(IComponentUsageViewColumns), propertyName, typeof(DisplayNameAttribute), "DisplayName").ToString()) && a.GridName.Equals("Component Grid") && a.ViewName.Equals("UsageView")).FirstOrDefault().Visibility;
                }
                else if (persistedColumnList.Where(a => a.ViewName.Equals("UsageView")).Count() > 0)
                {
                    isVisible = this.persistedColumnList.Where(a => a.Name.Equals(this.GetAttributeValue(typeof(IComponentUsageViewColumns), propertyName, typeof(DisplayNameAttribute), "DisplayName").ToString()) && a.GridName.Equals("Component Grid") && a.ViewName.Equals("UsageView")).FirstOrDefault().Visibility;
                }
            }
            catch (NullReferenceException exp)
            {
                LicenseManagerLogger2.LogInfo(exp.Message);
            }

            return isVisible;
        }

        /// <summary>
        /// Method to get Server Component Item Visibility.
        /// </summary>
        /// <param name="propertyName">Visibility</param>
        /// <returns>Server Component Item Visibility</returns>
        private bool GetServerComponentItemVisibility(string propertyName)
        {
            var isVisible = true;
            try
            {
                // Same lookup against IServerLicenseUsageViewColumns and the "License Component
                // Grid". A column missing from the chosen list stays visible.
                if (this.PrimaryColumnList.Where(a => a.ViewName.Equals("UsageView")).Count() > 0)
                {
                    isVisible = this.PrimaryColumnList.Where(a => a.Name.Equals(this.GetAttributeValue(typeof(IServerLicenseUsageViewColumns), propertyName, typeof(DisplayNameAttribute), "DisplayName").ToString()) && a.GridName.Equals("License Component Grid") && a.ViewName.Equals("UsageView")).FirstOrDefault().Visibility;
                }
                else if (persistedColumnList.Where(a => a.ViewName.Equals("UsageView")).Count() > 0)
                {
                    isVisible = this.persistedColumnList.Where(a => a.Name.Equals(this.GetAttributeValue(typeof(IServerLicenseUsageViewColumns), propertyName, typeof(DisplayNameAttribute), "DisplayName").ToString()) && a.GridName.Equals("License Component Grid") && a.ViewName.Equals("UsageView")).FirstOrDefault().Visibility;
                }
            }
            catch (NullReferenceException exp)
            {
                LicenseManagerLogger2.LogInfo(exp.Message);
            }

            return isVisible;
        }

        #endregion
    }
}
