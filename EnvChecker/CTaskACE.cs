/*
 * Reports whether the Access Database Engine OLE DB provider is registered on this machine, as one
 * check task. DoCheck calls CheckIfACEIsInstalled, which probes the 16.0 ProgID first and falls
 * back to 12.0. It then maps the version found onto doneTitle, doneDetails and result. When
 * neither key exists, DoCheck sets offerDownload, and only then does downloadItems return a
 * download entry. So downloadItems reflects the outcome of the last DoCheck call.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using EnvInfo;

namespace EnvChecker
{
    class CTaskACE : CTask
    {
        /// <summary>
        /// Ranks the provider versions that can be detected; none means neither ProgID key was
        /// found.
        /// </summary>
        enum EAceVer
        {
            none = 0,
            ace2010 = 1,
            ace2016orNewer = 2,
        }

        /// <summary>
        /// Set only by DoCheck when no provider is found, and read by downloadItems to decide
        /// whether to offer the engine download.
        /// </summary>
        private bool offerDownload;
        public CTaskACE() : base(true)
        {
            waitText = "Checking for Access Database Engine. Please wait...";
        }

        /// <summary>
        /// Returns null until DoCheck has found no provider, then a list with the single 2016
        /// engine entry.
        /// </summary>
        public override List<DownloadItem> downloadItems
        {
            get
            {
                if (!offerDownload)
                {
                    return null;
                }
                else
                {
                    // https://www.microsoft.com/en-us/download/details.aspx?id=54920
                    return new List<DownloadItem>(new DownloadItem[] {         
                 new DownloadItem("Access Database Engine 2016",
                        "https://www.microsoft.com/en-us/download/details.aspx?id=54920")});
                }
            }
        }

        /// <summary>
        /// The newer ProgID is checked first, so a machine with both 12.0 and 16.0 registered
        /// reports ace2016orNewer rather than ace2010.
        /// </summary>
        private EAceVer CheckIfACEIsInstalled()
        {
            if (CheckIfACE2016IsInstalled())
            {
                return EAceVer.ace2016orNewer;
            }
            if (CheckIfACE2010IsInstalled())
            {
                return EAceVer.ace2010;
            }

            return EAceVer.none;
        }

        private bool CheckIfACE2016IsInstalled()
        {
            // The provider counts as installed when its ProgID key exists in the local classes
            // root.
            using (RegistryKey classesRootKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default))
            {
                using (RegistryKey msOleDbAceKey = RegistryUtils.OpenSubKeyRetry(classesRootKey, @"Microsoft.ACE.OLEDB.16.0", RegistryKeyPermissionCheck.ReadSubTree))
                {
                    if (msOleDbAceKey != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same probe as CheckIfACE2016IsInstalled but for the 12.0 ProgID; only the presence of
        /// the key matters, and none of its values are read.
        /// </summary>
        private bool CheckIfACE2010IsInstalled()
        {
            using (RegistryKey classesRootKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default))
            {
                using (RegistryKey msOleDbAceKey = RegistryUtils.OpenSubKeyRetry(classesRootKey, @"Microsoft.ACE.OLEDB.12.0", RegistryKeyPermissionCheck.ReadSubTree))
                {
                    if (msOleDbAceKey != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// An exception from either registry probe is caught and reported as a warning rather than
        /// a failure, so this check never ends in failure.
        /// </summary>
        public override void DoCheck()
        {
            try
            {
                EAceVer eAceVer = CheckIfACEIsInstalled();
                if (eAceVer == EAceVer.none)
                {
                    doneTitle = "Access Database Engine is NOT installed on your machine.";
                    doneDetails += "Consider installing Access Database Engine 2010 or newer in order to be able to import Smart Tables from Excel";
                    result = CTask.CResult.warning;
                    offerDownload = true;
                }
                else
                {
                    doneTitle = "Access Database Engine is installed on your machine.";
                    doneDetails = "Installed version of Access Database Engine: ";
                    if (eAceVer == EAceVer.ace2010)
                    {
                        doneDetails += "2010";
                    }
                    else if(eAceVer == EAceVer.ace2016orNewer)
                    {
                        doneDetails += "2016 or newer";
                    }
                    result = CTask.CResult.success;
                }
            }
            catch (Exception ex)
            {
                // The exception message goes into the title only; doneDetails keeps whatever it
                // held before.
                doneTitle = string.Format("Error checking for Access Database Engine: {0}.", ex.Message);
                result = CTask.CResult.warning;
            }
        }
    }
}
