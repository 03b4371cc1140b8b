namespace ElleLix.Diagnostics
{
    #region Using directives.
    using System;
    using System.Diagnostics;
    using System.Globalization;
    #endregion

    /// <summary>
    /// The License Manager's logger. Every entry goes to the trace listeners of the process,
    /// tagged with its time, its level and the identity name that was set last.
    /// </summary>
    public static class LicenseManagerLogger2
    {
        #region Private Members

        /// <summary>
        /// The identity name that tags the entries.
        /// </summary>
        private static string identityName = "LicenseManager";

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the component identity that tags the entries written after it.
        /// </summary>
        /// <param name="name">The identity name.</param>
        public static void LogSetIdentityName(string name)
        {
            identityName = name;
        }

        /// <summary>
        /// Writes an error entry.
        /// </summary>
        /// <param name="message">The message to log.</param>
        public static void LogError(string message)
        {
            Write("Error", message);
        }

        /// <summary>
        /// Writes an information entry.
        /// </summary>
        /// <param name="message">The message to log.</param>
        public static void LogInfo(string message)
        {
            Write("Info", message);
        }

        /// <summary>
        /// Writes a trace entry.
        /// </summary>
        /// <param name="message">The message to log.</param>
        public static void LogTrace(string message)
        {
            Write("Trace", message);
        }

        /// <summary>
        /// Writes a warning entry.
        /// </summary>
        /// <param name="message">The message to log.</param>
        public static void LogWarning(string message)
        {
            Write("Warning", message);
        }

        /// <summary>
        /// Writes the entry of a service start or stop.
        /// </summary>
        /// <param name="message">The message to log.</param>
        public static void LogStartStop(string message)
        {
            Write("StartStop", message);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Writes one entry to the trace listeners.
        /// </summary>
        /// <param name="level">The level of the entry.</param>
        /// <param name="message">The message to log.</param>
        private static void Write(string level, string message)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}", DateTime.Now, level, identityName, message));
        }

        #endregion
    }
}
