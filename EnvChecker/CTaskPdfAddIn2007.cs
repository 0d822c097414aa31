/*
 * Looks for the Office 2007 PDF add-in by walking the Windows Installer product records under HKLM
 * SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData. DoCheck enumerates each subkey of
 * UserData, DoCheckUserDataSubKey enumerates each product under its Products key, and
 * DoCheckInstallPropertiesSubKey tests that product's InstallProperties values; the first matching
 * display name ends the search. The check is optional, so a missing add-in becomes a warning, and
 * downloadItems offers the add-in installer whatever the outcome.
 */
using System;
using Microsoft.Win32;
using System.Collections.Generic;

namespace EnvChecker
{
    class CTaskPdfAddIn2007 : CTask
    {
        public CTaskPdfAddIn2007()
            : base(false)
        {
            waitText = "Checking for Microsoft Office 2007 PDF add-in. Please wait...";
        } // CTaskPdfAddIn2007

        public override List<DownloadItem> downloadItems
        {
            get
            {
                return new List<DownloadItem>
                {
                    new DownloadItem("Microsoft Save as PDF Add-in for 2007 Microsoft Office programs", "http://www.microsoft.com/downloads/details.aspx?FamilyId=F1FC413C-6D89-4F15-991B-63B07BA5F2E5")
                };
            } // get
        } // downloadItems

        #region DoCheck methods

        /// <summary>
        /// Returns the DisplayName when Publisher and URLInfoAbout equal fixed strings exactly and
        /// the name, lowercased, contains "pdf", "office" and "2007"; otherwise, or when the key is
        /// absent, returns null.
        /// </summary>
        private string DoCheckInstallPropertiesSubKey(RegistryKey parentKey, string installPropertiesKey)
        {
            using (RegistryKey key = parentKey.OpenSubKey(installPropertiesKey, RegistryKeyPermissionCheck.ReadSubTree))
            {
                if (key != null)
                {
                    object publisher = key.GetValue("Publisher");
                    object urlInfoAbout = key.GetValue("URLInfoAbout");
                    object displayName = key.GetValue("DisplayName");
                    if (publisher != null && publisher.ToString() == "Microsoft Corporation" &&
                        urlInfoAbout != null && urlInfoAbout.ToString() == "http://www.microsoft.com/support" &&
                        displayName != null)
                    {
                        string displayVal = displayName.ToString();
                        string displayValLower = displayVal.ToLower();
                        // The three substrings may appear anywhere and in any case, so "Save as
                        // PDF for Office 2007" matches, but a name lacking "2007" does not.
                        if (displayValLower.Contains("pdf") && displayValLower.Contains("office") && displayValLower.Contains("2007"))
                            return displayVal;
                    } // if
                } // if
            } // using

            return null;
        } // DoCheckInstallPropertiesSubKey

        /// <summary>
        /// Each product subkey is tested in enumeration order; the first non-null display name is
        /// returned, and a missing Products key or no match gives null.
        /// </summary>
        private string DoCheckUserDataSubKey(RegistryKey parentKey, string productsKey)
        {
            using (RegistryKey key = parentKey.OpenSubKey(productsKey, RegistryKeyPermissionCheck.ReadSubTree))
            {
                if (key != null)
                {
                    string[] subKeyNames = key.GetSubKeyNames();
                    foreach (string subKeyName in subKeyNames)
                    {
                        // Builds a path relative to the Products key, e.g.
                        // "<product>\InstallProperties", so the nested OpenSubKey reaches two
                        // levels down in one call.
                        string installPropertiesKey = subKeyName + "\\InstallProperties";
                        string ret = DoCheckInstallPropertiesSubKey(key, installPropertiesKey);
                        if (ret != null)
                            return ret;
                    } // foreach
                } // if
            } // using

            return null;
        } // DoCheckUserDataSubKey

        public override void DoCheck()
        {
            try
            {
                string msAddInName = null;
                using (RegistryKey lmKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
                {
                    if (lmKey != null)
                    {
                        using (RegistryKey installerKey = lmKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData", RegistryKeyPermissionCheck.ReadSubTree))
                        {
                            string[] subKeyNames = installerKey.GetSubKeyNames();

                            foreach (string subKeyName in subKeyNames)
                            {
                                string productsKey = subKeyName + "\\Products";
                                // Each subkey here is one user identity under UserData; the loop
                                // stops at the first one holding a matching product.
                                msAddInName = DoCheckUserDataSubKey(installerKey, productsKey);
                                if (msAddInName != null)
                                    break;
                            } // foreach
                        } // using
                    } // using
                } // using

                if (msAddInName != null)
                {
                    result = CResult.success;
                    doneTitle = "Microsoft Office 2007 PDF add-in found.";
                    doneDetails = "Add-in name: " + msAddInName;
                }
                else
                {
                    doneTitle = "Microsoft Office 2007 PDF add-in is not installed.\r\nYou will not be able to export MS Excel files to PDF documents.";
                    doneDetails = "";
                    // Since the base was built with isNecessary false, this sets a warning, not a
                    // failure.
                    SetFailureResult();
                }
            }
            catch (Exception exc)
            {
                doneTitle = "Error occurred during the checking of Microsoft Office 2007 PDF add-in on your machine: " + exc.Message;
                // An exception, such as a denied registry read, also ends as a warning, with the
                // message in doneTitle.
                SetFailureResult();
            } // try/catch
        } // DoCheck
        #endregion
    } // CTaskPdfAddIn2007
} // EnvChecker
