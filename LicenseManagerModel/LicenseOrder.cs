namespace LicenseManagerModel
{
    #region Using directives.
    using System.Collections.Generic;
    using LicenseManagerEntity;
    #endregion

    /// <summary>
    /// Ranks the upgrade levels of a license: a higher upgrade index ranks higher, and any
    /// license ranks higher than none.
    /// </summary>
    public class LicenseOrder : IComparer<LicenseNode>
    {
        /// <summary>
        /// Compares two licenses by their upgrade index.
        /// </summary>
        /// <param name="x">The first license.</param>
        /// <param name="y">The second license.</param>
        /// <returns>A positive number when x ranks higher than y, zero when they rank the same.</returns>
        public int Compare(LicenseNode x, LicenseNode y)
        {
            if (x == null || y == null)
            {
                return (x == null ? 0 : 1) - (y == null ? 0 : 1);
            }

            return x.UpgradeIndex.CompareTo(y.UpgradeIndex);
        }
    }
}
