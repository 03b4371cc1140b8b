/*
 * Imports license files from optical discs into a temporary import folder. CDDirectory and
 * CDDirectoryPath scan the ready CD-ROM drives for .zip, .lic and .LIC files and pass each one to
 * ExtractLicenseFiles. That method copies plain files, or unpacks archives through ExtractAll,
 * under ImportPath and keeps the folder layout they had on the disc. ExtractAll recurses into
 * nested archives, keeps only .lic entries and writes each one through DecompressAndWriteFile. The
 * callers then count the .lic files under ImportPath and, when the count is not acceptable, clear
 * IsValidImport and may delete the folder.
 */
namespace LicenseManagerViewModel
{
    #region References

    using ElleLix.Diagnostics;
    using LicenseManagerModel;
    using ICSharpCode.SharpZipLib.Zip;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using Properties;
    using System.Collections.Generic;
    #endregion

    #region Class ImportLicenseViewModel
    public class ImportLicenseViewModel
    {
        private const string ComponentIdentityName = "LicenseManagerViewModel";
        /// <summary>
        /// Holds the listing from the last ready drive that CDDirectory scanned. It is read only
        /// inside that method.
        /// </summary>
        private IEnumerable<string> filesFromCD;
        /// <summary>
        /// Starts true and is set to false by CDDirectoryPath, CDDirectory and
        /// SingleLicenseValidation when the license count is not one. Only the initializer and the
        /// public setter can make it true.
        /// </summary>
        private bool isValidImport = true;
        public ImportLicenseViewModel()
        {
            // GetTempPath ends with a separator, so plain concatenation gives a folder such as
            // C:\Temp\Import. All extracted and copied files land under it.
            this.ImportPath = Path.GetTempPath() + "Import";
            LicenseManagerLogger2.LogSetIdentityName(ComponentIdentityName);
        }

        public bool IsValidImport
        {
            get
            {
                return isValidImport;
            }

            set
            {
                isValidImport = value;
            }
        }

        #region Method ExtractAll
        /// <summary>
        /// Returns how many .lic files were written, including those from nested archives. Files go
        /// to destination\&lt;archive name without extension&gt;\&lt;entry path&gt;. For example,
        /// D:\lic\pack.zip holding a\b.lic, extracted to C:\T\Import\lic, writes
        /// C:\T\Import\lic\pack\a\b.lic and returns 1.
        /// </summary>
        public static int ExtractAll(string source, string destination)
        {
            ZipInputStream zipFile = null;
            int count = 0;
            try
            {
                using (FileStream archiveStream = File.OpenRead(source))
                {
                    // This is a process-wide static, so every later ZipInputStream also decodes
                    // entry names with code page 850.
                    ZipConstants.DefaultCodePage = 850;
                    zipFile = new ZipInputStream(archiveStream);

                    // crate the target directory
                    if (!Directory.Exists(destination))
                    {
                        Directory.CreateDirectory(destination);
                    }

                    // From here on, source holds only the archive's base name, which is used as
                    // the subfolder name.
                    source = Path.GetFileNameWithoutExtension(source);
                    // The loop ends at the first null entry or when Available reports nothing
                    // left. Entries that are neither .zip nor .lic are passed over without their
                    // data being read.
                    ZipEntry zipEntry;

                    // Read all the files from the zip file
                    while ((zipEntry = zipFile.GetNextEntry()) != null && zipFile.Available > 0)
                    {
                        string filePath = Path.GetDirectoryName(zipEntry.Name);
                        string fileName = Path.GetFileName(zipEntry.Name);
                        string fileNameWithFilePath = filePath + Path.DirectorySeparatorChar + fileName;

                        // Skips rooted entry names and names that resolve outside the destination
                        // once their ".." segments are applied, for example ..\..\x.lic.
                        if (Path.IsPathRooted(zipEntry.Name) || !IsInsideDirectory(destination, destination + Path.DirectorySeparatorChar + source + Path.DirectorySeparatorChar + zipEntry.Name))
                        {
                            continue;
                        }

                        // The extension check lower-cases with the current culture. A nested
                        // archive is written to disk, extracted recursively and then deleted.
                        if (Path.GetExtension(zipEntry.Name).ToLower(System.Globalization.CultureInfo.CurrentCulture) == ".zip")
                        {
                            string subDestinationPath = destination + Path.DirectorySeparatorChar + source;
                            VerifyAndCreateDirectory(fileName, subDestinationPath);
                            DecompressAndWriteFile(subDestinationPath + Path.DirectorySeparatorChar + fileNameWithFilePath, zipFile);
                            // The nested archive unpacks next to itself into a folder named after
                            // it, and its license count is added to this one.
                            count = count + ExtractAll(subDestinationPath + Path.DirectorySeparatorChar + fileNameWithFilePath, subDestinationPath + Path.DirectorySeparatorChar + filePath);
                            // Only the extracted copy of the nested archive is removed. The files
                            // unpacked from it stay.
                            File.Delete(subDestinationPath + Path.DirectorySeparatorChar + zipEntry.Name);
                        }
                        else
                        {
                            // Entries that name only a directory have an empty fileName, so they
                            // are neither written nor counted.
                            if (Path.GetExtension(zipEntry.Name).ToLower(System.Globalization.CultureInfo.CurrentCulture) == ".lic")
                            {
                                string subDestinationPath = destination + Path.DirectorySeparatorChar + source + Path.DirectorySeparatorChar + filePath;
                                VerifyAndCreateDirectory(filePath, subDestinationPath);
                                if (!string.IsNullOrEmpty(fileName))
                                {
                                    DecompressAndWriteFile(destination + Path.DirectorySeparatorChar + source + Path.DirectorySeparatorChar + zipEntry.Name, zipFile);
                                    count = count + 1;
                                }
                            }
                        }
                    }
                }
            }
            catch (FileNotFoundException fex)
            {
                // Only FileNotFoundException is caught here, and the count reached so far is
                // returned. Errors rethrown by DecompressAndWriteFile or raised while reading
                // propagate to the caller.
                LicenseManagerLogger2.LogError("ImportLicenseViewModel::ExtractAll():" + fex.Message + fex.StackTrace);
            }

            return count;
        }
        #endregion

        #region Method CDDirectory
        /// <summary>
        /// Uses the first ready CD drive that has matching files. With exactly one file it returns
        /// that file's path. Otherwise it returns the parent folder of the first file listed and
        /// clears IsValidImport. It returns an empty string when no drive qualifies. The suffix
        /// checks are ordinal and case-sensitive, so ".ZIP" or ".Lic" are not picked up. As a side
        /// effect, SingleLicenseValidation extracts the files into ImportPath.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public string CDDirectoryPath()
        {
            string selectedFilePath = string.Empty;
            IEnumerable<string> allFiles;            

            foreach (DriveInfo drive in DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.CDRom))
            {
                string cdDirectoryPath = drive.Name;

                if (drive.IsReady)
                {
                    // The Where filter is deferred over the array that GetFiles returned, so each
                    // Count() filters that same array again without reading the disc.
                    allFiles = Directory.GetFiles(cdDirectoryPath, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".zip", StringComparison.Ordinal) || s.EndsWith(".lic", StringComparison.Ordinal) || s.EndsWith(".LIC", StringComparison.Ordinal));
                    if (allFiles.Count() > 0)
                    {
                        SingleLicenseValidation(cdDirectoryPath, allFiles);
                        foreach (string file in allFiles)
                        {
                            // The loop returns on its first pass in both branches, so only the
                            // first file listed is examined.
                            if (allFiles.Count() == 1)
                            {
                                selectedFilePath = file;
                                return selectedFilePath;
                            }
                            selectedFilePath = Directory.GetParent(file).ToString();

                            using (LicenseModel licenseModel = new LicenseModel())
                            {
                                // Always true at this point, because the count is above zero and
                                // not one.
                                if (allFiles.Count() > 1)
                                {
                                    isValidImport = false;
                                }
                            }
                            return selectedFilePath;
                        }
                    }
                }
            }

            return selectedFilePath;
        }

        /// <summary>
        /// Copies or unpacks every matching file from a ready CD drive into ImportPath and then
        /// counts the .lic files there. In OnlineTransfer mode, any count other than one marks the
        /// import invalid, deletes the folder and returns false. Otherwise the method returns true
        /// and tries to open the drive door. A successful open ends the scan, while a failed one
        /// moves on to the next drive, which adds its files to the same folder.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public bool CDDirectory()
        {
            bool isCDDirectoryFound = false;
            foreach (DriveInfo drive in DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.CDRom))
            {
                string cdDirectoryPath = drive.Name;

                if (drive.IsReady)
                {
                    filesFromCD = Directory.GetFiles(cdDirectoryPath, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".zip", StringComparison.Ordinal) || s.EndsWith(".lic", StringComparison.Ordinal) || s.EndsWith(".LIC", StringComparison.Ordinal));
                    using (LicenseModel licModel = new LicenseModel())
                    {
                        if (filesFromCD.Count() > 0)
                        {
                            foreach (string file in filesFromCD)
                            {
                                ExtractLicenseFiles(file, cdDirectoryPath);
                            }

                            // The count covers the whole ImportPath, including files left from
                            // earlier calls, because this method does not clear the folder first.
                            var selectedValidFiles = Directory.GetFiles(this.ImportPath, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".lic", StringComparison.Ordinal) || s.EndsWith(".LIC", StringComparison.Ordinal));

                            if (selectedValidFiles.Count() != 1)
                            {
                                if (licModel.FetchModeType().Equals(ConfigurationModeType.OnlineTransfer))
                                {
                                    IsValidImport = false;
                                    isCDDirectoryFound = false;
                                    if (Directory.Exists(this.ImportPath))
                                    {
                                        Directory.Delete(this.ImportPath, true);
                                    }
                                    return isCDDirectoryFound;
                                }

                            }
                            isCDDirectoryFound = true;
                            // Open CD Drive
                            int returnCode = ImportLicenseNativeMethods.MciSendString("set CDAudio door open", null, 0x7f, 0);
                            if (returnCode == 0)
                           {
                              // Leaves the drive loop, not only the using block.
                              break;
                           }
                         }
                    }
                }
            }
            return isCDDirectoryFound;
        }
        #endregion

        #region Method ExtractLicenseFiles
        /// <summary>
        /// Checks the path, makes sure Inventory\Unassigned exists under the application path and
        /// then delegates the work. Every exception is logged and swallowed, so callers learn about
        /// a failure only from which files are present. An empty path shows a message box from this
        /// view model.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Scope = "assembly", Justification = "Suppress eht EOF of Zip file")]
        public void ExtractLicenseFiles(string zipFilePath, string selectedFolder)
        {
            string destinationFileDirectory = string.Empty;
            string destinationFileName = string.Empty;

            try
            {
                // This folder is only created and checked for existence. The extracted files go to
                // ImportPath.
                string purchasedLicensesDirectory = Path.Combine(LicenseManagerUtility.ApplicationRunningPath, "Inventory", "Unassigned");
                if (string.IsNullOrEmpty(zipFilePath))
                {
                    MessageBox.Show("Extraction Failed - Compressed File path is empty.", Resources.Caption_Information, MessageBoxButton.OK, MessageBoxImage.Hand);
                    LicenseManagerLogger2.LogInfo("Extraction Failed - Compressed File path is empty.");                    
                    return;
                }

                if (!string.IsNullOrEmpty(purchasedLicensesDirectory))
                {
                    // check Purchased Directory Availability
                    VerfiyAvilabilytOfPurchaseDirectory(purchasedLicensesDirectory);

                    // The ref arguments let the finally block below see which directory a plain
                    // file was copied into.
                    ExtractLicenseFiles(zipFilePath, selectedFolder, ref destinationFileDirectory, ref destinationFileName, purchasedLicensesDirectory);
                }
                else
                {
                    MessageBox.Show("Extraction Failed - Purchased Licensed Directory is not available to extract.", Resources.Caption_Information, MessageBoxButton.OK, MessageBoxImage.Hand);
                    LicenseManagerLogger2.LogInfo("Extraction Failed - Purchased Licensed Directory is not available to extract.");
                }
            }
            catch (Exception ex)
            {
                LicenseManagerLogger2.LogError("ImportLicenseViewModel: ExtractLicenseFiles()" + ex.Message + ex.StackTrace);
            }
            finally
            {
                // Files copied from a disc keep their read-only attribute. Clearing it lets later
                // recursive deletes of the import folder succeed. It runs only when a plain file
                // was copied, because only that path sets destinationFileDirectory.
                if (!string.IsNullOrEmpty(destinationFileDirectory))
                {
                    var files = Directory.GetFiles(destinationFileDirectory);
                    foreach (string file in files)
                    {
                        var isFileReadOnly = (File.GetAttributes(file) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
                        if (isFileReadOnly)
                        {

                            File.SetAttributes(file, File.GetAttributes(file) & ~FileAttributes.ReadOnly);
                        }
                    }
                }
            }
        }
        #endregion

        #region Method IsInsideDirectory
        /// <summary>
        /// The appended separator stops a base of C:\Imp from matching C:\Import\x. The comparison
        /// ignores case.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            string basePath = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region Method VerifyAndCreateDirectory
        /// <summary>
        /// Creates target only when the first argument is non-empty. In the .lic branch that
        /// argument is the entry's folder, so root-level entries create nothing here and
        /// DecompressAndWriteFile creates the parent folder instead.
        /// </summary>
        private static void VerifyAndCreateDirectory(string fileName, string target)
        {
            if (fileName.Length > 0)
            {
                if (!Directory.Exists(target))
                {
                    Directory.CreateDirectory(target);
                }
            }
        }
        #endregion

        #region Method DecompressAndWriteFile
        /// <summary>
        /// Copies the stream's current entry in 2048-byte chunks. Read returns 0 at the end of that
        /// entry, so exactly one entry is written. File.Create overwrites an existing file.
        /// Failures are traced and rethrown, and the output stream is closed in every case.
        /// </summary>
        private static void DecompressAndWriteFile(string destination, ZipInputStream source)
        {
            FileStream outputStream = null;
            try
            {
                string directoryName = Path.GetDirectoryName(destination);
                string fileName = Path.GetFileName(destination);
                if (fileName.Length > 0)
                {
                    if (!Directory.Exists(directoryName))
                    {
                        Directory.CreateDirectory(directoryName);
                    }
                }

                // specify the file in source
                // create a write access file stream
                outputStream = File.Create(destination);
                byte[] buffer = new byte[2048];
                while (true)
                {
                    int size = source.Read(buffer, 0, buffer.Length);
                    if (size > 0)
                    {
                        outputStream.Write(buffer, 0, size);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LicenseManagerLogger2.LogTrace("ImportLicenseViewModel: DecompressAndWriteFile()" + ex.Message + ex.StackTrace);
                throw;
            }
            finally
            {
                // close the write file
                if (outputStream != null)
                {
                    outputStream.Close();
                }
            }
        }
        #endregion

        #region Method VerfiyAvilabilytOfPurchaseDirectory
        /// <summary>
        /// A failure to create the folder is traced and rethrown, and the public
        /// ExtractLicenseFiles then catches and logs it.
        /// </summary>
        private static void VerfiyAvilabilytOfPurchaseDirectory(string purchasedLicensesDirectory)
        {
            if (!Directory.Exists(purchasedLicensesDirectory))
            {
                try
                {
                    Directory.CreateDirectory(purchasedLicensesDirectory);
                }
                catch (Exception ex)
                {
                    LicenseManagerLogger2.LogTrace("ImportLicenseViewModel: VerfiyAvilabilytOfPurchaseDirectory()" + ex.Message + ex.StackTrace);
                    throw;
                }
            }
        }
        #endregion

        #region Method ExtractLicenseFiles
        /// <summary>
        /// Runs only when the purchased-licenses folder exists. It places the file under ImportPath
        /// at its path relative to the disc root: archives are unpacked by ExtractAll and other
        /// files are copied.
        /// </summary>
        private void ExtractLicenseFiles(string zipFilePath, string selectedFolder, ref string destinationFileDirectory, ref string destinationFileName, string purchasedLicensesDirectory)
        {
            if (Directory.Exists(purchasedLicensesDirectory))
            {
                string purchasePath = this.ImportPath;
                if (zipFilePath.EndsWith(".zip", StringComparison.Ordinal))
                {
                    if (!string.IsNullOrEmpty(selectedFolder))
                    {
                        var splitFormat = selectedFolder.Split(Path.DirectorySeparatorChar);
                        // TrimStart removes every leading character found in the set, not a fixed
                        // prefix. With selectedFolder D:\, the last segment is empty, so TrimEnd
                        // gets an empty set and removes only whitespace. D:\lic\pack.zip then
                        // trims to lic\pack.zip, and the extraction target becomes ImportPath\lic.
                        purchasePath = purchasePath + Path.DirectorySeparatorChar + zipFilePath.TrimStart(selectedFolder.TrimEnd(splitFormat[splitFormat.Length - 1].ToCharArray()).ToCharArray());
                        purchasePath = Path.GetDirectoryName(purchasePath);
                    }

                    if (!Directory.Exists(purchasePath))
                    {
                        Directory.CreateDirectory(purchasePath);
                    }

                    // The returned license count is not used here. Callers count the files on disk
                    // instead.
                    ExtractAll(zipFilePath, purchasePath);
                }
                else 
                {
                    if (!string.IsNullOrEmpty(selectedFolder))
                    {
                        var splitFormat = selectedFolder.Split(Path.DirectorySeparatorChar);
                        // The same character trimming as the archive branch. Here the relative
                        // path is kept with its file name as the copy target.
                        destinationFileName = purchasePath + Path.DirectorySeparatorChar + zipFilePath.TrimStart(selectedFolder.TrimEnd(splitFormat[splitFormat.Length - 1].ToCharArray()).ToCharArray());
                    }
                    else
                    {
                        destinationFileName = purchasePath + Path.DirectorySeparatorChar + Path.GetFileName(zipFilePath);
                    }

                    destinationFileDirectory = Path.GetDirectoryName(destinationFileName);
                    if (!Directory.Exists(destinationFileDirectory))
                    {
                        Directory.CreateDirectory(destinationFileDirectory);
                    }

                    // A file that already exists at the target is left as it is and not
                    // overwritten.
                    if (!File.Exists(destinationFileName))
                    {
                        File.Copy(zipFilePath, destinationFileName);
                    }                    
                }
            }
        }
        #endregion

        #region Method SingleLicenseValidation
        /// <summary>
        /// Deletes ImportPath before each file is extracted, so only the output of the last file
        /// remains when the licenses are counted. More than one .lic file there marks the import
        /// invalid and removes the folder.
        /// </summary>
        private void SingleLicenseValidation(string cdDirectoryPath, IEnumerable<string> allFiles)
        {
            using (LicenseModel licModel = new LicenseModel())
            {
                foreach (string file in allFiles)
                {
                    if (Directory.Exists(this.ImportPath))
                    {
                        Directory.Delete(this.ImportPath, true);
                    }
                    ExtractLicenseFiles(file, cdDirectoryPath);                   
                }
                var extractedLicenseFiles = Directory.GetFiles(this.ImportPath, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".lic", StringComparison.Ordinal) || s.EndsWith(".LIC", StringComparison.Ordinal));                
                if (extractedLicenseFiles.Count() > 1)
                {
                    isValidImport = false;
                    if (Directory.Exists(this.ImportPath))
                    {
                        Directory.Delete(this.ImportPath, true);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// The root for all extraction and copying. The constructor sets a default, and a caller
        /// that changes it must do so before scanning.
        /// </summary>
        public string ImportPath
        {
            get;
            set;
        }
    }
    #endregion
}
