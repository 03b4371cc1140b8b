using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LicenseManagerEntity;
using LicenseManagerModel;
using System.Collections.ObjectModel;
using ElleLix.Diagnostics;
using System.Windows.Controls;

namespace LicenseManagerViewModel
{
    /// <summary>
    /// viewmodel for machine selection control
    /// </summary>
    public class MachineSelectionViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// current machine selection in machines shortcuit.
        /// </summary>
        private static string selectedMachineInWizard;

        /// <summary>
        /// License Available Text
        /// </summary>
        private string licenseAvailableText;

        /// <summary>
        /// browsemachines if cannot find us in existing machine
        /// </summary>
        private DelegateCommand browseMachinesCommand;

        /// <summary>
        /// nodes which are been selected in wizard mode or not
        /// </summary>
        private IEnumerable<Machine> wizardMachines;

        /// <summary>
        /// load machine 
        /// </summary>
        private DelegateCommand loadMachineCommand;

        /// <summary>
        /// AssignedLicenses
        /// </summary>
        private IEnumerable<LicenseNode> selectedMachineLicenses;

        /// <summary>
        /// url for back button
        /// </summary>
        private string backButtonImagePath = string.Empty;

        /// <summary>
        /// visibilitystatus for back button
        /// </summary>
        private Visibility visibilityStatus = Visibility.Visible;

        /// <summary>
        /// launchmachine selection command
        /// </summary>
        private DelegateCommand launchMachineSelectionCommand;

        /// <summary>
        /// enable next flag
        /// </summary>
        private bool canNextEnable = false;

        /// <summary>
        /// bool isBusy
        /// </summary>
        private bool isWaiting = false;

        /// <summary>
        /// current node selection in machines shortcuit.
        /// </summary>
        private Machine selectedMachineNode;

        /// <summary>
        /// to check if license is available in selected node.
        /// </summary>
        private IEnumerable<LicenseNode> machineLicenses;

        /// <summary>
        /// default constructor
        /// </summary>
        public MachineSelectionViewModel()
        {
            // The list starts empty but non-null, so UpdateMachineCollection can always copy it.
            this.wizardMachines = new ObservableCollection<Machine>();
            // The disabled back image stays until a wizard is launched, which switches it to the
            // enabled image.
            this.BackButtonImagePath = "/Images/Back Button_Disabled.png";
        }

        /// <summary>
        /// To navigate main wizard
        /// </summary>
        public event EventHandler BrowseNodesEventHandler;

        /// <summary>
        /// To navigate main wizard
        /// </summary>
        public event EventHandler WizardLaunchEventHandler;

        /// <summary>
        /// Property change event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets selected machine in the wizard
        /// </summary>
        public static string SelectedMachineInWizard
        {
            // This is static, so one value is shared by every instance and by
            // BrowseNodesViewModel, which writes it after a passing admin check.
            get
            {
                return selectedMachineInWizard;
            }

            set
            {
                selectedMachineInWizard = value;
            }
        }

        /// <summary>
        /// Selectd Machine Node
        /// </summary>
        public Machine SelectedMachineNode
        {
            get { return this.selectedMachineNode; }
            set
            {
                // The field must be set before PopulateSelectedMachineValues reads it. A null
                // value skips the lookup, so the previous license text and list remain.
                this.selectedMachineNode = value;
                this.PopulateSelectedMachineValues();
                this.OnPropertyChanged("SelectedMachineNode");
            }
        }

        /// <summary>
        /// text about the licenses available on the selected machine
        /// </summary>
        public string LicenseAvailableText
        {
            get { return licenseAvailableText; }
            set { licenseAvailableText = value; OnPropertyChanged("LicenseAvailableText"); }
        }

        /// <summary>
        /// Gets or sets back button image path
        /// </summary>
        public string BackButtonImagePath
        {
            get
            {
                return this.backButtonImagePath;
            }

            set
            {
                this.backButtonImagePath = value;
                this.OnPropertyChanged("BackButtonImagePath");
            }
        }

        /// <summary>
        /// Gets or sets visibility status
        /// </summary>
        public Visibility VisibilityStatus
        {
            get
            {
                return this.visibilityStatus;
            }

            set
            {
                this.visibilityStatus = value;
                this.OnPropertyChanged("VisibilityStatus");
            }
        }

        /// <summary>
        /// can next be enabled if data mode is covered
        /// </summary>
        public bool CanNextEnable
        {
            get
            {
                return this.canNextEnable;
            }

            set
            {
                this.canNextEnable = value;
                this.OnPropertyChanged("CanNextEnable");
            }
        }

        /// <summary>
        /// SelectedMachineLicenses - net with type
        /// </summary>
        public IEnumerable<LicenseNode> SelectedMachineLicenses
        {
            get { return selectedMachineLicenses; }
            set { selectedMachineLicenses = value; OnPropertyChanged("SelectedMachineLicenses"); }
        }

        /// <summary>
        /// model Licenses
        /// </summary>
        public IEnumerable<LicenseNode> MachineLicenses
        {
            get { return machineLicenses; }
            set { machineLicenses = value; OnPropertyChanged("MachineLicenses"); }
        }


        /// <summary>
        /// Load Machine command.
        /// </summary>
        public ICommand LoadMachineCommand
        {
            get
            {
                if (this.loadMachineCommand == null)
                {
                    this.loadMachineCommand = new DelegateCommand(this.LoadMachineExecute, this.SelectCommandCanExecute);
                }

                return this.loadMachineCommand;
            }
        }

        /// <summary>
        /// browse command.
        /// </summary>
        public ICommand BrowseMachinesCommand
        {
            get
            {
                if (this.browseMachinesCommand == null)
                {
                    this.browseMachinesCommand = new DelegateCommand(this.BrowseMachinesExecute, this.SelectCommandCanExecute);
                }

                return this.browseMachinesCommand;
            }
        }

        /// <summary>
        /// Gets back to the wizard
        /// </summary>
        public ICommand LaunchMachineSelectionCommand
        {
            get
            {
                if (this.launchMachineSelectionCommand == null)
                {
                    this.launchMachineSelectionCommand = new DelegateCommand(this.ReLoadMachinesInWizard, this.SelectCommandCanExecute);
                }

                return this.launchMachineSelectionCommand;
            }
        }

        /// <summary>
        /// node selection
        /// </summary>
        public IEnumerable<Machine> WizardMachines
        {
            get
            {
                return this.wizardMachines;
            }

            set
            {
                this.wizardMachines = value; this.OnPropertyChanged("WizardMachines");
            }
        }

        /// <summary>
        /// Gets or sets IsWaiting operation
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
        /// updates the machinenode collection
        /// </summary>
        public void UpdateMachineCollection()
        {
            // take a temp copy of the observable collection
            ObservableCollection<Machine> tempCollection = new ObservableCollection<Machine>(this.wizardMachines);
            // The name comparison is exact and case-sensitive, so "host1" and "HOST1" become two
            // entries.
            Machine machine = VerifyMachineInTempCollection(tempCollection, SelectedMachineInWizard);

            if (machine == null)
            {
                machine = new Machine();
                machine.MachineName = SelectedMachineInWizard;
                // The recent list holds at most 10 machines. With 10 present, index 0 (the oldest
                // added) is dropped and the new one goes to the end, so the count stays 10.
                if (tempCollection.Count == 10)
                {
                    tempCollection.RemoveAt(0);
                }

                tempCollection.Add(machine);
                // A new collection is assigned, so one WizardMachines change is raised. A machine
                // already in the list keeps its position and no change is raised.
                this.WizardMachines = tempCollection;
            }

            // The machine is always selected, which runs the license lookup for it.
            this.SelectedMachineNode = machine;
        }

        /// <summary>
        /// Update the data relevant for the selected machines
        /// </summary>
        public void PopulateSelectedMachineValues()
        {
            if (selectedMachineNode != null)
            {
                // The shared name follows any node picked from the recent list, not only machines
                // picked by browsing.
                MachineSelectionViewModel.SelectedMachineInWizard = selectedMachineNode.MachineName;
                // Next is enabled for any non-null node, even one that is unmanaged or has no
                // licenses.
                this.CanNextEnable = true;

                Machine machine = null;
                using (MachineDataModel machineModel = new MachineDataModel())
                {
                    // Integration is tried first. Reference is tried only when no Integration
                    // machine exists.
                    machine = machineModel.FetchMachineByMachineName(SelectedMachineInWizard, MachineOrLicenseType.Integration);
                    if (machine == null)
                    {
                        machine = machineModel.FetchMachineByMachineName(SelectedMachineInWizard, MachineOrLicenseType.Reference);
                    }
                }

                if (machine == null)
                {
                    this.LicenseAvailableText = string.Format(
                        CultureInfo.CurrentCulture, "{0} is not managed by License Manager.", SelectedMachineInWizard);
                    // An empty collection rather than null is bound when the machine is unmanaged.
                    this.MachineLicenses = new ObservableCollection<LicenseNode>();
                }
                else
                {
                    this.MachineLicenses = WizardModeViewModel.FetchAssignedLicenses(SelectedMachineInWizard);
                    // Both null and empty produce the "no licenses" text.
                    if (this.MachineLicenses == null || this.MachineLicenses.ToList().Count == 0)
                    {
                        this.LicenseAvailableText = string.Format(
                        CultureInfo.CurrentCulture, "There are no licenses installed on {0}", SelectedMachineInWizard);
                    }
                    else
                    {
                        // Any licenses found clear the text.
                        this.LicenseAvailableText = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// verifies whether machine already exists in machinenode collection
        /// </summary>
        /// <param name="tempCollection">wizard machine collection</param>
        /// <param name="machineName">machine name to be searched in the observable collection</param>
        /// <returns>null if machinenode does not exists in machinenode collection</returns>
        private static Machine VerifyMachineInTempCollection(ObservableCollection<Machine> tempCollection, string machineName)
        {
            ObservableCollection<Machine> matchingMachines;

            // Null or empty input and an empty collection all yield null. Otherwise the first
            // exact match is returned.
            if (tempCollection != null && tempCollection.Count > 0 && !string.IsNullOrEmpty(machineName))
            {
                matchingMachines = new ObservableCollection<Machine>(tempCollection.Where(a => a.MachineName.Equals(machineName)));

                if (matchingMachines != null && matchingMachines.Count > 0)
                {
                    return matchingMachines[0];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Navigates to Browse machines page if user does not find him in existing machines
        /// </summary>
        private void BrowseMachinesExecute()
        {
            if (this.BrowseNodesEventHandler != null)
            {
                // Both sender and args are null. Subscribers only get the signal to open browsing.
                this.BrowseNodesEventHandler(null, null);
            }
        }

        /// <summary>
        /// always returns true
        /// </summary>
        /// <returns>true/false</returns>
        private bool SelectCommandCanExecute()
        {
            //// always return true 
            return true;
        }

        /// <summary>
        /// load machines 
        /// </summary>
        private void LoadMachineExecute()
        {
            // The add runs synchronously between the two IsWaiting updates.
            this.IsWaiting = true;

            // A null name skips the add, yet the launch below still runs and performs its own null
            // check.
            if (SelectedMachineInWizard != null)
            {
                using (SingleNodeModel model = new SingleNodeModel())
                {
                    model.AddMachinesOnSingleNodeConfiguration(SelectedMachineInWizard);
                }
            }

            this.IsWaiting = false;

            this.LaunchWizardBasedOnAvilabilityOfLicenses();
        }

        /// <summary>
        /// launch wiard based on lic.
        /// </summary>
        private void LaunchWizardBasedOnAvilabilityOfLicenses()
        {
            // Without a subscriber or a selected name, the back image and visibility stay
            // unchanged.
            if (this.WizardLaunchEventHandler != null && SelectedMachineInWizard != null)
            {
                this.BackButtonImagePath = "/Images/Back Button.png";
                this.VisibilityStatus = Visibility.Hidden;
                // The target wizard is passed as the sender, and the args are null.
                this.WizardLaunchEventHandler(AllWizard.ImportWizard, null);             
            }
        }

        /// <summary>
        /// This method helps in updating the change of properties
        /// </summary>
        /// <param name="propertyName">The property name need to get updated in Grid View Model</param>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// gets back to the wizard after adding the machines.
        /// </summary>
        private void ReLoadMachinesInWizard()
        {
            // Returning to machine selection happens only if at least one recent machine exists.
            if (this.wizardMachines != null && this.wizardMachines.ToList().Count > 0 && this.WizardLaunchEventHandler != null)
            {
                this.WizardLaunchEventHandler(AllWizard.MachineSelectionWizard, null);
            }
        }
    }
}
