/*
 * Runs a WPF licence wizard: bound commands pick the next page or operation, and pages are
 * switched by raising WizardLaunchEventHandler with an AllWizard value as the sender. Setting
 * LicenseFilePath validates and extracts the chosen file. BuildNewLicense then fills NewLicenses
 * and CurrentLicenses, and LaunchImportOperation uses FindImportOperationWizard to choose the
 * install, update, upgrade or error page, resolving selectedMachine as it does. Commands store a
 * pending WizardOperationType in wizardEvents, and LaunchOperationsBasedOnProgressType runs it.
 * Every step appends to one shared errorMessageText buffer, and non-empty text sends the flow to
 * the error page. Four members are static and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using ElleLix.Diagnostics;
using LicenseManagerEntity;
using LicenseManagerModel;
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Zip;

namespace LicenseManagerViewModel
{
   public class WizardOperationsViewModel : IDisposable, INotifyPropertyChanged
   {
      /// <summary>
      /// Shared by all instances; DoReread copies selectedMachine here just before raising the
      /// RereadLicenseWizard page.
      /// </summary>
      private static Machine serverMachineForRead;
      /// <summary>
      /// Shared message buffer for every step of one wizard run. Text is only appended, and is
      /// cleared only in ProcessMoreOperation. Any text here makes FetchMachineForInstallLicense
      /// return null, and sends NavigateAfterServerLicenseConfiguration and LaunchImportOperation
      /// to the error page.
      /// </summary>
      private StringBuilder errorMessageText;
      /// <summary>
      /// True only after ValidateLicensePath found exactly one licence file. When a selection page
      /// is entered again, true re-assigns the same path so it is validated again, and false clears
      /// the path.
      /// </summary>
      private bool persistLicensePath = false;
      private string filterItem;
      private AllWizard currentWizard;
      private bool isLeaveActiveLicense;
      private string licenseFilePath = string.Empty;
      /// <summary>
      /// Set when ImportSelectionExecute finds a path through CDDirectoryPath; a path ending in
      /// ".zip" passes ImportOperationsBasedOnPathType only while this is true.
      /// </summary>
      private bool isCDPathFound = false;
      private IEnumerable<LicenseNode> installedLicenses;
      /// <summary>
      /// Static value loaded by the constructor from MachineDataModel;
      /// ValidateLicenseIsValidForInstall compares it case-insensitively with "TRUE" to choose its
      /// rule set.
      /// </summary>
      private static string licenseConfigurationType = string.Empty;
      /// <summary>
      /// Created anew by ImportSelectionExecute. The LicenseFilePath setter reads its ImportPath
      /// and IsValidImport, so this object must exist before the path is first assigned.
      /// </summary>
      private ImportLicenseViewModel importLicenseViewModelObject;
      private string importErrorMessage = string.Empty;
      private bool canNextImportButtonEnable = false;
      private IEnumerable<LicenseNode> currentLicenses;
      private IEnumerable<LicenseNode> newLicenses;
      private IEnumerable<LicenseNode> successfullyInstalledLicenses;
      private LicenseNode serverLicense;
      private DelegateCommand appendLicenseCommand;
      private DelegateCommand replaceLicenseCommand;
      private DelegateCommand launchLicenseGridCommand;
      private DelegateCommand confirmRemoveCommand;
      private DelegateCommand importSelectionCommand;
      private DelegateCommand browserSelectionCommand;
      private DelegateCommand importOperationCommand;
      private DelegateCommand launchBaseWizardCommand;
      private DelegateCommand launchLicensedSelectionWizardCommand;
      private DelegateCommand removeLicenseCommand;
      private DelegateCommand processMoreCommand;
      private DelegateCommand exitCommand;
      private DelegateCommand leaveActiveLicenseCommand;
      private DelegateCommand upgradeComponentCommand;
      /// <summary>
      /// Created once in the constructor and never replaced. ProgressOperation carries the pending
      /// operation from the command that chose it to LaunchOperationsBasedOnProgressType, and
      /// ProgressMessage is the text sent with each progress event.
      /// </summary>
      private WizardModeEventArgs wizardEvents;
      /// <summary>
      /// Holds the operation that LaunchOperationsBasedOnProgressType last ran, after
      /// ProgressOperation has been reset to None; ProcessMoreOperation reads it.
      /// </summary>
      private WizardOperationType completedOperation;
      /// <summary>
      /// Reset by BuildNewLicense; ValidateLicenseIsValidForInstall adds each stored licence it
      /// finds already assigned to the wizard's selected machine.
      /// </summary>
      private ObservableCollection<LicenseNode> usedLicenses;
      /// <summary>
      /// Target machine for install, upgrade and the append check. BuildNewLicense sets it to null
      /// and FindImportOperationWizard resolves it again, so any operation that uses it must follow
      /// that resolution.
      /// </summary>
      private Machine selectedMachine;

      public WizardOperationsViewModel()
      {
         // Created first, because every command and progress routine reads or writes this object.
         wizardEvents = new WizardModeEventArgs();
         FetchLicenseConfigurationType();
         errorMessageText = new StringBuilder();
         // The filter gives the browse dialog one entry that shows only licence files.
         SetLicenseFileFilter();
      }

      /// <summary>
      /// Raised with null sender and null arguments when the wizard should close.
      /// </summary>
      public event EventHandler WizardCloseEventHandler;

      /// <summary>
      /// The sender is a string naming the dialog to show: "License" or "Confirm".
      /// </summary>
      public event EventHandler ConfirmDialogEventHandler;

      /// <summary>
      /// Progress events are raised with a null sender and the shared wizardEvents object, whose
      /// ProgressMessage holds the current text.
      /// </summary>
      public event EventHandler<WizardModeEventArgs> ProgressStart;

      public event EventHandler<WizardModeEventArgs> UpdateProgressValue;

      public event EventHandler<WizardModeEventArgs> ProgressComplete;

      /// <summary>
      /// The three import progress events relay LicenseModel progress while BuildNewLicense builds
      /// licence nodes.
      /// </summary>
      public event EventHandler<LicenseModelViewEventArgs> ImportProgressStart;

      public event EventHandler<LicenseModelViewEventArgs> ImportUpdateProgressValue;

      public event EventHandler<LicenseModelViewEventArgs> ImportProgressComplete;

      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// The sender is the AllWizard value of the page to show, and the arguments are null except
      /// in LaunchImportOperation.
      /// </summary>
      public event EventHandler WizardLaunchEventHandler;

      /// <summary>
      /// Static and shared by all instances; the constructor of each new instance reloads it from
      /// the data model.
      /// </summary>
      public static string LicenseConfigurationType
      {
         get
         {
            return licenseConfigurationType;
         }

         set
         {
            licenseConfigurationType = value;
         }
      }

      /// <summary>
      /// Static and shared; DoReread writes the backing field directly, so that write goes through
      /// no setter.
      /// </summary>
      [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Scope = "assembly", Justification = "Setter is required")]
      public static Machine ServerMachineForRead
      {
         get
         {
            return serverMachineForRead;
         }

         set
         {
            serverMachineForRead = value;
         }
      }

      /// <summary>
      /// Static list of licences chosen for removal. When it is null or empty,
      /// RemoveLicensesFromMachine does nothing.
      /// </summary>
      public static IEnumerable<LicenseNode> SelectedLicensesForUNInstall { get; set; }

      /// <summary>
      /// Plain accessor without change notification; inside the class the backing field is written
      /// directly.
      /// </summary>
      public Machine SelectedMachine
      {
         get
         {
            return selectedMachine;
         }

         set
         {
            selectedMachine = value;
         }
      }

      /// <summary>
      /// InstallLicenseFromWizard writes the backing field directly, so those assignments raise no
      /// PropertyChanged.
      /// </summary>
      public LicenseNode ServerLicense
      {
         get
         {
            return serverLicense;
         }

         set
         {
            serverLicense = value;
            this.OnPropertyChanged("ServerLicense");
         }
      }

      /// <summary>
      /// Some methods assign the backing field directly, and those assignments raise no
      /// PropertyChanged.
      /// </summary>
      public IEnumerable<LicenseNode> SuccessfullyInstalledLicenses
      {
         get
         {
            return successfullyInstalledLicenses;
         }

         set
         {
            successfullyInstalledLicenses = value;
            this.OnPropertyChanged("SuccessfullyInstalledLicenses");
         }
      }

      public IEnumerable<LicenseNode> NewLicenses
      {
         get
         {
            return newLicenses;
         }

         set
         {
            newLicenses = value;
            this.OnPropertyChanged("NewLicenses");
         }
      }

      public IEnumerable<LicenseNode> CurrentLicenses
      {
         get
         {
            return currentLicenses;
         }

         set
         {
            currentLicenses = value;
            this.OnPropertyChanged("CurrentLicenses");
         }
      }

      public IEnumerable<LicenseNode> InstalledLicenses
      {
         get
         {
            return installedLicenses;
         }

         set
         {
            installedLicenses = value;
            this.OnPropertyChanged("InstalledLicenses");
         }
      }

      /// <summary>
      /// The setter appends a line rather than replacing the text. Assigning "a" and then "b" reads
      /// back as "a" and "b" on separate lines, each followed by a newline. Assigning an empty
      /// string adds a blank line, so the buffer cannot be cleared through this property.
      /// </summary>
      public string ErrorMessageText
      {
         get
         {
            return errorMessageText.ToString();
         }

         set
         {
            errorMessageText.AppendLine(value);
            this.OnPropertyChanged("ErrorMessageText");
         }
      }

      /// <summary>
      /// Used as the OpenFileDialog filter, where the text before '|' is shown to the user and the
      /// text after it is the file pattern.
      /// </summary>
      public string FilterItem
      {
         get
         {
            return filterItem;
         }

         set
         {
            filterItem = value;
         }
      }

      public AllWizard CurrentWizard
      {
         get
         {
            return currentWizard;
         }

         set
         {
            currentWizard = value;
         }
      }

      /// <summary>
      /// Each command is created on its first read and cached. All of them use
      /// SelectCommandCanExecute, which returns true, so they are always enabled.
      /// </summary>
      public ICommand RemoveLicenseCommand
      {
         get
         {
            if (removeLicenseCommand == null)
            {
               removeLicenseCommand = new DelegateCommand(InvokeRemoveLicense, SelectCommandCanExecute);
            }

            return removeLicenseCommand;
         }
      }

      /// <summary>
      /// Only records Remove as pending and shows the progress page; the removal itself runs when
      /// LaunchOperationsBasedOnProgressType is called later.
      /// </summary>
      public ICommand ConfirmRemoveCommand
      {
         get
         {
            if (confirmRemoveCommand == null)
            {
               confirmRemoveCommand = new DelegateCommand(DeleteComponentExecute, SelectCommandCanExecute);
            }

            return confirmRemoveCommand;
         }
      }

      public ICommand LaunchBaseWizardCommand
      {
         get
         {
            if (launchBaseWizardCommand == null)
            {
               launchBaseWizardCommand = new DelegateCommand(LaunchWizardBasedOnAvailabilityOfLicenses, SelectCommandCanExecute);
            }

            return launchBaseWizardCommand;
         }
      }

      public ICommand LaunchLicensedSelectionWizardCommand
      {
         get
         {
            if (launchLicensedSelectionWizardCommand == null)
            {
               launchLicensedSelectionWizardCommand = new DelegateCommand(LaunchLicensedSelectionWizard, SelectCommandCanExecute);
            }

            return launchLicensedSelectionWizardCommand;
         }
      }

      public ICommand ImportSelectionCommand
      {
         get
         {
            if (importSelectionCommand == null)
            {
               importSelectionCommand = new DelegateCommand(ImportSelectionExecute, SelectCommandCanExecute);
            }

            return importSelectionCommand;
         }
      }

      public ICommand BrowserSelectionCommand
      {
         get
         {
            if (browserSelectionCommand == null)
            {
               browserSelectionCommand = new DelegateCommand(BrowserSelectionExecute, SelectCommandCanExecute);
            }

            return browserSelectionCommand;
         }
      }

      public ICommand ImportOperationCommand
      {
         get
         {
            if (importOperationCommand == null)
            {
               importOperationCommand = new DelegateCommand(LaunchImportOperation, SelectCommandCanExecute);
            }

            return importOperationCommand;
         }
      }

      public ICommand ProcessMoreCommand
      {
         get
         {
            if (processMoreCommand == null)
            {
               processMoreCommand = new DelegateCommand(ProcessMoreOperation, SelectCommandCanExecute);
            }

            return processMoreCommand;
         }
      }

      public ICommand ExitCommand
      {
         get
         {
            if (exitCommand == null)
            {
               exitCommand = new DelegateCommand(ExitItemExecute, SelectCommandCanExecute);
            }

            return exitCommand;
         }
      }

      /// <summary>
      /// Unlike Replace, this command runs the operation at once through
      /// LaunchOperationsBasedOnProgressType, without first showing the progress page.
      /// </summary>
      public ICommand AppendComponentCommand
      {
         get
         {
            if (appendLicenseCommand == null)
            {
               appendLicenseCommand = new DelegateCommand(AppendLicenseExecute, SelectCommandCanExecute);
            }

            return appendLicenseCommand;
         }
      }

      /// <summary>
      /// Only records Replace and shows the progress install page; the overwrite runs on the later
      /// dispatch.
      /// </summary>
      public ICommand ReplaceCommand
      {
         get
         {
            if (replaceLicenseCommand == null)
            {
               replaceLicenseCommand = new DelegateCommand(ReplaceLicenseExecute, SelectCommandCanExecute);
            }

            return replaceLicenseCommand;
         }
      }

      public ICommand LaunchLicenseGridCommand
      {
         get
         {
            if (launchLicenseGridCommand == null)
            {
               launchLicenseGridCommand = new DelegateCommand(LaunchLicenseGrid, SelectCommandCanExecute);
            }

            return launchLicenseGridCommand;
         }
      }

      public DelegateCommand LeaveActiveLicenseCommand
      {
         get
         {
            if (leaveActiveLicenseCommand == null)
            {
               leaveActiveLicenseCommand = new DelegateCommand(LeaveActiveLicense, SelectCommandCanExecute);
            }

            return leaveActiveLicenseCommand;
         }
      }

      /// <summary>
      /// Runs the upgrade at once through LaunchOperationsBasedOnProgressType.
      /// </summary>
      public DelegateCommand UpgradeComponentCommand
      {
         get
         {
            if (upgradeComponentCommand == null)
            {
               upgradeComponentCommand = new DelegateCommand(UpgradeActiveLicense, SelectCommandCanExecute);
            }

            return upgradeComponentCommand;
         }
      }

      /// <summary>
      /// While true, recorded error text does not send NavigateAfterServerLicenseConfiguration or
      /// LaunchImportOperation to the error page. LaunchOperationsBasedOnProgressType sets it back
      /// to false after each run.
      /// </summary>
      public bool IsLeaveActiveLicense
      {
         get
         {
            return isLeaveActiveLicense;
         }

         set
         {
            isLeaveActiveLicense = value;
         }
      }

      public string LicenseFilePath
      {
         get
         {
            return licenseFilePath;
         }

         set
         {
            // The field is set before validation runs, so ImportOperationsBasedOnPathType sees the
            // new path. Re-assigning the same value still re-validates it, which
            // LaunchLicensedSelectionWizard and ImportSelectionExecute rely on.
            licenseFilePath = value;
            ImportOperationsBasedOnPathType(LicenseFilePath);
            // Raised after validation, so ImportErrorMessage and CanNextImportButtonEnable have
            // already changed by the time listeners react to the new path.
            OnPropertyChanged("LicenseFilePath");
         }
      }

      public string ImportErrorMessage
      {
         get
         {
            return importErrorMessage;
         }

         set
         {
            importErrorMessage = value;
            OnPropertyChanged("ImportErrorMessage");
         }
      }

      public bool CanNextImportButtonEnable
      {
         get
         {
            return canNextImportButtonEnable;
         }

         set
         {
            // Becomes true only in ValidateLicensePath when exactly one licence file was
            // extracted; every other path result sets it to false.
            canNextImportButtonEnable = value;
            OnPropertyChanged("CanNextImportButtonEnable");
         }
      }

      /// <summary>
      /// Method to launch operations based on progress type
      /// </summary>
      public void LaunchOperationsBasedOnProgressType()
      {
         // No pending operation can exist without this object, so the method returns.
         if (wizardEvents == null)
         {
            return;
         }

         // Only the five listed operations are handled. With None, as after a repeated call, no
         // case runs.
         switch (wizardEvents.ProgressOperation)
         {
            case WizardOperationType.Remove:
               RemoveLicensesFromMachine();
               break;
            case WizardOperationType.Install:
               InstallLicenseFromWizard(LicenseInstallType.Normal);
               break;
            case WizardOperationType.Upgrade:
               UpgradeLicenseAfterValidation();
               break;
            case WizardOperationType.Append:
               // Append is checked only when the resolved machine is a Server node; for every
               // other machine IsValidForAppendOperation returns true.
               if (IsValidForAppendOperation())
               {
                  InstallLicenseFromWizard(LicenseInstallType.Add);
               }
               else
               {
                  // Uses the first new licence's name, so NewLicenses must hold at least one item
                  // here.
                  LicenseManagerLogger2.LogInfo("Install License failed for " + NewLicenses.ToList()[0].ComponentName + ". License is not satisfied for the append operation.");
                  errorMessageText.AppendLine("Install License failed for " + NewLicenses.ToList()[0].ComponentName + ". License is not satisfied for the append operation.");
                  WizardLaunchEventHandler.Invoke(AllWizard.ErrorWizard, null);
                  CurrentWizard = AllWizard.ErrorWizard;
               }

               break;
            case WizardOperationType.Replace:
               InstallLicenseFromWizard(LicenseInstallType.Overwrite);
               break;
         }

         // The operation and the leave-active flag are reset after every run. A repeated call does
         // nothing until a command sets a new operation; the completion page reads the operation
         // that ran from completedOperation.
         completedOperation = wizardEvents.ProgressOperation;
         wizardEvents.ProgressOperation = WizardOperationType.None;
         isLeaveActiveLicense = false;
      }

      public void Dispose()
      {
         // The virtual overload has an empty body, so disposal releases nothing and exists only
         // for IDisposable.
         this.Dispose(true);
         GC.SuppressFinalize(this);
      }

      public void BuildNewLicense()
      {
         // Rebuilds the candidate licences for the wizard: creates non-assigned nodes, merges
         // skipped nodes, rejects the set when its first node is expired, filters the rest into
         // NewLicenses, loads the machine's assigned licences into CurrentLicenses and deletes the
         // import folder. Its result feeds FindImportOperationWizard.
         using (LicenseModel licenseModel = new LicenseModel())
         {
            try
            {
               // Clears the target from any earlier run; FindImportOperationWizard resolves it
               // again for the new licence.
               selectedMachine = null;
               // A fresh collection, because both ValidateLicenseIsValidForInstall paths called
               // below add to it.
               usedLicenses = new ObservableCollection<LicenseNode>();
               // The handlers are attached to a model that is disposed at the end of this using
               // block, so they last for this call only.
               licenseModel.StartImportProgressEvent += StartProgressImportData;
               licenseModel.UpdateImportProgressEvent += UpdateProgressImportData;
               licenseModel.CloseImportProgressEvent += CloseProgressImportData;
               licenseModel.ShowMessageForImportOnSingleNodeEventHandler += LicenseModelShowMessageForImportOnSingleNodeEventHandler;
               ObservableCollection<LicenseNode> tempNodes = new ObservableCollection<LicenseNode>();
               // Both settings are applied before CreateNonAssignedLicenseNodes, so node creation
               // runs with them in effect.
               licenseModel.VerifyForMultipleComponent(true);
               licenseModel.IsWizardMode = true;
               tempNodes = new ObservableCollection<LicenseNode>(licenseModel.CreateNonAssignedLicenseNodes());
               // Skipped licences are merged into tempNodes before the filtering below, so merged
               // items are validated a second time there.
               FetchLicensesInInventoryForWizardInstall(tempNodes, licenseModel.SkippedLicenseNodes);
               // Only the first node's expiry is checked. When it is expired, NewLicenses becomes
               // null, and FindImportOperationWizard later returns ErrorWizard with this message
               // in the buffer.
               if (tempNodes.Count > 0 && tempNodes[0].IsExpired)
               {
                  NewLicenses = null;
                  errorMessageText.AppendLine(string.Format(
                    CultureInfo.CurrentCulture,
                    "{0} license '{1}' with serial number - {2} {3} ",
                    tempNodes[0].LicenseType,
                    tempNodes[0].ComponentName,
                    tempNodes[0].SerialNumber,
                    "is expired."));
               }
               else
               {
                  NewLicenses = FetchValidLicensesForInstall(tempNodes);
               }

               using (LicenseDataModel dataModel = new LicenseDataModel())
               {
                  // The licences already assigned to the wizard's machine;
                  // FindImportOperationWizard compares against this set.
                  CurrentLicenses = WizardModeViewModel.FetchAssignedLicenses(MachineSelectionViewModel.SelectedMachineInWizard);
               }

               // The extraction folder is removed once the nodes are built, so a later path
               // validation starts from an empty folder.
               if (Directory.Exists(importLicenseViewModelObject.ImportPath))
               {
                  Directory.Delete(importLicenseViewModelObject.ImportPath, true);
               }
            }
            catch (NullReferenceException nullException)
            {
               // A NullReferenceException anywhere above is logged, and the properties keep
               // whatever values were set before it.
               LicenseManagerLogger2.LogError(nullException.Message + nullException.StackTrace);
            }
         }
      }

      public void NavigateAfterServerLicenseConfiguration()
      {
         // Without a page-switch listener, nothing happens.
         if (WizardLaunchEventHandler != null)
         {
            // Any recorded error, unless the user chose to leave the active licence, shows the
            // error page. Otherwise the flow goes on to the reread page, which also needs
            // selectedMachine.
            if (!string.IsNullOrEmpty(errorMessageText.ToString()) && !isLeaveActiveLicense)
            {
               WizardLaunchEventHandler.Invoke(AllWizard.ErrorWizard, null);
               CurrentWizard = AllWizard.ErrorWizard;
            }
            else
            {
               DoReread();
            }
         }
      }

      protected virtual void Dispose(bool disposing)
      {
         if (disposing)
         {
         }
      }

      /// <summary>
      /// Compares only the part of each serial before the first '-', with an ordinal,
      /// case-sensitive check. "X100-1" and "X100-2" match, "X100" and "X100-2" match, and "x100-1"
      /// and "X100-1" do not.
      /// </summary>
      private static bool SerialNumberValidation(string currentSerialNumber, string newSerialNumber)
      {
         bool SerialNumberValidation = false;
         if (currentSerialNumber.Contains('-'))
         {
            currentSerialNumber = currentSerialNumber.Split('-')[0].ToString();
         }

         if (newSerialNumber.Contains('-'))
         {
            newSerialNumber = newSerialNumber.Split('-')[0].ToString();
         }

         if (currentSerialNumber.Equals(newSerialNumber))
         {
            SerialNumberValidation = true;
         }

         return SerialNumberValidation;
      }

      /// <summary>
      /// Removes at most one node. Non-server licences match on serial number and type, and Server
      /// licences on component name and type, because one Server licence file can list several
      /// components. No match leaves tempNodes unchanged.
      /// </summary>
      private static void RemoveLicenseFromTempNodes(LicenseNode licenseItem, ObservableCollection<LicenseNode> tempNodes)
      {
         if (tempNodes != null && tempNodes.Count > 0 && licenseItem != null)
         {
            if (!licenseItem.LicenseType.Equals(MachineOrLicenseType.Server))
            {
               IEnumerable<LicenseNode> matchingNodes = tempNodes.Where(a => a.SerialNumber.Equals(licenseItem.SerialNumber) && a.LicenseType.Equals(licenseItem.LicenseType));
               if (matchingNodes != null && matchingNodes.ToList().Count > 0)
               {
                  tempNodes.Remove(matchingNodes.ToList()[0]);
               }
            }
            else
            {
               IEnumerable<LicenseNode> matchingNodes = tempNodes.Where(a => a.ComponentName.Equals(licenseItem.ComponentName) && a.LicenseType.Equals(licenseItem.LicenseType));
               if (matchingNodes != null && matchingNodes.ToList().Count > 0)
               {
                  tempNodes.Remove(matchingNodes.ToList()[0]);
               }
            }
         }
      }

      private static void FetchLicenseConfigurationType()
      {
         using (MachineDataModel dataModel = new MachineDataModel())
         {
            // Reads the value through a MachineDataModel that is disposed immediately after the
            // call.
            licenseConfigurationType = dataModel.FetchLicenseConfigurationType();
         }
      }

      /// <summary>
      /// importedLicenses is a snapshot of tempNodes taken before any skipped licence was merged. A
      /// skipped licence is therefore compared only with the originally imported ones, never with
      /// skipped licences added earlier in the same loop.
      /// </summary>
      private static void AddLicenseBasedOnImportedLicensesExist(ObservableCollection<LicenseNode> tempNodes, bool importedLicensesExist, ObservableCollection<LicenseNode> importedLicenses, LicenseNode licenseItem)
      {
         if (importedLicensesExist)
         {
            string serialNumberValue = licenseItem.SerialNumber;
            if (serialNumberValue.Contains('-'))
            {
               serialNumberValue = serialNumberValue.Split('-')[0];
            }

            // Matching compares the serial prefix exactly. With skipped serial "X100-2", prefix
            // "X100" matches an imported "X100-1" of the same type, not "AX100-1". The skipped licence replaces
            // it only when its UpgradeIndex is strictly higher, for example 2 over 1. With an
            // equal or lower index, the skipped licence is not added at all.
            LicenseNode itemExist = importedLicenses.Where(a => a.SerialNumber.Split('-')[0].Equals(serialNumberValue) && a.LicenseType.Equals(licenseItem.LicenseType)).FirstOrDefault();
            if (null != itemExist)
            {
               if (licenseItem.UpgradeIndex > itemExist.UpgradeIndex)
               {
                  tempNodes.Remove(itemExist);
                  tempNodes.Add(licenseItem);
               }
            }
            else
            {
               tempNodes.Add(licenseItem);
            }
         }
         else
         {
            // With no imported licences, every skipped licence that reaches this method is added
            // unchanged.
            tempNodes.Add(licenseItem);
         }
      }

      private static IEnumerable<LicenseNode> FetchSerialValueMatchedLicenses(LicenseNode licenseItem)
      {
         IEnumerable<LicenseNode> serialValueMatchedLicenses;
         using (LicenseDataModel dataModel = new LicenseDataModel())
         {
            // The lookup uses the full serial number and licence type; an empty result means
            // FetchValidLicensesForInstall and FetchLicensesInInventoryForWizardInstall drop the
            // non-server licence.
            serialValueMatchedLicenses = dataModel.FetchLicenseBySerialNumber(licenseItem.LicenseType, licenseItem.SerialNumber);
         }

         return serialValueMatchedLicenses;
      }

      private static string FetchSelectedLicenseVersion(LicenseNode selectedLicense)
      {
         // Removes every "V" after upper-casing, so "v11.2" becomes "11.2". A version without a
         // 'V' is returned unchanged, in its original case.
         string serverProductVersion = selectedLicense.LicenseServerVersion;
         if (!string.IsNullOrEmpty(serverProductVersion) &&
             serverProductVersion.ToUpper(CultureInfo.InvariantCulture).Contains("V"))
         {
            serverProductVersion = serverProductVersion.ToUpper(CultureInfo.InvariantCulture).Replace("V", string.Empty);
         }

         return serverProductVersion;
      }

      private bool SelectCommandCanExecute()
      {
         // Every command shares this predicate, so none is ever disabled.
         return true;
      }

      private void ProcessMoreOperation()
      {
         if (WizardLaunchEventHandler != null)
         {
            // After a removal the user returns to the base selection page, and recorded errors are
            // kept. After any other operation the buffer is cleared before the more-processing
            // page opens.
            if (completedOperation.Equals(WizardOperationType.Remove))
            {
               this.LaunchWizardBasedOnAvailabilityOfLicenses();
            }
            else
            {
               errorMessageText.Clear();
               WizardLaunchEventHandler.Invoke(AllWizard.ProcessMoreWizard, null);
            }
         }
      }

      private void LaunchWizardBasedOnAvailabilityOfLicenses()
      {
         // Cleared even when no page is raised below, so an earlier result never reaches the next
         // pass.
         successfullyInstalledLicenses = null;
         // The base selection page is raised only when a machine has been chosen in the wizard.
         if (WizardLaunchEventHandler != null && MachineSelectionViewModel.SelectedMachineInWizard != null)
         {
            WizardLaunchEventHandler.Invoke(AllWizard.BaseSelectionWizard, null);
         }
      }

      private void DeleteComponentExecute()
      {
         // Only records the pending removal; the progress page then triggers
         // LaunchOperationsBasedOnProgressType.
         wizardEvents.ProgressOperation = WizardOperationType.Remove;
         if (WizardLaunchEventHandler != null)
         {
            WizardLaunchEventHandler.Invoke(AllWizard.ProgressWizard, null);
         }
      }

      private bool IsValidForAppendOperation()
      {
         // Starts as true, so machines other than Server nodes, a null machine, and any result
         // other than 1 or 2 all allow the append.
         bool validation = true;
         if (selectedMachine != null && selectedMachine.NodeType.Equals(MachineOrLicenseType.Server))
         {
            int verifyProceedForAppend = 0;
            using (InstallLicenseModel installLicenseModel = new InstallLicenseModel())
            {
               // Checks only the first new licence against the server machine; a result of 2
               // blocks the append.
               verifyProceedForAppend = installLicenseModel.VerifyProceedForAppend(selectedMachine, NewLicenses.ToList()[0]);
            }

            if (verifyProceedForAppend == 1)
            {
               validation = true;
            }
            else if (verifyProceedForAppend == 2)
            {
               validation = false;
            }
         }

         return validation;
      }

      private void InvokeRemoveLicense()
      {
         // Loaded before the listener check; the confirm page is shown only when the machine has
         // assigned licences, and otherwise nothing changes.
         var installedCollection = WizardModeViewModel.FetchAssignedLicenses(MachineSelectionViewModel.SelectedMachineInWizard);
         if (WizardLaunchEventHandler != null)
         {
            if (installedCollection != null && installedCollection.Count > 0)
            {
               // Stored in the backing field with no notification; the removal helpers read this
               // set to decide between removing everything and removing selected licences.
               installedLicenses = installedCollection;
               WizardLaunchEventHandler.Invoke(AllWizard.ConfirmWizard, null);
            }
         }
      }

      private void RemoveLicensesFromMachine()
      {
         // Nothing was chosen, so no progress events are raised.
         if (SelectedLicensesForUNInstall == null || SelectedLicensesForUNInstall.ToList().Count == 0)
         {
            return;
         }

         wizardEvents.ProgressMessage = "Uninstall licenses started.";
         if (ProgressStart != null)
         {
            ProgressStart(null, wizardEvents);
         }

         // Local licences are removed first, then licence-server ones, then each Server node with
         // the machine's name. Each of these steps raises UpdateProgressValue before and after its
         // own work, between the start and complete events.
         RemoveLicenseFromSelectedMachineType(MachineOrLicenseType.Local);
         RemoveLicenseFromSelectedMachineType(MachineOrLicenseType.LicenseServer);
         RemoveWizardRelatedServerLicenses();
         wizardEvents.ProgressMessage = "Uninstall licenses completed.";
         LicenseManagerLogger2.LogInfo("Removed licenses from " + MachineSelectionViewModel.SelectedMachineInWizard);
         if (ProgressComplete != null)
         {
            ProgressComplete(null, wizardEvents);
         }
      }

      /// <summary>
      /// Method to RemoveLicenseFromSelectedMachineType based on its type.
      /// </summary>
      /// <param name="licenseType">Machine/LicenseType</param>
      private void RemoveLicenseFromSelectedMachineType(MachineOrLicenseType licenseType)
      {
         if (installedLicenses != null && SelectedLicensesForUNInstall != null)
         {
            // Keeps only the selected licences of this type; with none, the machine is not looked
            // up.
            ObservableCollection<LicenseNode> removableFileCollection = new ObservableCollection<LicenseNode>(SelectedLicensesForUNInstall.Where(a => a.LicenseType.Equals(licenseType)));
            if (removableFileCollection != null && removableFileCollection.Count > 0)
            {
               Machine machineObject;
               using (MachineDataModel dataModel = new MachineDataModel())
               {
                  // The machine record for the wizard machine name and this type. The lines below
                  // need it to be non-null.
                  machineObject = dataModel.FetchMachineByMachineName(MachineSelectionViewModel.SelectedMachineInWizard, licenseType);
               }

               // Installed licences are filtered by the machine's NodeType, so the count
               // comparison in DeleteLicensesFromSelectMachine is made within one node.
               ObservableCollection<LicenseNode> installedCollection = new ObservableCollection<LicenseNode>(installedLicenses.Where(a => a.LicenseType.Equals(machineObject.NodeType)));
               DeleteLicensesFromSelectMachine(machineObject, installedCollection, removableFileCollection);
            }
         }
      }

      private void RemoveWizardRelatedServerLicenses()
      {
         ObservableCollection<Machine> serverNodesList = null;
         using (MachineDataModel dataModel = new MachineDataModel())
         {
            // One wizard machine can host several Server nodes; each is handled separately by the
            // loop below.
            serverNodesList = new ObservableCollection<Machine>(dataModel.FetchAllMachineNodes().Where(a => a.MachineName.Equals(MachineSelectionViewModel.SelectedMachineInWizard) && a.NodeType.Equals(MachineOrLicenseType.Server)));
         }

         if (serverNodesList != null || serverNodesList.Count > 0)
         {
            foreach (Machine machineObject in serverNodesList)
            {
               if (installedLicenses != null && SelectedLicensesForUNInstall != null)
               {
                  // A Server licence belongs to this node when its server version contains the
                  // node's ServiceVersion and its MachinesList contains "name(service)", for
                  // example "M1(S1)" for machine M1 running service S1. The installed set below
                  // uses the same test, so the two counts can be compared.
                  ObservableCollection<LicenseNode> removableFileCollection = new ObservableCollection<LicenseNode>(SelectedLicensesForUNInstall.Where(a => a.LicenseType.Equals(MachineOrLicenseType.Server) && a.LicenseServerVersion.Contains(machineObject.ServiceVersion) && a.MachinesList.Contains(machineObject.MachineName + "(" + machineObject.ServiceName + ")")));
                  if (removableFileCollection != null && removableFileCollection.Count > 0)
                  {
                     ObservableCollection<LicenseNode> installedCollection = new ObservableCollection<LicenseNode>(installedLicenses.Where(a => a.LicenseType.Equals(MachineOrLicenseType.Server) && a.LicenseServerVersion.Contains(machineObject.ServiceVersion) && a.MachinesList.Contains(machineObject.MachineName + "(" + machineObject.ServiceName + ")")));
                     DeleteLicensesFromSelectMachine(machineObject, installedCollection, removableFileCollection);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Method to DeleteLicensesFromSelectMachine
      /// </summary>
      /// <param name="machineObject">Machine Object</param>
      /// <param name="installedCollection">Collection of LicenseNode</param>
      /// <param name="removableCollection">Collection of LicenseNode</param>
      private void DeleteLicensesFromSelectMachine(Machine machineObject, ObservableCollection<LicenseNode> installedCollection, ObservableCollection<LicenseNode> removableCollection)
      {
         // Stays empty when every call succeeds; any text becomes a failure progress message and
         // is appended to the shared buffer.
         string errorMessage = string.Empty;
         wizardEvents.ProgressMessage = string.Format(
             CultureInfo.CurrentCulture,
             "Uninstall {0} licenses started.",
             machineObject.NodeType.ToString());
         if (UpdateProgressValue != null)
         {
            UpdateProgressValue(null, wizardEvents);
         }

         // Equal counts mean every installed licence on this node was selected, so the whole set
         // is uninstalled together. Only the counts are compared, not which licences they are.
         if (installedCollection.Count == removableCollection.Count)
         {
            using (InstallLicenseModel installLicenseModel = new InstallLicenseModel())
            {
               errorMessage = installLicenseModel.UninstallAllLicensesFromSelectedMachine(machineObject, removableCollection);
            }

            // After everything is uninstalled, a non-local node's server is stopped.
            if (!machineObject.NodeType.Equals(MachineOrLicenseType.Local))
            {
               LicenseServerModel.StopServer(machineObject);
            }
         }
         else
         {
            try
            {
               // Server nodes are edited one licence at a time, and the server configuration is
               // updated after each removal. errorMessage is reassigned on each pass, so the text
               // reported is the last licence's.
               if (machineObject.NodeType.Equals(MachineOrLicenseType.Server))
               {
                  LicenseServerModel serverModel = new LicenseServerModel();
                  using (LicenseModel licenseModelObject = new LicenseModel())
                  {
                     // A node whose licence file path contains ".LIC" has its file content edited;
                     // any other node has the licence's related file deleted.
                     if (machineObject.LicenseFilePath.ToUpper(CultureInfo.InvariantCulture).Contains(".LIC"))
                     {
                        foreach (LicenseNode licenseNode in removableCollection)
                        {
                           errorMessage = licenseModelObject.DeleteAndUpdateSelectedLicenseContent(licenseNode, machineObject);
                           serverModel.UpdateLicenseServerConfigOnUninstallSingleLicense(machineObject, licenseNode);
                        }
                     }
                     else
                     {
                        foreach (LicenseNode licenseNode in removableCollection)
                        {
                           errorMessage = licenseModelObject.DeleteTheSelectedLicenseRelatedFile(licenseNode, machineObject);
                           serverModel.UpdateLicenseServerConfigOnUninstallSingleLicense(machineObject, licenseNode);
                        }
                     }
                  }
               }
               else
               {
                  using (InstallLicenseModel installLicenseModel = new InstallLicenseModel())
                  {
                     // Non-server nodes remove each component from the installed file; again only
                     // the last result is kept.
                     foreach (LicenseNode item in removableCollection)
                     {
                        errorMessage = installLicenseModel.RemoveComponentFromInstalledFile(item, machineObject);
                     }
                  }
               }
            }
            catch (IOException exception)
            {
               // An IOException during single-licence removal is logged and reported as the
               // machine being offline.
               LicenseManagerLogger2.LogTrace(
                               "InstallLicenseModel::UninstallAllLicensesFromSelectedMachine()" +
                               exception.Message +
                               exception.StackTrace);
               errorMessage = "Uninstall selected license(s)  failed. " + machineObject.MachineName + " is an offline machine.";
            }
         }

         // Success and failure each send a second progress update, so each node gets one start and
         // one end message.
         if (string.IsNullOrEmpty(errorMessage))
         {
            wizardEvents.ProgressMessage = string.Format(
                CultureInfo.CurrentCulture,
                "Uninstall {0} licenses completed.",
                machineObject.NodeType.ToString());
         }
         else
         {
            wizardEvents.ProgressMessage = string.Format(
                CultureInfo.CurrentCulture,
                "Uninstall {0} licenses failed.",
                machineObject.NodeType.ToString());
            this.errorMessageText.AppendLine(errorMessage);
         }

         if (UpdateProgressValue != null)
         {
            UpdateProgressValue(null, wizardEvents);
         }
      }

      /// <summary>
      /// Method to OnPropertyChanged
      /// </summary>
      /// <param name="propertyName">
      /// Property name as type string
      /// </param>
      private void OnPropertyChanged(string propertyName)
      {
         // Raised with this instance as sender for the named property.
         if (this.PropertyChanged != null)
         {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }
      }

      private void LaunchLicensedSelectionWizard()
      {
         if (WizardLaunchEventHandler != null)
         {
            // Re-assigning the kept path runs validation again, so ImportErrorMessage and the Next
            // state match the current file.
            if (persistLicensePath)
            {
               LicenseFilePath = licenseFilePath;
            }
            else
            {
               LicenseFilePath = string.Empty;
            }

            // Assigned licences choose between the licensed and unlicensed selection pages; any
            // non-zero count means licensed.
            int assignedLicsCount = WizardModeViewModel.FetchAssignedLicenses(MachineSelectionViewModel.SelectedMachineInWizard).Count;
            if (assignedLicsCount > 0)
            {
               WizardLaunchEventHandler.Invoke(AllWizard.LicensedSelectionWizard, null);
            }
            else
            {
               WizardLaunchEventHandler.Invoke(AllWizard.UnlicensedSelectionWizard, null);
            }
         }
      }

      private void LaunchImportOperation()
      {
         // The progress page is shown first and stays up while FindImportOperationWizard resolves
         // the machine and chooses the next page.
         this.WizardLaunchEventHandler.Invoke(AllWizard.ProgressWizard, new EventArgs());
         switch (FindImportOperationWizard())
         {
            case AllWizard.ErrorWizard :
               // ErrorWizard can also come back with no recorded text, for example when
               // NewLicenses is empty; then, or when the active licence is kept, the
               // more-processing page is shown instead of the error page.
               if (!string.IsNullOrEmpty(errorMessageText.ToString()) && !isLeaveActiveLicense)
               {
                  WizardLaunchEventHandler.Invoke(AllWizard.ErrorWizard, null);
               }
               else
               {
                  this.WizardLaunchEventHandler.Invoke(AllWizard.ProcessMoreWizard, null);
               }

               break;
            case AllWizard.ProcessMoreWizard :
               this.WizardLaunchEventHandler.Invoke(AllWizard.ProcessMoreWizard, null);
               break;
            // The update and upgrade pages set no operation here; their Append, Replace, Upgrade
            // or leave-active commands choose one later.
            case AllWizard.UpdateLicenseWizard :
               WizardLaunchEventHandler.Invoke(AllWizard.UpdateLicenseWizard, null);
               break;
            case AllWizard.ProgressInstallWizard :
               // Recorded before the page is raised, so the page's later dispatch installs with
               // LicenseInstallType.Normal.
               wizardEvents.ProgressOperation = WizardOperationType.Install;
               this.WizardLaunchEventHandler.Invoke(AllWizard.ProgressInstallWizard, null);
               break;
            case AllWizard.UpgradeLicenseWizard :
               WizardLaunchEventHandler.Invoke(AllWizard.UpgradeLicenseWizard, null);
               break;
         }
      }

      private AllWizard FindImportOperationWizard()
      {
         AllWizard currentWizardToLaunch = AllWizard.ProgressWizard;
         // No candidate licence means no install, so the error page is chosen without touching the
         // machine.
         if (NewLicenses == null || NewLicenses.Count() == 0)
         {
            return AllWizard.ErrorWizard;
         }

         // Only the first new licence decides the page; the selected machine is resolved from its
         // type.
         LicenseNode selectedLicense = NewLicenses.ToList()[0];
         selectedMachine = FetchMachineForInstallLicense(selectedLicense);
         if (selectedMachine != null)
         {
            // The invalid-licence check applies only to non-server machines; Server nodes skip it.
            if (!selectedMachine.NodeType.Equals(MachineOrLicenseType.Server) && selectedMachine.HasInvalidLicense)
            {
               LicenseManagerLogger2.LogWarning("Install License Failed. Machine has invalid license(s).");
               ErrorMessageText = "Install License Failed. Machine has invalid license(s).";
               return AllWizard.ErrorWizard;
            }

            // A machine with no assigned licences always gets a plain install.
            if (CurrentLicenses == null || CurrentLicenses.ToList().Count == 0)
            {
               currentWizardToLaunch = AllWizard.ProgressInstallWizard;
            }
            else
            {
               if (!selectedLicense.LicenseType.Equals(MachineOrLicenseType.Server))
               {
                  // For a non-server licence only assigned licences of the same type with no
                  // server version count. Example: new "X100-2" against assigned "X100-1" shares a
                  // serial prefix and opens the upgrade page, while assigned "Y200-1" opens the
                  // update page.
                  if (CurrentLicenses.Where(a => string.IsNullOrEmpty(a.LicenseServerVersion) && a.LicenseType.Equals(selectedLicense.LicenseType)).Count() > 0)
                  {
                     if (IsRelatedSerialNumberInstalled(selectedLicense))
                     {
                        currentWizardToLaunch = AllWizard.UpgradeLicenseWizard;
                     }
                     else
                     {
                        currentWizardToLaunch = AllWizard.UpdateLicenseWizard;
                     }
                  }
                  else
                  {
                     currentWizardToLaunch = AllWizard.ProgressInstallWizard;
                  }
               }
               else
               {
                  // A Server licence on a node whose path ends in ".LIC" opens the update page
                  // when any assigned licence's server version contains the new version, for
                  // example "11.2" for a new "v11.2"; otherwise it is a fresh install.
                  if (selectedMachine.LicenseFilePath.ToUpper(CultureInfo.InvariantCulture).EndsWith(".LIC", StringComparison.OrdinalIgnoreCase))
                  {
                     string licenseServerVersion = FetchSelectedLicenseVersion(selectedLicense);
                     if (CurrentLicenses.Where(a => a.LicenseServerVersion.Contains(licenseServerVersion)).Count() > 0)
                     {
                        return AllWizard.UpdateLicenseWizard;
                     }
                     else
                     {
                        return AllWizard.ProgressInstallWizard;
                     }
                  }
                  else
                  {
                     return AllWizard.ProgressInstallWizard;
                  }
               }
            }
         }
         else
         {
            currentWizardToLaunch = AllWizard.ErrorWizard;
         }

         return currentWizardToLaunch;
      }

      private Machine FetchMachineForInstallLicense(LicenseNode selectedLicense)
      {
         // Returns the machine the licence would be installed on, or null with a reason in the
         // buffer.
         string selectedMachineInWizard = MachineSelectionViewModel.SelectedMachineInWizard;
         Machine machineObject = null;
         if (selectedLicense.LicenseType.Equals(MachineOrLicenseType.Server))
         {
            // Server licences are resolved by wizard machine and server version; this call
            // receives the shared buffer directly.
            machineObject = ManageDataModel.FetchValidConfiguredServer(selectedMachineInWizard, selectedLicense.LicenseServerVersion, errorMessageText);
         }
         else
         {
            using (MachineDataModel machineDataModel = new MachineDataModel())
            {
               machineObject = machineDataModel.FetchMachineByMachineName(selectedMachineInWizard, selectedLicense.LicenseType);
            }
         }

         if (machineObject == null)
         {
            LicenseManagerLogger2.LogInfo("Machine is not configured with " + selectedLicense.LicenseType.ToString() + ".");
            errorMessageText.AppendLine("Machine is not configured with " + selectedLicense.LicenseType.ToString() + ".");
         }
         else
         {
            if (machineObject.NodeType.Equals(MachineOrLicenseType.Local))
            {
               // A local machine without supported products is recorded as an error, and that
               // makes the result null below.
               if (!LicenseModel.ValidateProducts(machineObject))
               {
                  LicenseManagerLogger2.LogInfo("Install License Failed. Supported Products are not installed.");
                  errorMessageText.AppendLine("Install License Failed. Supported Products are not installed.");
               }
            }
            else
            {
               string serverStatus = LicenseServerModel.ServerServiceStatusResult(machineObject);
               // Any non-local machine whose service status reads "UNKNOWN", in any case, is
               // treated as having no service.
               if (serverStatus.ToUpper(CultureInfo.InvariantCulture).Equals("UNKNOWN"))
               {
                  LicenseManagerLogger2.LogInfo("InstallServerLicenseFiles failed. Server Service is not available in " + machineObject.MachineName + ".");
                  errorMessageText.AppendLine("InstallServerLicenseFiles failed. Server Service is not available in " + machineObject.MachineName + ".");
               }
            }
         }

         // Any text in the shared buffer, including messages from earlier steps such as "is in
         // use" from BuildNewLicense, makes the result null. FindImportOperationWizard then
         // returns ErrorWizard.
         if (!string.IsNullOrEmpty(errorMessageText.ToString()))
         {
            machineObject = null;
         }

         return machineObject;
      }

      private bool IsRelatedSerialNumberInstalled(LicenseNode selectedLicense)
      {
         bool isRelatedSerialNumberInstalled = false;
         if (selectedLicense != null && CurrentLicenses != null)
         {
            foreach (LicenseNode item in CurrentLicenses)
            {
               // Only non-server assigned licences of the same type are compared, and the first
               // prefix match ends the search.
               if (!item.LicenseType.Equals(MachineOrLicenseType.Server) && item.LicenseType.Equals(selectedLicense.LicenseType))
               {
                  if (SerialNumberValidation(item.SerialNumber, selectedLicense.SerialNumber))
                  {
                     isRelatedSerialNumberInstalled = true;
                     break;
                  }
               }
            }
         }

         return isRelatedSerialNumberInstalled;
      }

      /// <summary>
      /// Method to ImportSelectionExecute
      /// </summary>
      private void ImportSelectionExecute()
      {
         // A new import helper is created before LicenseFilePath is assigned below, because the
         // setter reads its ImportPath and IsValidImport.
         importLicenseViewModelObject = new ImportLicenseViewModel();
         isCDPathFound = false;
         ImportErrorMessage = string.Empty;
         // Written to the backing field, so no change notification is raised for this reset.
         canNextImportButtonEnable = false;
         if (persistLicensePath)
         {
            LicenseFilePath = licenseFilePath;
         }
         else
         {
            LicenseFilePath = string.Empty;
         }

         var assignedCollection = WizardModeViewModel.FetchAssignedLicenses(MachineSelectionViewModel.SelectedMachineInWizard);
         if (WizardLaunchEventHandler != null)
         {
            // A non-empty result is a path found by the import helper; it is assigned below and
            // isCDPathFound lets a ".zip" path pass validation.
            string path = importLicenseViewModelObject.CDDirectoryPath();
            if (!string.IsNullOrEmpty(path))
            {
               // When the import is invalid, the message is set first. Assigning the path then
               // hits the IsValidImport check in ImportOperationsBasedOnPathType, which sets
               // IsValidImport back to true and returns, so the message stays and Next stays
               // disabled.
               if (!importLicenseViewModelObject.IsValidImport)
               {
                  LicenseManagerLogger2.LogWarning("Multiple license(s) can't be imported in wizard mode");
                  ImportErrorMessage = "Multiple license(s) can't be imported in wizard mode";
                  persistLicensePath = false;
                  this.CanNextImportButtonEnable = false;
               }

               isCDPathFound = true;
               LicenseFilePath = path;
            }

            if (assignedCollection != null && assignedCollection.Count > 0)
            {
               // Only the licensed page receives the machine's assigned licences before it is
               // shown.
               InstalledLicenses = assignedCollection;
               WizardLaunchEventHandler.Invoke(AllWizard.LicensedSelectionWizard, null);
            }
            else
            {
               WizardLaunchEventHandler.Invoke(AllWizard.UnlicensedSelectionWizard, null);
            }
         }
      }

      /// <summary>
      /// Method to  BrowserSelectionExecute
      /// </summary>
      [ExcludeFromCodeCoverage]
      private void BrowserSelectionExecute()
      {
         try
         {
            // Resets the flag, so the file picked below is validated instead of being skipped once
            // by ImportOperationsBasedOnPathType.
            if (!importLicenseViewModelObject.IsValidImport)
            {
               importLicenseViewModelObject.IsValidImport = true;
            }

            var openFileDialog = new OpenFileDialog { DefaultExt = ".txt", Filter = FilterItem };

            var result = openFileDialog.ShowDialog();
            // Cancelling the dialog leaves the path and its validation result unchanged.
            if (result == true)
            {
               LicenseFilePath = openFileDialog.FileName;
            }
         }
         catch (FileNotFoundException fileException)
         {
            // A FileNotFoundException is only logged; any other exception is logged and rethrown
            // to the caller.
            LicenseManagerLogger2.LogError(fileException.Message + fileException.StackTrace);
         }
         catch (Exception exception)
         {
            LicenseManagerLogger2.LogError(exception.Message + exception.StackTrace);
            throw;
         }
      }

      private void SetLicenseFileFilter()
      {
         // "*.Lic" is the text shown in the dialog and "*.lic" is the pattern used to match files.
         FilterItem = "*.Lic|*.lic";
      }

      private void ImportOperationsBasedOnPathType(string importLicensePath)
      {
         // This runs on every LicenseFilePath assignment, so the previous extraction folder is
         // always removed before a new path is checked. Without this, files from an earlier
         // selection would be counted in ValidateLicensePath.
         if (Directory.Exists(importLicenseViewModelObject.ImportPath))
         {
            Directory.Delete(importLicenseViewModelObject.ImportPath, true);
         }

         // IsValidImport false works as a one-time skip: it is set back to true and this path is
         // not validated, so a message set beforehand is kept.
         if (!importLicenseViewModelObject.IsValidImport)
         {
            importLicenseViewModelObject.IsValidImport = true;
            return;
         }

         // An empty or blank path clears the message and disables Next, but leaves
         // persistLicensePath unchanged.
         if (string.IsNullOrEmpty(importLicensePath.Trim()))
         {
            ImportErrorMessage = string.Empty;
            CanNextImportButtonEnable = false;
         }
         else if (importLicensePath.EndsWith(".lic", StringComparison.OrdinalIgnoreCase) || importLicensePath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) && isCDPathFound)
         {
            // In the condition above, && binds tighter than ||, so a ".lic" path is always checked
            // while a ".zip" path is checked only when isCDPathFound is true. Any other path gets
            // the rejection message below.
            ValidateLicensePath(importLicensePath);
         }
         else
         {
               LicenseManagerLogger2.LogWarning("The selected file/folder cannot be imported. Please select a license file.");
               ImportErrorMessage = "The selected file/folder cannot be imported. Please select a license file.";
               CanNextImportButtonEnable = false;
               persistLicensePath = false;
         }
      }

      private void ValidateLicensePath(string licensePath)
      {
         // A path that does not exist disables Next and clears persistLicensePath, so the path is
         // not kept on the next entry.
         if (!File.Exists(licensePath))
         {
            persistLicensePath = false;
            CanNextImportButtonEnable = false;
            LicenseManagerLogger2.LogWarning("No valid licenses available.");
            ImportErrorMessage = "No valid licenses available.";
         }
         else
         {
            try
            {
               // Extracts or copies into ImportPath, which was emptied earlier by
               // ImportOperationsBasedOnPathType, so only this file's contents are counted.
               importLicenseViewModelObject.ExtractLicenseFiles(licensePath, string.Empty);
               // The ordinal checks count only names ending in ".lic" or ".LIC"; a file ending in
               // ".Lic" is not counted.
               IEnumerable<string> filesList = Directory.GetFiles(importLicenseViewModelObject.ImportPath, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".lic", StringComparison.Ordinal) || s.EndsWith(".LIC", StringComparison.Ordinal));
               // Exactly one licence file is accepted; zero or two or more give "No valid licenses
               // available.". For example, a zip holding two ".lic" files is rejected.
               if (filesList.Count() == 1)
               {
                  ImportErrorMessage = string.Empty;
                  persistLicensePath = true;
                  CanNextImportButtonEnable = true;
                  // The ordinal check means only a lower-case ".zip" path shows the ordering
                  // notice, which replaces the empty message set just above.
                  if (licensePath.EndsWith(".zip", StringComparison.Ordinal))
                  {
                     LicenseManagerLogger2.LogWarning("The files will be imported as per the order in zip file.");
                     ImportErrorMessage = "The files will be imported as per the order in zip file.";
                  }
               }
               else
               {
                  persistLicensePath = false;
                  CanNextImportButtonEnable = false;
                  LicenseManagerLogger2.LogWarning("No valid licenses available.");
                  ImportErrorMessage = "No valid licenses available.";
               }
            }
            catch (FileNotFoundException exception)
            {
               // The exception is logged, and the message and Next state keep their earlier
               // values.
               LicenseManagerLogger2.LogError(exception.Message + exception.StackTrace);
            }
         }
      }

      private IEnumerable<LicenseNode> FetchValidLicensesForInstall(ObservableCollection<LicenseNode> tempNodes)
      {
         // Builds the list for NewLicenses. Server licences pass through the component-name rule.
         // Other licences pass only when the store holds licences with the same serial and the
         // usage rule accepts them, so a non-server licence missing from the store is dropped
         // without a message.
         ObservableCollection<LicenseNode> newLicenses = new ObservableCollection<LicenseNode>();
         IEnumerable<LicenseNode> serialValueMatchedLicenses = null;
         bool status;
         foreach (LicenseNode licenseItem in tempNodes)
         {
            if (licenseItem.LicenseType.Equals(MachineOrLicenseType.Server))
            {
               if (ValidateComponentNameForInstall(licenseItem))
               {
                  newLicenses.Add(licenseItem);
               }
            }
            else
            {
               serialValueMatchedLicenses = FetchSerialValueMatchedLicenses(licenseItem);
               if (serialValueMatchedLicenses != null && serialValueMatchedLicenses.ToList().Count > 0)
               {
                  status = ValidateLicenseIsValidForInstall(serialValueMatchedLicenses, licenseItem);
                  if (status)
                  {
                     newLicenses.Add(licenseItem);
                  }
                  else
                  {
                     LicenseManagerLogger2.LogWarning(string.Format(
                       CultureInfo.CurrentCulture,
                       "{0} license '{1}' with serial number - {2} {3} ",
                       licenseItem.LicenseType,
                       licenseItem.ComponentName,
                       licenseItem.SerialNumber,
                       "is in use."));
                     errorMessageText.AppendLine(string.Format(
                       CultureInfo.CurrentCulture,
                       "{0} license '{1}' with serial number - {2} {3} ",
                       licenseItem.LicenseType,
                       licenseItem.ComponentName,
                       licenseItem.SerialNumber,
                       "is in use."));
                  }
               }
            }
         }

         return newLicenses;
      }

      private bool ValidateLicenseIsValidForInstall(IEnumerable<LicenseNode> serialValueMatchedLicenses, LicenseNode licenseItem)
      {
         // Returns whether the licence may be installed on the wizard's machine; a rejection may
         // add the stored licence to usedLicenses.
         bool status = true;
         LicenseNode serialNumberSameNode = licenseItem;
         using (LicenseDataModel dataModel = new LicenseDataModel())
         {
            // When the inventory path is already stored, the licence itself is checked. Otherwise
            // the first stored licence with the same type and serial is checked, which can be
            // null.
            LicenseNode itemInstalled = dataModel.FetchLicenseByLicensePath(licenseItem.LicenseFilePathInInventory);
            if (itemInstalled == null)
            {
               serialNumberSameNode = dataModel.FetchLicenseBySerialNumber(licenseItem.LicenseType, licenseItem.SerialNumber).FirstOrDefault();
            }
         }

         // With "TRUE" configuration, a licence is refused only when it is already assigned to
         // this wizard machine.
         if (LicenseConfigurationType.ToUpper(CultureInfo.InvariantCulture).Equals("TRUE"))
         {
            if (serialNumberSameNode != null && serialNumberSameNode.MachinesList != null && serialNumberSameNode.MachinesList.ToList().Count > 0 && serialNumberSameNode.MachinesList.Contains(MachineSelectionViewModel.SelectedMachineInWizard))
            {
               usedLicenses.Add(serialNumberSameNode);
               status = false;
            }
         }
         else
         {
            if (serialValueMatchedLicenses != null && serialValueMatchedLicenses.ToList().Count > 0)
            {
               // Otherwise any matched licence assigned to other machines, with a serial different
               // from this one, blocks the install.
               ObservableCollection<LicenseNode> temp = new ObservableCollection<LicenseNode>(serialValueMatchedLicenses.Where(a => a.MachinesList != null && a.MachinesList.ToList().Count > 0 && !a.MachinesList.Contains(MachineSelectionViewModel.SelectedMachineInWizard) && !a.SerialNumber.Equals(licenseItem.SerialNumber)));
               if (temp.ToList().Count > 0)
               {
                  status = false;
               }

               // The checked licence being assigned to any machine also blocks it; it is recorded
               // as used only when that machine is the wizard's machine.
               if (serialNumberSameNode != null && serialNumberSameNode.MachinesList != null && serialNumberSameNode.MachinesList.ToList().Count > 0)
               {
                  status = false;
                  if (serialNumberSameNode.MachinesList.Contains(MachineSelectionViewModel.SelectedMachineInWizard))
                  {
                     usedLicenses.Add(serialNumberSameNode);
                  }
               }
            }
         }

         return status;
      }

      private bool ValidateComponentNameForInstall(LicenseNode licenseItem)
      {
         bool status = false;
         string serverOSVersion = string.Empty;
         string serverOS = string.Empty;
         string serverComponentName = licenseItem.ComponentName;
         if (serverComponentName.Contains('_'))
         {
            // Removes the upper-cased inventory file name plus "_", then "_" plus the server
            // version. Example: file "srv1.lic", component "SRV1_ANY_v2" and version "v2" give
            // "ANY_v2" and then "ANY". The replacements are case-sensitive.
            string componentNameWithoutServerName = serverComponentName.Replace(Path.GetFileName(licenseItem.LicenseFilePathInInventory).ToUpper(CultureInfo.InvariantCulture).Replace(".LIC", string.Empty) + "_", string.Empty);
            serverOSVersion = licenseItem.LicenseServerVersion;
            serverOS = componentNameWithoutServerName.Replace("_" + serverOSVersion, string.Empty);
            if (serverOSVersion.ToUpper(CultureInfo.InvariantCulture).Contains("V"))
            {
               serverOSVersion = serverOSVersion.ToUpper(CultureInfo.InvariantCulture).Replace("V", string.Empty);
            }
         }

         // An "ANY" licence is accepted unless one of its MachinesList entries contains the wizard
         // machine name. With no '_' in the component name, serverOS stays empty and the next
         // branch compares it with the machine name.
         if (serverOS.ToUpper(CultureInfo.InvariantCulture).Equals("ANY"))
         {
            status = true;
            if (licenseItem.MachinesList != null && licenseItem.MachinesList.ToList().Count > 0)
            {
               foreach (string name in licenseItem.MachinesList.ToList())
               {
                  if (name.Contains(MachineSelectionViewModel.SelectedMachineInWizard))
                  {
                     status = false;
                     LicenseManagerLogger2.LogWarning(string.Format(
                       CultureInfo.CurrentCulture,
                       "{0} license '{1}' with serial number - {2} {3} ",
                       licenseItem.LicenseType,
                       licenseItem.ComponentName,
                       licenseItem.SerialNumber,
                       "is in use."));
                     this.errorMessageText.AppendLine(string.Format(
                       CultureInfo.CurrentCulture,
                       "{0} license '{1}' with serial number - {2} {3} ",
                       licenseItem.LicenseType,
                       licenseItem.ComponentName,
                       licenseItem.SerialNumber,
                       "is in use."));
                     break;
                  }
               }
            }
         }
         else
         {
            status = true;
            // The upper-cased host part is compared exactly with the wizard machine name; a match
            // is accepted only while the licence is assigned to no machine.
            if (serverOS.ToUpper(CultureInfo.InvariantCulture).Equals(MachineSelectionViewModel.SelectedMachineInWizard))
            {
               if (licenseItem.MachinesList != null && licenseItem.MachinesList.ToList().Count > 0)
               {
                  status = false;
                  LicenseManagerLogger2.LogWarning(string.Format(
                    CultureInfo.CurrentCulture,
                    "{0} license '{1}' with serial number - {2} {3} ",
                    licenseItem.LicenseType,
                    licenseItem.ComponentName,
                    licenseItem.SerialNumber,
                    "is in use."));
                  this.errorMessageText.AppendLine(string.Format(
                    CultureInfo.CurrentCulture,
                    "{0} license '{1}' with serial number - {2} {3} ",
                    licenseItem.LicenseType,
                    licenseItem.ComponentName,
                    licenseItem.SerialNumber,
                    "is in use."));
               }
            }
            else
            {
               // A host part naming another machine is rejected and recorded as not related to
               // this machine.
               status = false;
               LicenseManagerLogger2.LogWarning(string.Format(
                 CultureInfo.CurrentCulture,
                 "{0} license '{1}' with serial number - {2} {3} ",
                 licenseItem.LicenseType,
                 licenseItem.ComponentName,
                 licenseItem.SerialNumber,
                 "is not related to this machine."));
               this.errorMessageText.AppendLine(string.Format(
                 CultureInfo.CurrentCulture,
                 "{0} license '{1}' with serial number - {2} {3} ",
                 licenseItem.LicenseType,
                 licenseItem.ComponentName,
                 licenseItem.SerialNumber,
                 "is not related to this machine."));
            }
         }

         return status;
      }

      private void LaunchLicenseGrid()
      {
         if (ConfirmDialogEventHandler != null)
         {
            // Asks the view to open the licence dialog, named by the sender string.
            ConfirmDialogEventHandler.Invoke("License", null);
         }
      }

      private void ExitItemExecute()
      {
         // Leaving the update page with candidate licences still pending first asks for
         // confirmation; any other page closes at once.
         if (CurrentWizard == AllWizard.UpdateLicenseWizard && NewLicenses != null && NewLicenses.Count() > 0)
         {
            if (ConfirmDialogEventHandler != null)
            {
               ConfirmDialogEventHandler.Invoke("Confirm", null);
            }
         }
         else
         {
            if (this.WizardCloseEventHandler != null)
            {
               this.WizardCloseEventHandler.Invoke(null, null);
            }
         }
      }

      private void AppendLicenseExecute()
      {
         // Runs immediately; LaunchOperationsBasedOnProgressType checks the append rule before
         // installing.
         wizardEvents.ProgressOperation = WizardOperationType.Append;
         this.LaunchOperationsBasedOnProgressType();
      }

      private void LeaveActiveLicense()
      {
         // Moves on without installing; the active licence is left in place. This command does not
         // set IsLeaveActiveLicense.
         if (WizardLaunchEventHandler != null)
         {
            WizardLaunchEventHandler.Invoke(AllWizard.ProcessMoreWizard, null);
            this.CurrentWizard = AllWizard.ProcessMoreWizard;
         }
      }

      private void UpgradeActiveLicense()
      {
         wizardEvents.ProgressOperation = WizardOperationType.Upgrade;
         this.LaunchOperationsBasedOnProgressType();
      }

      private void ReplaceLicenseExecute()
      {
         wizardEvents.ProgressOperation = WizardOperationType.Replace;
         // Only records Replace; the progress install page later triggers the overwrite.
         this.WizardLaunchEventHandler.Invoke(AllWizard.ProgressInstallWizard, null);
      }

      private void InstallLicenseFromWizard(LicenseInstallType installType)
      {
         ObservableCollection<LicenseNode> installedLicenseNodes = new ObservableCollection<LicenseNode>();
         // Installs only the first new licence, on the machine resolved by
         // FindImportOperationWizard.
         LicenseNode selectedLicense = NewLicenses.ToList()[0];
         string localLicenseFilePath = string.Empty;
         using (LicenseModel licenseModel = new LicenseModel())
         {
            localLicenseFilePath = licenseModel.LicenseFileCheckOnLocalMachine(selectedLicense);
         }

         // With no local copy of the licence file, the method returns without a message or a page
         // change, so the progress page stays up.
         if (!File.Exists(localLicenseFilePath))
         {
            return;
         }

         string errorMessage = string.Empty;
         // Overwrite first removes the machine's existing licence file and data records and
         // updates the server configuration, and only then installs.
         if (installType.Equals(LicenseInstallType.Overwrite))
         {
            using (InstallLicenseModel installModel = new InstallLicenseModel())
            {
               installModel.RemoveExistingFileAndUpdateDataModelOnOverwrite(selectedMachine);
            }

            InstallLicenseModel.UpdateTheServerConfigurationFileInOverwrite(selectedMachine, selectedLicense);
         }

         // An empty result means success; any text is shown on the error page.
         errorMessage = InstallLicenseModel.InstallLicenseFileBasedOnMachineType(selectedMachine, selectedLicense, localLicenseFilePath, installType, true);
         if (!string.IsNullOrEmpty(errorMessage))
         {
            LicenseManagerLogger2.LogInfo(selectedLicense.ComponentName + "-" + selectedLicense.SerialNumber + " license installation failed on " + selectedMachine.MachineName);
            errorMessageText.AppendLine(errorMessage);
            WizardLaunchEventHandler.Invoke(AllWizard.ErrorWizard, null);
            CurrentWizard = AllWizard.ErrorWizard;
         }
         else
         {
            LicenseManagerLogger2.LogInfo(selectedLicense.ComponentName + "-" + selectedLicense.SerialNumber + " license installed successfully on " + selectedMachine.MachineName);
            installedLicenseNodes.Add(selectedLicense);
            if (installedLicenseNodes.Count() > 0)
            {
               // A licence-server licence opens the options page only for named-user or device
               // components and otherwise goes straight to reread. A Server licence always opens
               // the options page, and any other type goes to more processing.
               if (selectedLicense.LicenseType.Equals(MachineOrLicenseType.LicenseServer))
               {
                  if (LicenseServerModel.LicenseComponentNamedUserOrDevice(selectedLicense))
                  {
                     serverLicense = selectedLicense;
                     this.WizardLaunchEventHandler.Invoke(AllWizard.ServerLicenseOptionsWizard, null);
                     CurrentWizard = AllWizard.ServerLicenseOptionsWizard;
                  }
                  else
                  {
                     this.DoReread();
                  }
               }
               else if (selectedLicense.LicenseType.Equals(MachineOrLicenseType.Server))
               {
                  serverLicense = selectedLicense;
                  this.WizardLaunchEventHandler.Invoke(AllWizard.ServerLicenseOptionsWizard, null);
                  CurrentWizard = AllWizard.ServerLicenseOptionsWizard;
               }
               else
               {
                  this.WizardLaunchEventHandler.Invoke(AllWizard.ProcessMoreWizard, null);
                  CurrentWizard = AllWizard.ProcessMoreWizard;
               }
            }

            this.successfullyInstalledLicenses = installedLicenseNodes;
            // Clears a static flag on LicenseViewModel once an install succeeds.
            LicenseViewModel.WizardInstall = false;
         }
      }

      private void UpgradeLicenseAfterValidation()
      {
         ObservableCollection<LicenseNode> installedLicenseNodes = new ObservableCollection<LicenseNode>();
         LicenseNode selectedLicenseToInstall = NewLicenses.ToList()[0];
         string serialNumber = selectedLicenseToInstall.SerialNumber;
         if (serialNumber.Contains('-'))
         {
            serialNumber = serialNumber.Split('-')[0].Trim();
         }

         // The serial prefix, for example "X100" from "X100-3", is compared with the prefix of
         // assigned licences of the same type, and only the first match is used. When nothing
         // matches, the method changes no page and adds no message.
         IEnumerable<LicenseNode> currentLicense = CurrentLicenses.Where(a => a.SerialNumber.Split('-')[0].Trim().Equals(serialNumber) && a.LicenseType.Equals(selectedLicenseToInstall.LicenseType));
         if (currentLicense != null && currentLicense.ToList().Count > 0)
         {
            // The upgrade runs only for a strictly higher UpgradeIndex, for example 3 over 2; an
            // equal or lower index is reported as skipped.
            if (selectedLicenseToInstall.UpgradeIndex > currentLicense.ToList()[0].UpgradeIndex)
            {
               string errorMessage = string.Empty;
               using (UpgradeLicenseModel upgradeLicenseModel = new UpgradeLicenseModel())
               {
                  // The active status is updated only after the upgrade succeeds, and an error
                  // from either call sends the flow to the error page.
                  errorMessage = upgradeLicenseModel.ManageUpgradeForAssignedLicense(selectedMachine, currentLicense.ToList()[0], selectedLicenseToInstall);
                  if (string.IsNullOrEmpty(errorMessage))
                  {
                     installedLicenseNodes.Add(selectedLicenseToInstall);
                     errorMessage = upgradeLicenseModel.UpdateLicenseActiveStatus(currentLicense.ToList()[0], selectedLicenseToInstall);
                  }
               }

               if (!string.IsNullOrEmpty(errorMessage))
               {
                  LicenseManagerLogger2.LogInfo("Manage upgrade license operation failed on " + selectedMachine.MachineName);
                  errorMessageText.AppendLine(errorMessage);
                  WizardLaunchEventHandler.Invoke(AllWizard.ErrorWizard, null);
                  CurrentWizard = AllWizard.ErrorWizard;
               }
               else
               {
                  this.successfullyInstalledLicenses = installedLicenseNodes;
                  LicenseManagerLogger2.LogInfo("Manage upgrade license operation completed on " + selectedMachine.MachineName);
                  // A licence-server upgrade goes to reread, and any other type goes to the
                  // more-processing page.
                  if (selectedLicenseToInstall.LicenseType.Equals(MachineOrLicenseType.LicenseServer))
                  {
                     this.DoReread();
                  }
                  else
                  {
                     WizardLaunchEventHandler.Invoke(AllWizard.ProcessMoreWizard, null);
                     CurrentWizard = AllWizard.ProcessMoreWizard;
                  }
               }
            }
            else
            {
               errorMessageText.AppendLine(string.Format(
                CultureInfo.CurrentCulture,
                "{0} license '{1}' with serial number - {2} {3} ",
                selectedLicenseToInstall.LicenseType,
                selectedLicenseToInstall.ComponentName,
                selectedLicenseToInstall.SerialNumber,
                "is skipped as higher version of license is already installed."));
               WizardLaunchEventHandler.Invoke(AllWizard.ErrorWizard, null);
               CurrentWizard = AllWizard.ErrorWizard;
            }
         }
      }

      private void DoReread()
      {
         if (WizardLaunchEventHandler != null)
         {
            if (selectedMachine != null)
            {
               // The static field is set before the page is raised, so the reread page can read
               // the machine. When selectedMachine is null, nothing happens.
               WizardOperationsViewModel.serverMachineForRead = selectedMachine;
               WizardLaunchEventHandler.Invoke(AllWizard.RereadLicenseWizard, null);
               CurrentWizard = AllWizard.RereadLicenseWizard;
            }
         }
      }

      private void FetchLicensesInInventoryForWizardInstall(ObservableCollection<LicenseNode> tempNodes, ObservableCollection<LicenseNode> skippedLicenseNodes)
      {
         // Merges licences the model skipped into tempNodes; with none, tempNodes is left
         // unchanged.
         if (skippedLicenseNodes == null || skippedLicenseNodes.Count() == 0)
         {
            return;
         }

         bool importedLicensesExist = true;
         ObservableCollection<LicenseNode> importedLicenses = new ObservableCollection<LicenseNode>(tempNodes);
         // An empty import means AddLicenseBasedOnImportedLicensesExist adds each accepted skipped
         // licence without comparison.
         if (tempNodes != null && tempNodes.Count == 0)
         {
            importedLicensesExist = false;
         }

         foreach (LicenseNode licenseItem in skippedLicenseNodes)
         {
            if (licenseItem.LicenseType.Equals(MachineOrLicenseType.Server))
            {
               // A skipped Server licence is added only when its component name is valid for this
               // machine and no node with that component name is already present.
               if (ValidateComponentNameForInstall(licenseItem))
               {
                  IEnumerable<LicenseNode> tempList = tempNodes.Where(a => a.ComponentName.Equals(licenseItem.ComponentName));
                  if (tempList == null || tempList.ToList().Count == 0)
                  {
                     tempNodes.Add(licenseItem);
                  }
               }
            }
            else
            {
               // Non-server licences missing from the store are ignored here, as in
               // FetchValidLicensesForInstall.
               IEnumerable<LicenseNode> serialValueMatchedLicenses = FetchSerialValueMatchedLicenses(licenseItem);
               if (serialValueMatchedLicenses != null && serialValueMatchedLicenses.ToList().Count > 0)
               {
                  bool status = ValidateLicenseIsValidForInstall(serialValueMatchedLicenses, licenseItem);
                  if (status)
                  {
                     AddLicenseBasedOnImportedLicensesExist(tempNodes, importedLicensesExist, importedLicenses, licenseItem);
                  }
                  else
                  {
                     // A licence in use also removes its matching imported node, so the same
                     // serial is not installed from either list.
                     RemoveLicenseFromTempNodes(licenseItem, tempNodes);
                     errorMessageText.AppendLine(string.Format(
                        CultureInfo.CurrentCulture,
                        "{0} license '{1}' with serial number - {2} {3} ",
                        licenseItem.LicenseType,
                        licenseItem.ComponentName,
                        licenseItem.SerialNumber,
                        "is in use."));
                  }
               }
            }
         }
      }

      private void StartProgressImportData(object sender, LicenseModelEventArgs e)
      {
         if (e != null)
         {
            // Only the maximum is relayed at start; the current value arrives with later updates.
            LicenseModelViewEventArgs progressArgs = new LicenseModelViewEventArgs();
            progressArgs.MaxValue = e.MaxValue;
            this.ImportProgressStart(null, progressArgs);
         }
      }

      private void UpdateProgressImportData(object sender, LicenseModelEventArgs e)
      {
         if (e != null)
         {
            LicenseModelViewEventArgs progressArgs = new LicenseModelViewEventArgs();
            // Copies both values into the view-model argument type that subscribers receive.
            progressArgs.CurrentValue = e.CurrentValue;
            progressArgs.MaxValue = e.MaxValue;
            this.ImportUpdateProgressValue(null, progressArgs);
         }
      }

      private void CloseProgressImportData(object sender, LicenseModelEventArgs e)
      {
         if (this.ImportProgressComplete != null)
         {
            // Raised with null arguments; only the end of the import is signalled.
            this.ImportProgressComplete(null, null);
         }
      }

      private void LicenseModelShowMessageForImportOnSingleNodeEventHandler(object sender, EventArgs e)
      {
         // The message text travels as the sender, so a null sender has nothing to record.
         if (sender == null)
         {
            return;
         }

         // Every message is added to the shared buffer; only those containing "is corrupt or has
         // an invalid" are also logged as warnings.
         this.errorMessageText.AppendLine(sender.ToString());
         if (sender.ToString().Contains("is corrupt or has an invalid"))
         {
            LicenseManagerLogger2.LogWarning(sender.ToString());
         }
      }
   }
}
