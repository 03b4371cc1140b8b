/*
 * Builds the view-model tree for the purchase license view from the TreeViewItem hierarchy that
 * LicenseTreeModel supplies. The constructor taking a group status acts as the root: it loads the
 * items, and PopulateCollection wraps each top-level item. LoadChildItem then attaches children
 * depth first, giving each one a parent link and an IsAdded flag looked up in the root's list of
 * added licenses. The remaining constructors build single nodes. Expanding a node walks up
 * ParentItem so its ancestors expand too, and only IsExpanded and IsSelected notify the view of
 * changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Media;
using ElleLix.Diagnostics;
using LicenseManagerEntity;
using LicenseManagerModel;

namespace LicenseManagerViewModel
{
    public class PurchaseItemTreeViewModel : INotifyPropertyChanged
    {
        #region PRIVATE VARIABLES

        /// <summary>
        /// Starts as an empty collection so nodes built by the item constructors can take children;
        /// the root constructor replaces it with the populated tree.
        /// </summary>
        private ObservableCollection<PurchaseItemTreeViewModel> subNodes = new ObservableCollection<PurchaseItemTreeViewModel>();

        private IEnumerable<LicenseNode> licenseItems;
        private TreeViewItemNodeType levelType;
        private MachineOrLicenseType nodeType;
        private string imagePath;

        private string itemDescription;
        /// <summary>
        /// Hierarchy returned by LicenseTreeModel; only the root constructor fills it, and
        /// PopulateCollection walks it.
        /// </summary>
        private IList<TreeViewItem> treeViewItems = new List<TreeViewItem>();
        private string treeViewItemName = string.Empty;

        private PurchaseItemTreeViewModel parentItem;

        private IEnumerable<LicenseNode> licenseItemsView;

        private bool isExpanded;
        private bool isSelected;
        private bool isAdded;

        /// <summary>
        /// Licenses that QueryAddedLicenseNodeObject compares nodes against. Only the root sets it,
        /// and the root is the instance that runs LoadChildItem, so every child lookup uses the
        /// root's list.
        /// </summary>
        private Collection<LicenseNode> listofLicenseAdded;

        /// <summary>
        /// Foreground brush chosen by PopulateCollection and LoadChildItem from each item's
        /// ItemColor.
        /// </summary>
        private Brush treeViewItemColor;

        #endregion

        #region Constructor

        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Scope = "assembly", Justification = "Collection")]
        public PurchaseItemTreeViewModel(LicenseGroupVisibleType groupStatus, Collection<LicenseNode> listOfLicenseAdded = null)
        {
            // A NullReferenceException or ArgumentNullException during loading is logged and
            // swallowed. The root is then left partly built, for example with an empty SubNodes if
            // the exception occurs before PopulateCollection returns.
            LicenseTreeModel licenseTreeViewManager = new LicenseTreeModel();
            try
            {
                // Copies the configuration type into the shared LicenseViewModel setting before
                // the tree is built.
                LicenseViewModel.LicenseConfigurationType = ManageDataModel.LicenseConfigurationType;
                listofLicenseAdded = listOfLicenseAdded;

                // Fetches Purchase Tree View Data
                treeViewItems = licenseTreeViewManager.FetchPurchaseTreeViewData(groupStatus);

                // Populates the tree view in specific format.
                subNodes = PopulateCollection();

                // LicenseItems receives a new list and LicenseItemsView an ObservableCollection,
                // both holding the same LicenseNode objects. Both stay null when there are no
                // purchase licenses.
                if (ManageDataModel.PurchaseLicenses != null)
                {
                    this.LicenseItems = ManageDataModel.PurchaseLicenses.ToList();
                    this.LicenseItemsView = new ObservableCollection<LicenseNode>(ManageDataModel.PurchaseLicenses);
                }
            }
            catch (System.NullReferenceException nullReferenceException)
            {
                LicenseManagerLogger2.LogError(nullReferenceException.Message + nullReferenceException.StackTrace);
            }
            catch (System.ArgumentNullException argumentNullException)
            {
                LicenseManagerLogger2.LogError(argumentNullException.Message + argumentNullException.StackTrace);
            }
        }

        /// <summary>
        /// Builds a node with no parent, as PopulateCollection does for top-level items, so
        /// expanding a top-level node goes no further up.
        /// </summary>
        public PurchaseItemTreeViewModel(string itemName, string imageSource, string description, MachineOrLicenseType itemType, TreeViewItemNodeType level, Brush itemColor)
            : this(itemName, null, imageSource, description, itemType, level, itemColor)
        {
        }

        #endregion

        /// <summary>
        /// Same as the previous constructor but with an IsAdded flag; LoadChildItem uses it and
        /// sets ParentItem afterwards.
        /// </summary>
        public PurchaseItemTreeViewModel(string itemName, string imageSource, string description, MachineOrLicenseType itemType, TreeViewItemNodeType level, Brush itemColor, bool isAdded)
            : this(itemName, null, imageSource, description, itemType, level, itemColor, isAdded)
        {
        }

        /// <summary>
        /// This constructor and the next set a parent; LoadChildItem sets it through ParentItem.
        /// ParentItem is what lets IsExpanded spread upward.
        /// </summary>
        public PurchaseItemTreeViewModel(string itemName, PurchaseItemTreeViewModel parentItem, string imageSource, string description, MachineOrLicenseType itemType, TreeViewItemNodeType level, Brush itemColor)
        {
            this.treeViewItemName = itemName;
            this.parentItem = parentItem;
            this.imagePath = imageSource;
            this.itemDescription = description;
            this.levelType = level;
            this.nodeType = itemType;
            this.treeViewItemColor = itemColor;
        }

        public PurchaseItemTreeViewModel(string itemName, PurchaseItemTreeViewModel parentItem, string imageSource, string description, MachineOrLicenseType itemType, TreeViewItemNodeType level, Brush itemColor, bool isAdded)
            : this(itemName, parentItem, imageSource, description, itemType, level, itemColor)
        {
            this.isAdded = isAdded;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region PUBLIC VARIABLES
               
        /// <summary>
        /// Plain properties from here to TreeViewItemColor raise no PropertyChanged, so changing
        /// them later does not update bound views.
        /// </summary>
        public IEnumerable<LicenseNode> LicenseItems
        {
            get
            {
                return this.licenseItems;
            }
            set
            {
                this.licenseItems = value;
            }
        }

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

        public bool IsAdded
        {
            get
            {
                return this.isAdded;
            }
            set
            {
                this.isAdded = value;
            }
        }

        public string ItemDescription
        {
            get
            {
                return this.itemDescription;
            }
            set
            {
                this.itemDescription = value;
            }
        }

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

        public PurchaseItemTreeViewModel ParentItem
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
        public IEnumerable<LicenseNode> LicenseItemsView
        {
            get
            {
                return this.licenseItemsView;
            }
            set
            {
                this.licenseItemsView = value;
            }
        }

        /// <summary>
        /// Read-only reference; children are added to the collection itself, which notifies the
        /// view as they arrive.
        /// </summary>
        public ObservableCollection<PurchaseItemTreeViewModel> SubNodes
        {
            get
            {
                return this.subNodes;
            }
        }

        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }

            // Notifies only on an actual change, but whenever the node is expanded it also expands
            // its parent. Setting true on a grandchild therefore expands the child and then the
            // top-level node, each notifying if it was collapsed. Setting false never collapses
            // ancestors.
            set
            {
                if (value != this.isExpanded)
                {
                    this.isExpanded = value;
                    this.OnPropertyChanged("IsExpanded");
                }

                if (this.isExpanded && this.parentItem != null)
                {
                    this.parentItem.IsExpanded = true;
                }
            }
        }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            // Notifies only on an actual change; unlike IsExpanded, selection does not spread to
            // the parent.
            set
            {
                if (value != this.isSelected)
                {
                    this.isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        public Brush TreeViewItemColor
        {
            get
            {
                return this.treeViewItemColor;
            }

            set
            {
                this.treeViewItemColor = value;
            }
        }
        #endregion

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #region Private Functions

        /// <summary>
        /// Each top-level TreeViewItem becomes a parentless node whose IsAdded is always false, and
        /// LoadChildItem attaches its subtree. The order of treeViewItems is kept.
        /// </summary>
        private ObservableCollection<PurchaseItemTreeViewModel> PopulateCollection()
        {
            ObservableCollection<PurchaseItemTreeViewModel> ret = new ObservableCollection<PurchaseItemTreeViewModel>();
            foreach (TreeViewItem viewItem in treeViewItems)
            {
                PurchaseItemTreeViewModel treeViewItemModel = null;
                // Any non-empty ItemColor gives red, whatever its value; null or empty gives
                // black.
                if (string.IsNullOrEmpty(viewItem.ItemColor))
                {
                    treeViewItemModel = new PurchaseItemTreeViewModel(viewItem.ItemValue, viewItem.ImagePath, viewItem.Description, viewItem.ItemType, viewItem.ItemLevelType, Brushes.Black);
                }
                else
                {
                    treeViewItemModel = new PurchaseItemTreeViewModel(viewItem.ItemValue, viewItem.ImagePath, viewItem.Description, viewItem.ItemType, viewItem.ItemLevelType, Brushes.Red);
                }
                
                // LoadChildItem returns the node it was given, so this reassignment keeps the same
                // object, now carrying its subtree.
                treeViewItemModel = LoadChildItem(treeViewItemModel, viewItem.SubNodes, viewItem.SubNodes.Count);
                ret.Add(treeViewItemModel);
            }

            return ret;
        }

        /// <summary>
        /// Walks the given items in order: with subCount 3, actualSubItems - subCount yields
        /// indices 0, 1 and 2. Children are loaded depth first, each with treeViewModelItem as
        /// its parent.
        /// </summary>
        private PurchaseItemTreeViewModel LoadChildItem(PurchaseItemTreeViewModel treeViewModelItem, IList<TreeViewItem> treeViewItemList, int subCount)
        {
            int actualSubItems = subCount;
            // A count of zero or less adds nothing and returns the node unchanged.
            if (subCount > 0)
            {
                TreeViewItem subViewItem = treeViewItemList[actualSubItems - subCount];
                while (subCount > 0)
                {
                    subViewItem = treeViewItemList[actualSubItems - subCount];
                    // Looked up for every child before it is built; top-level nodes never go
                    // through this lookup.
                    bool isAdded = QueryAddedLicenseNodeObject(subViewItem);
                    PurchaseItemTreeViewModel subTreeViewModelItem = null;
                    if (string.IsNullOrEmpty(subViewItem.ItemColor))
                    {
                        subTreeViewModelItem = new PurchaseItemTreeViewModel(subViewItem.ItemValue, subViewItem.ImagePath, subViewItem.Description, subViewItem.ItemType, subViewItem.ItemLevelType, Brushes.Black, isAdded);
                    }
                    else
                    {
                        subTreeViewModelItem = new PurchaseItemTreeViewModel(subViewItem.ItemValue, subViewItem.ImagePath, subViewItem.Description, subViewItem.ItemType, subViewItem.ItemLevelType, Brushes.Red, isAdded);
                    }

                    // The parent is set through the property after construction and before the
                    // node joins its parent's SubNodes.
                    subTreeViewModelItem.ParentItem = treeViewModelItem;
                    treeViewModelItem.SubNodes.Add(subTreeViewModelItem);
                    subCount--;
                    // A child with no SubNodes ends its branch here. Each further level of nesting
                    // adds one recursive call.
                    if (subViewItem.SubNodes.Count > 0)
                    {
                        subTreeViewModelItem = LoadChildItem(subTreeViewModelItem, subViewItem.SubNodes, subViewItem.SubNodes.Count);
                    }
                }
            }

            return treeViewModelItem;
        }

        private bool QueryAddedLicenseNodeObject(TreeViewItem viewItem)
        {
            var isAdded = false;

            if (listofLicenseAdded != null)
            {
                // A node counts as added when the serial of its text, as in "AB12 (0)", is the
                // licence serial and its type equals the licence type; "AB123 (0)" does not match
                // AB12. Only the first match's IsAdded is used; no list or no match gives false.
                var licenseNodeObject = from addedLicense in listofLicenseAdded where (LicenseManagerUtility.FetchTheSerialNumberValue(viewItem.ItemValue) == addedLicense.SerialNumber) && viewItem.ItemType == addedLicense.LicenseType select addedLicense;
                LicenseNode licenseObject = licenseNodeObject.FirstOrDefault();
                if (licenseObject != null)
                {
                    // The flag comes from the matched license, so a match whose IsAdded is false
                    // still yields false.
                    isAdded = licenseObject.IsAdded;
                }
            }

            return isAdded;
        }

        #endregion
    }
}
