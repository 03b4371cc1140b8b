/*
 * Backs the wizard's opening choice between working on this machine, on multiple machines, or in
 * advanced mode, and keeps that choice in an XML preferences file in user- and assembly-scoped
 * isolated storage. The constructor reads the file, or creates a default one when it is absent.
 * The mode commands and ItemChangedCommand rewrite the whole file from the current IsChecked and
 * mode values. When no configuration mode exists yet, the machine commands create a node
 * configuration and load master or single-node mode through a ConfigurationModeViewModel, then
 * raise SingleNodeWizardModeEventHandler. Static helpers build prompt texts around
 * MachineSelectionViewModel.SelectedMachineInWizard and collect the licenses assigned to one
 * machine.
 */
namespace LicenseManagerViewModel
{
   using System;
   using System.Collections;
   using System.Collections.Generic;
   using System.Collections.ObjectModel;
   using System.ComponentModel;
   using System.Diagnostics;
   using System.Diagnostics.CodeAnalysis;
   using System.Globalization;
   using System.IO;
   using System.IO.IsolatedStorage;
   using System.Linq;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Input;
   using System.Xml;
   using System.Xml.Linq;

    /// <summary>
    /// Wizard Mode ViewModel.
    /// </summary>
    public class WizardModeViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// isChecked Field.
        /// </summary>
        private bool isChecked;

        /// <summary>
        /// isWizardMode Field.
        /// </summary>
        private bool isWizardMode;

        /// <summary>
        /// wizardViewType Field.
        /// </summary>
        private bool wizardViewType;

        /// <summary>
        /// wizardModeType Field.
        /// </summary>
        private string wizardModeType;

        /// <summary>
        ///  DelegateCommand singleMachineCommand declaration.
        /// </summary>
        private DelegateCommand singleMachineCommand;

        /// <summary>
        ///  DelegateCommand multipleMachineCommand declaration.
        /// </summary>
        private DelegateCommand multipleMachineCommand;

        /// <summary>
        ///  DelegateCommand advancedModeCommand declaration.
        /// </summary>
        private DelegateCommand advancedModeCommand;

        /// <summary>
        /// DelegateCommand itemChangedCommand Declaration.
        /// </summary>
        private DelegateCommand itemChangedCommand;

        /// <summary>
        /// configModelObject Field.
        /// </summary>
        private ConfigurationModeViewModel configModelObject;

        /// <summary>
        /// storageFile Field.
        /// </summary>
        private IsolatedStorageFile storageFile = IsolatedStorageFile.GetStore(IsolatedStorageScope.Assembly | IsolatedStorageScope.User, null, null);

        /// <summary>
        /// Initializes a new instance of the WizardModeViewModel class.
        /// </summary>
        public WizardModeViewModel()
        {
            // The storageFile field initializer has already run, so StorageFile is usable here.
            // When the file is created rather than read, no field is set: wizardModeType stays
            // null and isChecked stays false until a later read or command.
            this.IsolatedStorageForWizard();
            this.configModelObject = new ConfigurationModeViewModel();
        }

        /// <summary>
        /// SingleNodeWizardModeEventHandler creation.        
        /// </summary>
        public event EventHandler SingleNodeWizardModeEventHandler;

        /// <summary>
        /// Gets or sets PropertyChangedEventHandler events.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when a license server configuration grid cell value has changed before leaving the wizard selection.
        /// </summary>
        public event EventHandler LicenseServerConfigGridCellValueChangedEventHandler;

        /// <summary>
        /// Gets or sets the data grid checked field.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return this.isChecked;
            }

            set
            {
                // Setting the value does not write to storage. It is persisted only when
                // ItemChangedCommand or a mode command calls IsolatedStorageUpdate, which writes
                // IsChecked as the Type attribute.
                this.isChecked = value;

                // Raised on every set, even when the value is unchanged.
                this.OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Gets or sets IsWizardMode property.
        /// </summary>
        public bool IsWizardMode
        {
            get
            {
                return isWizardMode;
            }

            set
            {
                this.isWizardMode = value;
                // Like IsChecked, this raises a change notification on every set.
                this.OnPropertyChanged("IsWizardMode");
            }
        }

        /// <summary>
        /// Gets or sets the isolated storage file holding the wizard preferences.
        /// </summary>
        public IsolatedStorageFile StorageFile
        {
            // Replacing the store redirects every later read and write of the preferences file.
            // The constructor has already used the initial store by then.
            get { return this.storageFile; }
            set { this.storageFile = value; }
        }

        /// <summary>
        /// Gets or sets WizardViewType property
        /// </summary>
        public bool WizardViewType
        {
            // Filled from the Type attribute by IsolatedStorageRead. The setter raises no
            // PropertyChanged, so bound views are not told about changes.
            get { return this.wizardViewType; }
            set { this.wizardViewType = value; }
        }

        /// <summary>
        /// Gets or sets WizardModeType property
        /// </summary>
        public string WizardModeType
        {
            get
            {
                // Holds "Single" or "Multiple" as set by the two machine commands, or whatever
                // Mode the file contained. It is null after a fresh file is created.
                return this.wizardModeType;
            }

            set
            {
                // No notification is raised. The value reaches storage as the Mode attribute on
                // the next IsolatedStorageUpdate.
                this.wizardModeType = value;
            }
        }

        /// <summary>
        /// Gets SingleMachineCommand property
        /// </summary>
        public ICommand SingleMachineCommand
        {
            get
            {                
                // Each command is created on first access and cached, so every binding gets the
                // same instance. All four use SelectCommandCanExecute and are therefore always
                // enabled.
                if (this.singleMachineCommand == null)
                {
                    this.singleMachineCommand = new DelegateCommand(this.WorkWithThisMachine, this.SelectCommandCanExecute);
                }

                return this.singleMachineCommand;
            }
        }

        /// <summary>
        /// Gets MultipleMachineCommand property
        /// </summary>
        public ICommand MultipleMachineCommand
        {
            get
            {
                if (this.multipleMachineCommand == null)
                {
                    this.multipleMachineCommand = new DelegateCommand(this.WorkWithMultipleMachines, this.SelectCommandCanExecute);
                }

                return this.multipleMachineCommand;
            }
        }       

        /// <summary>
        /// Gets AdvancedModeCommand property
        /// </summary>
        public ICommand AdvancedModeCommand
        {
            get
            {
                if (this.advancedModeCommand == null)
                {
                    this.advancedModeCommand = new DelegateCommand(this.LaunchAdvancedMode, this.SelectCommandCanExecute);
                }

                return this.advancedModeCommand;
            }
        }

        /// <summary>
        /// Gets ItemChangedCommand property which issues update to local storage.
        /// </summary>
        public ICommand ItemChangedCommand
        {
            get
            {
                if (this.itemChangedCommand == null)
                {
                    // Executing this command rewrites the preferences file, so a checkbox change
                    // is saved as soon as the bound item changes.
                    this.itemChangedCommand = new DelegateCommand(this.ChangeItemExecute, this.SelectCommandCanExecute);
                }

                return this.itemChangedCommand;
            }
        }

        /// <summary>
        /// This method is used to configure the application as Standalone 
        /// from Wizard depending on whether the configuration XML file exists or not
        /// </summary>
        public static void StorePersistenceValue()
        {
            // Called by the machine commands only when
            // ConfigurationModeViewModel.GetConfigurationMode returns null or empty. It runs
            // before master or single-node mode is loaded.
            LicenseManagerModel.ConfigurationModel configurationModel = new LicenseManagerModel.ConfigurationModel();
            // Passes an empty string and the name of the None visibility value ("None"), not the
            // enum itself.
            configurationModel.CreateNodeConfiguration(string.Empty, LicenseManagerEntity.LicenseGroupVisibleType.None.ToString());
        }

        /// <summary>
        /// FetchAssignedLicenses method
        /// </summary>
        /// <param name="machineName">machineName parameter</param>
        /// <returns>Returns Observable collection</returns>
        public static ObservableCollection<LicenseManagerEntity.LicenseNode> FetchAssignedLicenses(string machineName)
        {
            ObservableCollection<LicenseManagerEntity.LicenseNode> licenseNodeList;
            ObservableCollection<LicenseManagerEntity.LicenseNode> aiList;
            ObservableCollection<LicenseManagerEntity.Machine> machineList;            
            
            //// Fetching all license nodes from the database and storing in ManageDataModel
            FetchAllLicenses();

            // FetchAllLicenses assigns AssignedLicenses only when the database returns a non-null
            // sequence. This value may therefore be null, which yields an empty result, or left
            // over from an earlier call.
            if (LicenseManagerModel.ManageDataModel.AssignedLicenses == null)
            {
                licenseNodeList = new ObservableCollection<LicenseManagerEntity.LicenseNode>();
            }
            else
            {
                // Non-Ai licenses are kept when their MachinesList contains the plain machine
                // name.
                licenseNodeList = new ObservableCollection<LicenseManagerEntity.LicenseNode>(LicenseManagerModel.ManageDataModel.AssignedLicenses.Where(a => a.MachinesList.Contains(machineName) && !a.LicenseType.Equals(LicenseManagerEntity.MachineOrLicenseType.Ai)));

                // Ai licenses are gathered for every machine here. They are narrowed below by
                // matching them against this machine's Ai service records.
                aiList = new ObservableCollection<LicenseManagerEntity.LicenseNode>(
                    LicenseManagerModel.ManageDataModel.AssignedLicenses.Where(a => a.LicenseType.Equals(LicenseManagerEntity.MachineOrLicenseType.Ai)));

                if (aiList.Count > 0)
                {
                    // Ai licenses are not referenced by the bare machine name. Each one needs a
                    // machine record of node type Ai with the same name, so the machine table is
                    // read only when at least one Ai license exists.
                    machineList = null;
                    using (LicenseManagerModel.MachineDataModel machineModel = new LicenseManagerModel.MachineDataModel())
                    {
                        ObservableCollection<LicenseManagerEntity.Machine> allMachines = machineModel.FetchAllMachineNodes();
                        machineList = new ObservableCollection<LicenseManagerEntity.Machine>(allMachines.Where(a => a.MachineName.Equals(machineName) && a.NodeType.Equals(LicenseManagerEntity.MachineOrLicenseType.Ai)));
                    }

                    if (machineList != null && machineList.Count > 0)
                    {
                        foreach (LicenseManagerEntity.Machine item in machineList)
                        {                            
                            // An Ai license matches when its MachinesList contains "name(service)"
                            // and its LicenseServerVersion contains the record's ServiceVersion.
                            // For example, machine HOST1 with service SvcA must appear as
                            // "HOST1(SvcA)".
                            IEnumerable<LicenseManagerEntity.LicenseNode> licNodes = aiList.Where(a => a.MachinesList.Contains(item.MachineName + "(" + item.ServiceName + ")") &&
                                a.LicenseServerVersion.Contains(item.ServiceVersion));

                            // licNodes is a deferred query. ToList evaluates it once for the
                            // count, and the foreach below evaluates it again.
                            if (licNodes != null && licNodes.ToList().Count > 0)
                            {
                                {
                                    foreach (LicenseManagerEntity.LicenseNode licenseNode in licNodes)
                                    {
                                        // Results are appended without removing duplicates. A
                                        // license that matches two service records of the same
                                        // machine is added once for each record.
                                        licenseNodeList.Add(licenseNode);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return licenseNodeList;
        }

        /// <summary>
        /// UpgradeLicenseString method
        /// </summary> 
        /// <returns>Returns string</returns>
        public static string UpgradeLicenseString()
        {           
            // These helpers read the static SelectedMachineInWizard when called, so they reflect
            // whichever machine was selected last. WorkWithThisMachine sets it to the local name,
            // and WorkWithMultipleMachines leaves it unchanged. Environment.NewLine splits each
            // message into two lines.
            return string.Format(CultureInfo.CurrentCulture, "Remove the licenses from {0} and replace them with the newer version {1}of the license.", MachineSelectionViewModel.SelectedMachineInWizard, Environment.NewLine);
        }

        /// <summary>
        /// AppendLicenseString method
        /// </summary>       
        /// <returns>Returns string</returns>        
        public static string AppendLicenseString()
        {           
            // Here the argument order is reversed: {0} is the line break and {1} is the machine
            // name.
            return string.Format(CultureInfo.CurrentCulture, "Add the new license to the existing license(s). If you want to order the licenses {0}on {1} you can use \"Advanced\" mode.", Environment.NewLine, MachineSelectionViewModel.SelectedMachineInWizard);
        }

        /// <summary>
        /// LicenseFileSelectionHeader method
        /// </summary>        
        /// <returns>Returns string</returns>        
        public static string LicenseFileSelectionHeader()
        {
            return string.Format(CultureInfo.CurrentCulture, "Select the license(s) to be installed on {0}", MachineSelectionViewModel.SelectedMachineInWizard);
        }

        /// <summary>
        /// ReplaceLicenseString method
        /// </summary>        
        /// <returns>Returns string</returns>        
        public static string ReplaceLicenseString()
        {
            return string.Format(CultureInfo.CurrentCulture, "Remove the licenses from {0} and replace them with the new license.", MachineSelectionViewModel.SelectedMachineInWizard);
        }

        /// <summary>
        /// RemoveLicenseString method
        /// </summary>   
        /// <returns>Returns string</returns>        
        public static string RemoveLicenseString()
        {
            return string.Format(CultureInfo.CurrentCulture, "Uninstall the license(s) from {0} so they can be used on {1}another machine.", MachineSelectionViewModel.SelectedMachineInWizard, Environment.NewLine);
        }

        /// <summary>
        /// ImportLicenseString method
        /// </summary>       
        /// <returns>Returns string</returns>        
        public static string ImportLicenseString()
        {
            return string.Format(CultureInfo.CurrentCulture, "Copy a license from media or ZIP file to {0} This {1}includes appending and upgrading licenses.", MachineSelectionViewModel.SelectedMachineInWizard, Environment.NewLine);
        }

        /// <summary>
        /// ImportNoLicenseString method
        /// </summary>
        /// <returns>Returns string</returns>        
        public static string ImportNoLicenseString()
        {            
            return string.Format(CultureInfo.CurrentCulture, "There are no licenses installed on {0}", MachineSelectionViewModel.SelectedMachineInWizard);
        }

        /// <summary>
        /// LeaveActiveLicenseString method
        /// </summary>        
        /// <returns>Returns string</returns>        
        public static string LeaveActiveLicenseString()
        {           
            return string.Format(CultureInfo.CurrentCulture, "The new license will be copied to {0}, but not active. To active the {1}license, use \"Advanced\" mode.", MachineSelectionViewModel.SelectedMachineInWizard, Environment.NewLine);
        }

        /// <summary>
        /// AbortOperationString method
        /// </summary>
        /// <returns>Returns string</returns>        
        public static string AbortOperationString()
        {            
            return string.Format(CultureInfo.CurrentCulture, "Leave the existing license(s) active on {0}", MachineSelectionViewModel.SelectedMachineInWizard);
        }

        /// <summary>
        /// UpgradeLicenseWizardString method
        /// </summary>
        /// <returns>Returns string</returns>        
        public static string UpgradeLicenseWizardString()
        {            
            return string.Format(CultureInfo.CurrentCulture, "This license's serial number is already installed on {0}.{1}What would you like to do?", MachineSelectionViewModel.SelectedMachineInWizard, Environment.NewLine);
        }

        /// <summary>
        /// UpdateLicenseWizardString method
        /// </summary>
        /// <returns>Returns string</returns>        
        public static string UpdateLicenseWizardString()
        {            
            return string.Format(CultureInfo.CurrentCulture, "A license is already installed in {0}.{1}What would you like to do?", MachineSelectionViewModel.SelectedMachineInWizard, Environment.NewLine);
        }

        /// <summary>
        /// RemoveLicenseWizardString method
        /// </summary>
        /// <returns>Returns string</returns>        
        public static string RemoveLicenseWizardString()
        {
            return string.Format(CultureInfo.CurrentCulture, "You are about to uninstall license(s) from {0}.{1}What would you like to do?", MachineSelectionViewModel.SelectedMachineInWizard, Environment.NewLine);
        }

        /// <summary>
        /// IsolatedStorage Wizard to get preferences
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void IsolatedStorageForWizard()
        {
            // Only IOException is caught here. Any other exception from the store or the XML
            // writer propagates out of the constructor.
            try
            {
                //// if the configuration XML file doesn't exist it will be created and 
                //// if exists read the properties stored in configuration XML file

                if (StorageFile.FileExists("LicenseManagerConfiguration.xml"))
                {
                    // Reading fills isChecked, wizardViewType and wizardModeType from the existing
                    // file.
                    this.IsolatedStorageRead();
                }
                else
                {
                    // FileMode.Create writes the default document: a LicenseManager root with
                    // Version 1.0.0 and a WizardConfig child with Type False and Mode Single.
                    using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream("LicenseManagerConfiguration.xml", FileMode.Create, this.StorageFile))
                    {
                        XmlWriterSettings settings = new XmlWriterSettings();
                        settings.Indent = true;
                        XmlWriter writer = XmlWriter.Create(fileStream, settings);
                        writer.WriteStartDocument();
                        writer.WriteStartElement("LicenseManager");
                        writer.WriteAttributeString("Version", "1.0.0");
                        writer.WriteStartElement("WizardConfig");
                        writer.WriteAttributeString("Type", "False");
                        writer.WriteAttributeString("Mode", "Single");
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        // Flush moves the writer's buffered output into the stream before the
                        // using block closes it. Without it the file could be left empty or
                        // partial, and a later read would fail.
                        writer.Flush();
                    }
                }
            }
            catch (IOException exception)
            {
                ElleLix.Diagnostics.LicenseManagerLogger2.LogError(exception.Message + exception.StackTrace);
            }
        }

        /// <summary>
        /// IsolatedStorage Wizard for update
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void IsolatedStorageUpdate()
        {
            try
            {
                // The whole document is rebuilt from current state, not edited. The bool is
                // formatted as lowercase "true" or "false", which Convert.ToBoolean in
                // IsolatedStorageRead accepts just like the "False" of the default file. A null
                // mode, as after a fresh file was created, is written as "Single".
                XDocument doc = new XDocument(
               new XElement("LicenseManager",
                   new XAttribute("Version", "1.0.0"),
                   new XElement("WizardConfig", new XAttribute("Type", this.IsChecked), new XAttribute("Mode", this.wizardModeType ?? "Single"))));

                // FileMode.Create truncates any existing file, so the previous preferences are
                // fully replaced.
                using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream("LicenseManagerConfiguration.xml", FileMode.Create, this.StorageFile))
                {
                    doc.Save(fileStream);
                }
            }
            catch (FileNotFoundException exception)
            {
                // Only FileNotFoundException is handled. Other I/O or storage errors reach whoever
                // executed the command.
                ElleLix.Diagnostics.LicenseManagerLogger2.LogError(exception.Message + exception.StackTrace);
            }         
        }

        /// <summary>
        /// Method to validate whether machines other than the local one are configured
        /// </summary>
        /// <returns>Returns boolean</returns>
        private static bool ValidateForOtherMachines()
        {
            // The result is true as soon as one stored machine record has a name other than
            // Environment.MachineName. Records for the local machine alone, an empty table or a
            // null result give false.
            bool otherMachinesExist = false;

            using (LicenseManagerModel.MachineDataModel machineModel = new LicenseManagerModel.MachineDataModel())
            {
                IEnumerable<LicenseManagerEntity.Machine> allMachines = machineModel.FetchAllMachineNodes();
                if (allMachines != null && allMachines.ToList().Count > 0)
                {
                    ObservableCollection<LicenseManagerEntity.Machine> machineList = new ObservableCollection<LicenseManagerEntity.Machine>(allMachines.Where(
                        a => !a.MachineName.Equals(Environment.MachineName)));
                    if (machineList.Count > 0)
                    {
                        otherMachinesExist = true;
                    }
                }
            }

            return otherMachinesExist;
        }

        /// <summary>
        /// Method to fetch the Licenses and store them in domain side
        /// for avoiding the data querying from DB from different Views
        /// </summary>
        private static void FetchAllLicenses()
        {
            // All license nodes are loaded once and cached in static ManageDataModel collections,
            // so the wizard views can share them without querying again.
            using (LicenseManagerModel.LicenseDataModel licenseModel = new LicenseManagerModel.LicenseDataModel())
            {
                IEnumerable<LicenseManagerEntity.LicenseNode> licenses = licenseModel.FetchAllLicenseNodes();
                if (licenses != null)
                {
                    // When the database returns null, all three static collections keep their
                    // previous values.
                    LicenseManagerModel.ManageDataModel.PurchaseLicenses = new ObservableCollection<LicenseManagerEntity.LicenseNode>(licenses);
                    // NonAssignedLicenses and AssignedLicenses are deferred queries over
                    // PurchaseLicenses. They are re-evaluated on each enumeration, splitting
                    // licenses into those with a null or empty MachinesList and those with at
                    // least one entry.
                    LicenseManagerModel.ManageDataModel.NonAssignedLicenses = LicenseManagerModel.ManageDataModel.PurchaseLicenses.Where(a => a.MachinesList == null || a.MachinesList.ToList().Count == 0);
                    LicenseManagerModel.ManageDataModel.AssignedLicenses = LicenseManagerModel.ManageDataModel.PurchaseLicenses.Where(a => a.MachinesList != null && a.MachinesList.ToList().Count > 0);
                }
            }
        }

        /// <summary>
        /// Determines whether the command can execute in its current state.
        /// </summary>
        /// <returns>Returns boolean</returns>
        private bool SelectCommandCanExecute()
        {
            // Always true, so CanExecute never changes and the bound buttons are never disabled.
            return true;
        }

        /// <summary>
        /// SelectItemChangeCommandExecute method
        /// </summary>        
        private void ChangeItemExecute()
        {
            this.IsolatedStorageUpdate();
        }

        /// <summary>
        /// WorkWithThisMachine method
        /// </summary>      
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "LicenseManagerModel.SingleNodeModel.AddMachinesOnSingleNodeConfiguration(System.String)", Justification = "Machine name is fetched from Environment property.")]
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "Object is needed inside using block")]
        private void WorkWithThisMachine()
        {
            // If the license server configuration grid has edited cells, listeners are notified
            // before the wizard takes over. The sender is an empty string and the args are null.
            if (MachineViewModel.LicenseServerConfigGridCellValueChanged)
            {
                if (this.LicenseServerConfigGridCellValueChangedEventHandler != null)
                {
                    this.LicenseServerConfigGridCellValueChangedEventHandler(string.Empty, null);
                }
            }

            // Set before IsolatedStorageUpdate and before AddMachinesOnSingleNodeConfiguration.
            // The prompt helpers and the node model below depend on this value.
            MachineSelectionViewModel.SelectedMachineInWizard = Environment.MachineName;
            this.wizardModeType = "Single";
            // Persists Mode "Single" together with the current IsChecked value.
            this.IsolatedStorageUpdate();
            bool isSingleNodeConfigLoaded = false;
            // An empty configuration mode means nothing is configured yet. A node configuration is
            // created, then master mode is loaded if other machines are already recorded,
            // otherwise single-node mode.
            if (string.IsNullOrEmpty(ConfigurationModeViewModel.GetConfigurationMode()))
            {
                StorePersistenceValue();
                if (this.configModelObject == null)
                {
                    this.configModelObject = new ConfigurationModeViewModel();
                }

                if (ValidateForOtherMachines())
                {
                    this.configModelObject.LoadmasterModeCommand.Execute(null);
                }
                else
                {
                    // Only when single-node mode has just been loaded does this flag skip
                    // AddMachinesOnSingleNodeConfiguration. When a mode already existed, or master
                    // mode was loaded, the local machine is passed to it.
                    isSingleNodeConfigLoaded = true;
                    this.configModelObject.LoadSingleNodeCommand.Execute(null);
                }
            }

            using (LicenseManagerModel.SingleNodeModel singleNodeModel = new LicenseManagerModel.SingleNodeModel())
            {
                if (!isSingleNodeConfigLoaded)
                {
                    singleNodeModel.AddMachinesOnSingleNodeConfiguration(MachineSelectionViewModel.SelectedMachineInWizard);
                }
            }

            //// To show the Wizard view
            if (this.SingleNodeWizardModeEventHandler != null)
            {
                // A null sender marks the call as showing the wizard view. LaunchAdvancedMode
                // raises the same event with "Close" instead.
                this.SingleNodeWizardModeEventHandler(null, null);
            }            
        }

        /// <summary>
        /// WorkWithMultipleMachines method
        /// </summary>      
        private void WorkWithMultipleMachines()
        {
            if (MachineViewModel.LicenseServerConfigGridCellValueChanged)
            {
                if (this.LicenseServerConfigGridCellValueChangedEventHandler != null)
                {
                    this.LicenseServerConfigGridCellValueChangedEventHandler(string.Empty, null);
                }
            }

            // Unlike WorkWithThisMachine, this leaves SelectedMachineInWizard as it was.
            this.wizardModeType = "Multiple";
            this.IsolatedStorageUpdate();
            if (string.IsNullOrEmpty(ConfigurationModeViewModel.GetConfigurationMode()))
            {
                StorePersistenceValue();
                if (this.configModelObject == null)
                {
                    this.configModelObject = new ConfigurationModeViewModel();
                }

                // On first configuration this always loads master mode, whether or not other
                // machines are recorded.
                this.configModelObject.LoadmasterModeCommand.Execute(null);
            }
            
            //// To show the Wizard view
            if (this.SingleNodeWizardModeEventHandler != null)
            {
                this.SingleNodeWizardModeEventHandler(null, null);
            }            
        }

        /// <summary>
        /// LaunchAdvancedMode 
        /// </summary>
        private void LaunchAdvancedMode()
        {
            if (this.SingleNodeWizardModeEventHandler != null)
            {
                // The string "Close" as sender is the only thing that distinguishes this call from
                // the machine commands, which pass null. No preference is saved on this path.
                this.SingleNodeWizardModeEventHandler("Close", null);
            }
        }

        /// <summary>
        /// Reads the wizard preferences from isolated storage
        /// </summary>
        [ExcludeFromCodeCoverage]        
        private void IsolatedStorageRead()
        {
            try
            {
                // Called only after FileExists succeeded. FileMode.Open does not create the file.
                using (StreamReader reader = new StreamReader(this.StorageFile.OpenFile("LicenseManagerConfiguration.xml", FileMode.Open, FileAccess.Read)))
                {
                    XDocument doc = XDocument.Load(reader);
                    // A missing WizardConfig element or attribute surfaces as a
                    // NullReferenceException, a malformed file as an XmlException and a Type that
                    // is no boolean as a FormatException, which are caught below.
                    this.wizardViewType = Convert.ToBoolean(doc.Root.Element("WizardConfig").Attribute("Type").Value, CultureInfo.InvariantCulture);
                    // isChecked is assigned through the field, so no PropertyChanged is raised.
                    // Bindings pick up the value when they first read IsChecked.
                    this.isChecked = this.wizardViewType;
                    // Mode is read only if Type parsed. On any caught exception the fields
                    // assigned so far keep their values and the rest stay as they were.
                    this.wizardModeType = doc.Root.Element("WizardConfig").Attribute("Mode").Value;
                }
            }
            catch (ArgumentNullException exception)
            {
                ElleLix.Diagnostics.LicenseManagerLogger2.LogError(exception.Message + exception.StackTrace);
            }
            catch (NullReferenceException nullReferenceException)
            {
                ElleLix.Diagnostics.LicenseManagerLogger2.LogError(nullReferenceException.Message + nullReferenceException.StackTrace);
            }
            catch (XmlException xmlException)
            {
                ElleLix.Diagnostics.LicenseManagerLogger2.LogError(xmlException.Message + xmlException.StackTrace);
            }
            catch (FormatException formatException)
            {
                ElleLix.Diagnostics.LicenseManagerLogger2.LogError(formatException.Message + formatException.StackTrace);
            }
            finally
            {
                // The mode is "Single" whenever the attribute was missing, empty or unread. For
                // example, a file with Type "maybe" throws FormatException: wizardViewType stays
                // false and wizardModeType falls back from null to "Single".
                if (string.IsNullOrEmpty(this.wizardModeType))
                {
                    this.wizardModeType = "Single";
                }
            }
        }

        /// <summary>
        /// Method to instantiate propertychanged event        
        /// </summary>
        /// <param name="propertyName"> property name</param>
        private void OnPropertyChanged(string propertyName)
        {
            // Without subscribers the event is null and nothing is raised. The sender is always
            // this instance.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
