/*
 * Switches a machine between master mode and single-node mode for a WPF view through two commands.
 * The master path sets the local data service to start automatically, starts it, creates any
 * missing XML data files under the Data folder and asks MachineModel to make the machine a master.
 * The single-node path first checks eligibility, then stops the service, creates the same files
 * and asks SingleNodeModel to convert. Both paths share the status field, which DoesServiceExist,
 * StartService and StopService overwrite in turn, and both report through
 * ConfigurationModeEventHandler with a message string as sender. The constructor must run first
 * because it sets the application path and the Data path that every later step uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.IsolatedStorage;
using System.Management;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using ElleLix.Diagnostics;
using LicenseManagerEntity;
using LicenseManagerModel;

namespace LicenseManagerViewModel
{
    /// <summary>
    /// View Model class for Configuration Mode.
    /// </summary>
    public class ConfigurationModeViewModel : INotifyPropertyChanged
    {
        #region Constants

        /// <summary>
        /// Identity of the LicenseManagerViewModel
        /// </summary>
        private const string ComponentIdentityName = "LicenseManagerViewModel";
        #endregion

        #region Private Data Members

        /// <summary>
        /// DelegateCommand variable for LoadMasterMode
        /// </summary>
        private DelegateCommand loadMasterModeCommand;

        /// <summary>
        /// DelegateCommand variable for LoadSingleNode
        /// </summary>
        private DelegateCommand loadSingleNodeCommand;

        /// <summary>
        /// Handles ConfigurationMode EventHandler
        /// </summary>
        private EventHandler configurationModeEventHandler;

        /// <summary>
        /// Handles property changed event
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;

        /// <summary>
        /// Handles LicenseServerConfigGridCellValueChanged EventHandler
        /// </summary>
        private EventHandler licenseServerConfigGridCellValueChangedEventHandler;

        /// <summary>
        /// Store GridColumn Details based on User and assembly
        /// </summary>
        private IsolatedStorageFile storageGridColumnFile = IsolatedStorageFile.GetStore(
            IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);

        /// <summary>
        /// PC License Manager Data Path
        /// </summary>
        private string licenseManagerDataPath = string.Empty;

        /// <summary>
        /// Private instance of configuration modal
        /// </summary>    
        private ConfigurationModel configurationModel = null;

        /// <summary>
        /// Private variable for isWaiting labels
        /// </summary>
        private bool isWaiting = false;

        /// <summary>
        /// Private variable for Status. used to store the Status of LM Data Service
        /// </summary>
        private ServiceControllerStatus status = ServiceControllerStatus.Stopped;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ConfigrationMode class.
        /// </summary>
        public ConfigurationModeViewModel()
        {
            //Create an instance for Configuration Model
            configurationModel = new ConfigurationModel();

            // ApplicationRunningPath is static, so every user of LicenseManagerUtility sees this
            // value. It is set before the master data path is built and before the Data path below
            // is combined from it. For example, C:\ProgramData gives
            // C:\ProgramData\Ixvoto\LicenseManager\Data.
            LicenseManagerUtility.ApplicationRunningPath =
             Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
             "Ixvoto", "LicenseManager");

            // The base folder is created here so that later steps can create the Data subfolder
            // and write files beneath it without a missing parent directory.
            if (!Directory.Exists(LicenseManagerUtility.ApplicationRunningPath))
            {
                Directory.CreateDirectory(LicenseManagerUtility.ApplicationRunningPath);
            }

            // Do the following incase of Master Mode
            LicenseManagerUtility.BuildLicenseManagerMasterDataPath();

            // Build the Data path
            licenseManagerDataPath = Path.Combine(LicenseManagerUtility.ApplicationRunningPath, "Data");
            // Each error, info and start/stop entry written later by this class is tagged with the
            // component identity set here.
            LicenseManagerLogger2.LogSetIdentityName(ComponentIdentityName);  
        }
        #endregion
        #region Properties
        
        /// <summary>
        /// Gets or sets the IsWaiting Property for label
        /// </summary>
        public bool IsWaiting
        {
            // The getter only reads the backing field, so reading the property has no side
            // effects.
            get
            {
                return isWaiting;
            }

            set
            {
                isWaiting = value;
                // Notification is raised on every assignment, even when the value does not change,
                // so a bound label refreshes each time a command starts or ends.
                this.OnPropertyChanged("IsWaiting");
            }
        }

        /// <summary>
        /// Gets or Sets StorageGrid Column File
        /// </summary>
        public IsolatedStorageFile StorageGridColumnFile
        {
            get
            {
                // The store is opened once when the field is initialised, scoped to both the
                // current user and the calling assembly, so separate users get separate stores.
                return this.storageGridColumnFile;
            }

            set
            {
                // Replacing the store does not close the previous instance; whoever assigns a new
                // store owns the old one.
                this.storageGridColumnFile = value;
            }
        }

        /// <summary>
        /// Gets instance of the LoadMaster mode command
        /// </summary>
        public ICommand LoadmasterModeCommand
        {
            get
            {
                // The command is created lazily on first access and then cached, so every binding
                // shares the same instance.
                if (this.loadMasterModeCommand == null)
                {
                    // CanLoadMasterModeExecute always returns true, so the command is never
                    // disabled by this class.
                    this.loadMasterModeCommand = new DelegateCommand(
                        this.LoadMasterModeExecute,
                        this.CanLoadMasterModeExecute);
                }
                return this.loadMasterModeCommand;
            }
        }

        /// <summary>
        /// Gets instance of the LoadSingleNode mode command
        /// </summary>
        public ICommand LoadSingleNodeCommand
        {
            get
            {
                if (this.loadSingleNodeCommand == null)
                {
                    // Also created lazily and cached; its can-execute check always returns true as
                    // well.
                    this.loadSingleNodeCommand = new DelegateCommand(
                        this.LoadSingleNodeExecute,
                        this.CanLoadSingleNodeExecute);
                }
                return this.loadSingleNodeCommand;
            }
        }  

        #endregion
        #region Events

        /// <summary>
        /// added event handler for ConfiguratioMode Event
        /// </summary>
        public event EventHandler ConfigurationModeEventHandler
        {
            add
            {
                // The add accessor is lock-free: it reads the current delegate and builds a
                // combined copy. The copy is stored only if the field still holds the value that
                // was read.
                EventHandler handler = this.configurationModeEventHandler;
                EventHandler comparandHandler;
                do
                {
                    comparandHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(comparandHandler, value);
                    // CompareExchange returns the value the field held before the call. If another
                    // thread swapped the delegate in between, that value differs from
                    // comparandHandler and the loop retries with the fresh value. For example, if
                    // a read sees A and another thread stores A+B, the exchange fails, returns
                    // A+B, and the next pass combines onto A+B.
                    handler = Interlocked.CompareExchange<EventHandler>(
                    ref this.configurationModeEventHandler, newHandler, comparandHandler);
                }
                while (handler != comparandHandler);
            }

            remove
            {
                // Removal uses the same compare-and-retry loop. Removing a handler that was never
                // added leaves the delegate unchanged, and the exchange still succeeds.
                EventHandler handler = this.configurationModeEventHandler;
                EventHandler comparandHandler;
                do
                {
                    comparandHandler = handler;
                    // Delegate.Remove returns null when the last handler is removed, so the field
                    // can go back to null and the null checks before raising still hold.
                    EventHandler newHandler = (EventHandler)Delegate.Remove(comparandHandler, value);
                    handler = Interlocked.CompareExchange<EventHandler>(
                    ref this.configurationModeEventHandler, newHandler, comparandHandler);
                }
                while (handler != comparandHandler);
            }
        }
        
        /// <summary>
        /// Implements PropertyChanged Event in INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Same lock-free pattern as the other events, applied to the PropertyChanged field
                // that OnPropertyChanged reads.
                PropertyChangedEventHandler handler = this.propertyChanged;
                PropertyChangedEventHandler comparandHandler;
                do
                {
                    comparandHandler = handler;
                    PropertyChangedEventHandler newHandler =
                                (PropertyChangedEventHandler)Delegate.Combine(
                                comparandHandler, value);
                    handler = Interlocked.CompareExchange<PropertyChangedEventHandler>(
                    ref this.propertyChanged, newHandler, comparandHandler);
                }
                while (handler != comparandHandler);
            }

            remove
            {
                // Removal retries until no other thread has changed the field between the read and
                // the exchange.
                PropertyChangedEventHandler handler = this.propertyChanged;
                PropertyChangedEventHandler comparandHandler;
                do
                {
                    comparandHandler = handler;
                    PropertyChangedEventHandler newHandler =
                    (PropertyChangedEventHandler)Delegate.Remove(comparandHandler, value);
                    handler = Interlocked.CompareExchange<PropertyChangedEventHandler>(
                    ref this.propertyChanged, newHandler, comparandHandler);
                }
                while (handler != comparandHandler);
            }
        }

        /// <summary>
        /// added event handler for LicenseServerConfigGridCellValueChange Event
        /// </summary>
        public event EventHandler LicenseServerConfigGridCellValueChangedEventHandler
        {
            add
            {
                // This event is raised with an empty string as sender and null args at the start
                // of both commands, but only when MachineViewModel reports that a grid cell value
                // has changed.
                EventHandler handler = this.licenseServerConfigGridCellValueChangedEventHandler;
                EventHandler comparandHandler;
                do
                {
                    comparandHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(comparandHandler, value);
                    handler = Interlocked.CompareExchange<EventHandler>(
                    ref this.licenseServerConfigGridCellValueChangedEventHandler, newHandler, comparandHandler);
                }
                while (handler != comparandHandler);
            }

            remove
            {
                // Uses the same compare-and-retry removal as the other two events.
                EventHandler handler = this.licenseServerConfigGridCellValueChangedEventHandler;
                EventHandler comparandHandler;
                do
                {
                    comparandHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(comparandHandler, value);
                    handler = Interlocked.CompareExchange<EventHandler>(
                    ref this.licenseServerConfigGridCellValueChangedEventHandler, newHandler, comparandHandler);
                }
                while (handler != comparandHandler);
            }
        }  
        #endregion

        #region Public Methods

        /// <summary>
        ///  Get Configuration Mode
        /// </summary>
        /// <returns>Configration mode</returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Property creation is not required.", Scope = "Assembly")]
        [ExcludeFromCodeCoverage]
        public static string GetConfigurationMode()
        {
            // Reads the mode from the application-wide Properties dictionary. The
            // "IsClientOrMaster" key must already be set, because a missing key gives null and
            // ToString would then throw.
            return Application.Current.Properties["IsClientOrMaster"].ToString();
        }

        /// <summary>
        /// Creates registry entry for Client or Master or Installer mode
        /// </summary>
        /// <param name="mode">mode client or master</param>
        public void CreateModeRegistryEntry(string mode)
        {
            // Delegates directly to the model; this view model keeps no copy of the mode it
            // writes.
            configurationModel.CreateModeRegistryEntry(mode);
        }

        /// <summary>
        /// Creates Node configuration
        /// </summary>
        /// <param name="masterNodeName">Master node name</param>
        /// <param name="groupStatus">group status on master node</param>
        public void CreateNodeConfiguration(string masterNodeName, string groupStatus)
        {
            // Passes both values through unchanged to the configuration model.
            configurationModel.CreateNodeConfiguration(masterNodeName, groupStatus);
        }

        /// <summary>
        /// Stop the License manager DataService when the License Manager is configured
        /// as Single Node
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void StopService()
        {
            // The controller targets the local machine, and the using block releases its handle
            // even if Stop or the wait throws.
            using (ServiceController localService = new ServiceController("LicenseManagerDataService"))
            {
                // Status is captured first so that a service that is already stopped, or stopping,
                // is left alone and the field still records its state.
                this.status = localService.Status;
                // Only a starting or running service is stopped. A service in any other state,
                // such as paused, is left as it is.
                if (this.status.Equals(ServiceControllerStatus.StartPending) ||
                    this.status.Equals(ServiceControllerStatus.Running))
                {
                    localService.Stop();
                    // WaitForStatus without a timeout blocks the calling thread until the service
                    // reports Stopped. The refreshed status is then stored for callers to inspect.
                    localService.WaitForStatus(ServiceControllerStatus.Stopped);
                    this.status = localService.Status;
                }
            }

            // This entry is written whatever the service's starting state was, including when no
            // stop was needed.
            LicenseManagerLogger2.LogStartStop("LicenseManagerDataService stopped successfully.");
        }

        /// <summary>
        /// Store Service GridColumn Details to Isolated storage
        /// </summary>
        /// <param name="items">Gridcolumn details</param>
        public void IsolatedStorageForGridColum(IEnumerable<GridColumn> items)
        {
           // Forwards the column details to the model unchanged. No field of this class is used by
           // the forward.
           configurationModel.IsolatedStorageForGridColum(items);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Method to Change service startup mode
        /// </summary>
        /// <param name="serviceName">Service Name</param>
        /// <param name="startMode">Service start mode</param>
        [ExcludeFromCodeCoverage]
        private static void ChangeServiceStartupMode(string serviceName, string startMode)
        {
            // Builds a WMI object path that selects the Win32_Service instance by its Name key.
            string servicePath = "Win32_Service.Name='" + serviceName + "'";
            using (ManagementObject service = new ManagementObject(new ManagementPath(servicePath)))
            {
                // Fetches the input parameter block of the WMI ChangeStartMode method so the
                // StartMode value can be filled in before invoking it.
                ManagementBaseObject parameter = service.GetMethodParameters("ChangeStartMode");
                parameter["StartMode"] = startMode;
                try
                {
                    // The numeric result that WMI returns from ChangeStartMode is not read here;
                    // only exceptions are treated as failure.
                    service.InvokeMethod("ChangeStartMode", parameter, null);
                }
                catch (ManagementException managementException)
                {
                    LicenseManagerLogger2.LogError("ConfigurationModeViewModel:ChangeServiceStartupMode()" + 
                        managementException.Message + managementException.StackTrace);
                    // Both catch blocks log the message with the stack trace and then rethrow, so
                    // the caller's own handler still sees the original exception.
                    throw;
                }
                catch (Exception exception)
                {
                    LicenseManagerLogger2.LogError("ConfigurationModeViewModel:ChangeServiceStartupMode()" +
                       exception.Message + exception.StackTrace);
                    throw;
                }
            }
        }

        /// <summary>
        /// To Check If Machine can be configured to Single node
        /// </summary>
        /// <returns>True if Machine can be configured to Single node</returns>
        private static bool ValidToTurnAsSingleNode()
        {
            // With no running Application the method returns true without checking anything. The
            // extra check applies only when the stored mode is Client or empty; any other mode,
            // such as Master, also returns true.
            if (Application.Current != null && (GetConfigurationMode().Equals(ConfigurationModeType.Client.ToString())
            || string.IsNullOrEmpty(GetConfigurationMode())))
            {
                // SingleNodeModel decides whether other machines still depend on this one; a false
                // result blocks the single-node switch.
                if (!SingleNodeModel.CanTurnAsSingleNode())
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Executes load Master mode functionality
        /// </summary>
        private void LoadMasterModeExecute()
        {
            // Raising IsWaiting first lets the view show a waiting label for the whole synchronous
            // run; the finally block lowers it again.
            this.IsWaiting = true;
            bool isSuccess = false;
            string message = string.Empty;
            try
            {
                // Subscribers are told about a pending grid-cell change before any service work
                // begins, but only when both the flag is set and a handler exists.
                if (MachineViewModel.LicenseServerConfigGridCellValueChanged &&
                    this.licenseServerConfigGridCellValueChangedEventHandler != null)
                {
                    this.licenseServerConfigGridCellValueChangedEventHandler(string.Empty, null);
                }
                // Check if the service exists.
                if (DoesServiceExist("LicenseManagerDataService", Environment.MachineName))
                {                  
                    // The start mode is set to Automatic before the service is started, so the
                    // service also comes up after a reboot. A WMI failure here is logged and
                    // rethrown.
                    ChangeServiceStartupMode("LicenseManagerDataService", "Automatic");           

                    // Service Control for Adding Service for Master Node
                    this.StartService();

                    // StartService leaves status as Running after a wait, or unchanged if the
                    // service was neither stopped nor stopping. Any other result, such as Paused,
                    // logs and returns early; the finally block still runs, but isSuccess stays
                    // false, so no configuration event is raised.
                    if (this.status != ServiceControllerStatus.StartPending && this.status != ServiceControllerStatus.Running)
                    {
                        LicenseManagerLogger2.LogInfo(message + "Failed to start the service.");
                        return;
                    }

                    // Reaching this line means the status is StartPending or Running, so isSuccess
                    // is set to true here.
                    if (this.status.Equals(ServiceControllerStatus.StartPending) ||
                        this.status.Equals(ServiceControllerStatus.Running))
                    {
                        isSuccess = true;
                    }

                    // The Data folder is created before the data files are written into it, since
                    // XmlTextWriter needs the directory to exist.
                    if (!Directory.Exists(this.licenseManagerDataPath))
                    {
                        Directory.CreateDirectory(this.licenseManagerDataPath);
                    }

                    // Missing data files are created with their default content before
                    // MachineModel converts the machine, and any read-only flags are then cleared.
                    this.ValidateDataFilesForLicenseManager();               

                    // The model is disposed as soon as TurnAsMaster returns, and its returned text
                    // becomes the message sent to subscribers.
                    using (MachineModel machineModel = new MachineModel())
                    {
                        message = machineModel.TurnAsMaster();
                    }                    
                }
                else
                {
                    // When the service is not installed, the method logs this and skips the master
                    // conversion entirely; isSuccess stays false.
                    LicenseManagerLogger2.LogInfo(message + "Service is not installed");
                    this.IsWaiting = false;
                }
            }
            catch (InvalidOperationException)
            {
                // Setting isSuccess here means the finally block still raises the configuration
                // event, with this failure text as the sender.
                isSuccess = true;
                message = "Failed to start the License Manager Data Service";
            }
            catch (Exception exception)
            {
                LicenseManagerLogger2.LogError("ConfigurationModeViewModel:LoadMasterModeExecute()" + 
                    exception.Message + exception.StackTrace);
                // Any other exception is logged and rethrown; the finally block runs before it
                // propagates.
                throw;
            }
            finally
            {
                // This entry and the reset of IsWaiting happen on every exit path, including the
                // early return and a rethrow.
                LicenseManagerLogger2.LogInfo("License Manager is configured as Master Node.");
                this.IsWaiting = false;

                // Subscribers are notified only when isSuccess is true, which is either after the
                // service started or after an InvalidOperationException.
                if (this.configurationModeEventHandler != null && isSuccess)
                {                   
                    this.configurationModeEventHandler(message, null);
                }
            }
        }

        /// <summary>
        /// Executes LoadSingle Node functionality
        /// </summary>
        private void LoadSingleNodeExecute()
        {
            // IsWaiting goes true at the start and is set back to false in the finally block,
            // whatever the outcome.
            this.IsWaiting = true;
            string message = string.Empty;
            try
            {
                // The eligibility check runs before anything else, so a refused switch changes
                // neither the service nor any files.
                if (!ValidToTurnAsSingleNode())
                {
                    message = "Other machines are configured to this License Manager Master. Hence this can't be configured as Single Node.";
                    // Returning here still runs the finally block, which passes this refusal text
                    // to subscribers as the message.
                    return;
                }
                // As in the master path, a pending grid-cell change is announced before the
                // service is touched.
                if (MachineViewModel.LicenseServerConfigGridCellValueChanged &&
                    this.licenseServerConfigGridCellValueChangedEventHandler != null)
                {
                    this.licenseServerConfigGridCellValueChangedEventHandler(string.Empty, null);
                }

                // Check if the service exists and if so stop it.
                if (DoesServiceExist("LicenseManagerDataService", Environment.MachineName))
                {
                    // DoesServiceExist has just refreshed status, and StopService reads the status
                    // again itself before deciding to stop.
                    this.StopService();                    
                }
                else
                {
                    // Unlike the master path, a missing service does not end the method; files are
                    // still created and the conversion still runs.
                    LicenseManagerLogger2.LogInfo(message + "Service is not installed");
                    this.IsWaiting = false;
                }

                // The Data folder is ensured before file creation for the same reason as in the
                // master path.
                if (!Directory.Exists(this.licenseManagerDataPath))
                {
                    Directory.CreateDirectory(this.licenseManagerDataPath);
                }

                // The files must exist before SingleNodeModel runs, because RemoveReadOnly reads
                // the attributes of all nine files.
                this.ValidateDataFilesForLicenseManager();

                using (SingleNodeModel singleNodeModel = new SingleNodeModel())
                {
                    // Invalid server entries are removed before TurnAsSingleNode runs, and
                    // TurnAsSingleNode's return value becomes the message sent to subscribers.
                    singleNodeModel.RemoveInvalidServicesRelatedServerMachines();
                    message = singleNodeModel.TurnAsSingleNode();
                }
            }
            catch (InvalidOperationException serviceControllerException)
            {
                // An InvalidOperationException is only logged, and the method does not rethrow it.
                // The finally block then raises the event with whatever message was set before the
                // failure, which may be empty.
                LicenseManagerLogger2.LogInfo(serviceControllerException.Message);
            }
            catch (Exception exception)
            {
                LicenseManagerLogger2.LogError("ConfigurationModeViewModel: LoadSingleNodeExecute()" + 
                    exception.Message + exception.StackTrace);
                throw;
            }
            finally
            {
                // The finally block always logs this entry and notifies subscribers, including
                // after the eligibility refusal.
                LicenseManagerLogger2.LogInfo("License Manager is configured as Single Node.");
                if (this.configurationModeEventHandler != null)
                {                   
                    // The main message is sent first; the license checks below add further
                    // notifications only when a handler is attached.
                    this.configurationModeEventHandler(message, null);

                    // Check if there is invalid license if so look for validation messagebox
                    if (MachineModel.IsContainsInvalidlicense)
                    {
                        // Here the sender is a FileType value instead of a string, so subscribers
                        // must check the sender's type to tell the notifications apart.
                        this.configurationModeEventHandler(FileType.InvalidLicense, null);
                    }
                    
                    // Check if there is Expired license if so look for Expired validation messagebox
                    if (ImportLicenseModel.IsContainsExpiredlicense)
                    {
                        // Both license flags are checked independently, so one run can raise up to
                        // three notifications in a row.
                        this.configurationModeEventHandler(FileType.ExpiredLicense, null);
                    }
                }

                // IsWaiting is lowered after all notifications, so the waiting label stays visible
                // while subscribers handle them.
                this.IsWaiting = false;
            }
        }

        /// <summary>
        /// Implements OnPropertyChanged of INotifyPropertyChanged's Interface
        /// </summary>
        /// <param name="propertyName">value of PropertyName</param>
        private void OnPropertyChanged(string propertyName)
        {
            // The field is read once for the null check and again for the call. A concurrent
            // removal between the two reads is not guarded against here.
            if (this.propertyChanged != null)
            {
                this.propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Command load Master Mode
        /// </summary>
        /// <returns>always returns true</returns>
        private bool CanLoadMasterModeExecute()
        {
            // Always true, so the master command is always enabled.
            return true;
        }

        /// <summary>
        /// Command load single Mode
        /// </summary>
        /// <returns>always returns true</returns>
        private bool CanLoadSingleNodeExecute()
        {
            // Always true, so the single-node command is always enabled.
            return true;
        }

        /// <summary>
        /// Check if Service exists in the machine
        /// </summary>
        /// <param name="serviceName">Service Name</param>
        /// <param name="machineName">Machine Name</param>
        /// <returns>returns true if service exists in the machine</returns>        
        [ExcludeFromCodeCoverage]
        private bool DoesServiceExist(string serviceName, string machineName)
        {
            ServiceController serviceController = null;
            try
            {
                // Constructing the controller does not contact the service manager; the existence
                // check happens when Status is read below.
                serviceController = new ServiceController(serviceName, machineName);
                // Reading Status throws InvalidOperationException when the service is not
                // installed, and on success the current state is stored in the shared status
                // field.
                this.status = serviceController.Status;
                return true;
            }
            catch (InvalidOperationException)
            {
                // Only InvalidOperationException is treated as "not installed"; any other
                // exception propagates to the command method.
                return false;
            }
            finally
            {
                // We will release the resources
                if (serviceController != null)
                {
                    // The controller is disposed on both the true and the false path, because the
                    // finally block runs after either return.
                    serviceController.Dispose();
                } 
            }   
        }

        /// <summary>
        /// Start License Manager Data Service
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void StartService()
        {
            ////To start the service
            using (ServiceController localService = new ServiceController("LicenseManagerDataService"))
            {
                // StartService reads Status again instead of relying on the value DoesServiceExist
                // stored, so the decision uses the latest state.
                this.status = localService.Status;
                // Only a stopped or stopping service is started. A service that is already running
                // or starting keeps its current status, which LoadMasterModeExecute then accepts.
                if (this.status.Equals(ServiceControllerStatus.Stopped) ||
                    this.status.Equals(ServiceControllerStatus.StopPending))
                {
                    localService.Start();
                    // Waits with no timeout until the service reports Running. If the service
                    // cannot start, the wait continues to block.
                    localService.WaitForStatus(ServiceControllerStatus.Running);
                    this.status = localService.Status;
                }
            }

            // This entry is written even when no start was attempted because the service was
            // already running.
            LicenseManagerLogger2.LogStartStop("LicenseManagerDataService started successfully.");
        }
        
        /// <summary>
        /// To Validate Data Files for License Manager
        /// </summary>
        private void ValidateDataFilesForLicenseManager()
        {
            // To create machine file if it is not available
            // And Validate by adding default site
            if (!File.Exists(Path.Combine(
                this.licenseManagerDataPath, "Machines.xml")))
            {
                // Each file is written only if it is missing, so existing data is never
                // overwritten. Running either command again leaves earlier edits intact.
                using (XmlTextWriter textWriter = new XmlTextWriter(
                    Path.Combine(this.licenseManagerDataPath, "Machines.xml"), Encoding.UTF8))
                {
                    textWriter.Formatting = Formatting.Indented;
                    textWriter.WriteStartDocument();
                    // Machines.xml starts with a root All element that holds a single Site element
                    // named Site01.
                    textWriter.WriteStartElement("All");
                    textWriter.WriteStartElement("Site");
                    // The Site element is closed explicitly. WriteEndDocument then closes the
                    // still-open All root.
                    textWriter.WriteAttributeString("Name", "Site01");
                    textWriter.WriteEndElement();
                    textWriter.WriteEndDocument();
                }
            }

            // To create license component file if it is not available
            if (!File.Exists(Path.Combine(
                this.licenseManagerDataPath, "LicenseComponents.xml")))
            {
                // The components file starts as an empty License root element.
                using (XmlTextWriter textWriter = new XmlTextWriter(
                    Path.Combine(this.licenseManagerDataPath, "LicenseComponents.xml"), Encoding.UTF8))
                {
                    textWriter.Formatting = Formatting.Indented;
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("License");
                    textWriter.WriteEndElement();
                    textWriter.WriteEndDocument();
                }
            }

            // To create machine license file if it is not available
            if (!File.Exists(Path.Combine(
                this.licenseManagerDataPath, "MachineLicenses.xml")))
            {
                // The machine licenses file starts as an empty MachineLicenses root element.
                using (XmlTextWriter textWriter = new XmlTextWriter(
                    Path.Combine(this.licenseManagerDataPath, "MachineLicenses.xml"), Encoding.UTF8))
                {
                    textWriter.Formatting = Formatting.Indented;
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("MachineLicenses");
                    textWriter.WriteEndElement();
                    textWriter.WriteEndDocument();
                }
            }

            // To create Comment file if it is not available
            if (!File.Exists(Path.Combine(
                this.licenseManagerDataPath, "Comment.xml")))
            {
                // The comments file starts as an empty Comments root element.
                using (XmlTextWriter textWriter = new XmlTextWriter(
                    Path.Combine(this.licenseManagerDataPath, "Comment.xml"), Encoding.UTF8))
                {
                    textWriter.Formatting = Formatting.Indented;
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("Comments");
                    textWriter.WriteEndElement();
                    textWriter.WriteEndDocument();
                }
            }

            // To create license groups file if it is not available
            if (!File.Exists(Path.Combine(
                this.licenseManagerDataPath, "LicenseGroups.xml")))
            {
                // LicenseGroups.xml starts with one Group named Default Group under the Groups
                // root.
                using (XmlTextWriter textWriter = new XmlTextWriter(
                    Path.Combine(this.licenseManagerDataPath, "LicenseGroups.xml"), Encoding.UTF8))
                {
                    textWriter.Formatting = Formatting.Indented;
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("Groups");
                    textWriter.WriteStartElement("Group");
                    textWriter.WriteAttributeString("Name", "Default Group");
                    // ParentGroup is closed immediately, so it is empty. Group and Groups stay
                    // open until WriteEndDocument closes them.
                    textWriter.WriteStartElement("ParentGroup");
                    textWriter.WriteEndElement();
                    // WriteEndDocument closes every element still open, which produces
                    // </Group></Groups> here.
                    textWriter.WriteEndDocument();
                }
            }

            // To create LicenseServerConfiguration file if it is not available
            if (!File.Exists(Path.Combine(
              this.licenseManagerDataPath, "LicenseServerConfiguration.xml")))
            {
                // The license server configuration file starts as an empty root element of the
                // same name.
                using (XmlTextWriter textWriter = new XmlTextWriter(
                  Path.Combine(this.licenseManagerDataPath, "LicenseServerConfiguration.xml"), Encoding.UTF8))
                {
                    textWriter.Formatting = Formatting.Indented;
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("LicenseServerConfiguration");
                    textWriter.WriteEndElement();
                    textWriter.WriteEndDocument();
                }
            }

            // To create license notifier file if it is not available
            if (!File.Exists(Path.Combine(
            this.licenseManagerDataPath, "LicenseNotifier.xml")))
            {
                // The notifier file records the creation day as its initial LastUpdated value.
                using (XmlTextWriter textWriter = new XmlTextWriter(
                 Path.Combine(this.licenseManagerDataPath, "LicenseNotifier.xml"), Encoding.UTF8))
                {
                    textWriter.Formatting = Formatting.Indented;
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("Notifier");
                    textWriter.WriteStartElement("LastUpdated");
                    // ToShortDateString formats the date with the current culture, so the stored
                    // text depends on the machine's regional settings.
                    textWriter.WriteAttributeString(
                        "DateTime", DateTime.Now.ToShortDateString());
                    textWriter.WriteEndElement();
                    textWriter.WriteEndDocument();
                }
            }

            // To Create LicenseConfiguration.xml file for Server
            if (!File.Exists(Path.Combine(this.licenseManagerDataPath, "LicenseConfiguration.xml")))
            {
                // LicenseConfiguration.xml starts with a single setting under the Configuration
                // root.
                using (XmlTextWriter textWriter = new XmlTextWriter(
                 Path.Combine(
                this.licenseManagerDataPath, "LicenseConfiguration.xml"), Encoding.UTF8))
                {
                    textWriter.Formatting = Formatting.Indented;
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("Configuration");

                    // The element name is kept exactly as written, and its initial text value is
                    // "False".
                    textWriter.WriteStartElement("AllowMultilpleInstallation");
                    textWriter.WriteValue("False");
                    textWriter.WriteEndElement();

                    textWriter.WriteEndDocument();
                }
            }
            
            // To create ZaldelinLicenseServerConfiguration file if it is not available
            if (!File.Exists(Path.Combine(
              this.licenseManagerDataPath, "ZaldelinLicenseServerConfiguration.xml")))
            {
                // The last server configuration file also starts as an empty root element named
                // after the file.
                using (XmlTextWriter textWriter = new XmlTextWriter(
                  Path.Combine(this.licenseManagerDataPath, "ZaldelinLicenseServerConfiguration.xml"), Encoding.UTF8))
                {
                    textWriter.Formatting = Formatting.Indented;
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("ZaldelinLicenseServerConfiguration");
                    textWriter.WriteEndElement();
                    textWriter.WriteEndDocument();
                }
            }

            // RemoveReadOnly runs only after all nine files are ensured to exist, because reading
            // the attributes of a missing file throws.
            this.RemoveReadOnly();
        }
       
        /// <summary>
        /// To Remove Read Only attribute on each file .
        /// </summary>
        private void RemoveReadOnly()
        {           
            // The list names the same nine files that ValidateDataFilesForLicenseManager creates,
            // so the two lists must be changed together.
            List<string> filesList = new List<string>();

            // Add File name to list
            filesList.Add(Path.Combine(this.licenseManagerDataPath, "Machines.xml"));
            filesList.Add(Path.Combine(this.licenseManagerDataPath, "Comment.xml"));
            filesList.Add(Path.Combine(this.licenseManagerDataPath, "LicenseComponents.xml"));
            filesList.Add(Path.Combine(this.licenseManagerDataPath, "MachineLicenses.xml"));
            filesList.Add(Path.Combine(this.licenseManagerDataPath, "LicenseGroups.xml"));
            filesList.Add(Path.Combine(this.licenseManagerDataPath, "LicenseServerConfiguration.xml"));
            filesList.Add(Path.Combine(this.licenseManagerDataPath, "LicenseNotifier.xml"));
            filesList.Add(Path.Combine(this.licenseManagerDataPath, "LicenseConfiguration.xml"));
            filesList.Add(Path.Combine(this.licenseManagerDataPath, "ZaldelinLicenseServerConfiguration.xml"));

            // check read only file if so remove read only property
            foreach (string fileName in filesList)
            {
                // The ReadOnly bit is tested with a mask, so other attribute flags do not affect
                // the result. For example, ReadOnly|Archive masked with ReadOnly gives ReadOnly,
                // so the test is true.
                bool isReadOnlyFile =
                    (File.GetAttributes(fileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
                if (isReadOnlyFile)
                {
                    // Clearing only the ReadOnly bit keeps every other attribute, such as Archive
                    // or Hidden, unchanged.
                    File.SetAttributes(fileName, File.GetAttributes(fileName) & ~FileAttributes.ReadOnly);
                }
            }
        }
        #endregion
    }
}
