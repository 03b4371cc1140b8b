namespace LicenseManagerViewModel
{
    #region Using directives.
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using ElleLix.Diagnostics;
    using LicenseManagerEntity;
    #endregion

    /// <summary>
    /// This class implements operations which will be inherited by all view models.
    /// </summary>
    public class ViewModelBase
    {
        /// <summary>
        /// Stores the primary column list.
        /// </summary>
        private ObservableCollection<GridColumn> primaryColumnList = new ObservableCollection<GridColumn>();

        /// <summary>
        /// Stores the attributte name property.
        /// </summary>
        private string attributeName = string.Empty;

        /// <summary>
        /// Gets or sets the primary column list with configurable columns.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Need to find a way to serialize the object in the model.")]
        public ObservableCollection<GridColumn> PrimaryColumnList
        {
            get
            {
                return primaryColumnList;
            }
            set
            {
                primaryColumnList = value;
            }
        }

        /// <summary>
        /// This method saves the column name, visibility and index to the primary column list.
        /// </summary>
        /// <param name="name">The column name</param>
        /// <param name="visibility">True for the column visibility.</param>
        /// <param name="destinationIndex">The column location in the grid.</param>
        /// <param name="gridName">The grid where the column will be added.</param>
        /// <param name="gridView">The grid view where the column will be added.</param>
        /// <returns>The grid column built from the incoming values.</returns>
        public GridColumn FillGridColumnData(string name, bool visibility, int destinationIndex, string gridName, string gridView)
        {
            GridColumn item;
            int sourceIndex;
            bool shiftingRight;
            bool sourcePassed;
            List<GridColumn> sortedList;
            int origIndex;

            GridColumn gridColumn = new GridColumn();

            try
            {
                gridColumn.Name = name;
                gridColumn.Visibility = visibility;
                gridColumn.OrderIndex = destinationIndex;
                gridColumn.GridName = gridName;
                gridColumn.ViewName = gridView;
                // A column is identified by name, grid name and view name together, so the same
                // name in another grid or view is a separate entry.
                item = this.PrimaryColumnList.Where(a => a.Name.Equals(gridColumn.Name) && a.GridName.Equals(gridColumn.GridName) && a.ViewName.Equals(gridColumn.ViewName)).FirstOrDefault();

                // if item is null then it means the column does not exist in the collection,
                // if it does then is a reorder operation, and indexes need to be adjusted.
                // Adjust order only if the columns are in the same tab.
                if (item == null)
                {
                    this.PrimaryColumnList.Add(gridColumn);
                }
                else
                {
                    // For an existing column, destinationIndex is the new position and sourceIndex
                    // is its current one; nothing changes when they are equal.
                    sourceIndex = item.OrderIndex;
                    if (destinationIndex != sourceIndex)
                    {
                        shiftingRight = false;
                        sourcePassed = false;
                        // Only columns of the same grid and view are renumbered. The list is
                        // sorted once, before any index changes, so the loop visits columns in
                        // their old order. The entries are the same objects held in
                        // PrimaryColumnList, so the writes below change both lists.
                        sortedList = this.PrimaryColumnList.Where(a => a.GridName.Equals(gridColumn.GridName) && a.ViewName.Equals(gridColumn.ViewName)).OrderBy(a => a.OrderIndex).ToList();
                        // Example, moving left from 3 to 1 with columns at 0,1,2,3: the column at
                        // 0 keeps 0, the one at 1 becomes 2 and sets shiftingRight, the one at 2
                        // becomes 3, and the moved column becomes 1 before the loop stops. The
                        // result is 0,2,3,1. Moving right from 1 to 3, the moved column becomes 3
                        // and the columns found at 2 and 3 shift left to 1 and 2.
                        foreach (GridColumn column in sortedList)
                        {
                            origIndex = this.PrimaryColumnList.IndexOf(column);
                            if (destinationIndex.Equals(column.OrderIndex))
                            {
                                // sourcePassed is set only after the moved column has been passed,
                                // which is the case when it moves right. The occupant then shifts
                                // one place left.
                                if (sourcePassed)
                                {
                                    this.PrimaryColumnList[origIndex].OrderIndex = column.OrderIndex - 1;
                                }
                                else
                                {
                                    // Reached when the destination comes before the source. The
                                    // occupant shifts one place right, and every later column up
                                    // to the source also shifts (shiftingRight).
                                    this.PrimaryColumnList[origIndex].OrderIndex = column.OrderIndex + 1;
                                    shiftingRight = true;
                                }

                                // Moving right, no column after the destination needs a new index.
                                if (destinationIndex > sourceIndex)
                                {
                                    break;
                                }
                            }
                            else if (column.OrderIndex.Equals(sourceIndex))
                            {
                                sourcePassed = true;
                                this.PrimaryColumnList[origIndex].OrderIndex = destinationIndex;
                                // Moving left, the columns after the source keep their indexes.
                                if (destinationIndex < sourceIndex)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                if (shiftingRight)
                                {
                                    this.PrimaryColumnList[origIndex].OrderIndex = column.OrderIndex + 1;
                                }
                                else
                                {
                                    // Moving right, the columns between the source and the
                                    // destination (sourcePassed) shift one place left.
                                    this.PrimaryColumnList[origIndex].OrderIndex = sourcePassed ? column.OrderIndex - 1 : column.OrderIndex;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LicenseManagerLogger2.LogError(ex.Message + ex.StackTrace);
                // The rethrow keeps the original stack trace after logging.
                throw;
            }

            // This is always the newly built object. When the column already existed, the list
            // keeps the existing entry and this object is not added.
            return gridColumn;
        }

        /// <summary>
        /// Updates the visibility of the column with the incoming column name.
        /// </summary>
        /// <param name="header">The header of the grid column.</param>
        /// <param name="gridName">The parent grid.</param>
        /// <param name="viewName">The grid view this column belongs to.</param>
        /// <param name="visibility">Visibility as true or false.</param>
        public void UpdateColumnList(string header, string gridName, string viewName, bool visibility)
        {
            GridColumn itemToUpdate;
            int index;

            try
            {
                // An empty list means there is nothing to update.
                if (this.PrimaryColumnList.Count > 0)
                {
                    // When no column matches, IndexOf returns -1 and the indexer throws
                    // ArgumentOutOfRangeException. That is logged below and the visibility stays
                    // unchanged.
                    itemToUpdate = this.PrimaryColumnList.Where(a => a.Name.Equals(header) && a.ViewName.Equals(viewName) && a.GridName.Equals(gridName)).FirstOrDefault();
                    index = this.PrimaryColumnList.IndexOf(itemToUpdate);
                    this.PrimaryColumnList[index].Visibility = visibility;
                }
            }
            catch (ArgumentOutOfRangeException ex)
            {
                LicenseManagerLogger2.LogError(ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Verifies if there is only one column left to be hidden.
        /// </summary>
        /// <param name="gridName">The grid where verification will take place.</param>
        /// <param name="viewName">The grid view of the grid.</param>
        /// <returns>True indicates that there is only one column left to be hidden.</returns>
        public bool VerifyLastItem(string gridName, string viewName)
        {
            List<GridColumn> itemsToHide;
            try
            {
                // Counts only the visible columns of this grid and view.
                itemsToHide = this.PrimaryColumnList.Where(a => a.ViewName.Equals(viewName) && a.GridName.Equals(gridName)).Where(a => a.Visibility).ToList();

                // Exactly one visible column means it is the last one, so the caller can refuse to
                // hide it. Zero or several visible columns return false.
                if (itemsToHide.Count == 1)
                {
                    return true;
                }

                return false;
            }
            catch (IndexOutOfRangeException ex)
            {
                LicenseManagerLogger2.LogError(ex.Message + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Get the attribute property from a given property from a given object.
        /// </summary>
        /// <param name="objectType">The object that encapsualtes the property.</param>
        /// <param name="propertyName">The poerpety that has the attriubte.</param>
        /// <param name="attributeType">The attribute type e.g. DispayAttribute.</param>
        /// <param name="attributePropertyName">The attribute property name e.g. Name, Description.</param>
        /// <returns>The value of the attribute property as a string.</returns>
        public object GetAttributeValue(Type objectType, string propertyName, Type attributeType, string attributePropertyName)
        {
            // Each call starts empty, so a call that finds nothing never returns the value found
            // by an earlier call.
            this.attributeName = string.Empty;

            // 1. If objType is not defined, then return actual value.
            if ((attributeType == null) || (objectType == null))
            {
                return attributeName;
            }

            try
            {
                // 2. Get the property.
                PropertyInfo propertyInfo = objectType.GetProperty(propertyName);

                if (propertyInfo != null)
                {
                    if (Attribute.IsDefined(propertyInfo, attributeType))
                    {
                        // 3. Get the desired attribute.
                        Attribute displayAttribute = Attribute.GetCustomAttribute(propertyInfo, attributeType);
                        if (displayAttribute == null)
                        {
                            return attributeName;
                        }

                        // 4. Get the name property.
                        PropertyInfo valueProperty;
                        PropertyInfo[] attributeProperties = attributeType.GetProperties();

                        for (int propertyIndex = 0; propertyIndex < attributeProperties.Length; propertyIndex++)
                        {
                            valueProperty = attributeProperties[propertyIndex];

                            // 5. If the current property is readable and matches the property name, then get the attribute property value.
                            if ((valueProperty.CanRead) && (String.Compare(valueProperty.Name, attributePropertyName, StringComparison.OrdinalIgnoreCase) == 0))
                            {
                                // A property that is not set on the attribute gives an empty
                                // result.
                                attributeName = Convert.ToString(valueProperty.GetValue(displayAttribute, null), CultureInfo.InvariantCulture);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reflection failures, such as an ambiguous property name, are logged and passed
                // on to the caller.
                LicenseManagerLogger2.LogError(ex.Message + ex.StackTrace);
                throw;
            }

            // 6. Return attribute value.
            return attributeName;
        }
    }
}
