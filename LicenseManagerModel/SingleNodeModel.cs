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
    /// This PC as a single node, and the domains and machines of the network.
    /// </summary>
    public class SingleNodeModel : IDisposable
    {
        public void AddMachinesOnSingleNodeConfiguration(string machineName) { throw new NotImplementedException("Issue 9"); }
        public void RemoveInvalidServicesRelatedServerMachines() { throw new NotImplementedException("Issue 9"); }
        public string TurnAsSingleNode() { throw new NotImplementedException("Issue 9"); }
        public static bool CanTurnAsSingleNode() { throw new NotImplementedException("Issue 9"); }
        public static IEnumerable<string> FetchAllDomains() { throw new NotImplementedException("Issue 9"); }
        public static ObservableCollection<string> FetchMachinesByDomain(string domain) { throw new NotImplementedException("Issue 9"); }
        public static bool ValidateAdminOrNotForMachine(string machineName) { throw new NotImplementedException("Issue 9"); }

        public void Dispose()
        {
        }
    }
}
