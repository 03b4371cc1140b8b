using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ElleLix.Diagnostics;
using LicenseManagerEntity;
using LicenseManagerModel;
using System.Windows.Media;

namespace LicenseManagerViewModel
{
    /// <summary>
    /// This class implements the View Model for Machine Tree view control.
    /// </summary>
    public class MachineItemTreeViewModel : INotifyPropertyChanged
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
        /// Node level type
        /// </summary>
        private MachineOrLicenseType nodeType;

        /// <summary>
        /// Remote machine
        /// </summary>
        private bool remoteMachine;

        /// <summary>
        /// Image path
        /// </summary>
        private string imagePath;

        /// <summary>
        /// server Image path
        /// </summary>
        private string serverImagePath;

        /// <summary>
        /// Parent item
        /// </summary>
        private MachineItemTreeViewModel parentItem;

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
        /// Tree item colors
        /// </summary>
        private Brush treeViewItemColor;
        #endregion

        /// <summary>
        /// Sub nodes collection
        /// </summary>
        private ObservableCollection<MachineItemTreeViewModel> subNodes = new ObservableCollection<MachineItemTreeViewModel>();

        /// <summary>
        /// Tree view items collection
        /// </summary>
        private IList<TreeViewItem> treeViewItems = new List<TreeViewItem>();

        /// <summary>
        /// Tree view item name
        /// </summary>
        private string treeViewItemName = string.Empty;

        #region Constructors, Destructor
        /// <summary>
        /// PropertyChanged event handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of the MachineItemTreeViewModel class.
        /// </summary>
        public MachineItemTreeViewModel()
        {
            // The model is disposed when this block ends, including when an exception the catches
            // below do not handle leaves the constructor.
            using (MachineTreeModel machineModel = new MachineTreeModel())
            {
                try
                {
                    #region Build TreeViewItems

                    // Takes no arguments, so every instance fetches the full machine tree. This
                    // must run before PopulateCollection, which reads the treeViewItems field. A
                    // null result throws NullReferenceException in that foreach, which is caught
                    // below and leaves SubNodes empty.
                    treeViewItems = machineModel.FetchMachineTreeViewData();

                    // SubNodes is replaced only if every item builds. A throw partway through
                    // keeps the empty initial collection.
                    subNodes = PopulateCollection();

                    #endregion

                    #region Populate Machine items
                    // Reached only when the tree built without an exception. Otherwise both
                    // machine lists stay null.
                    if (ManageDataModel.MachinesCollection != null)
                    {
                        // No copy is made. MachineItems, MachineItemsView and
                        // ManageDataModel.MachinesCollection are one object, so a change through
                        // any of them shows in all three.
                        MachineItems = ManageDataModel.MachinesCollection;
                        MachineItemsView = ManageDataModel.MachinesCollection;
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
        /// Initializes a new instance of the MachineItemTreeViewModel.
        /// </summary>
        /// <param name="itemName">String object of Tree view Item name</param>
        /// <param name="imageSource">String object of Tree view Item Image path</param>
        /// <param name="serverImageSource">String object of Server Image path</param>        
        /// <param name="itemType">enum object of MachineOrLicenseType</param>
        /// <param name="level">enum object of TreeViewItemNodeType</param>
        /// <param name="offlineMachine">Offline machine check variable</param>
        /// <param name="itemColor">Tree item color value</param>
        public MachineItemTreeViewModel(string itemName, string imageSource,
            string serverImageSource, MachineOrLicenseType itemType,
            TreeViewItemNodeType level, bool offlineMachine, Brush itemColor)
            : this(itemName, null, imageSource,
        serverImageSource, itemType, level, offlineMachine, itemColor)
        {
        }

        /// <summary>
        /// Initializes a new instance of the MachineItemTreeViewModel.
        /// </summary>
        /// <param name="itemName">String object of Tree view Item name</param>
        /// <param name="parentItem">Parent Tree view Item</param>
        /// <param name="imageSource">String object of Tree view Item Image path</param>
        /// <param name="serverImageSource">String object of Server Image path</param>        
        /// <param name="itemType">enum object of MachineOrLicenseType</param>
        /// <param name="level">enum object of TreeViewItemNodeType</param>
        /// <param name="offlineMachine">Offline machine check variable</param>
        /// <param name="itemColor">Tree item color value</param>
        public MachineItemTreeViewModel(
            string itemName,
            MachineItemTreeViewModel parentItem,
            string imageSource,
            string serverImageSource,
            MachineOrLicenseType itemType,
            TreeViewItemNodeType level, bool offlineMachine, Brush itemColor)
        {
            // Used for every child node. Nothing is fetched, so MachineItems and MachineItemsView
            // stay null and SubNodes starts empty.
            this.treeViewItemName = itemName;
            this.parentItem = parentItem;
            // These properties have plain setters, so assigning through them is the same as a
            // field write.
            ImagePath = imageSource;
            // For nodes built by PopulateCollection and LoadChildItem, this holds the fetched
            // item's ServerStatus.
            ServerImagePath = serverImageSource;
            this.levelType = level;
            this.nodeType = itemType;
            // The offlineMachine argument is stored as RemoteMachine. Callers here pass the item's
            // RemoteMachine unchanged.
            this.remoteMachine = offlineMachine;
            this.treeViewItemColor = itemColor;
        }
        #endregion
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
        /// Gets or sets Remote Machine check variable
        /// </summary>
        public bool RemoteMachine
        {
            get { return this.remoteMachine; }
            set { this.remoteMachine = value; }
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
        /// Gets or sets Server Image Path
        /// </summary>
        public string ServerImagePath
        {
            get { return this.serverImagePath; }
            set { this.serverImagePath = value; }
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
        /// Gets or sets Parent Item
        /// </summary>
        public MachineItemTreeViewModel ParentItem
        {
            get { return this.parentItem; }
            set { this.parentItem = value; }
        }


        /// <summary>
        /// Gets or sets Item color
        /// </summary>
        public Brush TreeViewItemColor
        {
            // Plain setter with no change notification. The color is fixed from ItemColor at build
            // time.
            get { return this.treeViewItemColor; }
            set { this.treeViewItemColor = value; }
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
        public ObservableCollection<MachineItemTreeViewModel> SubNodes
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

                // This is outside the change check, so setting true again still climbs to the
                // root. Setting false never collapses a parent. LoadChildItem sets the ParentItem
                // of every child; a top-level node has none, so the climb stops there.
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
        /// <returns>ObservableCollection object of MachineItemTreeViewModel</returns>
        private ObservableCollection<MachineItemTreeViewModel> PopulateCollection()
        {
            // Makes one view model per top-level machine item, in fetched order. Each gets its
            // children before it is added.
            ObservableCollection<MachineItemTreeViewModel> collection = new
                ObservableCollection<MachineItemTreeViewModel>();
            MachineItemTreeViewModel machineitem = null;
            foreach (TreeViewItem viewItem in treeViewItems)
            {
                // Any non-empty ItemColor gives red, whatever its text. Null or "" gives black.
                if (string.IsNullOrEmpty(viewItem.ItemColor))
                {
                    machineitem = new MachineItemTreeViewModel(
                    viewItem.ItemValue,
                    viewItem.ImagePath,
                    viewItem.ServerStatus,
                    viewItem.ItemType,
                    viewItem.ItemLevelType,
                    viewItem.RemoteMachine ,
                    Brushes.Black);
                }
                else
                {
                    machineitem = new MachineItemTreeViewModel(
                    viewItem.ItemValue,
                    viewItem.ImagePath,
                        viewItem.ServerStatus,
                    viewItem.ItemType,
                    viewItem.ItemLevelType,
                    viewItem.RemoteMachine ,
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
        /// <returns>MachineItemTreeViewModel</returns>
        private MachineItemTreeViewModel LoadChildItem(MachineItemTreeViewModel treeViewModelItem,
            IList<TreeViewItem> treeViewItemList,
            int subCount)
        {
            // Index = count - subCount walks the list front to back. With 2 children, subCount
            // runs 2, 1 and the index runs 0, 1. subCount must not exceed the list's length, or
            // the indexer throws ArgumentOutOfRangeException, which the constructor does not
            // catch.
            int count = subCount;
            if (subCount > 0)
            {
                TreeViewItem viewItem = treeViewItemList[count - subCount];
                while (subCount > 0)
                {
                    viewItem = treeViewItemList[count - subCount];
                    MachineItemTreeViewModel machineitem = null;
                    // Same rule as PopulateCollection: only a null or empty ItemColor gives black.
                    if (string.IsNullOrEmpty(viewItem.ItemColor))
                    {
                        machineitem = new MachineItemTreeViewModel(
                        viewItem.ItemValue,
                        viewItem.ImagePath,
                        viewItem.ServerStatus,
                        viewItem.ItemType,
                        viewItem.ItemLevelType,
                        viewItem.RemoteMachine ,
                        Brushes.Black);
                    }
                    else
                    {
                        machineitem = new MachineItemTreeViewModel(
                        viewItem.ItemValue,
                        viewItem.ImagePath,
                            viewItem.ServerStatus,
                        viewItem.ItemType,
                        viewItem.ItemLevelType,
                        viewItem.RemoteMachine ,
                        Brushes.Red);
                    }

                    // The child is attached before its own children load. The recursion fills this
                    // attached instance in place, so its return value is not needed.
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
