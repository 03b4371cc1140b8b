namespace LicenseManagerViewModel
{
    /// <summary>
    /// Defines the event arguments for Wizard Mode.
    /// </summary>
    public class WizardModeEventArgs : System.EventArgs
    {
        /// <summary>
        /// Current Operation - Important
        /// </summary>
        private WizardOperationType currentOperation;
     
        /// <summary>
        /// Gets or sets current operation message
        /// </summary>
        public WizardOperationType ProgressOperation
        {
            get
            {
                return this.currentOperation;
            }

            set
            {
                // The setters do no validation and raise no notification. Readers get whatever was
                // last assigned.
                this.currentOperation = value;
            }
        }

        /// <summary>
        /// progress message
        /// </summary>
        private string progressMessage;

        /// <summary>
        /// Gets or sets progress message
        /// </summary>
        public string ProgressMessage
        {
            get
            {
                return this.progressMessage;
            }

            set
            {
                this.progressMessage = value;
            }
        }

        /// <summary>
        /// Gets or sets maxrange assuming it will be fetch/export license count
        /// </summary>
        private int maxValue;

        /// <summary>
        /// Gets or sets maxrange assuming it will be fetch/export license count
        /// </summary>
        public int MaxValue
        {
            get
            {
                return this.maxValue;
            }

            // Nothing ties MaxValue to CurrentValue. Both default to 0 and either may be negative
            // or exceed the other, so callers must check before dividing.
            set
            {
                this.maxValue = value;
            }
        }

        /// <summary>
        /// current value
        /// </summary>
        private int currentValue;

        /// <summary>
        /// Gets or sets current value of fetch/export license count
        /// </summary>
        public int CurrentValue
        {
            get
            {
                return this.currentValue;
            }

            set
            {
                // With MaxValue 120 and CurrentValue 30, the progress is one quarter of the way.
                this.currentValue = value;
            }
        }
    }
}
