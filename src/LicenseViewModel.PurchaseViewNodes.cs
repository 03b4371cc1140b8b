#region

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using ElleLix.Diagnostics;
using LicenseManagerEntity;
using LicenseManagerModel;

#endregion

namespace LicenseManagerViewModel
{
    /// <summary>
    ///   Used to manage the LicenseManager Purchase grid view mode.
    /// </summary>
    public partial class LicenseViewModel : ViewModelBase, IComponentPurchaseViewColumns, INotifyPropertyChanged
    {
        #region Fields

        private static bool installStatus = false;
        private static bool wizardInstall = false;
        private static bool isPurchasePopup = false;

        #endregion

        #region Public Members

        /// <summary>
        ///   Used for populating the Purchase page when component node is selected
        /// </summary>
        /// <param name="currentSelectedItem">Selected Tree node</param>
        private void PopulateUnAssignedComponentNodeData(TreeViewModel currentSelectedItem)
        {
            //To get the name of component for which the purchase page has to be populated
            var componentName = currentSelectedItem.PurchaseTreeRootName;

            //Default tooltip description
            var featureDescription = String.Empty;

            //If currentSelectedItem is Component(Client here) to get only component name that is Client from Client(Primary)
            if (componentName.Contains('('))
            {
                // The extracted name may still carry a "(Server)" suffix; it is removed and
                // trailing spaces trimmed so the exact, case-sensitive Equals below can match
                // ComponentName.
                componentName = LicenseManagerUtility.FetchTheComponentName(componentName);
                if (componentName.Contains("(Server"))
                {
                    componentName = componentName.Replace("(Server)", string.Empty).TrimEnd();
                }
            }

            //Fetch the licenses for fetched component node
            ObservableCollection<LicenseNode> licenseCollection =
                new ObservableCollection<LicenseNode>(
                    FetchAllLicenses().Where(
                        a => a.IsActive && a.ComponentName.Equals(componentName) && a.LicenseType.Equals(SelectedNodeType)));

            //Loaded selected item into License Collection
            SelectedLicenseNodeList = licenseCollection;
            // Only the first license's text is shown; with no licenses the description stays
            // empty.
            if (licenseCollection.Count > 0)
            {
                featureDescription = FetchLicenseText(licenseCollection[0]);
            }

            //Populate the datagrid and textbox with license and feature text information
            PopulatePurchaseViewWithData(licenseCollection, featureDescription);
        }

        /// <summary>
        ///   Used for populating the Purchase page when component node is selected
        /// </summary>
        /// <param name="currentSelectedItem">Selected Tree node</param>
        private void PopulateAssignedComponentNodeData(TreeViewModel currentSelectedItem)
        {
            var featureDescription = string.Empty;

            //To get the name of component for which the purchase page has to be populated
            var componentName = currentSelectedItem.PurchaseTreeRootName;

            //If currentSelectedItem is Component(Client here) to get only component name that is Client from Client(Primary)
            if (componentName.Contains('('))
            {
                // Same name cleanup as for unassigned nodes so both groups match license
                // ComponentName the same way.
                componentName = LicenseManagerUtility.FetchTheComponentName(componentName);
                if (componentName.Contains("(Server"))
                {
                    componentName = componentName.Replace("(Server)", string.Empty).TrimEnd();
                }
            }

            //Retrieve the license information for the licensetype.
            var componentLicenses = FetchAssignedLicenses(componentName, SelectedNodeType);

            // Only the first license's text is shown; with none the description stays empty.
            if (componentLicenses.Count > 0)
            {
                featureDescription = FetchLicenseText(componentLicenses[0]);
            }

            //Populate the datagrid and textbox with license and feature text information
            PopulatePurchaseViewWithData(componentLicenses, featureDescription);
        }

        /// <summary>
        ///   Used for populating the Purchase page when Serial Number node is selected
        /// </summary>
        /// <param name="currentSelectedItem">Selected Tree node</param>
        /// <param name="isNonAssigned">True for Unassigned licenses/False for Assigned licenses</param>
        private void PopulateUnAssignedSerialNodeData(TreeViewModel currentSelectedItem, bool isNonAssigned)
        {
            //Default tooltip description
            var featureDescription = string.Empty;

            ObservableCollection<LicenseNode> licenseCollectionList;
            // Stays empty when the serial name is empty or nothing matches, which clears the grid.
            // SelectedLicenseNodeList then refers to the same collection that is displayed, which
            // the delete command iterates.
            var newCollection = new ObservableCollection<LicenseNode>();
            SelectedLicenseNodeList = newCollection;

            //To extract the serial name if text contains serial name and license count information - like 1-WSBIN-7J4 (0)
            var serialName =
                LicenseManagerUtility.FetchTheSerialNumberValue(currentSelectedItem.PurchaseTreeRootName);

            // An empty serial name skips the lookup entirely.
            if (!String.IsNullOrEmpty(serialName))
            {
                //Fetch all the licenses fro the licenses list and filter it based on passed in serial number value
                licenseCollectionList =
                    new ObservableCollection<LicenseNode>(
                        FetchAllLicenses().Where(a => a.IsActive && a.SerialNumber.Equals(serialName) && a.LicenseType.Equals(SelectedNodeType)));
                // Only the first license whose inventory file path equals the node's purchase path
                // is used; the break ends the search, so the grid shows at most one license before
                // the per-machine expansion.
                foreach (var item in licenseCollectionList)
                {
                    //Serial Number is also part of organization hierarchy. In the chain its is in between parent and child 
                    //To refer to Component that is related to serial number Parent to serial number will give the component details in organization hierarchy
                    //License file path will be same for piece of licenses coming from one license file even though they are assigned to different components
                    //To only fetch the serial number related componnet header as well as details filter will be applied on to list with Path in inventory and Radian status.
                    if (item.LicenseFilePathInInventory.Equals(currentSelectedItem.PurchaseFilePath))
                    {
                        //Loaded selected item into License Collection
                        newCollection.Add(item);
                        // True stores the match as the unassigned selection, false as the assigned
                        // selection.
                        if (isNonAssigned)
                        {
                            SelectedNonAssignedLicense = item;
                        }
                        else
                        {
                            SelectedLicense = item;
                        }

                        //To Fetch the license text
                        featureDescription = FetchLicenseText(item);
                        break;
                    }
                }
            }

            //Populate purchase view with data
            PopulatePurchaseViewWithData(newCollection, featureDescription);
        }

        /// <summary>
        ///   Generate details view and information area for selected serial item node under assigned licenses group
        /// </summary>
        /// <param name="currentSelectedItem">Current selected tree item node</param>
        private void PopulateAssignedSerialNodeData(TreeViewModel currentSelectedItem)
        {
            //Default tooltip description
            var featureDescription = string.Empty;

            ObservableCollection<LicenseNode> licenseCollectionList = new ObservableCollection<LicenseNode>();
            // Stays empty when the serial value is empty or no component matches, which clears the
            // grid.
            ObservableCollection<LicenseNode> newCollection = new ObservableCollection<LicenseNode>();

            //To extract the serial name if text contains serial name and license count information - like 1-WSBIN-7J4 (0)
            var serialNumberValue = LicenseManagerUtility.FetchTheSerialNumberValue(currentSelectedItem.PurchaseTreeRootName);
            // The serial node sits under its component node, so the parent's name gives the
            // component to match.
            var componentName = currentSelectedItem.ParentNode.PurchaseTreeRootName;
            if (componentName.Contains('('))
            {
                // Same cleanup applied to the parent component name before matching.
                componentName = LicenseManagerUtility.FetchTheComponentName(componentName);
                if (componentName.Contains("(Server"))
                {
                    componentName = componentName.Replace("(Server)", string.Empty).TrimEnd();
                }
            }

            if (!string.IsNullOrEmpty(serialNumberValue))
            {
                //Fetch all the licenses fro the licenses list and filter it based on passed in serial number value
                licenseCollectionList = FetchAssignedLicenseForSerialNumber(serialNumberValue, SelectedNodeType);

                foreach (var license in licenseCollectionList)
                {
                    //Serial Number is also part of organization hierarchy. In the chain its is in between parent and child 
                    //To refer to Component that is related to serial number Parent to serial number will give the component details in organization hierarchy
                    //License file path will be same for piece of licenses coming from one license file even though they are assigned to different components
                    //To only fetch the serial number related componnet header as well as details filter will be applied on to list with Path in inventory and Radian status.
                    if (license.ComponentName.Equals(componentName))
                    {
                        //Loaded selected item into License Collection
                        newCollection.Add(license);
                        // This path sets only SelectedLicense, as the node belongs to the assigned
                        // group.
                        SelectedLicense = license;

                        //To Fetch the license text
                        featureDescription = FetchLicenseText(license);
                        break;
                    }
                }
            }

            //Populate purchase view with data
            PopulatePurchaseViewWithData(newCollection, featureDescription);
        }

        /// <summary>
        ///   Fetches unassigned license information as per selected machine type from preferences manage machine.
        /// </summary>
        /// <param name="machineName">machine selected from preferences manage machine area</param>
        private void PopulatePurchaseAssignedMachineNodeData(string machineName)
        {
            //Feature text will be blank on page
            var featureDescription = string.Empty;

            //Make the collection of type License node and fetch the license that is assigned to selected machine
            ObservableCollection<LicenseNode> licenseForMachine = new ObservableCollection<LicenseNode>();

            //To get the machine object for selected machine to know its exact composition
            if (!string.IsNullOrEmpty(machineName))
            {
                // Called before ManageMachineFromPurchase is read by the fetch below.
                UpdateSelectedLicenseRelatedMachine(machineName);

                //To fetch the license for the machine for the selected node type.
                licenseForMachine = FetchLicenseForMachine(ManageMachineFromPurchase, SelectedNodeType);

                if (licenseForMachine != null && licenseForMachine.Count > 0 && SelectedLicense != null)
                {
                    // Keeps only machine licenses with the same LicenseServerVersion as
                    // SelectedLicense. When SelectedLicense is null, the unfiltered list is shown
                    // with an empty description.
                    licenseForMachine =
                        new ObservableCollection<LicenseNode>(
                            licenseForMachine.Where(a => a.LicenseServerVersion.Equals(SelectedLicense.LicenseServerVersion)));

                    //Display tooltip license description for selected license information
                    featureDescription = FetchLicenseText(SelectedLicense);
                }
            }

            //Populate collected data into viewmodel objects
            PopulatePurchaseViewWithData(licenseForMachine, featureDescription);
        }

        /// <summary>
        ///   Configures the PurchaseViewLicenseList and PurchaseViewFeatureDescription objects
        /// </summary>
        /// <param name="components">Collection of License Nodes to be placed in the Purchase DataGrid</param>
        /// <param name="description">Text to be placed in the License Text Box,which will be a tooltip</param>
        private void PopulatePurchaseViewWithData(ObservableCollection<LicenseNode> components, string description)
        {
            ObservableCollection<LicenseNode> gridRows = null;

            if (components != null)
            {
                gridRows = new ObservableCollection<LicenseNode>();

                //To make the license node list to umber of coulmns = number of machines
                foreach (var item in components)
                {
                    // Licenses with a null or empty machine list fall through to the single-row
                    // branch.
                    if (item.MachinesList != null && item.MachinesList.ToList().Count > 0)
                    {
                        foreach (var machine in item.MachinesList)
                        {
                            // Each machine gets its own new LicenseNode built from item, so rows
                            // of one license are separate objects; these four properties are
                            // assigned again after construction.
                            var newLicenseNode = new LicenseNode(item)
                                                     {
                                                         LicenseComment = item.LicenseComment,
                                                         LicenseNodeType = item.LicenseNodeType,
                                                         CompanyName = item.CompanyName,
                                                         IsExpired = item.IsExpired
                                                     };
                            if (machine.Contains("("))
                            {
                                // Keeps only the text before the first '(' and trims trailing
                                // spaces, e.g. "PC01 (Primary)" becomes "PC01".
                                newLicenseNode.MachineName = machine.Split('(')[0].TrimEnd();
                            }
                            else
                            {
                                newLicenseNode.MachineName = machine;
                            }

                            gridRows.Add(newLicenseNode);
                        }
                    }
                    else
                    {
                        // A license with no machines keeps one row and is added as the same
                        // instance, not a copy.
                        gridRows.Add(item);
                    }
                }

                PurchaseViewLicenseList = gridRows;
            }
            else
            {
                // A null input reaches the grid as null rather than as an empty list.
                PurchaseViewLicenseList = components;
            }

            // Always assigned, so an empty description clears the previous text.
            PurchaseViewFeatureDescription = description;
        }

        /// <summary>
        ///   Notify that a property value has changed
        /// </summary>
        /// <param name="propertyName">Name of changed proeprty</param>
        private void OnPropertyChanged(string propertyName)
        {
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        ///   Checks the delete component node
        /// </summary>
        /// <returns>returns true always</returns>
        private bool CanDeleteComponentCanExecute()
        {
            // Always enabled; the selection and confirmation checks happen inside
            // DeleteComponentExecute.
            return true;
        }

        /// <summary>
        ///   Delete the require Component node in the outlook grid
        /// </summary>
        private void DeleteComponentExecute()
        {
            //empty the hold value
            string message = String.Empty;

            //Uses a wait/spinner cursor the whole time
            Mouse.OverrideCursor = Cursors.Wait;
            var deletedCount = 0;
            var selectedCount = 0;
            try
            {
                // un assideble node cannot be deleted
                if (SelectedLicenseNodeList != null)
                {
                    // Taken before the prompt and compared with deletedCount afterwards to detect
                    // partial failure.
                    selectedCount = SelectedLicenseNodeList.ToList().Count;

                    //Prompt the confirmation dialog box
                    if (ConfirmDialogEventHandler != null)
                    {
                        ConfirmDialogEventHandler("Are you sure you want to delete the selected license(s)?", new EventArgs());
                    }

                    // Result is read right after the prompt; if ConfirmDialogEventHandler is null, Result keeps whatever
                    // value it already had.
                    if (Result)
                    {
                        LicenseManagerLogger2.LogInfo("Delete License operation is started.");

                        //Traverse through License Nodes in the the list 
                        foreach (LicenseNode item in SelectedLicenseNodeList)
                        {
                            // A non-empty message counts as a successful deletion; a null or empty
                            // one counts as a failure.
                            message = RemoveLicenseBasedOnType(item);
                            if (!string.IsNullOrEmpty(message))
                            {
                                //Incrementing the deleted count locally, to be informed to return the message type value accordingly.
                                deletedCount++;

                                //License Successfully deleted message
                                ConfirmDialogEventHandler(message, null);
                            }
                        }

                        // Counts differ whenever any item gave an empty message, e.g. 3 selected
                        // and 2 messages; this also holds when every deletion failed.
                        if ((OperationResultEventHandler != null) && (!deletedCount.Equals(selectedCount)))
                        {
                            //License deletion failed message.
                            OperationResultEventHandler(string.Empty, null);
                        }
                    }
                }
            }
            catch (NullReferenceException ex)
            {
                // Only NullReferenceException is handled here; any other exception propagates
                // after the finally block runs.
                LicenseManagerLogger2.LogTrace(
                    "LicenseViewModel::DeleteComponentExecute():" + ex.Message + ex.StackTrace);
            }
            finally
            {
                // Runs on success, cancel and exception alike, so the cursor is always restored.
                if (TreeRefreshEventHandler != null)
                {
                    TreeRefreshEventHandler(null, null);
                }

                // Setting null removes the override so the normal cursor returns.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        ///   Check the component item visibility
        /// </summary>
        /// <param name="propertyName">Having the column data visibility details</param>
        /// <returns>returns visibility details</returns>
        private bool GetComponentItemVisibility(string propertyName)
        {
            // Defaults to visible, so a column with no stored setting in either list is shown.
            bool optionsVisible = true;
            try
            {
                // PrimaryColumnList wins whenever it holds any PurchaseView entry;
                // persistedColumnList is consulted only when it holds none.
                if (PrimaryColumnList.Where(a => a.ViewName.Equals("PurchaseView")).Count() > 0)
                {
                    // The propertyName argument is a member name of IComponentPurchaseViewColumns;
                    // its DisplayName attribute text is matched against the column Name. If no
                    // column matches, FirstOrDefault yields null, reading Visibility throws, and
                    // the catch below leaves the result true.
                    optionsVisible =
                        PrimaryColumnList.Where(
                            a =>
                            a.Name.Equals(
                                this.GetAttributeValue(
                                    typeof(IComponentPurchaseViewColumns),
                                    propertyName,
                                    typeof(DisplayNameAttribute),
                                    "DisplayName").ToString())
                            && a.GridName.Equals("Component Grid") && a.ViewName.Equals("PurchaseView")).FirstOrDefault().
                            Visibility;
                }
                else if (this.persistedColumnList.Where(a => a.ViewName.Equals("PurchaseView")).Count() > 0)
                {
                    optionsVisible =
                        this.persistedColumnList.Where(
                            a =>
                            a.Name.Equals(
                                this.GetAttributeValue(
                                    typeof(IComponentPurchaseViewColumns),
                                    propertyName,
                                    typeof(DisplayNameAttribute),
                                    "DisplayName").ToString())
                            && a.GridName.Equals("Component Grid") && a.ViewName.Equals("PurchaseView")).FirstOrDefault().
                            Visibility;
                }
            }
            catch (NullReferenceException ex)
            {
                LicenseManagerLogger2.LogTrace(
                    "LicenseViewModel::GetComponentItemVisibility():" + ex.Message + ex.StackTrace);
            }

            return optionsVisible;
        }

        #endregion
    }
}
