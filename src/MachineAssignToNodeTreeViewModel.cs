using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using LicenseManagerEntity;
using LicenseManagerModel;
using ElleLix.Diagnostics;
using System.Windows.Media;

namespace LicenseManagerViewModel
{
    /// <summary>
    /// This class implements the View Model for Machine Assign to Node Tree view control.
    /// </summary>
    public class MachineAssignToNodeTreeViewModel : INotifyPropertyChanged
    {
        #region Public and Protected Member Variables
        /// <summary>
        /// Machine items list
        /// </summary>
        private IEnumerable<Machine> machineItems;

        /// <summary>
        /// Level type
        /// </summary>
        private TreeViewItemNodeType levelType;

        /// <summary>
        /// Remote machine check
        /// </summary>
        private bool remoteMachine;

        /// <summary>
        /// Node level type
        /// </summary>
        private MachineOrLicenseType nodeType;

        /// <summary>
        /// Image path
        /// </summary>
        private string imagePath;

        /// <summary>
        /// server Image path
        /// </summary>
        private string serverImagePath;

        /// <summary>
        /// Item description
        /// </summary>
        private string itemDescription;

        /// <summary>
        /// Parent item
        /// </summary>
        private MachineAssignToNodeTreeViewModel parentItem;

        /// <summary>
        /// Machine view based on group checkbox
        /// </summary>
        private IEnumerable<Machine> machineItemsView;

        /// <summary>
        /// Node expanded check flag
        /// </summary>
        private bool isExpanded;

        /// <summary>
        /// Node selected check flag
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// Item color
        /// </summary>
        private Brush treeViewItemColor;
        #endregion

        /// <summary>
        /// Sub nodes collection
        /// </summary>
        private ObservableCollection<MachineAssignToNodeTreeViewModel> subNodes = new ObservableCollection<MachineAssignToNodeTreeViewModel>();

        /// <summary>
        /// Tree view items collection
        /// </summary>
        private IList<TreeViewItem> treeViewItems = new List<TreeViewItem>();

        /// <summary>
        /// Tree view item name
        /// </summary>
        private string treeViewItemName = string.Empty;

        /// <summary>
        /// License count holder.
        /// </summary>
        private static int licenseCount = 0;

        /// <summary>
        /// PropertyChanged event handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of the MachineAssignToNodeTreeViewModel class.
        /// </summary>
        /// <param name="selectedNode">Selected Node</param>        
        public MachineAssignToNodeTreeViewModel(LicenseNode selectedNode)
        {
            // The model is disposed when this block ends, including when an exception the catches
            // below do not handle leaves the constructor.
            using (MachineTreeModel machineModel = new MachineTreeModel())
            {
                try
                {
                    #region Build TreeViewItems

                    // The tree depends on the selected node. This must run before
                    // PopulateCollection, which reads the treeViewItems field. A null result makes
                    // that foreach throw NullReferenceException, which is caught below, and
                    // SubNodes stays the empty collection from its field initializer.
                    treeViewItems =
                        machineModel.FetchAssignToNodeMachineTreeViewData(selectedNode);

                    // SubNodes is replaced only if every item builds. A throw partway through
                    // skips this assignment and drops the partial collection.
                    subNodes = PopulateCollection();

                    #endregion

                    #region Populate Machine items
                    // Reached only when the tree built without an exception. Otherwise both
                    // machine lists stay null.
                    if (ManageDataModel.MachinesCollection != null)
                    {
                        // ToList takes a snapshot, so later changes to
                        // ManageDataModel.MachinesCollection are not seen here.
                        machineItems = ManageDataModel.MachinesCollection.ToList<Machine>();
                        // A second, separate copy. Changing this view does not affect MachineItems
                        // or the shared source.
                        machineItemsView = new ObservableCollection<Machine>(ManageDataModel.MachinesCollection);
                    }
                    #endregion
                }
                catch (NullReferenceException nullReferenceException)
                {
                    // The error is logged and swallowed. The caller still gets an object, possibly
                    // with an empty tree and null machine lists.
                    LicenseManagerLogger2.LogError(nullReferenceException.Message + nullReferenceException.StackTrace);
                }
                catch (ArgumentNullException argNullException)
                {
                    LicenseManagerLogger2.LogError(argNullException.Message + argNullException.StackTrace);
                }
            }
        }
        
        
        /// <summary>
        /// Initializes a new instance of the MachineAssignToNodeTreeViewModel.
        /// </summary>
        /// <param name="itemName">String object of Tree view Item name</param>
        /// <param name="imageSource">String object of Tree view Item Image path</param>
        /// <param name="serverImageSource">String object of Server Image path</param>        
        /// <param name="itemType">enum object of MachineOrLicenseType</param>
        /// <param name="level">enum object of TreeViewItemNodeType</param>
        /// <param name="offlineMachine">Offline machine check</param>
        /// <param name="itemColor">Item color</param>
        public MachineAssignToNodeTreeViewModel(string itemName, string imageSource,
            string serverImageSource, MachineOrLicenseType itemType,
            TreeViewItemNodeType level, bool offlineMachine, Brush itemColor)
            : this(itemName, null, imageSource,
        serverImageSource, itemType, level, offlineMachine, itemColor)
        {
        }

        /// <summary>
        /// Initializes a new instance of the MachineAssignToNodeTreeViewModel.
        /// </summary>
        /// <param name="itemName">String object of Tree view Item name</param>
        /// <param name="parentItem">Parent Tree view Item</param>
        /// <param name="imageSource">String object of Tree view Item Image path</param>
        /// <param name="serverImageSource">String object of Server Image path</param>        
        /// <param name="itemType">enum object of MachineOrLicenseType</param>
        /// <param name="level">enum object of TreeViewItemNodeType</param>
        /// <param name="offlineMachine">Offline machine check</param>
        /// <param name="itemColor">Item color</param>
        public MachineAssignToNodeTreeViewModel(
            string itemName,
            MachineAssignToNodeTreeViewModel parentItem,
            string imageSource,
            string serverImageSource,
            MachineOrLicenseType itemType,
            TreeViewItemNodeType level, bool offlineMachine, Brush itemColor)
        {
            // Used for every child node. No data is fetched, so MachineItems and MachineItemsView
            // stay null and SubNodes starts empty.
            this.treeViewItemName = itemName;
            this.parentItem = parentItem;
            // These properties have plain setters, so assigning through them acts as a field write
            // with no notification.
            ImagePath = imageSource;
            // For nodes built by PopulateCollection and LoadChildItem, this holds the fetched
            // item's ServerStatus.
            ServerImagePath = serverImageSource;
            this.levelType = level;
            this.nodeType = itemType;
            // The offlineMachine argument is stored as RemoteMachine. Callers here pass the item's
            // RemoteMachine straight through.
            this.remoteMachine = offlineMachine;
            this.treeViewItemColor = itemColor;
        }

        /// <summary>
        /// Gets or sets License count for root item.
        /// </summary>
        public static int LicenseCount
        {
            // Static, so one value is shared by every instance of this class and lasts between
            // trees.
            get { return MachineAssignToNodeTreeViewModel.licenseCount; }
            set { MachineAssignToNodeTreeViewModel.licenseCount = value; }
        }
        #region Properties

        /// <summary>
        /// Gets or sets Machine Items
        /// </summary>
        public IEnumerable<Machine> MachineItems
        {
            get { return this.machineItems; }
            set { this.machineItems = value; }
        }

        /// <summary>
        /// Gets or sets level type
        /// </summary>
        public TreeViewItemNodeType LevelType
        {
            get { return this.levelType; }
            set { this.levelType = value; }
        }
        /// <summary>
        /// Gets or sets node type
        /// </summary>
        public MachineOrLicenseType NodeType
        {
            get { return this.nodeType; }
            set { this.nodeType = value; }
        }

        /// <summary>
        /// Gets or sets Image path
        /// </summary>
        public string ImagePath
        {
            get { return this.imagePath; }
            set { this.imagePath = value; }
        }

        /// <summary>
        /// Gets or sets item description
        /// </summary>
        public string ItemDescription
        {
            // No constructor sets this, so it stays null unless assigned after construction.
            get { return this.itemDescription; }
            set { this.itemDescription = value; }
        }

        /// <summary>
        /// Gets or sets Item tree view item name
        /// </summary>
        public string TreeViewItemName
        {
            get { return treeViewItemName; }
            set { treeViewItemName = value; }
        }

        /// <summary>
        /// Gets or sets Server Image Path
        /// </summary>
        public string ServerImagePath
        {
            get { return this.serverImagePath; }
            set { this.serverImagePath = value; }
        }

        /// <summary>
        /// Gets or sets Remote Machine check flag
        /// </summary>
        public bool RemoteMachine
        {
            get { return this.remoteMachine; }
            set { this.remoteMachine = value; }
        }
        /// <summary>
        /// Gets or sets Parent Item
        /// </summary>
        public MachineAssignToNodeTreeViewModel ParentItem
        {
            get { return this.parentItem; }
            set { this.parentItem = value; }
        }
        /// <summary>
        /// Gets or sets Machine items View
        /// </summary>
        public IEnumerable<Machine> MachineItemsView
        {
            get { return this.machineItemsView; }
            set { this.machineItemsView = value; }
        }

        /// <summary>
        /// Gets SubNodes
        /// </summary>
        public ObservableCollection<MachineAssignToNodeTreeViewModel> SubNodes
        {
            get
            {
                return this.subNodes;
            }
        }

        /// <summary>
        /// Gets or sets if node expanded
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }
            set
            {
                // Raised only on a real change.
                if (value != this.isExpanded)
                {
                    this.isExpanded = value;
                    this.OnPropertyChanged("IsExpanded");
                }

                // This is outside the change check, so setting true again still walks up to the
                // root. Setting false never collapses a parent. Only ParentItem links are
                // followed; LoadChildItem sets them on every child, and top-level nodes have none.
                if (this.isExpanded && this.parentItem != null)
                {
                    this.parentItem.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets if node selected
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                // Selection does not reach the parent.
                if (value != this.isSelected)
                {
                    this.isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Gets or sets Item color
        /// </summary>
        public Brush TreeViewItemColor
        {
            get { return this.treeViewItemColor; }
            set { this.treeViewItemColor = value; }
        }
        #endregion

        #region OnPropertyChanged Method
        /// <summary>
        /// On property changed
        /// </summary>
        /// <param name="propertyName">Proeprty Name</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Private Method

        #region PopulateCollection
        /// <summary>
        /// Populate Collection for Machine Item Tree View
        /// </summary>
        /// <returns>ObservableCollection object of MachineAssignToNodeTreeViewModel</returns>
        private ObservableCollection<MachineAssignToNodeTreeViewModel> PopulateCollection()
        {
            // Makes one view model per top-level machine item, in fetched order. Each gets its
            // children before it is added.
            ObservableCollection<MachineAssignToNodeTreeViewModel> collection = new
                ObservableCollection<MachineAssignToNodeTreeViewModel>();
            MachineAssignToNodeTreeViewModel machineitem = null;
            foreach (TreeViewItem viewItem in treeViewItems)
            {
                // Any non-empty ItemColor gives red, whatever it says: "Green" maps to Brushes.Red
                // too. Null or "" gives black.
                if (string.IsNullOrEmpty(viewItem.ItemColor))
                {
                    machineitem = new MachineAssignToNodeTreeViewModel(
                    viewItem.ItemValue,
                    viewItem.ImagePath,
                    viewItem.ServerStatus,                    
                    viewItem.ItemType,
                    viewItem.ItemLevelType,
                    viewItem.RemoteMachine,
                    Brushes.Black);
                }
                else
                {
                    machineitem = new MachineAssignToNodeTreeViewModel(
                    viewItem.ItemValue,
                    viewItem.ImagePath,
                        viewItem.ServerStatus,
                    viewItem.ItemType,
                    viewItem.ItemLevelType,
                    viewItem.RemoteMachine,
                    Brushes.Red);
                }
                // LoadChildItem fills SubNodes on this same instance and returns it, so the
                // reference does not change.
                machineitem = LoadChildItem(machineitem, viewItem.SubNodes, viewItem.SubNodes.Count);

                collection.Add(machineitem);
            }
            return collection;
        }
        #endregion

        #region LoadChildItem
        /// <summary>
        /// Load Child item of current item
        /// </summary>
        /// <param name="treeViewModelItem">Current Item</param>
        /// <param name="treeViewItemList">Current Items Sub Node</param>
        /// <param name="subCount">Count of nodes in current item</param>
        /// <returns>MachineAssignToNodeTreeViewModel</returns>
        private MachineAssignToNodeTreeViewModel LoadChildItem(MachineAssignToNodeTreeViewModel treeViewModelItem, IList<TreeViewItem> treeViewItemList, int subCount)
        {
            // Index = count - subCount walks the list in order. With 4 children, subCount runs 4
            // to 1 and the index runs 0 to 3. subCount must not exceed the list's length, or the
            // indexer throws ArgumentOutOfRangeException, which the constructor does not catch.
            int count = subCount;
            if (subCount > 0)
            {
                TreeViewItem viewItem = treeViewItemList[count - subCount];
                while (subCount > 0)
                {
                    viewItem = treeViewItemList[count - subCount];
                    MachineAssignToNodeTreeViewModel machineitem = null;
                    // Same color rule as PopulateCollection: only a null or empty ItemColor gives
                    // black.
                    if (string.IsNullOrEmpty(viewItem.ItemColor))
                    {
                        machineitem = new MachineAssignToNodeTreeViewModel(
                        viewItem.ItemValue,
                        viewItem.ImagePath,
                        viewItem.ServerStatus,
                        viewItem.ItemType,
                        viewItem.ItemLevelType,
                        viewItem.RemoteMachine,
                        Brushes.Black);
                    }
                    else
                    {
                        machineitem = new MachineAssignToNodeTreeViewModel(
                        viewItem.ItemValue,
                        viewItem.ImagePath,
                            viewItem.ServerStatus,
                        viewItem.ItemType,
                        viewItem.ItemLevelType,
                        viewItem.RemoteMachine,
                        Brushes.Red);
                    }
                    // The child is attached before its own children load. The recursive call fills
                    // this attached instance in place, so its return value is not needed.
                    machineitem.ParentItem = treeViewModelItem;
                    treeViewModelItem.SubNodes.Add(machineitem);
                    --subCount;

                    // A null SubNodes throws NullReferenceException here. The constructor catches
                    // it and the whole tree is dropped.
                    if (viewItem.SubNodes.Count > 0)
                    {
                        machineitem = LoadChildItem(machineitem,
                            viewItem.SubNodes,
                            viewItem.SubNodes.Count);
                    }
                }
            }
            // Always the instance passed in, unchanged when there are no children.
            return treeViewModelItem;
        }
        #endregion
        #endregion
    }
}
