/*
 * Checks that IIS version 6 or newer is installed with its two core services running and, for IIS
 * 7 and above, that the optional components it needs are present. DoCheck gathers facts first: the
 * IIS version from EnvInfoUtil.GetIISVersion, component flags from the InetStp\Components registry
 * key, and the status of the IISADMIN and W3SVC services. Blocking problems go into errs. When
 * components are missing, the details hold step-by-step install instructions chosen by OS edition;
 * otherwise the ASP.NET v4.0 entries of the web service extension restriction list are inspected.
 * Any entry in errs makes the result failure and puts the issues ahead of the details; otherwise
 * the result stays success or drops to warning.
 */
using System;
using System.Collections.Generic;
using EnvInfo;
using System.Runtime;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Text;
using System.Runtime.InteropServices;
using System.DirectoryServices;
using System.Linq;

namespace EnvChecker
{
    class CTaskIIS : CTask
    {
        private const int MAX_COMPUTERNAME_LENGTH = 15;

        [DllImport("kernel32", EntryPoint = "GetComputerNameA")]
        private static extern int GetComputerName(IntPtr lpBuffer, ref int nSize);


        public CTaskIIS() : base(true)
        {
            waitText = "Checking for Internet Information Services (IIS). Please wait...";
        }

        /// <summary>
        /// No download is offered for this check.
        /// </summary>
        public override List<DownloadItem> downloadItems
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Decides which registry value names are read for the ASP.NET and .NET Extensibility
        /// components: the 45-suffixed names when this returns true, the plain names otherwise.
        /// </summary>
        private bool OsHasNetFw45BuiltIn()
        {
            OperatingSystemVersion winVersion = new OperatingSystemVersion();
            OSVersion ver = winVersion.OSVersion;
            // The listed older systems give false; the listed Windows 8 and Server 2012 generation
            // and later give true.
            switch (ver)
            {
                case OSVersion.Win95:
                case OSVersion.Win98:
                case OSVersion.WinME:
                case OSVersion.WinNT351:
                case OSVersion.WinNT4:
                case OSVersion.Win2000:
                case OSVersion.WinXP:
                case OSVersion.Win2003:
                case OSVersion.WinXPx64:
                case OSVersion.WinCE:
                    return false;
                case OSVersion.Vista:
                case OSVersion.Win7:
                case OSVersion.Win2008:
                case OSVersion.Win2008R2:
                    // .NET FW 4.5 or newer is not built in
                    return false;
                case OSVersion.Win8:
                case OSVersion.Win8_1:
                case OSVersion.Win10:
                case OSVersion.Win11:
                case OSVersion.Win2012:
                case OSVersion.Win2012R2:
                case OSVersion.Win2016:
                case OSVersion.Win2019:
                case OSVersion.Win2022:
                case OSVersion.Win2025:
                    // .NET FW 4.5 or newer is built in
                    return true;
            }
            // OS versions not named in the switch also give true, so the 45-suffixed component
            // values are read for them.
            return true;
        }

        public override void DoCheck()
        {
            // errs collects blocking problems; each entry becomes one "- " line in doneDetails,
            // and any entry makes the result failure.
            List<string> errs = new List<string>();
            bool bIisAdminFound = false;
            bool bIisAdminRunning = false;
            bool bWorldWideWebPubFound = false;
            bool bWorldWideWebPubRunning = false;

            // Both stay null when the IIS version could not be read, and every later step that
            // needs a version is then skipped.
            int? verIisMaj = null;
            int? verIisMin = null;
            bool bIisOlderThan6 = false;

            // Each req_ flag starts false, so a component value that is absent from the registry
            // is reported as not installed.
            bool req_IIS_Metabase_and_IIS_6_Configuration_Compatibility = false;
            bool req_IIS_ASP = false;
            bool req_IIS_ASP_NET = false;
            bool req_IIS_ISAPI_Filters = false;
            bool req_IIS_ISAPI_Extensions = false;
            bool req_IIS_NET_Extensibility = false;
            bool req_IIS_Static_Content = false;
            // Stays null below IIS 8, where Application Initialization is not looked for; false
            // means it was looked for and not found.
            bool? req_IIS_Application_Initialization = null;
            // Any exception while reading the version or the component values is swallowed,
            // keeping whatever flags were set before it.
            try
            {
                int iisMaj;
                int iisMin;
                if (EnvInfo.EnvInfoUtil.GetIISVersion(out iisMaj, out iisMin))
                {
                    verIisMaj = iisMaj;
                    verIisMin = iisMin;
                    bIisOlderThan6 = verIisMaj.HasValue && verIisMaj.Value < 6; // < IIS 6
                    // Component values are read only for major version 7 and above; for IIS 6 the
                    // req_ flags stay false but are never tested, because the feature checks below
                    // require a version above 6.
                    if (verIisMaj.HasValue && verIisMaj.Value >= 7) // IIS 7, 7.5, 8, 8.5, 10+
                    {
                        bool hasNetFw45BuiltIn = this.OsHasNetFw45BuiltIn();
                        object iisCompMetabaseObj = GetRegistryValue(RegistryHive.LocalMachine, "Software\\Microsoft\\InetStp\\Components", "Metabase");
                        if (iisCompMetabaseObj != null)
                        {
                            // The value is cast straight to int, so only a value of 1 means
                            // installed; a value of another type throws, and the catch above then
                            // leaves this flag and all later flags false.
                            req_IIS_Metabase_and_IIS_6_Configuration_Compatibility = ((int)iisCompMetabaseObj == 1);
                        }
                        object iisCompAspObj = GetRegistryValue(RegistryHive.LocalMachine, "Software\\Microsoft\\InetStp\\Components", "ASP");
                        if (iisCompAspObj != null)
                        {
                            req_IIS_ASP = ((int)iisCompAspObj == 1);
                        }
                        // The ASP.NET component is read from ASPNET45 or from ASPNET, depending on
                        // OsHasNetFw45BuiltIn.
                        object iisCompAspNetObj = hasNetFw45BuiltIn ?
                            GetRegistryValue(RegistryHive.LocalMachine, "Software\\Microsoft\\InetStp\\Components", "ASPNET45") :
                            GetRegistryValue(RegistryHive.LocalMachine, "Software\\Microsoft\\InetStp\\Components", "ASPNET");
                        if (iisCompAspNetObj != null)
                        {
                            req_IIS_ASP_NET = ((int)iisCompAspNetObj == 1);
                        }
                        object iisCompIsapiFiltersObj = GetRegistryValue(RegistryHive.LocalMachine, "Software\\Microsoft\\InetStp\\Components", "ISAPIFilter");
                        if (iisCompIsapiFiltersObj != null)
                        {
                            req_IIS_ISAPI_Filters = ((int)iisCompIsapiFiltersObj == 1);
                        }
                        object iisCompIsapiExtObj = GetRegistryValue(RegistryHive.LocalMachine, "Software\\Microsoft\\InetStp\\Components", "ISAPIExtensions");
                        if (iisCompIsapiExtObj != null)
                        {
                            req_IIS_ISAPI_Extensions = ((int)iisCompIsapiExtObj == 1);
                        }
                        // As with ASP.NET, the .NET Extensibility value name depends on
                        // OsHasNetFw45BuiltIn.
                        object iisCompNetExtObj = hasNetFw45BuiltIn ?
                            GetRegistryValue(RegistryHive.LocalMachine, "Software\\Microsoft\\InetStp\\Components", "NetFxExtensibility45") :
                            GetRegistryValue(RegistryHive.LocalMachine, "Software\\Microsoft\\InetStp\\Components", "NetFxExtensibility");
                        if (iisCompNetExtObj != null)
                        {
                            req_IIS_NET_Extensibility = ((int)iisCompNetExtObj == 1);
                        }
                        object iisCompStatContentObj = GetRegistryValue(RegistryHive.LocalMachine, "Software\\Microsoft\\InetStp\\Components", "StaticContent");
                        if (iisCompStatContentObj != null)
                        {
                            req_IIS_Static_Content = ((int)iisCompStatContentObj == 1);
                        }

                        // Application Initialization is read only on IIS 8 and above; the flag
                        // starts false there, so a missing AppWarmUp value counts as not
                        // installed.
                        if (verIisMaj.Value >= 8) // IIS 8, 8.5, 10+
                        {
                            req_IIS_Application_Initialization = false;
                            object iisCompAppWarmUpObj = GetRegistryValue(RegistryHive.LocalMachine, "Software\\Microsoft\\InetStp\\Components", "AppWarmUp");
                            if (iisCompAppWarmUpObj != null)
                            {
                                req_IIS_Application_Initialization = (int)iisCompAppWarmUpObj == 1;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // Set when any of the seven IIS 7+ components is missing; it selects the install
            // instructions instead of the extension-list check.
            bool bReqIisOptionalFeaturesIssues = false;
            // Only a version read as below 6 stops here; when the version is unknown, the service
            // checks still run. Returning here leaves doneDetails unset.
            if (bIisOlderThan6)
            {
                doneTitle = "Internet Information Services (IIS Admin) service version 6 or newer is not installed.";
                result = CTask.CResult.failure;
                return;
            }

            try
            {
                // Reading Status throws for a service that does not exist, so the found flag is
                // set only after a successful read, and the catch leaves both flags false.
                using (ServiceController svcIisAdmin = new ServiceController("IISADMIN"))
                {
                    ServiceControllerStatus svcIisAdminStatus = svcIisAdmin.Status;
                    bIisAdminFound = true;
                    bIisAdminRunning = svcIisAdminStatus == ServiceControllerStatus.Running;
                }
            }
            catch
            {
            }

            try
            {
                using (ServiceController svcWorldWideWebPub = new ServiceController("W3SVC"))
                {
                    ServiceControllerStatus svcWorldWideWebPubStatus = svcWorldWideWebPub.Status;
                    bWorldWideWebPubFound = true;
                    bWorldWideWebPubRunning = svcWorldWideWebPubStatus == ServiceControllerStatus.Running;
                }
            }
            catch
            {
            }

            // A missing service and a stopped service give different messages, and both go into
            // errs.
            if (bWorldWideWebPubFound)
            {
                if (!bWorldWideWebPubRunning)
                {
                    errs.Add("The World Wide Web Publishing service is not running.");
                }
            }
            else
            {
                errs.Add("The World Wide Web Publishing service is not installed.");
            }
            if (bIisAdminFound)
            {
                if (!bIisAdminRunning)
                {
                    errs.Add("The Internet Information Services (IIS Admin) service is not running.");
                }
            }
            else
            {
                errs.Add("The Internet Information Services (IIS Admin) service is not installed.");
            }
            if (verIisMaj.HasValue && verIisMaj.Value > 6) // IIS 7, 7.5, 8, 8.5, 10+
            {
                // The summary flag covers all seven components, while the checks below add one
                // errs entry for each missing component.
                if (!req_IIS_Metabase_and_IIS_6_Configuration_Compatibility
                    || !req_IIS_ASP
                    || !req_IIS_ASP_NET
                    || !req_IIS_ISAPI_Filters
                    || !req_IIS_ISAPI_Extensions
                    || !req_IIS_NET_Extensibility
                    || !req_IIS_Static_Content)
                {
                    bReqIisOptionalFeaturesIssues = true;
                }
                if (!req_IIS_Metabase_and_IIS_6_Configuration_Compatibility)
                {
                    errs.Add("The IIS Metabase Compatibility feature is not installed.");
                }
                if (!req_IIS_ASP)
                {
                    errs.Add("The IIS ASP feature is not installed.");
                }
                if (!req_IIS_ASP_NET)
                {
                    errs.Add("The IIS ASP.NET feature is not installed.");
                }
                if (!req_IIS_ISAPI_Filters)
                {
                    errs.Add("The IIS ISAPI Filters feature is not installed.");
                }
                if (!req_IIS_ISAPI_Extensions)
                {
                    errs.Add("The IIS ISAPI Extensions feature is not installed.");
                }
                if (!req_IIS_NET_Extensibility)
                {
                    errs.Add("The IIS .NET Extensibility feature is not installed.");
                }
                if (!req_IIS_Static_Content)
                {
                    errs.Add("The IIS Static Content feature is not installed.");
                }
            }

            // Success is set up front; later steps may lower it to warning, and a non-empty errs
            // list replaces it with failure at the end.
            doneTitle = "Internet Information Services (IIS Admin) and World Wide Web Publishing services are installed and running on your machine.";
            result = CTask.CResult.success;

            StringBuilder sbDoneDetails = new StringBuilder();
            // The version line is written only when GetIISVersion succeeded.
            if (verIisMaj.HasValue
                && verIisMin.HasValue)
            {
                sbDoneDetails.AppendLine(string.Format("IIS version: {0}.{1}", verIisMaj.Value, verIisMin.Value));
            }
            if (bReqIisOptionalFeaturesIssues)
            {
                // Server Manager instructions are chosen only for the listed server versions whose
                // product type is Server; every other system gets the Control Panel path.
                OSVersionInfo osInfo = new OperatingSystemVersion();
                if ((osInfo.OSVersion== OSVersion.Win2008
                    || osInfo.OSVersion == OSVersion.Win2008R2
                    || osInfo.OSVersion == OSVersion.Win2012
                    || osInfo.OSVersion == OSVersion.Win2012R2
                    || osInfo.OSVersion == OSVersion.Win2016
                    || osInfo.OSVersion == OSVersion.Win2019
                    || osInfo.OSVersion == OSVersion.Win2022
                    || osInfo.OSVersion == OSVersion.Win2025)
                    && osInfo.OSProductType == OSProductType.Server)
                {
                    sbDoneDetails.AppendLine("To install the missing IIS components by using the Server Manager:");
                    sbDoneDetails.AppendLine("- In the left navigation pane select Server Roles.");
                    sbDoneDetails.AppendLine("- Make sure the Web Server (IIS) role is checked.");
                    // The Application Development heading is written once when any of its five
                    // components is missing, followed by one line for each missing component.
                    if (!req_IIS_ASP
                        || !req_IIS_ASP_NET
                        || !req_IIS_ISAPI_Filters
                        || !req_IIS_ISAPI_Extensions
                        || !req_IIS_NET_Extensibility)
                    {
                        sbDoneDetails.AppendLine("- scroll down to \"Web Server (IIS) -> Web Server -> Application Development\", and:");
                        if (!req_IIS_ASP)
                        {
                            sbDoneDetails.AppendLine("  - check ASP");
                        }
                        if (!req_IIS_ASP_NET)
                        {
                            sbDoneDetails.AppendLine("  - check ASP NET 4.x");
                        }
                        if (!req_IIS_ISAPI_Extensions)
                        {
                            sbDoneDetails.AppendLine("  - check ISAPI Extensions");
                        }
                        if (!req_IIS_ISAPI_Filters)
                        {
                            sbDoneDetails.AppendLine("  - check ISAPI Filters");
                        }
                        if (!req_IIS_NET_Extensibility)
                        {
                            sbDoneDetails.AppendLine("  - check .NET Extensibility 4.x");
                        }
                    }
                    // Static Content and Metabase Compatibility live in other feature groups, so
                    // each gets its own heading.
                    if (!req_IIS_Static_Content)
                    {
                        sbDoneDetails.AppendLine("- scroll down to \"Web Server (IIS) -> Web Server -> Common HTTP Features\", and:");
                        sbDoneDetails.AppendLine("  - check Static Content");
                    }
                    if (!req_IIS_Metabase_and_IIS_6_Configuration_Compatibility)
                    {
                        sbDoneDetails.AppendLine("- scroll down to \"Web Server (IIS) -> Management Tools -> IIS 6 Management Compatibility\", and:");
                        sbDoneDetails.AppendLine("  - check IIS 6 Metabase Compatibility");
                    }
                }
                else
                {
                    // Same component lines as the server branch, but phrased as steps in Turn
                    // Windows features on or off.
                    sbDoneDetails.AppendLine("To install the missing IIS components by using the Control Panel:");
                    sbDoneDetails.AppendLine("- Click Start, click Control Panel, click Programs and Features, and then click Turn Windows features on or off.");
                    sbDoneDetails.AppendLine("- Open Internet Information Services.");
                    if (!req_IIS_ASP
                        || !req_IIS_ASP_NET
                        || !req_IIS_ISAPI_Filters
                        || !req_IIS_ISAPI_Extensions
                        || !req_IIS_NET_Extensibility)
                    {
                        sbDoneDetails.AppendLine("- Open World Wide Web Services.");
                        sbDoneDetails.AppendLine("- Open Application Development Features, and:");
                        if (!req_IIS_ASP)
                        {
                            sbDoneDetails.AppendLine("  - check ASP");
                        }
                        if (!req_IIS_ASP_NET)
                        {
                            sbDoneDetails.AppendLine("  - check ASP NET 4.x");
                        }
                        if (!req_IIS_ISAPI_Extensions)
                        {
                            sbDoneDetails.AppendLine("  - check ISAPI Extensions");
                        }
                        if (!req_IIS_ISAPI_Filters)
                        {
                            sbDoneDetails.AppendLine("  - check ISAPI Filters");
                        }
                        if (!req_IIS_NET_Extensibility)
                        {
                            sbDoneDetails.AppendLine("  - check .NET Extensibility 4.x");
                        }
                    }
                    if (!req_IIS_Static_Content)
                    {
                        // The World Wide Web Services step is written again here, so it appears
                        // twice when both an application development component and Static Content
                        // are missing.
                        sbDoneDetails.AppendLine("- Open World Wide Web Services.");
                        sbDoneDetails.AppendLine("- Open Common HTTP Features, and:");
                        sbDoneDetails.AppendLine("  - check Static Content");
                    }
                    if (!req_IIS_Metabase_and_IIS_6_Configuration_Compatibility)
                    {
                        sbDoneDetails.AppendLine("- Open Web Management Tools.");
                        sbDoneDetails.AppendLine("- Open IIS 6.0 Management Compatibility, and:");
                        sbDoneDetails.AppendLine("  - check IIS 6 Metabase and IIS 6 configuration compatibility");
                    }
                }
            }
            else
            {
                // The extension list is checked only when no component is missing and the IIS
                // version is known.
                if (verIisMaj.HasValue)
                {
                    List<string> listAllowed = new List<string>();
                    List<string> listProhibited = new List<string>();
                    string strIisExtError = null;
                    try
                    {
                        // Reads WebSvcExtRestrictionList through the IIS ADSI path; a failure to
                        // bind or read is caught, and its message is kept for the details.
                        using (DirectoryEntry dirEntry = new DirectoryEntry("IIS://localhost/W3SVC"))
                        {
                            foreach (string value in dirEntry.Properties["WebSvcExtRestrictionList"])
                            {
                                // Only entries containing "ASP.NET v4.0" are considered. Each is
                                // split on commas: the first field is the allow flag and the
                                // second is stored in a list, so "0,extA,..." adds extA to
                                // listProhibited.
                                if (value.Contains("ASP.NET v4.0"))
                                {

                                    string[] entryFields = value.Split(new char[] { ',' });
                                    if (entryFields.Length >= 2)
                                    {
                                        string strAllowed = entryFields[0];
                                        string strExtension = entryFields[1];
                                        // Flags other than "0" and "1" are ignored, and entries
                                        // with fewer than two fields are skipped.
                                        if (strAllowed == "0")
                                        {
                                            listProhibited.Add(strExtension);
                                        }
                                        else if (strAllowed == "1")
                                        {
                                            listAllowed.Add(strExtension);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        strIisExtError = ex.Message;
                    }
                    // Only prohibited entries give an error, a mix of prohibited and allowed gives
                    // a warning, and a missing Application Initialization feature gives a warning
                    // only when no entry is prohibited. When both lists are empty, nothing is
                    // flagged here.
                    if (listProhibited.Count > 0 && listAllowed.Count == 0)
                    {
                        errs.Add("IIS Extensions are not configured properly.");
                    }
                    else if (listProhibited.Count > 0 && listAllowed.Count > 0)
                    {
                        doneTitle = "IIS Extensions may not be configured properly.";
                        result = CTask.CResult.warning;
                    }
                    else if (req_IIS_Application_Initialization.HasValue && !req_IIS_Application_Initialization.Value)
                    {
                        doneTitle = "Application Initialization feature is not installed";
                        result = CTask.CResult.warning;

                    }
                    // Prohibited entries are listed together with any allowed ones; when no
                    // matching entries exist at all, either the read error or a note that nothing
                    // allows ASP.NET 4.0 is written instead.
                    if (listProhibited.Count > 0)
                    {
                        sbDoneDetails.AppendLine("The following IIS Extensions are not allowed, and may need to be allowed:");
                        foreach (string extension in listProhibited)
                        {
                            sbDoneDetails.AppendLine("- " + extension);
                        }
                        if (listAllowed.Count > 0)
                        {
                            sbDoneDetails.AppendLine("The following IIS Extensions are allowed:");
                            foreach (string extension in listAllowed)
                            {
                                sbDoneDetails.AppendLine("- " + extension);
                            }
                        }
                    }
                    else if (listAllowed.Count == 0)
                    {
                        if (strIisExtError != null)
                        {
                            sbDoneDetails.AppendLine(string.Format("There was an error while checking the IIS Extensions: {0}", strIisExtError));
                        }
                        else
                        {
                            sbDoneDetails.AppendLine("There are no IIS Extensions allowing to use ASP NET 4.0.");
                        }
                    }
                }
            }

            // Failure overrides any warning set above. The title becomes the issues heading, and
            // the gathered details follow the errors, so two errors A and B give "- A\r\n- B" and
            // then the details.
            if (errs.Any())
            {
                doneTitle = "The following issues with IIS found:";
                doneDetails = "- " + string.Join("\r\n- ", errs);
                if (sbDoneDetails.Length > 0)
                {
                    doneDetails = doneDetails + "\r\n" + sbDoneDetails.ToString();
                }
                result = CTask.CResult.failure;
                return;
            }
            // Without errors, doneDetails is exactly the gathered text, which may be empty.
            doneDetails = sbDoneDetails.ToString();
        }
    }
}
