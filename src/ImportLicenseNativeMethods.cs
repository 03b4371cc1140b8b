namespace LicenseManagerViewModel
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// To wrap the winmm.dll Invoke from Cs file
    /// </summary>
    internal class ImportLicenseNativeMethods
    {
        /// <summary>
        /// Prevents a default instance of the ImportLicenseNativeMethods class from being created.
        /// </summary>
        private ImportLicenseNativeMethods()
        {
        }

        /// <summary>
        /// To Invoke the MciSendString from  Winmm.dll
        /// </summary>
        /// <param name="inputCommand">Inputcommand</param>
        /// <param name="inputReturnValue">InputReturnValue</param>
        /// <param name="inputReturnLength">InputReturnLength</param>
        /// <param name="callback">Callback</param>
        /// <returns>Return mci value</returns>
        [DllImport("winmm.dll", EntryPoint = "mciSendStringA")]
        [SuppressMessage("Microsoft.Globalization", "CA2101:SpecifyMarshalingForPInvokeStringArguments", MessageId = "0", Justification = "Used during Imprt licenses from CD")]
        [SuppressMessage("Microsoft.Globalization", "CA2101:SpecifyMarshalingForPInvokeStringArguments", MessageId = "1", Justification = "Used during Imprt licenses from CD")]
        internal static extern int MciSendString(string inputCommand, string inputReturnValue, int inputReturnLength, int callback);
    }
}
