namespace LicenseManagerViewModel
{
    #region Using directives.
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows.Input;
    using LicenseManagerEntity;
    #endregion

    /// <summary>
    /// The constructor, commands, events and properties of the purchase view model.
    /// </summary>
    public partial class LicenseViewModel
    {
        #region Fields

        private static LicenseNode selectedLicense;
        private static MachineOrLicenseType selectedNodeType;
        private bool dateVisibility = true;
        private bool machineNameVisibility = true;
        private bool lockedVisibility = true;
        private bool serialNumberVisibility = true;
        private bool componentVisibility = true;
        private bool partVisibility = true;
        private bool expiryDateVisibility = true;
        private bool companyNameVisibility = true;
        private bool typeVisibility = true;
        private bool commentVisibility = true;
        private bool isWaiting;
        private bool installEnabled;
        private bool uninstallEnabled;
        private bool deleteLicensesEnabled;
        private bool allowInstallCommand;
        private bool folderDialogEnabled = true;
        private string importFileHeader;
        private string filterItem;
        private string purchaseViewFeatureDescription;
        private ObservableCollection<LicenseNode> purchaseViewLicenseList;
        private Machine selectedMachineToInstall;
        private LicenseNode selectedLicenseToInstall;
        private string installationResultInSingleNode = string.Empty;
        private bool isContainsExpired;
        private Collection<LicenseNode> listOfLicense;
        private ObservableCollection<GridColumn> persistedColumnList = new ObservableCollection<GridColumn>();
        private string selectedGroupName = string.Empty;
        private object selectedComponentRow;
        private string persistSelectedNodeValue;
        private string persistSelectedNodeLevel;
        private ICommand appendLicenseCommand;
        private ICommand overWriteLicenseCommand;
        private ICommand uninstallSingleLicenseCommand;
        private ICommand deleteComponentCommand;
        private ICommand addLicenseGroupCommand;
        private ICommand deleteLicenseGroupCommand;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseViewModel"/> class, which follows
        /// the selections of the purchase trees.
        /// </summary>
        public LicenseViewModel()
        {
            TreeViewModel.PurchaseTreeSelectionChangedHandler += this.TreeViewModel_PurchaseTreeSelectionChangedHandler;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { this.propertyChanged += value; }
            remove { this.propertyChanged -= value; }
        }

        /// <summary>Backs PropertyChanged.</summary>
        private event PropertyChangedEventHandler propertyChanged;

        /// <summary>Shows the result of an operation (the sender is the message; empty means success).</summary>
        public event EventHandler OperationResultEventHandler;

        /// <summary>Reports duplicate features on append (the sender is the LicenseInstallType).</summary>
        public event EventHandler DuplicateFeaturesEventHandler;

        /// <summary>Asks for a confirmation (the sender is the question); the view sets Result.</summary>
        public event EventHandler ConfirmDialogEventHandler;

        /// <summary>Shows a message of the single-node import (the sender is the message).</summary>
        public event EventHandler ShowMessageForImportOnSingleNodeEventHandler;

        /// <summary>Opens the append/overwrite dialog (the sender is true when append is offered).</summary>
        public event EventHandler AppendOrOverwriteDialogEventHandler;

        /// <summary>Asks for a reread of the server's license file (the sender is the machine).</summary>
        public event EventHandler RereadEventHandler;

        /// <summary>Opens the server license options after an install.</summary>
        public event EventHandler ServerLicenseOptionsEventHandler;

        /// <summary>Reports one imported license.</summary>
        public event EventHandler<LicenseModelViewEventArgs> LicenseImported;

        /// <summary>Starts the import progress.</summary>
        public event EventHandler<LicenseModelViewEventArgs> ImportProgressStart;

        /// <summary>Updates the import progress.</summary>
        public event EventHandler<LicenseModelViewEventArgs> ImportUpdateProgressValue;

        /// <summary>Closes the import progress.</summary>
        public event EventHandler ImportProgressComplete;

        /// <summary>Asks for a refresh of the trees and grids after an operation.</summary>
        public event EventHandler TreeRefreshEventHandler;

        /// <summary>Forwards the import count result of the model.</summary>
        public event EventHandler ImportCountResultEventHandler;

        /// <summary>Commits or clears a pending edit of the license-server configuration grid.</summary>
        public event EventHandler LicenseServerConfigGridCellValueChangedEventHandler;

        #endregion

        #region Static Properties

        /// <summary>Gets or sets the license selected on the purchase tab.</summary>
        public static LicenseNode SelectedLicense
        {
            get { return selectedLicense; }
            set { selectedLicense = value; }
        }

        /// <summary>Gets or sets the unassigned license selected on the System tab.</summary>
        public static LicenseNode SelectedNonAssignedLicense { get; set; }

        /// <summary>Gets or sets the header of the current main tab ("SYSTEM" for the System tab).</summary>
        public static string SelectedTabItem { get; set; } = string.Empty;

        /// <summary>Gets or sets the node type of the current tree selection.</summary>
        public static MachineOrLicenseType SelectedNodeType
        {
            get { return selectedNodeType; }
            set { selectedNodeType = value; }
        }

        /// <summary>Gets or sets a value indicating whether the selected usage node is a remote machine.</summary>
        public static bool RemoteMachineType { get; set; }

        /// <summary>Gets or sets the machine of the license selected on the purchase tab.</summary>
        public static Machine ManageMachineFromPurchase { get; set; }

        /// <summary>Gets or sets a value indicating whether the append/overwrite dialog is open.</summary>
        public static bool InstallType
        {
            get { return installStatus; }
            set { installStatus = value; }
        }

        /// <summary>Gets or sets a value indicating whether a single-node install runs.</summary>
        public static bool IsInstallStartedForSingleNode { get; set; }

        /// <summary>Gets or sets a value indicating whether the install was started from the wizard.</summary>
        public static bool WizardInstall
        {
            get { return wizardInstall; }
            set { wizardInstall = value; }
        }

        /// <summary>Gets or sets the license configuration type taken before the purchase tree is built.</summary>
        public static string LicenseConfigurationType { get; set; }

        #endregion

        #region Properties

        /// <summary>Gets or sets a value indicating whether an operation runs.</summary>
        public bool IsWaiting
        {
            get { return this.isWaiting; }
            set { this.isWaiting = value; this.OnPropertyChanged("IsWaiting"); }
        }

        /// <summary>Gets or sets the answer to the last confirmation (ConfirmDialogEventHandler).</summary>
        public bool Result { get; set; }

        /// <summary>Gets or sets the name of the group to add.</summary>
        public string LicenseGroupName { get; set; }

        /// <summary>Gets the group selected in the purchase tree.</summary>
        public string SelectedGroupName
        {
            get { return this.selectedGroupName; }
        }

        /// <summary>Gets or sets how the groups are shown, and whether they may be edited.</summary>
        public LicenseGroupVisibleType SelectedGroupVisibleType { get; set; }

        /// <summary>Gets or sets the feature text of the selected licenses.</summary>
        public string PurchaseViewFeatureDescription
        {
            get { return this.purchaseViewFeatureDescription; }
            set { this.purchaseViewFeatureDescription = value; this.OnPropertyChanged("PurchaseViewFeatureDescription"); }
        }

        /// <summary>Gets or sets the licenses of the purchase grid.</summary>
        public ObservableCollection<LicenseNode> PurchaseViewLicenseList
        {
            get { return this.purchaseViewLicenseList; }
            set { this.purchaseViewLicenseList = value; this.OnPropertyChanged("PurchaseViewLicenseList"); }
        }

        /// <summary>Gets or sets the licenses the delete command acts on.</summary>
        public ObservableCollection<LicenseNode> SelectedLicenseNodeList { get; set; }

        /// <summary>Gets or sets the selected row of the component grid; its feature text is shown.</summary>
        public object SelectedComponentRow
        {
            get
            {
                return this.selectedComponentRow;
            }

            set
            {
                this.selectedComponentRow = value;
                this.PopulateComponentGridSelectionChanged();
            }
        }

        /// <summary>Gets or sets a value indicating whether install is enabled.</summary>
        public bool InstallEnabled
        {
            get { return this.installEnabled; }
            set { this.installEnabled = value; this.OnPropertyChanged("InstallEnabled"); }
        }

        /// <summary>Gets or sets a value indicating whether uninstall is enabled.</summary>
        public bool UninstallEnabled
        {
            get { return this.uninstallEnabled; }
            set { this.uninstallEnabled = value; this.OnPropertyChanged("UninstallEnabled"); }
        }

        /// <summary>Gets or sets a value indicating whether delete is enabled.</summary>
        public bool DeleteLicensesEnabled
        {
            get { return this.deleteLicensesEnabled; }
            set { this.deleteLicensesEnabled = value; this.OnPropertyChanged("DeleteLicensesEnabled"); }
        }

        /// <summary>Gets or sets a value indicating whether install is allowed for the selected serial.</summary>
        public bool AllowInstallCommand
        {
            get { return this.allowInstallCommand; }
            set { this.allowInstallCommand = value; this.OnPropertyChanged("AllowInstallCommand"); }
        }

        /// <summary>Gets or sets a value indicating whether the import dialog may pick a folder.</summary>
        public bool FolderDialogEnabled
        {
            get { return this.folderDialogEnabled; }
            set { this.folderDialogEnabled = value; this.OnPropertyChanged("FolderDialogEnabled"); }
        }

        /// <summary>Gets or sets the header of the import dialog.</summary>
        public string ImportFileHeader
        {
            get { return this.importFileHeader; }
            set { this.importFileHeader = value; this.OnPropertyChanged("ImportFileHeader"); }
        }

        /// <summary>Gets or sets the filter of the import file dialog.</summary>
        public string FilterItem
        {
            get { return this.filterItem; }
            set { this.filterItem = value; this.OnPropertyChanged("FilterItem"); }
        }

        #endregion

        #region Column Visibility

        /// <summary>Gets or sets a value indicating whether the machine name column is shown.</summary>
        public bool MachineNameVisibility
        {
            get { return this.machineNameVisibility; }
            set { this.machineNameVisibility = value; this.OnPropertyChanged("MachineNameVisibility"); }
        }

        /// <summary>Gets or sets a value indicating whether the locked-to column is shown.</summary>
        public bool LockedVisibility
        {
            get { return this.lockedVisibility; }
            set { this.lockedVisibility = value; this.OnPropertyChanged("LockedVisibility"); }
        }

        /// <summary>Gets or sets a value indicating whether the serial number column is shown.</summary>
        public bool SerialNumberVisibility
        {
            get { return this.serialNumberVisibility; }
            set { this.serialNumberVisibility = value; this.OnPropertyChanged("SerialNumberVisibility"); }
        }

        /// <summary>Gets or sets a value indicating whether the component column is shown.</summary>
        public bool ComponentVisibility
        {
            get { return this.componentVisibility; }
            set { this.componentVisibility = value; this.OnPropertyChanged("ComponentVisibility"); }
        }

        /// <summary>Gets or sets a value indicating whether the part number column is shown.</summary>
        public bool PartVisibility
        {
            get { return this.partVisibility; }
            set { this.partVisibility = value; this.OnPropertyChanged("PartVisibility"); }
        }

        /// <summary>Gets or sets a value indicating whether the expiry date column is shown.</summary>
        public bool ExpiryDateVisibility
        {
            get { return this.expiryDateVisibility; }
            set { this.expiryDateVisibility = value; this.OnPropertyChanged("ExpiryDateVisibility"); }
        }

        /// <summary>Gets or sets a value indicating whether the company name column is shown.</summary>
        public bool CompanyNameVisibility
        {
            get { return this.companyNameVisibility; }
            set { this.companyNameVisibility = value; this.OnPropertyChanged("CompanyNameVisibility"); }
        }

        /// <summary>Gets or sets a value indicating whether the type column is shown.</summary>
        public bool TypeVisibility
        {
            get { return this.typeVisibility; }
            set { this.typeVisibility = value; this.OnPropertyChanged("TypeVisibility"); }
        }

        /// <summary>Gets or sets a value indicating whether the comment column is shown.</summary>
        public bool CommentVisibility
        {
            get { return this.commentVisibility; }
            set { this.commentVisibility = value; this.OnPropertyChanged("CommentVisibility"); }
        }

        #endregion

        #region Commands

        /// <summary>Gets the command that appends the selected license to the machine's license file.</summary>
        public ICommand AppendLicenseCommand
        {
            get { return this.appendLicenseCommand ?? (this.appendLicenseCommand = new DelegateCommand(this.AppendLicenseContent)); }
        }

        /// <summary>Gets the command that overwrites the machine's licenses with the selected license.</summary>
        public ICommand OverWriteLicenseCommand
        {
            get { return this.overWriteLicenseCommand ?? (this.overWriteLicenseCommand = new DelegateCommand(this.OverWriteLicenseContent)); }
        }

        /// <summary>Gets the command that uninstalls the selected license from its machine.</summary>
        public ICommand UninstallSingleLicenseCommand
        {
            get { return this.uninstallSingleLicenseCommand ?? (this.uninstallSingleLicenseCommand = new DelegateCommand(this.UninstallSingleLicenseFromMachine)); }
        }

        /// <summary>Gets the command that deletes the selected licenses from the inventory.</summary>
        public ICommand DeleteComponentCommand
        {
            get { return this.deleteComponentCommand ?? (this.deleteComponentCommand = new DelegateCommand(this.DeleteComponentExecute, this.CanDeleteComponentCanExecute)); }
        }

        /// <summary>Gets the command that adds a group under the selected group.</summary>
        public ICommand AddLicenseGroupCommand
        {
            get { return this.addLicenseGroupCommand ?? (this.addLicenseGroupCommand = new DelegateCommand(this.AddLicenseGroup)); }
        }

        /// <summary>Gets the command that deletes the selected group.</summary>
        public ICommand DeleteLicenseGroupCommand
        {
            get { return this.deleteLicenseGroupCommand ?? (this.deleteLicenseGroupCommand = new DelegateCommand(this.DeleteLicenseGroup)); }
        }

        #endregion
    }
}
