namespace LicenseManagerViewModel
{
    #region Usings
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Media;
    using ElleLix.Diagnostics;
    using LicenseManagerEntity;
    using LicenseManagerModel;
    #endregion

    /// <summary>
    /// This class is responsible for updating the usage tree nodes
    /// </summary>
    public class UsageItemTreeViewModel : INotifyPropertyChanged
    {
        #region Constants
        /// <summary>
        /// Name of the component.
        /// </summary>
        private const string ComponentIdentityName = "LicenseManagerViewModel";
        #endregion

        #region Member Variables
        private IEnumerable<Machine> machineItems;
        /// <summary>
        /// holds the number of subnodes
        /// </summary>
        private ObservableCollection<UsageItemTreeViewModel> subNodes = new ObservableCollection<UsageItemTreeViewModel>();
        private TreeViewItemNodeType levelType = TreeViewItemNodeType.AllItems;
        private MachineOrLicenseType nodeType = MachineOrLicenseType.Local;
        private bool remoteMachine;
        private string imagePath;
        private string serverImagePath;
        /// <summary>
        /// Set through the constructor or ParentItem. LoadChildItem sets it on every child, so
        /// IsExpanded on a child opens its ancestors; top-level nodes have none.
        /// </summary>
        private UsageItemTreeViewModel parentItem;
        private IEnumerable<Machine> machineItemsView;
        private bool isExpanded;
        private bool isSelected;
        private Brush treeViewItemColor;
        private IList<TreeViewItem> treeViewItems = new List<TreeViewItem>();
        private string treeViewItemName = string.Empty;
        #endregion

        /// <summary>
        /// Notify the change of property.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public UsageItemTreeViewModel()
        {
            // Only NullReferenceException and ArgumentNullException are logged and swallowed; any
            // other exception leaves the constructor. After a swallowed one, SubNodes stays empty
            // if the failure came before PopulateCollection returned.
            try
            {
                // The model is disposed when the block ends, whether or not an exception occurs.
                using (UsageTreeModel usageModel = new UsageTreeModel())
                {
                    // Must be fetched before PopulateCollection, which reads this field. A null
                    // result makes its foreach throw NullReferenceException, which is caught below
                    // and leaves SubNodes empty.
                    this.treeViewItems = usageModel.FetchUsageTreeViewData();
                    this.subNodes = this.PopulateCollection();
                    if (ManageDataModel.MachinesCollection != null)
                    {
                        // ToList and the ObservableCollection constructor both copy the items, so
                        // later changes to MachinesCollection do not show here. When
                        // MachinesCollection is null, both properties stay null.
                        this.MachineItems = ManageDataModel.MachinesCollection.ToList();
                        this.MachineItemsView = new ObservableCollection<Machine>(ManageDataModel.MachinesCollection);
                    }

                    // Runs only after a successful load, so the catch blocks log before this
                    // constructor has set the identity name.
                    LicenseManagerLogger2.LogSetIdentityName(ComponentIdentityName);
                }
            }
            catch (NullReferenceException ex)
            {
                LicenseManagerLogger2.LogError(ex.Message + ex.StackTrace);
            }
            catch (ArgumentNullException ex)
            { 
                LicenseManagerLogger2.LogError(ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public UsageItemTreeViewModel(string itemName, string imageSource, string serverImageSource, MachineOrLicenseType itemType, TreeViewItemNodeType level, bool offlineMachine, Brush itemColor)
            : this(itemName, null, imageSource, serverImageSource, itemType, level, offlineMachine, itemColor)
        {
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="itemName"> Instance Name</param>
        /// <param name="parentItem">Parent item</param>
        /// <param name="imageSource">source of image</param>
        /// <param name="itemType"> type of item</param>
        /// <param name="level">level of the item</param>
        /// <param name="offlineMachine">is offline machine</param>
        /// <param name="itemColor">Item Color</param>
        public UsageItemTreeViewModel(string itemName, UsageItemTreeViewModel parentItem, string imageSource, string serverImageSource, MachineOrLicenseType itemType, TreeViewItemNodeType level, bool offlineMachine, Brush itemColor)
        {
            // Leaves SubNodes empty; LoadChildItem adds children afterwards. parentItem is null
            // for nodes made through the shorter constructor.
            this.treeViewItemName = itemName;
            this.parentItem = parentItem;
            this.ImagePath = imageSource;
            this.ServerImagePath = serverImageSource;
            this.levelType = level;
            this.nodeType = itemType;
            this.remoteMachine = offlineMachine;
            this.treeViewItemColor = itemColor;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the MachineItems
        /// </summary>
        public IEnumerable<Machine> MachineItems 
        {
            get { return this.machineItems; }
            set { this.machineItems = value; }
        }

        /// <summary>
        /// Gets or sets the color of the item
        /// </summary>
        public Brush TreeViewItemColor
        {
            get { return this.treeViewItemColor; }
            set { this.treeViewItemColor = value; }
        }

        /// <summary>
        /// Gets or sets the level of the item
        /// </summary>
        public TreeViewItemNodeType LevelType
        {
            get
            {
                return this.levelType;
            }

            set
            {
                this.levelType = value;
            }
        }

        /// <summary>
        /// Gets or sets the Type of the nodes.
        /// </summary>
        public MachineOrLicenseType NodeType
        {
            get
            {
                return this.nodeType;
            }

            set
            {
                this.nodeType = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the node is for a remote machine
        /// </summary>
        public bool RemoteMachine
        {
            get
            {
                return this.remoteMachine;
            }

            set
            {
                this.remoteMachine = value;
            }
        }

        /// <summary>
        /// Gets or sets the image paths.
        /// </summary>
        public string ImagePath
        {
            get
            {
                return this.imagePath;
            }

            set
            {
                this.imagePath = value;
            }
        }

        /// <summary>
        /// Gets or sets the server image path
        /// </summary>
        public string ServerImagePath
        {
            get
            {
                return this.serverImagePath;
            }

            set
            {
                this.serverImagePath = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the tree item
        /// </summary>
        public string TreeViewItemName
        {
            get
            {
                return this.treeViewItemName;
            }

            set
            {
                this.treeViewItemName = value;
            }
        }

        /// <summary>
        /// Gets or sets the parent of item
        /// </summary>
        public UsageItemTreeViewModel ParentItem
        {
            get
            {
                return this.parentItem;
            }

            set
            {
                this.parentItem = value;
            }
        }

        /// <summary>
        /// Gets or sets the MachineItems
        /// </summary>
        public IEnumerable<Machine> MachineItemsView
        {
            get { return this.machineItemsView; }
            set { this.machineItemsView = value; }
        }

        /// <summary>
        /// Gets the collection of subnodes
        /// </summary>
        public ObservableCollection<UsageItemTreeViewModel> SubNodes
        {
            get { return this.subNodes; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this node is expanded in the tree UI.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }

            set
            {
                if (value != this.isExpanded)
                {
                    this.isExpanded = value;
                    this.OnPropertyChanged("IsExpanded");
                }

                // Opening a node opens every ancestor reachable through ParentItem, even when the
                // value was already true.
                if (this.isExpanded && this.parentItem != null)
                {
                    this.parentItem.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this node is selected in the tree UI.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                if (value != this.isSelected)
                {
                    this.isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }
        #endregion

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
        /// To populate a collection collection with items.
        /// </summary>
        /// <returns>ObservableCollection</returns>
        private ObservableCollection<UsageItemTreeViewModel> PopulateCollection()
        {
            ObservableCollection<UsageItemTreeViewModel> collection = new ObservableCollection<UsageItemTreeViewModel>();

            UsageItemTreeViewModel item;

            foreach (TreeViewItem modelItem in this.treeViewItems)
            {
                // Any non-empty ItemColor turns the node red; the value itself is not used. Empty
                // or null gives black.
                if (string.IsNullOrEmpty(modelItem.ItemColor))
                {
                    item = new UsageItemTreeViewModel(modelItem.ItemValue, modelItem.ImagePath, modelItem.ServerStatus, modelItem.ItemType, modelItem.ItemLevelType, modelItem.RemoteMachine, Brushes.Black);
                }
                else
                {
                    item = new UsageItemTreeViewModel(modelItem.ItemValue, modelItem.ImagePath, modelItem.ServerStatus, modelItem.ItemType, modelItem.ItemLevelType, modelItem.RemoteMachine, Brushes.Red);
                }

                // Children are attached before the item is added, so the collection only ever
                // holds complete subtrees.
                item = this.LoadChildItem(item, modelItem.SubNodes, modelItem.SubNodes.Count);
                collection.Add(item);
            }

            return collection;
        }

        /// <summary>
        /// To load the Children of a item
        /// </summary>
        /// <param name="treeViewModelItem">Usage tree item model</param>
        /// <param name="treeViewItemList">List of Tree view items</param>
        /// <param name="subCount">Node count</param>
        /// <returns>Usage item tree model</returns>
        private UsageItemTreeViewModel LoadChildItem(UsageItemTreeViewModel treeViewModelItem, IList<TreeViewItem> treeViewItemList, int subCount)
        {
            // subCount counts down while childCount keeps the start, so childCount - subCount
            // walks indexes 0 to n-1 in order. For 3 children that gives 0, 1, 2. subCount must
            // not exceed the list length.
            int childCount = subCount;
            TreeViewItem item = null;
            // A zero or negative count returns the item unchanged.
            if (subCount > 0)
            {
                item = treeViewItemList[childCount - subCount];
                while (subCount > 0)
                {
                    item = treeViewItemList[childCount - subCount];
                    UsageItemTreeViewModel subitem;

                    if (string.IsNullOrEmpty(item.ItemColor))
                    {
                        subitem = new UsageItemTreeViewModel(item.ItemValue, item.ImagePath, item.ServerStatus, item.ItemType, item.ItemLevelType, item.RemoteMachine, Brushes.Black);
                    }
                    else
                    {
                        subitem = new UsageItemTreeViewModel(item.ItemValue, item.ImagePath, item.ServerStatus, item.ItemType, item.ItemLevelType, item.RemoteMachine, Brushes.Red);
                    }

                    // Added before its own children load. Since it is the same object, its
                    // children still end up under it.
                    subitem.ParentItem = treeViewModelItem;
                    treeViewModelItem.SubNodes.Add(subitem);
                    subCount = subCount - 1;
                    if (item.SubNodes.Count > 0)
                    {
                        // LoadChildItem returns the node it was given, so this reassignment keeps
                        // the same reference. Recursion depth equals tree depth.
                        subitem = this.LoadChildItem(subitem, item.SubNodes, item.SubNodes.Count);
                    }
                }
            }

            return treeViewModelItem;
        }
    }
}
