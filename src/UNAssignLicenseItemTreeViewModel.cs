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
    /// This class implements the View Model for Non Assigned License Tree view control.
    /// </summary>
    public class UNAssignLicenseItemTreeViewModel : INotifyPropertyChanged
    {
        #region Public and Protected Member Variables

        /// <summary>
        /// Non assigned licenses
        /// </summary>
        private IEnumerable<LicenseNode> nonLicenseItems;

        /// <summary>
        /// Level type
        /// </summary>
        private TreeViewItemNodeType levelType;

        /// <summary>
        /// Node level type
        /// </summary>
        private MachineOrLicenseType nodeType;

        /// <summary>
        /// Image path
        /// </summary>
        private string imagePath;

        /// <summary>
        /// Item description
        /// </summary>
        private string itemDescription;

        /// <summary>
        /// Parent item
        /// </summary>
        private UNAssignLicenseItemTreeViewModel parentItem;

        /// <summary>
        /// Machine view based on group checkbox
        /// </summary>
        private IEnumerable<LicenseNode> nonLicenseItemsView;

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
        private ObservableCollection<UNAssignLicenseItemTreeViewModel> subNodes = new ObservableCollection<UNAssignLicenseItemTreeViewModel>();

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
        /// Initializes a new instance of the UNAssignLicenseItemTreeViewModel class.
        /// </summary>
        /// <param name="groupStatus">Grouping status</param>
        /// <param name="machineObject">Selected Machine</param>
        public UNAssignLicenseItemTreeViewModel(LicenseGroupVisibleType groupStatus, Machine machineObject)
        {
            // Builds this root's tree from the grouping and machine passed in. Only
            // NullReferenceException and ArgumentNullException are caught below. Any other
            // exception leaves the constructor.
            LicenseTreeModel licenseModel = new LicenseTreeModel();
            try
            {
                #region Build TreeViewItems
                // This must run before PopulateCollection, which reads the treeViewItems field and
                // takes no argument. If the fetch returns null, the foreach in PopulateCollection
                // throws NullReferenceException. That is caught below, and SubNodes keeps the
                // empty collection from its field initializer.
                treeViewItems =
                    licenseModel.FetchNonAssignedTreeViewData(groupStatus, machineObject);
                
                // SubNodes is replaced only if every item builds. If one item throws partway
                // through, this assignment is skipped and the partly built collection is dropped.
                subNodes = PopulateCollection();
                #endregion

                #region Populate Machine items
                // This is reached only when the tree built without an exception. A failure above
                // skips it, and both license lists stay null.
                if (ManageDataModel.NonAssignedLicenses != null)
                {
                    // ToList takes a snapshot, so later changes to
                    // ManageDataModel.NonAssignedLicenses do not show up here.
                    NonLicenseItems = ManageDataModel.NonAssignedLicenses.ToList<LicenseNode>();
                    // This is a second, separate copy. Adding or removing items in this view does
                    // not touch NonLicenseItems or the shared source.
                    NonLicenseItemsView = new ObservableCollection<LicenseNode>(ManageDataModel.NonAssignedLicenses);
                }
                #endregion
            }
            catch (NullReferenceException nullReferenceException)
            {
                // The error is logged and swallowed. The caller still gets an object, which may
                // hold an empty tree and null license lists.
                LicenseManagerLogger2.LogError(nullReferenceException.Message + nullReferenceException.StackTrace);
            }
            catch (ArgumentNullException argNullException)
            {
                LicenseManagerLogger2.LogError(argNullException.Message + argNullException.StackTrace);
            }
        }

        /// <summary>
        /// Initializes a new instance of the UNAssignLicenseItemTreeViewModel.
        /// </summary>
        /// <param name="itemName">String object of Tree view Item name</param>
        /// <param name="imageSource">String object of Tree view Item Image path</param>
        /// <param name="description">String object of Tree view Item Description</param>
        /// <param name="nodeType">enum object of MachineOrLicenseType</param>
        /// <param name="level">enum object of TreeViewItemNodeType</param>
        /// <param name="itemColor">Item color</param>
        public UNAssignLicenseItemTreeViewModel(string itemName, string imageSource, string description, MachineOrLicenseType nodeType, TreeViewItemNodeType level, Brush itemColor)
            : this(itemName, null, imageSource, description, nodeType, level, itemColor)
        {
        }

        /// <summary>
        /// Initializes a new instance of the UNAssignLicenseItemTreeViewModel.
        /// </summary>
        /// <param name="itemName">String object of Tree view Item name</param>
        /// <param name="parentItem">Parent Tree view Item</param>
        /// <param name="imageSource">String object of Tree view Item Image path</param>
        /// <param name="description">String object of Tree view Item Description</param>
        /// <param name="itemType">enum object of MachineOrLicenseType</param>
        /// <param name="level">enum object of TreeViewItemNodeType</param>
        /// <param name="itemColor">Item color</param>
        public UNAssignLicenseItemTreeViewModel(
            string itemName,
            UNAssignLicenseItemTreeViewModel parentItem,
            string imageSource,
            string description,
            MachineOrLicenseType itemType,
            TreeViewItemNodeType level, Brush itemColor)
        {
            // Used for every child node. Nothing is fetched here, so NonLicenseItems and
            // NonLicenseItemsView stay null and SubNodes starts empty.
            this.treeViewItemName = itemName;
            this.parentItem = parentItem;
            this.imagePath = imageSource;
            this.itemDescription = description;
            this.levelType = level;
            this.nodeType = itemType;
            this.treeViewItemColor = itemColor;
        }
        
        /// <summary>
        /// Gets or sets License count for root item.
        /// </summary>
        public static int LicenseCount
        {
            // Static, so one value is shared by every instance of this class and lasts between
            // trees.
            get { return UNAssignLicenseItemTreeViewModel.licenseCount; }
            set { UNAssignLicenseItemTreeViewModel.licenseCount = value; }
        }

        /// <summary>
        /// Gets or sets NonLicense Items
        /// </summary>
        public IEnumerable<LicenseNode> NonLicenseItems
        {
            get { return this.nonLicenseItems; }
            set { this.nonLicenseItems = value; }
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
        /// Gets or sets Parent Item
        /// </summary>
        public UNAssignLicenseItemTreeViewModel ParentItem
        {
            get { return this.parentItem; }
            set { this.parentItem = value; }
        }                
        
        /// <summary>
        /// Gets or sets Machine items View
        /// </summary>
        public IEnumerable<LicenseNode> NonLicenseItemsView
        {
            get { return this.nonLicenseItemsView; }
            set { this.nonLicenseItemsView = value; }
        }

        /// <summary>
        /// Gets SubNodes
        /// </summary>
        public ObservableCollection<UNAssignLicenseItemTreeViewModel> SubNodes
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

                // This sits outside the change check, so setting true again still walks up to the
                // root. Setting false never collapses a parent. The walk follows only ParentItem
                // links, which LoadChildItem sets on every child; nodes built by PopulateCollection
                // have no parent.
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
                // Unlike IsExpanded, selection does not reach the parent.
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
            // Plain setter with no change notification. The color is fixed from ItemColor when the
            // node is built.
            get { return this.treeViewItemColor; }
            set { this.treeViewItemColor = value; }
        }
        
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
        /// Populate collection based on group visibility
        /// </summary>
        /// <returns>ObservableCollection object of UNAssignLicenseItemTreeViewModel</returns>
        private ObservableCollection<UNAssignLicenseItemTreeViewModel> PopulateCollection()
        {
            // Makes one view model per top-level item, in fetched order. Each item gets its
            // children from LoadChildItem before it is added, so a node is complete when it enters
            // the collection.
            ObservableCollection<UNAssignLicenseItemTreeViewModel> collection = new
                ObservableCollection<UNAssignLicenseItemTreeViewModel>();
            UNAssignLicenseItemTreeViewModel unassignedlicenseitem = null;
            foreach (TreeViewItem viewItem in treeViewItems)
            {
                // Any non-empty ItemColor gives red, whatever its text: "Green" and "Red" both map
                // to Brushes.Red. Null or "" gives black.
                if (string.IsNullOrEmpty(viewItem.ItemColor))
                {
                    unassignedlicenseitem = new UNAssignLicenseItemTreeViewModel(
                    viewItem.ItemValue,
                    viewItem.ImagePath,
                    viewItem.Description,
                    viewItem.ItemType,
                    viewItem.ItemLevelType,
                    Brushes.Black);
                }
                else
                {
                    unassignedlicenseitem = new UNAssignLicenseItemTreeViewModel(
                    viewItem.ItemValue,
                    viewItem.ImagePath,
                        viewItem.Description,
                    viewItem.ItemType,
                    viewItem.ItemLevelType,
                    Brushes.Red);
                }
                // LoadChildItem fills SubNodes on this same instance and returns it, so this
                // reassignment keeps the same object.
                unassignedlicenseitem = LoadChildItem(unassignedlicenseitem, viewItem.SubNodes, viewItem.SubNodes.Count);

                collection.Add(unassignedlicenseitem);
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
        /// <returns>UNAssignLicenseItemTreeViewModel</returns>
        private UNAssignLicenseItemTreeViewModel LoadChildItem(UNAssignLicenseItemTreeViewModel treeViewModelItem, IList<TreeViewItem> treeViewItemList, int subCount)
        {
            // Walks the list front to back with index = count - subCount. With 3 children,
            // subCount runs 3, 2, 1 and the index runs 0, 1, 2. subCount must not exceed the
            // list's length, or the indexer throws ArgumentOutOfRangeException, which the
            // constructor does not catch.
            int count = subCount;
            if (subCount > 0)
            {
                TreeViewItem viewItem = treeViewItemList[count - subCount];
                while (subCount > 0)
                {
                    viewItem = treeViewItemList[count - subCount];
                    UNAssignLicenseItemTreeViewModel unassignedlicenseitem = null;
                    // Same color rule as PopulateCollection: only a null or empty ItemColor gives
                    // black.
                    if (string.IsNullOrEmpty(viewItem.ItemColor))
                    {
                        unassignedlicenseitem = new UNAssignLicenseItemTreeViewModel(
                        viewItem.ItemValue,
                        viewItem.ImagePath,
                        viewItem.Description,
                        viewItem.ItemType,
                        viewItem.ItemLevelType,
                        Brushes.Black);
                    }
                    else
                    {
                        unassignedlicenseitem = new UNAssignLicenseItemTreeViewModel(
                        viewItem.ItemValue,
                        viewItem.ImagePath,
                            viewItem.Description,
                        viewItem.ItemType,
                        viewItem.ItemLevelType,
                        Brushes.Red);
                    }
                    // The child is attached before its own children load. The recursion adds
                    // grandchildren to this already attached instance, so the reference it returns
                    // adds nothing. Depth follows the data, one call per level.
                    unassignedlicenseitem.ParentItem = treeViewModelItem;
                    treeViewModelItem.SubNodes.Add(unassignedlicenseitem);
                    --subCount;

                    // A null SubNodes throws NullReferenceException here. The constructor catches
                    // it, and the whole tree is dropped.
                    if (viewItem.SubNodes.Count > 0)
                    {
                        unassignedlicenseitem = LoadChildItem(unassignedlicenseitem,
                            viewItem.SubNodes,
                            viewItem.SubNodes.Count);
                    }
                }
            }
            // Always the instance passed in. With zero children it comes back unchanged.
            return treeViewModelItem;
        }
        #endregion
        #endregion
    }
}
