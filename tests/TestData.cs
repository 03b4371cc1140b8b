[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace LicenseManager.Tests
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using LicenseManagerModel;

    /// <summary>
    /// A data root of a test's own: the model's data files and inventory live under a new
    /// temporary folder, which is removed at the end of the test.
    /// </summary>
    public sealed class TestData : IDisposable
    {
        public TestData()
        {
            this.Root = Path.Combine(Path.GetTempPath(), "LicenseManagerTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.Root);
            LicenseManagerUtility.ApplicationRunningPath = this.Root;
            LicenseManagerUtility.BuildLicenseManagerMasterDataPath();
        }

        public string Root { get; private set; }

        /// <summary>
        /// Writes a license file of one block in the README's form and gives its path.
        /// </summary>
        public string WriteLicense(string fileName, string serialNumber, string component, string licenseType = "Local", string expiry = "31-dec-2099", string extraHeaders = "")
        {
            string path = Path.Combine(this.Root, fileName);
            File.AppendAllText(path, LicenseBlock(serialNumber, component, licenseType, expiry, extraHeaders));
            return path;
        }

        public static string LicenseBlock(string serialNumber, string component, string licenseType = "Local", string expiry = "31-dec-2099", string extraHeaders = "")
        {
            return "# Component: " + component + "\n# SerialNumber: " + serialNumber + "\n# PartNumber: P/N 100\n# Company: Acme\n# LicenseType: " + licenseType + "\n" + extraHeaders
                + "INCREMENT " + component.Replace(" ", string.Empty) + " ELLELIX 1.0 " + expiry + " 5 VENDOR_STRING=\"" + serialNumber + "\"\n\n";
        }

        /// <summary>
        /// Creates a view model without running its constructor. The constructors of the view models
        /// that follow the trees subscribe TreeViewModel's events, and TreeViewModel holds WPF brushes,
        /// which Mono cannot load; everything else of the view model runs.
        /// </summary>
        public static T WithoutConstructor<T>()
        {
            return (T)FormatterServices.GetUninitializedObject(typeof(T));
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(this.Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
