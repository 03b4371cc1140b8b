namespace LicenseManagerExample
{
    #region Using directives.
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using LicenseManagerEntity;
    using LicenseManagerModel;
    using LicenseManagerViewModel;
    #endregion

    /// <summary>
    /// Plays the view's part in the main flow on this PC: registers this machine, imports a
    /// license file into the inventory, installs it on this machine, and prints the inventory and
    /// the machine's license file. Usage: LicenseManagerExample.exe DATA_ROOT LICENSE_FILE
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the flow.
        /// </summary>
        /// <param name="args">The data root and the license file.</param>
        /// <returns>0 when the license is installed.</returns>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: LicenseManagerExample.exe DATA_ROOT LICENSE_FILE");
                return 2;
            }

            // The data root (ConfigurationModeViewModel points it at CommonApplicationData).
            LicenseManagerUtility.ApplicationRunningPath = Path.GetFullPath(args[0]);
            LicenseManagerUtility.BuildLicenseManagerMasterDataPath();

            // The wizard's machine page registers the machine in the single-node configuration.
            using (SingleNodeModel singleNode = new SingleNodeModel())
            {
                singleNode.AddMachinesOnSingleNodeConfiguration(Environment.MachineName);
            }

            // The import dialog puts the chosen .lic file into the import folder (ExtractLicenseFiles
            // does this too, but reports its failures in WPF message boxes, which Mono lacks).
            ImportLicenseViewModel import = new ImportLicenseViewModel();
            Directory.CreateDirectory(import.ImportPath);
            File.Copy(args[1], Path.Combine(import.ImportPath, Path.GetFileName(args[1])), true);

            // The purchase view. Its constructor follows the trees, whose WPF brushes Mono can't
            // load, so it is created without it; the view subscribes its events.
            LicenseViewModel purchase = (LicenseViewModel)FormatterServices.GetUninitializedObject(typeof(LicenseViewModel));
            purchase.OperationResultEventHandler += (sender, e) => Console.WriteLine(string.IsNullOrEmpty((string)sender) ? "Done." : (string)sender);
            purchase.ShowMessageForImportOnSingleNodeEventHandler += (sender, e) => Console.WriteLine(sender);
            List<string> imported = new List<string>();
            purchase.LicenseImported += (sender, e) => { Console.WriteLine("Imported " + e.ComponentName + " " + e.SerialNumber); imported.Add(e.SerialNumber); };
            purchase.ImportProgressStart += (sender, e) => { };
            purchase.ImportUpdateProgressValue += (sender, e) => { };
            purchase.ImportProgressComplete += (sender, e) => { };
            purchase.ImportCountResultEventHandler += (sender, e) => Console.WriteLine(sender);
            purchase.CreateNonAssignedLicenseObjects();

            // Install it on this machine, as the purchase tab's assign-to-node does.
            LicenseViewModel.SelectedTabItem = "Purchase";
            MachineViewModel.SelectedAssignToNodeMachine = ManageDataModel.MachinesCollection.First(a => a.MachineName == Environment.MachineName);
            LicenseNode license = ManageDataModel.NonAssignedLicenses.FirstOrDefault(a => imported.Contains(a.SerialNumber) && !a.IsExpired);
            if (license != null)
            {
                LicenseViewModel.SelectedLicense = license;
                purchase.InstallLicenseOnSelectedMachine();
            }

            Console.WriteLine();
            Console.WriteLine("Inventory:");
            foreach (LicenseNode stored in ManageDataModel.PurchaseLicenses)
            {
                Console.WriteLine("  {0} {1} expires {2}{3} installed on: {4}", stored.ComponentName, stored.SerialNumber, stored.ExpiryDate, stored.IsExpired ? " (expired)" : string.Empty, string.Join(", ", stored.MachinesList));
            }

            Machine machine = MachineViewModel.SelectedAssignToNodeMachine;
            Console.WriteLine();
            Console.WriteLine("License path of {0}: {1}", machine.MachineName, machine.LicenseFilePath);
            foreach (string file in Directory.GetFiles(machine.LicenseFilePath))
            {
                Console.WriteLine("--- " + Path.GetFileName(file));
                Console.Write(File.ReadAllText(file));
            }

            return license != null && ManageDataModel.AssignedLicenses.Any(a => a.SerialNumber == license.SerialNumber) ? 0 : 1;
        }
    }
}
