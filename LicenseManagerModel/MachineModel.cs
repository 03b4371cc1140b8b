namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Text;
    using LicenseManagerEntity;
    #endregion

    /// <summary>
    /// This PC as master or as a client of a master.
    /// </summary>
    public class MachineModel : IDisposable
    {
        public static bool IsContainsInvalidlicense { get; private set; }
        public string TurnAsMaster() { throw new NotImplementedException("Issue 9"); }
        public void TurnAsClient() { throw new NotImplementedException("Issue 9"); }

        public void Dispose()
        {
        }
    }
}
