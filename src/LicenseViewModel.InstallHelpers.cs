namespace LicenseManagerViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;
    using System.Windows;
    using ElleLix.Diagnostics;
    using LicenseManagerEntity;
    using LicenseManagerModel;

    /// <summary>
    /// Super View Model Class for License
    /// </summary>
    public partial class LicenseViewModel : ViewModelBase, IComponentPurchaseViewColumns, INotifyPropertyChanged
    {
        /// <summary>
        /// Install license from available list
        /// </summary>
        /// <param name="installLicenseList">Selected license collection for install</param>
        /// <param name="listOfLicenseWithStatus">contains install licenses</param>
        /// <param name="importLicenseList">List of license fetches from license file</param>
        /// <param name="processedCollection">Installed license collection</param>
        /// <param name="item">Select single license for install</param>
        private void PrepareCollectionForInstall(
                            ObservableCollection<LicenseNode> installLicenseList,
                            List<LicenseNode> listOfLicenseWithStatus,
                            IEnumerable<LicenseNode> importLicenseList,
                            ObservableCollection<LicenseNode> processedCollection,
                            LicenseNode item)
        {
            // Keeps only licenses for the same component on the same server, with the server name
            // matched case-insensitively, so one import batch can hold several upgrade levels of
            // one component.
            var filteredLicenseCollection = new ObservableCollection<LicenseNode>(importLicenseList.Where(a => a.ComponentName == item.ComponentName && string.Compare(a.ServerName, item.ServerName, StringComparison.OrdinalIgnoreCase) == 0));

            // Highest UpgradeIndex comes first, so FirstOrDefault below gives the newest upgrade
            // level. For indexes 0, 2 and 1 the order becomes 2, 1, 0 and the index 2 license is
            // picked.
            filteredLicenseCollection = new ObservableCollection<LicenseNode>(filteredLicenseCollection.OrderByDescending(a => a.UpgradeIndex));

            // Null when nothing matched. IsUpgradeLicenseInstalled returns false for null, so that
            // case falls through to the last branch and a null is added to
            // listOfLicenseWithStatus.
            LicenseNode maximumLicenseObj = filteredLicenseCollection.FirstOrDefault();

            // Every matching license counts as processed, not just the one picked, so the caller
            // does not handle the lower upgrade levels again as separate installs.
            foreach (var license in filteredLicenseCollection)
            {
                processedCollection.Add(license);
            }
            // Takes the upgrade path only when a non-server license with the same base serial
            // number is already installed on a machine.
            if (IsUpgradeLicenseInstalled(maximumLicenseObj))
            {
                // Can return null if no active license of this component exists on the server.
                LicenseNode assignedLicenseObj = FetchAssignedLicenseObjectForUpgradeLicense(maximumLicenseObj);

                var licenseOrder = new LicenseOrder();

                // LicenseOrder decides which license ranks higher. Only a strictly greater result
                // queues the new license, so an equal license is treated like a lower one.
                int result = licenseOrder.Compare(maximumLicenseObj, assignedLicenseObj);
                if (result > 0)
                {
                    installLicenseList.Add(maximumLicenseObj);
                }
                else
                {
                    // The imported license is not higher than the one assigned, so it is not
                    // installed. The code looks up the stored copy only to choose which message to
                    // report.
                    LicenseNode existingLicense = null;
                    using (var licenseDataModel = new LicenseDataModel())
                    {
                        // The lookup by inventory path comes first, and the lookup by type and
                        // serial number is used only when the path gives nothing.
                        existingLicense = licenseDataModel.FetchLicenseByLicensePath(maximumLicenseObj.LicenseFilePathInInventory);
                        if (existingLicense == null)
                        {
                            existingLicense = licenseDataModel.FetchLicense(maximumLicenseObj.LicenseType, maximumLicenseObj.SerialNumber);
                        }
                    }
                    if (existingLicense != null)
                    {
                        // A stored copy that is assigned to no machine is reported as skipped
                        // because a higher version is present.
                        if (null == existingLicense.MachinesList || existingLicense.MachinesList.ToList().Count == 0)
                        {
                            this.installationResultInSingleNode = "Install operation skipped as higher version of license is already installed.";
                        }
                        else
                        {
                            // A message is set only when the selected machine already holds the
                            // license. If the license is assigned only to other machines, no
                            // message is set here.
                            if (existingLicense.MachinesList.Contains(MachineViewModel.SelectedMachine.MachineName))
                            {
                                this.installationResultInSingleNode = "Install license failed. License already installed.";
                            }
                        }
                    }
                }
            }
            else
            {
                // This is not an upgrade of an installed license, so the caller handles the newest
                // one as a normal install.
                listOfLicenseWithStatus.Add(maximumLicenseObj);
            }
        }

        /// <summary>
        /// check whether the upgrade license available or not
        /// </summary>
        /// <param name="licenseObject">License object </param>
        /// <returns>return license available status</returns>
        private static bool IsUpgradeLicenseInstalled(LicenseNode licenseObject)
        {
            // Server licenses never go through the upgrade path, and neither does a null input.
            if (null == licenseObject || licenseObject.LicenseType.Equals(MachineOrLicenseType.ServerLicense))
            {
                return false;
            }

            // The part before the first '-' is taken as the base serial, which is compared with
            // OriginalSerialNo. For example, "1234-2" becomes "1234". A serial with no '-' is used
            // as it is.
            string serialNumberValue = licenseObject.SerialNumber;
            if (serialNumberValue.Contains('-'))
            {
                serialNumberValue = serialNumberValue.Split('-')[0];
            }

            IEnumerable<LicenseNode> filteredCollection = null;
            using (var dataModel = new LicenseDataModel())
            {
                // A match needs the same base serial, component and license type, and the node
                // must be a License node installed on a machine. Only the Count below uses this
                // result, and it is computed while the data model is still open.
                filteredCollection = dataModel.FetchAllLicenseNodes().Where(a => string.Compare(a.OriginalSerialNo, serialNumberValue, StringComparison.OrdinalIgnoreCase) == 0 && a.ComponentName == licenseObject.ComponentName && a.LicenseType == licenseObject.LicenseType && a.NodeType == MachineOrLicenseType.License && a.MachinesList.Count > 0);
            }

            // The Where is lazy, so it runs here, after the using block has disposed the data
            // model. This only works if FetchAllLicenseNodes returns a collection that is already
            // filled.
            return filteredCollection.Count() > 0;
        }

        /// <summary>
        /// fetching the assigned license object for given upgrade license
        /// </summary>
        /// <param name="licenseObject">given license object</param>
        /// <returns>returns assigned license object for upgrade</returns>
        private static LicenseNode FetchAssignedLicenseObjectForUpgradeLicense(LicenseNode licenseObject)
        {
            if (null == licenseObject)
            {
                return null;
            }

            IEnumerable<LicenseNode> filteredCollection = null;
            using (var dataModel = new LicenseDataModel())
            {
                // Only active, installed License nodes of the same type on the same server count.
                filteredCollection = dataModel.FetchAllLicenseNodes().Where(a => a.IsActive && a.MachinesList.Count > 0 && a.ComponentName == licenseObject.ComponentName && a.NodeType == MachineOrLicenseType.License && a.LicenseType == licenseObject.LicenseType && string.Compare(a.ServerName, licenseObject.ServerName, StringComparison.OrdinalIgnoreCase) == 0);
            }

            // Like above, the query is lazy and runs here, after the data model is disposed. If
            // several nodes match, the first one in store order is returned.
            return filteredCollection.FirstOrDefault();
        }

        /// <summary>
        /// Remove license from system tab or purchase tab
        /// </summary>
        /// <param name="item">Selected item</param>
        /// <returns>Return remove result</returns>
        private static string RemoveLicenseBasedOnType(LicenseNode item)
        {
            // An empty result means the delete succeeded. A null item also returns empty, which
            // means "nothing to report".
            string result = string.Empty;
            if (null == item)
            {
                return result;
            }

            if (item.LicenseType.Equals(MachineOrLicenseType.ServerLicense))
            {
                // A server license is deleted only when no machine holds it and its inventory file
                // exists. A missing file gives the same "already assigned" message as a license
                // that is assigned.
                if ((item.MachinesList == null || item.MachinesList.ToList().Count == 0) && File.Exists(item.LicenseFilePathInInventory))
                {
                    using (var licenseModel = new LicenseModel())
                    {
                        result = licenseModel.VerifyAndDeleteDirectory(result, item);
                    }
                }
                else
                {
                    result = "Can't delete the component '" + item.ComponentName + "' as it's already assigned.";
                }
            }
            else
            {
                // Other license types use the base serial, the part before the first '-', so that
                // every upgrade level of the license is removed together.
                string serialNumber = item.SerialNumber;
                if (item.SerialNumber.Contains('-'))
                {
                    serialNumber = item.SerialNumber.Split('-')[0];
                }

                using (var licenseModel = new LicenseModel())
                {
                    IList<LicenseNode> licenseNodes = licenseModel.FetchLicense(item.LicenseType, serialNumber);
                    var installedPrimaryLicense = licenseNodes.Where(a => a.MachinesList != null && a.MachinesList.Count() > 0).FirstOrDefault();

                    // If any upgrade level of the license is assigned, the whole family is kept.
                    // Nothing is deleted unless all levels are unassigned.
                    if (installedPrimaryLicense != null)
                    {
                        result = "Can't delete the component '" + item.ComponentName + "' as it's already assigned.";
                    }
                    else
                    {
                        foreach (var license in licenseNodes)
                        {
                            // The previous result is passed into each call, so whatever
                            // VerifyAndDeleteDirectory does with it carries across the loop. The
                            // value returned for the last license is what gets returned.
                            result = licenseModel.VerifyAndDeleteDirectory(result, license);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Find the machine related to the selected license and keep it as the purchase tab machine
        /// </summary>
        /// <param name="machineName">Machine name, optionally followed by the service details in brackets</param>
        private static void UpdateSelectedLicenseRelatedMachine(string machineName)
        {
            // The expected input is "Name (x) (service)". The name is the text before the first
            // '(', and the service name is taken from the third part.
            string serviceName = string.Empty;
            if (machineName.Contains("("))
            {
                string[] nameParts = machineName.Split('(');
                machineName = nameParts[0].TrimEnd();
                // Input with just one bracket group keeps the service name empty, so only machines
                // with an empty ServiceName can match.
                if (nameParts.Length > 2)
                {
                    serviceName = nameParts[2].Replace(")", string.Empty);
                }
            }

            IEnumerable<Machine> filteredMachines = null;
            if (ManageDataModel.MachinesCollection != null)
            {
                filteredMachines = ManageDataModel.MachinesCollection.Where(a => string.Compare(a.MachineName, machineName, StringComparison.OrdinalIgnoreCase) == 0);
            }

            if (filteredMachines != null && filteredMachines.ToList().Count > 0)
            {
                string serviceVersion = string.Empty;
                // A leading or embedded "V" is removed so that, for example, "v11.1" matches a
                // ServiceVersion of "11.1". The value is also upper-cased along the way.
                if (SelectedLicense != null)
                {
                    serviceVersion = SelectedLicense.LicenseServerVersion;
                    if (serviceVersion.ToUpper(CultureInfo.InvariantCulture).Contains("V"))
                    {
                        serviceVersion = serviceVersion.ToUpper(CultureInfo.InvariantCulture).Replace("V", string.Empty);
                    }
                }

                // Set to null when no machine has the same service name and version, and left
                // unchanged when no machine name matched at all.
                ManageMachineFromPurchase = filteredMachines.Where(a => string.Compare(a.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase) == 0 && string.Compare(a.ServiceVersion, serviceVersion, StringComparison.OrdinalIgnoreCase) == 0).FirstOrDefault();
            }
        }

        /// <summary>
        /// Install one license on one machine only
        /// </summary>
        /// <param name="installLicense">License tree node object</param>
        /// <param name="nodeType">Type of the tree node license or machine</param>
        private void InstallLicenseForSingleNode(LicenseNode installLicense, MachineOrLicenseType nodeType)
        {
            // The default target is the local machine. It is replaced only in direct-install mode
            // when a machine is selected.
            string machineName = Environment.MachineName;
            if (installLicense == null)
            {
                this.installationResultInSingleNode = "Install license failed. Inputs are empty.";
                return;
            }

            if (LicenseManagerUtility.IsDirectInstall && MachineViewModel.SelectedMachine != null && !string.IsNullOrEmpty(MachineViewModel.SelectedMachine.MachineName))
            {
                machineName = MachineViewModel.SelectedMachine.MachineName;
            }

            Machine machine = MachineViewModel.FetchMachineNodesWithChilds(machineName, nodeType).FirstOrDefault();
            if (machine == null)
            {
                this.installationResultInSingleNode = "Install license failed. Inputs are empty.";
                return;
            }

            bool isLicenseInstalled = false;
            SelectedNodeType = nodeType;
            if (machine.NodeType.Equals(MachineOrLicenseType.MachineNode))
            {
                using (LicenseDataModel licenseDataModel = new LicenseDataModel())
                {
                    // For a machine node the stored copy of the license is loaded, so the
                    // already-installed check below uses the current MachinesList.
                    LicenseNode existingLicense = licenseDataModel.FetchLicenseByLicensePath(installLicense.LicenseFilePathInInventory);
                    if (existingLicense == null)
                    {
                        // The lookup by type and serial number is used only when the path gives
                        // nothing; with no stored copy the given license is kept.
                        existingLicense = licenseDataModel.FetchLicense(installLicense.LicenseType, installLicense.SerialNumber);
                    }

                    installLicense = existingLicense ?? installLicense;
                }
            }

            // A license that is already assigned to any machine is refused.
            if (installLicense.MachinesList != null && installLicense.MachinesList.ToList().Count > 0)
            {
                this.installationResultInSingleNode = "Install license failed. License already installed.";
                return;
            }

            // The shared static selections are set before the install, because the later install
            // and upgrade code reads them rather than taking parameters.
            this.selectedMachineToInstall = machine;
            MachineViewModel.SelectedAssignToNodeMachine = this.selectedMachineToInstall;
            this.selectedLicenseToInstall = installLicense;
            LicenseViewModel.SelectedLicense = installLicense;
            LicenseViewModel.SelectedNonAssignedLicense = installLicense;
            // An upgrade install, or a machine with no licenses yet, installs directly. Otherwise
            // the config dialog is raised through AppendOrOverwriteDialogEventHandler so the user can choose.
            if (IsUpgradeLicenseInstalled(installLicense) || !IsLicensesInstalled(machine, nodeType))
            {
                // A false value marks a fresh install rather than an append.
                LicenseViewModel.InstallType = false;
                this.installationResultInSingleNode = this.InstallLicenseFileBasedOnMachineType();
            }
            else
            {
                isLicenseInstalled = this.ConfigDialogHandling(isLicenseInstalled);
            }
        }

        /// <summary>
        /// Install license file based on machine type
        /// </summary>
        /// <returns>Return the installed result</returns>
        private string InstallLicenseFileBasedOnMachineType()
        {
            string result = string.Empty;
            // A single-node install of an upgrade to a non-License node goes through the upgrade
            // path instead of copying the file.
            if (IsInstallStartedForSingleNode && selectedMachineToInstall != null && !selectedMachineToInstall.NodeType.Equals(MachineOrLicenseType.License) && IsUpgradeLicenseInstalled(this.selectedLicenseToInstall))
            {
                return ManageUpgradeLicenseOnImport();
            }

            string licenseFilePath = string.Empty;
            using (LicenseModel licenseModel = new LicenseModel())
            {
                licenseFilePath = licenseModel.LicenseFileCheckOnLocalMachine(selectedLicenseToInstall);
            }

            result = InstallLicenseModel.InstallLicenseFileBasedOnMachineType(selectedMachineToInstall, selectedLicenseToInstall, licenseFilePath, LicenseInstallType.INSTALL_ACTION, true);
            // An empty result means success, and only then is the server-license handling run.
            if (string.IsNullOrEmpty(result))
            {
                LicenseManagerLogger2.LogInfo(selectedLicenseToInstall.ComponentName + "-" + this.selectedLicenseToInstall.SerialNumber + " license installed successfully on " + this.selectedMachineToInstall.MachineName);
                this.DoServerLicenseOptions(selectedLicenseToInstall);
            }

            if (string.IsNullOrEmpty(result))
            {
                // The reread and the UI notice happen only outside the single-node flow. The
                // single-node flow reports through installationResultInSingleNode instead.
                if (!IsInstallStartedForSingleNode && this.OperationResultEventHandler != null)
                {
                    this.DoReread();

                    // Notify the view model for install process.
                    this.OperationResultEventHandler(result, null);
                }
            }

            return result;
        }

        /// <summary>
        /// Selected license already installed on selected machine, Checking whether installed on remote machine or not.
        /// </summary>
        /// <param name="isLicenseInstalled">license installed or not</param>
        /// <returns>return license installed status</returns>
        private bool ConfigDialogHandling(bool isLicenseInstalled)
        {
            // This marks the operation as an append into an existing license file, which the
            // dialog shown through AppendOrOverwriteDialogEventHandler relies on.
            InstallType = true;

            if (this.AppendOrOverwriteDialogEventHandler != null)
            {
                this.AppendOrOverwriteDialogEventHandler(true, null);
            }

            // The method always returns true, whatever value is passed in.
            if (isLicenseInstalled == false)
            {
                isLicenseInstalled = true;
            }

            return isLicenseInstalled;
        }

        /// <summary>
        /// Fetch the selected values based on the selected tab
        /// </summary>
        private void FetchTheSelectedValuesForInstall()
        {
            // Fetch values if system tab only.
            if (LicenseViewModel.SelectedTabItem.ToUpper(CultureInfo.InvariantCulture).Equals("SYSTEM"))
            {
                this.selectedLicenseToInstall = LicenseViewModel.SelectedNonAssignedLicense;
                this.selectedMachineToInstall = MachineViewModel.SelectedMachine;
            }
            else
            {
                // Fetch values if purchase tab only.
                this.selectedMachineToInstall = MachineViewModel.SelectedAssignToNodeMachine;
                this.selectedLicenseToInstall = LicenseViewModel.SelectedLicense;
            }
        }

        /// <summary>
        /// Fetch the selected values based on the selected tab
        /// </summary>
        private void FetchTheSelectedValuesForUnInstall()
        {
            // The tab is compared case-insensitively by its ToString value. Any tab other than
            // "SYSTEM" is treated as the purchase tab.
            if (LicenseViewModel.SelectedTabItem.ToUpper(CultureInfo.InvariantCulture).Equals("SYSTEM"))
            {
                this.selectedLicenseToInstall = MachineViewModel.ManageLicenseFromSystem;
                this.selectedMachineToInstall = MachineViewModel.SelectedMachine;
            }
            else
            {
                this.selectedMachineToInstall = LicenseViewModel.ManageMachineFromPurchase;
                this.selectedLicenseToInstall = LicenseViewModel.SelectedLicense;
            }
        }

        /// <summary>
        /// Install the selected license in the selected node based on the license type
        /// </summary>
        /// <param name="installLicenseObject">Selected license object for install</param>
        private void InstallLicenseInSingleNodeBasedOnType(LicenseNode installLicenseObject)
        {
            if (installLicenseObject == null)
            {
                this.installationResultInSingleNode = "Install License Failed. Input is empty.";
                return;
            }

            // This is set before dispatch so that the install helpers take their single-node
            // branches.
            LicenseViewModel.IsInstallStartedForSingleNode = true;

            switch (installLicenseObject.LicenseType)
            {
                case MachineOrLicenseType.MachineLicense:
                    {
                        this.InstallLicenseForSingleNode(installLicenseObject, MachineOrLicenseType.MachineLicense);
                        break;
                    }

                case MachineOrLicenseType.NamedUserLicense:
                    {
                        this.InstallLicenseForSingleNode(installLicenseObject, MachineOrLicenseType.NamedUserLicense);
                        break;
                    }

                case MachineOrLicenseType.ServerLicense:
                    {
                        // install license on parent server lic file {based on the installed server version}
                        Machine machine = FetchMachineObjectBasedOnServerVersion(installLicenseObject);
                        if (machine != null)
                        {
                            MachineViewModel.SelectedAssignToNodeMachine = machine;
                            this.selectedMachineToInstall = machine;
                            // A machine path without ".LIC" is taken to be a folder of license
                            // files. A path containing it is taken to be a single license file
                            // that gets appended to.
                            if (!machine.LicenseFilePath.ToUpper(CultureInfo.InvariantCulture).Contains(".LIC"))
                            {
                                this.InstallLicensesInfolderConfiguredMode(machine, installLicenseObject);
                            }
                            else
                            {
                                this.InstallLicensesInFileConfiguredMode(machine, installLicenseObject);
                            }
                        }

                        break;
                    }

                default:
                    break;
            }
        }

        /// <summary>
        /// Uninstall single license from machine
        /// </summary>
        private void UninstallSingleLicenseFromMachine()
        {
            // A pending edit in the server config grid is cleared and LicenseServerConfigGridCellValueChangedEventHandler is notified before the
            // uninstall reads the selections.
            if (MachineViewModel.LicenseServerConfigGridCellValueChanged)
            {
                MachineViewModel.LicenseServerConfigGridCellValueChanged = false;
                if (this.LicenseServerConfigGridCellValueChangedEventHandler != null)
                {
                    this.LicenseServerConfigGridCellValueChangedEventHandler(string.Empty, null);
                }
            }

            string result = string.Empty;
            this.IsWaiting = true;
            try
            {
                this.FetchTheSelectedValuesForUnInstall();
                if (this.selectedLicenseToInstall != null && this.selectedMachineToInstall != null)
                {
                    // For a remote machine only the stored data is updated. The machine is
                    // updated only when the license update succeeded, so its error is reported.
                    if (this.selectedMachineToInstall.RemoteMachine)
                    {
                        using (LicenseModel licenseModel = new LicenseModel())
                        {
                            result = licenseModel.UpdateLicenseDataModel(this.selectedMachineToInstall, this.selectedLicenseToInstall, false);
                            if (string.IsNullOrEmpty(result))
                            {
                                result = licenseModel.UpdateMachineDataModel(selectedMachineToInstall);
                            }
                        }
                    }
                    else
                    {
                        // Uninstall the license type From the selected machine.
                        result = this.UninstallTheSelectedComponentBasedOnType();
                    }
                }
                else
                {
                    result = "License not available for selected machine.";
                }
            }
            catch (IOException ex)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::UninstallSingleLicenseFromMachine():" + ex.Message + ex.StackTrace);
                result = "Uninstall License Failed. Access denied or License(s) are not available to uninstall.";
            }
            catch (NullReferenceException ex)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::UninstallSingleLicenseFromMachine():" + ex.Message + ex.StackTrace);
                result = "Uninstall License Failed. Access denied or License(s) are not available to uninstall.";
            }
            catch (ArgumentException ex)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::UninstallSingleLicenseFromMachine():" + ex.Message + ex.StackTrace);
                result = "Uninstall License Failed. Access denied or License(s) are not available to uninstall.";
            }
            finally
            {
                // The UI is always notified, including after a caught failure. Any exception type
                // other than the three caught here propagates after this block.
                this.IsWaiting = false;

                // Notify the view model
                if (this.OperationResultEventHandler != null)
                {
                    this.OperationResultEventHandler(result, null);
                }
            }
        }

        /// <summary>
        /// Uninstall the selected component based on the its type
        /// </summary>
        /// <returns>Return the result based on install</returns>
        private string UninstallTheSelectedComponentBasedOnType()
        {
            string result = string.Empty;

            switch (this.selectedLicenseToInstall.LicenseType)
            {
                case MachineOrLicenseType.ServerLicense:
                {
                    using (LicenseModel licenseModel = new LicenseModel())
                    {
                        // The ".LIC" check matches the install. A single file has the license's
                        // content removed, while a folder has the license's own file deleted.
                        if (this.selectedMachineToInstall.LicenseFilePath.ToUpper(CultureInfo.InvariantCulture).Contains(".LIC"))
                        {
                            result = licenseModel.DeleteAndUpdateSelectedLicenseContent(this.selectedLicenseToInstall, this.selectedMachineToInstall);
                        }
                        else
                        {
                            result = licenseModel.DeleteTheSelectedLicenseRelatedFile(this.selectedLicenseToInstall, this.selectedMachineToInstall);
                        }
                    }

                    // The server config is updated, and the service may be stopped, only after the
                    // license was removed.
                    if (string.IsNullOrEmpty(result))
                    {
                        LicenseServerModel licenseServerModel = new LicenseServerModel();
                        licenseServerModel.UpdateLicenseServerConfigOnUninstallSingleLicense(this.selectedMachineToInstall, this.selectedLicenseToInstall);

                        this.StopService(ref result);
                    }

                    break;
                }

                default:
                {
                    using (InstallLicenseModel installLicenseModel = new InstallLicenseModel())
                    {
                        result = installLicenseModel.RemoveComponentFromInstalledFile(this.selectedLicenseToInstall, this.selectedMachineToInstall);
                    }

                    break;
                }
            }

            // This is logged as a success even when result holds an error text.
            LicenseManagerLogger2.LogInfo(selectedLicenseToInstall.ComponentName + "-" + this.selectedLicenseToInstall.SerialNumber + " license uninstalled successfully on " + this.selectedMachineToInstall.MachineName);
            return result;
        }

        /// <summary>
        /// Stop the availed license service.
        /// </summary>
        /// <param name="result">Result of the previous transaction</param>
        private void StopService(ref string result)
        {
            // The service is stopped only when the machine has no licenses left. The outcome set
            // below reaches the caller through result.
            if (string.IsNullOrEmpty(result))
            {
                bool serviceStop = true;

                ObservableCollection<LicenseNode> installedLicense = null;

                using (LicenseDataModel dataModel = new LicenseDataModel())
                {
                    installedLicense = dataModel.FetchLicenseByMachineName(this.selectedMachineToInstall.MachineName, this.selectedMachineToInstall.NodeType);
                }

                if (installedLicense == null || installedLicense.Count == 0)
                {
                    serviceStop = LicenseServerModel.StopServer(this.selectedMachineToInstall);
                }

                if (serviceStop)
                {
                    result = string.Empty;
                }
                else
                {
                    result = "Stop Service failed.";
                }
            }
        }

        /// <summary>
        /// Invoke the event to write the dependent source details to license manager cache file
        /// </summary>
        private void DoReread()
        {
            // Machine nodes are skipped, and only server-type nodes get the source-file update
            // through RereadEventHandler.
            if (this.selectedMachineToInstall != null && !this.selectedMachineToInstall.NodeType.Equals(MachineOrLicenseType.MachineNode))
            {
                // Notify machine node for update the source file
                if (this.RereadEventHandler != null)
                {
                    this.RereadEventHandler(this.selectedMachineToInstall, null);
                }
            }
        }

        /// <summary>
        /// Do the operations if the connection server information exist
        /// </summary>
        /// <param name="licenseObject">Installed licese object</param>
        private void DoServerLicenseOptions(LicenseNode licenseObject)
        {
            // If the selected license is namedUser or Server license, notify the model to update the details.
            if (licenseObject != null && (licenseObject.LicenseType.Equals(MachineOrLicenseType.ServerLicense) || (licenseObject.LicenseType.Equals(MachineOrLicenseType.NamedUserLicense)) && LicenseServerModel.LicenseComponentNamedUserOrDevice(licenseObject)))
            {
                if (this.ServerLicenseOptionsEventHandler != null)
                {
                    this.ServerLicenseOptionsEventHandler(null, null);
                }
            }
        }

        /// <summary>
        /// Append new license content to the existing license file
        /// </summary>
        private void AppendLicenseContent()
        {
            string result = string.Empty;
            this.IsWaiting = true;
            try
            {
                // In single-node mode the selections are already set by
                // InstallLicenseForSingleNode, so they are neither re-read nor validated.
                if (!IsInstallStartedForSingleNode)
                {
                    this.FetchTheSelectedValuesForInstall();
                    result = ValidateProductsInformation(this.selectedMachineToInstall);
                }

                if (string.IsNullOrEmpty(result))
                {
                    result = AppendLicenseFileContent();
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::AppendLicenseContent():" + ex.Message + ex.StackTrace);
                result = "AppendLicense Failed. Target Machine is an offline machine.";
            }
            catch (System.Management.ManagementException ex)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::AppendLicenseContent():" + ex.Message + ex.StackTrace);
                result = "AppendLicense Failed. Access denied or License not exist for append";
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::AppendLicenseContent():" + ex.Message + ex.StackTrace);
                result = "AppendLicense Failed. Access denied or License not exist for append";
            }
            catch (IOException ex)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::AppendLicenseContent():" + ex.Message + ex.StackTrace);
                result = "AppendLicense Failed. Target Machine is an offline machine.";
            }
            catch (NullReferenceException ex)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::AppendLicenseContent():" + ex.Message + ex.StackTrace);
                result = "AppendLicense Failed. Target Machine is an offline machine.";
            }
            finally
            {
                this.IsWaiting = false;
                // Outside single-node mode the result goes to the UI through OperationResultEventHandler. Inside it, or
                // when OperationResultEventHandler is null, the result is stored for the caller.
                if (!IsInstallStartedForSingleNode && (this.OperationResultEventHandler != null))
                {
                    // Notify the view model
                    this.OperationResultEventHandler(result, null);
                }
                else
                {
                    this.installationResultInSingleNode = result;
                }
            }
        }

        /// <summary>
        /// Append license file content
        /// </summary>
        /// <returns>Return append license file content</returns>
        private string AppendLicenseFileContent()
        {
            string result = string.Empty;
            // The single-node and wizard flows check for an upgrade first and skip the reread.
            if (IsInstallStartedForSingleNode || WizardInstall)
            {
                if (IsUpgradeLicenseInstalled(this.selectedLicenseToInstall))
                {
                    result = this.ManageUpgradeLicenseOnImport();
                }
                else
                {
                    // Append license
                    result = this.UpdateLicenseOnSelectedMachine(LicenseInstallType.UPDATE_ACTION, this.selectedMachineToInstall, this.selectedLicenseToInstall);
                    if (string.IsNullOrEmpty(result))
                    {
                        // Connection server options for ns and server lic.
                        this.DoServerLicenseOptions(this.selectedLicenseToInstall);
                    }
                }
            }
            else
            {
                // Append license
                result = this.UpdateLicenseOnSelectedMachine(LicenseInstallType.UPDATE_ACTION, this.selectedMachineToInstall, this.selectedLicenseToInstall);
                if (string.IsNullOrEmpty(result))
                {
                    // Connection server options for ns and server lic.
                    this.DoServerLicenseOptions(this.selectedLicenseToInstall);
                }

                if (string.IsNullOrEmpty(result))
                {
                    // Reread the selected nodes
                    this.DoReread();
                }
            }

            // This is logged as completed even when result holds an error text.
            LicenseManagerLogger2.LogInfo(selectedLicenseToInstall.ComponentName + "-" + this.selectedLicenseToInstall.SerialNumber + " license append completed on " + this.selectedMachineToInstall.MachineName);
            return result;
        }

        /// <summary>
        /// Manage upgrade licence on import
        /// </summary>
        /// <returns>return manages upgrade licence status</returns>
        private string ManageUpgradeLicenseOnImport()
        {
            string result = string.Empty;
            using (UpgradeLicenseModel upgradeLicenseModel = new UpgradeLicenseModel())
            {
                // This overwrites the shared SelectedLicense with the assigned license that the
                // upgrade replaces, and the value may be null.
                SelectedLicense = FetchAssignedLicenseObjectForUpgradeLicense(this.selectedLicenseToInstall);

                result = upgradeLicenseModel.ManageUpgradeForAssignedLicense(this.selectedMachineToInstall, SelectedLicense, this.selectedLicenseToInstall);
                // The active flags are switched only after the upgrade of the assigned license
                // succeeded.
                if (string.IsNullOrEmpty(result))
                {
                    result = upgradeLicenseModel.UpdateLicenseActiveStatus(SelectedLicense, this.selectedLicenseToInstall);
                }
            }

            return result;
        }

        /// <summary>
        /// Update license for selected machine
        /// </summary>
        /// <param name="installType">Install type whether Install or Append</param>
        /// <param name="machineObject">Selected machine node object</param>
        /// <param name="licenseObject">Selected license node object</param>
        /// <returns>Return result status of License update into the selected machine</returns>
        private string UpdateLicenseOnSelectedMachine(LicenseInstallType installType, Machine machineObject, LicenseNode licenseObject)
        {
            string result = string.Empty;

            // Based on the license type, do the install operation.
            try
            {
                if (licenseObject != null && machineObject != null)
                {
                    // Copy the selected license file to machine configured path and update to database file as well.
                    string licenseFilePath = string.Empty;
                    using (LicenseModel licenseModel = new LicenseModel())
                    {
                        licenseFilePath = licenseModel.LicenseFileCheckOnLocalMachine(licenseObject);
                    }

                    // An early return here skips any later steps for this license.
                    if (!File.Exists(licenseFilePath))
                    {
                        return "License file is not exist.";
                    }

                    LicenseServerModel licenseServerModel;
                    // Any license type not listed here leaves result empty, which callers read as
                    // success.
                    switch (licenseObject.LicenseType)
                    {
                        case MachineOrLicenseType.MachineLicense:
                            result = this.InstallLocalLicenseWithFeaturesValidation(machineObject, licenseObject, licenseFilePath, installType);
                            break;
                        case MachineOrLicenseType.ServerLicense:
                            licenseServerModel = new LicenseServerModel();
                            result = licenseServerModel.InstallServerLicenseFiles(machineObject, licenseObject, licenseFilePath, installType, true);
                            break;
                        case MachineOrLicenseType.NamedUserLicense:
                            licenseServerModel = new LicenseServerModel();
                            result = licenseServerModel.InstallServerLicenseFiles(machineObject, licenseObject, licenseFilePath, installType, true);
                            break;
                    }
                }
                else
                {
                    result = "Inputs are empty";
                }
            }
            catch (Exception ex)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::UpdateLicenseOnSelectedMachine():" + ex.Message + ex.StackTrace);
                // The exception is logged and then rethrown, so the callers' catch blocks turn it
                // into a message.
                throw;
            }

            return result;
        }

        /// <summary>
        /// License file installation validations for features and products
        /// </summary>
        /// <param name="machineObject">Selected machine node</param>
        /// <param name="licenseObject">Selected license node</param>
        /// <param name="licenseFilePath">License file path</param>
        /// <param name="installType">Current action install Type</param>
        /// <returns>Return the license installation result</returns>
        private string InstallLocalLicenseWithFeaturesValidation(Machine machineObject, LicenseNode licenseObject, string licenseFilePath, LicenseInstallType installType)
        {
            if (!LicenseManagerUtility.CheckNotNull(machineObject, licenseObject))
            {
                return "InstallLocalLicenseWithFeaturesValidation failed. Inputs are null.";
            }

            string result = string.Empty;
            if (installType.Equals(LicenseInstallType.UPDATE_ACTION))
            {
                // A local append that would duplicate features is not installed. The view is
                // notified through DuplicateFeaturesEventHandler instead, and result stays empty.
                if (!machineObject.RemoteMachine && LicenseOrderViewModel.ValidateForDuplicateFeatures(machineObject, licenseObject))
                {
                    // Notify the view model
                    if (this.DuplicateFeaturesEventHandler != null)
                    {
                        this.DuplicateFeaturesEventHandler(installType, null);
                    }
                }
                else
                {
                    result = InstallLicenseModel.InstallNonServerLicenseFiles(machineObject, licenseObject, licenseFilePath, installType, true);
                }
            }
            else
            {
                result = InstallLicenseModel.InstallNonServerLicenseFiles(machineObject, licenseObject, licenseFilePath, installType, true);
            }

            return result;
        }
    }
}
