namespace LicenseManagerViewModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using ElleLix.Diagnostics;
    using LicenseManagerEntity;
    using LicenseManagerModel;

    /// <summary>
    /// View Model to handle all the operations of SelectMasterNode.xaml view.  
    /// </summary>
    public class SelectMasterNodeViewModel : IDisposable, INotifyPropertyChanged
    {
        #region " Fields "

        private const string ComponentIdentityName = "LicenseManagerViewModel";        
        /// <summary>
        /// MachineName and IsSuccess are static and shared by all instances.
        /// </summary>
        private static string machineName = string.Empty;
        private string selectedMasterNode;
        private bool isWaiting = false;
        private static bool isSuccess = false;
        private string regEntry = string.Empty;

        private ServiceControllerStatus status = ServiceControllerStatus.Stopped;
        private BackgroundWorker doSearchWorkerThread = null;
        private DelegateCommand lostFocusCommand;
        private bool isCancelEnabled;
        private IList<string> machineList;
        private DelegateCommand searchMasterNodesCommand;
        private DelegateCommand cancelMasterNodesCommand;
        private int totalMachineList;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the SelectMasterNodeViewModel class
        /// </summary>
        public SelectMasterNodeViewModel()
        {
            this.machineList = new List<string>();

            // set component name for logging
            LicenseManagerLogger2.LogSetIdentityName(ComponentIdentityName);
        }

        #endregion

        #region Events

        /// <summary>
        ///  Event handler to monitor the changes in GUI. 
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Event handler to update the progress of the GUI.
        /// </summary>
        public event EventHandler UpdateProgressFromViewModel;

        /// <summary>
        /// Event handler to complete the progress of the GUI.
        /// </summary>
        public event EventHandler ProgressCompleteEventHandler;

        /// <summary>
        /// Event handler to change the GUI to either WarningBox or Client depending on the node type.
        /// </summary>
        public event EventHandler ConfigurationModeEventHandler;

        /// <summary>
        /// Event handler to throw error message to user while invalid node type is entered.
        /// </summary>
        public event EventHandler ConfigurationModelErrorEventHandler;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether to retain the flow in SelectMasterNode.xaml.cs
        /// </summary>
        public static bool IsSuccess
        {
            get { return SelectMasterNodeViewModel.isSuccess; }
            set { SelectMasterNodeViewModel.isSuccess = value; }
        }

        /// <summary>
        /// Gets or sets MachineName
        /// </summary> 
        public static string MachineName
        {
            get
            {
                return machineName;
            }

            set
            {
                machineName = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether cancel result to the GUI or not.
        /// </summary>
        public bool IsCancelEnabled
        {
            get
            {
                return this.isCancelEnabled;
            }

            set
            {
                this.isCancelEnabled = value;
                this.OnPropertyChanged("IsCancelEnabled");
            }
        }

        /// <summary>
        /// Gets MachineList
        /// </summary> 
        public IList<string> MachineList
        {
            get
            {
                return this.machineList;
            }
        }

        /// <summary>
        /// Gets or sets the selected master node value.
        /// </summary>
        public string SelectedMasterNode
        {
            get
            {
                return this.selectedMasterNode;
            }

            set
            {
                this.selectedMasterNode = value;
                this.OnPropertyChanged("SelectedMasterNode");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the work in progress.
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
        /// Command bind method while lost focus in textbox.
        /// </summary>
        public ICommand LostFocusCommand
        {
            get
            {
                if (this.lostFocusCommand == null)
                {
                    this.lostFocusCommand = new DelegateCommand(this.LostFocusExecute, this.LostFocusCanExecute);
                }

                return this.lostFocusCommand;
            }
        }

        /// <summary>
        /// Command bind method to search master nodes from all the nodes.
        /// </summary>
        public ICommand SearchMasterNodesCommand
        {
            get
            {
                if (this.searchMasterNodesCommand == null)
                {
                    this.searchMasterNodesCommand = new DelegateCommand(this.SearchMasterNodesExecute, this.SearchMasterNodesCanExecute);
                }

                return this.searchMasterNodesCommand;
            }
        }

        /// <summary>
        /// Command bind method to cancel when the nodes.
        /// </summary>
        public ICommand CancelMasterNodesCommand
        {
            get
            {
                if (this.cancelMasterNodesCommand == null)
                {
                    this.cancelMasterNodesCommand = new DelegateCommand(this.CancelMasterNodesExecute, this.CancelMasterNodesCanExecute);
                }

                return this.cancelMasterNodesCommand;
            }
        }

        /// <summary>
        /// Gets or sets total machine list attached to the network.
        /// </summary>
        public int TotalMachineList
        {
            get { return this.totalMachineList; }
            set { this.totalMachineList = value; }
        }

        /// <summary>
        /// Gets Worker Thread to search SystemPlatform nodes in network.
        /// </summary>
        public BackgroundWorker DoSearchWorkerThread
        {
            get
            {
                return this.doSearchWorkerThread;
            }
        }

        #endregion
        
        #region Methods
        
        /// <summary>
        /// Checking the given machine name is valid or not.
        /// </summary>
        /// <param name="machineName">Machine Name.</param>
        /// <returns>Port valid outcome</returns>
        public static bool CheckForPort(string machineName)
        {
            try
            {
                //verify whether port is configured.
                var model = new ManageDataModel();
                // The error is logged and rethrown with its original stack trace, so callers still
                // see the failure.
                return model.TestService(machineName);
            }
            catch (Exception ex)
            {
                LicenseManagerLogger2.LogError(ex.Message + ex.StackTrace);
                throw;
            }
        }

        #region Dispose Pattern Members

        /// <summary>
        /// To avoid adding a non-primitive type at design time.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "doSearchWorkerThread", Justification = "Do not need to dispose.")]
        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Callback for Cancel button click event handler.
        /// </summary>
        public void CancelSearchOperation()
        {
            this.CancelMasterNodesExecute();
        }

        #endregion
        #endregion
        
        #region Helper

        /// <summary>
        /// This will be called from Lower design.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources..</param>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "doSearchWorkerThread", Justification = "Do not need to dispose.")]
        protected virtual void Dispose(bool disposing)
        {
            // The worker is disposed only on an explicit Dispose call, not from a finalizer path.
            if (disposing)
            {
                if (this.doSearchWorkerThread != null)
                {
                    this.doSearchWorkerThread.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Designed to raise event handler.
        /// </summary>
        /// <param name="propertyName">Caller mmethod name. </param>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// This will enable the button based on the UI validation.
        /// </summary>
        /// <returns>True to enable the button.</returns>
        private bool LostFocusCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Executes command based on whether the node is configured as master or client.
        /// </summary>
        private void LostFocusExecute()
        {
                if (!string.IsNullOrEmpty(this.SelectedMasterNode))
                {
                    string masterNode = this.SelectedMasterNode;
                    IPAddress ipAddress = null;
                    try
                    {
                        this.IsWaiting = true;
                        if (!IPAddress.TryParse(masterNode, out ipAddress))
                        {
                            // The result is discarded; the lookup only throws a SocketException
                            // for a name that does not resolve, which the catch below reports as
                            // not found in the network.
                            Dns.GetHostAddresses(masterNode);
                        }
                        else
                        {
                            // An IP address is reverse-resolved and only the first label of the
                            // host name is kept, so "srv01.corp.local" becomes "srv01" and can be
                            // compared with the short local host name below.
                            masterNode = Dns.GetHostEntry(masterNode).HostName.Split('.')[0];
                        }

                        // valiadation has been done for master is cannot be entered as ::1, 127.0.0.1 or local host name.
                        if (masterNode.ToUpper(CultureInfo.InvariantCulture).Equals(Dns.GetHostName().ToUpper(CultureInfo.InvariantCulture)))
                        {
                            this.RaiseConfigModeErrorEvent("masternode");
                            return;
                        }

                        var model = new DiscoveryMasterModel();

                        // Get the configured Mode value from registry.
                        this.regEntry = model.ValidateMachineByRegistryReading(masterNode);

                        // Only a registry value equal to the Master mode name goes on to the
                        // service and port checks; every other value, including empty, goes to
                        // RaiseEventHandler.
                        if (this.regEntry.Equals(ConfigurationModeType.Master.ToString()))
                        {
                            // The service must be running before the port is tested; each failed
                            // check raises its message and returns without switching this machine
                            // to client.
                            if (!IsValidMasterMachine(masterNode))
                            {
                                this.RaiseConfigModeEvent(string.Format(CultureInfo.InvariantCulture, "Ixvoto License Manager service is not started, hence client nodes cannot be connected to this master {0}. Please start the service.", masterNode));
                                LicenseManagerLogger2.LogInfo("Service is not started.");
                                return;
                            }

                            //// check for port number of the given server is being configured in this machine.
                            if (!CheckForPort(masterNode))
                            {
                                this.RaiseConfigModeEvent(string.Format(CultureInfo.InvariantCulture, "Port number of {0} need to configure in this client.", masterNode));
                                LicenseManagerLogger2.LogInfo("Port number need to configure for this client.");
                                return;
                            }
                            
                            // If Server configuration has changed in Wizard, master / Client
                            if (MachineViewModel.LicenseServerConfigGridCellValueChanged)
                            {
                                MachineViewModel.LicenseServerConfigGridCellValueChanged = false;
                            }

                            // IsSuccess is static, so every instance of this view model and the
                            // view read the same flag.
                            IsSuccess = true;
                            using (var machineModel = new MachineModel())
                            {
                                machineModel.TurnAsClient();
                            }

                            // On success the event carries the bare master node name, while the
                            // failure paths above carry a full message text.
                            this.RaiseConfigModeEvent(masterNode);
                        }
                        else
                        {
                            this.RaiseEventHandler(masterNode, this.regEntry);
                        }
                    }
                    catch (System.Net.Sockets.SocketException sockEx)
                    {
                        LicenseManagerLogger2.LogInfo(sockEx.Message);
                        this.RaiseConfigModeEvent(masterNode + " not found in the network.");
                    }
                    catch (UnauthorizedAccessException unAuth)
                    {
                        LicenseManagerLogger2.LogInfo(unAuth.Message);
                    }
                    finally
                    {
                        // Every path, an early return or a caught error too, ends the wait.
                        this.IsWaiting = false;
                    }
                }
        }
        
        /// <summary>
        /// Raising error event to user when node type is not entered.
        /// </summary>
        /// <param name="masterNode">Master node to connect.</param>
        /// <param name="regValue">Registry value. </param>
        private void RaiseEventHandler(string masterNode, string regValue)
        {
            // An empty registry value means no License Manager mode was read for that machine.
            if (string.IsNullOrEmpty(regValue))
            {
                this.RaiseConfigModeEvent(masterNode + " is not a License Manager Master node.");
            }
            else
            {
                // Master and None get an "already configured" message; any other value is passed
                // on unchanged as the event text.
                if (regValue.Equals(ConfigurationModeType.Master.ToString()) || regValue.Equals(ConfigurationModeType.None.ToString()))
                {
                    this.RaiseConfigModeEvent(masterNode + " is already configured as '" + regValue + "' Node.");
                }
                else
                {
                    this.RaiseConfigModeEvent(regValue);
                }
            }
        }

        /// <summary>
        /// this will raise masternode config mode type error event.
        /// </summary>
        /// <param name="inputValue">Master Node param.</param>
        private void RaiseConfigModeErrorEvent(string inputValue)
        {
            if (this.ConfigurationModelErrorEventHandler != null)
            {
                // The text travels as the event sender with null EventArgs, so subscribers must
                // read it from the sender.
                this.ConfigurationModelErrorEventHandler(inputValue, null);
            }
        }

        /// <summary>
        /// This will raise mode event.
        /// </summary>
        /// <param name="inputValue">Registry reg mode value</param>
        private void RaiseConfigModeEvent(string inputValue)
        {
            if (this.ConfigurationModeEventHandler != null)
            {
                // As with the error event, the text is the sender and EventArgs is null.
                this.ConfigurationModeEventHandler(inputValue, null);
            }
        }

        /// <summary>
        /// Enables the Cancel button.
        /// </summary>
        /// <returns>True to enable save button.</returns>
        private bool CancelMasterNodesCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Cancels the search operation and return to previous UI state.
        /// </summary>
        private void CancelMasterNodesExecute()
        {
                // CancelAsync only sets CancellationPending; the scan stops before its next
                // machine, so the registry read already in progress still finishes.
                if (this.doSearchWorkerThread != null && this.doSearchWorkerThread.IsBusy)
                {
                    LicenseManagerLogger2.LogWarning("Searching master nodes operation has been cancelled by user.");
                    this.doSearchWorkerThread.CancelAsync();
                }

            // The cursor is reset even when no search is running.
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Executes the search operation.
        /// </summary>
        private void SearchMasterNodesExecute()
        {
            try
            {
                // RunWorkerAsync returns at once; the wait cursor stays until the run completes,
                // and is reset at once only when the worker fails to start.
                Mouse.OverrideCursor = Cursors.Wait;

                // A new worker is built for each search; the field is nulled again in AbortWorker
                // when the run completes.
                this.doSearchWorkerThread = new BackgroundWorker();               
                this.doSearchWorkerThread.DoWork += new DoWorkEventHandler(this.DoSearchWorkerThread_DoWork);
                this.doSearchWorkerThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.DoSearchWorkerThread_RunWorkerCompleted);
                // This must be set before the run starts, otherwise CancelAsync throws
                // InvalidOperationException.
                this.doSearchWorkerThread.WorkerSupportsCancellation = true;
                this.doSearchWorkerThread.RunWorkerAsync(); 
            }
            catch (InvalidOperationException invalidOpEx)
            {
                LicenseManagerLogger2.LogInfo(invalidOpEx.Message);
                Mouse.OverrideCursor = null;
            }
        }
        
        /// <summary>
        /// Worker thread run completed event. 
        /// </summary>
        /// <param name="sender"> Worker thread. </param>
        /// <param name="args"> Event arguments. </param> 
        private void DoSearchWorkerThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // Handlers are detached and the worker disposed and nulled, so DoSearchWorkerThread
            // returns null once a search has ended.
            this.AbortWorker();
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Clear all worker thread object.
        /// </summary>
        private void AbortWorker()
        {
            {
                if (this.doSearchWorkerThread != null)
                {
                    this.doSearchWorkerThread.DoWork -= new DoWorkEventHandler(this.DoSearchWorkerThread_DoWork);
                    this.doSearchWorkerThread.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(this.DoSearchWorkerThread_RunWorkerCompleted);
                    this.doSearchWorkerThread.Dispose();
                    this.doSearchWorkerThread = null;
                }
            }
        }

        /// <summary>
        /// Enables Search button while no search is running.
        /// </summary>
        /// <returns>True to enable search button.</returns>
        private bool SearchMasterNodesCanExecute()
        {
            return this.doSearchWorkerThread == null || !this.doSearchWorkerThread.IsBusy;
        }

        /// <summary>
        /// getting service value is it exist or not.
        /// </summary>
        /// <param name="serviceName">Service name.</param>
        /// <param name="machineName">machine name to get the service</param>
        /// <returns>return status. </returns>
        private bool DoesServiceExist(string serviceName, string machineName)
        {
            ServiceController myService = null;
            try
            {
                myService = new ServiceController(serviceName, machineName);
                // Reading Status throws InvalidOperationException when the service or machine
                // cannot be reached; the status is kept for IsValidMasterMachine to read right
                // after.
                this.status = myService.Status;
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            finally
            {
                if (myService != null)
                {
                    myService.Dispose();
                }
            }
        }

        /// <summary>
        /// Master machine validation
        /// </summary>
        /// <param name="machineName">Master machine name.</param>
        /// <returns>Returns true for valid master machine.</returns>
        private bool IsValidMasterMachine(string machineName)
        {
            // Both conditions are required; a service that exists but is stopped or still starting
            // returns false.
            if (this.DoesServiceExist("LicenseManagerDataService", machineName))
            {
                if (this.status == ServiceControllerStatus.Running)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Search Server and assign to view model.
        /// </summary>
        /// <param name="sender">Worker thread</param>
        /// <param name="e">Worker thread event</param>
        private void DoSearchWorkerThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // Clear the existing machine list.
            this.machineList.Clear();
            // The shared list is emptied on the worker thread before the network is fetched, so a
            // cancelled or failed scan leaves it empty or partly filled.
            try
            {
                //// empty list might be occur in scenario like shutdown the machine then come the wizard page again.

                var discoveryModel = new DiscoveryMasterModel();
                discoveryModel.FetchNetworkComputers();
                List<string> computers = discoveryModel.NetworkComputers;

                // The total is set before the first progress report, so the counts 1 to
                // TotalMachineList can be scaled by the view.
                this.TotalMachineList = computers.Count; 
                int count = 0;

                // Foreach machine, need to check network name and assign to viewmodel network collection
                foreach (var targetMachine in computers)
                {
                    // Cancellation is checked once per machine; returning here reaches the finally
                    // while cancellation is pending, so no completion event is raised.
                    if (this.doSearchWorkerThread.CancellationPending)
                    {
                        return;
                    }
                    
                    // The static MachineName holds the machine currently being checked.
                    MachineName = targetMachine;

                    // Invoke is synchronous, so the count captured by the lambda is the value for
                    // this machine; with 40 machines the reports run 1 to 40.
                    count += 1;
                    //// this is to update the progress bar.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => this.UpdateProgressFromViewModel.Invoke(count, null)));

                    try
                    {
                        // get the regmachinename value for the machine.
                        this.regEntry = discoveryModel.ValidateMachineByRegistryReading(targetMachine);

                        // option for all the available machines.
                        if (this.regEntry.Equals("Master"))
                        {
                            this.machineList.Add(targetMachine);
                        }
                    }
                    catch (UnauthorizedAccessException unAuth)
                    {
                        LicenseManagerLogger2.LogInfo(unAuth.Message);
                    }
                    catch(COMException comEx)
                    {
                        LicenseManagerLogger2.LogInfo(comEx.Message);
                    }
                    catch(IOException ioEx)
                    {
                        LicenseManagerLogger2.LogInfo(ioEx.Message);
                    }
                }
            }
            finally
            {
                // The completion event is raised only when the scan was not cancelled; the worker
                // is still set here because RunWorkerCompleted runs only after DoWork returns.
                if (this.doSearchWorkerThread != null && !this.doSearchWorkerThread.CancellationPending)
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => this.ProgressCompleteEventHandler.Invoke(string.Empty, null)));
                }
            }
        }
        #endregion
    }
}
