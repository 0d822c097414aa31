/*
 * Checks whether ASP.NET is registered by reading the RootVer value under the machine's ASP.NET
 * registry key, and grades the version it finds. A four-part version counts as acceptable when it
 * is 2.0.50727 or has a major version of 4 or above; any other version gives a warning. A missing
 * key or value gives a failure, with instructions for running aspnet_regiis.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace EnvChecker
{
    class CTaskAspRegisteredInIIS : CTask
    {
        public CTaskAspRegisteredInIIS() : base(true)
        {
            waitText = "Checking whether ASP.NET is registered with IIS. Please wait...";
        }

        public override List<DownloadItem> downloadItems
        {
            get
            {
                return null;
            }
        }

        public override void DoCheck()
        {
            try
            {
                // Stays null when the key or the RootVer value is missing, which selects the
                // not-registered branch below.
                string version = null;
                // Opens the local machine's hive.
                using (RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
                {
                    if (localMachineKey != null)
                    {
                        using (RegistryKey aspNetKey = localMachineKey.OpenSubKey("SOFTWARE\\Microsoft\\ASP.NET", RegistryKeyPermissionCheck.ReadSubTree))
                        {
                            if (aspNetKey != null)
                            {
                                object reg = aspNetKey.GetValue("RootVer");
                                if (reg != null)
                                {
                                    version = reg.ToString();
                                }
                            }
                        }
                    }
                }
                if (version != null)
                {
                    // Empty parts are dropped before the count check, so a string containing
                    // doubled dots can still yield four parts.
                    string[] split = version.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                    bool bOk = false;
                    // Anything other than exactly four parts skips the comparison and falls
                    // through to the warning.
                    if (split.Length == 4)
                    {
                        int vMaj = int.Parse(split[0]);
                        int vMin = int.Parse(split[1]);
                        int vBld = int.Parse(split[2]);
                        // The fourth part is never examined: 2.0.50727.x passes for any x,
                        // 4.0.30319.0 passes on its major number, and 2.0.40000.0 fails. A
                        // non-numeric part makes int.Parse throw, and the catch below reports it.
                        if ((vMaj == 2 && vMin == 0 && vBld == 50727) || vMaj >= 4)
                        {
                            bOk = true;
                            result = CTask.CResult.success;
                            doneTitle = "ASP.NET is registered with IIS";
                        }
                    }
                    if (!bOk)
                    {
                        result = CTask.CResult.warning;
                        doneTitle = "ASP.NET is registered with IIS, but the ASP.NET version differ from the expected one.";
                    }
                    // The details always echo the raw registry string, whether or not the version
                    // was accepted.
                    doneDetails = "Registered ASP.NET version: " + version;
                }
                else
                {
                    result = CTask.CResult.failure;
                    doneTitle = "ASP.NET is not registered with IIS.\r\n";
                    doneDetails = "Please run \"aspnet_regiis -i\" command from this directory: \"%windir%\\Microsoft.NET\\Framework\\v2.0.50727\\\" or \"%windir%\\Microsoft.NET\\Framework\\v4.0.30319\\\".";
                    SetFailureResult();
                }
            }
            catch (Exception ex)
            {
                // Registry access errors and version parse errors both end here.
                doneTitle = "Error occurred during the checking whether ASP.NET is registered with IIS: " + ex.Message;
                SetFailureResult();
            }
        }
    }
}
