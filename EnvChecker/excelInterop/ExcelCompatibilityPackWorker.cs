using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace EnvChecker.excelInterop
{
    /// <summary>
    /// Looks for the Office compatibility converter next to any registered Excel or in default
    /// Office12 folders.
    /// </summary>
    class ExcelCompatibilityPackWorker
    {
        public static bool Check()
        {
            ExcelCompatibilityPackWorker Worker = new ExcelCompatibilityPackWorker();
            return Worker.CheckForCompatibilityPack();
        }

        /// <summary>
        /// Returns null only when the registry base key cannot be opened; otherwise a possibly
        /// empty list of existing executables.
        /// </summary>
        private List<string> GetOfficeAppPaths(string progID)
        {
            // <summary>
            // Returns a list of possible Office application paths on the local machine.
            // Inspects the registry for ProgIDs of the form 'ApplicationName.n' where 'n' is an
            // integer in the interval [9, 19].
            // For each ProgID found, the associated CLSID is retrieved from the registry, and
            // used to identify the corresponding executable path.
            // </summary>

            // Open the local machine key
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                RegistryView.Default))
            {
                // Iterate over possible product IDs
                if (baseKey != null)
                {
                    List<string> classIDs = new List<string>();
                    // Covers versioned ProgIDs Excel.Application.9 through Excel.Application.19;
                    // the upper bound is exclusive.
                    for (int key = 9; key < 20; key++)
                    {
                        string path = string.Format(@"SOFTWARE\Classes\{0}.{1}\CLSID", progID, key);
                        using (RegistryKey idKey = baseKey.OpenSubKey(path, RegistryKeyPermissionCheck.ReadSubTree))
                        {
                            // Open subkey and read the CLSID attribute
                            if (idKey != null)
                            {
                                object id = idKey.GetValue(null);
                                if (id != null)
                                {
                                    string classID = id.ToString();
                                    // Several versioned ProgIDs can share a CLSID; duplicates are
                                    // skipped so each server is looked up once.
                                    if (classIDs.IndexOf(classID) < 0)
                                        classIDs.Add(classID);
                                }
                            }
                        }
                    }

                    // Identify executable paths for each class ID
                    List<string> exePaths = new List<string>();
                    foreach (string classID in classIDs)
                    {
                        // Open the appropriate LocalServer32 subkey
                        string path = string.Format(@"SOFTWARE\Classes\CLSID\{0}\LocalServer32", classID);
                        using (RegistryKey exeKey = baseKey.OpenSubKey(path, RegistryKeyPermissionCheck.ReadSubTree))
                        {
                            // Read the Default attribute
                            if (exeKey != null)
                            {
                                object exe = exeKey.GetValue(null);
                                if (exe != null)
                                {
                                    //parse the default value string
                                    string execPath = Path.GetFullPath(CTaskOfficeComponent.GetExeFilePath(exe.ToString()));

                                    if (File.Exists(execPath))
                                        exePaths.Add(execPath);
                                }
                            }
                        }
                    }

                    // Return executable paths
                    return exePaths;
                }
            }
            return null;
        }
        public bool CheckForCompatibilityPack()
        {
            // Find installed versions of Excel
            List<string> execPaths = GetOfficeAppPaths("Excel.Application");
            // A null list from GetOfficeAppPaths throws in the foreach; the catch turns that into
            // false, skipping the Program Files checks.
            try
            {
                // Check if the compatibility pack has been installed in the same directory
                // as any of the newer Excel versions
                foreach (string execPath in execPaths)
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(Path.GetDirectoryName(execPath));
                    // Looks in the sibling Office12 folder, e.g. "...\Office16\EXCEL.EXE" leads to
                    // "...\Office12\excelcnv.exe".
                    if (dirInfo != null && dirInfo.Exists
                        && File.Exists(dirInfo.Parent.FullName + @"\Office12\excelcnv.exe"))
                        return true;
                }

                // Check default install location of compatibility pack
                string progFilesPath = Environment.GetEnvironmentVariable("ProgramFiles");
                if (progFilesPath != null && File.Exists(
                    string.Format(@"{0}\Microsoft Office\Office12\excelcnv.exe", progFilesPath)))
                    return true;

                // Check for default install location of compatibility pack on the 64-bit platform
                progFilesPath = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                if (progFilesPath != null && File.Exists(
                    string.Format(@"{0}\Microsoft Office\Office12\excelcnv.exe", progFilesPath)))
                    return true;
            }
            catch
            {
                //ignore all errors
            }
            return false;
        }
    }
}
