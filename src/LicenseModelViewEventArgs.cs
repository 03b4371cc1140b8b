namespace LicenseManagerViewModel
{
    using System;
    /// <summary>
    /// EventArgs when the License Count values are changed.
    /// </summary>
    public class LicenseModelViewEventArgs : EventArgs
    {
        #region Public Properties

        /// <summary>
        /// Plain storage with no checks: nothing keeps CurrentValue within MaxValue or either count
        /// non-negative, and nothing keeps SerialNumber and ComponentName non-null. A handler gets
        /// exactly what the raiser set.
        /// </summary>
        private string serialNumber;

        /// <summary>
        /// Gets or sets SerialNumber
        /// </summary>
        public string SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }

        private string componentName;

        /// <summary>
        /// Gets or sets ComponentName
        /// </summary>
        public string ComponentName
        {
            get { return componentName; }
            set { componentName = value; }
        }

        private int maxValue;

        /// <summary>
        /// Gets or sets MaxValue
        /// </summary>
        public int MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; }
        }

        private int currentValue;

        /// <summary>
        /// Gets or sets CurrentValue
        /// </summary>
        public int CurrentValue
        {
            get { return currentValue; }
            set { currentValue = value; }
        }

        #endregion
    }
}
