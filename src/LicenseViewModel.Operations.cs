/*
 * Runs the license operations behind the license views: install and uninstall for the current
 * selection, comment updates, group renames and group-tree checks, plus the column bookkeeping and
 * file-filter settings the grids use. Install and uninstall first call a
 * FetchTheSelectedValuesFor… method and then read the selectedMachineToInstall and
 * selectedLicenseToInstall fields, so that call must come first. Longer operations set IsWaiting,
 * clear it in a finally block, and report a result string through OperationResultEventHandler,
 * where an empty string means success or nothing to do. License, group and configuration data come
 * from the static ManageDataModel. Column order and visibility come from PrimaryColumnList,
 * falling back to persistedColumnList.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using ElleLix.Diagnostics;
using LicenseManagerEntity;
using LicenseManagerModel;
using LicenseManagerModel.XmlSerializerBase;

namespace LicenseManagerViewModel
{
    /// <summary>
    /// ViewModel for handling the Machine based data
    /// </summary>
    public partial class LicenseViewModel : ViewModelBase, IComponentPurchaseViewColumns, INotifyPropertyChanged
    {
        #region Public Methods

        /// <summary>
        /// Uninstalls the license from selected machine.
        /// When the machine is selected, verifies the license count available
        /// to uninstall and then uninstall all the licenses for the selected machine.
        /// When the license is selected, uninstall the selected license based on machine nmae 
        /// and license type.
        /// </summary>
        public void RemoveLicenseFromMachine()
        {
            // Runs the LicenseServerConfigGridCellValueChangedEventHandler callback ahead of the uninstall only when a license-server configuration
            // cell has changed, so it always happens before the selection is fetched.
            if (MachineViewModel.LicenseServerConfigGridCellValueChanged && LicenseServerConfigGridCellValueChangedEventHandler != null)
            {
                LicenseServerConfigGridCellValueChangedEventHandler(string.Empty, null);
            }

            // Each branch below overwrites this, with either the model's own result or a fixed
            // failure message, so it stays empty only when the model returns empty.
            string resultString = string.Empty;
            // Set before the try so that the finally block always clears it, even when an
            // exception other than the two caught types propagates.
            this.IsWaiting = true;

            try
            {
                // Runs before either selection field is read, so the checks below see the current
                // selection.
                this.FetchTheSelectedValuesForUnInstall();
                // A selected machine takes priority: if both a machine and a license are selected,
                // only the machine path runs and the license is ignored.
                if (this.selectedMachineToInstall != null)
                {
                    // Gets every license of the machine's node type for this machine; the next
                    // line narrows it to the machine's service version.
                    ObservableCollection<LicenseNode> machineLicenses = FetchLicenseForMachine(this.selectedMachineToInstall, this.selectedMachineToInstall.NodeType);
                    // This is a substring test, not equality: a license is kept when its
                    // LicenseServerVersion text contains the machine's ServiceVersion text
                    // anywhere.
                    var versionLicenses = new ObservableCollection<LicenseNode>(from a in machineLicenses where a.LicenseServerVersion.Contains(this.selectedMachineToInstall.ServiceVersion) select a);
                    // The collection is always constructed, so only Count decides; an empty match
                    // gives the fixed failure message instead of calling the model.
                    if (versionLicenses != null && versionLicenses.Count > 0)
                    {
                        // The using block disposes the install model as soon as the uninstall call
                        // returns.
                        using (var installModelObject = new InstallLicenseModel())
                        {
                            // Uninstalls all of the version-matched licenses in one call; whatever
                            // string the model returns is passed on unchanged to the handler.
                            resultString = installModelObject.UninstallAllLicensesFromSelectedMachine(this.selectedMachineToInstall, versionLicenses);
                        }
                    }
                    else
                    {
                        resultString = "UninstallLicense Failed. License(s) are not available for selected machine";
                    }
                }
                else
                {
                    if (this.selectedLicenseToInstall != null)
                    {
                        // With no machine selected, the uninstall is worked out from the selected
                        // license's type in UninstallTheSelectedComponentBasedOnType.
                        resultString = UninstallTheSelectedComponentBasedOnType();
                    }
                    else
                    {
                        // Reached when neither a machine nor a license is selected.
                        resultString = "UninstallLicense Failed. License(s) are not available to uninstall.";
                    }
                }
            }
            catch (IOException ex)
            {
                // The full message and stack trace go only to the trace log; the user gets the
                // generic message on the next line.
                LicenseManagerLogger2.LogTrace("LicenseViewModel::RemoveLicenseFromMachine():" + ex.Message + ex.StackTrace);
                resultString = "Uninstall License Failed. Access denied or License(s) are not available to uninstall.";
            }
            catch (ArgumentException ex)
            {
                // Handled the same way as the IOException, with the same user message.
                LicenseManagerLogger2.LogTrace("LicenseViewModel::RemoveLicenseFromMachine():" + ex.Message + ex.StackTrace);
                resultString = "Uninstall License Failed. Access denied or License(s) are not available to uninstall.";
            }
            finally
            {
                // Cleared before the handler runs, so the UI is no longer in the waiting state
                // when the message is shown.
                this.IsWaiting = false;
                // OperationResultEventHandler always receives the result, even when it is empty. An empty string means
                // success to the caller.
                if (OperationResultEventHandler != null)
                {
                    OperationResultEventHandler(resultString, null);
                }
            }
        }


        /// <summary>
        /// Adds the item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void AddItem(GridColumn item)
        {
            // A null item is ignored without any message.
            if (item != null)
            {
                // The key is Name plus GridName plus ViewName, all compared exactly. If a column
                // with the same key is already in the list, the new item is dropped and the first
                // one stays.
                if (PrimaryColumnList.Where(a => a.Name == item.Name && a.GridName == item.GridName && a.ViewName == item.ViewName).Count().Equals(0))
                {
                    PrimaryColumnList.Add(item);
                }
            }
        }

        /// <summary>
        /// Fetches the exist item.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="gridName">Name of the grid.</param>
        /// <param name="viewName">Name of the view.</param>
        /// <returns>Grid Column</returns>
        public GridColumn FetchExistItem(string name, string gridName, string viewName)
        {
            // Stays null when neither list yields exactly one match.
            GridColumn existingColumn = null;

            try
            {
                // PrimaryColumnList is used only when exactly one column matches; zero or several
                // matches fall through to persistedColumnList under the same rule. Example: two
                // primary entries with the same key send the lookup to the persisted list.
                if (PrimaryColumnList.Where(a => a.Name == name & a.GridName == gridName && a.ViewName == viewName).Count() == 1)
                {
                    existingColumn = PrimaryColumnList.Where(a => a.Name == name & a.GridName == gridName && a.ViewName == viewName).FirstOrDefault();
                }
                else
                {
                    if (persistedColumnList.Where(a => a.Name == name & a.GridName == gridName && a.ViewName == viewName).Count() == 1)
                    {
                        existingColumn = persistedColumnList.Where(a => a.Name == name & a.GridName == gridName && a.ViewName == viewName).FirstOrDefault();
                    }
                }
            }
            catch (NullReferenceException ex)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::FetchExistItem():" + ex.Message + ex.StackTrace);
            }

            return existingColumn;
        }

        /// <summary>
        /// Gets the index of the item order.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="gridName">Name of the grid.</param>
        /// <returns>Order index</returns>
        public int GetItemOrderIndex(string name, string gridName)
        {
            // Returned when no list qualifies or no column matches.
            int orderIndex = 0;

            try
            {
                // The list is picked by whether it holds any PurchaseView column, but the lookup
                // inside it filters only by name and grid, not by view.
                if (PrimaryColumnList.Where(a => a.ViewName.Equals("PurchaseView")).Count() > 0)
                {
                    // If no column matches, FirstOrDefault gives null and reading OrderIndex
                    // throws; the catch below turns that into a returned 0.
                    orderIndex = PrimaryColumnList.Where(a => a.Name == name & a.GridName == gridName).FirstOrDefault().OrderIndex;
                }
                else if (persistedColumnList.Where(a => a.ViewName.Equals("PurchaseView")).Count() > 0)
                {
                    orderIndex = persistedColumnList.Where(a => a.Name == name & a.GridName == gridName).FirstOrDefault().OrderIndex;
                }
            }
            catch (NullReferenceException ex)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::FetchExistItem():" + ex.Message + ex.StackTrace);
            }

            return orderIndex;
        }


        /// <summary>
        /// Updates the license comment.
        /// </summary>
        /// <param name="componentName">Name of the component.</param>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="licenseType">Type of the license.</param>
        /// <param name="comment">The comment.</param>
        /// <returns> if empty then success else error message</returns>
        public string UpdateLicenseComment(string componentName, string serialNumber, MachineOrLicenseType licenseType, string comment)
        {
            // An empty result means the model reported success.
            string updateResult = string.Empty;

            try
            {
                // A fresh data model for each call, disposed as soon as the update returns.
                using (var modelObject = new LicenseDataModel())
                {
                    updateResult = modelObject.UpdateLicenseComment(componentName, serialNumber, licenseType, comment);
                }
            }
            catch (ArgumentException ex)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::UpdateLicenseComment():" + ex.Message + ex.StackTrace);
                // The exception text becomes the returned error, so callers see a non-empty string
                // on failure.
                updateResult = ex.Message;
            }
            finally
            {
                // The result is reported through OperationResultEventHandler whether it succeeded or failed, then also
                // returned.
                if (OperationResultEventHandler != null)
                {
                    OperationResultEventHandler(updateResult, null);
                }
            }

            // Returns the same string the handler received.
            return updateResult;
        }

        /// <summary>
        /// Verifies the with parent group.
        /// </summary>
        /// <param name="dragGroupName">Name of the drag group.</param>
        /// <param name="dropGroupName">Name of the drop group.</param>
        /// <returns>true for valid groups otherwise false</returns>
        public bool VerifyWithParentGroup(string dragGroupName, string dropGroupName)
        {
            // Filled by the recursive walk on the next line with every descendant of the dragged
            // group; the dragged group itself is not added.
            ObservableCollection<LicenseGroup> draggedSubtree = new ObservableCollection<LicenseGroup>();
            FetchGroupsWithChildGroups(dragGroupName, draggedSubtree);

            // A dragged group with no children cannot contain the drop target, so that case falls
            // through to true.
            if (draggedSubtree != null && draggedSubtree.Count > 0)
            {
                // Group names are compared exactly, so the check is case-sensitive.
                var dropGroupsInSubtree = new ObservableCollection<LicenseGroup>(from a in draggedSubtree
                                                                                 where a.GroupName == dropGroupName
                                                                                 select a);

                if (dropGroupsInSubtree != null && dropGroupsInSubtree.ToList().Count > 0)
                {
                    // Refuses to move a group under one of its own descendants. Example: A is
                    // parent of B and B is parent of C; dragging A onto C collects {B, C}, finds
                    // C, and returns false. Dragging C onto A collects nothing and returns true.
                    return false;
                }

                return true;
            }

            return true;
        }

        /// <summary>
        /// Fetches the groups with child groups.
        /// </summary>
        /// <param name="dragGroupName">Name of the drag group.</param>
        /// <param name="subtreeGroups">The list that receives every descendant group.</param>
        public void FetchGroupsWithChildGroups(string dragGroupName, ObservableCollection<LicenseGroup> subtreeGroups)
        {
            // Does nothing when the target list or the group data is null, so a null list gives no
            // result instead of an exception.
            if (subtreeGroups != null && ManageDataModel.LicenseGroups != null)
            {
                // Direct children are those whose ParentGroupName equals the given name exactly
                // (case-sensitive).
                ObservableCollection<LicenseGroup> directChildren = new ObservableCollection<LicenseGroup>(from a in ManageDataModel.LicenseGroups
                                                                                                           where a.ParentGroupName == dragGroupName
                                                                                                           select a);
                if (directChildren != null && directChildren.ToList().Count > 0)
                {
                    foreach (LicenseGroup item in directChildren)
                    {
                        // Depth-first: each child is added before its own descendants, so the list
                        // holds parents ahead of their subtrees. The group data must form a tree
                        // for this recursion to end.
                        subtreeGroups.Add(item);
                        FetchGroupsWithChildGroups(item.GroupName, subtreeGroups);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the passed group name is parent group to group which contains specified parent group name
        /// </summary>
        /// <param name="groupName">name of the group</param>
        /// <param name="parentGroupName">name of the parent group</param>
        /// <returns>true if group is parent or false</returns>
        public bool FetchGroupWiseGroups(string groupName, string parentGroupName)
        {
            // Default result when the given parent has no children.
            bool isParentGroup = false;

            // A missing group table or an empty group name gives false without any search.
            if (ManageDataModel.LicenseGroups == null || string.IsNullOrEmpty(groupName))
            {
                return false;
            }

            //Fetch child groups for current group
            ObservableCollection<LicenseGroup> directChildren = new ObservableCollection<LicenseGroup>(from a in ManageDataModel.LicenseGroups
                                                                                                       where a.ParentGroupName == parentGroupName
                                                                                                       select a);

            // Every child found has ParentGroupName equal to parentGroupName, so the inner
            // comparison effectively tests parentGroupName against groupName.
            if (directChildren != null && directChildren.ToList().Count > 0)
            {
                //Repeat until group deep level
                foreach (LicenseGroup item in directChildren)
                {
                    // Each child overwrites isParentGroup, so the returned value is the one from
                    // the last child processed.
                    if (!string.IsNullOrEmpty(item.ParentGroupName) && !string.IsNullOrEmpty(groupName))
                    {
                        // Case-insensitive match. Example: groupName "Y" and parentGroupName "y"
                        // set false for each child.
                        if (item.ParentGroupName.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals(groupName.ToUpper(System.Globalization.CultureInfo.InvariantCulture)))
                        {
                            isParentGroup = false;
                        }
                        else
                        {
                            // Recurses one level down, using the child as the new parent; the
                            // recursion returns false once it reaches a group with no children.
                            // Example: X is parent of Y; ("Y", "X") finds child Y, "X" is not "Y",
                            // recurses with ("Y", "Y"), Y has no children, and the result is
                            // false.
                            isParentGroup = this.FetchGroupWiseGroups(groupName, item.GroupName);
                        }
                    }
                    else
                    {
                        // A child with an empty parent name sets true. This only happens when
                        // parentGroupName itself is null or empty, for example when the top-level
                        // groups are searched.
                        isParentGroup = true;
                    }
                }
            }
            else
            {
                isParentGroup = false;
            }

            return isParentGroup;
        }

        /// <summary>
        /// Renames the license group.
        /// </summary>
        /// <param name="oldGroupName">Old name of the group.</param>
        /// <param name="newGroupName">New name of the group.</param>
        /// <returns> if empty then success else error message</returns>
        public string RenameLicenseGroup(string oldGroupName, string newGroupName)
        {
            // Set before the try so the finally block always clears it.
            this.IsWaiting = true;
            // Left empty when any guard below skips the rename.
            string resultString = string.Empty;

            try
            {
                // Renames only happen while the Purchase group view is active; any other view
                // returns an empty result.
                if (SelectedGroupVisibleType.Equals(LicenseGroupVisibleType.Purchase))
                {
                    if (!string.IsNullOrEmpty(newGroupName))
                    {
                        // A whitespace-only new name is rejected after trimming. "Default Group"
                        // can never be renamed, and that name is matched exactly, including case.
                        if (!string.IsNullOrEmpty(oldGroupName) && !string.IsNullOrEmpty(newGroupName.Trim()) && !oldGroupName.Equals("Default Group"))
                        {
                            using (var modelObject = new LicenseModel())
                            {
                                // The trimmed new name is what the model receives, so surrounding
                                // spaces are never stored.
                                resultString = modelObject.RenameLicenseGroup(oldGroupName, newGroupName.Trim());
                            }
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::RenameLicenseGroup():" + ex.Message + ex.StackTrace);
                // The exception text is appended, so the caller sees the specific reason.
                resultString = "RenameLicenseGroup failed. " + ex.Message;
            }
            finally
            {
                this.IsWaiting = false;
                // OperationResultEventHandler always receives the result, and an empty string means the rename went through
                // or was skipped.
                if (OperationResultEventHandler != null)
                {
                    OperationResultEventHandler(resultString, null);
                }
            }

            // Returns the same string the handler received.
            return resultString;
        }

        /// <summary>
        /// Installs the license on selected machine.
        /// </summary>
        public void InstallLicenseOnSelectedMachine()
        {
            // Every early return below leaves either this empty, so nothing is reported, or a
            // validation message that the finally block reports.
            string resultString = string.Empty;
            this.IsWaiting = true;

            try
            {
                // Must run before the checks below, which read the selection fields it sets.
                this.FetchTheSelectedValuesForInstall();

                // Missing license or machine returns with an empty result, so no message reaches
                // OperationResultEventHandler and the failure is only logged.
                if (!LicenseManagerUtility.CheckNotNull(this.selectedLicenseToInstall, this.selectedMachineToInstall))
                {
                    // Logs only; the result stays empty, so the user sees no message.
                    LicenseManagerLogger2.LogInfo("InstallLicenseOnSelectedMachine failed. Inputs are Empty");
                    return;
                }

                // When InstallType is set, this method stops here with an empty result and shows
                // nothing.
                if (InstallType)
                {
                    return;
                }

                //validate the selected machine status is connected / disconnected 
                resultString = VerifyInstallProceedOrNotForSelectedMachine(this.selectedMachineToInstall);
                if (!string.IsNullOrEmpty(resultString))
                {
                    // The same message is also reported to the user through the finally block.
                    LicenseManagerLogger2.LogInfo("InstallLicenseOnSelectedMachine failed. " + resultString);
                    return;
                }

                // Checked only after the machine passes, so a machine problem is the one reported
                // when both fail.
                resultString = ValidateForMultipleInstallation(this.selectedLicenseToInstall);
                if (!string.IsNullOrEmpty(resultString))
                {
                    LicenseManagerLogger2.LogInfo("InstallLicenseOnSelectedMachine failed. " + resultString);
                    return;
                }

                // Reached only when every check above returned empty; the installer's own result
                // string is what gets reported.
                resultString = InstallLicenseFileBasedOnMachineType();
            }
            catch (UnauthorizedAccessException ex)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::InstallLicenseOnSelectedMachine():" + ex.Message + ex.StackTrace);
                // All four caught exception types give this same message; only the log keeps the
                // specific cause.
                resultString = "InstallLicense Failed. Access denied or License not exist to install";
            }
            catch (System.Management.ManagementException ex)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::InstallLicenseOnSelectedMachine():" + ex.Message + ex.StackTrace);
                resultString = "InstallLicense Failed. Access denied or License not exist to install";
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::InstallLicenseOnSelectedMachine():" + ex.Message + ex.StackTrace);
                resultString = "InstallLicense Failed. Access denied or License not exist to install";
            }
            catch (IOException ex)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::InstallLicenseOnSelectedMachine():" + ex.Message + ex.StackTrace);
                resultString = "InstallLicense Failed. Access denied or License not exist to install";
            }
            finally
            {
                this.IsWaiting = false;
                // Unlike uninstall, OperationResultEventHandler is only called when there is a message, so a silent early
                // return shows nothing to the user.
                if (!string.IsNullOrEmpty(resultString) && OperationResultEventHandler != null)
                {
                    OperationResultEventHandler(resultString, null);
                }
            }
        }

        #endregion

        #region ComponentPurchaseViewVisibility
        /// <summary>
        /// Updates the component visibility.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="status">if set to <c>true</c> [status].</param>
        public void UpdateComponentVisibility(string name, bool status)
        {
            // Maps a grid column header to its visibility property. Header text must match
            // exactly, including case, and an unknown header changes nothing.
            switch (name)
            {
                case "Machine Name":
                    this.MachineNameVisibility = status;
                    break;

                case "Serial #":
                    this.SerialNumberVisibility = status;
                    break;

                case "Locked To":
                    this.LockedVisibility = status;
                    break;

                case "Component Name":
                    this.ComponentVisibility = status;
                    break;

                case "Part #":
                    this.PartVisibility = status;
                    break;

                case "Expiry Date":
                    this.ExpiryDateVisibility = status;
                    break;

                case "Type":
                    this.TypeVisibility = status;
                    break;

                case "Company Name":
                    this.CompanyNameVisibility = status;
                    break;

                case "Comment":
                    this.CommentVisibility = status;
                    break;

                case "Date Time":
                    this.DateVisibility = status;
                    break;
            }
        }

        /// <summary>
        /// Fills the component column visibility status.
        /// </summary>
        public void FillComponentColumnVisibilityStatus()
        {
            // Reads the stored column configuration, if there is one.
            ConfigurationModel modelObject = new ConfigurationModel();
            if (modelObject.IsColumnConfigurationExist)
            {
                // Replaced only when a stored configuration exists; otherwise persistedColumnList
                // keeps whatever value it already had.
                persistedColumnList = new ObservableCollection<GridColumn>(modelObject.IsolatedStorageGridColumnRead());
            }

            // These lookups use property names as keys, unlike UpdateComponentVisibility, which
            // takes the visible header text.
            this.MachineNameVisibility = GetComponentItemVisibility("MachineNameVisibility");
            this.SerialNumberVisibility = GetComponentItemVisibility("SerialNumberVisibility");
            this.LockedVisibility = GetComponentItemVisibility("LockedVisibility");
            this.ComponentVisibility = GetComponentItemVisibility("ComponentVisibility");
            this.PartVisibility = GetComponentItemVisibility("PartVisibility");
            this.ExpiryDateVisibility = GetComponentItemVisibility("ExpiryDateVisibility");
            this.TypeVisibility = GetComponentItemVisibility("TypeVisibility");
            this.CompanyNameVisibility = GetComponentItemVisibility("CompanyNameVisibility");
            this.CommentVisibility = GetComponentItemVisibility("CommentVisibility");
            this.DateVisibility = GetComponentItemVisibility("DateVisibility");
        }
        #endregion ComponentPurchaseViewVisibility

        #region Fetch Methods
        /// <summary>
        /// Fetches the configuration model mode change.
        /// </summary>
        public void ModeChangeSupport()
        {
            // The model is disposed as soon as the mode has been read.
            using (LicenseModel modelObject = new LicenseModel())
            {
                // Here based on type is Enterprise change to special mode (Available filter items changed)
                if (modelObject.FetchModeType().Equals(ConfigurationModeType.Enterprise))
                {
                    // In Enterprise mode the folder dialog is disabled and only single .lic files
                    // can be picked.
                    this.FolderDialogEnabled = false;
                    this.ImportFileHeader = "File";
                    // File-dialog filter format: the text before the pipe is the label shown and
                    // the text after it is the pattern.
                    this.FilterItem = "*.Lic|*.lic";
                }
                else
                {
                    this.FolderDialogEnabled = true;
                    this.ImportFileHeader = "File/Zip";
                    // Outside Enterprise mode both .zip archives and .lic files are offered under
                    // one filter entry.
                    this.FilterItem = "Compressed Files (*.zip;*.lic)|*.zip;*.lic";
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Validates for multiple installation based on selected license object
        /// </summary>
        /// <param name="licenseObject">selected license object</param>
        /// <returns>Empty for multiple installation or else error message</returns>
        private static string ValidateForMultipleInstallation(LicenseNode licenseObject)
        {
            // Empty means the install may go ahead; only one path below produces an error.
            string errorString = string.Empty;

            // A missing license or machine list counts as allowed, not as an error.
            if (licenseObject == null || licenseObject.MachinesList == null)
            {
                errorString = string.Empty;
            }
            else
            {
                List<string> listOfMachine = new List<string>(licenseObject.MachinesList);
                // An empty machine list means there is nothing to clash with, so the install is
                // allowed.
                if (listOfMachine.Count > 0)
                {
                    // A LicenseConfigurationType of "TRUE", in any case, allows the install
                    // regardless of license kind.
                    if (ManageDataModel.LicenseConfigurationType.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("TRUE"))
                    {
                        errorString = string.Empty;
                    }
                    else
                    {
                        // Otherwise, only Server licenses whose component name contains "ANY"
                        // (case-insensitive) may go onto more machines. Example: a Machine-type
                        // license whose MachinesList already has an entry gets the error below.
                        if (licenseObject.LicenseType.Equals(MachineOrLicenseType.Server) && licenseObject.ComponentName.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Contains("ANY"))
                        {
                            errorString = string.Empty;
                        }
                        else
                        {
                            LicenseManagerLogger2.LogInfo("Install License failed. Selected license does not support multiple installation.");
                            errorString = "Install License failed. Selected license does not support multiple installation.";
                        }
                    }
                }
                else
                {
                    errorString = string.Empty;
                }
            }

            return errorString;
        }

        /// <summary>
        /// Fetches the group related licenses.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="nodeType">Type of the node.</param>
        /// <returns> licenses list</returns>
        private static ObservableCollection<LicenseNode> FetchGroupRelatedLicenses(string groupName, MachineOrLicenseType nodeType)
        {
            ObservableCollection<LicenseNode> licenses = new ObservableCollection<LicenseNode>();
            // The LicenseConfigurationType flag decides the source: "TRUE" searches
            // PurchaseLicenses, anything else searches NonAssignedLicenses.
            if (ManageDataModel.LicenseConfigurationType.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("TRUE"))
            {
                // Matches on node type and an exact, case-sensitive group name; the empty
                // collection created above is discarded.
                licenses = new ObservableCollection<LicenseNode>(from a in ManageDataModel.PurchaseLicenses
                                                                 where a.LicenseType.Equals(nodeType) && a.GroupName.Equals(groupName)
                                                                 select a);
            }
            else
            {
                licenses = new ObservableCollection<LicenseNode>(from a in ManageDataModel.NonAssignedLicenses
                                                                 where a.LicenseType.Equals(nodeType) && a.GroupName.Equals(groupName)
                                                                 select a);
            }

            return licenses;
        }

        /// <summary>
        /// Fetches the server related non assigned licenses.
        /// </summary>
        /// <returns>assigned list and non assigned list</returns>
        private static ObservableCollection<LicenseNode> FetchServerRelatedNonAssignedLicenses()
        {
            // Takes non-assigned Server licenses whose component name does not contain "ANY".
            ObservableCollection<LicenseNode> serverNonAssignedLicenses = new ObservableCollection<LicenseNode>(from a in ManageDataModel.NonAssignedLicenses
                                                                                                                 where (a.LicenseType.Equals(MachineOrLicenseType.Server) && !a.ComponentName.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Contains("ANY"))
                                                                                                                 select a);

            // Adds purchased Server licenses whose name does contain "ANY", so licenses of that
            // kind are offered even after purchase.
            ObservableCollection<LicenseNode> serverAssignedLicenses = new ObservableCollection<LicenseNode>(from a in ManageDataModel.PurchaseLicenses
                                                                                                              where ((a.LicenseType.Equals(MachineOrLicenseType.Server) && a.ComponentName.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Contains("ANY")))
                                                                                                              select a);

            // Always true, since the collection is constructed just above.
            if (serverAssignedLicenses != null)
            {
                foreach (LicenseNode licenseNode in serverAssignedLicenses)
                {
                    // The result keeps the non-assigned licenses first, followed by the "ANY"
                    // purchased ones.
                    serverNonAssignedLicenses.Add(licenseNode);
                }
            }

            return serverNonAssignedLicenses;
        }

        /// <summary>
        /// Assigns the the selected license value.
        /// </summary>
        /// <param name="serialItem">The serial item.</param>
        /// <param name="componentItem">The component item.</param>
        /// <param name="nodeType">Type of the node.</param>
        /// <returns>Found license object</returns>
        private static LicenseNode AssignTheSelectedLicenseValue(TreeViewModel serialItem, TreeViewModel componentItem, MachineOrLicenseType nodeType)
        {
            string serialNumber = string.Empty;
            string componentName = string.Empty;

            // The component name is derived only from a label containing '('; otherwise it stays
            // empty and the lookup matches only licenses with an empty ComponentName.
            if (componentItem != null && componentItem.PurchaseTreeRootName.Contains('('))
            {
                if (componentItem.PurchaseTreeRootName.Contains('_'))
                {
                    // Labels that contain '_' are parsed by FetchServerComponentName instead.
                    componentName = FetchServerComponentName(componentItem);
                }
                else
                {
                    // Removes a "(N)" count suffix where N is the current number of child nodes.
                    // Example: "Comp (3)" with three children gives "Comp"; with two children
                    // nothing is removed.
                    componentName = componentItem.PurchaseTreeRootName.Replace("(" + componentItem.ChildNodes.Count + ")", string.Empty).TrimEnd();
                }

                if (componentName.Contains("(Server"))
                {
                    // Example: "Comp (Server)" becomes "Comp".
                    componentName = componentName.Replace("(Server)", string.Empty).TrimEnd();
                }
            }

            if (serialItem != null)
            {
                // The serial number is taken from the serial node's label by the utility; with no
                // serial node it stays empty.
                serialNumber = LicenseManagerUtility.FetchTheSerialNumberValue(serialItem.PurchaseTreeRootName);
            }


            // No purchase data means nothing can match, so null is returned.
            if (ManageDataModel.PurchaseLicenses == null)
            {
                return null;
            }

            // Needs an exact match on node type, serial number and component name; returns the
            // first match or null.
            return (from a in ManageDataModel.PurchaseLicenses 
                    where a.SelectedSerialNumber != null
                    && a.LicenseType.Equals(nodeType) 
                    && a.SelectedSerialNumber.Equals(serialNumber) 
                    && a.ComponentName == componentName 
                    select a).FirstOrDefault();
        }

        /// <summary>
        /// Verifies the install proceed or not for selected machine.
        /// </summary>
        /// <param name="machineObject">The machine object.</param>
        /// <returns>error string</returns>
        private static string VerifyInstallProceedOrNotForSelectedMachine(Machine machineObject)
        {
            string result = string.Empty;

            // A null or remote machine skips every check and is treated as ready to install.
            if (machineObject == null || machineObject.RemoteMachine)
            {
                return string.Empty;
            }

            // A disconnected machine is rejected before anything else is checked.
            if (machineObject.ConnectionState == false)
            {
                LicenseManagerLogger2.LogInfo("InstallLicense Failed. Selected machine is not in connected state.");
                return "InstallLicense Failed. Selected machine is not in connected state.";
            }

            // The invalid-license check is skipped for Server nodes.
            if (!machineObject.NodeType.Equals(MachineOrLicenseType.Server) && machineObject.HasInvalidLicense == true)
            {
                LicenseManagerLogger2.LogWarning("Install License Failed. machine has invalid licenses.");
                return "Install License Failed. machine has invalid licenses.";
            }

            switch (machineObject.NodeType)
            {
                case MachineOrLicenseType.Machine:
                    // A Machine node must report at least one installed product.
                    if (machineObject.ProductsList == null || machineObject.ProductsList.ToList().Count == 0)
                    {
                        LicenseManagerLogger2.LogInfo("Install License Failed. Supported Products are not installed.");
                        result = "Install License Failed. Supported Products are not installed.";
                    }
                    else
                    {
                        // Returns straight away, so for Machine nodes the license file path check
                        // below is not run.
                        return ValidateProductsInformation(machineObject);
                    }

                    break;

                case MachineOrLicenseType.Server:
                    // Server and CentralLicenser nodes need no product check and go straight to
                    // the license file path check.
                    result = string.Empty;
                    break;

                case MachineOrLicenseType.CentralLicenser:
                    result = string.Empty;
                    break;
            }

            // Runs for every node type except a Machine node that has products.
            if (string.IsNullOrEmpty(result))
            {
                if (string.IsNullOrEmpty(machineObject.LicenseFilePath))
                {
                    LicenseManagerLogger2.LogInfo("InstallLicense Failed. Selected machine is not configured with license file");
                    result = "InstallLicense Failed. Selected machine is not configured with license file.";
                }
            }

            return result;
        }

        /// <summary>
        /// Non-server licenses always pass. A Server license passes only when the machine name
        /// taken from its component name equals the target node name or is "ANY". Example: file
        /// "abc.lic" gives prefix "ABC_"; component "ABC_HOST1_2.0" with version "2.0" becomes
        /// "HOST1_2.0" and then "HOST1".
        /// </summary>
        private static bool ValidateForValidLicenseForInstall(LicenseNode licenseObject)
        {
            bool isValidLicense = false;

            if (licenseObject == null)
            {
                return isValidLicense;
            }

            if (licenseObject.LicenseType.Equals(MachineOrLicenseType.Server))
            {
                string serverName = string.Empty;
                string licenseCompName = licenseObject.ComponentName;
                string machineName = string.Empty;
                // Without '_' the machine name stays empty, so the comparison at the end matches
                // only an empty node name.
                if (licenseCompName.Contains('_'))
                {
                    // Both the file name and ".LIC" are matched in upper case, and String.Replace
                    // is case-sensitive, so the prefix is removed only when the component name
                    // starts in upper case.
                    string extractedLIC = Path.GetFileName(licenseObject.LicenseFilePathInInventory).ToUpper(System.Globalization.CultureInfo.InvariantCulture).Replace(".LIC", string.Empty) + '_';
                    string releasedText = licenseCompName.Replace(extractedLIC, string.Empty);
                    serverName = licenseObject.LicenseServerVersion;
                    // Removes the "_" plus server version suffix, which leaves the machine-name
                    // part.
                    machineName = releasedText.Replace("_" + serverName, string.Empty);
                }

                // The target is the local host by default, or the selected machine's name when
                // installing directly.
                string nodeName = Environment.MachineName;
                if (LicenseManagerUtility.IsDirectInstall)
                {
                    nodeName = MachineViewModel.SelectedMachine.MachineName;
                }

                // The comparison is case-sensitive, including the literal "ANY".
                if (machineName.Equals(nodeName) || machineName.Equals("ANY"))
                {
                    isValidLicense = true;
                }
            }
            else
            {
                isValidLicense = true;
            }

            return isValidLicense;
        }

        /// <summary>
        /// Fetches the machine object based on server version. This method used for finding the server based on server version from the local or remote configured server
        /// </summary>
        /// <param name="installLicenseObject">The install license object.</param>
        /// <returns>found machine object</returns>
        private static Machine FetchMachineObjectBasedOnServerVersion(LicenseNode installLicenseObject)
        {
            // Direct installs look the server up under the selected machine's name; every other
            // install uses the local host name.
            if (LicenseManagerUtility.IsDirectInstall)
            {
                // A new StringBuilder is passed on each call and its contents are never read here.
                return ManageDataModel.FetchValidConfiguredServer(MachineViewModel.SelectedMachine.MachineName, installLicenseObject.LicenseServerVersion, new System.Text.StringBuilder());
            }

            return ManageDataModel.FetchValidConfiguredServer(Environment.MachineName, installLicenseObject.LicenseServerVersion, new System.Text.StringBuilder());
        }
        #endregion
    }
}
