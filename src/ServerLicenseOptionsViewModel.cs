namespace LicenseManagerViewModel
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Input;
    using LicenseManagerEntity;
    using LicenseManagerModel;

    #endregion

    /// <summary>
    /// ServerLicenseOptionsViewModel class
    /// </summary>
    public class ServerLicenseOptionsViewModel : INotifyPropertyChanged
    {
        #region Private Variables

        /// <summary>
        /// Flag indicating whether a server license options grid cell value has changed
        /// </summary>
        private static bool serverLicenseOptionsGridCellValueChanged = false;

        /// <summary>
        /// ServerLicenseOptionsDetails private variable
        /// </summary>
        private IEnumerable<LicenseServerConfigurationNode> serverLicenseOptionsDetails;

        /// <summary>
        /// SimsciLicenseProductNodeDetails private variable
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Simsci", Justification = "Simsci is Product name.")]
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Simsci is Product name.")]
        private IEnumerable<SimsciLicenseProductNode> simsciLicenseProductNodeDetails;

        /// <summary>
        /// SaveServerLicenseOptions private variable
        /// </summary>
        private DelegateCommand saveServerLicenseOptionsCommand;

        /// <summary>
        /// ResetServerLicenseOptionsCommand private variable
        /// </summary>
        private DelegateCommand resetServerLicenseOptionsCommand;

        /// <summary>
        /// Variable to store selected license
        /// </summary>
        private LicenseNode selectedLicenseToInstall;

        /// <summary>
        /// selectedMachineToInstall private variable
        /// </summary>
        private Machine selectedMachineToInstall;

        #endregion

        #region Public Events

        /// <summary>
        /// PropertyChanged property to get update for the Properties
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reset the server license options
        /// </summary>
        public event EventHandler ServerLicenseOptionsReset;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether is server license grid cell value has changed
        /// </summary>
        public static bool ServerLicenseOptionsGridCellValueChanged
        {
            // This flag is static, so one value is shared by every instance of this view model.
            get
            {
                return serverLicenseOptionsGridCellValueChanged;
            }

            set
            {
                serverLicenseOptionsGridCellValueChanged = value;
            }
        }

        /// <summary>
        /// Gets or sets the SelectedMachineToInstall property.       
        /// </summary>
        public Machine SelectedMachineToInstall
        {
            get
            {
                return selectedMachineToInstall;
            }

            set
            {
                selectedMachineToInstall = value;
            }
        }

        /// <summary>
        /// Gets or sets the SelectedLicenseToInstall property.       
        /// </summary>
        public LicenseNode SelectedLicenseToInstall
        {
            get
            {
                return selectedLicenseToInstall;
            }

            set
            {
                selectedLicenseToInstall = value;
            }
        }

        /// <summary>
        ///  Gets or sets the list of simsci license product node details in server license options file
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Simsci is Product name.")]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Simsci", Justification = "Simsci is Product name.")]
        public IEnumerable<SimsciLicenseProductNode> SimsciLicenseProductNodeDetails
        {
            get
            {
                return this.simsciLicenseProductNodeDetails;
            }

            set
            {
                // This compares references only. Reassigning the same collection instance raises
                // no notification, so in-place edits are not pushed to bindings.
                if (this.simsciLicenseProductNodeDetails != value)
                {
                    this.simsciLicenseProductNodeDetails = value;
                    this.OnPropertyChanged("SimsciLicenseProductNodeDetails");
                }
            }
        }

        /// <summary>
        /// Gets or sets the ServerLicenseOptionsDetails property
        /// </summary>
        public IEnumerable<LicenseServerConfigurationNode> ServerLicenseOptionsDetails
        {
            get
            {
                return this.serverLicenseOptionsDetails;
            }

            set
            {
                // This compares references only, so the same instance assigned again does not
                // notify.
                if (this.serverLicenseOptionsDetails != value)
                {
                    this.serverLicenseOptionsDetails = value;
                    this.OnPropertyChanged("ServerLicenseOptionsDetails");
                }
            }
        }

        /// <summary>
        /// Gets the SaveServerLicenseOptionsCommand property.       
        /// </summary>
        public ICommand SaveServerLicenseOptionsCommand
        {
            get
            {
                // The command is created on first access, and the same instance is returned
                // afterwards.
                if (this.saveServerLicenseOptionsCommand == null)
                {
                    this.saveServerLicenseOptionsCommand = new DelegateCommand(this.SaveServerLicenseOptions);
                }

                return this.saveServerLicenseOptionsCommand;
            }
        }

        /// <summary>
        /// Gets the ResetServerLicenseOptionsCommand property.       
        /// </summary>
        public ICommand ResetServerLicenseOptionsCommand
        {
            get
            {
                if (this.resetServerLicenseOptionsCommand == null)
                {
                    this.resetServerLicenseOptionsCommand = new DelegateCommand(this.ResetServerLicenseOptions);
                }

                return this.resetServerLicenseOptionsCommand;
            }
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Fetch Machine by machineName
        /// </summary>
        /// <param name="machineName">machine Name</param>
        /// <param name="nodeType">node Type</param>
        /// <param name="licenseServerVersion">license Server Version</param>
        /// <returns>The machine found for the given name</returns>
        public static Machine FetchMachineObject(string machineName, MachineOrLicenseType nodeType, string licenseServerVersion)
        {
            Machine nodeTypeMachine = new Machine();
            // A null or empty name returns a new, empty Machine rather than null.
            if (string.IsNullOrEmpty(machineName))
            {
                return nodeTypeMachine;
            }

            using (MachineDataModel machineData = new MachineDataModel())
            {
                // Only Simsci lookups use the license server version. Other node types ignore it.
                if (nodeType == MachineOrLicenseType.Simsci)
                {
                    nodeTypeMachine = machineData.FetchSimsciMachineByMachineName(machineName, nodeType, licenseServerVersion);
                }
                else
                {
                    nodeTypeMachine = machineData.FetchMachineByMachineName(machineName, nodeType);
                }
            }

            return nodeTypeMachine;
        }

        /// <summary>
        /// Create server license options
        /// </summary>
        public void CreateServerLicenseOptions()
        {
            // Selections are re-read from the static view models on every call, so earlier values
            // are replaced before the null check.
            this.FetchTheSelectedValuesForInstall();

            // If either selection is missing, both detail lists keep their previous contents.
            if (this.selectedMachineToInstall == null || this.selectedLicenseToInstall == null)
            {
                return;
            }

            using (ServerLicenseOptionsModel serverLicenseOptionsModel = new ServerLicenseOptionsModel())
            {
                // Only Feature and Simsci licenses fill a list. Any other type leaves both lists
                // unchanged.
                if (this.selectedLicenseToInstall.LicenseType.Equals(MachineOrLicenseType.Feature))
                {
                    this.ServerLicenseOptionsDetails = serverLicenseOptionsModel.CreateServerLicenseOptions(this.selectedMachineToInstall.MachineName, this.selectedLicenseToInstall);
                }
                else if (this.selectedLicenseToInstall.LicenseType.Equals(MachineOrLicenseType.Simsci))
                {
                    this.SimsciLicenseProductNodeDetails = serverLicenseOptionsModel.CreateServerLicenseProductNodeDetails(this.selectedMachineToInstall.MachineName, this.selectedMachineToInstall.ServiceName, this.selectedLicenseToInstall);
                }
            }
        }

        /// <summary>
        /// Check for Entry
        /// </summary>
        /// <param name="entry">Entry to be check if duplicate or not</param>
        /// <returns>True if Entry is Duplicate otherwise False</returns>
        public bool IsDuplicateEntriesExists(string entry)
        {
            if (string.IsNullOrEmpty(entry))
            {
                return false;
            }

            int matchCount = 0;
            // ServerLicenseOptionsDetails must already be filled, normally by
            // CreateServerLicenseOptions for a feature license. A null list throws here.
            foreach (LicenseServerConfigurationNode serverLicenseEntry in this.ServerLicenseOptionsDetails)
            {
                // Names are compared case-insensitively by upper-casing both sides with the
                // invariant culture. Rows with a null or empty option name never count.
                if (!string.IsNullOrEmpty(serverLicenseEntry.LicenseOptionName) && entry.ToUpper(CultureInfo.InvariantCulture).Equals(serverLicenseEntry.LicenseOptionName.ToUpper(CultureInfo.InvariantCulture)))
                {
                    matchCount++;
                }
            }

            // The entry being checked is itself one of the rows, so a single match is just that
            // row and a duplicate needs two or more. For example, rows "Alpha" and "ALPHA" with
            // entry "alpha" count 2 and return true.
            if (matchCount > 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check for Entry
        /// </summary>
        /// <param name="entry">Entry to be check if duplicate or not</param>
        /// <param name="productCode">Product Code</param>
        /// <param name="memberType">String value for Product Code</param>
        /// <returns>True if Entry is Duplicate otherwise False</returns>
        public bool IsDuplicateEntriesExists(string entry, string productCode, string memberType)
        {
            // A missing name, product code or member type is never reported as a duplicate.
            if (string.IsNullOrEmpty(entry) || string.IsNullOrEmpty(productCode) || string.IsNullOrEmpty(memberType))
            {
                return false;
            }

            int matchCount = 0;
            foreach (SimsciLicenseProductNode serverLicenseEntry in this.SimsciLicenseProductNodeDetails)
            {
                // Only the entity name is case-insensitive. Product code and member type must
                // match exactly, including case, for a row to count.
                if (!string.IsNullOrEmpty(serverLicenseEntry.EntityName) && entry.ToUpper(CultureInfo.InvariantCulture).Equals(serverLicenseEntry.EntityName.ToUpper(CultureInfo.InvariantCulture)) && productCode.Equals(serverLicenseEntry.ProductCode) && memberType.Equals(serverLicenseEntry.MemberType))
                {
                    matchCount++;
                }
            }

            // As in the other overload, a count of one is the row itself, so two or more matches
            // mean a duplicate.
            if (matchCount > 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Save Configuration as on cancel
        /// </summary>
        public void SaveConfigurationOnCancel()
        {
            // The options file is written back only for feature licenses. The change flag is
            // cleared for every license type, and also when no license is selected.
            if (this.selectedLicenseToInstall != null && this.selectedLicenseToInstall.LicenseType.Equals(MachineOrLicenseType.Feature))
            {
                LicenseServerModel licenseServerDataModel = new LicenseServerModel();
                licenseServerDataModel.UpdateOptionsFileInServerLocation(this.selectedMachineToInstall);
            }

            ServerLicenseOptionsGridCellValueChanged = false;
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Fetch The Selected Values For Install
        /// </summary>
        private void FetchTheSelectedValuesForInstall()
        {
            // On the tab whose text is "SYSTEM" in any case, the unassigned license and the
            // machine list selection are used. Any other tab uses the assign-to-node machine and
            // the selected license.
            if (LicenseViewModel.SelectedTabItem.ToUpper(CultureInfo.InvariantCulture).Equals("SYSTEM"))
            {
                this.selectedLicenseToInstall = LicenseViewModel.SelectedNonAssignedLicense;
                this.selectedMachineToInstall = MachineViewModel.SelectedMachine;
            }
            else
            {
                this.selectedMachineToInstall = MachineViewModel.SelectedAssignToNodeMachine;
                this.selectedLicenseToInstall = LicenseViewModel.SelectedLicense;
            }
        }

        /// <summary>
        /// Save the Server License Options
        /// </summary>
        private void SaveServerLicenseOptions()
        {
            LicenseServerModel licenseServerModel = new LicenseServerModel();
            // This relies on CreateServerLicenseOptions having set both selections. A null license
            // throws here.
            if (this.selectedLicenseToInstall.LicenseType.Equals(MachineOrLicenseType.Feature))
            {
                licenseServerModel.UpdateLicenseServerConfig(this.selectedMachineToInstall, this.ServerLicenseOptionsDetails);
            }
            else if (this.selectedLicenseToInstall.LicenseType.Equals(MachineOrLicenseType.Simsci))
            {
                licenseServerModel.UpdateLicenseServerConfig(this.selectedMachineToInstall, this.SimsciLicenseProductNodeDetails);
            }

            // The change flag is cleared only after the update call returns, so an exception
            // leaves it set.
            ServerLicenseOptionsGridCellValueChanged = false;
        }

        /// <summary>
        /// Reset server license options
        /// </summary>
        private void ResetServerLicenseOptions()
        {
            using (ServerLicenseOptionsModel resetServerLicenseOptionsModel = new ServerLicenseOptionsModel())
            {
                // Feature and Simsci options are rebuilt from the model. For other types the list
                // stays as it is, but the flag is still cleared and the event still raised.
                if (this.selectedLicenseToInstall.LicenseType.Equals(MachineOrLicenseType.Feature))
                {
                    this.ServerLicenseOptionsDetails = resetServerLicenseOptionsModel.CreateServerLicenseOptions(this.selectedMachineToInstall.MachineName, this.selectedLicenseToInstall);
                }
                else if (this.selectedLicenseToInstall.LicenseType.Equals(MachineOrLicenseType.Simsci))
                {
                    this.SimsciLicenseProductNodeDetails = resetServerLicenseOptionsModel.CreateServerLicenseProductNodeDetails(this.selectedMachineToInstall.MachineName, this.selectedMachineToInstall.ServiceName, this.selectedLicenseToInstall);
                }
            }

            // This writes the static backing field directly, with the same effect as the property.
            serverLicenseOptionsGridCellValueChanged = false;
            if (this.ServerLicenseOptionsReset != null)
            {
                // The event is raised with a null sender and null arguments, so handlers cannot
                // rely on either.
                this.ServerLicenseOptionsReset(null, null);
            }
        }

        /// <summary>
        /// Event to raise propertychanged events
        /// </summary>
        /// <param name="propertyName">Property name</param>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
