using System;
using System.Collections.Generic;
using System.Linq;
using ElleLix.Diagnostics;
using System.ComponentModel;
using System.Globalization;
using LicenseManagerEntity;
using LicenseManagerModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace LicenseManagerViewModel
{
    /// <summary>
    /// View Model class for BrowseNodes Control
    /// </summary>
    public class BrowseNodesViewModel : IDisposable, INotifyPropertyChanged
    {
        #region private members

        /// <summary>
        /// selected domain 
        /// </summary>
        private string selectedDomain;
      
        /// <summary>
        /// SelectedMachineByDomain
        /// </summary>
        private Machine selectedMachineByDomain;

        /// <summary>
        /// IEnumerable DomainList 
        /// </summary>
        private IEnumerable<string> domainList;

        /// <summary>
        /// list of machines in selected domain
        /// </summary>
        private IEnumerable<Machine> machineListForDomain;

        /// <summary>
        /// SelectMachineCommand
        /// </summary>
        private DelegateCommand selectMachineCommand;

        /// <summary>
        /// background worker 
        /// </summary>
        private BackgroundWorker populateDomainSystemWorker = null;

        /// <summary>
        /// is data waiting to be loaded
        /// </summary>
        private bool isWaiting = false;

        /// <summary>
        /// flag to make sure ok will not navigate, if there is something selected
        /// </summary>
        private bool canOkEnable = false;

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor 
        /// </summary>
        public BrowseNodesViewModel()
        {
            // The domain starts as an empty string, not null, until a domain is chosen.
            selectedDomain = string.Empty;
            this.selectedMachineByDomain = null;
            // OK stays disabled until a non-null machine is selected.
            this.canOkEnable = false;
        }

        #endregion 

        #region public properties

        /// <summary>
        /// Flag to Validate if Ok Button can enable
        /// </summary>
        public bool CanOkEnable
        {
            get { return canOkEnable; }
            set{ canOkEnable = value; OnPropertyChanged("CanOkEnable");}
        }

        /// <summary>
        /// PopulateDomainView 
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void PopulateDomains()
        {
            // Reloading the domains turns OK off even though the current machine selection is
            // kept. OK comes back only when a non-null machine is set again.
            this.DomainList = SingleNodeModel.FetchAllDomains();
            this.CanOkEnable = false;
           
        }

        /// <summary>
        /// Selected Domain name
        /// </summary>
        public string SelectedDomain
        {
            get { return selectedDomain; }
            set { selectedDomain = value; OnPropertyChanged("SelectedDomain"); }
        }

        /// <summary>
        /// Background Worker
        /// </summary>
        public BackgroundWorker PopulateDomainSystemWorker
        {
            // This is null until PopulateMachinesByDomain starts a worker, and null again after
            // AbortWorker, so callers must check it.
            get { return populateDomainSystemWorker; }
        }

        /// <summary>
        /// if data waiting to be loaded
        /// </summary>
        public bool IsWaiting
        {
            get
            {
                return isWaiting;
            }

            set
            {
                isWaiting = value;
                OnPropertyChanged("IsWaiting");
            }
        }

        /// <summary>
        /// Machine selected in the domain
        /// </summary>
        public Machine SelectedMachineByDomain
        {
            get { return selectedMachineByDomain; }
            set { selectedMachineByDomain = value; 
                // Only a non-null selection turns OK on. Setting null leaves the flag as it was,
                // so within this class only the constructor and PopulateDomains turn it off.
                if (selectedMachineByDomain != null)
                    this.CanOkEnable = true;
                OnPropertyChanged("SelectedMachineByDomain"); }
        }

        /// <summary>
        /// DomainList
        /// </summary>
        public IEnumerable<string> DomainList
        {
            get { return domainList; }
            set { domainList = value; OnPropertyChanged("DomainList"); }
        }

        /// <summary>
        /// Machines list by domain
        /// </summary>
        public IEnumerable<Machine> MachineListForDomain
        {
            get { return machineListForDomain; }
            set { machineListForDomain = value; OnPropertyChanged("MachineListForDomain"); }
        }

        /// <summary>
        /// Select Machine Comannd
        /// </summary>
        public ICommand SelectMachineCommand
        {
            get
            {
                if (selectMachineCommand == null)
                {
                    // The command is created on first read, and the same instance is returned
                    // afterwards.
                    selectMachineCommand = new DelegateCommand(SelectMachineCommandExecute, SelectMachineCommandCanExecute);
                }
                return selectMachineCommand;
            }
        }

        #endregion

        #region public Methods

        /// <summary>
        /// SelectMachineCommandCanExecute
        /// </summary>
        /// <returns>true</returns>  
        private bool SelectMachineCommandCanExecute()
        {
            // This always allows execution. The execute method does its own check for a usable
            // selection.
            return true;
        }

        /// <summary>
        /// OPen machine selection control
        /// </summary>
        private void SelectMachineCommandExecute()
        {
            // If there is no selection or the name is empty, nothing is checked and no close event
            // is raised.
            if (this.SelectedMachineByDomain == null || string.IsNullOrEmpty(this.SelectedMachineByDomain.MachineName))
            {
                return;
            }

            // IsWaiting surrounds the admin check, which runs synchronously on the caller's
            // thread.
            IsWaiting = true;

            //Check validity of admin group member or not 
            bool isAdmin = SingleNodeModel.ValidateAdminOrNotForMachine(this.SelectedMachineByDomain.MachineName);
            IsWaiting = false;

            // Without a subscriber the shared selection is not written and no message is reported,
            // even for an admin.
            if (this.BrowseNodesCloseEventHandler != null)
            {
                // The static selection is written before the close event is raised, so handlers
                // already see the new machine.
                if (isAdmin)
                {
                    // Set in class vaiable
                    MachineSelectionViewModel.SelectedMachineInWizard = this.SelectedMachineByDomain.MachineName;

                    //Invoke the exit from the wizard
                    this.BrowseNodesCloseEventHandler("Close", null);
                }
                else
                {
                    // Handlers tell the two outcomes apart by the sender string: "Close" or this
                    // message. The event args are always null.
                    this.BrowseNodesCloseEventHandler("User doesn’t have enough Privileges.", null);
                }
            }
        }

        /// <summary>
        /// PopulateMachinesByDomain
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void PopulateMachinesByDomain()
        {
            try
            {
                // Each call builds a fresh worker. AbortWorker later detaches its handlers and
                // disposes it.
                this.populateDomainSystemWorker = new BackgroundWorker();
                this.populateDomainSystemWorker.DoWork += this.PopulateDomainWorker_DoWork;
                this.populateDomainSystemWorker.RunWorkerCompleted += this.PopulateDomainWorker_RunWorkerCompleted;
                // CancelFetchDomainOperation needs this. Without it, CancelAsync throws
                // InvalidOperationException.
                this.populateDomainSystemWorker.WorkerSupportsCancellation = true;
                this.populateDomainSystemWorker.RunWorkerAsync();
            }
            catch (InvalidOperationException ex)
            {
                // If RunWorkerAsync throws InvalidOperationException (for example, when the worker
                // is busy), the error is only logged and the wait cursor is cleared.
                LicenseManagerLogger2.LogError(ex.Message + ex.StackTrace);
                Mouse.OverrideCursor = null;           
               
            }
        }

        /// <summary>
        /// Cancel the Fetch domain operation 
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void CancelFetchDomainOperation()
        {
            if (this.populateDomainSystemWorker != null
                && this.populateDomainSystemWorker.IsBusy)
            {
                // CancelAsync only raises CancellationPending. DoWork polls that flag through its
                // sender, which stays set after AbortWorker nulls the field.
                this.populateDomainSystemWorker.CancelAsync();
            }

            // RunWorkerCompleted is detached here, so the completion handler will not run for this
            // worker. The cursor is therefore cleared in this method instead.
            this.AbortWorker();
            Mouse.OverrideCursor = null;              
           
        }

        /// <summary>
        /// Navigate To Machine
        /// </summary>
        /// <param name="machineStartingLetter">The selected machine starting letter.</param>
        public void NavigateToMachine(string machineStartingLetter)
        {
            // Typing does nothing if the input is empty, no list is loaded, nothing is selected
            // yet, or the selected name already starts with the full typed text. For example, with
            // ALPHA01 selected, "al" returns here.
            if (string.IsNullOrEmpty(machineStartingLetter) ||
                this.MachineListForDomain == null ||
                this.selectedMachineByDomain == null ||
                this.selectedMachineByDomain.MachineName
                .ToUpper(CultureInfo.InvariantCulture).StartsWith(machineStartingLetter.ToUpper(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // We will only consider the last value if more than one character is entered.
            if (machineStartingLetter
                .ToCharArray()
                .Count() >= 2)
            {
                // Only the last character is kept: "abc" becomes "c". The check above still used
                // the whole string.
                machineStartingLetter = machineStartingLetter.ToCharArray().LastOrDefault().ToString();
            }

            // Matching is a case-insensitive prefix test, and the list order is kept.
            ObservableCollection<Machine> matchingMachines = new ObservableCollection<Machine>
                (this.MachineListForDomain.Where(machine => machine.MachineName.StartsWith(machineStartingLetter, StringComparison.OrdinalIgnoreCase)));

            // If nothing matches, the current selection stays unchanged.
            if (matchingMachines == null || matchingMachines.Count == 0)
            {
                return;
            }

            // The first match in list order is selected, and going through the property turns OK
            // on.
            this.SelectedMachineByDomain = matchingMachines.FirstOrDefault();
          
        }

        #endregion

        #region Events

        /// <summary>
        /// To navigate main wizard
        /// </summary>
        public event EventHandler BrowseNodesCloseEventHandler;

        /// <summary>
        /// Property change event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Update property change event
        /// </summary>
        /// <param name="propertyName">name of property</param>
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// This is called when event handlers are not used.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing class
        /// </summary>
        /// <param name="disposing">False if disposing from finalizer and true otherwise.</param>
        protected virtual void Dispose(bool disposing)
        {
            // If you need thread safety, use a lock around these 
            // operations, as well as in your methods that use the resource.
            if (disposing)
            {
                // Dispose managed resources.
                if (this.populateDomainSystemWorker != null)
                {
                    this.populateDomainSystemWorker.Dispose();
                }
            }
        }

        #endregion
       
        /// <summary>
        /// To fetch machine from Single Node Wizard operation -START
        /// POPULATE MACHINES LIST BY SELECTED DOMAIN
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">do work event arguments</param>
        [ExcludeFromCodeCoverage]
        private void PopulateDomainWorker_DoWork(object sender, DoWorkEventArgs args)
        {
            // This runs on a worker thread and reads SelectedDomain as it is at that moment. A
            // null result leaves MachineListForDomain unchanged.
            ObservableCollection<string> machineList = SingleNodeModel.FetchMachinesByDomain(this.SelectedDomain);

            if (machineList != null)
            {
                ObservableCollection<Machine> machineListTemp = new ObservableCollection<Machine>();
                foreach (string machineName in machineList)
                {
                    // On cancellation the partly built list is dropped and the previous
                    // MachineListForDomain stays.
                    if (((BackgroundWorker)sender).CancellationPending)
                    {
                        machineListTemp.Clear();
                        return;
                    }

                    Machine machine = new Machine();
                    machine.MachineName = machineName;
                    machineListTemp.Add(machine);
                }

                // The list is published only once it is complete, so bindings never see a
                // half-filled list.
                this.MachineListForDomain = machineListTemp;
            }
        }

        /// <summary>
        /// Completed event handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">args – work completed args</param>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",  Scope = "assembly", 
            Justification = "Test runner is failing")]
        private void PopulateDomainWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            try
            {
                // On completion the worker is detached and disposed, and the wait cursor set
                // elsewhere is cleared.
                this.AbortWorker();
                Mouse.OverrideCursor = null;
            }               
            catch (System.Threading.ThreadAbortException ex)
            {
                // A caught ThreadAbortException is raised again by the runtime at the end of this
                // block.
                LicenseManagerLogger2.LogError(ex.Message + ex.StackTrace);
            }
            catch (Exception ex)
            {
                LicenseManagerLogger2.LogError(ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// AbortWorker
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void AbortWorker()
        {
            if (this.populateDomainSystemWorker != null)
            {
                // The handlers are detached before Dispose so the worker no longer holds this view
                // model. The field is then nulled so that later cancel or dispose calls skip it.
                this.populateDomainSystemWorker.DoWork -= this.PopulateDomainWorker_DoWork;
                this.populateDomainSystemWorker.RunWorkerCompleted -= this.PopulateDomainWorker_RunWorkerCompleted;
                this.populateDomainSystemWorker.Dispose();
                this.populateDomainSystemWorker = null;
            }
        }
    }
}
