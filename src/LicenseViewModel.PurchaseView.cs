/*
 * Overwrites an installed license on a chosen machine, adds and deletes license groups, and fills
 * the purchase view when the license tree selection changes. Tree selection goes to one of two
 * paths: a purchase-tree path when PurchaseNode is set, otherwise a non-assigned path keyed on the
 * selected machine. Each populate method gathers license nodes, filters them, takes the
 * description text from the first remaining node via FetchLicenseText, and hands both to
 * PopulatePurchaseViewWithData. Group views collect licenses from the named group and,
 * recursively, from every group whose ParentGroupName points down from it in
 * ManageDataModel.LicenseGroups. The install and group operations set IsWaiting while they run and
 * report an outcome string, where an empty string means success.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Windows;
using ElleLix.Diagnostics;
using LicenseManagerEntity;
using LicenseManagerModel;
using Application = System.Windows.Application;
using ComboBox = System.Windows.Controls.ComboBox;
using DataGrid = System.Windows.Controls.DataGrid;
using ListBox = System.Windows.Controls.ListBox;
using Timer = System.Timers.Timer;
using TextBox = System.Windows.Controls.TextBox;

namespace LicenseManagerViewModel
{
    public partial class LicenseViewModel : ViewModelBase, INotifyPropertyChanged, IComponentPurchaseViewColumns
    {
        #region private methods

        #region Install License

        /// <summary>
        /// Reads selectedMachineToInstall and selectedLicenseToInstall. Outside single-node mode
        /// these are fetched and validated here first; in single-node mode they must already be set
        /// by the caller.
        /// </summary>
        private void OverWriteLicenseContent()
        {
            var result = string.Empty;
            IsWaiting = true;
            try
            {
                // A non-empty validation message skips the whole overwrite and becomes the
                // reported result.
                if (!IsInstallStartedForSingleNode)
                {
                    FetchTheSelectedValuesForInstall();
                    result = ValidateProductsInformation(selectedMachineToInstall);
                }

                if (string.IsNullOrEmpty(result))
                {
                    // The existing file is removed and the data model updated before the server
                    // configuration and the machine license are written, and the model is disposed
                    // straight after that first step.
                    using (var installLicenseModel = new InstallLicenseModel())
                    {
                        installLicenseModel.RemoveExistingFileAndUpdateDataModelOnOverwrite(selectedMachineToInstall);
                    }

                    result = InstallLicenseModel.UpdateTheServerConfigurationFileInOverwrite(selectedMachineToInstall, selectedLicenseToInstall);

                    // The result from the configuration update is replaced here, so success is
                    // decided by the return of UpdateLicenseOnSelectedMachine.
                    result = UpdateLicenseOnSelectedMachine(LicenseInstallType.OverWrite, selectedMachineToInstall, selectedLicenseToInstall);

                    if (string.IsNullOrEmpty(result))
                    {
                        LicenseManagerLogger2.LogInfo(selectedLicenseToInstall.ComponentName + "-" + selectedLicenseToInstall.SerialNumber
                                                              + " is selected for overwrite and overwrite completed on " +
                                                              selectedMachineToInstall.MachineName);
                        
                        // Server license options are applied only after a successful overwrite,
                        // and the reread runs only outside single-node mode.
                        DoServerLicenseOptions(selectedLicenseToInstall);

                        if (!IsInstallStartedForSingleNode)
                        {
                            DoReread();
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException ue)
            {
                // Each listed exception type is logged with its stack trace and turned into a
                // fixed message. Any other exception still runs the finally block, which reports
                // whatever result held at that moment, and then propagates.
                LicenseManagerLogger2.LogTrace("LicenseViewModel::OverWriteLicenseContent():" + ue.Message + ue.StackTrace);
                result = "OverwriteLicense Failed. Target Machine is an offline machine.";
            }
            catch (ManagementException me)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::OverWriteLicenseContent():" + me.Message + me.StackTrace);
                result = "OverwriteLicense Failed. Access denied or License not exist for overwrite";
            }
            catch (COMException ce)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::OverWriteLicenseContent():" + ce.Message + ce.StackTrace);
                result = "OverwriteLicense Failed. Access denied or License not exist for overwrite";
            }
            catch (IOException ie)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::OverWriteLicenseContent():" + ie.Message + ie.StackTrace);
                result = "OverwriteLicense Failed. Machine is offline.";
            }
            catch (ArgumentNullException ae)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::OverWriteLicenseContent():" + ae.Message + ae.StackTrace);
                result = "OverwriteLicense Failed. Machine is offline.";
            }
            finally
            {
                // Cleared in finally so the busy flag resets on every path, including exceptions
                // that are not caught.
                IsWaiting = false;

                // Outside single-node mode the result goes to OperationResultEventHandler when it is set. In single-node
                // mode, or when OperationResultEventHandler is null, the result is kept in installationResultInSingleNode
                // instead.
                if (!IsInstallStartedForSingleNode && OperationResultEventHandler != null)
                {
                    OperationResultEventHandler(result, null);
                }
                else
                {
                    installationResultInSingleNode = result;
                }
            }
        }
        #endregion

        #region Licensegroup pop up methods

        /// <summary>
        /// Adds a child group under selectedGroupName, but only when the selected group is
        /// editable. The outcome text is always passed to OperationResultEventHandler when it is set.
        /// </summary>
        private void AddLicenseGroup()
        {
            IsWaiting = true;
            var result = string.Empty;
            try
            {
                // selectedGroupName, the parent for the new group, is the field set by
                // PopulatePurchaseViewData: the tree root name at group levels, and empty at the
                // AssignedAll and NonAssignedAll levels.
                if (SelectedGroupVisibleType.Equals(LicenseGroupVisibleType.Editable))
                {
                    using (var licenseModel = new LicenseModel())
                    {
                        result = licenseModel.AddLicenseGroup(LicenseGroupName.Trim(), selectedGroupName);
                    }

                    // Logged whenever the model call returns, whether or not its result reports an
                    // error.
                    LicenseManagerLogger2.LogInfo(LicenseGroupName.Trim() + " group added successfully.");

                    if (string.IsNullOrEmpty(result))
                    {
                        LicenseGroupName = string.Empty;
                    }
                }
                else
                {
                    result = "AddLicenseGroup failed. Not privileges to create group";
                }
            }
            catch (NullReferenceException ne)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::AddLicenseGroup():" + ne.Message + ne.StackTrace);
                result = "AddLicenseGroup failed. Access Denied.";
            }
            finally
            {
                // Clears the entered name on every path, including the non-editable branch and the
                // caught exception.
                LicenseGroupName = string.Empty;
                IsWaiting = false;
                if (OperationResultEventHandler != null)
                {
                    OperationResultEventHandler(result, null);
                }
            }
        }

        /// <summary>
        /// Deletes SelectedGroupName after the user confirms, but only when the group is editable
        /// and is not "Default Group". The outcome string is passed to OperationResultEventHandler
        /// when it is set.
        /// </summary>
        private void DeleteLicenseGroup()
        {
            IsWaiting = true;
            var result = string.Empty;
            try
            {
                if (SelectedGroupVisibleType.Equals(LicenseGroupVisibleType.Editable))
                {
                    // The confirm handler runs synchronously and is expected to set Result. If no
                    // handler is attached, Result keeps whatever value it already held.
                    if (ConfirmDialogEventHandler != null)
                        ConfirmDialogEventHandler("Are you sure you want to delete the group?", new EventArgs());


                    if (Result)
                    {
                        // Confirming a delete of "Default Group" does nothing and reports an empty
                        // result, the same as success.
                        if (!SelectedGroupName.Equals("Default Group"))
                        {
                            using (var licenseModel = new LicenseModel())
                            {
                                result = licenseModel.DeleteLicenseGroup(SelectedGroupName);
                            }
                            LicenseManagerLogger2.LogInfo(SelectedGroupName + " group name deleted.");
                        }
                    }
                }
                else
                {
                    // This message goes to OperationResultEventHandler like any other result. A
                    // declined confirmation sets no message and reports an empty result.
                    result = "DeleteLicenseGroup failed. Not privileges to create group";
                }
            }
            catch (NullReferenceException ne)
            {
                LicenseManagerLogger2.LogTrace("LicenseViewModel::DeleteLicenseGroup():" + ne.Message + ne.StackTrace);
                result = "DeleteLicenseGroup failed. Access Denied.";
            }
            finally
            {
                IsWaiting = false;
                if (OperationResultEventHandler != null)
                {
                    OperationResultEventHandler(result, null);
                }
            }
        }

        #endregion

        #region "populate purchase view"

        /// <summary>
        /// Populate purchase view based on the selected license from component grid
        /// </summary>
        private void PopulateComponentGridSelectionChanged()
        {
            // An explicit cast, so a selected row that is not a LicenseNode throws
            // InvalidCastException, while a null row passes null on to FetchLicenseText.
            var componentRow = (LicenseNode)selectedComponentRow;
            PurchaseViewFeatureDescription = FetchLicenseText(componentRow);
        }


        /// <summary>
        /// Handle the tree selection changed handler
        /// </summary>
        private void TreeViewModel_PurchaseTreeSelectionChangedHandler(object sender, EventArgs e)
        {
            // The list and description are cleared first, so a branch that returns early or fills
            // nothing leaves an empty view rather than the previous selection.
            PurchaseViewLicenseList = null;
            PurchaseViewFeatureDescription = string.Empty;
            // A sender that is not a TreeViewModel makes this cast throw. A null sender falls
            // through and leaves the view cleared.
            var treeViewModel = (TreeViewModel)sender;
            if (treeViewModel != null)
            {
                if (treeViewModel.PurchaseNode != null)
                {
                    // The mode string read here later gates the delete button through
                    // SetDeleteLicensesFlag.
                    var applicationMode = (string)Application.Current.Properties["IsClientOrMaster"];

                    // All three actions are disabled before any branch runs. Each purchase-tree
                    // level then re-enables only what applies, and the single-node early return
                    // leaves them disabled.
                    InstallEnabled = false;
                    UninstallEnabled = false;
                    DeleteLicensesEnabled = false;

                    if (IsInstallStartedForSingleNode)
                    {
                        return;
                    }

                    PopulatePurchaseViewData(treeViewModel, applicationMode);
                }
                else
                {
                    // With no PurchaseNode selected, the non-assigned tree drives the view
                    // instead.
                    PopulateUnassignedViewData(treeViewModel);
                }
            }
        }

        /// <summary>
        /// Fills the view for a node of the non-assigned tree, choosing the source by the node's
        /// level and, for group and default levels, by MachineViewModel.SelectedMachine.
        /// </summary>
        private void PopulateUnassignedViewData(TreeViewModel currentSelectedItem)
        {
            if (currentSelectedItem != null && currentSelectedItem.NonAssignedNode != null)
            {
                selectedNodeType = currentSelectedItem.NonAssignedNode.NodeType;

                // Install is allowed only at the serial level, which re-enables it below.
                AllowInstallCommand = false;

                switch (currentSelectedItem.NonAssignedNode.LevelType)
                {
                    case TreeViewItemNodeType.NonAssignedGroup:
                        SelectedNonAssignedLicense = null;

                        // A group with no sub-nodes shows an empty list. A group with sub-nodes
                        // but no selected machine is not repopulated, so the view stays as the
                        // selection handler cleared it.
                        if (currentSelectedItem.NonAssignedNode.SubNodes.Count > 0)
                        {
                            SelectedNodeType = currentSelectedItem.NonAssignedNode.SubNodes[0].NodeType;

                            if (MachineViewModel.SelectedMachine != null)
                            {
                                PopulateUnAssignedGroupNodeDataBasedOnMachine(currentSelectedItem.NonAssignedRootName, MachineViewModel.SelectedMachine);
                            }
                        }
                        else
                        {
                            PopulatePurchaseViewWithData(new ObservableCollection<LicenseNode>(), string.Empty);
                        }
                        break;
                    case TreeViewItemNodeType.NonAssignedFeature:
                        SelectedNonAssignedLicense = null;
                        PopulateNonAssignedComponentNodeData(currentSelectedItem);
                        break;
                    case TreeViewItemNodeType.NonAssignedSerial:
                        AllowInstallCommand = true;
                        PopulateNonAssignedSerialNodeData(currentSelectedItem, true);
                        break;
                    default:
                        SelectedNonAssignedLicense = null;

                        // Same rule as the group case, but it fetches every non-assigned license
                        // for the machine rather than one group.
                        if (currentSelectedItem.NonAssignedNode.SubNodes.Count > 0)
                        {
                            SelectedNodeType = currentSelectedItem.NonAssignedNode.SubNodes[0].NodeType;

                            if (MachineViewModel.SelectedMachine != null)
                            {
                                PopulatePurchaseUnAssignedAllNodeDataBasedOnMachine(MachineViewModel.SelectedMachine);
                            }
                        }
                        else
                        {
                            PopulatePurchaseViewWithData(new ObservableCollection<LicenseNode>(), string.Empty);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the non-assigned license list for one group and its descendant groups, narrowed
        /// to the machine's node type and service version.
        /// </summary>
        private void PopulateUnAssignedGroupNodeDataBasedOnMachine(string groupName, Machine machineObject)
        {
            string treeViewLicense = string.Empty;

            var licenseNodes = FetchAllNonAssignedGroupLicenses(groupName, machineObject.NodeType, machineObject.ServiceVersion);

            // Appends licenses of descendant groups to the same collection, so direct-group
            // licenses come first.
            licenseNodes = FetchChildGroupRelatedLicenses(groupName, machineObject.NodeType, licenseNodes, machineObject.ServiceVersion);

            // For a feature-store machine, only ElleLix licenses whose feature is not exactly
            // "OS" are kept, plus any FeatureStore component. For example, a ElleLix "OS" license
            // is dropped, but "OSX" is kept.
            if (machineObject.NodeType.Equals(MachineOrLicenseType.FeatureStoreType))
            {
                if (licenseNodes != null && licenseNodes.Count > 0)
                {
                    licenseNodes = new ObservableCollection<LicenseNode>(licenseNodes.Where(
                        a => (a.ComponentName.Contains("ElleLix") && !a.FeatureName.Equals("OS"))
                        || a.ComponentName.Contains("FeatureStore")));
                }
            }

            // Only unexpired and active licenses reach the view, and this filter runs for every
            // machine type.
            licenseNodes = new ObservableCollection<LicenseNode>(licenseNodes.Where(a => a.IsExpired.Equals(false) && a.IsActive));

            if (licenseNodes != null && licenseNodes.Count > 0)
            {
                treeViewLicense = FetchLicenseText(licenseNodes[0]);
            }

            PopulatePurchaseViewWithData(licenseNodes, treeViewLicense);
        }

        /// <summary>
        /// Selects the single license whose serial matches the node and whose inventory file path
        /// matches the node's path. When isNonAssigned is true it is set as the non-assigned selection;
        /// otherwise it is set as SelectedLicense.
        /// </summary>
        private void PopulateNonAssignedSerialNodeData(TreeViewModel currentSelectedItem, bool isNonAssigned)
        {
            string treeViewLicense = string.Empty;

            var licenseNodeList = new ObservableCollection<LicenseNode>();
            var licenseNodes = new ObservableCollection<LicenseNode>();

            // The serial is taken from the root name. An empty serial leaves the view empty and
            // the selection unchanged.
            var serialName = LicenseManagerUtility.FetchTheSerialNumberValue(currentSelectedItem.NonAssignedRootName);
            if (!string.IsNullOrEmpty(serialName))
            {
                var nodeList = FetchAllLicenses();
                licenseNodeList =
                    new ObservableCollection<LicenseNode>(nodeList.Where(a => a.SerialNumber.Equals(serialName)));

                // SelectedLicenseNodeList gets every license sharing the serial, while the view
                // shows at most the one whose inventory path matches the node.
                SelectedLicenseNodeList = licenseNodeList;

                foreach (var licenseNode in licenseNodeList)
                {
                    if (licenseNode.LicenseFilePathInInventory.Equals(currentSelectedItem.NonLicenseFilePath))
                    {
                        licenseNodes.Add(licenseNode);

                        if (isNonAssigned)
                        {
                            SelectedNonAssignedLicense = licenseNode;
                        }
                        else
                        {
                            SelectedLicense = licenseNode;
                        }
                        treeViewLicense = FetchLicenseText(licenseNode);
                        // Stops at the first path match. If nothing matches, the view is empty and
                        // neither selection is changed.
                        break;
                    }
                }
            }
            PopulatePurchaseViewWithData(licenseNodes, treeViewLicense);
        }

        /// <summary>
        /// Shows non-assigned licenses of one component for the selected machine, with the
        /// component name taken from the tree root name.
        /// </summary>
        private void PopulateNonAssignedComponentNodeData(TreeViewModel currentSelectedItem)
        {
            string treeViewLicense = string.Empty;

            var componentName = currentSelectedItem.NonAssignedRootName;
            // Names holding a parenthesis are reduced by FetchTheComponentName. If that returns,
            // for example, "Foo (Server)", the suffix is removed and trailing spaces trimmed,
            // giving "Foo". A name that holds "(Server" but not "(Server)" is only trimmed.
            if (componentName.Contains('('))
            {
                componentName = LicenseManagerUtility.FetchTheComponentName(componentName);

                if (componentName.Contains("(Server"))
                {
                    componentName = componentName.Replace("(Server)", string.Empty).TrimEnd();
                }
            }

            // Licenses come from the selected machine's node type and are then kept only on an
            // exact component-name match.
            var licenseNodes = LicenseTreeModel.FetchLicenseNodesBasedOnSelectedNodeType( MachineViewModel.SelectedMachine.NodeType, MachineViewModel.SelectedMachine);

            if (licenseNodes != null && licenseNodes.Count > 0)
            {
                licenseNodes =
                    new ObservableCollection<LicenseNode>(
                        licenseNodes.Where(a => a.ComponentName.Equals(componentName)));
            }

            // Set even when the list is empty or null, so it always reflects the current component
            // selection.
            SelectedLicenseNodeList = licenseNodes;

            if (licenseNodes != null && licenseNodes.Count > 0)
            {
                treeViewLicense = FetchLicenseText(licenseNodes[0]);
            }

            PopulatePurchaseViewWithData(licenseNodes, treeViewLicense);
        }

        private void PopulatePurchaseViewData(TreeViewModel currentSelectedItem, string applicationMode)
        {
            if (currentSelectedItem == null)
                return;

            // Records the selected node's name and level as text. The SpecificLicense case below
            // replaces them with its parent's values.
            persistSelectedNodeValue = currentSelectedItem.PurchaseNode.TreeViewItemName;
            persistSelectedNodeLevel = currentSelectedItem.PurchaseNode.LevelType.ToString();

            SelectedNodeType = currentSelectedItem.PurchaseNode.NodeType;

            SelectedLicenseNodeList = null;

            // The group and "all" levels also set selectedGroupName, which AddLicenseGroup uses as
            // the parent group. The All levels set it empty, and the feature, serial and
            // ProductAll levels leave it as it was.
            switch (currentSelectedItem.PurchaseNode.LevelType)
            {
                case TreeViewItemNodeType.ProductAll:
                    SelectedLicense = null;
                    PopulatePurchaseAllNodeData();
                    break;
                case TreeViewItemNodeType.NonAssignedAll:
                    SelectedLicense = null;
                    PopulatePurchaseUnAssignedAllNodeData(MachineOrLicenseType.AllType, string.Empty);
                    selectedGroupName = string.Empty;
                    break;
                case TreeViewItemNodeType.AssignedAll:
                    SelectedLicense = null;
                    PopulatePurchaseAssignedAllNodeData(MachineOrLicenseType.AllType);
                    selectedGroupName = string.Empty;
                    break;
                case TreeViewItemNodeType.NonAssignedGroup:
                    SelectedLicense = null;
                    PopulateUnAssignedGroupNodeData(currentSelectedItem.PurchaseTreeRootName, MachineOrLicenseType.AllType, string.Empty);
                    selectedGroupName = currentSelectedItem.PurchaseTreeRootName;
                    break;
                case TreeViewItemNodeType.AssignedGroup:
                    SelectedLicense = null;
                    PopulateAssignedGroupNodeData(currentSelectedItem.PurchaseTreeRootName, MachineOrLicenseType.AllType);
                    selectedGroupName = currentSelectedItem.PurchaseTreeRootName; 
                    break;
                case TreeViewItemNodeType.NonAssignedFeature:
                    {
                        // Delete is offered only at the non-assigned feature and serial levels,
                        // and only in the modes SetDeleteLicensesFlag accepts.
                        SetDeleteLicensesFlag(applicationMode);

                        SelectedLicense = null;
                        PopulateUnAssignedComponentNodeData(currentSelectedItem);
                    }
                    break;

                case TreeViewItemNodeType.NonAssignedSerial:
                    {
                        SetDeleteLicensesFlag(applicationMode);
                        // Passing false makes the matched license SelectedLicense instead of the
                        // non-assigned selection.
                        PopulateUnAssignedSerialNodeData(currentSelectedItem, false);
                        ManageMachineFromPurchase = null;
                        // Install follows the server's active-controls status only for a
                        // non-assigned serial; every other level leaves it disabled.
                        InstallEnabled = LicenseServerViewModel.ControlsActiveStatus;
                    }
                    break;

                case TreeViewItemNodeType.AssignedFeature:
                    SelectedLicense = null;
                    PopulateAssignedComponentNodeData(currentSelectedItem);
                    break;

                case TreeViewItemNodeType.AssignedSerial:
                    PopulateAssignedSerialNodeData(currentSelectedItem);
                    // The first sub-node's name is taken as the machine this assigned serial is
                    // tied to; a serial with no sub-nodes updates nothing.
                    if (currentSelectedItem.PurchaseNode.SubNodes.Count > 0)
                    {
                        UpdateSelectedLicenseRelatedMachine(currentSelectedItem.PurchaseNode.SubNodes[0].TreeViewItemName);
                    }
                    break;

                case TreeViewItemNodeType.SpecificLicense:
                    // A specific license sits under a serial node, which sits under a feature
                    // node, so the parent and grandparent identify it. The persisted node then
                    // points at the parent serial rather than this leaf.
                    SelectedLicense = AssignTheSelectedLicenseValue(currentSelectedItem.ParentNode, currentSelectedItem.ParentNode.ParentNode, currentSelectedItem.PurchaseNode.NodeType);
                    PopulatePurchaseAssignedMachineNodeData(currentSelectedItem.PurchaseTreeRootName);
                    UninstallEnabled = LicenseServerViewModel.ControlsActiveStatus;
                    persistSelectedNodeValue = currentSelectedItem.ParentNode.PurchaseNode.TreeViewItemName;
                    persistSelectedNodeLevel = currentSelectedItem.ParentNode.PurchaseNode.LevelType.ToString();
                    break;

                default:
                    PopulatePurchaseAllNodeData();
                    break;
            }
        }

        /// <summary>
        /// In "Master" or "SingleNode" mode the delete button mirrors ControlsActiveStatus; any
        /// other mode string keeps it disabled.
        /// </summary>
        private void SetDeleteLicensesFlag(string applicationMode)
        {
            if (applicationMode.Equals("Master") || applicationMode.Equals("SingleNode"))
            {
                DeleteLicensesEnabled = LicenseServerViewModel.ControlsActiveStatus;
            }
            else
            {
                DeleteLicensesEnabled = false;
            }
        }

        private void PopulatePurchaseAllNodeData()
        {
            string treeViewLicense = string.Empty;
            var licenseNodes = FetchAllLicenses();

            if (licenseNodes != null && licenseNodes.Count > 0)
            {
                treeViewLicense = FetchLicenseText(licenseNodes[0]);
            }

            PopulatePurchaseViewWithData(licenseNodes, treeViewLicense);
        }

        /// <summary>
        /// Only expiry is filtered here; unlike the group variant, IsActive is not checked.
        /// </summary>
        private void PopulatePurchaseUnAssignedAllNodeDataBasedOnMachine(Machine machineObject)
        {
            string treeViewLicense = string.Empty;
            var nodeList = LicenseTreeModel.FetchLicenseNodesBasedOnSelectedNodeType(machineObject.NodeType, machineObject);

            if (nodeList != null && nodeList.Count > 0)
            {
                nodeList = new ObservableCollection<LicenseNode>(nodeList.Where(a => a.IsExpired.Equals(false)));
            }

            if (nodeList != null && nodeList.Count > 0)
            {
                treeViewLicense = FetchLicenseText(nodeList[0]);
            }
            PopulatePurchaseViewWithData(nodeList, treeViewLicense);
        }

        private void PopulatePurchaseUnAssignedAllNodeData(MachineOrLicenseType nodeType, string serviceVersion)
        {
            string treeViewLicense = string.Empty;
            // Only active licenses are kept before the feature-store filter.
            var nodeList = new ObservableCollection<LicenseNode>(
                FetchAllNonAssignedLicenses(nodeType)
                .Where(a => a.IsActive));

            var filteredNodeList = new ObservableCollection<LicenseNode>();

            if (nodeList != null && nodeList.Count > 0)
            {
                // This filter uses Contains on the feature name, so an ElleLix "OSX" license is
                // dropped here as well as "OS". For other node types the active list is used as
                // is.
                if (nodeType.Equals(MachineOrLicenseType.FeatureStoreType))
                {
                    filteredNodeList = new ObservableCollection<LicenseNode>(
                        nodeList.Where(
                            a => a.ComponentName.Contains("FeatureStore") || 
                                (a.ComponentName.Contains("ElleLix") && !a.FeatureName.Contains("OS"))));
                }
                else
                {
                    filteredNodeList = nodeList;
                }

                // The description comes from the first license left after filtering.
                treeViewLicense = FetchLicenseText(filteredNodeList[0]);
            }

            PopulatePurchaseViewWithData(filteredNodeList, treeViewLicense);
        }

        private void PopulatePurchaseAssignedAllNodeData(MachineOrLicenseType nodeType)
        {
            string treeViewLicense = string.Empty;
            var nodeList = FetchAllAssignedLicenses(nodeType);

            if (nodeList != null && nodeList.Count > 0)
            {
                treeViewLicense = FetchLicenseText(nodeList[0]);
            }

            PopulatePurchaseViewWithData(nodeList, treeViewLicense);
        }

        /// <summary>
        /// Shows assigned licenses for a group and all its descendant groups. No active or expiry
        /// filter is applied.
        /// </summary>
        private void PopulateAssignedGroupNodeData(string groupName, MachineOrLicenseType nodeType)
        {
            string treeViewLicense = string.Empty;
            var nodeList = FetchAllAssignedGroupLicenses(groupName, nodeType);

            nodeList = FetchAssignedChildGroupRelatedLicenses(groupName, nodeType, nodeList);

            if (nodeList != null && nodeList.Count > 0)
            {
                // SelectedLicense is cleared only when the group yields at least one license.
                SelectedLicense = null;
                treeViewLicense = FetchLicenseText(nodeList[0]);
            }

            PopulatePurchaseViewWithData(nodeList, treeViewLicense);
        }

        /// <summary>
        /// Adds, in place, the assigned licenses of every descendant of groupName to licenseNodes
        /// and returns the same collection. For example, for A with child B and B with child C, the
        /// call for A appends B's licenses, then recurses into B to append C's.
        /// </summary>
        private ObservableCollection<LicenseNode> FetchAssignedChildGroupRelatedLicenses(string groupName, MachineOrLicenseType nodeType, ObservableCollection<LicenseNode> licenseNodes)
        {
            // Nothing is appended unless CheckNotNull passes for the list, the group name and the
            // group collection.
            if (LicenseManagerUtility.CheckNotNull(licenseNodes, groupName, ManageDataModel.LicenseGroups))
            {
                var groupLicenses = new ObservableCollection<LicenseNode>();
                var groups = new ObservableCollection<LicenseGroup>
                    (ManageDataModel.LicenseGroups.Where(a => a.ParentGroupName.Equals(groupName)));

                if (groups != null && groups.ToList().Count > 0)
                {
                    foreach (var group in groups)
                    {
                        groupLicenses = FetchAllAssignedGroupLicenses(group.GroupName, nodeType);

                        if (groupLicenses != null && groupLicenses.ToList().Count > 0)
                        {
                            foreach (var node in groupLicenses)
                            {
                                licenseNodes.Add(node);
                            }
                        }
                    }

                    // Every direct child's licenses are appended before any grandchild is visited,
                    // so the result is ordered level by level within each branch.
                    foreach (var group in groups)
                    {
                        // The return value is not needed because the recursion appends to the
                        // shared collection.
                        FetchAssignedChildGroupRelatedLicenses(group.GroupName, nodeType, licenseNodes);
                    }
                }
            }

            return licenseNodes;
        }

        /// <summary>
        /// The direct group's licenses are filtered to active ones here, and
        /// FetchChildGroupRelatedLicenses applies the same filter to descendant groups.
        /// </summary>
        private void PopulateUnAssignedGroupNodeData(string groupName, MachineOrLicenseType nodeType, string serviceVersion)
        {
            string treeViewLicense = string.Empty;

            var licenseNodes = new ObservableCollection<LicenseNode>(
                FetchAllNonAssignedGroupLicenses(groupName, nodeType, serviceVersion).Where(a => a.IsActive));
            licenseNodes = FetchChildGroupRelatedLicenses(groupName, nodeType, licenseNodes, serviceVersion);

                        
            if (licenseNodes != null && licenseNodes.Count > 0)
            {
                treeViewLicense = FetchLicenseText(licenseNodes[0]);
            }

            PopulatePurchaseViewWithData(licenseNodes, treeViewLicense);
        }

        /// <summary>
        /// The non-assigned counterpart of FetchAssignedChildGroupRelatedLicenses. It also keeps
        /// only active licenses and passes serviceVersion down to each group fetch.
        /// </summary>
        private ObservableCollection<LicenseNode> FetchChildGroupRelatedLicenses(string groupName, MachineOrLicenseType nodeType, ObservableCollection<LicenseNode> licenseNodes, string serviceVersion)
        {

            if (LicenseManagerUtility.CheckNotNull(licenseNodes, groupName, ManageDataModel.LicenseGroups))
            {
                var groupLicenses = new ObservableCollection<LicenseNode>();
                var groups = new ObservableCollection<LicenseGroup>
                    (ManageDataModel.LicenseGroups.Where(a => a.ParentGroupName.Equals(groupName)));

                if (groups != null && groups.ToList().Count > 0)
                {
                    foreach (var group in groups)
                    {
                        groupLicenses = new ObservableCollection<LicenseNode>(
                            FetchAllNonAssignedGroupLicenses(group.GroupName, nodeType, serviceVersion)
                            .Where(a => a.IsActive));

                        if (groupLicenses != null && groupLicenses.ToList().Count > 0)
                        {
                            foreach (var node in groupLicenses)
                            {
                                licenseNodes.Add(node);
                            }
                        }
                    }

                    foreach (var group in groups)
                    {
                        // Recurses after all direct children are appended, growing the same
                        // collection, so its return value is not needed.
                        FetchChildGroupRelatedLicenses(group.GroupName, nodeType, licenseNodes, serviceVersion);
                    }

                }
            }

            return licenseNodes;
        }


        #endregion


        #endregion

    }
}
