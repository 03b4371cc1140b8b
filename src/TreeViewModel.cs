namespace LicenseManagerViewModel
{
    #region Usings
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Media;
    using LicenseManagerEntity;
    #endregion

    /// <summary>
    /// Tree View Model class responds to the events raised by the application
    /// for adding, displaying, updating, and deleting items in the tree view.
    /// </summary>
    public class TreeViewModel : INotifyPropertyChanged
    {
        #region Member Variables
        private TreeViewModel unassignedPurchaseRoot;
        private TreeViewModel parentNode;
        /// <summary>
        /// Exactly one of the five node references here is set, by whichever constructor ran. The
        /// others stay null, and the kind-specific properties below depend on that.
        /// </summary>
        private MachineItemTreeViewModel machineNode;
        private MachineAssignToNodeTreeViewModel machineAssignToNode;
        private PurchaseItemTreeViewModel purchaseNode;
        private UsageItemTreeViewModel usageNode;

        private UNAssignLicenseItemTreeViewModel nonAssignedNode;
        private bool nodeExpanded;
        private bool nodeSelected;
        /// <summary>
        /// Null when the constructor got a null item. Otherwise it holds one wrapper per sub-node,
        /// each with this instance as its parent.
        /// </summary>
        private ObservableCollection<TreeViewModel> childNodes;
        /// <summary>
        /// Only the purchase constructor assigns a brush. For every other kind it stays null until
        /// the property is set.
        /// </summary>
        private SolidColorBrush treeViewItemBackground;
        #endregion

        /// <summary>
        /// Selected Node event handler for machine Tree
        /// </summary>
        public static event EventHandler MachineTreeSelectionChangedHandler;

        /// <summary>
        /// Selected Node event handler for purchase Tree
        /// </summary>
        public static event EventHandler PurchaseTreeSelectionChangedHandler;

        /// <summary>
        /// Selected Node event handler for usage Tree
        /// </summary>
        public static event EventHandler UsageTreeSelectionChangedHandler;

        /// <summary>
        /// Property change event handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the Tree View Model class.
        /// </summary>
        public TreeViewModel()
        {          
        }

        /// <summary>
        /// Initializes a new instance of the Tree View Model class for machine tree.
        /// </summary>
        public TreeViewModel(MachineItemTreeViewModel machineItem, Dictionary<string, bool> persistExpand)
            : this(machineItem, null, persistExpand)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Tree View Model class for Machine Assign To Node
        /// </summary>
        public TreeViewModel(MachineAssignToNodeTreeViewModel machineAssignToNodeItem, Dictionary<string, bool> persistExpand)
            : this(machineAssignToNodeItem, null, persistExpand)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Tree View Model class for purchase tree.
        /// </summary>
        public TreeViewModel(PurchaseItemTreeViewModel purchaseItem, Dictionary<string, bool> persistExpand)
            : this(purchaseItem, null, persistExpand)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Tree View Model class for non assigned license purchase tree.
        /// </summary>
        public TreeViewModel(UNAssignLicenseItemTreeViewModel licenseItem)
            : this(licenseItem, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Tree View Model class for usage tree.
        /// </summary>
        /// <param name="usageItem">usage tree item</param>
        public TreeViewModel(UsageItemTreeViewModel usageItem, Dictionary<string, bool> persistExpand)
            : this(usageItem, null, persistExpand)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Tree View Model class for machine tree.
        /// </summary>
        public TreeViewModel(MachineItemTreeViewModel machineItem, TreeViewModel parentItem, Dictionary<string, bool> persistExpand)
        {            
            // A null item leaves the instance empty: no node, null ChildNodes, collapsed.
            if (machineItem != null)
            {
                this.parentNode = parentItem;
                this.machineNode = machineItem;
                // Children are wrapped recursively before this node's expansion is read, and they
                // share the same persistExpand map, so one saved map restores the whole tree.
                // ToList builds the entire subtree now rather than lazily.
                this.childNodes = new ObservableCollection<TreeViewModel>((from child in this.machineNode.SubNodes
                                                                           select new TreeViewModel(child, this, persistExpand)).ToList());
                // A saved entry keyed by the item name overrides the item's own IsExpanded, and
                // items with equal names share one entry. Checking ContainsKey first avoids a
                // KeyNotFoundException for names not yet saved.
                if (persistExpand != null && persistExpand.ContainsKey(machineItem.TreeViewItemName))
                {
                    // Assigns the field rather than NodeExpanded, so restoring state raises no
                    // PropertyChanged and does not force parents open.
                    this.nodeExpanded = persistExpand[machineItem.TreeViewItemName];
                }
                else
                {
                    this.nodeExpanded = machineItem.IsExpanded;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the Tree View Model class for Machine Assign To Node
        /// </summary>
        public TreeViewModel(MachineAssignToNodeTreeViewModel machineAssignToNodeItem, TreeViewModel parentItem, Dictionary<string, bool> persistExpand)
        {
            // Follows the same construction rules as the machine constructor.
            if (machineAssignToNodeItem != null)
            {
                this.parentNode = parentItem;
                this.machineAssignToNode = machineAssignToNodeItem;
                this.childNodes = new ObservableCollection<TreeViewModel>((from child in this.machineAssignToNode.SubNodes
                                                                           select new TreeViewModel(child, this, persistExpand)).ToList());
                if (persistExpand != null && persistExpand.ContainsKey(machineAssignToNodeItem.TreeViewItemName))
                {
                    this.nodeExpanded = persistExpand[machineAssignToNodeItem.TreeViewItemName];
                }
                else
                {
                    this.nodeExpanded = machineAssignToNodeItem.IsExpanded;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the Tree View Model class for purchase tree.
        /// </summary>
        public TreeViewModel(PurchaseItemTreeViewModel purchaseItem, TreeViewModel parentItem, Dictionary<string, bool> persistExpand)
        {
            if (purchaseItem != null)
            {
                this.parentNode = parentItem;
                this.purchaseNode = purchaseItem;
                this.childNodes = new ObservableCollection<TreeViewModel>((from child in this.purchaseNode.SubNodes
                                                                           select new TreeViewModel(child, this, persistExpand)).ToList());
                if (persistExpand != null && persistExpand.ContainsKey(purchaseItem.TreeViewItemName))
                {
                    this.nodeExpanded = persistExpand[purchaseItem.TreeViewItemName];
                }
                else
                {
                    this.nodeExpanded = purchaseItem.IsExpanded;
                }

                // Purchase entries flagged IsAdded start light gray to highlight them. Selecting a
                // node in the unassigned purchase subtree later resets the file nodes there to
                // white.
                if (purchaseItem.IsAdded)
                {
                    treeViewItemBackground = Brushes.LightGray;
                }              
                else
                {
                    treeViewItemBackground = Brushes.White;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the Tree View Model class for usage tree.
        /// </summary>
        /// <param name="usageItem">Usage tree item</param>
        public TreeViewModel(UsageItemTreeViewModel usageItem, TreeViewModel parentItem, Dictionary<string, bool> persistExpand)
        {
            if (usageItem != null)
            {
                this.parentNode = parentItem;
                this.usageNode = usageItem;
                this.childNodes = new ObservableCollection<TreeViewModel>((from child in this.usageNode.SubNodes
                                                                           select new TreeViewModel(child, this, persistExpand)).ToList());
                if (persistExpand != null && persistExpand.ContainsKey(usageItem.TreeViewItemName))
                {
                    this.nodeExpanded = persistExpand[usageItem.TreeViewItemName];
                }
                else
                {
                    this.nodeExpanded = usageItem.IsExpanded;
                } 
            }
        }

        /// <summary>
        /// Initializes a new instance of the Tree View Model class for non assigned license purchase tree.
        /// </summary>
        public TreeViewModel(UNAssignLicenseItemTreeViewModel licenseItem, TreeViewModel parentItem)
        {
            // No expansion map is passed here, so these nodes always start collapsed. Their
            // children are wrapped with this same two-argument constructor.
            if (licenseItem != null)
            {
                this.parentNode = parentItem;
                this.nonAssignedNode = licenseItem;
                this.childNodes = new ObservableCollection<TreeViewModel>((from child in this.nonAssignedNode.SubNodes
                                                                           select new TreeViewModel(child, this)).ToList());
            }
        }
        #endregion
        /// <summary>
        /// Selected Node is a static property
        /// </summary>
        public static object SelectedItem
        {
            get
            {
                return selectedItem;
            }

            set
            {
                // If the selected item is same then don't update it again.
                if (selectedItem != value)
                {
                    // Stored before any event is raised, so handlers reading SelectedItem see the
                    // new value. Null is stored too, but raises nothing.
                    selectedItem = value;

                    // Events go out only when all three handlers are subscribed. If any one is
                    // missing, none fires, even for trees that have a handler. A non-null value
                    // must be a TreeViewModel, because it is cast below.
                    if (selectedItem != null && MachineTreeSelectionChangedHandler != null && PurchaseTreeSelectionChangedHandler != null
                        && UsageTreeSelectionChangedHandler != null)
                    {
                        // Raise an event for machine tree if selected item is not null.
                        if (((TreeViewModel)selectedItem).MachineNode != null)
                        {
                            // The check order matters: machine node first, then usage, then
                            // machine-assign, which also goes to the machine handler. Anything
                            // else, including non-assigned license nodes and empty instances, goes
                            // to the purchase handler. The sender is the selected node and the
                            // EventArgs are null.
                            MachineTreeSelectionChangedHandler(selectedItem, null);
                        }
                        else if (((TreeViewModel)selectedItem).UsageNode != null)
                        {
                            // Raise an event for usage tree if selected item is not null.
                            UsageTreeSelectionChangedHandler(selectedItem, null);
                        }
                        else if (((TreeViewModel)selectedItem).MachineAssignToNode != null)
                        {
                            // Raise an event for Machine Assign To Node if selected item is not null.
                            MachineTreeSelectionChangedHandler(selectedItem, null);
                        }
                        else
                        {
                            // Raise an event for purchase tree if selected item is not null.
                            PurchaseTreeSelectionChangedHandler(selectedItem, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the Tree View background color.
        /// </summary>
        public SolidColorBrush TreeViewItemBackground
        {
            get
            {
                return treeViewItemBackground;
            }

            set
            {
                // Raises PropertyChanged even when the brush is unchanged, so ChangeBackground
                // checks the value first.
                treeViewItemBackground = value;
                this.OnPropertyChanged("TreeViewItemBackground");
            }
        }

        /// <summary>
        /// Gets a node of parent.
        /// </summary>
        public TreeViewModel ParentNode
        {
            get
            {
                return this.parentNode;
            }
        }

        /// <summary>
        /// Gets a node of machine of parent.
        /// </summary>
        public MachineItemTreeViewModel MachineNode
        {
            get
            {
                return this.machineNode;
            }
        }

        /// <summary>
        /// Gets a node of Purchase of parent.
        /// </summary>
        public PurchaseItemTreeViewModel PurchaseNode
        {
            get
            {
                return this.purchaseNode;
            }
        }
        /// <summary>
        /// Gets a node of Usage of parent.
        /// </summary>
        public UsageItemTreeViewModel UsageNode
        {
            get
            {
                return this.usageNode;
            }
        }

        /// <summary>
        /// Gets a node of non assigned license purchase of parent
        /// </summary>
        public UNAssignLicenseItemTreeViewModel NonAssignedNode
        {
            get
            {
                return this.nonAssignedNode;
            }
        }

        /// <summary>
        /// Gets a node of Machine AssignTo
        /// </summary>
        public MachineAssignToNodeTreeViewModel MachineAssignToNode
        {
            get
            {
                return this.machineAssignToNode;
            }
        }

        /// <summary>
        /// Gets the child nodes.
        /// </summary>
        public ObservableCollection<TreeViewModel> ChildNodes
        {
            get { return this.childNodes; }
        }

        /// <summary>
        /// Gets or sets the Name of the tree root.
        /// </summary>
        public string MachineTreeRootName
        {
            get
            {
                // These kind-specific accessors dereference their node without a check. They work
                // only on an instance built for that kind; on any other they throw
                // NullReferenceException.
                return this.machineNode.TreeViewItemName;
            }

            set
            {
                this.machineNode.TreeViewItemName = value;
            }
        }

        /// <summary>
        /// Gets or sets the Color of the tree root.
        /// </summary>
        public Brush MachineTreeRootColor
        {
            get
            {
                return this.machineNode.TreeViewItemColor;
            }

            set
            {
                this.machineNode.TreeViewItemColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the image path of tree root.
        /// </summary>
        public string MachineImagePath
        {
            get
            {
                return this.machineNode.ImagePath;
            }

            set
            {
                this.machineNode.ImagePath = value;
            }
        }

        /// <summary>
        /// Gets or sets the status of the server.
        /// </summary>
        public string ServerMachineImagePath
        {
            get
            {
                return this.machineNode.ServerImagePath;
            }

            set
            {
                this.machineNode.ServerImagePath = value;
            }
        }

        /// <summary>
        /// Gets or sets the Name of the tree root.
        /// </summary>
        public string MachineAssignToNodeTreeRootName
        {
            get
            {
                return this.machineAssignToNode.TreeViewItemName;
            }

            set
            {
                this.machineAssignToNode.TreeViewItemName = value;
            }
        }

        /// <summary>
        /// Gets or sets the Color of the tree root.
        /// </summary>
        public Brush MachineAssignToNodeTreeRootColor
        {
            get
            {
                return this.machineAssignToNode.TreeViewItemColor;
            }

            set
            {
                this.machineAssignToNode.TreeViewItemColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the image path of tree root.
        /// </summary>
        public string MachineAssignToNodeImagePath
        {
            get
            {
                return this.machineAssignToNode.ImagePath;
            }

            set
            {
                this.machineAssignToNode.ImagePath = value;
            }
        }

        /// <summary>
        /// Gets or sets the status of the server.
        /// </summary>
        public string ServerMachineAssignToNodeImagePath
        {
            get
            {
                return this.machineAssignToNode.ServerImagePath;
            }

            set
            {
                this.machineAssignToNode.ServerImagePath = value;
            }
        }

        /// <summary>
        /// Gets or sets the Name of the tree root.
        /// </summary>
        public string UsageTreeRootName
        {
            get
            {
                return this.usageNode.TreeViewItemName;
            }

            set
            {
                this.usageNode.TreeViewItemName = value;
            }
        }

        /// <summary>
        /// Gets or sets the Color of the tree root.
        /// </summary>
        public Brush UsageTreeRootColor
        {
            get
            {
                return this.usageNode.TreeViewItemColor;
            }

            set
            {
                this.usageNode.TreeViewItemColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the image path of tree root.
        /// </summary>
        public string UsageTreeNodeImagePath
        {
            get
            {
                return this.usageNode.ImagePath;
            }

            set
            {
                this.usageNode.ImagePath = value;
            }
        }

        /// <summary>
        /// Gets or sets the status of the server.
        /// </summary>
        public string UsageTreeNodeServerImagePath
        {
            get
            {
                return this.usageNode.ServerImagePath;
            }

            set
            {
                this.usageNode.ServerImagePath = value;
            }
        }

        /// <summary>
        /// Gets or sets the Name of the tree root.
        /// </summary>
        public string PurchaseTreeRootName
        {
            get
            {
                return this.purchaseNode.TreeViewItemName;
            }

            set
            {
                this.purchaseNode.TreeViewItemName = value;
            }
        }

        /// <summary>
        /// Gets or sets the Color of the tree root.
        /// </summary>
        public Brush PurchaseTreeRootColor
        {
            get
            {
                return this.purchaseNode.TreeViewItemColor;
            }

            set
            {
                this.purchaseNode.TreeViewItemColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the image file path.
        /// </summary>
        public string PurchaseImagePath
        {
            get
            {
                return this.purchaseNode.ImagePath;
            }

            set
            {
                this.purchaseNode.ImagePath = value;
            }
        }

        /// <summary>
        /// Gets or sets the xml file path.
        /// </summary>
        public string PurchaseFilePath
        {
            get
            {
                // The file path is backed by the item's ItemDescription, as NonLicenseFilePath is.
                return this.purchaseNode.ItemDescription;
            }

            set
            {
                this.purchaseNode.ItemDescription = value;
            }
        }

        /// <summary>
        /// Gets or sets the Name of the non assigned purchase tree root.
        /// </summary>
        public string NonAssignedRootName
        {
            get
            {
                return this.nonAssignedNode.TreeViewItemName;
            }

            set
            {
                this.nonAssignedNode.TreeViewItemName = value;
            }
        }

        /// <summary>
        /// Gets or sets the Color of the non assigned tree root.
        /// </summary>
        public Brush NonAssignedTreeRootColor
        {
            get
            {
                return this.nonAssignedNode.TreeViewItemColor;
            }

            set
            {
                this.nonAssignedNode.TreeViewItemColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the image file path of the license file.
        /// </summary>
        public string NonLicenseImagePath
        {
            get
            {
                return this.nonAssignedNode.ImagePath;
            }

            set
            {
                this.nonAssignedNode.ImagePath = value;
            }
        }

        /// <summary>
        /// Gets or sets the xml file path of the license file.
        /// </summary>
        public string NonLicenseFilePath
        {
            get
            {
                return this.nonAssignedNode.ItemDescription;
            }

            set
            {
                this.nonAssignedNode.ItemDescription = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this node is expanded in the tree UI.
        /// </summary>
        public bool NodeExpanded
        {
            get
            {
                return this.nodeExpanded;
            }

            set
            {
                if (value != this.nodeExpanded)
                {
                    this.nodeExpanded = value;
                    this.OnPropertyChanged("NodeExpanded");
                }

                // Go upto root node if this node is expanded.
                if (this.nodeExpanded && this.parentNode != null)
                {
                    // Expanding walks up so every ancestor opens and the node becomes visible.
                    // This runs even when the value was already true. For example, expanding a
                    // third-level node sets NodeExpanded on its parent and then on the root.
                    // Collapsing changes neither parents nor children.
                    this.parentNode.NodeExpanded = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this node is selected in the tree UI.
        /// </summary>
        public bool NodeSelected
        {
            get
            {
                return this.nodeSelected;
            }

            set
            {
                if (value != this.nodeSelected)
                {
                    this.nodeSelected = value;
                    this.OnPropertyChanged("NodeSelected");
                    // Only a change to true acts. Deselecting leaves the static SelectedItem
                    // pointing at this node.
                    if (this.nodeSelected)
                    {
                        // Call only if this node is selected.
                        TreeViewModel.SelectedItem = this;
                        // The selection event goes out first, then the highlight is cleared. For
                        // non-purchase nodes the lookup sets nothing, so
                        // unassignedPurchaseRoot keeps its earlier value.
                        this.FindRootUnassignedPurchaseNode(this);
                        if (this.unassignedPurchaseRoot != null)
                        {
                            this.ChangeBackground(this.unassignedPurchaseRoot);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method call on property changed event.
        /// </summary>
        /// <param name="propertyName"> property name to change</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Changing the backgorund color of unassigned purchased node.
        /// </summary>
        /// <param name="node">TreeViewItem</param>
        private void ChangeBackground(TreeViewModel node)
        {
            // Every descendant visited must be a purchase node, because purchaseNode is read
            // without a null check. Recursion passes through grouping levels and stops at
            // PurchaseFile or UnAssignedPurchasedFile nodes; their own children are not visited.
            foreach (TreeViewModel child in node.childNodes)
            {
                if (child.purchaseNode.LevelType != TreeViewItemNodeType.PurchaseFile
                    && child.purchaseNode.LevelType != TreeViewItemNodeType.UnAssignedPurchasedFile)
                {
                    ChangeBackground(child);
                }
                else
                {
                    // Brushes are compared by reference. The check skips the setter, and its
                    // PropertyChanged, for nodes already holding Brushes.White.
                    if (child.TreeViewItemBackground != Brushes.White)
                    {
                        child.TreeViewItemBackground = Brushes.White;
                    }
                }
            }
        }

        /// <summary>
        /// Find the root node of the unassignedpurchase.
        /// </summary>
        /// <param name="treeviewModel">TreeViewModel</param>
        private void FindRootUnassignedPurchaseNode(TreeViewModel treeviewModel, bool isfromAssigned = false)
        {
            // Only purchase nodes take part. For null or other kinds the method returns without
            // setting anything.
            if (treeviewModel != null && treeviewModel.purchaseNode != null)
            {
                // The root test runs before the level test. Reaching the root from below therefore
                // picks its first child, whichever branch the walk came up from, even if the
                // root's own level is an unassigned path. That child exists because the walk
                // arrived from one of the root's children.
                if (treeviewModel.parentNode == null && isfromAssigned)
                {
                    this.unassignedPurchaseRoot = treeviewModel.childNodes[0];
                }
                else
                {
                    // A node at either unassigned path level ends the walk and becomes the target;
                    // any other level keeps climbing with isfromAssigned set. For example,
                    // selecting a file directly under an UnAssignedFilesPath node stops at that
                    // node in one step. A root selected directly whose level is neither climbs to
                    // a null parent and sets nothing.
                    if (treeviewModel.purchaseNode.LevelType != TreeViewItemNodeType.UnAssignedFilesPath
                            && treeviewModel.purchaseNode.LevelType != TreeViewItemNodeType.UnAssignedPurchasedFilePath)
                    {
                        FindRootUnassignedPurchaseNode(treeviewModel.parentNode, true);
                    }
                    else
                    {
                        this.unassignedPurchaseRoot = treeviewModel;
                    }
                }
            }
        }

        /// <summary>
        /// Static, so one selection is shared by every tree and every TreeViewModel instance.
        /// </summary>
        private static object selectedItem = null;
    }  
}
