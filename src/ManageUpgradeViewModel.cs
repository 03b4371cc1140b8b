/*
 * Lets the user choose which license, among those sharing the managed license's type and serial
 * prefix, should manage it, and then applies that choice. FetchUpgradeLicenseLists reads the
 * managed license from the machine view or the license view, depending on the selected tab. It
 * builds UpgradeLicenseCollection and picks a default selection, so the view can bind to the
 * collection, SelectedComponentForUpgrade and its features. ManageUpgradeLicense, reached through
 * ManageUpgradeCommand, applies the choice through UpgradeLicenseModel and raises
 * TreeRefreshEventHandler, and sometimes RereadEventHandler, so listeners can reload.
 * FetchUpgradeLicenseLists has to run before the command, because ManageUpgradeLicense reads the
 * selection without a null check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using LicenseManagerEntity;
using LicenseManagerModel;
using System.Globalization;
using ElleLix.Diagnostics;

namespace LicenseManagerViewModel
{
    public class ManageUpgradeViewModel : INotifyPropertyChanged
    {
        #region Private declaration

        private const string ComponentIdentityName = "LicenseManagerViewModel";
        /// <summary>
        /// Candidate licenses, highest UpgradeIndex first; only FetchUpgradeLicenseLists fills this
        /// field, and it does so without raising change notification.
        /// </summary>
        private IEnumerable<LicenseNode> upgradeLicenseCollection;
        private IEnumerable<Feature> upgradeLicenseFeatureCollection;
        /// <summary>
        /// License chosen to manage the current one; FetchUpgradeLicenseLists clears it and then
        /// picks a default.
        /// </summary>
        private LicenseNode selectedComponentForUpgrade;
        private bool canOkButtonEnable;
        private DelegateCommand manageUpgradeCommand;
        private bool isWaiting = false;

        #endregion

        #region INotifyPropertyChanged Event

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised after a successful manage operation, with the empty result string as sender and
        /// null event args.
        /// </summary>
        public event EventHandler TreeRefreshEventHandler;
        /// <summary>
        /// Raised with the Machine as sender when an assigned server license was managed, so a
        /// subscriber can reread that machine.
        /// </summary>
        public event EventHandler RereadEventHandler;

        #endregion

        #region Constructor

        public ManageUpgradeViewModel()
        {
            // Sets the logger identity name once, before any LogInfo call this class makes.
            LicenseManagerLogger2.LogSetIdentityName(ComponentIdentityName);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Drives the OK button: DisableButtonBasedOnLicenseExpireValue sets it to false for an
        /// expired selection and true otherwise. It notifies on every set, even when the value is
        /// unchanged.
        /// </summary>
        public bool CanOkButtonEnable
        {
            get
            {
                return this.canOkButtonEnable;
            }

            set
            {
                this.canOkButtonEnable = value;
                this.OnPropertyChanged("CanOkButtonEnable");
            }
        }

        /// <summary>
        /// Set to true before UpgradeLicenseModel is called and back to false on the success path,
        /// before the events are raised.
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

        public IEnumerable<Feature> UpgradeLicenseFeatureCollection
        {
            get
            {
                return this.upgradeLicenseFeatureCollection;
            }

            set
            {
                this.upgradeLicenseFeatureCollection = value;
                this.OnPropertyChanged("UpgradeLicenseFeatureCollection");
            }
        }

        public IEnumerable<LicenseNode> UpgradeLicenseCollection
        {
            get
            {
                return this.upgradeLicenseCollection;
            }

            set
            {
                this.upgradeLicenseCollection = value;
                this.OnPropertyChanged("UpgradeLicenseCollection");
            }
        }

        public LicenseNode SelectedComponentForUpgrade
        {
            get
            {
                return this.selectedComponentForUpgrade;
            }

            set
            {
                // A null value keeps the previous selection instead of clearing it. A non-null one
                // is marked active, but an earlier selection keeps its own IsActive flag.
                if (value != null)
                {
                        selectedComponentForUpgrade = value;
                        selectedComponentForUpgrade.IsActive = true;
                }

                if (selectedComponentForUpgrade != null)
                {
                    // Goes through the property setter so the bound feature list is notified,
                    // unlike the direct field assignment in FetchUpgradeLicenseLists.
                    this.UpgradeLicenseFeatureCollection = selectedComponentForUpgrade.FeaturesList;

                    // if license is expired then disable button.
                    this.DisableButtonBasedOnLicenseExpireValue();
                }
                     
                // Notify of the property change.
                this.OnPropertyChanged("SelectedComponentForUpgrade");
            }
        }

        /// <summary>
        /// Gets ManageUpgradeCommand
        /// </summary>
        /// <returns>returns ManageUpgradeCommand</returns>
        public ICommand ManageUpgradeCommand
        {
            get
            {
                if (this.manageUpgradeCommand == null)
                {
                    // Created on first read and reused, so every binding shares one command
                    // instance.
                    this.manageUpgradeCommand = new DelegateCommand(this.ManageUpgradeLicense);
                }

                return this.manageUpgradeCommand;
            }
        }

        #endregion

        /// <summary>
        /// Fecthes upgrade license lists
        /// </summary>
        public void FetchUpgradeLicenseLists()
        {
            LicenseNode licenseObject = null;
            // The tab name is upper-cased with the invariant culture, so "System" and "system"
            // both select the license managed from the machine view.
            if (LicenseViewModel.SelectedTabItem.ToUpper(CultureInfo.InvariantCulture).Equals("SYSTEM"))
            {
                licenseObject = MachineViewModel.ManageLicenseFromSystem;
            }
            else
            {
                licenseObject = LicenseViewModel.SelectedLicense;
            }

            if (licenseObject != null)
            {
                // Clearing the field directly raises no PropertyChanged; the default chosen
                // further down replaces it.
                selectedComponentForUpgrade = null;
                List<LicenseNode> allLicenses = new List<LicenseNode>();
                // The data model is disposed as soon as the nodes are read; everything afterwards
                // works on the in-memory list.
                using (LicenseDataModel licenseDataManager = new LicenseDataModel())
                {
                    // Fetch All license nodes in the system.
                    allLicenses = licenseDataManager.FetchAllLicenseNodes().ToList();
                }

                // Candidates keep the managed license's type and the part of its serial before the
                // first '-'. For serial AB12-3 the prefix is AB12, so AB12 and AB12-7 qualify but
                // AB123 does not. The managed license itself also qualifies.
                if (allLicenses != null && allLicenses.ToList().Count > 0)
                {
                    //// Get Upgrade License Collection
                    ObservableCollection<LicenseNode> licenseCollection = new ObservableCollection<LicenseNode>(allLicenses.Where(a => a.LicenseType.Equals(licenseObject.LicenseType) && (a.SerialNumber.StartsWith(licenseObject.SerialNumber.Split('-')[0] + "-", StringComparison.Ordinal) || a.SerialNumber.Equals(licenseObject.SerialNumber.Split('-')[0]))));

                    if (licenseCollection != null)
                    {
                        foreach (LicenseNode licenseNode in licenseCollection)
                        {
                            // Every candidate starts inactive, so SetNotExpiredLicenseToActive
                            // leaves a single active node.
                            licenseNode.IsActive = false;
                            // Removes the P/N label and surrounding spaces, so " P/N 123 " becomes
                            // "123".
                            licenseNode.PartNumber = licenseNode.PartNumber.Replace("P/N", string.Empty).Trim();
                        }

                        // Ordering by UpgradeIndex descending makes the helpers below favour the
                        // highest-ranked candidate. Example: indexes 1, 3 and 2 become 3, 2, 1; if
                        // 3 is expired, 2 becomes active and selected.
                        this.upgradeLicenseCollection = new ObservableCollection<LicenseNode>(licenseCollection.OrderByDescending(a => a.UpgradeIndex));
                        this.SetNotExpiredLicenseToActive();
                        // Has to run after SetNotExpiredLicenseToActive, because it chooses the
                        // default by the IsActive flags set there.
                        this.PopulateDefaultSelectedNode();

                        this.DisableButtonBasedOnLicenseExpireValue();
                        // Features of the default selection, assigned to the field like the
                        // collection, so no change is notified here.
                        this.upgradeLicenseFeatureCollection = selectedComponentForUpgrade.FeaturesList;
                    }
                }
            }
        }

        /// <summary>
        /// Manages Upgrade License
        /// </summary>
        public void ManageUpgradeLicense()
        {
            Machine machine = null;
            LicenseNode selectedLicense = null;
            // Uses the same tab test as FetchUpgradeLicenseLists. On any other tab the machine
            // stays null unless one was picked in the purchase view.
            if (LicenseViewModel.SelectedTabItem.ToUpper(CultureInfo.InvariantCulture).Equals("SYSTEM"))
            {
                selectedLicense = MachineViewModel.ManageLicenseFromSystem;
                machine = MachineViewModel.SelectedMachine;
            }
            else
            {
                selectedLicense = LicenseViewModel.SelectedLicense;
                if (LicenseViewModel.ManageMachineFromPurchase != null)
                {
                    machine = LicenseViewModel.ManageMachineFromPurchase;
                }
            }

            // With no managed license there is nothing to do. Choosing the managed license as its
            // own manager, matched by serial, is logged and ignored.
            if (selectedLicense == null)
            {
                return;
            }
            else if (this.selectedComponentForUpgrade.SerialNumber.Equals(selectedLicense.SerialNumber))
            {
                LicenseManagerLogger2.LogInfo("Manage upgrade license failed. Selected license and Managed license both are same.");
                return;
            }
            else
            {
                string result = string.Empty;
                bool isLicenseAssigned = false;
                IsWaiting = true;

                using (UpgradeLicenseModel upgradeModel = new UpgradeLicenseModel())
                {
                    // A license counts as assigned only when it lists at least one machine and a
                    // machine is known. An empty result string from the model means success.
                    if (selectedLicense.MachinesList != null && selectedLicense.MachinesList.ToList().Count > 0 && machine != null)
                    {
                        isLicenseAssigned = true;
                        result = upgradeModel.ManageUpgradeForAssignedLicense(machine, selectedLicense, this.selectedComponentForUpgrade);
                    }

                    // For an unassigned license, only UpdateLicenseActiveStatus runs. For an
                    // assigned license with LicenseConfigurationType "TRUE" in any case, only the
                    // assigned call runs. For any other assigned license both run, the second only
                    // if the first returned an empty string.
                    if (string.IsNullOrEmpty(result) && (!isLicenseAssigned || !ManageDataModel.LicenseConfigurationType.ToUpper(CultureInfo.InvariantCulture).Equals("TRUE")))
                    {
                        result = upgradeModel.UpdateLicenseActiveStatus(selectedLicense, this.selectedComponentForUpgrade);
                    }
                }

                // Success also needs a TreeRefreshEventHandler subscriber; without one, the else
                // branch logs the attempt as failed.
                if (string.IsNullOrEmpty(result) && this.TreeRefreshEventHandler != null)
                {
                    LicenseManagerLogger2.LogInfo(selectedLicense.ComponentName + "-" + selectedLicense.SerialNumber + " is successfully managed by " + this.selectedComponentForUpgrade.ComponentName + "-" + this.selectedComponentForUpgrade.SerialNumber);
                    IsWaiting = false;
                    // The reread request is raised before the tree refresh, so a server machine is
                    // reread before listeners rebuild the tree.
                    this.PerformReadOperationForServer(isLicenseAssigned, machine);
                    this.TreeRefreshEventHandler(result, null);
                    
                }
                else
                {
                    LicenseManagerLogger2.LogInfo(selectedLicense.ComponentName + "-" + selectedLicense.SerialNumber + " manage with " + this.selectedComponentForUpgrade.ComponentName + "-" + this.selectedComponentForUpgrade.SerialNumber + " Failed.");
                }
            }
        }

        /// <summary>
        /// On property Changed.
        /// </summary>
        /// <param name="propertyName">SelectedNode PropertyName</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Private Functions

        /// <summary>
        /// This method is used to disable license, IF license is expired.
        /// </summary>
        private void DisableButtonBasedOnLicenseExpireValue()
        {
            // Reads the selection without a null check, so a selection must exist before this
            // runs.
            if (selectedComponentForUpgrade.IsExpired)
            {
                CanOkButtonEnable = false;
            }
            else
            {
                CanOkButtonEnable = true;
            }
        }

        /// <summary>
        /// This method is used to call reread operation, if server license is upgraded
        /// </summary>
        /// <param name="isLicenseAssigned">holds true or false</param>
        /// <param name="selectedMachine">holds machine object</param>
        private void PerformReadOperationForServer(bool isLicenseAssigned, Machine selectedMachine)
        {
            // All four must hold for a reread: a subscriber, an assigned license, a server-type
            // selection and a known machine.
            if (this.RereadEventHandler != null && isLicenseAssigned && SelectedComponentForUpgrade.LicenseType.Equals(MachineOrLicenseType.ServerLicense) && selectedMachine != null)
            {
                this.RereadEventHandler(selectedMachine, null);
            }
        }

        /// <summary>
        /// Populates default Selected Node
        /// </summary>
        private void PopulateDefaultSelectedNode()
        {
            // Get active and not expired license
            IEnumerable<LicenseNode> activeLicense = upgradeLicenseCollection.Where(a => a.IsActive && !a.IsExpired);

            // Prefers an active, unexpired node, which after SetNotExpiredLicenseToActive is the
            // highest-ranked unexpired candidate. If every candidate has expired, it falls back to
            // the active node, which is the first in the list.
            if (activeLicense != null && activeLicense.ToList().Count > 0)
            {
                this.selectedComponentForUpgrade = activeLicense.ToList().FirstOrDefault();
            }
            else
            {
                // else the first active license
                this.selectedComponentForUpgrade = upgradeLicenseCollection.Where(a => a.IsActive).FirstOrDefault();
            }
        }

        /// <summary>
        /// Sets not expired license to active
        /// </summary>
        private void SetNotExpiredLicenseToActive()
        {
            // Get not expired license
            IEnumerable<LicenseNode> notExpiredObjects = upgradeLicenseCollection.Where(a => !a.IsExpired);

            // Example: for ordered candidates C, B, A with C expired, B is marked active. If all
            // are expired, the first node, the one with the highest UpgradeIndex, is marked active
            // instead.
            if (notExpiredObjects != null && notExpiredObjects.ToList().Count > 0)
            {
                notExpiredObjects.ToList().FirstOrDefault().IsActive = true;
            }
            else
            {
                upgradeLicenseCollection.ToList()[0].IsActive = true;
            }
        }

        #endregion
    }
}
