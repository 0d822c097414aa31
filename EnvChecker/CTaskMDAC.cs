/*
 * Reads the installed MDAC version from the registry and accepts 2.8 or newer. DoCheck combines
 * the major number with the first digit of the minor number into one comparable value and sets a
 * success or failure title from it. The download entry is offered whatever the check's outcome.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EnvChecker
{
    class CTaskMDAC : CTask
    {
        public CTaskMDAC() : base(true)
        {
            waitText = "Checking for Microsoft Data Access Components (MDAC). Please wait...";
        }

        /// <summary>
        /// The list is returned on every call, whatever DoCheck found.
        /// </summary>
        public override List<DownloadItem> downloadItems
        {
            get
            {
                return new List<DownloadItem>(new DownloadItem[] {        
                 new DownloadItem("Microsoft Data Access Components (MDAC) 2.8",
                        "http://www.microsoft.com/downloads/details.aspx?FamilyID=6c050fe3-c795-4b7d-b037-185d0506396c"),
				});
            }
        }

        public override void DoCheck()
        {
            try
            {
                object mdacVer = GetRegistryValue(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\DataAccess", "FullInstallVer");
                if (mdacVer != null)
                {
                    string strMdacVer = mdacVer.ToString();
                    string[] majorMinor = strMdacVer.Split(new char[] { '.' });
                    // Major times ten plus the first digit of the minor part: "2.81.1117.0" gives
                    // 2*10+8 = 28, which passes, while "2.71.9030.0" gives 27, which fails. A
                    // version without a dot, or with a non-numeric part, throws and is reported by
                    // the catch below.
                    int verMajMin = int.Parse(majorMinor[0]) * 10 + int.Parse(majorMinor[1].Substring(0, 1));
                    if (verMajMin >= 28)
                    {
                        // The success title shows only the first two parts, for example 2.81.
                        doneTitle = string.Format("Microsoft Data Access Components (MDAC) Version {0}.{1} was found to be installed on your machine.", majorMinor[0], majorMinor[1]);
                        result = CTask.CResult.success;
                    }
                    else
                    {
                        // The failure title shows the full registry string instead.
                        doneTitle = string.Format("Microsoft Data Access Components (MDAC) Version {0} is installed. You need to download and install the latest MDAC (which is currently Version 2.8).", strMdacVer);
                        result = CTask.CResult.failure;
                    }
                }
                else
                {
                    doneTitle = "Microsoft Data Access Components (MDAC) is not installed on your machine.";
                    result = CTask.CResult.failure;
                }
            }
            catch (Exception ex)
            {
                // Registry and parse errors both end in failure, with the exception message in the
                // title.
                doneTitle = "Error occurred during the checking of Microsoft Data Access Components (MDAC) installation on your machine: " + ex.Message;
                result = CTask.CResult.failure;
            }
        }
    }
}
