/*
 * Backs a WPF view with commands that start a license server, stop it or open its management tool
 * for a chosen machine, plus public methods that test, start or stop a machine passed in by the
 * caller. Each command handler first raises the grid-changed event when MachineViewModel reports
 * an edited configuration cell. It then checks the shared static ControlsActiveStatus flag. When
 * the flag is set, the target machine is the System tab selection or else the usage view
 * selection; when it is clear, NonAdminUserEventHandler is raised instead. Busy state is shown
 * through the wait cursor or through IsWaiting and IsOkEnabled, and each method that sets it
 * restores it in a finally block.
 */
using System;
using System.ComponentModel;

using System.Diagnostics;
using System.Globalization;
using System.Windows.Input;

using ElleLix.Diagnostics;
using LicenseManagerEntity;
using LicenseManagerModel;

namespace LicenseManagerViewModel
{
    /// <summary>
    /// ViewModel for the license server actions. This class contains
    /// properties that the view can data bind to.
    /// </summary>
    public class LicenseServerViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes a new instance of the LicenseServerViewModel class.
        /// </summary>
        public LicenseServerViewModel()
        {   
            //Initialize Logger.
            LicenseManagerLogger2.LogSetIdentityName(ComponentIdentityName);
        }

        #region Globals

        /// <summary>
        /// Global Variables
        /// </summary>
        private const string ComponentIdentityName = "LicenseManagerViewModel";        
        /// <summary>
        /// Static, so one value is shared by every instance of this view model. Each command
        /// handler reads it at execution time to choose between acting on a machine and raising
        /// NonAdminUserEventHandler.
        /// </summary>
        private static bool controlsActiveStatus;
        private bool isWaiting = false;
        /// <summary>
        /// Starts true, so the OK button bound to IsOkEnabled is enabled until an operation
        /// disables it.
        /// </summary>
        private bool isOkEnabled = true;
        /// <summary>
        /// The command fields stay null until their property getter first runs, which creates and
        /// caches them.
        /// </summary>
        private DelegateCommand startLicenseServerCommand;
        private DelegateCommand stopLicenseServerCommand;
        private DelegateCommand manageLicenseServerCommand;        
        private string testServerFeatureText;

        #endregion

        #region Events

        /// <summary>
        /// Register property change event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Register for TreeRefreshEventHandler
        /// </summary>
        public event EventHandler TreeRefreshEventHandler;

        /// <summary>
        /// Register for Credentials event with appropriate parameters.
        /// </summary>
        public event EventHandler NonAdminUserEventHandler;

        /// <summary>
        /// Register for MachineViewModel.LicenseServerConfigGridCellValueChanged event with appropriate parameters.
        /// </summary>
        public event EventHandler LicenseServerConfigGridCellValueChangedEventHandler;

        #endregion

        #region Properties
        /// <summary>
        /// Flag to check whether data binded controls are having active status or not
        /// </summary>        
        public static bool ControlsActiveStatus
        {
            get
            {
                return controlsActiveStatus;
            }

            // Unlike the instance properties, this setter raises no PropertyChanged, so bound
            // controls are not told when the value changes.
            set
            {
                controlsActiveStatus = value;
            }
        }
        /// <summary>
        /// Flag to be used to show busy cursor on all pages
        /// </summary>
        public bool IsWaiting
        {
            get
            {
                return isWaiting;
            }

            // Raises PropertyChanged on every set, even when the value is unchanged, so setting
            // true twice notifies twice.
            set
            {
                isWaiting = value;
                OnPropertyChanged("IsWaiting");
            }
        }

        /// <summary>
        /// Flag to be used to enable the OK button
        /// </summary>
        public bool IsOkEnabled
        {
            get
            {
                return isOkEnabled;
            }

            // Disabled at the start of ManageLicenseServerExecute, TestLicenseServer, StopServer
            // and StartServer, and re-enabled in their finally blocks.
            set
            {
                isOkEnabled = value;
                OnPropertyChanged("IsOkEnabled");
            }
        }

        /// <summary>
        /// Getter for StartLicenseServerCommand
        /// </summary>
        public ICommand StartLicenseServerCommand
        {
            get
            {
                // Bindings may read this property many times but always get the same cached
                // instance. Its CanExecute delegate always returns true, so the command is never
                // disabled.
                if (startLicenseServerCommand == null)
                {
                    startLicenseServerCommand = new DelegateCommand(
                        this.StartLicenseServerExecute, this.StartLicenseServerCanExecute);
                }

                return startLicenseServerCommand;
            }
        }

        /// <summary>
        /// Getter for StopLicenseServerCommand
        /// </summary>
        public ICommand StopLicenseServerCommand
        {
            get
            {
                if (stopLicenseServerCommand == null)
                {
                    stopLicenseServerCommand = new DelegateCommand(
                        this.StopLicenseServerExecute, this.StopLicenseServerCanExecute);
                }

                return stopLicenseServerCommand;
            }
        }

        /// <summary>
        /// Getter for ManageLicenseServerCommand
        /// </summary>
        public ICommand ManageLicenseServerCommand
        {
            get
            {
                if (manageLicenseServerCommand == null)
                {
                    manageLicenseServerCommand = new DelegateCommand(
                        this.ManageLicenseServerExecute, this.ManageLicenseServerCanExecute);
                }

                return manageLicenseServerCommand;
            }
        }

        /// <summary>
        ///  Getter for test server feature text.
        /// </summary>
        public string TestServerFeatureText
        {
            get
            {
                return testServerFeatureText;
            }

            set
            {
                testServerFeatureText = value;
                OnPropertyChanged("TestServerFeatureText");
            }
        }

        #endregion

        #region Methods
        #region Commands

        /// <summary>
        /// Starts the license server.
        /// </summary>
        private void StartLicenseServerExecute()
        {
            bool isRefreshRequired = false;

            // Tells subscribers that the configuration grid holds an edit before the server is
            // touched. This runs before the cursor change and outside the try, so an exception
            // from a subscriber escapes with the cursor untouched.
            if (MachineViewModel.LicenseServerConfigGridCellValueChanged)
            {
                if (this.LicenseServerConfigGridCellValueChangedEventHandler != null)
                {
                    this.LicenseServerConfigGridCellValueChangedEventHandler (string.Empty, null);
                }
            }

            // Set before the try so the finally block always clears it, including when an
            // exception is rethrown.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // A cleared flag leads to the non-admin event in the else branch; no machine is
                // touched and no refresh is raised.
                if (ControlsActiveStatus == true)
                {
                    Machine machineObject = null;
                    // The tab name is upper-cased with the invariant culture, so "System" and
                    // "system" both match. If the System tab is shown but MachineViewModel has no
                    // selection, the usage view selection is used instead. If neither view has a
                    // selection, machineObject stays null and nothing is started.
                    if (LicenseViewModel.SelectedTabItem.ToUpper(CultureInfo.InvariantCulture).Equals("SYSTEM") && MachineViewModel.SelectedMachine != null)
                    {
                        machineObject = MachineViewModel.SelectedMachine;
                    }
                    else if (UsageViewModel.SelectedMachineInUsageView != null)
                    {
                        machineObject = UsageViewModel.SelectedMachineInUsageView;
                    }
                    
                    if (machineObject != null)
                    {
                        // The service name is used only in the log message below. A null or empty
                        // ServiceName is replaced by a fixed default name.
                        string serviceName = machineObject.ServiceName;
                        if (string.IsNullOrEmpty (serviceName))
                        {
                            serviceName = "ArchestrA License Server";
                        }
                        // The model's return value decides whether the finally block raises the
                        // tree refresh.
                        isRefreshRequired = LicenseServerModel.StartServer(machineObject);
                        LicenseManagerLogger2.LogInfo(serviceName + " service successfully started on "+ machineObject.MachineName +".");
                    }
                }
                else
                {
                    if (this.NonAdminUserEventHandler != null)
                    {
                        this.NonAdminUserEventHandler(string.Empty, null);
                    }
                }
            }
            catch (UnauthorizedAccessException exception)
            {
                // Only UnauthorizedAccessException is logged, with its message and stack trace;
                // the bare throw keeps the original stack. Other exception types propagate
                // unlogged, but the finally block still runs.
                LicenseManagerLogger2.LogTrace("LicenseServerViewModel::StartLicenseServerExecute():" + exception.Message + exception.StackTrace);
                throw;
            }
            finally
            {
                // The flag is assigned only after the model call returns, so a model call that
                // throws leaves it false and no refresh is raised.
                if (isRefreshRequired == true)
                {
                    // Send refresh tree notification.
                    if (this.TreeRefreshEventHandler != null)
                    {
                        // The sender is an empty string and the args are null, so subscribers
                        // cannot tell a start refresh from a stop refresh.
                        this.TreeRefreshEventHandler(string.Empty, null);
                    }
                }
                // Setting null returns the application to its normal cursor.
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// Raise the PropertyChanged event for the property specified
        /// </summary>
        /// <param name="propertyName">Name of the property that is to
        /// have the changed event raised for</param>
        private void OnPropertyChanged(string propertyName)
        {
            // Skips raising when nothing is subscribed, so the setters work before any binding
            // attaches.
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Stops the license server.
        /// </summary>
        private void StopLicenseServerExecute()
        {
            bool isRefreshRequired = false;

            if (MachineViewModel.LicenseServerConfigGridCellValueChanged)
            {
                if (this.LicenseServerConfigGridCellValueChangedEventHandler != null)
                {
                    this.LicenseServerConfigGridCellValueChangedEventHandler(string.Empty, null);
                }
            }

            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                if (ControlsActiveStatus == true)
                {
                    Machine machineObject = null;
                    if (LicenseViewModel.SelectedTabItem.ToUpper(CultureInfo.InvariantCulture).Equals("SYSTEM") && MachineViewModel.SelectedMachine != null)
                    {
                        machineObject = MachineViewModel.SelectedMachine;
                    }
                    else if (UsageViewModel.SelectedMachineInUsageView != null)
                    {
                        machineObject = UsageViewModel.SelectedMachineInUsageView;
                    }

                    if (machineObject != null)
                    {
                        string serviceName = machineObject.ServiceName;
                        if (string.IsNullOrEmpty (serviceName))
                        {
                            serviceName = "ArchestrA License Server";
                        }
                        // Follows the same gate, machine selection and refresh rule as
                        // StartLicenseServerExecute, but calls the model's stop operation.
                        isRefreshRequired = LicenseServerModel.StopServer(machineObject);
                        LicenseManagerLogger2.LogInfo(serviceName + " service stopeed on "+ machineObject.MachineName +".");
                    }
                }
                else
                {
                    if (this.NonAdminUserEventHandler != null)
                    {
                        this.NonAdminUserEventHandler(string.Empty, null);
                    }
                }
            }
            catch (UnauthorizedAccessException exception)
            {
                LicenseManagerLogger2.LogTrace("LicenseServerViewModel::StopLicenseServerExecute():" + exception.Message + exception.StackTrace);
                throw;
            }
            finally
            {
                if (isRefreshRequired == true)
                {
                    // Send refresh tree notification.
                    if (this.TreeRefreshEventHandler != null)
                    {
                        this.TreeRefreshEventHandler(string.Empty, null);
                    }
                }
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Opens the license manager tool.
        /// </summary>
        private void ManageLicenseServerExecute()
        {
            if (MachineViewModel.LicenseServerConfigGridCellValueChanged)
            {
                if (this.LicenseServerConfigGridCellValueChangedEventHandler != null)
                {
                    this.LicenseServerConfigGridCellValueChangedEventHandler(string.Empty, null);
                }
            }
            // Unlike start and stop, this handler shows busy state through bindable properties
            // rather than the mouse cursor. It also keeps OK disabled until the finally block.
            IsWaiting = true;
            IsOkEnabled = false;
            // Starts empty, so any path that never reaches ManageServer leaves it empty and raises
            // no refresh: an inactive status, no selection, or an exception.
            string toolName = string.Empty;
            try
            {
                if (ControlsActiveStatus == true)
                {
                    // Uses the same selection order as start and stop, but calls the model inside
                    // each branch rather than through a local variable.
                    if (LicenseViewModel.SelectedTabItem.ToUpper(CultureInfo.InvariantCulture).Equals("SYSTEM") && MachineViewModel.SelectedMachine != null)
                    {
                        LicenseManagerLogger2.LogInfo("Manage License Server started on " + MachineViewModel.SelectedMachine.MachineName);
                        toolName = LicenseServerModel.ManageServer(MachineViewModel.SelectedMachine);
                    }
                    else if (UsageViewModel.SelectedMachineInUsageView != null)
                    {
                        LicenseManagerLogger2.LogInfo("Manage License Server started on " + UsageViewModel.SelectedMachineInUsageView.MachineName);
                        toolName = LicenseServerModel.ManageServer(UsageViewModel.SelectedMachineInUsageView);
                    }
                }
                else
                {
                    if (this.NonAdminUserEventHandler != null)
                    {
                        this.NonAdminUserEventHandler(string.Empty, null);
                    }
                }
            }
            catch (UnauthorizedAccessException exception)
            {
                LicenseManagerLogger2.LogTrace("LicenseServerViewModel::ManageLicenseServerExecute():" + exception.Message + exception.StackTrace);
                throw;
            }
            finally
            {
                IsWaiting = false;
                IsOkEnabled = true;                
                // A refresh is raised only when the model returned a non-empty tool name. That
                // name is passed as the event sender, so subscribers receive it there rather than
                // in the args.
                if (!string.IsNullOrEmpty(toolName))
                {                    
                    if (this.TreeRefreshEventHandler != null)
                    {
                        this.TreeRefreshEventHandler(toolName, null);
                    }
                }                
            }
        }

        /// <summary>
        /// Checks whether the command is executable or not
        /// </summary>
        /// <returns>true if the command needs to be enabled, false otherwise.</returns>
        private bool StartLicenseServerCanExecute()
        {
            // Always true, so WPF never disables the Start command; the permission check happens
            // inside StartLicenseServerExecute instead.
            return true;
        }

        /// <summary>
        /// Checks whether the command is executable or not
        /// </summary>
        /// <returns>true if the command needs to be enabled, false otherwise.</returns>
        private bool StopLicenseServerCanExecute()
        {
            // Always true; the gate for stopping is the ControlsActiveStatus check in
            // StopLicenseServerExecute.
            return true;
        }

        /// <summary>
        /// Checks whether the Command is Executable or not 
        /// </summary>
        /// <returns>true if the command needs to be enabled, false otherwise.</returns>
        private bool ManageLicenseServerCanExecute()
        {
            // Always true; the gate for the management tool is the ControlsActiveStatus check in
            // ManageLicenseServerExecute.
            return true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Retrieves the license file installation path
        /// </summary>
        /// <returns>A string containing full path name</returns>
        public static string FetchInstallPath()
        {
            // Retrieve installation path.
            LicenseServerModel licenseModel = new LicenseServerModel();
            // Creates a new model instance on each call, while the rest of this class uses the
            // model's static members.
            return licenseModel.FetchLicenseInstallPath();
        }

        /// <summary>
        /// This function tests whether given license server is working fine or not.
        /// </summary>
        /// <param name="machineObject">Machine object containing all required properties.</param>
        /// <returns>Operation result.</returns>
        public string TestLicenseServer(Machine machineObject)
        {            
            // A null machine returns a failure message at once, without logging or changing the
            // busy flags.
            if (machineObject == null)
            {
                return "Test license server failed. Input is empty.";
            }
            IsWaiting = true;
            IsOkEnabled = false;
            string response = string.Empty;
            try
            {
                LicenseManagerLogger2.LogInfo("Test License Server started on " + machineObject.MachineName);
                // The model's response string is returned to the caller unchanged. It stays empty
                // only if the model returns empty.
                response = LicenseServerModel.TestLicenseServer(machineObject);
                LicenseManagerLogger2.LogInfo("Test License Server completed on " + machineObject.MachineName);
            }
            catch (UnauthorizedAccessException exception)
            {
                LicenseManagerLogger2.LogTrace("LicenseServerViewModel::TestLicenseServer():" + exception.Message + exception.StackTrace);
                throw;
            }
            finally
            {
                IsWaiting = false;
                IsOkEnabled = true;
            }
            return response;
        }

        /// <summary>
        /// This function is used to stop server.
        /// </summary>
        /// <param name="machineObject">Machine object containing all required properties.</param>
        /// <returns>Operation result.</returns>
        public bool StopServer(Machine machineObject)
        {
            // The busy flags are toggled even for a null machine. In that case the model is not
            // called and false is returned.
            IsWaiting = true;
            IsOkEnabled = false;
            bool retStatus = false;
            try
            {
                if (machineObject != null)
                {
                    // Unlike StopLicenseServerExecute, this method has no grid-changed event, no
                    // ControlsActiveStatus check and no tree refresh; the caller decides what to
                    // do with the bool.
                    retStatus = LicenseServerModel.StopServer(machineObject);
                }
            }
            catch (UnauthorizedAccessException exception)
            {
                LicenseManagerLogger2.LogTrace("LicenseServerViewModel::StopServer():" + exception.Message + exception.StackTrace);
                throw;
            }
            finally
            {
                IsWaiting = false;
                IsOkEnabled = true;
            }
            return retStatus;
        }

        /// <summary>
        /// This function is used to start server.
        /// </summary>
        /// <param name="machineObject">Machine object containing all required properties.</param>
        /// <returns>Operation result.</returns>
        public bool StartServer(Machine machineObject)
        {
            IsWaiting = true;
            IsOkEnabled = false;
            bool retStatus = false;
            try
            {
                if (machineObject != null)
                {
                    // Mirrors StopServer: a null machine yields false, and the busy flags are
                    // restored in finally even when the model throws.
                    retStatus = LicenseServerModel.StartServer(machineObject);
                }
            }
            catch (UnauthorizedAccessException exception)
            {
                LicenseManagerLogger2.LogTrace("LicenseServerViewModel::StartServer():" + exception.Message + exception.StackTrace);
                throw;
            }
            finally
            {
                IsWaiting = false;
                IsOkEnabled = true;
            }
            return retStatus;
        }

        #endregion
        #endregion
    }
}
